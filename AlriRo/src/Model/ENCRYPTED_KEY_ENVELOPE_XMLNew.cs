/*
 * Newer envelope model. XmlType gives its root the same element name as
 * ENCRYPTED_KEY_ENVELOPE_XML, while its attributes change the layout: extension certificate
 * serials become repeated EXT_ENCRYPTION_CERT_SN items, and ENCRYPTION_MODE starts as ONLY_BIDDER
 * even if never set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AlriRo.Model
{
    [Serializable()]
    [XmlType("ENCRYPTED_KEY_ENVELOPE_XML")]
    public class ENCRYPTED_KEY_ENVELOPE_XMLNew
    {
        /// <summary>
        /// 加密用户机构代码
        /// </summary>
        public String ORG_CODE { get; set; }

        /// <summary>
        /// 投标人证件哈希
        /// </summary>
        public String ID_CARD_HASH { get; set; }

        /// <summary>
        /// 加密用户类别
        /// </summary>
        public String ENCRYPTION_USER_TYPE { get; set; }

        /// <summary>
        /// 业务系统编码
        /// </summary>
        public String TRADING_SYSTEM_CODE { get; set; }

        public String EXT_ENCRYPTION_MODE { get; set; }
        /// <summary>
        /// 扩展加密证书序列号
        /// </summary>
        [XmlArrayItem("EXT_ENCRYPTION_CERT_SN")]
        public List<String> EXT_ENCRYPTION_CERT_SN_LIST { get; set; }

        /// <summary>
        /// XmlElement drops the list wrapper, so each data entry is written as its own
        /// ENCRYPTED_KEY_DATA_ENVELOPE_LIST element directly under the root, and a null list writes
        /// nothing.
        /// </summary>
        [XmlElement("ENCRYPTED_KEY_DATA_ENVELOPE_LIST")]
        public List<ENCRYPTED_KEY_DATA_ENVELOPE> ENCRYPTED_KEY_DATA_ENVELOPE_LIST { get; set; }

        /// <summary>
        /// 加密方式
        /// </summary>
        public string ENCRYPTION_MODE { get; set; } = "ONLY_BIDDER";
    }

}
