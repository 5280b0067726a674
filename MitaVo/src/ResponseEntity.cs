namespace MitaVo
{
    // 证书签发-11000,吊销记录-19000,（必有字段）
    public class ResponseEntity
    {
        /// <summary>
        /// 接口调用返回的消息代码
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 签发证书时当message为8000时返回，其他情况下返回为空
        /// </summary>
        public string incorrect { get; set; }

        /// <summary>
        /// 电子签名证书Base64串
        /// </summary>
        public string signatureCert { get; set; }

        /// <summary>
        /// 电子加密证书Base64串
        /// </summary>
        public string encryptionCert { get; set; }

        /// <summary>
        /// 加密证书私钥
        /// </summary>
        public string encryptionPrivateKey { get; set; }

        /// <summary>
        /// 签发证书时签名证书是否区分，当签发单证书时返回为空
        /// </summary>
        public string certId { get; set; }

        /// <summary>
        /// 自定义扩张域
        /// </summary>
        public string extensions { get; set; }
    }
}
