/*
 * Wraps a signed JSON API for QR-code data and renders QR images locally. Each API method builds a
 * request model and signs its Json.NET serialization with HMACSHA1Text using a secret. It then
 * posts that same serialization through HttpWebJHHelper.GetReqData, with the key id and signature
 * as headers, and deserializes the reply into AppResModel, where code "200" means success. The
 * overloads without an AppConifgModel use the static appkeyid/appsecret pair, while the others
 * take the pair from a config, such as one returned by GetConifgModel. GenByZXingNet and ToBase64
 * turn a string into a QR bitmap and then into Base64 JPEG text.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using System.Drawing.Imaging;
using Newtonsoft.Json;
using System.IO;
using ZXing;
using ZXing.QrCode;
using System.Drawing;
using System.Net;
using System.Web;


namespace SyreRen.SytaVan
{
    public class AppHelper
    {
        /// <summary>
        /// Default key id, sent as the appId header, and default HMAC key. Both are public and
        /// mutable, so changing them affects every later call of the overloads that take no
        /// AppConifgModel.
        /// </summary>
        public static string appkeyid = "YOUR_APP_KEY_ID";
        public static string appsecret = "YOUR_APP_SECRET";
        /// <summary>
        /// Relative path with no "http" in it, so GetReqData always prefixes it with the JHApiUrl
        /// setting.
        /// </summary>
        private static string baseUrl = "/dev-api/api/QRCode/";
        /// <summary>
        /// 生成二维码
        /// </summary>
        public static AppQrModel GetQrCode(string type, string data)
        {
            try
            {
                string url = baseUrl+"CreateQRData";
                AppQrModel param = new AppQrModel() { type= type, data= data };
                
                // The signature covers exactly the JSON that is posted, because both come from the
                // same object and the same serializer. Json.NET also writes null properties, so
                // uuid and result appear as null in both the signed text and the body.
                string signature=HMACSHA1Text(JsonConvert.SerializeObject(param), appsecret);
                
                string resPonseText = HttpWebJHHelper.GetReqData(url,
                    JsonConvert.SerializeObject(param), "post",appkeyid,signature);

                // A failure inside GetReqData comes back as JSON text with code 500 rather than as
                // an exception, so it reaches the null return below. If deserialization throws, or
                // yields null so that res.code throws, the catch also returns null.
                AppResModel<AppQrModel> res = JsonConvert.DeserializeObject<AppResModel<AppQrModel>>(resPonseText);
                if (res.code == "200")
                {
                    return res.data;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 更新扫码结果
        /// </summary>
        public static bool UpdateQRResult(AppQrModel paramModel)
        {
            try
            {
                string url = baseUrl+ "UpdateQRResult";

                // The caller's model is signed and posted as given, so whichever of uuid, type,
                // data and result it holds are all part of the signed body.
                string signature = HMACSHA1Text(JsonConvert.SerializeObject(paramModel), appsecret);
                string resPonseText = HttpWebJHHelper.GetReqData(url,
                    JsonConvert.SerializeObject(paramModel), "post", appkeyid, signature);

                AppResModel<AppQrModel> res = JsonConvert.DeserializeObject<AppResModel<AppQrModel>>(resPonseText);
                if (res.code == "200")
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 查询扫码结果
        /// </summary>
        public static string QueryQRResult(string uuid,out string type,out string code,out string msg)
        {
            // The outs are cleared first, so a caller sees empty strings rather than unassigned
            // values when the request throws before the response is read.
            type = "";
            code = "";
            msg = "";
            try
            {
                string url = baseUrl + "QueryQRResult";
                AppQrModel paramModel = new AppQrModel() { uuid = uuid };
                string signature = HMACSHA1Text(JsonConvert.SerializeObject(paramModel), appsecret);
                string resPonseText = HttpWebJHHelper.GetReqData(url,
                    JsonConvert.SerializeObject(paramModel), "post", appkeyid, signature);

                AppResModel<AppQrModel> res = JsonConvert.DeserializeObject<AppResModel<AppQrModel>>(resPonseText);
                // code and msg are copied before the success check, so a failed query still
                // reports the server's code and message. type is set only on success.
                code = res.code;
                msg = res.msg;
                if (res.code == "200")
                {
                    type = res.data.type;
                    // If a 200 reply carries no data, this dereference throws and the catch
                    // returns an empty string, while code keeps "200".
                    return res.data.result;
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 查询扫码结果
        /// </summary>
        public static string QueryQRResult(string uuid)
        {
            // Sends the same request as the overload with outs, but only the result text survives.
            // Any non-200 code or exception gives an empty string, which a caller cannot tell
            // apart from an empty result.
            try
            {
                string url = baseUrl + "QueryQRResult";
                AppQrModel paramModel = new AppQrModel() { uuid = uuid };
                string signature = HMACSHA1Text(JsonConvert.SerializeObject(paramModel), appsecret);
                string resPonseText = HttpWebJHHelper.GetReqData(url,
                    JsonConvert.SerializeObject(paramModel), "post", appkeyid, signature);

                AppResModel<AppQrModel> res = JsonConvert.DeserializeObject<AppResModel<AppQrModel>>(resPonseText);
                if (res.code == "200")
                {
                    return res.data.result;
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 获取应用配置（按系统编码）
        /// </summary>
        public static AppResModel<AppConifgModel> GetConifgModel(string systemCode)
        {
            // Unlike the methods above, this has no try/catch, so serialization or parsing
            // exceptions reach the caller. The raw AppResModel is returned for the caller to check
            // code, and the request is signed with the static appsecret.
            string url = baseUrl + "GetConfig";
            AppConifgModel paramModel = new AppConifgModel() { systemCode = systemCode };
            string signature = HMACSHA1Text(JsonConvert.SerializeObject(paramModel), appsecret);
            string resPonseText = HttpWebJHHelper.GetReqData(url,
                JsonConvert.SerializeObject(paramModel), "post", appkeyid, signature);
            return JsonConvert.DeserializeObject<AppResModel<AppConifgModel>>(resPonseText);
        }
        /// <summary>
        /// 生成二维码（应用配置）
        /// </summary>
        public static AppResModel<AppQrModel> GetQrCode(AppConifgModel conifgModel, string type, string data)
        {
            string url = baseUrl + "CreateQRData";
            AppQrModel param = new AppQrModel() { type = type, data = data };
            // Signed and sent with the config's key pair instead of the static fields, so
            // conifgModel must be non-null. The full response is returned unchecked.
            string signature = HMACSHA1Text(JsonConvert.SerializeObject(param), conifgModel.appsecret);
            string resPonseText = HttpWebJHHelper.GetReqData(url,
                JsonConvert.SerializeObject(param), "post", conifgModel.appkeyid, signature);
            return JsonConvert.DeserializeObject<AppResModel<AppQrModel>>(resPonseText);
        }
        /// <summary>
        /// 查询扫码结果（应用配置）
        /// </summary>
        public static AppResModel<AppQrModel> QueryQRResult(AppConifgModel conifgModel, string uuid)
        {
            // Returns the whole response, so the caller reads code and msg and, on success,
            // data.type and data.result.
            string url = baseUrl + "QueryQRResult";
            AppQrModel paramModel = new AppQrModel() { uuid = uuid };
            string signature = HMACSHA1Text(JsonConvert.SerializeObject(paramModel), conifgModel.appsecret);
            string resPonseText = HttpWebJHHelper.GetReqData(url,
                JsonConvert.SerializeObject(paramModel), "post", conifgModel.appkeyid, signature);
            return JsonConvert.DeserializeObject<AppResModel<AppQrModel>>(resPonseText);
        }
        public static Bitmap GenByZXingNet(string data)
        {
            // Builds a 240×240 QR bitmap. UTF-8 lets non-ASCII text be encoded, and level H keeps
            // the code readable with about 30% of it damaged.
            ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter();
            //设置条码格式
            writer.Format = ZXing.BarcodeFormat.QR_CODE;
            //设置字符编码
            writer.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
            //设置容错级别
            writer.Options.Hints.Add(EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
            //设置高宽
            writer.Options.Height = writer.Options.Width = 240;
            //设置边距(白边)
            writer.Options.Margin = 1;
            //编码生成二维码
            ZXing.Common.BitMatrix bitMatrix = writer.Encode(data);
            //输出图像
            var bitmap = writer.Write(bitMatrix);
            return bitmap;
        }
        public static string ToBase64(Bitmap bmp)
        {
            try
            {
                // Saves the image as JPEG into memory, rewinds, copies all bytes out and
                // Base64-encodes them with no data-URI prefix. Any failure gives an empty string.
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Jpeg);
                byte[] arr = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(arr, 0, (int)ms.Length);
                ms.Close();
                var base64 = Convert.ToBase64String(arr);
                return base64;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 加密
        /// </summary>
        public static string HMACSHA1Text(string EncryptText, string EncryptKey)
        {
            HMACSHA1 hMACSHA1 = new HMACSHA1();
            // The key is the UTF-8 bytes of the secret, and the message is the UTF-8 bytes of the
            // text.
            hMACSHA1.Key = System.Text.Encoding.UTF8.GetBytes(EncryptKey);
            byte[] dataBuffer = System.Text.Encoding.UTF8.GetBytes(EncryptText);
            byte[] hashBytes = hMACSHA1.ComputeHash(dataBuffer);

            // BitConverter renders the 20-byte hash as "AB-01-..." in 59 characters. Dropping the
            // dashes leaves 40 uppercase hex characters, so bytes 0xAB,0x01 become "AB01".
            string signature = BitConverter.ToString(hashBytes);

            signature = signature.Replace("-","").ToUpper();
            return signature;
        }
    }
    /// <summary>
    /// 扫码入参
    /// </summary>
    public class AppQrModel
    {
        /// <summary>
        /// uuid identifies a QR record in queries, type and data are what CreateQRData receives,
        /// and result is read back by QueryQRResult.
        /// </summary>
        public string uuid { get; set; }
        public string type { get; set; }
        public string data { get; set; }
        public string result { get; set; }
    }
    /// <summary>
    /// 接口响应
    /// </summary>
    public class AppResModel<T>
    {
        public T data { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// Defaults to "500", so a reply without a code fails the code == "200" checks.
        /// </summary>
        public string code { get; set; } = "500";
    }
    /// <summary>
    /// 应用配置
    /// </summary>
    public class AppConifgModel
    {
        public string systemCode { get; set; }
        /// <summary>
        /// Key pair used by the config overloads in place of AppHelper's static fields.
        /// </summary>
        public string appkeyid { get; set; }
        public string appsecret { get; set; }
    }
    /// <summary>
    /// 文件加密
    /// </summary>
    class AppFileEncDataModel
    {
        public string cipherKey { get; set; }
    }
    /// <summary>
    /// 文件解密
    /// </summary>
    class AppFileResModel
    {
        public string cert { get; set; }
        public string certSn { get; set; }
        public string ext { get; set; }
        /// <summary>
        /// 类型为手写签名登录返回appKeyId
        /// </summary>
        public string appKeyId { get; set; }
        public string cipherKey { get; set; }
        public string sessionKey { get; set; }
    }
    /// <summary>
    /// 登录
    /// </summary>
    class AppLoginResModel
    {
        public string plainText { get; set; }
        public string signature { get; set; }
        public string cert { get; set; }
        public string certSn { get; set; }
        public string appKeyId { get; set; }
    }
    /// <summary>
    /// 签名去御签章
    /// </summary>
    class AppJhResModel
    {
        public string appKey { get; set; }
        public string orgCode { get; set; }
        public string userName { get; set; }
        public string phone { get; set; }
        public string certUserName { get; set; }
        public string keySn { get; set; }
        public string userCode { get; set; }
        public string password { get; set; }
        /// <summary>
        /// 工商登记印章
        /// </summary>
        public List<AppJhSealModel> seals { get; set; }=new List<AppJhSealModel>();
        public string certBase64 { get; set; }
        public string encryptCertBase64 { get; set; }
        /// <summary>
        /// 类型为手写签名登录返回appKeyId
        /// </summary>
        public string appKeyId { get; set; }
    }

    class AppJhSealModel
    {
        public string signName { get; set; }
        public string signImg { get; set; }
        public string signExt { get; set; }
        public string signWidth { get; set; }
        public string signHeight { get; set; }
        public string signType { get; set; }        
        public string signDescription { get; set; }
    }

    class HttpWebJHHelper
    {
        /// <summary>
        /// 发起请求，返回数据流
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="param">json字符串</param>
        /// <param name="reqMethod">请求类型POST/GET</param>
        /// <param name="contentType">application/json</param>
        public static Stream GetReqStream(string url, string param, string reqMethod = "POST", string appkeyid = "", string signature = "", string contentType = "application/json")
        {
            try
            {
                // The appId and signature headers are added only when a signature is given, and a
                // body is written only when param is non-empty.
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = reqMethod;
                request.ContentType = contentType;

                if (!string.IsNullOrEmpty(signature))
                {
                    request.Headers.Add("appId", appkeyid);
                    request.Headers.Add("signature", signature);
                }
                if (!string.IsNullOrEmpty(param))
                {
                    var buffer = System.Text.Encoding.UTF8.GetBytes(param);
                    using (var reqStream = request.GetRequestStream())
                    {
                        reqStream.Write(buffer, 0, buffer.Length);
                        reqStream.Close();
                    }
                }

                // GetResponse throws WebException on error status codes and on network failures.
                // The catch turns every such case into null, which GetReqData replaces with a code
                // 500 text. The caller owns the returned stream.
                var responseStream = request.GetResponse().GetResponseStream();
                return responseStream;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static string GetReqData(string url, string param, string reqMethod = "POST", string appkeyid = "", string signature = "")
        {
            var responseText = "";
            try
            {
                Log.LogHelper.WriteLog(url);
                // Any URL not containing "http" counts as relative and gets the JHApiUrl config
                // value in front, so "/dev-api/api/QRCode/QueryQRResult" becomes that base
                // followed by the path.
                if (url.IndexOf("http")==-1)
                {
                    url = Common.ConfigHelper.GetConfigValue("JHApiUrl") + url;
                }
               
                Log.LogHelper.WriteLog(param);
                var stream = GetReqStream(url, param, reqMethod, appkeyid, signature);
                if (stream != null)
                {
                    responseText = string.Empty;
                    using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                    {
                        responseText = streamReader.ReadToEnd();
                    }
                }
                else
                {
                    // Single-quoted JSON with a numeric code. Json.NET accepts both, so callers
                    // read it as code "500".
                    responseText = "{'msg':'接口请求失败，请重试！','code':500}";
                }

                Log.LogHelper.WriteLog(responseText);
                return responseText;
            }
            catch (Exception ex)
            {
                // The exception message is put into the same error shape, so callers parse one
                // format for every failure.
                responseText = "{'msg':'"+ex.Message+"','code':500}";
                return responseText;
            }
        }
    }
}
