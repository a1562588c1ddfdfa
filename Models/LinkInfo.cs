/*
 * Holds the connection details of one terminal (IP address, port and certificate thumbprint)
 * together with the devices reached through it, sitting above DeviceInfo and TagInfo in the
 * hierarchy. Each property only reads and writes its backing field, with no validation.
 */
using System;
using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// 连接对象
    /// </summary>
    public class LinkInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }

        private String _IP;

        /// <summary>
        /// 终端加密证书
        /// </summary>
        public String CertThumbprint
        {
            get { return _CertThumbprint; }
            set { _CertThumbprint = value; }
        }

        private String _CertThumbprint;

        /// <summary>
        /// 终端端口
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Defaults to 0 until set, and the setter accepts any int, including values outside 0 to
        /// 65535.
        /// </summary>
        private int _port;

        /// <summary>
        /// 终端IP
        /// </summary>
        public String IP
        {
            get { return _IP; }
            set { _IP = value; }
        }

        /// <summary>
        /// Null until assigned; the property returns and stores the same list reference.
        /// </summary>
        private List<DeviceInfo> _DeviceInfos;

        /// <summary>
        /// 采集设备列表
        /// </summary>
        public List<DeviceInfo> DeviceInfos
        {
            get { return _DeviceInfos; }
            set { _DeviceInfos = value; }
        }
    }
}
