using System;
using System.Collections.Generic;

namespace NordaLio
{
    /// <summary>
    /// 读取配置文件
    /// </summary>
    public class ShareSysConifgModel
    {
        /// <summary>
        /// 服务业务标识
        /// tradingSystemCode（由服务方分配，CA提供方通过该标识找到需要调用的接口地址）
        /// </summary>
        public string tradingSystemCode { get; set; }
        /// <summary>
        /// 服务接口地址
        /// </summary>
        public string serviceUrl { get; set; }
        /// <summary>
        /// 应用标识（id） 
        /// 用领取的CA平台数字身份证书签名(与2.5.3使用同一AppKey) ，CA平台后续会启用更安全的验签方式
        /// </summary>
        public string clientId { get; set; }
        /// <summary>
        /// 应用密钥（secret）
        /// </summary>
        public string clientSecret { get; set; }
        /// <summary>
        /// 私钥 -- 用于签名加密
        /// 通过对上述的“非业务数据”进行加签即可得到signature（签名后，再进行Base64编码转换，同条件下编码后参数的值是确定的）
        /// </summary>
        public string signatureSecret { get; set; }
        /// <summary>
        /// 回调接口地址
        /// </summary>
        public string callbackRequestUrl { get; set; }
    }
    /// <summary>
    /// 请求消息体
    /// </summary>
    public class ShareReqModel
    {
        /// <summary>
        /// 业务分类（各CA标准一致）
        /// 电子签章业务场景
        /// </summary>
        public string serviceCode { get; set; }
        /// <summary>
        /// 具体功能编码（各CA标准一致）
        /// </summary>
        public string featureCode { get; set; }
        /// <summary>
        /// 版本号（各CA标准一致）
        /// </summary>
        public string Version { get; set; } = "V1.0.0";
        /// <summary>
        /// Basic认证（各CA标准一致）
        /// </summary>
        public string Authorization { get; set; }
        /// <summary>
        /// 时间戳（秒级）
        /// </summary>
        public string Timestamp { get; set; }
        /// <summary>
        /// 随机数（如UUID）
        /// </summary>
        public string Nonce { get; set; }
        /// <summary>
        /// 服务业务标识（各CA标准一致）
        /// </summary>
        public string TradingSystemCode { get; set; }
        /// <summary>
        /// 签名值（各CA标准一致）
        /// 由clientSecret加签后的值
        /// </summary>
        public string Signature { get; set; }
    }

    /// <summary>
    /// Shared reply envelope. code defaults to "500", so any instance that was never filled in
    /// reads as a failure.
    /// </summary>
    public class ShareResModel<T>
    {
        /// <summary>
        /// 接口正常异常码-各CA端统一
        /// </summary>
        public string code { get; set; } = "500";
        /// <summary>
        /// Null whenever the request failed or the reply carried no data.
        /// </summary>
        public T data { get; set; }
        /// <summary>
        /// Defaults to false. Only a deserialised service reply sets it, and the local fallback
        /// JSON leaves it false.
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 信息
        /// </summary>
        public string msg { get; set; }
    }

    /// <summary>
    /// 二维码信息
    /// </summary>
    public class QRCodeModel {
        /// <summary>
        ///唯一交易代码
        /// 例如（密钥云·横琴CA）：04500FFE9FA4E79AA559E9DEA3CEDC089B4E726CF1134719160ECCED7F168A3213F750481134F94CBDD3861E0383996F5E06AA9E2246D896DB35E3E5A68F1E75C6EE7A3C6DC60471BF11E9A717185
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 二维码图片--不同CA系统使用，如果CA方没有生成的话，CA方根据：qrCodeType和qrCodeShowText 生成
        /// </summary>
        public string qrCodeImageBase64 { get; set; }
        /// <summary>
        /// 二维码展示文案
        /// </summary>
        public string qrCodeShowText { get; set; }
        /// <summary>
        /// 扫码后跳转页--意义不大
        /// </summary>
        public string qrCodeJumpUrl { get; set; }
        /// <summary>
        /// 跳转链接文案
        /// </summary>
        public string hyperLinkText { get; set; }
    }

    /// <summary>
    /// 二维码状态信息
    /// </summary>
    public class QRCodeScannedStatusModel { 
        /// <summary>
        /// 唯一交易代码
        /// 例如（密钥云·横琴CA）：04500FFE9FA4E79AA559E9DEA3CEDC089B4E726CF1134719160ECCED7F168A3213F750481134F94CBDD3861E0383996F5E06AA9E2246D896DB35E3E5A68F1E75C6EE7A3C6DC60471BF11E9A717185
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 扫码状态--00-二维码已被扫；01-二维码已授权认证（QR_CODE_SIGNATURE_AUTHORIZED、QR_CODE_ENCRYPT_AUTHORIZED）；02-二维码未被扫
        /// </summary>
        public string scannedStatus { get; set; }
        /// <summary>
        /// 二维码类型（QR_CODE_LOGIN 登陆、【QR_CODE_SIGNATURE_AUTHORIZED 签名认证】、【QR_CODE_ENCRYPT_AUTHORIZED 加密认证】）
        /// </summary>
        public string qrCodeType { get; set; }
    }
    /// <summary>
    /// 签名证书-用户信息
    /// </summary>
    public class UserAuthInfoModel
    {
        /// <summary>
        /// 唯一交易代码 tid
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 机构交易码
        /// </summary>
        public string orgTransactionCode { get; set; }
        /// <summary>
        /// 个人交易码
        /// </summary>
        public string personalTransaction { get; set; }
        /// <summary>
        /// 用户签名证书编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 身份证哈希
        /// </summary>
        public string idCardHash { get; set; }
        /// <summary>
        /// 机构统一编码
        /// </summary>
        public string orgCode { get; set; }
        /// <summary>
        /// 个人或企业的名字
        /// </summary>
        public string orgName { get; set; }
        /// <summary>
        /// 登录用户的类型
        /// </summary>
        public string loginUserType { get; set; }
        public string personalName { get; set; }
        /// <summary>
        /// 签名证书
        /// </summary>
        public string signatureCert { get; set; }
        /// <summary>
        /// 公钥算法描述（各CA标准一致）
        /// </summary>
        public string publicKeyAlgorithm { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string telephoneNumber { get; set; }
        /// <summary>
        /// 证件类型(各CA标准一致)
        /// </summary>
        public string idCardType { get; set; }
        /// <summary>
        /// 证件类型（各CA标准一致)
        /// </summary>
        public string orgLicenceType { get; set; }
        /// <summary>
        /// 签名证书所属CA机构类型（各CA标准一致)
        /// </summary>
        public string caOrgType { get; set; }
        /// <summary>
        /// 签名证书SN
        /// </summary>
        public string signatureCertSn { get; set; }
        public string dataSignatureValue { get; set; }
        public string signatureData { get; set; }
    }

    /// <summary>
    /// 消息签名值和数字身份证书信息(服务端)
    /// </summary>
    public class MessageSignatureValueModel
    {
        /// <summary>
        /// 唯一交易代码
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 用户信息WS的原文签名值
        /// </summary>
        public string messageSignatureValue { get; set; }
        /// <summary>
        /// 签名数据原文
        /// </summary>
        public string signatureMessage { get; set; }
        /// <summary>
        /// 签名证书SN
        /// </summary>
        public string signatureCertSn { get; set; }
        /// <summary>
        /// 签名证书
        /// </summary>
        public string signatureCert { get; set; }
        /// <summary>
        /// 公钥算法
        /// </summary>
        public string publicKeyAlgorithm { get; set; }
        /// <summary>
        /// 签名证书所属CA机构类型
        /// </summary>
        public string caOrgType { get; set; }
        /// <summary>
        /// 签名用户类型
        /// </summary>
        public string signatureUserType { get; set; }
    }

    /// <summary>
    /// 签名验签值
    /// </summary>
    public class SignatureValueModel
    {
        /// <summary>
        /// 签名验签值结果
        /// </summary>
        public bool verifySignatureResult { get; set; }
    }

    /// <summary>
    /// 加密证书用户信息
    /// </summary>
    public class UserEncryptionCertModel {
        /// <summary>
        /// 唯一交易代码
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 个人或企业的名字,可能会用到
        /// </summary>
        public string personalName { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string telephoneNumber { get; set; }
        /// <summary>
        /// 身份证号哈希
        /// </summary>
        public string idCardHash { get; set; }
        /// <summary>
        /// 机构统一编码
        /// </summary>
        public string orgCode { get; set; }
        /// <summary>
        /// 个人或企业的名字不一定有，但根据情况可能有用
        /// </summary>
        public string orgName { get; set; }

        /// <summary>
        /// 加密证书所属用户类型(各CA之间一致)
        /// </summary>
        public string encryptionUserType { get; set; }
        /// <summary>
        /// 公钥算法描述(各CA之间一致)
        /// </summary>
        public string publicKeyAlgorithm { get; set; }
        /// <summary>
        /// 加签证书所属CA机构类型
        /// </summary>
        public string caOrgType { get; set; }
        /// <summary>
        /// 加密证书SN
        /// </summary>
        public string encryptionCertSn { get; set; }
        /// <summary>
        /// 加密证书编码
        /// </summary>
        public string encryptionCert { get; set; }
        /// <summary>
        /// 签名证书SN
        /// </summary>
        public string signatureCertSn { get; set; }
        /// <summary>
        /// 签名证书编码
        /// </summary>
        public string signatureCert { get; set; }
        /// <summary>
        /// 用户信息WS的原文
        /// </summary>
        public string signatureData { get; set; }
        /// <summary>
        /// 上述两个的验签值
        /// </summary>
        public string dataSignatureValue { get; set; }
    }

    /// <summary>
    /// 文件加解密
    /// </summary>
    public class EncryptionFileModel { 
        /// <summary>
        /// 服务地址
        /// </summary>
        public string serviceUrl { get; set; }
        /// <summary>
        /// 服务业务标识
        /// </summary>
        public string tradingSystemCode { get; set; }
        /// <summary>
        /// 文件加密路径集合
        /// </summary>
        public List<string> awaitingEncryptionFileList { get; set; }
        /// <summary>
        /// 加密后的文件路径
        /// </summary>
        public string outFilePath { get; set; }
    }

    /// <summary>
    /// 用户设备密钥封装数据加密
    /// </summary>
    public class DecryptUserInfoModel{
        /// <summary>
        /// 唯一交易代码
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 访问令牌
        /// 验证用户身份的凭据，用于访问平台指定的安全认证接口服务（平台自定义加密）
        /// </summary>
        public string accessToken { get; set; }
        /// <summary>
        /// 解密用户类型
        /// 【PERSONAL-自然人、ORGANIZATION-企业、OTHER_ORGANIZATION-其他组织（只适用政务）】
        /// </summary>
        public string decryptionUserType { get; set; }
        /// <summary>
        /// 身份证号哈希
        /// </summary>
        public string idCardHash { get; set; }
        /// <summary>
        /// 机构统一编码
        /// </summary>
        public string orgCode { get; set; }
    }

    /// <summary>
    /// 上传密钥封装数据信封
    /// </summary>
    public class UploadEncryptedKeyDataEnvelopeMoel {
        /// <summary>
        /// 唯一交易代码
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 访问令牌
        /// 验证用户身份的凭据，用于访问平台指定的安全认证接口服务（平台自定义加密）
        /// </summary>
        public string accessToken { get; set; }
        /// <summary>
        /// 密钥封装数据信封列表
        /// </summary>
        public List<EncryptedKeyDataEnvelopeModel> encryptedKeyDataEnvelopeList { get; set; }
    }

    /// <summary>
    /// 密钥封装数据信封
    /// </summary>
    public class EncryptedKeyDataEnvelopeModel { 
        /// <summary>
        /// 密钥封装数据信封Id
        /// 业务系统生成（保持唯一性）
        /// </summary>
        public string encryptedKeyDataEnvelopeId { get; set; }
        /// <summary>
        /// 加密证书所属CA机构类型
        /// </summary>
        public string caOrgType { get; set; }
        /// <summary>
        /// 加密证书SN
        /// </summary>
        public string encryptionCertSn { get; set; }
        /// <summary>
        /// 已加密的密钥
        /// </summary>
        public string encryptionKey { get; set; }
        /// <summary>
        /// 公钥算法
        /// </summary>
        public string publicKeyAlgorithm { get; set; }
    }

    /// <summary>
    /// 解密数据
    /// </summary>
    public class DecryptedDataModel {
        /// <summary>
        /// 唯一交易代码
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 解密状态信息
        /// </summary>
        public string decryptStatusInfo { get; set; }
        /// <summary>
        /// 解密状态【解密成功-00、解密失败-01】
        /// </summary>
        public string decryptStatus { get; set; }
        /// <summary>
        /// 解密后的key
        /// </summary>
        public string decryptedKey { get; set; }
        /// <summary>
        /// 密钥封装数据信封Id
        /// </summary>
        public string encryptedKeyDataEnvelopeId { get; set; }
    }

    /// <summary>
    /// 电子印章操作模型
    /// </summary>
    public class ElectronicSealSignatureUserInfoModel { 
        /// <summary>
        /// 唯一交易代码
        /// </summary>
        public string tid {  get; set; }
        /// <summary>
        /// 签名原文
        /// </summary>
        public string signatureOriginalText { get; set; }
        /// <summary>
        /// 签名原文验签值
        /// </summary>
        public string originalTextSignatureValue { get; set; }
        /// <summary>
        /// 签名证书SN
        /// </summary>
        public string signatureCertSn { get; set; }
        /// <summary>
        /// 机构交易码
        /// </summary>
        public string orgTransactionCode { get; set; }
        /// <summary>
        /// 个人交易码
        /// </summary>
        public string personalTransactionCode { get; set; }
        /// <summary>
        /// 个人或企业的名字,可能会用到
        /// </summary>
        public string personalName { get; set; }
        /// <summary>
        /// 机构统一编码
        /// </summary>
        public string orgCode { get; set; }
        /// <summary>
        /// 个人或企业的名字不一定有，但根据情况可能有用
        /// </summary>
        public string orgName { get; set; }
        /// <summary>
        /// 用户登录认证后的accessToken
        /// </summary>
        public string accessToken { get; set; }
        /// <summary>
        /// 签署印章时，签名数据的用户类型
        /// 【00:个人,01:公司,02:其他组织】
        /// </summary>
        public string sealSignatureUserType { get; set; }
        /// <summary>
        /// 身份证号哈希
        /// </summary>
        public string idCardHash { get; set; }
        /// <summary>
        /// 签名证书编码
        /// </summary>
        public string signatureCert { get; set; }
        /// <summary>
        /// 公钥算法
        /// </summary>
        public string publicKeyAlgorithm { get; set; }

        public string caOrgCode { get; set; }
    }
    /// <summary>
    /// 查询用户电子印章名称及印章编码请求参数
    /// </summary>
    public class ElectronicUserSealsParamModel { 
        /// <summary>
        ///唯一交易代码
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 自定义生成的token
        /// </summary>
        public string pid { get; set; }
        /// <summary>
        /// 签名数据或印章所属的持有人类型
        /// 【00:个人,01:公司,02:其他组织】
        /// </summary>
        public string sealBelongType { get; set; }
        /// <summary>
        /// 机构交易码
        /// </summary>
        public string orgTransactionCode { get; set; }
        /// <summary>
        /// 个人交易码
        /// </summary>
        public string personalTransactionCode { get; set; }
        /// <summary>
        /// 身份证号哈希
        /// </summary>
        public string idCardHash { get; set; }
        /// <summary>
        /// 机构统一编码
        /// </summary>
        public string orgCode { get; set; }
        /// <summary>
        /// 服务业务标识（各CA标准一致）
        /// </summary>
        public string tradingSystemCode { get; set; }
        /// <summary>
        /// 用户登录认证后的accessToken
        /// </summary>
        public string accessToken { get; set; }
    }
    /// <summary>
    /// 查询用户电子印章名称及印章编码响应参数
    /// </summary>
    public class ElectronicUserSealsResultModel { 
        /// <summary>
        /// 印章类型【00、手写签名 01、公章 02、合同章 03、财务章 04、人名章 05、法定代表人章 06、人名章/法定代表人章 07、人名章长方形 08、手绘人名章】
        /// </summary>
        public string sealType { get; set; }
        /// <summary>
        /// 印章图片；多种类型集成不同的图片效果亦不同
        /// </summary>
        public string sealImage { get; set; }
        /// <summary>
        /// 印章所属持有人 【00-个人，01-公司，02-其他组织】
        /// </summary>
        public string sealBelongType { get; set; }
        /// <summary>
        /// 外链URL地址
        /// </summary>
        public string sealUrl { get; set; }
        /// <summary>
        /// 印章名称
        /// </summary>
        public string sealName { get; set; }
        /// <summary>
        /// 印章编码
        /// </summary>
        public string sealSn { get; set; }
    }
    /// <summary>
    /// 其它Model
    /// </summary>
    public class ElectronicUserSealsInfoModel { 
        /// <summary>
        /// 印章类型
        /// </summary>
        public string sealType { get; set; }
        /// <summary>
        /// 印章图片-base64
        /// </summary>
        public string sealImageBase64 { get; set; }

        /// <summary>
        /// In pixels, from the SealTypeEnum table. 113 is the fallback for an unknown type.
        /// </summary>
        public float width { get; set; }
        public float height { get; set; }
        /// <summary>
        /// 印章所属持有人 【00-个人，01-公司，02-其他组织】
        /// </summary>
        public string sealBelongType { get; set; }
        /// <summary>
        /// 外链URL地址
        /// </summary>
        public string sealUrl { get; set; }
        /// <summary>
        /// 印章名称
        /// </summary>
        public string sealName { get; set; }
        /// <summary>
        /// 印章编码
        /// </summary>
        public string sealSn { get; set; }

        /// <summary>
        /// 印章详情-用于盖章的时候，如果走新方案2，则使用本实体
        /// </summary>
        public ElectronicUserSealInfoResultModel sealInfo { get; set; } = new ElectronicUserSealInfoResultModel();
    }
    /// <summary>
    /// One row of the seal size table in ShareHelper.GetSealTypes. It is a class with public
    /// fields, not a C# enum.
    /// </summary>
    public class SealTypeEnum {
        /// <summary>
        /// 印章类型【00、手写签名 01、公章 02、合同章 03、财务章 04、人名章 05、法定代表人章 06、人名章/法定代表人章 07、人名章长方形 08、手绘人名章】
        /// </summary>
        public string type;
        /// <summary>
        /// Display text only. Lookup uses type.
        /// </summary>
        public string desc;
        /// <summary>
        /// 印章图片宽
        ///处理逻辑：一般情况下，有效区域与印章图片大小一致
        /// </summary>
        public int widthPx;
        /// <summary>
        /// 印章图片高
        ///处理逻辑：一般情况下，有效区域与印章图片大小一致
        /// </summary>
        public int heightPx;

        /// <summary>
        /// All fields are public and can be changed. GetItem returns a fresh object on each call,
        /// so changes never reach the table.
        /// </summary>
        public SealTypeEnum(string type, string desc, int widthPx, int heightPx) {
            this.type = type;
            this.desc = desc;
            this.widthPx = widthPx;//默认定死多少px
            this.heightPx = heightPx;//默认定死多少px
        }
    }

    /// <summary>
    /// 查询用户某个印章的详情
    /// </summary>
    public class ElectronicUserSealInfoParamModel {
        /// <summary>
        /// 唯一交易代码
        /// </summary>
        public string tid { get; set; }
        /// <summary>
        /// 印章编码
        /// </summary>
        public string sealSn { get; set; }
        /// <summary>
        /// 签名证书SN
        /// </summary>
        public string signatureCertSn { get; set; }
        /// <summary>
        /// 用户登录认证后的accessToken
        /// </summary>
        public string accessToken { get; set; }
        /// <summary>
        /// 签名证书所属CA机构类型
        /// </summary>
        public string caOrgCode { get; set; }
    }

    /// <summary>
    /// The seal details arrive as one opaque string. This library never parses it.
    /// </summary>
    public class ElectronicUserSealInfoResultModel { 
        /// <summary>
        /// 印章详情
        /// </summary>
        public string sealInfo { get; set; }
    }

    /// <summary>
    /// Field names must match the service's JSON keys exactly, because Newtonsoft serialises them
    /// as written.
    /// </summary>
    public class ElectronicSignatureOriginalTexteParam
    {
        /// <summary>
        /// 签名原文ID（保持唯一性）
        /// </summary>
        public string signatureOriginalTextId { get; set; }
        /// <summary>
        /// 签名原文base64内容
        /// </summary>
        public string signatureOriginalText { get; set; }
    }

    /// <summary>
    /// 上传签名原文-请求
    /// </summary>
    public class ElectronicUploadSignatureOriginalTextParamModel {
        /// <summary>
        /// These property names are the JSON keys sent to uploadSignatureOriginalText. Renaming one
        /// changes the request.
        /// </summary>
        public string tid { get; set; }
        public string pid { get; set; }
        public string sealSn { get; set; }
        public string sealType { get; set; }
        public string electronicSignatureUserType { get; set; }
        public string orgTransactionCode { get; set; }
        public string personalTransactionCode { get; set; }
        public string tradingSystemCode { get; set; }
        public string accessToken { get; set; }
        /// <summary>
        /// Initialised to an empty list, so a parameter left unset serialises as [] rather than
        /// null.
        /// </summary>
        public List<ElectronicSignatureOriginalTexteParam> signatureOriginalTextList { get; set; } = new List<ElectronicSignatureOriginalTexteParam>();
        public string signContinued { get; set; }
    } 
    /// <summary>
    /// 上传签名原文-响应
    /// </summary>
    public class ElectronicUploadSignatureOriginalTextResultModel { 
        public string tid { get; set; }
    }
    /// <summary>
    /// 获取原文的签名值请求
    /// </summary>
    public class ElectronicOriginalTextSignatureValueParamModel { 
        
        public string tid { get; set; }
    }

    /// <summary>
    /// 获取原文的签名值响应
    /// </summary>
    public class ElectronicOriginalTextSignatureValueResultModel { 
         public string tid { get; set; }
        public string sealSn { get; set; }
        /// <summary>
        /// Initialised empty, but a JSON null in the reply replaces it with null.
        /// </summary>
        public List<ElectronicSignatureOriginalTextResult> signatureOriginalTextList { get; set; } = new List<ElectronicSignatureOriginalTextResult>();
    }

    /// <summary>
    /// Matched to an uploaded text by signatureOriginalTextId, the Guid made in
    /// UploadSignatureOriginalText.
    /// </summary>
    public class ElectronicSignatureOriginalTextResult
    {
        /// <summary>
        /// 签名原文ID（保持唯一性）
        /// </summary>
        public string signatureOriginalTextId { get; set; }
        /// <summary>
        /// 签名原文base64内容
        /// </summary>
        public string signatureOriginalText { get; set; }
        /// <summary>
        /// 原文签名值
        /// </summary>
        public string originalTextSignatureValue { get; set; }
    }
}
