/*
 * Calls a remote service over HTTP with signed requests and maps its JSON replies into
 * ShareResModel<T>. MessageEncryptQRCode, queryQRCodeScannedStatus and GetUserEncryptionCert each
 * choose a service code and a feature code and pass them to GetRes. GetRes fills a ShareReqModel
 * from the configuration, signs it with createSignature, and posts the form-encoded business data
 * to callbackRequestUrl. The signature is an HMAC-SM3 over the request fields, sorted by ordinal
 * key, plus a short piece of the timestamp and nonce. The tid property is shared state: the
 * QR-code reply carries it, and the caller must store it here before the status and certificate
 * queries, which send it back.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using SyreRen.EncDec;
using NordaLio;

namespace TORNEZAServer
{
	public class CAShareApi
	{
		/// <summary>
		/// Supplies the trading system code, the Basic credentials, the HMAC key and the request
		/// URL for every call made through GetRes.
		/// </summary>
		private ShareSysConifgModel conifgModel;
		public CAShareApi(ShareSysConifgModel _conifgModel)
		{
			this.conifgModel = _conifgModel;
		}

		/// <summary>
		/// Must hold the tid from a previous QR-code reply before queryQRCodeScannedStatus or
		/// GetUserEncryptionCert is called, because both embed it in their business data.
		/// </summary>
		public string tid { get; set; }

		/*
         * 中招cas产生二维码
         * **/
		public ShareResModel<QRCodeModel> MessageEncryptQRCode()
		{
			ShareResModel<QRCodeModel> rs = new ShareResModel<QRCodeModel>();
			try
			{
				string serviceCode = "messageEncrypt";
				string featureCode = "generateMessageEncryptQRCode";
				// An empty business data string makes createSignature leave the businessData key
				// out of the signed string, and the posted body becomes just "businessData=".
				string businessData = "";
				rs = this.GetRes<QRCodeModel>(serviceCode, featureCode, businessData);
			}
			catch (Exception ex)
			{
				rs.msg = ex.Message;
			}
			return rs;
		}

		public ShareResModel<QRCodeScannedStatusModel> queryQRCodeScannedStatus(string serviceCode)
		{
			ShareResModel<QRCodeScannedStatusModel> rs = new ShareResModel<QRCodeScannedStatusModel>();
			try
			{
				string featureCode = "queryQRCodeScannedStatus";
				// The tid is concatenated into the JSON text as it stands. A null tid yields
				// {"tid":""}.
				string businessData = "{\"tid\":\"" + tid + "\"}";
				rs = this.GetRes<QRCodeScannedStatusModel>(serviceCode, featureCode, businessData);
			}
			catch (Exception ex)
			{
				rs.msg = ex.Message;
			}
			return rs;
		}

		public ShareResModel<UserEncryptionCertModel> GetUserEncryptionCert()
		{
			ShareResModel<UserEncryptionCertModel> rs = new ShareResModel<UserEncryptionCertModel>();
			try
			{
				string serviceCode = "messageEncrypt";
				string featureCode = "getUserEncryptionCert";
				string businessData = "{\"tid\":\"" + tid + "\"}";
				rs = this.GetRes<UserEncryptionCertModel>(serviceCode, featureCode, businessData);
			}
			catch (Exception ex)
			{
				rs.msg = ex.Message;
			}
			return rs;
		}
		/// <summary>
		/// 通用响应接口
		/// </summary>
		/// <param name="serviceCode"></param>
		/// <param name="featureCode"></param>
		/// <param name="businessData"></param>
		/// <returns></returns>
		public ShareResModel<T> GetRes<T>(string serviceCode, string featureCode, string businessData)
		{
			// The catch below overwrites code with "500" and keeps the exception text, so callers
			// that test code == "200" treat transport, signing and parse failures alike.
			ShareResModel<T> rs = new ShareResModel<T>();
			try
			{
				ShareReqModel model = new ShareReqModel();
				model.TradingSystemCode = conifgModel.tradingSystemCode;
				model.serviceCode = serviceCode;
				model.featureCode = featureCode;
				// The credentials are joined as clientId:clientSecret and Base64-encoded. This
				// same header value is also one of the signed fields.
				model.Authorization = "Basic " + Base64Helper.EncodeBase64("utf-8", conifgModel.clientId + ":" + conifgModel.clientSecret);
				// The timestamp and the nonce both feed the signature, so they must be set before
				// createSignature runs.
				model.Timestamp = GetTimeStamp();
				model.Nonce = Guid.NewGuid().ToString();
				model.Signature = createSignature(model, businessData);
				// The body carries the URL-encoded business data, while the signature covers the
				// raw, unencoded text.
				string bodyData = "businessData=" + HttpUtility.UrlEncode(businessData);
				string json = HttpWebHelper.GetReqData(conifgModel.callbackRequestUrl, bodyData, model);
				// The reply JSON is mapped straight onto ShareResModel<T>. Fields missing from the
				// reply keep the model defaults, so a reply without a code reads as "500".
				rs = JsonConvert.DeserializeObject<ShareResModel<T>>(json);
			}
			catch (Exception ex)
			{
				rs.code = "500";
				rs.msg = ex.Message;
			}
			return rs;
		}
		/// <summary>
		/// 生成时间戳
		/// </summary>
		/// <returns></returns>
		public string GetTimeStamp()
		{
			DateTime ts = DateTime.Now;
			DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// The gap in ticks is divided by 10,000,000 ticks per second, so the result is whole
			// seconds since the Unix epoch in UTC. The local time is converted to UTC first, so
			// the time zone does not shift the value.
			long timeStamp = (ts.ToUniversalTime().Ticks - startTime.Ticks) / 10000000;
			return timeStamp.ToString();
		}
		/// <summary>
		/// 组装并签名
		/// </summary>
		/// <param name="reqModel"></param>
		/// <param name="businessData"></param>
		/// <returns></returns>
		public string createSignature(ShareReqModel reqModel, string businessData)
		{
			// TradingSystemCode and Signature are not added here, so they are not part of the
			// signed text.
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict.Add("ServiceCode", reqModel.serviceCode);
			dict.Add("FeatureCode", reqModel.featureCode);
			dict.Add("Version", reqModel.Version);
			dict.Add("Timestamp", reqModel.Timestamp);
			dict.Add("Nonce", reqModel.Nonce);
			dict.Add("Authorization", reqModel.Authorization);
			if (!string.IsNullOrEmpty(businessData))
			{

				dict.Add("businessData", businessData);

			}
			string str = treeMapToString(dict);
			// The extra text is the first three characters of the timestamp followed by the first
			// three of the nonce. For example, a timestamp of "1234567890" and a nonce starting
			// "3f2a..." give "1233f2". The timestamp must have at least three characters, or
			// Substring throws.
			string middleStr = reqModel.Timestamp.Substring(0, 3) + reqModel.Nonce.Substring(0, 3);
			// The key is the configured signatureSecret. The message is the sorted key=value
			// string with the six-character suffix added directly after it, with no separator.
			string signData = HMAC_SM3(conifgModel.signatureSecret, str + middleStr);
			return signData;
		}
		/// <summary>
		/// 拼接字符串
		/// </summary>
		/// <param name="map"></param>
		/// <returns></returns>
		public string treeMapToString(Dictionary<string, string> map)
		{
			// Builds "key=value" pairs separated by commas in ordinal key order. For the full
			// request the order is Authorization, FeatureCode, Nonce, ServiceCode, Timestamp,
			// Version, businessData, because uppercase letters sort before lowercase ones.
			Dictionary<string, string> newMap = AsciiDictionary(map);
			StringBuilder stringBuilder = new StringBuilder();
			foreach (KeyValuePair<string, string> entry in newMap)
			{
				stringBuilder.Append(entry.Key + "=" + entry.Value + ",");
			}
			// Removes the comma left after the last pair. An empty map yields an empty string.
			return stringBuilder.ToString().TrimEnd(',');
		}
		/// <summary>
		/// 按照key进行ascll码的排序
		/// </summary>
		/// <param name="sArray"></param>
		/// <returns></returns>
		private Dictionary<string, string> AsciiDictionary(Dictionary<string, string> sArray)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			//遍历自然排序并输出

			string[] keys = sArray.Keys.ToArray();
			// The ordinal comparison sorts by raw character codes, not by culture rules. The
			// result relies on the new dictionary listing its keys in the order they were added.
			Array.Sort(keys, string.CompareOrdinal);
			foreach (var key in keys)
			{
				var myval = sArray[key];
				result.Add(key, myval);
			}
			return result;
		}
		/// <summary>
		/// HMAC SM3签名
		/// </summary>
		/// <param name="key"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public string HMAC_SM3(string key, string msg)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(msg);
			byte[] bytes2 = Encoding.UTF8.GetBytes(key);
			SM3Digest digest = new SM3Digest();
			HMac mac = new HMac(digest);
			mac.Init(new KeyParameter(bytes2));
			mac.BlockUpdate(bytes, 0, bytes.Length);
			// SM3 produces a 32-byte digest, so the MAC buffer is 32 bytes and the hex string is
			// 64 characters long.
			byte[] macResult = new byte[mac.GetMacSize()];
			mac.DoFinal(macResult, 0);
			// The bytes are returned as lowercase hex, as BouncyCastle's Hex encoder writes them.
			return Hex.ToHexString(macResult);
		}

		/// <summary>
		/// Each entry pairs a two-digit type code with a Chinese label and two numbers, as passed
		/// to the SealTypeEnum constructor. The list is rebuilt on every call.
		/// </summary>
		private List<SealTypeEnum> GetSealTypes()
		{
			List<SealTypeEnum> items = new List<SealTypeEnum>();
			items.Add(new SealTypeEnum("00", "手写签名", 113, 57));
			items.Add(new SealTypeEnum("01", "公章", 113, 113));
			items.Add(new SealTypeEnum("02", "合同章", 113, 113));
			items.Add(new SealTypeEnum("03", "财务章", 85, 85));
			items.Add(new SealTypeEnum("04", "人名章", 57, 57));
			items.Add(new SealTypeEnum("05", "法定代表人章", 57, 57));
			items.Add(new SealTypeEnum("06", "人名章/法定代表人", 57, 57));
			items.Add(new SealTypeEnum("07", "人名章长方形", 40, 14));
			items.Add(new SealTypeEnum("08", "手绘人名章", 113, 57));
			return items;
		}
		public SealTypeEnum GetItem(string type)
		{
			List<SealTypeEnum> itemList = GetSealTypes();
			// Matches the type code exactly and returns null for a code not in the list.
			return itemList.Where(u => u.type == type).FirstOrDefault();
		}
	}
}
