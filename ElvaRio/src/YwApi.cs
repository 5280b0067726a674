/*
 * Serves the business-record endpoints and the code tables used to label and classify business
 * records. Each request method builds a path, or a JSON body from the whole entity, and passes it
 * with the token to HttpWebHelper.GetReqData, then parses the reply into a RetEntity. A reply that
 * parses to null becomes a fresh result with code "500", so callers always get an object back. The
 * GET methods also write the raw reply to the log. The remaining methods only compare strings and
 * make no request, and no state is kept between calls.
 */
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ElvaRio
{
    /// <summary>
    /// Wraps the business-record endpoints; each call returns a RetEntity and turns exceptions into
    /// code "500".
    /// </summary>
    public class YwApi
    {
        /// <summary>
        /// Sends the whole serialized YwEntity as a POST body. Failures are logged under the tag
        /// "AddSealYw", not under this method's name, so search the log for that tag.
        /// </summary>
        public static RetEntity<object> AddXsYw(YwEntity ywEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string strJsonData = JsonConvert.SerializeObject(ywEntity);
                string url = "/dev-api/jshr/yw/order";
                string strResult = HttpWebHelper.GetReqData(url, strJsonData, "post", token);
                // Deserializing the text null yields null; the ?? fallback then returns a result
                // whose only set field is code "500".
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(strResult) ?? new RetEntity<object> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "AddSealYw");
                return retEntity;
            }
        }

        /// <summary>
        /// Also a POST, to the status endpoint rather than the order endpoint, with the full entity
        /// as the body. The method gives the request no update verb of its own.
        /// </summary>
        public static RetEntity<object> UpdaetYw(YwEntity ywEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string strJsonData = JsonConvert.SerializeObject(ywEntity);
                string url = "/dev-api/jshr/yw/status";
                string strResult = HttpWebHelper.GetReqData(url, strJsonData, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(strResult) ?? new RetEntity<object> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "UpdaetYw");
                return retEntity;
            }
        }

        /// <summary>
        /// Makes no request and returns an empty result.
        /// </summary>
        public static RetEntity<object> AddYwCAFp(YwCAFpEntity ywFpEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            return retEntity;
        }

        public static RetEntity<YwEntity> GetNewestYw(string orderid,string token)
        {
            RetEntity<YwEntity> retEntity = new RetEntity<YwEntity>();
            try
            {
                // The order id is appended to the path without escaping; an empty id gives a URL
                // ending in "/new/".
                string url = "/dev-api/jshr/yw/new/" + orderid;
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                // The raw response is logged before parsing, so a reply that fails to parse is
                // still recorded.
                MyLogHelper.WriteLog("", strResult, "GetNewestYw");
                retEntity = JsonConvert.DeserializeObject<RetEntity<YwEntity>>(strResult) ?? new RetEntity<YwEntity> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetNewestYw");
                return retEntity;
            }
        }
        public static RetEntity<YwEntity> GetSealYw(string keyno, string token)
        {
            RetEntity<YwEntity> retEntity = new RetEntity<YwEntity>();
            try
            {
                // The key number goes straight into the path, like the order id in GetNewestYw.
                string url = "/dev-api/jshr/yw/qz/key/" + keyno;
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                MyLogHelper.WriteLog("", strResult, "GetSealYw");
                retEntity = JsonConvert.DeserializeObject<RetEntity<YwEntity>>(strResult) ?? new RetEntity<YwEntity> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetSealYw");
                return retEntity;
            }
        }
        
        public static RetEntity<IList<YwEntity>> GetOrderYwList(string orderid, string token)
        {
            RetEntity<IList<YwEntity>> retEntity = new RetEntity<IList<YwEntity>>();
            try
            {
                // The order id is sent as a query value without escaping; an empty id still sends
                // "orderId=" with no value.
                string url = "/dev-api/jshr/yw/c/list?orderId=" + orderid;
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                MyLogHelper.WriteLog("", strResult, "GetOrderYwList");
                retEntity = JsonConvert.DeserializeObject<RetEntity<IList<YwEntity>>>(strResult) ?? new RetEntity<IList<YwEntity>> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetOrderYwList");
                return retEntity;
            }
        }
        public static RetEntity<IList<YwEntity>> GetReturnYwList(string id, string token)
        {
            RetEntity<IList<YwEntity>> retEntity = new RetEntity<IList<YwEntity>>();
            try
            {
                string url = "/dev-api/jshr/orderreturn/c/" + id;
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                MyLogHelper.WriteLog("", strResult, "GetReturnYwList");
                // The reply carries a ReturnEntity rather than a list. This parse has no ??
                // fallback, so a null result throws on ret.code below and reaches the catch as
                // code "500".
                RetEntity<ReturnEntity> ret = JsonConvert.DeserializeObject<RetEntity<ReturnEntity>>(strResult);
                // Only code, msg and the ywList inside data are kept; if the server sends no data,
                // ?. leaves data null even when code is "200".
                retEntity = new RetEntity<IList<YwEntity>> { code = ret.code, msg = ret.msg, data = ret.data?.ywList };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetReturnYwList");
                return retEntity;
            }
        }

        public static RetEntity<XsSealEntity> GetXsNewestYw(string orderid, string ywlx, string token)
        {
            RetEntity<XsSealEntity> retEntity = new RetEntity<XsSealEntity>();
            try
            {
                // The business type ywlx is the second path segment after the order id.
                string url = "/dev-api/jshr/xsyw/new/" + orderid+"/"+ywlx;
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                MyLogHelper.WriteLog("", strResult, "GetXsNewestYw");
                retEntity = JsonConvert.DeserializeObject<RetEntity<XsSealEntity>>(strResult) ?? new RetEntity<XsSealEntity> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetXsNewestYw");
                return retEntity;
            }
        }
        /// <summary>
        /// Only "01" and "02" are known; any other code gives an empty string. A null type throws
        /// on ToLower.
        /// </summary>
        public static string GetYwTypeName(string type)
        {
            string ret = "";
            // Lowering the case changes nothing for the digit codes "01" and "02", so any value
            // made of letters falls through to the default.
            switch (type.ToLower())
            {
                case "01":
                    ret = "证书";
                    break;
                case "02":
                    ret = "签章";
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// The order-type name has its "证书"/"签章" words stripped so the prefix from GetYwTypeName
        /// does not repeat them.
        /// </summary>
        public static string GetYwName(string ywtype,string ywlx)
        {
            // For example, ywtype "02" gives "签章" followed by the order-type name for ywlx with
            // every "证书" and "签章" removed; an unknown ywtype adds no prefix.
            return GetYwTypeName(ywtype) + OrderApi.GetOrderTypeName(ywlx).Replace("证书", "").Replace("签章", "");
        }
        /// <summary>
        /// Certificate-type codes are "01", "04" and "11"; the match is exact and case-sensitive.
        /// </summary>
        public static bool IsCAYw(YwEntity ywEntity)
        {
            // A null ywType compares unequal and gives false, but a null ywEntity throws
            // NullReferenceException.
            return ywEntity.ywType == "01" || ywEntity.ywType == "04" || ywEntity.ywType == "11";
        }
        /// <summary>
        /// Seal-type codes are "02", "05", "16" and "22".
        /// </summary>
        public static bool IsSealYw(YwEntity ywEntity)
        {
            // None of these codes is shared with IsCAYw, so no entity is both; a code such as "03"
            // is neither.
            return ywEntity.ywType == "02" || ywEntity.ywType == "05" || ywEntity.ywType == "16" || ywEntity.ywType == "22";
        }

       

        /// <summary>
        /// Maps a certificate action name to its business code; unknown names return an empty
        /// string, and the match is case-sensitive.
        /// </summary>
        public static string GetCertYwlx(string name)
        {
            // Only "01", "03", "04" and "21" can come back from here. A null name matches none of
            // the branches and gives an empty string.
            if (name == "ApplyAndDownload")
            {
                return "01";
            }
            else if (name == "UpdateAndDownload")
            {
                return "03";
            }
            else if (name == "ModifyAndDownload")
            {
                return "04";
            }
            else if (name == "RenewAndDownload")
            {
                return "21";
            }
            return "";
        }
    }
}
