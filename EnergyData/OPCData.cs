/*
 * Carries one tag's reading as returned by the gateway read: the tag name, a quality flag, the
 * value as text and a time string.
 */
using System;

namespace EnergyData
{
    /// <summary>
    /// opc数据
    /// </summary>
    public class OPCData
    {
        /// <summary>
        /// 点位名
        /// </summary>
        public string OPCName
        {
            get { return m_OPCName; }
            set { m_OPCName = value; }
        }
        /// <summary>
        /// 点位质量戳
        /// </summary>
        public bool GoodQuality
        {
            // Backed by m_OPCQuality; the reader sets it true only for a good-quality reply that
            // carries a value.
            get { return m_OPCQuality; }
            set { m_OPCQuality = value; }
        }

        /// <summary>
        /// OPC值
        /// </summary>
        public string OPCValue
        {
            // Stays empty when quality is bad, since the reader fills it only for good readings.
            get { return m_OPCValue; }
            set { m_OPCValue = value; }
        }
        /// <summary>
        /// OPC采样时间
        /// </summary>
        public string OPCTime
        {
            get { return m_OPCTime; }
            set { m_OPCTime = value; }
        }

        String m_OPCName = string.Empty;
        String m_OPCValue = string.Empty;
        bool m_OPCQuality = false;
        String m_OPCTime = string.Empty;
    }
}
