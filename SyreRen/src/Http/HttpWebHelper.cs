/*
 * Sends synchronous HTTP requests through HttpWebRequest and turns the replies into strings, typed
 * results or files. GetReqStream is the shared core: it builds the request, picks the
 * Authorization scheme, writes an optional UTF-8 body and returns the raw response stream, or null
 * after logging a failure. The GetReqData overloads, GetSFData, GetKingGridData, GetAlvorioData
 * and GetKingGridApi read that stream as UTF-8. They differ in how they build the body, whether
 * relative URLs get the configured ApiUrl prefix, and what they return on failure.
 * HttpDownloadFile and CheckPageUrl issue their own requests without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using SyreRen.Common;
using SyreRen.EncDec;
using SyreRen.Log;
using Newtonsoft.Json;
using MitaVo;
using System.Web;

namespace SyreRen.Http
{
    /// <summary>
    /// 发送Http请求，同步
    /// </summary>
    public static class HttpWebHelper
    {
        /// <summary>
        /// The caller owns the returned stream and must dispose it. Any exception is logged and
        /// turned into null, including the WebException that GetResponse raises for a non-success
        /// status, so callers test for null instead of catching.
        /// </summary>
        public static Stream GetReqStream(string url, string param, string reqMethod = "POST", string token = "", string contentType = "application/json")
        {
            try
            {
                // ServicePointManager is process-wide, so once any https URL passes through here,
                // later requests in the process also use TLS 1.2.
                if (url.IndexOf("https:") > -1)
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = reqMethod;
                if (!url.Contains("127.0.0.1"))
                {
                    request.Timeout = 240000;
                }
                request.ContentType = contentType;
                request.ServicePoint.Expect100Continue = false;
                if (!string.IsNullOrEmpty(token))
                {
                    // Only a URL containing this seal path gets a Basic header; every other
                    // non-empty token is sent as a Bearer token.
                    if (url.Contains("api/open/seals/generateSingleSeal"))
                    {
                        request.Headers.Add("Authorization", "Basic " + token);
                    }
                    else
                    {
                        request.Headers.Add("Authorization", "Bearer " + token);
                    }
                }

                // The request stream is opened only when there is a body, so a GET with an empty
                // param never tries to write one; HttpWebRequest refuses a body on GET.
                if (!string.IsNullOrEmpty(param))
                {
                    byte[] bs = Encoding.UTF8.GetBytes(param);
                    using (Stream reqStream = request.GetRequestStream())
                    {
                        reqStream.Write(bs, 0, bs.Length);
                        reqStream.Close();
                    }
                }
                Stream sm = request.GetResponse().GetResponseStream();
                return sm;
            }
            catch (Exception err)
            {
                LogHelper.WriteLog("GetReqStream=" + err.Message, err);
                return null;
            }
        }

        /// <summary>
        /// 模拟发送请求，提交Json格式数据
        /// </summary>
        /// <param name="url">请求路径</param>
        /// <param name="param">请求参数</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string GetReqData(string url, string param, string reqMethod = "POST", string token = "")
        {
            // Never throws to the caller: a null stream and an exception both yield a small error
            // object with code 500, written in single quotes, which Json.NET still parses.
            string responseStr = "";
            try
            {
                // A URL without "http" is treated as relative and joined directly to the ApiUrl
                // setting. For example, "user/list" becomes that setting followed by "user/list",
                // with no separator added.
                if (url.IndexOf("http") == -1)
                {
                    url = ConfigHelper.GetConfigValue("ApiUrl") + url;
                }
                LogHelper.WriteLog(url);
                LogHelper.WriteLog(param);
                Stream sm = GetReqStream(url, param, reqMethod, token);
                if (sm != null)
                {
                    responseStr = string.Empty;
                    using (StreamReader reader = new StreamReader(sm, Encoding.UTF8))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
                else
                {
                    responseStr = "{'msg':'接口请求失败，请重试！','code':500}";
                }
                // The response body is logged only for calls that carry a token.
                if (!string.IsNullOrEmpty(token))
                {
                    LogHelper.WriteLog(responseStr);
                }
            }
            catch (Exception err)
            {
                // The exception message goes between single quotes, so the fallback has the same
                // shape as the null-stream case.
                responseStr = "{'msg':'" + err.Message + "','code':500}";
                LogHelper.WriteLog("GetReqData=" + err.Message, err);
            }
            return responseStr;
        }

        /// <summary>
        /// 模拟发送请求
        /// </summary>
        /// <param name="url">请求路径</param>
        /// <param name="param">请求参数</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<T> GetSFData<T>(string url, Dictionary<string, string> param, string reqMethod = "POST", string token = "", string contentType = "application/x-www-form-urlencoded")
        {
            // code becomes "200" only after the body has been read and deserialized into T.
            // Otherwise msg carries the reason and code is left unset here.
            RetEntity<T> ret = new RetEntity<T>();
            string responseStr = "";
            try
            {
                if (url.IndexOf("http") == -1)
                {
                    url = ConfigHelper.GetConfigValue("ApiUrl") + url;
                }
                // Pairs are joined in the dictionary's enumeration order: for example {a:1, b:2}
                // gives "a=1&b=2". Keys and values are appended as given, and i only decides
                // whether a "&" separator is needed.
                StringBuilder builder = new StringBuilder();
                int i = 0;
                foreach (KeyValuePair<string, string> item in param)
                {
                    if (i > 0)
                        builder.Append("&");
                    builder.AppendFormat("{0}={1}", item.Key, item.Value);
                    i++;
                }
                LogHelper.WriteLog(url);
                if (!string.IsNullOrEmpty(builder.ToString()))
                    LogHelper.WriteLog(builder.ToString());
                // Always sent as application/x-www-form-urlencoded.
                Stream sm = GetReqStream(url, builder.ToString(), reqMethod, token, "application/x-www-form-urlencoded");
                if (sm != null)
                {
                    responseStr = string.Empty;
                    using (StreamReader reader = new StreamReader(sm, Encoding.UTF8))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                    LogHelper.WriteLog("Response: " + responseStr);
                    // If deserialization throws, control jumps to the catch, so data and code stay
                    // unset and msg holds the parser's message.
                    ret.data = JsonConvert.DeserializeObject<T>(responseStr);
                    ret.code = "200";
                }
                else
                {
                    ret.msg = "顺丰接口请求失败，请联系客服处理！";
                }
            }
            catch (Exception err)
            {
                ret.msg = err.Message;
                LogHelper.WriteLog("GetSFData=" + err.Message, err);
            }
            return ret;
        }

        /// <summary>
        /// 金格模拟发送请求
        /// </summary>
        /// <param name="url">请求路径</param>
        /// <param name="param">请求参数</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<T> GetKingGridData<T>(string url, string param, string reqMethod = "POST", string token = "")
        {
            // Unlike GetSFData, the URL is used exactly as given with no ApiUrl prefix, and the
            // body is JSON text. Exceptions raised in this method only fill msg and are not
            // logged.
            RetEntity<T> ret = new RetEntity<T>();
            string responseStr = "";
            try
            {
                Stream sm = GetReqStream(url, param, reqMethod, token, "application/json");
                if (sm != null)
                {
                    responseStr = string.Empty;
                    using (StreamReader reader = new StreamReader(sm, Encoding.UTF8))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                    // Logging happens only after a response was read, so a failed request leaves
                    // just GetReqStream's own log entry.
                    LogHelper.WriteLog("url: " + url);
                    LogHelper.WriteLog("param: " + param);
                    
                    LogHelper.WriteLog("Response: " + responseStr);
                    ret.data = JsonConvert.DeserializeObject<T>(responseStr);
                    ret.code = "200";
                }
                else
                {
                    ret.msg = "金格接口请求失败，请联系客服处理！";
                }
            }
            catch (Exception err)
            {
                ret.msg = err.Message;
            }
            return ret;
        }

        /// <summary>
        /// 新点签章模拟发送请求
        /// </summary>
        /// <param name="url">请求路径</param>
        /// <param name="param">请求参数</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<T> GetAlvorioData<T>(string url, string param, string reqMethod = "POST", string token = "")
        {
            // Same flow as GetKingGridData; only the logged lines and the failure message differ.
            RetEntity<T> ret = new RetEntity<T>();
            string responseStr = "";
            try
            {
                Stream sm = GetReqStream(url, param, reqMethod, token, "application/json");
                if (sm != null)
                {
                    responseStr = string.Empty;
                    using (StreamReader reader = new StreamReader(sm, Encoding.UTF8))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                    LogHelper.WriteLog("param: " + param);
                    LogHelper.WriteLog("Response: " + responseStr);
                    ret.data = JsonConvert.DeserializeObject<T>(responseStr);
                    ret.code = "200";
                }
                else
                {
                    ret.msg = "新点接口请求失败，请联系客服处理！";
                }
            }
            catch (Exception err)
            {
                ret.msg = err.Message;
            }
            return ret;
        }

        /// <summary>
        /// Sends the pairs as a query string with no body and reports 0 or -1. 0 means no exception
        /// escaped this method, which includes a request that GetReqStream already turned into
        /// null. -1 comes from exceptions raised here, for example a null param.
        /// </summary>
        public static int GetKingGridApi(string url, Dictionary<string, string> param, string reqMethod = "Get", string token = "")
        {
            string responseStr = "";
            try
            {
                StringBuilder builder = new StringBuilder();
                int i = 0;
                foreach (KeyValuePair<string, string> item in param)
                {
                    if (i > 0)
                        builder.Append("&");
                    builder.AppendFormat("{0}={1}", item.Key, item.Value);
                    i++;
                }
                // The "?" is always added, so an empty dictionary gives a URL ending in "?".
                url = url + "?" + builder.ToString();
                Stream sm = GetReqStream(url, "", reqMethod, token, "application/json");
                if (sm != null)
                {
                    responseStr = string.Empty;
                    using (StreamReader reader = new StreamReader(sm, Encoding.UTF8))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {

                return -1;
            }
            return 0;

        }

        /// <summary>
        /// 模拟发送请求
        /// </summary>
        /// <param name="url">请求路径</param>
        /// <param name="param">请求参数</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string GetReqData(string url, Dictionary<string, string> param, string reqMethod = "POST", string token = "")
        {
            // On success the body is returned unchanged. On failure an XML error document with
            // code E0000 is logged and returned Base64-encoded, so callers see failures only in
            // that encoded form.
            string responseStr = "";
            try
            {
                if (url.IndexOf("http") == -1)
                {
                    url = ConfigHelper.GetConfigValue("ApiUrl") + url;
                }
                StringBuilder builder = new StringBuilder();
                int i = 0;
                foreach (KeyValuePair<string, string> item in param)
                {
                    if (i > 0)
                        builder.Append("&");
                    builder.AppendFormat("{0}={1}", item.Key, item.Value);
                    i++;
                }
                LogHelper.WriteLog(url);
                if (!string.IsNullOrEmpty(builder.ToString()))
                    LogHelper.WriteLog(builder.ToString());
                Stream sm = GetReqStream(url, builder.ToString(), reqMethod, token, "application/x-www-form-urlencoded");
                if (sm != null)
                {
                    responseStr = string.Empty;
                    using (StreamReader reader = new StreamReader(sm, Encoding.UTF8))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
                else
                {
                    responseStr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Response><Head><Code>E0000</Code><Message>接口请求失败</Message></Head><Body/></Response>";
                    LogHelper.WriteLog(responseStr);
                    responseStr = Base64Helper.EncodeBase64("utf-8", responseStr);
                }
            }
            catch (Exception err)
            {
                // The exception message is placed in the Message element as is, before the whole
                // document is encoded.
                responseStr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Response><Head><Code>E0000</Code><Message>" + err.Message + "</Message></Head><Body/></Response>";
                LogHelper.WriteLog(err.Message, err);
                responseStr = Base64Helper.EncodeBase64("utf-8", responseStr);
            }
            return responseStr;
        }

        /// <summary>
        /// Http下载文件
        /// </summary>
        static public string HttpDownloadFile(string url, string param, string path, string reqMethod = "POST", string token = "")
        {
            // Nothing is caught here, so network, status and file errors reach the caller, and
            // param must not be null because its bytes are taken first. The request is always a
            // form POST whatever reqMethod holds, and the token goes in a header named token, not
            // Authorization. FileMode.Create overwrites any existing file at path.
            byte[] data = Encoding.UTF8.GetBytes(param);
            //1. 创建httpWebRequest对象  
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            // This setting is process-wide and applies to service points created after this call.
            ServicePointManager.Expect100Continue = false;
            //2. 设置请求信息  
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add("token", token);
            }
            //3. 写入要提交的数据  
            using (Stream reqStream = request.GetRequestStream())
            {
                reqStream.Write(data, 0, data.Length);
            }
            //4. 获取响应  
            HttpWebResponse response = request.GetResponse() as HttpWebResponse;

            //5. 获取响应流  
            Stream resStream = response.GetResponseStream();

            //6. 创建文件  
            Stream fileStream = new FileStream(path, FileMode.Create);
            // Read may return fewer bytes than asked, so each pass writes only bufferLength bytes;
            // the loop ends when Read returns 0 at the end of the body.
            byte[] buffer = new byte[1024];
            int bufferLength = resStream.Read(buffer, 0, buffer.Length);
            while (bufferLength > 0)
            {
                fileStream.Write(buffer, 0, bufferLength);
                bufferLength = resStream.Read(buffer, 0, buffer.Length);
            }
            //7.关闭流  
            fileStream.Close();
            resStream.Close();
            return path;
        }

        /// <summary>
        /// 检测页面是否存在
        /// </summary>
        public static bool CheckPageUrl(string url)
        {
            // True only when the final status is 200. HttpWebRequest follows redirects by default,
            // so a redirect that ends on a 200 page also counts. Error statuses raise WebException
            // and land in the catch as false.
            bool flag = false;
            try
            {
                if (url.IndexOf("http").Equals(-1))
                {
                    url = "http://" + url;
                }

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                httpWebRequest.Method = "GET";
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    flag = true;
                }

                httpWebResponse.Close();
            }
            catch
            {
                flag = false;

            }

            return flag;
        }
    }
}
