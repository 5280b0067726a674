/*
 * Holds the plain data classes that the HTTP and JSON layers read and write. ShareReqModel carries
 * the fields that CAShareApi signs and sends. ShareResModel<T> wraps every reply, and its data is
 * one of the payload classes here. ShareSysConifgModel is filled from caller JSON and passed to
 * CAShareApi. Json.NET matches the property names to JSON keys without regard to case.
 */
using TORNEZACrypt;

using System;
using System.Collections.Generic;

namespace TORNEZAServer
{
    /// <summary>
    /// 请求实体类
    /// </summary>
    public class ShareReqModel
    {
        /// <summary>
        /// CAShareApi fills every property except Version. Version keeps its default and is still
        /// included in the signed text.
        /// </summary>
        public string serviceCode { get; set; }
        public string featureCode { get; set; }
        public string Authorization { get; set; }
        public string Timestamp { get; set; }
        public string Nonce { get; set; }

        /// <summary>
        /// This default value is part of every signature, so changing it changes every signature.
        /// </summary>
        public string Version { get; set; } = "V1.0.0";
        /// <summary>
        /// This value is sent with the request but is not among the fields that CAShareApi signs.
        /// </summary>
        public string TradingSystemCode { get; set; }
        /// <summary>
        /// Holds the 64-character lowercase hex HMAC-SM3 that createSignature produces.
        /// </summary>
        public string Signature { get; set; }
    }
    /// <summary>
    /// 响应实体类
    /// </summary>
    public class ShareResModel<T>
    {
        /// <summary>
        /// Left at its default when the reply has no data. Callers read it only after checking that
        /// code is "200".
        /// </summary>
        public T data { get; set; }
        public bool success { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// The default of "500" means an empty reply, or one without a code, counts as a failure
        /// for callers that compare code with "200".
        /// </summary>
        public string code { get; set; }=  "500";
    }


    public class QRCodeModel
    {
        /// <summary>
        /// The reply's tid is what TORNEZAHelper copies into CAShareApi.tid so that later status
        /// and certificate queries can send it back.
        /// </summary>
        public string tid { get; set; }
        public string qrCodeImageBase64 { get; set; }
        public string qrCodeShowText { get; set; }
        public string qrCodeJumpUrl { get; set; }
        public string hyperLinkText { get; set; }
    }
    public class QRCodeScannedStatusModel
    {
        public string tid { get; set; }
        /// <summary>
        /// TORNEZAHelper treats "01" and "03" as the success values; any other value counts as not
        /// scanned.
        /// </summary>
        public string scannedStatus { get; set; }
        public string qrCodeType { get; set; }
    }

    public class UserAuthInfoModel
    {
        public string tid { get; set; }
        public string orgTransactionCode { get; set; }
        public string personalTransaction { get; set; }
        public string Code { get; set; }
        public string idCardHash { get; set; }
        public string orgCode { get; set; }
        public string orgName { get; set; }
        public string loginUserType { get; set; }
        public string personalName { get; set; }
        public string signatureCert { get; set; }
        public string publicKeyAlgorithm { get; set; }
        public string telephoneNumber { get; set; }
        public string idCardType { get; set; }
        public string orgLicenceType { get; set; }
        public string caOrgType { get; set; }
        public string signatureCertSn { get; set; }
        public string dataSignatureValue { get; set; }
        public string signatureData { get; set; }
    }
    public class MessageSignatureValueModel
    {
        public string tid { get; set; }
        public string messageSignatureValue { get; set; }
        public string signatureMessage { get; set; }
        public string signatureCertSn { get; set; }
        public string signatureCert { get; set; }
        public string publicKeyAlgorithm { get; set; }
        public string caOrgType { get; set; }
        public string signatureUserType { get; set; }
    }
    public class SignatureValueModel
    {
        public bool verifySignatureResult { get; set; }
    }


    /// <summary>
    /// TORNEZAHelper serializes this whole object back to JSON for its caller, so renaming a
    /// property changes that output.
    /// </summary>
    public class UserEncryptionCertModel
    {
        public string tid { get; set; }
        public string personalName { get; set; }
        public string telephoneNumber { get; set; }
        public string idCardHash { get; set; }
        public string orgCode { get; set; }
        public string orgName { get; set; }
        public string encryptionUserType { get; set; }
        public string publicKeyAlgorithm { get; set; }
        public string caOrgCode { get; set; }
        public string encryptionCertSn { get; set; }
        public string encryptionCert { get; set; }
        public string signatureCertSn { get; set; }
        public string signatureCert { get; set; }
        public string signatureData { get; set; }
        public string dataSignatureValue { get; set; }

    }


    /// <summary>
    /// 中招实体类
    /// </summary>
    public class ShareSysConifgModel
    {
        /// <summary>
        /// TORNEZAHelper treats only an empty string here as a failed setting.
        /// </summary>
        public string tradingSystemCode { get; set; }
        public string serviceUrl { get; set; }
        public string clientId { get; set; }
        /// <summary>
        /// Joined with clientId and Base64-encoded into the Basic Authorization value.
        /// </summary>
        public string clientSecret { get; set; }
        /// <summary>
        /// Used as the HMAC-SM3 key for every request signature.
        /// </summary>
        public string signatureSecret { get; set; }
        /// <summary>
        /// CAShareApi posts every request to this URL. It does not read serviceUrl.
        /// </summary>
        public string callbackRequestUrl { get; set; }
    }
    /// <summary>
    /// The property initializers supply values whenever the input JSON leaves those keys out.
    /// </summary>
    public class EncryptionFileModel
    {
        /// <summary>
        /// 需要加密的文件
        /// </summary>
        public List<string> awaitingEncryptionFileList { get; set; }
        /// <summary>
        /// 加密的文件
        /// </summary>
        public string outFilePath { get; set; }
        /// <summary>
        /// url,是指cas应用的服务地址
        /// </summary>
        public string serviceUrl { get; set; } = "http://192.168.0.134:83";
        /// <summary>
        /// 客户端名称
        /// </summary>
        public string tradingSystemCode { get; set; } = "A123";
    }
    public class DecryptUserInfoModel
    {
        public string tid { get; set; }
        public string accessToken { get; set; }
        public string decryptionUserType { get; set; }
        public string idCardHash { get; set; }
        public string orgCode { get; set; }
    }
}
