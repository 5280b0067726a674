namespace MitaVo
{
    /// <summary>
    /// 证书查询的结果实体
    /// </summary>
    public class CertCxEntity
    {
        /// <summary>
        /// 证书序列号
        /// </summary>
        public string no { get; set; }
        /// <summary>
        /// 证书序列号
        /// </summary>
        public string serialno { get; set; }
        /// <summary>
        /// 使用人姓名
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// 使用人身份证件类型
        /// </summary>
        public string itemname { get; set; }
        /// <summary>
        /// 身份证件类型代码
        /// </summary>
        public string itemid { get; set; }
        /// <summary>
        /// 使用人身份证件号码
        /// </summary>
        public string cardno { get; set; }
        /// <summary>
        /// 证书状态
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 截止时间In China Standard Time
        /// </summary>
        public string noafterdate { get; set; }
        /// <summary>
        /// 开始时间 In China Standard Time
        /// </summary>
        public string nobeforedate { get; set; }
        /// <summary>
        /// 证书类型
        /// </summary>
        public string cardtype { get; set; }
        /// <summary>
        /// 密钥算法
        /// </summary>
        public string keyalg { get; set; }
        /// <summary>
        /// 密钥长度
        /// </summary>
        public string keylength { get; set; }
        /// <summary>
        /// 对应先进/中创
        /// </summary>
        public string certtype { get; set; }
        /// <summary>
        /// 锁号
        /// </summary>
        public string keyno { get; set; }
    }
}
