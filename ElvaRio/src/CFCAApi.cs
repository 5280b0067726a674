using MitaVo;
using SyreRen.CFCA;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ElvaRio
{
    /// <summary>
    /// Certificate service calls. The signed request comes from CFCAHelper; data of the reply is a
    /// CFCAResponseQueryEntity whose Certlist holds the certificates.
    /// </summary>
    public class CFCAApi
    {
        /// <summary>
        /// Applies for (or renews, updates, modifies, by entity.ApplyName) a certificate and
        /// returns it with its encryption certificate and key where the CA gives them.
        /// </summary>
        public static RetEntity<CFCAEntity> DownloadCert(CFCAEntity entity, string orderid, string productId, string ywid, string token)
        {
            RetEntity<CFCAEntity> ret = new RetEntity<CFCAEntity>();
            try
            {
                RetEntity<Dictionary<string, string>> param = CFCAHelper.GetParam(entity);
                if (param.code != "200")
                {
                    ret.code = "500";
                    ret.msg = param.msg;
                    return ret;
                }
                string url = "/dev-api/jshr/cfca/download/" + orderid + "/" + productId + "/" + ywid;
                string jsonStr = HttpWebHelper.GetReqData(url, JsonConvert.SerializeObject(param.data), "post", token);
                RetEntity<CFCAResponseQueryEntity> res = JsonConvert.DeserializeObject<RetEntity<CFCAResponseQueryEntity>>(jsonStr);
                ret.code = res.code;
                ret.msg = res.msg;
                if (res.code == "200")
                {
                    ret.data = res.data.Body.Certlist[0];
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return ret;
        }

        /// <summary>
        /// Certificates found by SerialNo, SubscriberName, IdentificationNo or SubjectDn.
        /// </summary>
        public static RetEntity<List<CFCAEntity>> QueryCert(CFCAEntity entity)
        {
            RetEntity<List<CFCAEntity>> ret = new RetEntity<List<CFCAEntity>>();
            try
            {
                RetEntity<Dictionary<string, string>> param = CFCAHelper.GetQueryParam(entity);
                if (param.code != "200")
                {
                    ret.code = "500";
                    ret.msg = param.msg;
                    return ret;
                }
                string jsonStr = HttpWebHelper.GetReqData("/dev-api/jshr/cfca/query", JsonConvert.SerializeObject(param.data), "post", "");
                RetEntity<CFCAResponseQueryEntity> res = JsonConvert.DeserializeObject<RetEntity<CFCAResponseQueryEntity>>(jsonStr);
                ret.code = res.code;
                ret.msg = res.msg;
                if (res.code == "200")
                {
                    ret.data = res.data.Body.Certlist;
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return ret;
        }

        /// <summary>
        /// Puts an issued certificate on the revocation list of its order.
        /// </summary>
        public static RetEntity<object> AddCertCrl(CFCAEntity entity, string token)
        {
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                string jsonStr = HttpWebHelper.GetReqData("/dev-api/jshr/cfca/crl", JsonConvert.SerializeObject(entity), "post", token);
                ret = JsonConvert.DeserializeObject<RetEntity<object>>(jsonStr) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return ret;
        }
    }
}
