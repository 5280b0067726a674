namespace MitaVo
{
    /// <summary>
    /// 证书实体
    /// </summary>
    public class CertificateModel
    {
        /// <summary>
        /// 签发机构
        /// </summary>
        public string CaName { get; set; }
        /// <summary>
        /// 证书唯一ID
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string CusName { get; set; }
        /// <summary>
        /// 证件号码
        /// </summary>
        public string Zjhm { get; set; }
        /// <summary>
        /// 证书号
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Ca提供商 如 "Microsoft Software Key Storage Provider""EUTCA CSP V1.0"
        /// </summary>
        public string ProviderName { get; set; }
        /// <summary>
        /// 位
        /// </summary>
        public int Keybits { get; set; }
        /// <summary>
        /// 容器名称
        /// </summary>
        public string ContainerName { get; set; }
        /// <summary>
        /// 生效时间 如"2018-04-14 11:02:27"
        /// </summary>
        public string NotBeforeSystemTime { get; set; }
        /// <summary>
        /// 过期时间
        /// </summary>
        public string NotAfterSystemTime { get; set; }
        /// <summary>
        /// 签名算法
        /// </summary>
        public string SignatureAlgorithm { get; set; }



        /// <summary>
        /// 证书类型
        /// </summary>
        public string CertType { get; set; }
        /// <summary>
        /// 证件类型
        /// </summary>
        public string Zjlx { get; set; }
        /// <summary>
        /// 年份
        /// </summary>
        public string UserAge { get; set; }
        /// <summary>
        /// 介质类型
        /// </summary>
        public string Jzlx { get; set; }
        /// <summary>
        /// 证书序列号
        /// </summary>
        public string CertNo { get; set; }
        /// <summary>
        /// 法人CN名称
        /// </summary>
        public string SubjectCN { get; set; }
        /// <summary>
        /// 证书类型
        /// </summary>
        public string CusType { get; set; }
        /// <summary>
        /// 证书状态
        /// </summary>
        public string CertStatus { get; set; }

        /// <summary>
        /// 设备SN
        /// </summary>
        public string DeviceSN { get; set; }

        /// <summary>
        /// 证书内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 扩展字段
        /// </summary>
        public string ExtensionString { get; set; }

    }
}
