/*
 * Sends one signed POST to the service and returns the reply body as a string. GetReqStream sets
 * the protocol headers from a ShareReqModel, writes the UTF-8 body and opens the response.
 * GetReqData reads that response or substitutes a small JSON error object, so callers always get a
 * string to deserialize.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace NordaLio
{
    public class HttpWebHelper
    {
        /// <summary>
        /// Returns null on any exception. This includes HTTP error statuses, because GetResponse
        /// throws WebException for them.
        /// </summary>
        private static Stream GetReqStream(string url, string param, ShareReqModel reqModel, string reqMethod = "POST", string contentType = "application/x-www-form-urlencoded")
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = reqMethod;
                request.ContentType = contentType;

                //调用方应用需要传入的参数
                request.Headers.Add("ServiceCode", reqModel.serviceCode);
                request.Headers.Add("FeatureCode", reqModel.featureCode);

                request.Headers.Add("Version", reqModel.Version);
                request.Headers.Add("Timestamp", reqModel.Timestamp);
                request.Headers.Add("Nonce", reqModel.Nonce);
                request.Headers.Add("Authorization", reqModel.Authorization);
                request.Headers.Add("TradingSystemCode", reqModel.TradingSystemCode);
                request.Headers.Add("Signature", reqModel.Signature);

                // An empty param sends no body at all, though GetRes always passes at least
                // "businessData=".
                if (!string.IsNullOrEmpty(param))
                {
                    Stream reqStream;
                    byte[] inData = Encoding.UTF8.GetBytes(param);
                    using (reqStream = request.GetRequestStream())
                    {
                        reqStream.Write(inData, 0, inData.Length);
                        reqStream.Close();
                    }
                }

                return request.GetResponse().GetResponseStream();
            }
            catch (Exception )
            {
                return null;
            }
        }
        /// <summary>
        /// 获取字符结果
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="param">参数</param>
        /// <param name="reqModel">调用方需要提交的参数</param>
        /// <returns></returns>
        public static string GetReqData(string url, string param, ShareReqModel reqModel)
        {
            string strRes = "";
            try
            {
                var stream = GetReqStream(url, param, reqModel, "POST", "application/x-www-form-urlencoded");
                // A null stream means the request failed. The replacement text uses single quotes
                // and a numeric code, both of which Json.NET accepts, so GetRes still gets a
                // result with msg set.
                if (stream != null)
                {
                    strRes = string.Empty;
                    using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                    {
                        strRes = sr.ReadToEnd();
                    }
                }
                else { strRes = "{'msg':'接口请求失败，请重试！','code':500}"; }
            }
            catch (Exception ex)
            {
                strRes = "{'msg':'" + ex.Message + "','code':500}";
            }
            return strRes;
        }
    }
}
