/*
 * Declares a parameterless void delegate type for UI-update callbacks.
 */
namespace AlbeTo
{
    internal class CONSTANTDEFINE
    {
        public delegate void SetUISomeInfo();
    }
}
