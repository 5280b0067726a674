using System.Collections.Generic;

namespace MitaVo
{
    /// <summary>
    /// 智能证书-证书申请
    /// </summary>
    public class SmartCertificateEntity
    {
        /// <summary>
        /// 企业全称
        /// 该字段当传统企业证书申请、代理人企业证书申请时必填。
        /// </summary>
        public string enterprise { get; set; }

        /// <summary>
        /// 单位名称
        /// 该字段当传统组织机构证书申请、代理人组织机构证书申请时必填。
        /// </summary>
        public string department { get; set; }

        /// <summary>
        /// 证件类型
        /// 身份证：1，
        /// 港澳通行证:2，
        /// 台湾身份证:3，
        /// 港澳居住证：4，
        /// 台湾居住证：5，
        /// 外国护照：6，
        /// 台胞证：7
        /// 该字段当证书类型为个人普通签名证书或集体机构授权代理人时且techSolution为传统方案1时必填。
        /// </summary>
        public string idType { get; set; }

        /// <summary>
        /// 证件号码
        /// </summary>
        public string idNumber { get; set; }

        /// <summary>
        /// 联系手机号
        /// </summary>
        public string phoneNumber { get; set; }

        /// <summary>
        /// 责任人姓名
        /// 该字段当集体机构授权代理人、传统企业证书申请、代理人企业证书申请、传统组织机构证书申请、代理人组织机构证书申请时必填。
        /// </summary>
        public string ownerName { get; set; }

        /// <summary>
        /// 申请主体名称
        ///集体机构授权代理人：公安身份认证号
        ///个人证书：个人姓名
        ///企业证书：企业名称
        ///机构证书：机构名称
        ///设备证书：设备名称
        /// </summary>
        public string commonName { get; set; }

        /// <summary>
        /// SuperID
        /// </summary>
        public string organization { get; set; }

        /// <summary>
        /// 统一社会信用代码或者营业执照号
        /// </summary>
        public string organizationUnit { get; set; }

        /// <summary>
        /// No required-when rules are stated for these attributes, and this class checks none of
        /// them.
        /// </summary>
        public string country { get; set; }

        public string province { get; set; }

        public string city { get; set; }

        public string districtCounty { get; set; }

        public string givenName { get; set; }

        public string email { get; set; }

        /// <summary>
        /// Custom certificate extensions. Null unless set, so check before iterating.
        /// </summary>
        public List<ExtensionEntity> extraExtension { get; set; }
    }
    /// <summary>
    /// One custom extension. oid keys it in dotted object-identifier form, and value and name are
    /// carried with it.
    /// </summary>
    public class ExtensionEntity
    {
        public string oid { get; set; }

        public string value { get; set; }

        public string name { get; set; }
    }
}
