/*
 * Holds one tag's last cached reading: its numeric value, a quality flag and a time stamp string,
 * kept both in memory and in a file by the last-value cache.
 */
namespace EnergyData
{
    public class CacheData
    {
        /// <summary>
        /// 点位实时值
        /// </summary>
        public double TagValue
        {
            get { return m_TagValue; }
            set { m_TagValue = value; }
        }
        /// <summary>
        /// 点位实时数据的质量戳
        /// </summary>
        public bool TagQuality
        {
            get { return m_TagQuality; }
            set { m_TagQuality = value; }
        }

        /// <summary>
        /// 时间戳
        /// </summary>
        public string TimeStamp
        {
            get { return m_TimeStamp; }
            set { m_TimeStamp = value; }
        } 

        /// <summary>
        /// Until a value is set, a reading is zero, has bad quality and has no stamp.
        /// </summary>
        double m_TagValue = 0.0f;
        bool m_TagQuality = false;
        string m_TimeStamp = string.Empty;

    }
}
