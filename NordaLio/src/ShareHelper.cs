/*
 * Builds and signs requests to the service and holds a few local utilities. GetRes fills a
 * ShareReqModel with Basic credentials, a timestamp in seconds and a GUID nonce, then signs it
 * through createSignature. createSignature sorts the fields ordinally via treeMapToString and
 * AsciiDictionary and hashes them with HMAC_SM3. GetRes then posts the URL-encoded businessData
 * through HttpWebHelper and deserializes the reply. GetItem maps seal type codes to fixed pixel
 * sizes, and Base64StringToImage turns base64 text into a Bitmap.
 */
using NordaLio;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace NordaLio
{
    /// <summary>
    /// 共通方法类
    /// </summary>
    public class ShareHelper
    {
        private string baseUrl;
        private string clientId;
        private string clientSecret;
        private string signatureSecret;
        private ShareSysConifgModel conifgModel;
        public ShareHelper(ShareSysConifgModel _conifgModel) {
            conifgModel = _conifgModel;

            // Requests go to callbackRequestUrl; serviceUrl in the configuration is not read here.
            // All four values are copied once, at construction.
            baseUrl = conifgModel.callbackRequestUrl;//配置api调用路径
            clientId = conifgModel.clientId;
            clientSecret= conifgModel.clientSecret;
            signatureSecret= conifgModel.signatureSecret;
        }

        
        /// <summary>
        /// 获取返回结果
        /// </summary>
        /// <typeparam name="T">响应实体model</typeparam>
        /// <param name="serviceCode">业务功能模块编码;2.服务分类编码</param>
        /// <param name="featureCode">具体功能编码</param>
        /// <param name="businessData">应用定义业务参数</param>
        /// <returns></returns>
        public ShareResModel<T> GetRes<T>(string serviceCode, string featureCode, string businessData)
        {
            // Keeps code "500" if anything throws, and that path also sets msg to the exception
            // text.
            ShareResModel<T> result = new ShareResModel<T>();
            try
            {
                ShareReqModel reqModel = new ShareReqModel();
                reqModel.TradingSystemCode = conifgModel.tradingSystemCode;
                reqModel.serviceCode = serviceCode;
                reqModel.featureCode = featureCode;
                //fix中文乱码，统一编码
                reqModel.Authorization = "Basic " + Base64Helper.EncodeBase64("utf-8", clientId + ":" + clientSecret);
                // Timestamp and Nonce must be set before createSignature, because both are signed
                // and both also supply the salt. The headers sent later carry these same values.
                reqModel.Timestamp = GetTimeStamp();
                reqModel.Nonce = Guid.NewGuid().ToString();
                reqModel.Signature = createSignature(reqModel, businessData);
                // The signature covers the raw businessData, while the body carries its
                // URL-encoded form under the businessData key. This matches the form content type
                // that HttpWebHelper sets.
                var req = $"businessData={HttpUtility.UrlEncode(businessData)}";
                var data = HttpWebHelper.GetReqData(baseUrl, req, reqModel);
                result = JsonConvert.DeserializeObject<ShareResModel<T>>(data);//返回结果
            }
            catch (Exception ex)
            {
                result.code = "500";
                result.msg = ex.Message;
            }
            return result;
        }
        
        /// <summary>
        /// 获取时间戳
        /// (c#的datetime时间戳 和 java的datetime时间戳不同；和js的datetime时间戳也不同)
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            DateTime datetime = System.DateTime.Now;
            DateTime dateStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Ticks are 100-nanosecond units, so dividing by 10,000,000 gives whole seconds since
            // the Unix epoch. Converting to UTC first keeps the result independent of the local
            // time zone. A current value has 10 digits, and createSignature takes its first three.
            long iTime = (datetime.ToUniversalTime() - dateStart).Ticks / 10000000;
            return iTime.ToString();
        }

        /// <summary>
        /// 生成signature
        /// </summary>
        /// <param name="reqModel"></param>
        /// <param name="businessData">业务数据</param>
        /// <returns></returns>
        public string createSignature(ShareReqModel reqModel, string businessData)
        {
            // Insertion order does not matter because treeMapToString sorts the keys. Ordinal
            // order puts uppercase before lowercase, giving Authorization, FeatureCode, Nonce,
            // ServiceCode, Timestamp, Version, then businessData. TradingSystemCode is sent as a
            // header but is not signed.
            Dictionary<string, string> signParams = new Dictionary<string, string>();
            signParams.Add("ServiceCode", reqModel.serviceCode);
            signParams.Add("FeatureCode", reqModel.featureCode);
            signParams.Add("Version", reqModel.Version);
            signParams.Add("Timestamp", reqModel.Timestamp);
            signParams.Add("Nonce", reqModel.Nonce);
            signParams.Add("Authorization", reqModel.Authorization);
            //如果参与验签的参数中有业务数据，需要将业务数据也加入到signParams，否则无需添加业务参数。
            if (!string.IsNullOrEmpty(businessData)) {
                signParams.Add("businessData", businessData);
            }
            
            //对接方先对非业务请求参数进行验签（非业务请求参数按照参数名字典序升序），对signParams中的参数按照字典顺序升序排序拼成key1=value1,key2=value2...,keyn=valuen形式的字符串
            string signatureMsg = treeMapToString(signParams);

            //非业务请求参数+Timestamp前3位+Nonce前3位进行加签等式：message = k1=v1,k2=v2...kn=vn + Timestamp前3位 + Nonce前3位;
            string salt = reqModel.Timestamp.Substring(0, 3) + reqModel.Nonce.Substring(0, 3);

            //加签后得到signature
            //ERP请求服务时，对接方调用∶String signature = message(k1=v1,k2=v2...kn=vn + Timestamp前3位 + Nonce前3位)加签;
            string signature = this.HMAC_SM3(signatureSecret, signatureMsg + salt);
            // The signed message is the comma-joined pairs followed directly by the first three
            // characters of Timestamp and of Nonce. For Timestamp "1234567890" and a Nonce
            // starting "ab12", the suffix is "123ab1".
            return signature;
        }

        /// <summary>
        /// key=value 用，进行链接
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public string treeMapToString( Dictionary<string,string> map) {
            Dictionary<string, string> dic = AsciiDictionary(map);
            StringBuilder sbr = new StringBuilder();
            foreach (KeyValuePair<string, string> entry in dic)
            {
                sbr.Append(entry.Key + "=" + entry.Value + ",");
            }

            // Values are appended without escaping. TrimEnd removes the separator after the last
            // pair, and an empty map yields an empty string.
            return sbr.ToString().TrimEnd(',');
        }

        /// <summary>
        /// 字典排序 -- 将字典中的所有字符按照ASCll码排序
        /// </summary>
        private Dictionary<string, String> AsciiDictionary(Dictionary<string, string> sArray)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            String[] arrKeys = sArray.Keys.ToArray();
            // CompareOrdinal compares UTF-16 code units, so the order does not depend on culture;
            // for example, "Version" sorts before "businessData". The result dictionary is filled
            // in that sorted order for treeMapToString to enumerate.
            Array.Sort(arrKeys, string.CompareOrdinal);

            foreach (string key in arrKeys)
            {
                string value = sArray[key];
                result.Add(key, value);
            }

            return result;
        }

        /// <summary>
        /// HMAC-SM3加签，返回十六进制字符串
        /// </summary>
        /// <param name="key"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string HMAC_SM3(string key, String msg)
        {
            byte[] msgBytes = Encoding.UTF8.GetBytes(msg);
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            SM3Digest digest = new SM3Digest();
            HMac mac = new HMac(digest);
            mac.Init(new KeyParameter(keyBytes));
            mac.BlockUpdate(msgBytes, 0, msgBytes.Length);

            // SM3 produces a 32-byte MAC, which ToHexString renders as 64 lowercase hex
            // characters. Both the key and the message were UTF-8 encoded above.
            byte[] out1 = new byte[mac.GetMacSize()];
            mac.DoFinal(out1, 0);
            return Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(out1);
        }
        /// <summary>
        /// base64字符转图片（C#）
        /// </summary>
        /// <param name="inputStr">base64字符</param>
        /// <returns>Bitmap</returns>
        public Bitmap Base64StringToImage(string inputStr)
        {
            // Invalid base64 or unreadable image data throws inside the try, and the method
            // returns null.
            try
            {
                byte[] arr = Convert.FromBase64String(inputStr);
                // The stream is closed after the Bitmap is built. bmp is a copy that does not
                // depend on the stream, so it stays usable after the stream is closed.
                MemoryStream ms = new MemoryStream(arr);
                Bitmap bmp;
                using (Bitmap src = new Bitmap(ms))
                {
                    bmp = new Bitmap(src);
                }
                ms.Close();
                return bmp;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 印章类型
        /// </summary>
        /// <returns></returns>
        private static List<SealTypeEnum> GetSealTypes() {
            // The list is rebuilt on every call. Each entry pairs a two-digit type code with a
            // width and height in pixels; for example, "07" is 40 wide and 14 high.
            var list = new List<SealTypeEnum>();
            list.Add(new SealTypeEnum("00", "手写签名", 113, 57));
            list.Add(new SealTypeEnum("01", "公章", 113, 113));
            list.Add(new SealTypeEnum("02", "合同章", 113, 113));
            list.Add(new SealTypeEnum("03", "财务章", 85, 85));
            list.Add(new SealTypeEnum("04", "人名章", 57, 57));
            list.Add(new SealTypeEnum("05", "法定代表人章", 57, 57));
            list.Add(new SealTypeEnum("06", "人名章/法定代表人", 57, 57));
            list.Add(new SealTypeEnum("07", "人名章长方形", 40, 14));
            list.Add(new SealTypeEnum("08", "手绘人名章", 113, 57));

            return list;
        }
        /// <summary>
        /// 获取印章及类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public SealTypeEnum GetItem(string type)
        {
            var sealTypeList = GetSealTypes();
            // Returns the first entry with an exactly equal code, or null for an unknown or null
            // code. GetUserSeals then falls back to 113 by 113.
            return sealTypeList.Where(u => u.type == type).FirstOrDefault();
        }
    }
}
