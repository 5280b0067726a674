using System;

namespace MitaVo
{
    /// <summary>
    /// Type uses 1 for http and 2 for https, so its default of 0 matches neither.
    /// </summary>
    public class IpEntity
    {
        /// <summary>
        /// 域名
        /// </summary>
        public string Domain { get; set; }
        /// <summary>
        /// 1http 2https
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 路径地址  
        /// </summary>
        public string TopName { get; set; }
        /// <summary>
        /// 协议类型
        /// </summary>
        public string Protocol { get; set; }

    }
}
