/*
 * Wraps the seal endpoints of two HTTP services and a native call that writes a seal token to the
 * key. Every method catches any exception, logs it and returns code "500" with the exception
 * message. Most methods serialize a body with Json.NET, post it through HttpWebHelper with the
 * caller's token, and return the parsed RetEntity, where "200" means success. WriteSeal is the
 * shared write path: it adds each seal from a '|'-separated list through AddSeal, then calls
 * WriteToKey and SKFHelper, and BuFaSeal and ModifySeal both end in it. JHSeal instead talks to a
 * second service through HttpWebJHHelper, removing the user for a key with DelJHSeal before
 * sending the seal list with AddJHSeal.
 */
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using SyreRen.USB;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SyreRen.SytaVan
{
    /// <summary>
    /// 书签签章帮助类
    /// </summary>
    public class SytaVanSealHelper
    {
        /// <summary>
        /// 写章到key
        /// </summary>
        /// <param name="strToken"></param>
        /// <returns></returns>
        [DllImport("HRCASealServiceSdk.dll",
      CallingConvention = CallingConvention.Cdecl,
           EntryPoint = "WriteToKey")]
        private static extern int WriteToKey(string strToken);

        /// <summary>
        /// 签章制章
        /// </summary>
        /// <param name="htParam"></param>
        public static RetEntity<object> CreateSealOrder(Hashtable htParam, string token)
        {
            // Starts as an empty entity so the catch block has an object to mark with "500" when
            // serialization, the request or parsing throws before the assignment below.
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Json.NET writes each Hashtable key as a JSON property, so the caller's keys
                // reach the server as they stand.
                string jsonParam = JsonConvert.SerializeObject(htParam);
                string strOrderUrl = $"/dev-api/3td/garvedex/seals/createSealOrder";
                // GetReqData gets the relative path, the JSON body, the verb and the caller's
                // token, and its response text is parsed below.
                string respJson = HttpWebHelper.GetReqData(strOrderUrl, jsonParam, "post", token);
                // If respJson is empty, Json.NET returns null, and the caller gets code "500".
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(respJson) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                // The same message goes both into msg for the caller and into the log together
                // with the exception.
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// 签章添加
        /// </summary>
        /// <param name="htParam"></param>
        public static RetEntity<object> AddSeal(Hashtable htParam, string token)
        {
            // Called once per seal by WriteSeal, which stops at the first result whose code is not
            // "200".
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(htParam);
                string url = $"/dev-api/3td/garvedex/seals/addSeal";
                string respJson = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(respJson) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// 签章查询
        /// </summary>
        /// <param name="keySn"></param>
        /// <param name="token"></param>
        public static RetEntity<object> GetKeyToken(string keySn, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // keySn is placed in the path as it stands, and the GET is sent with an empty
                // body.
                string url = $"/dev-api/jshr/henryseals/keyno/info/{keySn}";
                string respJson = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(respJson) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// key续期
        /// </summary>
        /// <param name="sealtoken"></param>
        /// <param name="htParam"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<object> DeferSeal(string sealtoken, Hashtable htParam, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(htParam);
                string url = $"/dev-api/3td/garvedex/seals/renew";
                string respJson = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(respJson) ?? new RetEntity<object> { code = "500" };
                // Only a "200" renewal reaches the native write; any other code and msg are
                // returned as the server sent them.
                if(retEntity.code == "200")
                {
                    
                    // The renewed value in data is passed to the native WriteToKey as text; a
                    // return of 0 counts as success and any other value as failure. A null data
                    // throws here and ends in the catch with "500".
                    int num = WriteToKey(retEntity.data.ToString());
                    retEntity.code = num == 0 ? "200" : "500";
                    if (retEntity.code != "200")
                    {
                        retEntity.msg = "本地写章失败";
                    }
                    else
                    {
                        // The licensing call's boolean is only logged and does not change the
                        // returned code.
                        bool flag = SKFHelper.RepaireLicensed("");
                        LogHelper.WriteLog("授权结果:" + flag);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// Writes the given seals under the seal token stored in htUpdateParam["token"], without
        /// calling the update endpoint first. WriteSeal runs with its default isDel of true, so
        /// SKFHelper.ClearFiles runs after a successful write. A missing key makes the Hashtable
        /// indexer return null, and ToString then throws into the catch, giving "500".
        /// </summary>
        public static RetEntity<object> BuFaSeal(string sealdata, Hashtable htUpdateParam, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                retEntity = WriteSeal(htUpdateParam["token"].ToString(), sealdata, token);
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// 签章修改
        /// </summary>
        /// <param name="htParam"></param>
        public static RetEntity<object> ModifySeal(string sealdata, Hashtable htUpdateParam, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(htUpdateParam);
                string url = $"/dev-api/3td/garvedex/seals/update";
                string respJson = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(respJson) ?? new RetEntity<object> { code = "500" };
                // On a successful update, the data returned by the server is used as the seal
                // token for WriteSeal, with isDel false so SKFHelper.ClearFiles is skipped; any
                // failure code from the update is returned without writing.
                if (retEntity.code == "200")
                {
                    retEntity = WriteSeal(retEntity.data.ToString(), sealdata, token, false);
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// 获取印章信息列表
        /// </summary>
        /// <param name="sealtoken"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<List<SealInfoRes>> GetSealList(string sealtoken, string token)
        {
            RetEntity<List<SealInfoRes>> retEntity = new RetEntity<List<SealInfoRes>>();
            try
            {
                Hashtable htParam = new Hashtable();
                // The body carries only the seal token under the key "token".
                htParam.Add("token", sealtoken);
                string jsonParam = JsonConvert.SerializeObject(htParam);
                string url = $"/dev-api/3td/garvedex/seals/getSealList";
                string respJson = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                // The response's data is itself a JSON string, so it is read first as
                // RetEntity<string> and then parsed a second time into the list.
                var _retEntity = JsonConvert.DeserializeObject<RetEntity<string>>(respJson);
                // Only code is copied from the response; its msg is not carried over, and data
                // stays null unless code is "200".
                retEntity.code = _retEntity.code;
                if (retEntity.code == "200")
                {
                    retEntity.data = JsonConvert.DeserializeObject<List<SealInfoRes>>(_retEntity.data);
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// 删除印章
        /// </summary>
        /// <param name="sealtoken"></param>
        /// <param name="sealId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<object> RmSeal(string sealtoken, string sealId, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                Hashtable htParam = new Hashtable();
                // The server receives both the seal token and the seal id in one JSON object.
                htParam.Add("token", sealtoken);
                htParam.Add("sealId", sealId);
                string jsonParam = JsonConvert.SerializeObject(htParam);
                string url = $"/dev-api/3td/garvedex/seals/rmSeal";
                string respJson = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(respJson) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// 写章
        /// </summary>
        /// <param name="sealtoken"></param>
        /// <param name="sealdata"></param>
        /// <param name="token"></param>
        /// <param name="isDel">是否删除之前的章并且是否重新授权</param>
        /// <returns></returns>
        public static RetEntity<object> WriteSeal(string sealtoken, string sealdata, string token, bool isDel = true)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Each '|'-separated item has the form type-name,content; for example "2-A,xyz"
                // gives sealType "2", sealName "A" and sealContent "xyz".
                var sealdatas = sealdata.Split('|');
                foreach (string item in sealdatas)
                {
                    Hashtable htParam = new Hashtable();
                    htParam.Add("token", sealtoken);
                    // An item without '-' or ',' throws IndexOutOfRangeException. So does an empty
                    // sealdata, since splitting "" yields one empty item. The catch then returns
                    // "500", and seals added by earlier items are not removed.
                    htParam.Add("sealName", item.Split(',')[0].Split('-')[1]);
                    htParam.Add("sealType", item.Split(',')[0].Split('-')[0]);//1私章，2公章
                    htParam.Add("sealContent", item.Split(',')[1]);
                    // Each seal is posted separately through AddSeal with the same seal token and
                    // caller token.
                    retEntity = AddSeal(htParam, token);
                    if (retEntity.code == "200")
                    {
                        continue;
                    }
                    else
                    {
                        // The first failing add ends the loop and its response becomes the result,
                        // so the key is not written.
                        break;
                    }
                }
                // retEntity here holds the response of the last AddSeal call, which is "200" only
                // if every item was added.
                if (retEntity.code == "200")
                {
                    // The seal token itself, not the seal data, is what gets written to the key; a
                    // native return of 0 counts as success.
                    int num = WriteToKey(sealtoken.ToString());
                    retEntity.code = num == 0 ? "200" : "500";
                    if (retEntity.code != "200")
                    {
                        retEntity.msg = "本地写章失败";
                    }
                    else
                    {
                        //存在重新写章，需要清除旧的用印记录
                        if (isDel)
                        {
                            // ClearFiles runs only when isDel is true, which is the default used
                            // by BuFaSeal; ModifySeal passes false.
                            SKFHelper.ClearFiles();
                        }
                        // RepaireLicensed runs after every successful write regardless of isDel,
                        // and its result is only logged.
                        bool flag = SKFHelper.RepaireLicensed("");
                        LogHelper.WriteLog("授权结果:" + flag);
                    }
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// 签章激活
        /// </summary>
        /// <param name="sealReqModel">key印章基本信息</param>
        /// <param name="sealdata">key印章列表</param>
        /// <returns></returns>
        public static RetEntity<object> JHSeal(SealReqModel sealReqModel, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Removes any existing user for this keySn first, using a model that carries only
                // keySn; its result is not checked, so activation goes on even if the removal
                // fails.
                DelJHSeal(new SealReqModel { keySn = sealReqModel.keySn });
                // isVirtual is set to "1" whatever value the caller supplied.
                sealReqModel.isVirtual = "1";
                List<SealInfoVo> sealList = new List<SealInfoVo>();
                var sealdatas = sealdata.Split('|');
                foreach (string item in sealdatas)
                {
                    SealInfoVo sealInfoVo = new SealInfoVo();
                    // Parses the same type-name,content format as WriteSeal; for "2-A,xyz"
                    // signName is "A", signImg is "xyz" and the type code is "2".
                    sealInfoVo.signName = item.Split(',')[0].Split('-')[1];
                    sealInfoVo.signImg = item.Split(',')[1];
                    sealInfoVo.signExt = "gif";
                    // Width defaults to "4" for type 1 and any code not matched below; "2" and "8"
                    // give "2.2", and "3" and "4" give "2".
                    string width = "4";
                    var attr = item.Split(',')[0].Split('-')[0]; //1私章，2公章

                    if (attr == "2") //2 公章
                    {
                        width = "2.2";
                    }
                    else if (attr == "3") //3 手签
                    {
                        width = "2";
                    }
                    else if (attr == "4") //4 骑缝章
                    {
                        width = "2";
                    }
                    else if (attr == "8")  //8 发票专用章
                    {
                        width = "2.2";
                    }
                   

                    // The same value is used for width and height, so each seal is sent square.
                    sealInfoVo.signWidth = width;
                    sealInfoVo.signHeight = width;
                    // signType is set to "1" for every item; the parsed type code only picks the
                    // size.
                    sealInfoVo.signType = "1";
                    sealList.Add(sealInfoVo);
                    LogHelper.WriteLog("sealInfoVo", JsonConvert.SerializeObject(sealInfoVo));
                }
                sealReqModel.seals = sealList;
                var result = AddJHSeal(sealReqModel);
                // Success needs both the outer code "200" and the inner SealResModel code "0"; on
                // any other outcome only msg is filled.
                if (result.code == "200" && result.data.code=="0")
                {
                    retEntity.code = "200";
                }
                else
                {
                    string msg = "";
                    if(result.data != null)
                    {
                        // The inner message is appended when the service returned a data object,
                        // otherwise a fixed text is used.
                        msg=$"签章激活失败，{result.data.message}";
                    }
                    else
                    {
                        msg = "签章激活失败";
                    }
                    retEntity.msg = msg;
                }

            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }

        /// <summary>
        /// 新增签章
        /// </summary>
        /// <param name="infoModel">key印章基本信息</param>
        /// <returns></returns>
        public static RetEntity<SealResModel<SealReqModel>> AddJHSeal(SealReqModel infoModel)
        {
            RetEntity<SealResModel<SealReqModel>> retEntity = new RetEntity<SealResModel<SealReqModel>>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(infoModel);
                // Only these four fields are logged, so password, certBase64 and the seal images
                // are not written by this line.
                LogHelper.WriteLog("AddSealparam", JsonConvert.SerializeObject(new { infoModel.userName, infoModel.keySn, infoModel.userCode, infoModel.isVirtual }));
                string url = $"/dev-api/hlht/jg/addAndMakeGmSeals";
                // The value is computed from the exact jsonParam string that is sent next, so
                // changing the body after this line makes the two disagree.
                var str = AppHelper.HMACSHA1Text(jsonParam, AppHelper.appsecret);
                // The app key id and the computed value go with the request through
                // HttpWebJHHelper instead of a caller token.
                string respJson = HttpWebJHHelper.GetReqData(url, jsonParam, "post", AppHelper.appkeyid, str);
                // The raw response is logged before parsing, so it is kept even when parsing
                // throws.
                LogHelper.WriteLog("AddJHSeal", respJson);
                retEntity = JsonConvert.DeserializeObject<RetEntity<SealResModel<SealReqModel>>>(respJson);
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        /// <summary>
        /// 删除签章
        /// </summary>
        /// <returns></returns>
        public static RetEntity<SealResModel<object>> DelJHSeal(SealReqModel infoModel)
        {
            RetEntity<SealResModel<object>> retEntity = new RetEntity<SealResModel<object>>();
            try
            {

                string jsonParam = JsonConvert.SerializeObject(infoModel);
                string url = $"/dev-api/hlht/jg/deleteUser";
                // Uses the same app secret and key id scheme as AddJHSeal, computed from this
                // request's own body.
                var str = AppHelper.HMACSHA1Text(jsonParam, AppHelper.appsecret);
                string respJson = HttpWebJHHelper.GetReqData(url, jsonParam, "post", AppHelper.appkeyid, str);
                LogHelper.WriteLog("DelJHSeal", respJson);
                retEntity = JsonConvert.DeserializeObject<RetEntity<SealResModel<object>>>(respJson);
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
    }

    /// <summary>
    /// Request body for AddJHSeal and DelJHSeal, serialized whole by Json.NET, so property names
    /// are the JSON keys sent; JHSeal fills seals and overrides isVirtual.
    /// </summary>
    public class SealReqModel
    {
        /// <summary>
        /// 用户名称
        /// </summary>
        public String userName { get; set; }
        /// <summary>
        /// 关联手机号
        /// </summary>
        public String phone { get; set; }
        /// <summary>
        /// KEY唯一识别码
        /// </summary>
        public String keySn { get; set; }
        /// <summary>
        /// 企业编码
        /// </summary>
        public String userCode { get; set; }
        /// <summary>
        /// 证书密码
        /// </summary>
        public String password { get; set; }
        /// <summary>
        /// 证书内容
        /// </summary>
        public String certBase64 { get; set; }
        /// <summary>
        /// 制章类型 0制作本地印章图片 1制作虚拟印章（协同签名） 2采用当前用户印章图片
        /// </summary>
        public String isVirtual { get; set; }
        //印章信息
        public List<SealInfoVo> seals { get; set; }
    }

    /**
   * 印章信息
   */
    public class SealInfoVo
    {
        // 印章编号 只做返回值，添加与修改不用传该字段
        public String signSn { get; set; }
        // 印章名称
        public String signName { get; set; }
        // 印章图片
        public String signImg { get; set; }
        // 印章图片格式
        public String signExt { get; set; }
        // 印章图片宽（cm）
        public String signWidth { get; set; }
        // 印章图片高（cm）
        public String signHeight { get; set; }
        // 印章类型：1、私章（默认私章），2、公章
        public String signType { get; set; }
        // 备注
        public String signDescription { get; set; }
    }

    /// <summary>
    /// One entry of the list GetSealList parses from the response's data string; Json.NET matches
    /// these properties to the JSON keys by name.
    /// </summary>
    public class SealInfoRes
    {
        public string id { get; set; }

        public string limit { get; set; }

        public string offset { get; set; }

        public string sealTypeName { get; set; }

        public string sealTypeTag { get; set; }
    }

    /// <summary>
    /// Inner result carried in RetEntity.data by AddJHSeal and DelJHSeal; JHSeal counts code "0" as
    /// success and puts message into its error text.
    /// </summary>
    public class SealResModel<T>
    {
        public string code { get; set; }

        public T data { get; set; }

        public string message { get; set; }
    }
}
