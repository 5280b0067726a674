using System.Collections.Generic;
using System.Reflection;

namespace AlriRo
{
    /// <summary>
    /// 报文的统一的对象
    /// </summary>
    [Obfuscation(Exclude = true)]
    class KeyEntity
    {
        /// <summary>
        /// 密钥的唯一标识
        /// </summary>
        public string keyid { get; set; }
        /// <summary>
        /// VID
        /// </summary>
        public string vid { get; set; }
        /// <summary>
        /// PID
        /// </summary>
        public string pid { get; set; }
        /// <summary>
        /// 密钥名称
        /// </summary>
        public string keyname { get; set; }
        /// <summary>
        /// SKF库路径
        /// </summary>
        public string skfdll { get; set; }
        /// <summary>
        /// ca信息集合
        /// </summary>
        public List<KeyCAEntity> lisca { get; set; }
    }
    /// <summary>
    /// 密钥ca表
    /// </summary>
    [Obfuscation(Exclude = true)]
    class KeyCAEntity
    {
        /// <summary>
        /// CA的唯一标识
        /// </summary>
        public string caid { get; set; }
        /// <summary>
        /// 密钥唯一标识
        /// </summary>
        public string keyid { get; set; }
        /// <summary>
        /// CA密钥筛选关键字
        /// </summary>
        public string subject_contains { get; set; }
        /// <summary>
        /// 密钥类型
        /// </summary>
        public int catype { get; set; }
        /// <summary>
        /// CA名称
        /// </summary>
        public string caname { get; set; }
        /// <summary>
        /// CADLL
        /// </summary>
        public string cadll { get; set; }
        /// <summary>
        /// Driver驱动发布商
        /// </summary>
        public string drivername { get; set; }
        /// <summary>
        /// Driver驱动下载地址
        /// </summary>
        public string driverurl { get; set; }
    }

}
