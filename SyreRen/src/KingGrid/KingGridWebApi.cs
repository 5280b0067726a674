/*
 * Forms the outward layer around the seal and licence operations, returning RetEntity results.
 * GetCaller prepares the kghrseal library folder under the startup folder so KingGridHelper's
 * native calls can load it, and KGWriteLicensed, KGGetKeyInfo, KGDelOrdinarySeal and
 * KGAddOrdinarySeal delegate to KingGridHelper and turn its results or exceptions into RetEntity
 * fields. The methods ending in Old instead POST a form body of "value=" plus JSON carrying
 * UserCode to the configured WebUrl through HttpWebHelper.GetKingGridData. GetMsgByDictValue and
 * GetDicListByType translate error codes through a server dictionary that is cached in a file and
 * afterwards read only from that file.
 */
using SyreRen.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MitaVo;
using SyreRen.File;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyreRen.KingGrid
{
    //对外核心方法，都用此类包一层
    public static class KingGridWebApi
    {
        public static RetEntity<object> GetCaller()
        {
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                // SpecialFolder.SystemX86 is the 32-bit system folder, which on 64-bit Windows is
                // SysWOW64; when the DLL is absent there, msg gets an install prompt and nothing
                // is copied.
                string bPath = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + "\\kghrseal\\bin\\KGRunLibTool.dll";
                if (!System.IO.File.Exists(bPath))
                {
                    ret.msg = "请到插件管理里面安装《金格制章组件新》插件 ";
                }
                else
                {
                    // This second path is where KingGridHelper's relative DllImport path points.
                    // The copy runs only when the DLL is missing here, so an existing folder is
                    // not refreshed from the system copy.
                    bPath = Application.StartupPath + "\\kghrseal\\bin\\KGRunLibTool.dll";
                    if (!System.IO.File.Exists(bPath))
                    {
                        string sDir = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + "\\kghrseal";
                        string dDir = Application.StartupPath + "\\kghrseal";

                        FileHelper.CopyFolderUsingDirectoryInfo(sDir, dDir);
                    }

                    // If SKF_IFD.dll is present in this subfolder, it is deleted and SKF_APP.dll
                    // is copied in from the system folder, overwriting any existing copy; after
                    // the deletion this step does not repeat on later calls.
                    var dPath = Application.StartupPath + "\\kghrseal" + "\\" + "bin" + "\\" + "kdp" + "\\CFCA_HS_skf_v2.0.0.4\\";
                    if (System.IO.File.Exists(dPath + "SKF_IFD.dll"))
                    {
                        System.IO.File.Delete(dPath + "SKF_IFD.dll");
                        System.IO.File.Copy(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + "/SKF_APP.dll", dPath + "SKF_APP.dll", true);
                    }
                }

                ret.code = "200";
                ret.data = "jshr";
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Read once, when the class is first used, from the KingGridLocalUrl config key. The Old
        /// methods append endpoint names such as "MethodCall" with no separator, so the configured
        /// value has to end with one.
        /// </summary>
        private static string WebUrl = ConfigHelper.GetConfigValue("KingGridLocalUrl");
        /// <summary>
        /// Sent as usercode in every Old request; it is a public mutable field, so any assignment
        /// applies to all later requests.
        /// </summary>
        public static string UserCode = "YOUR_USER_CODE";

        /// <summary>
        /// 写入证书并授权
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static RetEntity<object> KGWriteLicensed(string caller, string data)
        {
            // The helper catches exceptions inside its own body, so this catch guards only the
            // call itself, and the helper's result replaces the local ret wholesale.
            RetEntity<object> ret = new RetEntity<object>();
            try
            {

                ret = KingGridHelper.KGWriteLicensed(data);
            }
            catch (Exception exp)
            {
                ret.msg = exp.Message;
            }

            return ret;
        }


        /// <summary>
        /// 读取金格印章信息
        /// </summary>
        /// <param name="caller"></param>
        /// <returns></returns>
        public static RetEntity<object> KGGetKeyInfo(string caller)
        {
            // Flattens the helper's result so that data holds the KGKeyInfoModel itself. Any
            // helper code other than "200", whether from a native failure or a caught exception,
            // becomes "500", with a fixed message when the helper gave none.
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                var res = KingGridHelper.KGGetKeyInfo();
                if (res.code == "200")
                {
                    ret.code = "200";
                    ret.data = res.data.value;
                }
                else
                {
                    ret.code = "500";
                    ret.msg = res.msg;
                    if (string.IsNullOrEmpty(ret.msg))
                    {
                        ret.msg = "金格读取签章信息失败！";
                    }
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// 删除所有印章
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="keySN"></param>
        /// <returns></returns>
        public static RetEntity<object> KGDelOrdinarySeal(string caller, string keySN)
        {
            // KingGridHelper.KGDelOrdinarySeal throws on every failure, so reaching the next line
            // means the call succeeded; otherwise the exception's message becomes msg.
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                KingGridHelper.KGDelOrdinarySeal();
                ret.code = "200";
                ret.data = true;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// 写入印章
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="sealdata"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        public static RetEntity<object> KGAddOrdinarySeal(string caller, string sealdata, string username)
        {
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                // Delegates unchanged; sealdata uses the '|'-separated "type-x,payload" entry
                // format that the helper parses.
                ret = KingGridHelper.KGAddOrdinarySeal(sealdata, username);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// 通过本地服务申请签章授权
        /// </summary>
        /// <returns></returns>
        public static RetEntity<object> GetCallerOld()
        {
            // Posts a form body of "value=" followed by the JSON of a KGReqGetInterfaceModel
            // carrying UserCode to the GetInterface endpoint. Success needs both a "200" code and
            // a non-empty value, which is returned as data; otherwise code is "500", with the
            // service's message or a fixed fallback.
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                string postUrl = WebUrl + "GetInterface";

                string reqData = "";

                KGReqGetInterfaceModel mdl = new KGReqGetInterfaceModel();
                mdl.usercode = UserCode;

                reqData = "value=" + JsonConvert.SerializeObject(mdl);

                RetEntity<KGParamModel<string>> res = HttpWebHelper.GetKingGridData<KGParamModel<string>>(postUrl, reqData, "POST", "");
                if (res.code == "200" && !string.IsNullOrEmpty(res.data.value))
                {
                    ret.code = "200";
                    ret.data = res.data.value;
                }
                else
                {
                    ret.code = "500";
                    ret.msg = res.msg;
                    if (string.IsNullOrEmpty(ret.msg))
                    {
                        ret.msg = "金格申请签章授权失败！";
                    }
                }
            }
            catch (Exception exp)
            {
                ret.msg = exp.Message;
            }

            return ret;
        }

        /// <summary>
        /// 写入证书并授权
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static RetEntity<object> KGWriteLicensedOld(string caller, string data)
        {
            // Remote counterpart of KGWriteLicensed: the four parameters are data, "1", "0" and
            // UserCode, wrapped with caller and the function name in a KGReqMethodCallModel and
            // posted to MethodCall.
            RetEntity<object> ret = new RetEntity<object>();
            try
            {

                string postUrl = WebUrl + "MethodCall";
                string reqData = "";


                List<KGParamModel<string>> l = new List<KGParamModel<string>>()
                {
                    new KGParamModel<string>(){ value= data},
                    new KGParamModel<string>(){ value= "1"},
                    new KGParamModel<string>() {value = "0" },
                    new KGParamModel<string>() {value = UserCode }
                };

                KGReqMethodCallModel<string> mdl = new KGReqMethodCallModel<string>() { MethodCall = new KGMethodCall<string>() { caller = caller, function = "KGWriteLicensed", @params = l }, usercode = UserCode };

                reqData = "value=" + JsonConvert.SerializeObject(mdl);


                // The response is typed so that value exposes result, errcode and errmsg. A
                // transport-level failure lands in the outer else, while a "200" with a false
                // result goes to the branch that reads the service's error details.
                RetEntity<KGParamModel<KGWriteModel>> res = HttpWebHelper.GetKingGridData<KGParamModel<KGWriteModel>>(postUrl, reqData, "POST", "");
                if (res.code == "200")
                {
                    if (res.data.value.result)
                    {
                        ret.code = "200";
                        ret.data = res.data.value.result;
                    }
                    else
                    {
                        ret.code = "500";

                        // The service's errmsg is preferred. When it is empty, the numeric errcode
                        // is translated through the garvedex_KGWriteLicense dictionary.
                        if (!string.IsNullOrEmpty(res.data.value.errmsg))
                        {
                            ret.msg = res.data.value.errmsg;
                        }
                        else
                        {
                            ret.msg = GetMsgByDictValue("garvedex_KGWriteLicense", res.data.value.errcode.ToString(), "");
                        }
                    }
                }
                else
                {
                    ret.code = "500";
                    ret.msg = res.msg;
                    if (string.IsNullOrEmpty(ret.msg))
                    {
                        ret.msg = "金格写入签章授权失败！";
                    }
                }
            }
            catch (Exception exp)
            {
                ret.msg = exp.Message;
            }

            return ret;
        }


        /// <summary>
        /// 读取金格印章信息
        /// </summary>
        /// <param name="caller"></param>
        /// <returns></returns>
        public static RetEntity<object> KGGetKeyInfoOld(string caller)
        {
            // Posts KGGetKeyInfo with no parameter list set on the KGMethodCall and returns the
            // KGKeyInfoModel from value as data.
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                string postUrl = WebUrl + "MethodCall";
                string reqData = "";

                var mdl = new KGReqMethodCallModel<string>() { MethodCall = new KGMethodCall<string>() { caller = caller, function = "KGGetKeyInfo" }, usercode = UserCode };

                reqData = "value=" + JsonConvert.SerializeObject(mdl);


                RetEntity<KGParamModel<KGKeyInfoModel>> res = HttpWebHelper.GetKingGridData<KGParamModel<KGKeyInfoModel>>(postUrl, reqData, "POST", "");
                if (res.code == "200")
                {
                    ret.code = "200";
                    ret.data = res.data.value;
                }
                else
                {
                    ret.code = "500";
                    ret.msg = res.msg;
                    if (string.IsNullOrEmpty(ret.msg))
                    {
                        ret.msg = "金格读取签章信息失败！";
                    }
                }
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }

            return ret;
        }


        /// <summary>
        /// 删除印章
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="keySN"></param>
        /// <returns></returns>
        public static RetEntity<object> KGDelOrdinarySealOld(string caller, string keySN)
        {
            // Sends keySN, two empty strings, "0" and "1" to KGDelOrdinarySeal. Unlike
            // KGWriteLicensedOld, a false result falls into the same failure branch as a transport
            // error, so errcode and errmsg are not read.
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                string postUrl = WebUrl + "MethodCall";
                string reqData = "";

                List<KGParamModel<string>> l = new List<KGParamModel<string>>()
                {
                    new KGParamModel<string>(){ value= keySN},
                    new KGParamModel<string>(){ value= ""},
                    new KGParamModel<string>() {value = "" },
                    new KGParamModel<string>() {value = "0" },
                    new KGParamModel<string>() {value = "1" }
                };

                var mdl = new KGReqMethodCallModel<string>() { MethodCall = new KGMethodCall<string>() { caller = caller, function = "KGDelOrdinarySeal", @params = l }, usercode = UserCode };

                reqData = "value=" + JsonConvert.SerializeObject(mdl);


                RetEntity<KGParamModel<KGWriteModel>> res = HttpWebHelper.GetKingGridData<KGParamModel<KGWriteModel>>(postUrl, reqData, "POST", "");
                if (res.code == "200" && res.data.value.result)
                {
                    ret.code = "200";
                    ret.data = res.data.value.result;
                }
                else
                {
                    ret.code = "500";
                    ret.msg = res.msg;
                    if (string.IsNullOrEmpty(ret.msg))
                    {
                        ret.msg = "金格删除签章失败！";
                    }
                }
            }
            catch (Exception exp)
            {
                ret.msg = exp.Message;
            }

            return ret;
        }

        /// <summary>
        /// 写入印章
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="sealdata">印章数据，多条以|分隔</param>
        /// <param name="username"></param>
        /// <returns></returns>
        public static RetEntity<object> KGAddOrdinarySealOld(string caller, string sealdata, string username)
        {
            // Parses sealdata exactly as KingGridHelper.KGAddOrdinarySeal does and sends one
            // request per entry, but the fourth parameter is "" and the seventh "1" where the
            // helper sends "1" and "0". The loop breaks at the first failed entry, so entries
            // before it stay written.
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                string[] spts = sealdata.Split('|');
                foreach (var sp in spts)
                {
                    string postUrl = WebUrl + "MethodCall";
                    string reqData = "";

                    string ss = "4";
                    // For "3-abc,DATA" the type is "3", ss becomes "2", and the parameters are
                    // DATA, 2, 2, "", username, abc, 1. An entry lacking a comma or dash throws
                    // and is reported from the catch block.
                    string type = sp.Split(',')[0].Split('-')[0];
                    if (type == "2")
                    {
                        ss = "2.2";
                    }
                    else if (type == "3")
                    {
                        ss = "2";
                    }
                    else if (type == "4")
                    {
                        ss = "2";
                    }
                    else if (type == "8")
                    {
                        ss = "2.2";
                    }

                    List<KGParamModel<string>> l = new List<KGParamModel<string>>()
                    {
                        new KGParamModel<string>(){ value= sp.Split(',')[1]},
                        new KGParamModel<string>(){ value= ss},
                        new KGParamModel<string>() {value = ss },
                        new KGParamModel<string>() {value = "" },
                        new KGParamModel<string>() {value = username },
                        new KGParamModel<string>() {value = sp.Split(',')[0].Split('-')[1] },
                        new KGParamModel<string>() {value = "1" }
                    };

                    var mdl = new KGReqMethodCallModel<string>() { MethodCall = new KGMethodCall<string>() { caller = caller, function = "KGAddOrdinarySeal", @params = l }, usercode = UserCode };

                    reqData = "value=" + JsonConvert.SerializeObject(mdl);


                    RetEntity<KGParamModel<KGWriteModel>> res = HttpWebHelper.GetKingGridData<KGParamModel<KGWriteModel>>(postUrl, reqData, "POST", "");
                    if (res.code == "200" && res.data.value.result)
                    {
                        ret.code = "200";
                        ret.data = res.data.value.result;
                    }
                    else
                    {
                        ret.code = "500";
                        ret.msg = res.msg;
                        if (string.IsNullOrEmpty(ret.msg))
                        {
                            ret.msg = "金格写入签章失败！";
                        }
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                ret.msg = exp.Message;
            }

            return ret;
        }

        /// <summary>
        /// 根据dict_type, dict_value获取dict_label
        /// </summary>
        /// <param name="dictType"></param>
        /// <param name="v"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string GetMsgByDictValue(string dictType, string v, string token)
        {
            // Matches v against DictValue with ordinal string equality and returns the first
            // match's DictLabel. Two fallback messages keep the errcode visible: one when no entry
            // matches, another when the list itself could not be obtained.
            string ret = "";
            var res = GetDicListByType(dictType, token);
            if (res.code == "200")
            {
                var dm = res.data.Where(u => u.DictValue == v).FirstOrDefault();
                if (dm != null)
                {
                    ret = dm.DictLabel;
                }
                else
                {
                    ret = "未知的错误信息异常：errcode=" + v;
                }
            }
            else
            {
                ret = "获取错误信息异常：errcode=" + v;
            }
            return ret;
        }


        /// <summary>
        /// 存在当前文件夹Cache,直接读缓存了
        /// </summary>
        /// <param name="dictType"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<IList<DicEntity>> GetDicListByType(string dictType, string token)
        {
            // The list is cached in Cache/<dictType>.txt under the startup folder. When that file
            // is absent, the list is requested from the server path for the type with the given
            // token and written to the file only on a "200" result, so failed fetches are retried
            // next time. Once the file exists the server is no longer asked, so a changed
            // dictionary needs the file removed.
            RetEntity<IList<DicEntity>> re = new RetEntity<IList<DicEntity>>();
            try
            {
                string path = Application.StartupPath + "/Cache/" + dictType + ".txt";
                if (!System.IO.File.Exists(path))
                {
                    string u = "/dev-api/system/dict/data/type/" + dictType;
                    string p = HttpWebHelper.GetReqData(u, "", "get", token);

                    re = JsonConvert.DeserializeObject<RetEntity<IList<DicEntity>>>(p);

                    ////不过期的东西
                    if (re.code == "200")
                    {
                        CacheHelper.SetCache(path, p);
                    }
                }
                else
                {
                    var ret = CacheHelper.GetCache(path);
                    // An empty cache file leaves re as freshly constructed, without parsing.
                    if (!string.IsNullOrEmpty(ret))
                    {
                        re = JsonConvert.DeserializeObject<RetEntity<IList<DicEntity>>>(ret);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the request, parsing or cache access become code "500" and are
                // logged under the method name.
                re.code = "500";
                re.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetDicListByType");
            }
            return re;
        }
    }

    /// <summary>
    /// All six members are string auto-properties, so sizes such as width and height travel as
    /// text.
    /// </summary>
    public class SealInfo_st
    {
        public string width { get; set; }
        public string height { get; set; }
        public string dataB64 { get; set; }

        public string name { get; set; }

        public string username { get; set; }

        public string signsn { get; set; }
    }
}
