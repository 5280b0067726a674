/*
 * Calls the auth and user endpoints over HTTP and turns each JSON reply into a RetEntity. The two
 * login methods post a telephone number together with either a password or a code, and expect a
 * TokenEntity back. GetUserInfo fetches one user by telephone and passes a caller-supplied token
 * to the request helper. In every method, any exception becomes code "500" with the exception
 * message, and a reply that deserializes to null also becomes code "500".
 */
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections;

namespace ElvaRio
{
    public static class LoginApi
    {
        /// <summary>
        /// 公司账号登录
        /// </summary>
        /// <param name="telphone"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static RetEntity<TokenEntity> TelLogin(string telphone, string password, string type = "c/")
        {
            // Created before the try so the catch block has an object to receive code "500" and
            // the message when serialization, the request or deserialization throws.
            RetEntity<TokenEntity> ret = new RetEntity<TokenEntity>();
            try
            {
                Hashtable ht = new Hashtable();
                // The Hashtable keys become the JSON field names, so the body looks like
                // {"telphone":"…","password":"…"}.
                ht.Add("telphone", telphone);
                ht.Add("password", password);
                string jsonData = JsonConvert.SerializeObject(ht);
                // With the default type "c/", this posts to "/dev-api/auth/c/tellogin". A type
                // without the trailing slash would fuse into the next path segment.
                string url = "/dev-api/auth/"+type+"tellogin";
                // The token argument is empty because this request is the one that returns a
                // TokenEntity.
                string retJson = HttpWebHelper.GetReqData(url, jsonData, "post", "");
                ret = JsonConvert.DeserializeObject<RetEntity<TokenEntity>>(retJson) ?? new RetEntity<TokenEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "TelLogin");
            }

            return ret;
        }

        /// <summary>
        /// 公司账号登录
        /// </summary>
        /// <param name="telphone"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static RetEntity<TokenEntity> TelCodeLogin(string telphone, string code, string type = "c/")
        {
            RetEntity<TokenEntity> ret = new RetEntity<TokenEntity>();
            try
            {
                Hashtable ht = new Hashtable();
                ht.Add("telphone", telphone);
                ht.Add("code", code);
                string jsonData = JsonConvert.SerializeObject(ht);
                // type must end in '/', so the default "c/" produces
                // "/dev-api/auth/c/telcodelogin".
                string url = "/dev-api/auth/" +type+"telcodelogin";
                string retJson = HttpWebHelper.GetReqData(url, jsonData, "post", "");
                ret = JsonConvert.DeserializeObject<RetEntity<TokenEntity>>(retJson) ?? new RetEntity<TokenEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "TelCodeLogin");
            }

            return ret;
        }

        /// <summary>
        /// 获取用户信息，如果需要检查首次登录
        /// </summary>
        /// <param name="telphone"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<UserEntity> GetUserInfo(string telphone,string token)
        {
            RetEntity<UserEntity> ret = new RetEntity<UserEntity>();
            try
            {
                // The telephone is appended as the last path segment. The body is empty, and the
                // given token is passed to the helper for the GET.
                string url = "/dev-api/system/user/tel/" + telphone;
                string retJson = HttpWebHelper.GetReqData(url, "", "get", token);
                ret = JsonConvert.DeserializeObject<RetEntity<UserEntity>>(retJson) ?? new RetEntity<UserEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetUserInfo");
            }
            return ret;
        }

    }
}
