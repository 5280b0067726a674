/*
 * Requests SMS verification codes from the server and checks them. Each method calls
 * HttpWebHelper.GetReqData, writes the raw reply to MyLogHelper under a label, and deserializes it
 * into a RetEntity<object>; an exception becomes code "500" with its message. The login and reset
 * requests pass an empty string as the token, while the contact requests pass the caller's token
 * and use paths under /c/.
 */
using System;
using MitaVo;
using SyreRen.Http;
using Newtonsoft.Json;
using System.Collections;
using SyreRen.Log;

namespace ElvaRio
{
    public static class SmsApi
    {
        /// <summary>
        /// 获取登录验证码
        /// </summary>
        /// <param name="telphone"></param>
        /// <returns></returns>
        public static RetEntity<object> GetLoginYzm(string telphone)
        {
            RetEntity<object> retEntity = new RetEntity<object>();

            try
            {
                // The phone number is the last path segment, and an empty string is passed as the
                // token.
                string url = "/dev-api/system/user/sendMsg/" + telphone;
                string retData = HttpWebHelper.GetReqData(url, "", "get", "");
                // The raw reply is logged before parsing, so a reply that fails to deserialize can
                // still be read in the log.
                MyLogHelper.WriteLog("", retData, "GetLoginYzm");
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetLoginYzm");
            }

            return retEntity;
        }

        /// <summary>
        /// 获取重置验证码
        /// </summary>
        /// <param name="telphone"></param>
        /// <returns></returns>
        public static RetEntity<object> GetResetYzm(string telphone)
        {
            RetEntity<object> retEntity = new RetEntity<object>();

            try
            {
                // Same flow as GetLoginYzm, but it uses the reset path with the number as the last
                // segment.
                string url = "/dev-api/system/user/reset/tel/" + telphone;
                string retData = HttpWebHelper.GetReqData(url, "", "get", "");
                MyLogHelper.WriteLog("", retData, "GetResetYzm");
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetLoginYzm");
            }

            return retEntity;
        }

        #region 联系人

        /// <summary>
        /// 联系人获取验证码
        /// </summary>
        /// <param name="telphone"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<object> GetJbrYzm(string telphone,string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();

            try
            {
                // Contact variant: the path is under /c/ and the caller's token is passed.
                string url = "/dev-api/system/user/c/sendMsg/" + telphone;
                string retData = HttpWebHelper.GetReqData(url, "", "get", token);
                MyLogHelper.WriteLog("", retData, "GetJbrYzm");
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetJbrYzm");
            }

            return retEntity;
        }

        /// <summary>
        /// 联系人验证授权短信码
        /// </summary>
        /// <param name="telphone"></param>
        /// <param name="code"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<object> ValidateJbrYzm(string telphone, string code, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();

            try
            {
                // The Hashtable serializes to a JSON object with exactly two keys, phoneNumbers
                // and code, holding the two arguments as given.
                Hashtable hash = new Hashtable();
                hash.Add("phoneNumbers", telphone);
                hash.Add("code", code);
                string jsonData = JsonConvert.SerializeObject(hash);
                string url = "/dev-api/system/user/c/telphone/code";

                string retData = HttpWebHelper.GetReqData(url, jsonData, "post", token);
                // The reply is logged under the label "ValidateYzm", so entries for this method
                // appear under that name.
                MyLogHelper.WriteLog("", retData, "ValidateYzm");
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "ValidateYzm");
            }

            return retEntity;
        }


        #endregion
    }
}
