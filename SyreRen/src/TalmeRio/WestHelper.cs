/*
 * Makes two kinds of HTTP calls for electronic seals and returns each outcome as a RetEntity with
 * code "0" for success. GeneratePicture and GenerateSingleSeal post a serialized parameter object
 * to the "WestSealUrl" config base plus a fixed path, send a fixed authorization value, and map a
 * remote "200" onto "0". The ES_ methods post a West_ESParam or West_ESParamDel whose function
 * field names the client operation to the single "WestClientUrl" address. They keep the reply as
 * it arrives and prefix a failing message with that function name. The class holds no state, and
 * every method catches exceptions and returns their message in msg.
 */
using SyreRen.Common;
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SyreRen.TalmeRio
{
    /// <summary>
    /// 西部客户端签章
    /// </summary>
    public class WestHelper
    {
        /// <summary>
        /// 生成图片
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public RetEntity<string> GeneratePicture(West_GeneratePictureParam param)
        {
            // A fresh result. Only a remote "200" reply fills code and data, so any other reply
            // returns this object as constructed, without the remote msg.
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                //通用标识
                string Authorization = "YOUR_BASE64_APPID_APPSECRET";

                // The parameter object is serialized with Newtonsoft defaults, so every public
                // property goes into the body, null ones included. The authorization value is
                // passed as the last argument of GetReqData.
                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestSealUrl") + "/api/open/seals/generatePicture", JsonConvert.SerializeObject(param), "post", Authorization);
                // If the reply deserializes to null, reading ret_t.code throws and the catch
                // returns the exception text.
                RetEntity<string> ret_t = JsonConvert.DeserializeObject<RetEntity<string>>(responseJson);
                // The remote service reports success as "200", while this class reports it as "0",
                // so the code is translated rather than copied.
                if (ret_t.code == "200")
                {
                    ret.code = "0";
                    ret.data = ret_t.data;
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 生成单个印章
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public RetEntity<West_GenerateSingleSealRes> GenerateSingleSeal(West_GenerateSingleSealParam param)
        {
            RetEntity<West_GenerateSingleSealRes> ret = new RetEntity<West_GenerateSingleSealRes>();
            try
            {
                //通用标识
                string Authorization = "YOUR_BASE64_APPID_APPSECRET";

                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestSealUrl") + "/api/open/seals/generateSingleSeal", JsonConvert.SerializeObject(param), "post", Authorization);
                // The remote data is a list of seal results even though one seal is requested. It
                // is read as a list, and its first element becomes the single result.
                RetEntity<List<West_GenerateSingleSealRes>> ret_t = JsonConvert.DeserializeObject<RetEntity<List<West_GenerateSingleSealRes>>>(responseJson);
                if (ret_t.code == "200")
                {
                    ret.code = "0";
                    // An empty list throws ArgumentOutOfRangeException and a missing list throws
                    // NullReferenceException. Both end in the catch, so msg then holds the
                    // exception text and no seal is returned.
                    ret.data = ret_t.data[0];
                }
                else
                {
                    // Unlike GeneratePicture, a non-"200" reply passes the remote message through,
                    // so the caller sees why no seal was produced.
                    ret.msg = ret_t.msg;
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }


        //客户端操作
         #region ES_GetVersion 获取客户端版本号

        public RetEntity<string> ES_GetVersion()
        {

            // Every ES_ method has this shape: a fresh result that the deserialized reply replaces
            // wholesale, so the remote code, msg and data reach the caller directly.
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                West_ESParam esParam = new West_ESParam();
                // Only function is set here. The other West_ESParam fields keep their defaults,
                // empty strings and true for the two right flags, and all of them are serialized.
                esParam.function = "ES_GetVersion";


                // The client address comes from config with no path appended and an empty
                // authorization argument. The operation that runs is chosen only by the function
                // field in the body.
                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestClientUrl"), JsonConvert.SerializeObject(esParam), "post", "");
                // The fallback keeps ret non-null when the body is empty or the JSON literal null,
                // so the code check below can run.
                ret = JsonConvert.DeserializeObject<RetEntity<string>>(responseJson) ?? new RetEntity<string>();
                if (ret.code != "0")
                {
                    // Prefixes the failing message with the operation name: function
                    // "ES_GetVersion" and msg "no device" give "ES_GetVersion=no device". A null
                    // msg throws here, and the catch puts the exception text in its place.
                    ret.msg = esParam.function + "=" + ret.msg.ToString();
                }
            }
            catch (Exception ex)
            {
                // Because ret was already replaced by the reply, an exception at this point keeps
                // the reply's code and swaps only msg.
                ret.msg = ex.Message;
            }
            return ret;
        }
        #endregion

        #region ES_SetKeyInfo 初始化密钥信息
        //SZCA	scsk_EsecuKey_KGM_API_heiya.dll
        //BJCA	scsk_EsecuKey_KGM_API_bjca.dll
        //SHECA	scsk_EsecuKey_KGM_API_sheca.dll
        //CFCA	scsk_EsecuKey_KGM_API_cfca.dll
        public RetEntity<string> ES_SetKeyInfo()
        {

            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                West_ESParam esParam = new West_ESParam();
                esParam.function = "ES_SetKeyInfo";
                // The library name selects which key-driver library the client loads. The comment
                // lines above the method list the other names that can go here.
                esParam.libname = "scsk_EsecuKey_KGM_API_sheca.dll";

                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestClientUrl"), JsonConvert.SerializeObject(esParam), "post", "");
                ret = JsonConvert.DeserializeObject<RetEntity<string>>(responseJson) ?? new RetEntity<string>();
                if (ret.code != "0")
                {
                    ret.msg = esParam.function + "=" + ret.msg.ToString();
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }

        #endregion



        #region ES_GetDevSerial 获取硬件id
        public RetEntity<string> ES_GetDevSerial()
        {

            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                West_ESParam esParam = new West_ESParam();
                esParam.function = "ES_GetDevSerial";


                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestClientUrl"), JsonConvert.SerializeObject(esParam), "post", "");
                ret = JsonConvert.DeserializeObject<RetEntity<string>>(responseJson) ?? new RetEntity<string>();
                if (ret.code != "0")
                {
                    ret.msg = esParam.function + "=" + ret.msg.ToString();
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }

        #endregion

        #region ES_GetUserList 获取登录人列表
        public RetEntity<string> ES_GetUserList()
        {

            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                West_ESParam esParam = new West_ESParam();
                esParam.function = "ES_GetUserList";


                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestClientUrl"), JsonConvert.SerializeObject(esParam), "post", "");
                ret = JsonConvert.DeserializeObject<RetEntity<string>>(responseJson) ?? new RetEntity<string>();
                if (ret.code != "0")
                {
                    ret.msg = esParam.function + "=" + ret.msg.ToString();
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }
        #endregion

        #region ES_ExportUserCert 导出用户证书
        public RetEntity<string> ES_ExportUserCert(string optid)
        {

            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                West_ESParam esParam = new West_ESParam();
                esParam.function = "ES_ExportUserCert";
                // The caller's optid is copied into the body unchanged, with no check of its
                // value.
                esParam.optid = optid;


                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestClientUrl"), JsonConvert.SerializeObject(esParam), "post", "");
                ret = JsonConvert.DeserializeObject<RetEntity<string>>(responseJson) ?? new RetEntity<string>();
                if (ret.code != "0")
                {
                    ret.msg = esParam.function + "=" + ret.msg.ToString();
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }
        #endregion

        #region 普通秘钥扩展接口

        #region ES_GetSealFileNameList 获取秘钥里印章列表
        public RetEntity<string> ES_GetSealFileNameList(string devserial)
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                West_ESParam esParam = new West_ESParam();
                esParam.function = "ES_GetSealFileNameList";
                // devserial is passed unchanged. This method does not look it up itself, so the
                // caller must supply the serial.
                esParam.devserial = devserial;


                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestClientUrl"), JsonConvert.SerializeObject(esParam), "post", "");
                ret = JsonConvert.DeserializeObject<RetEntity<string>>(responseJson) ?? new RetEntity<string>();
                if (ret.code != "0")
                {
                    ret.msg = esParam.function + "=" + ret.msg.ToString();
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }
        #endregion

        #region ES_DeleteFile 删除秘钥印章
        public RetEntity<string> ES_DeleteFile(string devserial, string filename)
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                // Uses the smaller West_ESParamDel, so the body carries only function, devserial
                // and filename. The libname, appname, userid, optid and right flags that the other
                // ES_ calls send are left out.
                West_ESParamDel esParam = new West_ESParamDel();
                esParam.function = "ES_DeleteFile";
                esParam.devserial = devserial;
                esParam.filename = filename;


                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestClientUrl"), JsonConvert.SerializeObject(esParam), "post", "");
                ret = JsonConvert.DeserializeObject<RetEntity<string>>(responseJson) ?? new RetEntity<string>();
                if (ret.code != "0")
                {
                    ret.msg = esParam.function + "=" + ret.msg.ToString();
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }
        #endregion

        #region ES_WriteFile 写入
        public RetEntity<string> ES_WriteFile(string devserial, string filename, string filecontent)
        {

            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                West_ESParam esParam = new West_ESParam();
                esParam.function = "ES_WriteFile";
                esParam.devserial = devserial;
                esParam.filename = filename;
                // filecontent goes into the JSON string exactly as given, and this method applies
                // no encoding to it.
                esParam.filecontent = filecontent;


                string responseJson = HttpWestHelper.GetReqData(ConfigHelper.GetConfigValue("WestClientUrl"), JsonConvert.SerializeObject(esParam), "post", "");
                ret = JsonConvert.DeserializeObject<RetEntity<string>>(responseJson) ?? new RetEntity<string>();
                if (ret.code != "0")
                {
                    ret.msg = esParam.function + "=" + ret.msg.ToString();
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }
        #endregion

       

        #endregion
    }
}
