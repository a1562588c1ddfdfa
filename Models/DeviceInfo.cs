/*
 * Describes one acquisition device by its node and building identifiers and holds the tag entries
 * that belong to it, forming the middle level of a link, device and tag hierarchy.
 */
using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// 采集设备
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }

        private string _NodeId;

        /// <summary>
        /// 设备NodeID
        /// </summary>
        public string NodeId
        {
            get { return _NodeId; }
            set { _NodeId = value; }
        }

        private string _BuildingId;

        /// <summary>
        /// 建筑ID
        /// </summary>
        public string BuildingId
        {
            get { return _BuildingId; }
            set { _BuildingId = value; }
        }

        /// <summary>
        /// Not initialised here, so TagInfos is null until a caller assigns a list, and the setter
        /// keeps the caller's own list reference.
        /// </summary>
        private List<TagInfo> _TagInfos;

        /// <summary>
        /// 能源分项信息
        /// </summary>
        public List<TagInfo> TagInfos
        {
            get { return _TagInfos; }
            set { _TagInfos = value; }
        }
    }
}
