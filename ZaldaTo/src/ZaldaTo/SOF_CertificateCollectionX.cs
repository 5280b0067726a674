namespace ZaldaTo
{
    /// <summary>
    /// 证书助手控件
    /// </summary>
    public class SOF_CertificateCollectionX : ISOF_CertificateCollectionX
    {
        /// <summary>
        ///  pkcs1 签名
        /// </summary>
        /// <param name="param"></param>
        /// <returns>返回签名的值（base64）</returns>
        public ReturnModel SOF_Pkcs1String(SOF_Pkcs1StringParam model)
        {
            return OneCertHelper.SOF_Pkcs1String(model);
        }

        /// <summary>
        /// 获取默认证书
        /// </summary>
        /// <returns></returns>
        public ReturnModel SOF_GetCertInfo()
        {
            // No keyUsage is set here, unlike the signing and encryption variants, so any
            // filtering is left to OneCertHelper's defaults.
            var param = new SOF_GetCertInfoParam();
            return OneCertHelper.SOF_GetCertInfo(param);
        }

        /// <summary>
        /// 获取签名默认证书
        /// </summary>
        /// <returns></returns>
        public ReturnModel SOF_GetSignCertInfo()
        {
            var param = new SOF_GetCertInfoParam();
            // This differs from SOF_GetEncCertInfo only in this value, which is passed as a string
            // rather than a numeric flag.
            param.keyUsage = "32";
            return OneCertHelper.SOF_GetCertInfo(param);
        }

        /// <summary>
        /// 获取加密证书
        /// </summary>
        /// <returns></returns>
        public ReturnModel SOF_GetEncCertInfo()
        {
            var param = new SOF_GetCertInfoParam();
            param.keyUsage = "16";
            return OneCertHelper.SOF_GetCertInfo(param);
        }

        /// <summary>
        /// 加密文件签名
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ReturnModel SOF_ExtSealFile(SOF_ExtSealFileParam model)
        {
            return OneCertHelper.SOF_ExtSealFile(model);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ReturnModel SOF_ExtOpen(SOF_EnvOpenParam model)
        {
            return OneCertHelper.SOF_ExtOpen(model);
        }

        /// <summary>
        /// seesonkey 解密初始化
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ReturnModel SOF_DecryptSessionKeyInit(DecryptSessionKeyInitParam model)
        {
            // Session-key decryption takes two calls: this init, then SOF_DecryptSessionKeyFinal
            // to read the final result.
            return ZcdHelper.SOF_DecryptSessionKeyInit(model);
        }

        /// <summary>
        /// seesonkey查询最终解密结果
        /// </summary>
        /// <param name="bstrparams"></param>
        /// <returns></returns>
        public ReturnModel SOF_DecryptSessionKeyFinal(string bstrparams)
        {
            // Takes a raw parameter string rather than a typed model, so ZcdHelper parses it.
            return ZcdHelper.SOF_DecryptSessionKeyFinal(bstrparams);
        }
    }
}
