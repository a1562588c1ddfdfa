/*
 * Pairs a data point identifier with the energy item code it is classified under, and DeviceInfo
 * keeps a list of these for each device.
 */
using System;

namespace Models
{
    /// <summary>
    /// 标记信息对象
    /// </summary>
    public class TagInfo
    {
        /// <summary>
        /// Both fields stay null until set, and neither code is checked for format.
        /// </summary>
        private String _EnergyItemCode;

        /// <summary>
        /// 能耗项编码
        /// </summary>
        public String EnergyItemCode
        {
            get { return _EnergyItemCode; }
            set { _EnergyItemCode = value; }
        }

        private string _TagId;

        /// <summary>
        /// 数据点ID
        /// </summary>
        public string TagId
        {
            get { return _TagId; }
            set { _TagId = value; }
        }
    }
}
