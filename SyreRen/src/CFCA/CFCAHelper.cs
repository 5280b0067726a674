/*
 * Builds the signed parameter sets for certificate service requests. Each Get…Param builder turns
 * fields of a CFCAEntity into an XML <Request> document, Base64-encodes its UTF-8 text and passes
 * it with a request type code to GetDicParam. GetDicParam adds appkeyid and a timestamp, then
 * hands the dictionary to DataSignHelper.GetSign. GetParam picks one of four builders by
 * entity.ApplyName, and GetQueryParam is called on its own. Each builder returns a RetEntity: on
 * success code is "200" and data holds the dictionary; if any step throws, msg holds the exception
 * message.
 */
using SyreRen.Common;
using SyreRen.EncDec;
using MitaVo;
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace SyreRen.CFCA
{
    public class CFCAHelper
    {
        /// <summary>
        /// Turns a field into XML text. Null becomes an empty string, and anything else goes
        /// through ToString with &lt;, &gt;, &amp;, " and ' replaced by entity references, so
        /// "A&amp;B" is written as "A&amp;amp;B" and cannot open or close an element. Only
        /// GetApplyParam uses it; the other builders concatenate field values as they are.
        /// </summary>
        private static string XmlText(object value)
        {
            return value == null ? "" : SecurityElement.Escape(value.ToString());
        }
        /// <summary>
        /// 获取公共参数
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="requestdata"></param>
        /// <param name="requesttype"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetDicParam(CFCAEntity entity, string requestdata, string requesttype)
        {
            // Only the two credentials are copied into a separate DsfEntity, so the test override
            // below changes what is sent and signed without touching the caller's entity.
            DsfEntity dsfEntity = new DsfEntity();
            dsfEntity.appkeyid = entity.appkeyid;
            dsfEntity.datasign = entity.datasign;
            string AppKeyId = ConfigHelper.GetConfigValue("AppKeyId");
            // When the configured AppKeyId is "gmtest", the entity's appkeyid and datasign are
            // ignored and fixed test values are used both for the appkeyid parameter and for the
            // GetSign call.
            if (AppKeyId == "gmtest")
            {
                dsfEntity.appkeyid = "gmtest";
                dsfEntity.datasign = "YOUR_TEST_DATASIGN";
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // All four entries are added before GetSign is called; an entry added after that call
            // would not be present in dic when GetSign runs. The keys are distinct, so Add cannot
            // throw for a duplicate here.
            dic.Add("appkeyid", dsfEntity.appkeyid);    //第三方机构分配的 appkeyid
            dic.Add("requestdata", requestdata);    //业务请求数据(Base64编码)
            dic.Add("requesttype", requesttype);  //业务请求类型
            // Local machine time in 24-hour form with one-second precision, so two requests built
            // within the same second carry the same timestamp.
            dic.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); //时间戳
            // dic is passed by reference, so the dictionary returned is whatever GetSign leaves in
            // the variable, whether it adds entries to the same instance or replaces it.
            DataSignHelper.GetSign(dsfEntity.datasign, ref dic);//得到数据签名
            return dic;
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static RetEntity<Dictionary<string, string>> GetParam(CFCAEntity entity)
        {
            RetEntity<Dictionary<string, string>> ret = new RetEntity<Dictionary<string, string>>();
            // String matching is exact and case-sensitive, so "applyanddownload", a null ApplyName
            // and any other value all reach default, where only msg is set and code keeps
            // RetEntity's default. GetQueryParam has no case in this switch.
            switch (entity.ApplyName)
            {
                case "ApplyAndDownload":
                    ret = GetApplyParam(entity);
                    break;
                case "RenewAndDownload":
                    ret = GetReNewParam(entity);
                    break;
                case "UpdateAndDownload":
                    ret = GetUpdateParam(entity);
                    break;
                case "ModifyAndDownload":
                    ret = GetModifyParam(entity);
                    break;
                default:
                    ret.msg = "不支持这种申请调用";
                    break;
            }
            return ret;
        }

        /// <summary>
        /// 获取申请参数
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static RetEntity<Dictionary<string, string>> GetApplyParam(CFCAEntity entity)
        {
            // Builds the certificate application request, sent as type "3401". Unlike the other
            // builders, it escapes its string fields through XmlText and may overwrite
            // entity.Email. ret.code becomes "200" only after GetDicParam returns, so an exception
            // anywhere leaves code unset, data null and msg holding the exception text.
            RetEntity<Dictionary<string, string>> ret = new RetEntity<Dictionary<string, string>>();
            try
            {
                StringBuilder request = new StringBuilder();
                request.Append("");
                request.Append("<Request>");
                //此参数表示证书和密钥的有效时间，单位:月.比如:6 
                //非必选。此参数的值必填1、3、6、12其中一个值,
                //非必选。非必选参数优先级：1：Period；2：NotAfter；
                //非必选。如果period与NotAfter同时传入时将以period为准；
                if (entity.Period > 0)
                {
                    // Period is written only when positive, so 0 or a negative value leaves the
                    // element out entirely. NotAfter on the next line is always written, as an
                    // empty element when null.
                    request.Append("<Period>" + entity.Period.ToString() + "</Period>");
                }
                //此参数表示证书和密钥的有效时间，
                //格式:yyyy-mm-dd（2016-1-1）。
                request.Append("<NotAfter>" + XmlText(entity.NotAfter) + "</NotAfter>");
                //此参数表示用户的编号
                request.Append("<Person>" + XmlText(entity.Person) + "</Person>");
                request.Append("<KeyNo>"+ XmlText(entity.KeyNo) +"</KeyNo>");   
                //此参数表示证书细分类型。由服务商提供。
                request.Append("<TemplateId>"+ XmlText(entity.TemplateId) +"</TemplateId>");   
                //此参数表示需要申请的公钥长度。
                request.Append("<KeyLength>" + entity.KeyLength.ToString() + "</KeyLength>");   
                //此参数表示证书绑定的用户名。若申请个人证书，SubscriberName填写个人的名称；申请企业/机构证书，SubscriberName填写企业/机构的名称
                request.Append("<SubscriberName>" + XmlText(entity.SubscriberName) + "</SubscriberName>");   
                //此参数表示证书绑定的用户证件类型。
                request.Append("<IdentificationType>" + XmlText(entity.IdentificationType) + "</IdentificationType>");   
                //此参数表示证书绑定的用户证件号码。
                request.Append("<IdentificationNo>" + XmlText(entity.IdentificationNo) + "</IdentificationNo>");
                //此参数表示用户邮箱，为空或格式不正确时使用默认邮箱
                if (string.IsNullOrEmpty(entity.Email))
                {
                    // A null or empty Email, or one rejected by ValidateHelper's EMail pattern, is
                    // replaced with a fixed default address. The assignment is made on the
                    // caller's entity, so the replacement is still there after this method
                    // returns.
                    entity.Email = "1@qq.com";
                }
                else
                {
                    if (!ValidateHelper.Validate(entity.Email, ValidateHelper.enumValidateType.EMail))
                    {
                        entity.Email = "1@qq.com";
                    }
                }
                request.Append("<Email>" + XmlText(entity.Email) + "</Email>");
                //证书是否需要包含邮件公钥加密密钥对
                request.Append("<IsSecurityEmailCert>" + XmlText(entity.IsSecurityEmailCert) + "</IsSecurityEmailCert>");
                //此参数表示证书绑定的用户手机号
                request.Append("<PhoneNo>" + XmlText(entity.PhoneNo) + "</PhoneNo>");
                //此参数表示证书绑定的用户地址。
                request.Append("<Address>" + XmlText(entity.Address) + "</Address>");
                request.Append("<SubscriberNameInDn>" + XmlText(entity.SubscriberNameInDn) + "</SubscriberNameInDn>");
                //此参数表示个人/企业的系统标示。由服务商提供
                request.Append("<SysIdentification>" + XmlText(entity.SysIdentification) + "</SysIdentification>");
                //此参数表示用户的身份编号，唯一标识用户身份，便于其它应用系统据此查询用户证书信息。
                request.Append("<SubscriberIdentification>" + XmlText(entity.SubscriberIdentification) + "</SubscriberIdentification>");
                // ExtensionInfo is appended without XmlText, so its contents, including any
                // markup, go into the request unchanged; a null value yields an empty element.
                request.Append("<ExtensionInfo>" + entity.ExtensionInfo + "</ExtensionInfo>");
                request.Append("<Csr>" + XmlText(entity.Csr) + "</Csr>");
                request.Append("<CsrSub>" + XmlText(entity.CsrSub) + "</CsrSub>");
                request.Append("</Request>");
                // The finished XML string is Base64-encoded with the "utf-8" encoding name and
                // becomes the requestdata entry. Each builder ends with the same two steps,
                // differing only in the type code.
                string requestdata = Base64Helper.EncodeBase64("utf-8", request.ToString());
                Dictionary<string, string> dic = GetDicParam(entity, requestdata, "3401");
                ret.code = "200";
                ret.data = dic;
            }
            catch (Exception ex)
            {
                // Only msg is set on failure, so callers can tell success only by code being "200"
                // or data being non-null.
                ret.msg = ex.Message;
            }
            return ret;
        }


        /// <summary>
        /// 续期证书
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static RetEntity<Dictionary<string, string>> GetReNewParam(CFCAEntity entity)
        {
            // Builds the renewal request, sent as type "3403", from SerialNo, KeyLength and Csr.
            // None of these values is escaped, so a serial or CSR containing < or & is inserted as
            // is.
            RetEntity<Dictionary<string, string>> ret = new RetEntity<Dictionary<string, string>>();
            try
            {
                StringBuilder request = new StringBuilder();
                request.Append("");
                request.Append("<Request>");
                //此参数表示证书序列号。
                request.Append("<SerialNo>" + entity.SerialNo+"</SerialNo>");
                //此参数表示需要申请的公钥长度。
                request.Append("<KeyLength>" + entity.KeyLength.ToString() + "</KeyLength>");   
                // NotAfter and CsrSub are always sent as empty elements here, whatever the entity
                // holds.
                request.Append("<NotAfter></NotAfter>");
                request.Append("<Csr>" + entity.Csr + "</Csr>");
                request.Append("<CsrSub></CsrSub>");
                request.Append("</Request>");
                string requestdata = Base64Helper.EncodeBase64("utf-8", request.ToString());
                Dictionary<string, string> dic = GetDicParam(entity, requestdata, "3403");
                ret.code = "200";
                ret.data = dic;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 修改证书
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static RetEntity<Dictionary<string, string>> GetModifyParam(CFCAEntity entity)
        {
            // Builds the modification request, sent as type "3401B". SerialNo, SubscriberName,
            // IdentificationNo, ExtensionInfo and Csr are always written, as empty elements when
            // null, and none is escaped.
            RetEntity<Dictionary<string, string>> ret = new RetEntity<Dictionary<string, string>>();
            try
            {
                StringBuilder request = new StringBuilder();
                request.Append("");
                request.Append("<Request>");
                request.Append("<SerialNo>"+ entity.SerialNo + "</SerialNo>");
                request.Append("<SubscriberName>" + entity.SubscriberName + "</SubscriberName>");
                request.Append("<IdentificationNo>" + entity.IdentificationNo + "</IdentificationNo>");
                //此参数表示证书绑定的用户证件类型，为空时不传
                if (!string.IsNullOrEmpty(entity.IdentificationType))
                {
                    request.Append("<IdentificationType>" + entity.IdentificationType + "</IdentificationType>");
                }
                // signcert follows the same rule as IdentificationType: it is left out of the XML
                // when null or empty, rather than sent as an empty element.
                if (!string.IsNullOrEmpty(entity.signcert))
                {
                    request.Append("<signcert>" + entity.signcert + "</signcert>");
                }
                request.Append("<ExtensionInfo>" + entity.ExtensionInfo + "</ExtensionInfo>");
                request.Append("<Csr>" + entity.Csr + "</Csr>");
                request.Append("<CsrSub></CsrSub>");
                request.Append("</Request>");
                string requestdata = Base64Helper.EncodeBase64("utf-8", request.ToString());
                Dictionary<string, string> dic = GetDicParam(entity, requestdata, "3401B");
                ret.code = "200";
                ret.data = dic;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 密钥更新证书
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static RetEntity<Dictionary<string, string>> GetUpdateParam(CFCAEntity entity)
        {
            // Builds the key-update request, sent as type "3402", from SerialNo, KeyLength,
            // Period, NotAfter and Csr, all unescaped.
            RetEntity<Dictionary<string, string>> ret = new RetEntity<Dictionary<string, string>>();
            try
            {
                StringBuilder request = new StringBuilder();
                request.Append("");
                request.Append("<Request>");
                request.Append("<SerialNo>" + entity.SerialNo + "</SerialNo>");
                request.Append("<KeyLength>" + entity.KeyLength.ToString() + "</KeyLength>");
                // Unlike GetApplyParam, Period is written even when it is not positive, so an
                // unset value of 0 is sent as <Period>0</Period>, alongside NotAfter.
                request.Append("<Period>" + entity.Period.ToString() + "</Period>");
                request.Append("<NotAfter>" + entity.NotAfter + "</NotAfter>");
                request.Append("<Csr>" + entity.Csr + "</Csr>");
                request.Append("<CsrSub></CsrSub>");
                // When present, signcert is the last element, after the empty CsrSub.
                if (!string.IsNullOrEmpty(entity.signcert))
                {
                    request.Append("<signcert>" + entity.signcert + "</signcert>");
                }
                request.Append("</Request>");
                string requestdata = Base64Helper.EncodeBase64("utf-8", request.ToString());
                Dictionary<string, string> dic = GetDicParam(entity, requestdata, "3402");
                ret.code = "200";
                ret.data = dic;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 查询证书
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static RetEntity<Dictionary<string, string>> GetQueryParam(CFCAEntity entity)
        {
            // Builds the query request, sent as type "3301", with SerialNo, SubscriberName,
            // IdentificationNo and SubjectDn always written, as empty elements when null. It is
            // reached only by calling it directly.
            RetEntity<Dictionary<string, string>> ret = new RetEntity<Dictionary<string, string>>();
            try
            {
                StringBuilder request = new StringBuilder();
                request.Append("");
                request.Append("<Request>");
                request.Append("<SerialNo>" + entity.SerialNo + "</SerialNo>");
                request.Append("<SubscriberName>" + entity.SubscriberName + "</SubscriberName>");
                request.Append("<IdentificationNo>" + entity.IdentificationNo + "</IdentificationNo>");
                request.Append("<SubjectDn>" + entity.SubjectDn + "</SubjectDn>");
                request.Append("</Request>");

                string requestdata = Base64Helper.EncodeBase64("utf-8", request.ToString());
                Dictionary<string, string> dic = GetDicParam(entity, requestdata, "3301");
                ret.code = "200";
                ret.data = dic;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }
    }
}
