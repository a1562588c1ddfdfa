namespace EnergyData
{
    /// <summary>
    /// 用于XML的对象
    /// </summary>
    public class EnergyXMLData
    {
        /// <summary>
        /// 小时结果主键
        /// </summary>
        public string HourResultID;
        /// <summary>
        /// 能耗类型
        /// </summary>
        public string EnergyItemCode;
        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartHour;
        /// <summary>
        /// 截至时间
        /// </summary>
        public string EndHour;
        /// <summary>
        /// 小时能耗总值
        /// </summary>
        public double HourValue;
        /// <summary>
        /// 检验值
        /// </summary>
        public double HourEquValue;
        /// <summary>
        /// 数据状态
        /// </summary>
        public int State;
    }
}
