namespace MitaVo
{
    /// <summary>
    /// 签发个人证书请求
    /// </summary>
    public class PersonalIssueRequestEntity
    {
        /// <summary>
        /// 个人高级工作证书p7格式字符串
        /// </summary>
        public string personalSeniorCertificate { get; set; }
        /// <summary>
        /// p10请求字符串，该字符串的来源两种 
        ///（1）通过生成PKCS#10命令的方式获取；
        ///（2）通过json中设置generatePkcs10参数为true的方式来生成PKCS#10请求，后台自动生成证书私钥信息并返回。
        ///当使用第二种方式生成CSR时，返回pkcs10请求的同时，还需返回生成的私钥信息。
        /// </summary>
        public string pkCS10 { get; set; }
    }
}
