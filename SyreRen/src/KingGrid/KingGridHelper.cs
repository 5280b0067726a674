/*
 * Wraps a single native entry point, KG_RunFunction in KGRunLibTool.dll, which is called with the
 * fixed progId bytes, a function name and a UTF-8 JSON array of typed parameters. Each method that
 * calls it builds that array, hands the native code a zero-filled output buffer, and logs the raw
 * return code and output through ShowResult. Most of them then, on a native return of 0, unwrap
 * the output's "value" member with GetFuncResultValue. DeleteLicence and KGDelOrdinarySeal first
 * call WebOpenKeyExt and pass the handle it returns as their first parameter. KGDelOrdinarySeal
 * reports failure by throwing, while the other seal and licence methods return a RetEntity whose
 * code becomes "500" when the native call returns nonzero.
 */
using MitaVo;
using SyreRen.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SyreRen.KingGrid
{
    public static class KingGridHelper
    {
        /// <summary>
        /// The relative path names a file under the kghrseal folder, and KingGridWebApi.GetCaller
        /// copies that folder into the application's startup folder when the file is missing there.
        /// A library that cannot be loaded surfaces as an exception on the first call, which the
        /// callers' catch blocks log.
        /// </summary>
        [DllImport(@"kghrseal\bin\KGRunLibTool.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int KG_RunFunction(byte[] progId, byte[] funcName, byte[] paramJson, ref byte pRes, ref int piResLen);

        public static string unicode_js_1(string str)
        {
            string outStr = "";
            Regex re = new Regex(@"(?i)\\u([0-9a-f]{4})");
            outStr = re.Replace(str, m1 => ((char)Convert.ToInt32(m1.Groups[1].Value, 16)).ToString());

            return outStr;
        }

        /// <summary>
        /// Encoded once and sent as the progId of every KG_RunFunction call in this class.
        /// </summary>
        static byte[] g_iWebAssist_progId = Encoding.UTF8.GetBytes("KG_WEBPUBREGISTE.KG_WebPubRegisteCtrl.1");

        private static void ShowResult(string funcName, string result)
        {
            LogHelper.WriteLog("funcName=" + funcName, result);
        }

        /// <summary>
        /// Converts the whole buffer from UTF-8 into the system's default code page, decodes it,
        /// then strips NUL characters. The buffers are freshly allocated, so every byte the native
        /// call leaves unwritten is zero; with 40 bytes of ASCII JSON in an 8192-byte buffer, the
        /// 8152 trailing zeros are removed and a 40-character string remains.
        /// </summary>
        public static string ConvertFormUTF8(byte[] bytes)
        {
            byte[] statstr = Encoding.Convert(Encoding.UTF8, Encoding.Default, bytes);
            string strOut = Encoding.Default.GetString(statstr).Replace("\0", "");
            return strOut;
        }

        /// <summary>
        /// The native output is a JSON object whose "value" member holds the function's own result,
        /// returned here as text. Invalid JSON or a missing "value" member throws, and every caller
        /// runs this inside its try block.
        /// </summary>
        private static string GetFuncResultValue(string resultJson)
        {
            JObject resultObj = JsonConvert.DeserializeObject<JObject>(resultJson);
            string retS = resultObj["value"].ToString();

            return retS;
        }


        /// 写入证书并授权
        public static RetEntity<object> KGWriteLicensed(string data)
        {
            // Sends four BSTR parameters: the caller's data followed by "1", "0" and an empty
            // string, taken from the JSON template below.
            RetEntity<object> ret = new RetEntity<object>();
            string funcName = "KGWriteLicensed";    //函数名
            try
            {
                byte[] utf8funcName = Encoding.UTF8.GetBytes(funcName);
                string reqD = "";

                List<KGParamModel<string>> l = new List<KGParamModel<string>>()
                {
                    new KGParamModel<string>(){ value= data},
                    new KGParamModel<string>(){ value= "1"},
                    new KGParamModel<string>() {value = "0" },
                    new KGParamModel<string>() {value = "" }
                };
                reqD = JsonConvert.SerializeObject(l);

                string strV = "[{\"type\":\"BSTR\",\"value\":\"\"},{\"type\":\"BSTR\",\"value\":\"1\"},{\"type\":\"BSTR\",\"value\":\"0\"},{\"type\":\"BSTR\",\"value\":\"\"}]";
                JArray array = JsonConvert.DeserializeObject<JArray>(strV);
                array[0]["value"] = data;

                reqD = array.ToString();

                byte[] inParam = Encoding.UTF8.GetBytes(reqD);

                int length = 8192;
                byte[] outBuffer = new byte[length];
                int iRet = KG_RunFunction(g_iWebAssist_progId, utf8funcName, inParam, ref outBuffer[0], ref length);
                string outJson = ConvertFormUTF8(outBuffer);
                ShowResult(funcName, iRet.ToString() + " " + outJson);

                // On a native 0 the unwrapped value is itself JSON with result, errcode and errmsg
                // members; a false result fills msg with errcode and errmsg and leaves code as
                // constructed.
                if (iRet == 0)
                {
                    outJson = GetFuncResultValue(outJson);
                    JObject writeLicensedObj = JsonConvert.DeserializeObject<JObject>(outJson);

                    if (writeLicensedObj.Value<bool>("result"))
                    {
                        ret.code = "200";
                        ret.data = true;
                    }
                    else
                    {
                        ret.msg = funcName + "失败: errcode: " + writeLicensedObj.Value<string>("errcode") + " errmsg: " + writeLicensedObj.Value<string>("errmsg");
                    }
                }
                else
                {
                    ret.code = "500";
                    ret.msg = "KG_RunFunction异常: " + funcName;
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(exp.Message, exp);
                ret.msg = funcName + "异常: " + exp.Message;
            }
            return ret;
        }

        /// 删除证书
        public static RetEntity<object> DeleteLicence()
        {
            // Needs a key handle from WebOpenKeyExt, sent as text together with "1" as two BSTR
            // parameters; the unwrapped value is a plain return code, and anything but "0" becomes
            // the failure message.
            RetEntity<object> ret = new RetEntity<object>();
            string funcName = "WebDeleteLicence";    //函数名
            try
            {
                //需要用到keySn
                long keyHandle = WebOpenKeyExt();
                // WebOpenKeyExt returns -1 both for a nonzero native code and for any exception,
                // so this single check covers both.
                if (-1 == keyHandle)
                {
                    ret.msg = "打开UKey失败";
                    return ret;
                }

                byte[] utf8funcName = Encoding.UTF8.GetBytes(funcName);

                JArray array = JsonConvert.DeserializeObject<JArray>("[]");
                string[] pts = { keyHandle.ToString(), "1" };
                for (int i = 0; i < pts.Length; i++)
                {
                    var jo = new JObject();
                    jo["type"] = "BSTR";
                    jo["value"] = pts[i];
                    array.Add(jo);
                }

                string reqD = array.ToString();

                byte[] inParam = Encoding.UTF8.GetBytes(reqD);
                int length = 8192;
                byte[] outBuffer = new byte[length];
                int iRet = KG_RunFunction(g_iWebAssist_progId, utf8funcName, inParam, ref outBuffer[0], ref length);
                string outJson = ConvertFormUTF8(outBuffer);
                ShowResult(funcName, iRet.ToString() + " " + outJson);
                if (iRet == 0)
                {
                    outJson = GetFuncResultValue(outJson);
                    if (outJson.CompareTo("0") != 0)
                    {
                        ret.msg = funcName + "失败: errcode: " + outJson;
                    }
                }
                else
                {
                    ret.code = "500";
                    ret.msg = "KG_RunFunction异常: " + funcName;
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(exp.Message, exp);
                ret.msg = funcName + "异常: " + exp.Message;
            }
            return ret;
        }


        /// <summary>
        /// Opens the key with one LONG parameter of "0" and parses the unwrapped value as the
        /// handle. Any failure, including a nonzero native code or a value that long.Parse rejects,
        /// returns -1 after logging.
        /// </summary>
        private static long WebOpenKeyExt()
        {
            long func_rc = -1;
            try
            {
                string funcName = "WebOpenKeyExt";    //函数名
                byte[] utf8funcName = Encoding.UTF8.GetBytes(funcName);

                // Json.NET accepts the single-quoted literal, and ToString writes it back out with
                // double quotes before it is sent.
                JArray array = JsonConvert.DeserializeObject<JArray>("[{'type':'LONG','value':'0'}]");
                string reqD = array.ToString();

                byte[] inParam = Encoding.UTF8.GetBytes(reqD);

                int length = 8192;
                byte[] outBuffer = new byte[length];
                int iRet = KG_RunFunction(g_iWebAssist_progId, utf8funcName, inParam, ref outBuffer[0], ref length);
                string outJson = ConvertFormUTF8(outBuffer);
                ShowResult(funcName, iRet.ToString() + " " + outJson);
                if (iRet == 0)
                {
                    outJson = GetFuncResultValue(outJson);
                    func_rc = long.Parse(outJson);
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(exp.Message, exp);
            }
            return func_rc;
        }

        /// 获取印章信息
        public static RetEntity<KGParamModel<KGKeyInfoModel>> KGGetKeyInfo()
        {
            // Unlike the other wrappers, deserializes the whole output JSON, not just its "value"
            // member, into KGParamModel<KGKeyInfoModel>; KingGridWebApi.KGGetKeyInfo then reads
            // its value.
            RetEntity<KGParamModel<KGKeyInfoModel>> ret = new RetEntity<KGParamModel<KGKeyInfoModel>>();
            string funcName = "KGGetKeyInfo";    //函数名
            try
            {
                byte[] utf8funcName = Encoding.UTF8.GetBytes(funcName);

                string reqD = "[]";

                byte[] inParam = Encoding.UTF8.GetBytes(reqD);

                // A 1,048,576-byte (1 MiB) buffer, against 8192 bytes for every other call in this
                // class.
                int length = 1048576;
                byte[] outBuffer = new byte[length];
                int iRet = KG_RunFunction(g_iWebAssist_progId, utf8funcName, inParam, ref outBuffer[0], ref length);
                string outJson = ConvertFormUTF8(outBuffer);
                ShowResult(funcName, iRet.ToString() + " " + outJson);
                if (iRet != 0)
                {
                    ret.code = "500";
                    ret.msg = "KG_RunFunction异常: " + funcName;
                    return ret;
                }
                ret.code = "200";
                ret.data = JsonConvert.DeserializeObject<KGParamModel<KGKeyInfoModel>>(outJson);
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(exp.Message, exp);
                ret.msg = funcName + "异常: " + exp.Message;
            }

            return ret;
        }

        /// 清除所有的印章
        public static void KGDelOrdinarySeal()
        {
            // Sends the same two parameters as DeleteLicence, but to WebDeleteSealList, and raises
            // every failure, including an unopened key, as an exception instead of returning it.
            try
            {
                //需要用到keySn
                long keyHandle = WebOpenKeyExt();
                if (-1 == keyHandle)
                {
                    throw new Exception("打开UKey失败");
                }

                string funcName = "WebDeleteSealList";    //函数名
                byte[] utf8funcName = Encoding.UTF8.GetBytes(funcName);

                JArray array = JsonConvert.DeserializeObject<JArray>("[]");
                string[] pts = { keyHandle.ToString(), "1" };
                for (int i = 0; i < pts.Length; i++)
                {
                    var jo = new JObject();
                    jo["type"] = "BSTR";
                    jo["value"] = pts[i];
                    array.Add(jo);
                }

                string reqD = array.ToString();
                byte[] inParam = Encoding.UTF8.GetBytes(reqD);

                int length = 8192;
                byte[] outBuffer = new byte[length];
                int iRet = KG_RunFunction(g_iWebAssist_progId, utf8funcName, inParam, ref outBuffer[0], ref length);
                string outJson = ConvertFormUTF8(outBuffer);
                ShowResult(funcName, iRet.ToString() + " " + outJson);
                if (iRet == 0)
                {
                    outJson = GetFuncResultValue(outJson);
                    // The inner value is a plain return code, "0" when the seals were cleared.
                    if (outJson.CompareTo("0") != 0)
                    {
                        throw new Exception(funcName + "失败: errcode: " + outJson);
                    }
                }
                else
                {
                    throw new Exception("KG_RunFunction异常: " + funcName);
                }
            }
            catch (Exception exp)
            {
                // Logged, then handed to the caller, which reports the failure.
                LogHelper.WriteLog(exp.Message, exp);
                throw;
            }
        }


        /// 将印章数据写入印章系统
        public static RetEntity<object> KGAddOrdinarySeal(string sealdata, string username)
        {
            // Writes each '|'-separated entry of sealdata with its own native call and breaks at
            // the first failure, so earlier entries stay written and ret describes the last call
            // made.
            RetEntity<object> ret = new RetEntity<object>();
            string funcName = "KGAddOrdinarySeal";    //函数名
            try
            {
                byte[] utf8funcName = Encoding.UTF8.GetBytes(funcName);

                var spts = sealdata.Split('|');

                foreach (var sp in spts)
                {
                    string reqD = "";
                    string ss = "4";
                    // An entry reads "type-x,payload": for "2-abc,DATA" the type is "2", so ss is
                    // "2.2" and the parameters sent are DATA, 2.2, 2.2, 1, username, abc, 0. Types
                    // 2 and 8 give "2.2", 3 and 4 give "2", anything else "4".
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

                    // An entry with no comma or no dash makes these index lookups throw; an empty
                    // sealdata yields one empty entry and fails the same way, landing in the catch
                    // block.
                    List<KGParamModel<string>> l = new List<KGParamModel<string>>()
                    {
                        new KGParamModel<string>() { value = sp.Split(',')[1] },
                        new KGParamModel<string>() { value = ss },
                        new KGParamModel<string>() { value = ss },
                        new KGParamModel<string>() { value = "1" },
                        new KGParamModel<string>() { value = username },
                        new KGParamModel<string>() { value = sp.Split(',')[0].Split('-')[1] },
                        new KGParamModel<string>() { value = "0" }
                    };
                    reqD = JsonConvert.SerializeObject(l);

                    byte[] inParam = Encoding.UTF8.GetBytes(reqD);

                    int length = 8192;
                    byte[] outBuffer = new byte[length];
                    int iRet = KG_RunFunction(g_iWebAssist_progId, utf8funcName, inParam, ref outBuffer[0], ref length);
                    string outJson = ConvertFormUTF8(outBuffer);
                    ShowResult(funcName, iRet.ToString() + " " + outJson);
                    if (iRet == 0)
                    {
                        outJson = GetFuncResultValue(outJson);
                        JObject addSealResult = JsonConvert.DeserializeObject<JObject>(outJson);

                        if (addSealResult.Value<bool>("result"))
                        {
                            ret.code = "200";
                            ret.data = true;
                        }
                        else
                        {
                            ret.msg = funcName + "失败: errcode: " + addSealResult.Value<string>("errcode") + " errmsg: " + addSealResult.Value<string>("errmsg");
                            break;
                        }
                    }
                    else
                    {
                        ret.code = "500";
                        ret.msg = "KG_RunFunction异常: " + funcName;
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteLog(exp.Message, exp);
                ret.msg = funcName + "异常: " + exp.Message;
            }

            return ret;
        }

    }
}
