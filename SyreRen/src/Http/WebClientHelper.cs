/*
 * Uploads a local file to a path under the configured ApiUrl with a Bearer token and returns the
 * server's reply as text. UploadFile uses System.Net.WebClient, while UploadCutFile uses
 * HttpProc.WebClient and also passes param.
 */
using SyreRen.Common;
using HttpProc;
using System.Text;
using System.Net;

namespace SyreRen.Http
{
    /// <summary>
    /// WebClient帮助类
    /// </summary>
    public static class WebClientHelper
    {
        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="fileName"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string UploadFile(string url, string method, string fileName, string token) {
            // The prefix is added unconditionally, so url must be a relative path; exceptions from
            // the upload reach the caller.
            url = ConfigHelper.GetConfigValue("ApiUrl") + url;
            System.Net.WebClient webClient = new System.Net.WebClient();
            webClient.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + token);
            // System.Net.WebClient sends the file as multipart/form-data and returns the raw
            // response bytes, decoded below as UTF-8.
            byte[] postResult = webClient.UploadFile(url, "POST", fileName);  //上传文件  
            string err = Encoding.UTF8.GetString(postResult);
            return err;
        }

        /// <summary>
        /// Same ApiUrl prefix and Bearer header as UploadFile; param goes to the HttpProc client
        /// together with the file name.
        /// </summary>
        public static string UploadCutFile(string url, string fileName, string token, string param) {
            url = ConfigHelper.GetConfigValue("ApiUrl") + url;
            
            HttpProc.WebClient webClient = new HttpProc.WebClient();
            webClient.RequestHeaders.Add(HttpRequestHeader.Authorization, "Bearer " + token);
            string err = webClient.UploadFile(url, param, fileName);    //上传文件  
            return err;
        }

    }
}
