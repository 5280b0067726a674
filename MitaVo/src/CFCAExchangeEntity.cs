/*
 * XML-mapped types for a certificate query response. CFCAResponseQueryEntity holds a Head with
 * transaction code, time, result code and message, and a Body whose Certlist holds CFCAEntity
 * items. The XmlType attributes set each type's XML type name, while properties map to elements
 * under their own names. Apart from KeyLength and Period, every leaf field is a string, so values
 * arrive as raw text with no date or number parsing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MitaVo
{
    [Serializable]
    [XmlType("Response")]
    public class CFCAResponseQueryEntity
    {
        /// <summary>
        /// 包头
        /// </summary>
        public CFCAResponseHeadEntity Head { get; set; }
        /// <summary>
        /// Body has no initializer and stays null if the response lacks a Body element, so check it
        /// before reaching Certlist.
        /// </summary>
        public CFCAResponseBodyEntity Body { get; set; }
    }

    [Serializable]
    [XmlType("Head")]
    public class CFCAResponseHeadEntity
    {
        /// <summary>
        /// 请求的交易代码
        /// </summary>
        public string TxType { get; set; }
        /// <summary>
        /// TxTime is kept as text; nothing here parses it into a date.
        /// </summary>
        public string TxTime { get; set; }
        /// <summary>
        /// 0:成功 -1:失败... 详情见接口文档响应结果表
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 响应描述
        /// </summary>
        public string Message { get; set; }
    }

    [Serializable]
    [XmlType("Body")]
    public class CFCAResponseBodyEntity
    {
        /// <summary>
        /// Certlist has no initializer, so it is null unless it is set or filled by
        /// deserialization.
        /// </summary>
        public List<CFCAEntity> Certlist { get; set; }
    }

    [Serializable]
    [XmlType("Item")]
    public class CFCAEntity
    {

        public string SubscriberName { get; set; }
        public string IdentificationType { get; set; }
        public string IdentificationNo { get; set; }
        public string Email { get; set; }
        public string OrganizationId { get; set; }
        public string CaName { get; set; }
        public string TemplateId { get; set; }
        public string SubjectDn { get; set; }
        public string SerialNo { get; set; }
        public string CertStatus { get; set; }
        public string NotBefore { get; set; }
        public string NotAfter { get; set; }
        public string AuthCodeSendMode { get; set; }
        public string CertType { get; set; }
        public string KeyAlg { get; set; }
        /// <summary>
        /// KeyLength and Period are ints. During XML deserialization, an empty or non-numeric
        /// element fails the whole read rather than yielding 0.
        /// </summary>
        public int KeyLength { get; set; }
        public string HashAlg { get; set; }
        public int Period { get; set; }
        public string IsSecurityEmailCert { get; set; }
        public string PhoneNo { get; set; }
        public string Address { get; set; }

        public string SubscriberNameInDn { get; set; }
        public string SysIdentification { get; set; }
        public string SubscriberIdentification { get; set; }

        public string ExtensionInfo { get; set; }

        #region 新增字段2020-06-03
        /// <summary>
        /// 证书请求
        /// </summary>
        public string Csr { get; set; }
        /// <summary>
        /// 二级证书请求文件，格式为PKCS#10
        /// </summary>
        public string CsrSub { get; set; }
        /// <summary>
        /// 签名证书，以BASE64编码
        /// </summary>
        public string SignatureCert { get; set; }
        /// <summary>
        /// 加密证书，以BASE64编码
        /// </summary>
        public string EncryptionCert { get; set; }
        /// <summary>
        /// 加密私钥信息，以BASE64编码
        /// </summary>
        public string EncryptionPrivateKey { get; set; }
        /// <summary>
        /// 申请项目
        /// </summary>
        public string ApplyName { get; set; }





        /// <summary>
        /// 签名证书（中创要的）
        /// </summary>

        public string signcert { get; set; }
        public string Person { get; set; }

        /// <summary>
        /// 锁号
        /// </summary>
        public string KeyNo { get; set; }
        #endregion

        /// <summary>
        /// appkeyid and datasign carry preset strings on every new instance. Deserialization leaves
        /// them at these values when the XML lacks those elements, and serialization writes them
        /// out.
        /// </summary>
        public string appkeyid { get; set; } = "YOUR_APP_KEY_ID";
        public string datasign { get; set; } = "YOUR_APP_SECRET";
    }


}
