/*
 * Sends synchronous HTTP requests through HttpWebRequest and returns the reply text. GetReqData
 * logs the URL and body, calls GetReqStream for the response stream and reads it as UTF-8. When
 * the stream is null it returns a code-500 error object instead. GetReqStream always uses a
 * four-minute timeout and a Basic Authorization header for any token. For https URLs it installs
 * CheckValidationResult as the process-wide certificate check.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

using SyreRen.Common;
using SyreRen.Log;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using MitaVo;
using System.Web;

namespace SyreRen.Http
{
    /// <summary>
    /// 发送Http请求，同步
    /// </summary>
    public static class HttpWestHelper
    {
        /// <summary>
        /// Failures are returned as null without being logged here, so the only trace is the
        /// fallback string in GetReqData.
        /// </summary>
        public static Stream GetReqStream(string url, string param, string reqMethod = "POST", string token = "", string contentType = "application/json")
        {
            try
            {
                if (url.IndexOf("https:") > -1)
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // Both ServicePointManager settings are process-wide and stay in force for
                    // every later request in the process, including those sent by HttpWebHelper.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = reqMethod;
                request.Timeout = 240000;
                request.ContentType = contentType;
                request.ServicePoint.Expect100Continue = false;
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Add("Authorization", "Basic " + token);
                }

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
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the platform reported no SSL policy errors.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// 模拟发送请求
        /// </summary>
        /// <param name="url">请求路径</param>
        /// <param name="param">请求参数</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string GetReqData(string url, string param, string reqMethod = "POST", string token = "")
        {
            // The URL is used exactly as given, with no ApiUrl prefix. Never throws; any exception
            // message is wrapped in the same code-500 shape as the null-stream fallback.
            string responseStr = "";
            try
            {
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
                // Unlike HttpWebHelper.GetReqData, the response or fallback text is logged on
                // every call.
                LogHelper.WriteLog(responseStr);
            }
            catch (Exception err)
            {
                responseStr = "{'msg':'" + err.Message + "','code':500}";
                LogHelper.WriteLog("GetReqData=" + err.Message, err);
            }
            return responseStr;
        }



    }
}
