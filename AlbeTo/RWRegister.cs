/*
 * Handles a machine-bound license. The processor id read through WMI is the machine code, and
 * Register encrypts a machine code into a license string. The license is stored in license.txt in
 * the base directory. Verify accepts a license only when its decryption equals this machine's
 * processor id.
 */
using System;
using System.IO;
using System.Management; // need add reference

namespace AlbeTo
{
    public class RWRegister
    {
        public static string getCpu()
        {
            string cpu = null;
            ManagementClass cimobject = new ManagementClass("win32_Processor");
            ManagementObjectCollection moc = cimobject.GetInstances();
            // Only the first processor's id is taken; with no instances the result stays null.
            foreach (ManagementObject mo in moc)
            {
                cpu = mo.Properties["Processorid"].Value.ToString();
                break;
            }
            return cpu;
        }

        public static string getLicense()
        {
            string license;
            try
            {
                using (StreamReader sr = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.txt")))
                {
                    // Only the first line is read; an empty file yields null, and a missing file
                    // also yields null through the catch.
                    license = sr.ReadLine();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
                return null;
            }
            return license;
        }

        public static bool saveLicense(string lic)
        {
            try
            {
                // This constructor overwrites any existing license file.
                using (StreamWriter sw = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.txt")))
                {
                    sw.WriteLine(lic);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
                return false;
            }
            return true;
        }

        public static bool Verify(string lic)
        {
            String decrypted = null;
            try
            {
                decrypted = AesHelper.AESDecrypt(lic);
            }
            catch (Exception)
            {
                return false;
            }

            if (decrypted == null)
                return false;
            // Comparison is exact and case-sensitive; if getCpu returns null this is always false.
            if (decrypted.Equals(getCpu()))
                return true;
            else
                return false;
        }

        public static String Register(string machineCode)
        {
            if (String.IsNullOrEmpty(machineCode)) return null;

            string nLic = AesHelper.AesEncrypt(machineCode);
            return nLic;
        }
    }
}
