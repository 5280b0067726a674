/*
 * Wraps a set of relative HTTP endpoints in static calls. Each call builds a url, sends it through
 * HttpWebHelper.GetReqData with the caller's token, and turns the JSON reply into a RetEntity.
 * Every method follows the same path: any entity is serialized with Json.NET as the request body,
 * and the reply is deserialized into the expected RetEntity type. A reply that deserializes to
 * null becomes code "500". Exceptions do not escape: they are logged and returned as code "500"
 * with the exception message, so callers check code instead of catching.
 */
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;

namespace ElvaRio
{
    public static class FpApi
    {
        public static RetEntity<FpEntity> GetFpInfoBySubstanceId(string substanceId, string token)
        {
            // This object is created up front so the catch block has something to fill in. The
            // deserialized reply replaces it only if deserialization completes.
            RetEntity<FpEntity> retEntity = new RetEntity<FpEntity>();
            try
            {
                // The id is interpolated into the path as given, with no escaping.
                string url = $"/dev-api/jshr/substancefp/substance/{substanceId}";
                
                string returnText = HttpWebHelper.GetReqData(url, "", "get", token);
                // A reply that deserializes to null becomes code "500" with no msg, so callers
                // never get a null RetEntity back.
                retEntity = JsonConvert.DeserializeObject<RetEntity<FpEntity>>(returnText) ?? new RetEntity<FpEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                // Reached on a request or deserialization failure. Only ex.Message is kept, and
                // the raw reply text is lost with the local variable.
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetFpInfoBySubstanceId");
            }

            return retEntity;
        }

        public static RetEntity<object> SubmitFp(FpEntity fpEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // A null or empty id is sent as post and any other id as put, both to the same
                // url. For example, id "" gives post and id "17" gives put.
                string method = string.IsNullOrEmpty(fpEntity.id) ? "post" : "put";
                string jsonPara = JsonConvert.SerializeObject(fpEntity);
                string url = $"/dev-api/jshr/substancefp";

                string returnText = HttpWebHelper.GetReqData(url, jsonPara, method, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(returnText) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "SubmitFp");
            }

            return retEntity;
        }

        public static RetEntity<object> EditFp(YwFpEntity fpEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Uses the same post-or-put rule as SubmitFp, applied to a different url and
                // entity type.
                string method = string.IsNullOrEmpty(fpEntity.id) ? "post" : "put";
                string jsonPara = JsonConvert.SerializeObject(fpEntity);
                string url = $"/dev-api/jshr/fpinfo";

                string returnText = HttpWebHelper.GetReqData(url, jsonPara, method, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(returnText) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "EditFp");
            }

            return retEntity;
        }


        /// <summary>
        /// 开票
        /// </summary>
        public static RetEntity<object> ExecuteFpAction(YwFpEntity fpEntity, int czlx, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string url = "";
                string method = "post";
                string jsonPara = JsonConvert.SerializeObject(fpEntity);
                // czlx selects the endpoint. Values 0 and 4 carry fpEntity.id in the path, 1 and 2
                // share one url, and 3 has its own. For example, czlx 2 posts to the same url as
                // czlx 1. Every case posts the whole serialized entity as the body.
                if (czlx == 0) url =$"/dev-api/jshr/fpinfo/hc/{fpEntity.id}";
                else if(czlx == 1 || czlx == 2) url = $"/dev-api/jshr/fpinfo/lphc";
                else if (czlx == 3)  url = $"/dev-api/jshr/fpinfo/lphcck";
                else if (czlx == 4)  url = $"/dev-api/jshr/fpinfo/kp/{fpEntity.id}";
                string returnText = HttpWebHelper.GetReqData(url, jsonPara, method, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(returnText) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "Kp");
            }

            return retEntity;
        }


        /// <summary>
        /// 添加退货信息
        /// </summary>
        public static RetEntity<object> AddReturnFp(ReturnFpEntity returnFpEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string url = $"/dev-api/jshr/fp";
                string method = "post";
                // The whole entity goes as the body of a post. There is no put branch here, unlike
                // SubmitFp.
                string jsonPara = JsonConvert.SerializeObject(returnFpEntity);

                string returnText = HttpWebHelper.GetReqData(url, jsonPara, method, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(returnText) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "AddReturnFp");
            }

            return retEntity;
        }


        public static RetEntity<object> AddFp(string orderid, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string url = $"/dev-api/jshr/order/add/fp/{orderid}";
                string method = "post";
                // The body is empty, so the order id in the path is the only input sent.
                string jsonPara = "";

                string returnText = HttpWebHelper.GetReqData(url, jsonPara, method, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(returnText) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "AddFp");
            }

            return retEntity;
        }


        public static RetEntity<object> AddFpInfo(string orderid, string token, OrderEntity orderFpEntity)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Uses the same path as AddFp plus one extra segment, and here the order entity is
                // also serialized as the body.
                string url = $"/dev-api/jshr/order/add/fp/new/{orderid}";
                string method = "post";
                string jsonPara = JsonConvert.SerializeObject(orderFpEntity);

                string returnText = HttpWebHelper.GetReqData(url, jsonPara, method, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(returnText) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "AddFpInfo");
            }

            return retEntity;
        }
    }
}
