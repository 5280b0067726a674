/*
 * Exposes SOF_* entry points that each take their input as the ToString text of a JSON object and
 * return a ReturnModel. The TORNEZA calls forward to one shared CryptApi instance. The Share calls
 * use a CAShareApi that SOF_Share_Setting must create first. The APP calls use a configuration
 * that SOF_APP_Setting must load first. Results go through the GetReturn overloads, which fill the
 * success fields only for a usable value. Exceptions are logged, and ErrorMsg plus ErrorCode 500
 * are set. Because all state is static, every caller shares the same device handle, tid and
 * configurations.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Newtonsoft.Json;
using TORNEZACrypt;
using System.Reflection;
using System.Threading;
using System.Web;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;
using ZaldaTo;
using AlriRo;
using NordaLio;
using SyreRen.SytaVan;

namespace TORNEZAServer
{
	public static class TORNEZAHelper
	{
		#region 公共方法
		/// <summary>
		/// Has an empty body, so a failed value leaves res exactly as the caller built it, and
		/// neither Status nor Result is set.
		/// </summary>
		private static void GetReturnError(ref ReturnModel res)
		{
		}
		private static void GetReturn(string s, ref ReturnModel res)
		{
			// Success means a non-null, non-empty string. Null or "" leaves res unchanged.
			if (!string.IsNullOrEmpty(s))
			{
				res.Status = 1;
				res.ErrorCode = 0;
				res.Result = s;
			}
			else
			{
				GetReturnError(ref res);
			}
		}
		private static void GetReturn(bool b, ref ReturnModel res)
		{
			// Only true marks success, so a false result never reaches Result.
			if (b)
			{
				res.Status = 1;
				res.ErrorCode = 0;
				res.Result = b;
			}
			else
			{
				GetReturnError(ref res);
			}
		}

		private static void GetReturn(int i, ref ReturnModel res)
		{
			// Zero and positive values count as success. For example, 0 sets Result to 0, while -1
			// leaves res unchanged.
			if (i >= 0)
			{
				res.Status = 1;
				res.ErrorCode = 0;
				res.Result = i;
			}
			else
			{
				GetReturnError(ref res);
			}
		}
		private static string GetStr(object objparam)
		{
			// A null argument throws NullReferenceException here, and each caller's catch turns it
			// into ErrorCode 500.
			return objparam.ToString();
		}
		#endregion

		/// <summary>
		/// A single instance is shared by all TORNEZA calls and threads. SOF_TORNEZA_SetPID can
		/// replace it.
		/// </summary>
		static TORNEZACrypt.CryptApi crypyAPI = new TORNEZACrypt.CryptApi();
		public static ReturnModel SOF_GetVersion()
		{
			ReturnModel res = new ReturnModel();
			res.Status = 1;
			res.ErrorCode = 0;
			try
			{
				// Reports the version of this assembly. If reading it throws, "1.0.0" is returned
				// instead, and Status stays 1 in both cases.
				string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				res.Result = version;
			}
			catch (Exception)
			{
				res.Result = "1.0.0";
			}
			return res;
		}

		public static ReturnModel SOF_TORNEZA_GetVersion()
		{
			ReturnModel res = new ReturnModel();
			try
			{
				GetReturn(crypyAPI.TORNEZA_GetVersion(), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_GetVersion:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_SetPID(Object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				Hashtable paramJson = JsonConvert.DeserializeObject<Hashtable>(GetStr(objparam));
				// A missing "pid" key gives null, so ToString throws and the catch reports 500.
				string pid = paramJson["pid"].ToString();
				if (string.IsNullOrEmpty(pid))
				{
					
					// An empty pid replaces the shared CryptApi with a fresh instance and reports
					// success without calling TORNEZA_SetPID.
					crypyAPI = new TORNEZACrypt.CryptApi();
					GetReturn(true, ref res);

				}
				else
				{
					GetReturn(crypyAPI.TORNEZA_SetPID(pid), ref res);
				}

				
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_SetPID:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_GetKeyNum()
		{
			ReturnModel res = new ReturnModel();
			try
			{
				GetReturn(crypyAPI.TORNEZA_GetKeyNum(), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_GetKeyNum:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_GetCert(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				string result = crypyAPI.TORNEZA_GetCert(paramJson.type);
				string msg = "";
				if (string.IsNullOrEmpty(result))
				{
					// The last error is fetched only when no certificate came back.
					msg = crypyAPI.TORNEZA_GetLastError();
				}
				if (!string.IsNullOrEmpty(msg))
				{
					// Shows a modal warning box that blocks this call until the user closes it.
					// Afterward the empty result leaves res unset.
					MessageBox.Show(msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				GetReturn(result, ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_GetCert:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_VerifyPin(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				GetReturn(crypyAPI.TORNEZA_VerifyPin(paramJson.sPin), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_VerifyPin:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_GetCertInfo(Object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				// nType is parsed as base-16 text. For example, "10" becomes 16 and "0B" becomes
				// 11. Text that is not hex throws FormatException, which is reported as 500.
				GetReturn(crypyAPI.TORNEZA_GetCertInfo(paramJson.sCert, Convert.ToInt32(paramJson.nType, 16)), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_GetCertInfo:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_GetKeySN()
		{
			ReturnModel res = new ReturnModel();
			try
			{
				GetReturn(crypyAPI.TORNEZA_GetKeySN(), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_GetKeySN:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_SignData(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				GetReturn(crypyAPI.TORNEZA_SignData(paramJson.sData), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_SignData:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_VerifySignData(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				// The arguments go in the order certificate, data, signature.
				GetReturn(crypyAPI.TORNEZA_VerifySignData(paramJson.sCert, paramJson.sData, paramJson.sSignData), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_VerifySignData:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_EncryptData(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				// Unlike SOF_Share_EncryptData, this passes the data first and the certificate
				// second.
				GetReturn(crypyAPI.TORNEZA_EncryptData(paramJson.sData, paramJson.sCert), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_EncryptData:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_DecryptData(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				GetReturn(crypyAPI.TORNEZA_DecryptData(paramJson.sData), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_DecryptData:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_EncryptFile(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				GetReturn(crypyAPI.TORNEZA_EncryptFile(paramJson.sCert, paramJson.sSrcFileName, paramJson.sDstFileName), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_EncryptFile:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_EncryptFileEx1(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				// Passes both certificates, sTbrCert first and then sZbrCert, along with the
				// source and destination paths.
				GetReturn(crypyAPI.TORNEZA_EncryptFileEx1(paramJson.sTbrCert, paramJson.sZbrCert, paramJson.sSrcFileName, paramJson.sDstFileName), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_EncryptFileEx1:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_EncryptFileEx2(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				GetReturn(crypyAPI.TORNEZA_EncryptFileEx2(paramJson.sTbrCert, paramJson.sZbrCert, paramJson.sSrcFileName, paramJson.sDstFileName), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_EncryptFileEx2:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_SymDecryptFile(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				// Decrypts with the session key supplied by the caller rather than a key on the
				// device.
				GetReturn(crypyAPI.TORNEZA_SymDecryptFile(paramJson.SessionKey, paramJson.sSrcFileName, paramJson.sDstFileName), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_SymDecryptFile:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_TORNEZA_DecryptFile(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));
				GetReturn(crypyAPI.TORNEZA_DecryptFile(paramJson.sSrcFileName, paramJson.sDstFileName), ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_TORNEZA_DecryptFile:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}

		
		//中招的
		private static ShareSysConifgModel _conifgModel;
		/// <summary>
		/// Created only by SOF_Share_Setting. It holds the tid shared by the QR, scan-status and
		/// certificate calls.
		/// </summary>
		private static CAShareApi _shareApi = null;
		public static ReturnModel SOF_Share_Setting(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				_conifgModel = JsonConvert.DeserializeObject<ShareSysConifgModel>(GetStr(objparam));
				// Each call replaces the whole CAShareApi, so any tid stored on the previous
				// instance is lost.
				_shareApi = new CAShareApi(_conifgModel);
				// Only an empty string counts as failure here. A null tradingSystemCode passes
				// this check.
				if (_conifgModel.tradingSystemCode != "")
				{
					GetReturn(true, ref res);
				}
				else
				{
					GetReturn(false, ref res);
				}
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_Share_Setting:{0}", ex);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}

		public static ReturnModel SOF_Share_MessageEncryptQRCode()
		{
			ReturnModel res = new ReturnModel();
			try
			{
				if (_shareApi == null)
				{
					res.ErrorMsg = "未配置中招环境";
					res.ErrorCode = 500;
					return res;
				}
				ShareResModel<QRCodeModel> qrCode = new ShareResModel<QRCodeModel>();
				qrCode = _shareApi.MessageEncryptQRCode();
				if (qrCode.code == "200")
				{
					// Stores the new tid so the scan-status and certificate queries that follow
					// refer to this QR code.
					_shareApi.tid = qrCode.data.tid;
					string jsonData = JsonConvert.SerializeObject(qrCode.data);

					GetReturn(jsonData, ref res);
				}
				else
				{
					// An empty string leaves res unset, so a non-200 reply yields no Result and no
					// error text.
					GetReturn("", ref res);

				}

			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_Share_MessageEncryptQRCode:{0}", ex);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}

		public static ReturnModel SOF_Share_MessageEncryptQrCodeScanStatus(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				ShareResModel<QRCodeScannedStatusModel> qrCode = new ShareResModel<QRCodeScannedStatusModel>();
				// objparam is not read. The service code is always "messageEncrypt", and the tid
				// comes from the prior QR call.
				qrCode = _shareApi.queryQRCodeScannedStatus("messageEncrypt");
				if (qrCode.code == "200" && qrCode.success == true)
				{
					// "01" and "03" count as success. Any other status gives false, which leaves
					// res unset.
					if (qrCode.data.scannedStatus == "01" || qrCode.data.scannedStatus == "03")
					{
						GetReturn(true, ref res);
					}
					else
					{
						GetReturn(false, ref res);
					}
				}
				else
				{
					GetReturn(false, ref res);
					res.ErrorMsg = qrCode.msg;
				}
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_Share_MessageEncryptQrCodeScanStatus:{0}", ex);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}

		public static ReturnModel SOF_Share_GetUserEncryptionCert()
		{
			ReturnModel res = new ReturnModel();
			try
			{
				ShareResModel<UserEncryptionCertModel> userUseCert = new ShareResModel<UserEncryptionCertModel>();

				// Polls up to 15 times, sleeping 2 seconds before each attempt, so a failing
				// lookup blocks the calling thread for at least 30 seconds. The first reply with
				// code "200" ends the loop.
				for (int i = 0; i < 15; i++)
				{
					Thread.Sleep(2000);
					userUseCert = _shareApi.GetUserEncryptionCert();
					if (userUseCert.code == "200")
					{
						break;
					}
					else
					{
						continue;
					}
				}
				if (userUseCert.code == "200")
				{
					string jsonData = JsonConvert.SerializeObject(userUseCert.data);
					GetReturn(jsonData, ref res);
				}
				else
				{
					// Sets only the message. ErrorCode and Status stay as ReturnModel leaves them.
					res.ErrorMsg = "获取用户加密证书失败！";
				}
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_Share_GetUserEncryptionCert:{0}", ex);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_Share_EncryptData(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				SOF_ReqParam paramJson = JsonConvert.DeserializeObject<SOF_ReqParam>(GetStr(objparam));

				// Builds the SM2 envelope locally through SM2Utils with the certificate first and
				// the data second. No request is sent to the remote service.
				string envelope = SM2Utils.EnvelopDataHex(paramJson.sCert, paramJson.sData);

				GetReturn(envelope, ref res);
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_Share_EncryptData:{0}", ex.Message);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}


		//三方的
		private static AppConifgModel appConifgModel { get; set; } = null;
		public static ReturnModel SOF_APP_Setting(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				AppConifgModel paramJson = JsonConvert.DeserializeObject<AppConifgModel>(GetStr(objparam));

				// Only systemCode is read from the input. The rest of the configuration comes from
				// AppHelper.
				AppResModel<AppConifgModel> rsModel = AppHelper.GetConifgModel(paramJson.systemCode);

				if (rsModel.code == "200")
				{
					appConifgModel = rsModel.data;
					GetReturn(true, ref res);
				}
				else
				{
					res.ErrorMsg = rsModel.msg;
				}
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_App_Setting:{0}", ex);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_APP_MessageEncryptQRCode(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				if (appConifgModel == null)
				{
					res.ErrorMsg = "未配置APP环境";
					res.ErrorCode = 500;
					return res;
				}

				// The input object is parsed and serialized again, so its keys pass through to
				// AppHelper as JSON text.
				Hashtable paramJson = JsonConvert.DeserializeObject<Hashtable>(GetStr(objparam));

				// Same flow as SOF_APP_MessageDecryptQRCode, except that the code passed is "30"
				// instead of "31".
				AppResModel<AppQrModel> qrCode = AppHelper.GetQrCode(appConifgModel, "30", JsonConvert.SerializeObject(paramJson));
				if (qrCode.code == "200")
				{
					
					string jsonData = JsonConvert.SerializeObject(qrCode.data);
					GetReturn(jsonData, ref res);
				}
				else
				{
					res.ErrorMsg = qrCode.msg;

				}
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_APP_MessageEncryptQRCode:{0}", ex);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;

		}
		public static ReturnModel SOF_APP_QueryQRResult(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				if (appConifgModel == null)
				{
					res.ErrorMsg = "未配置APP环境";
					res.ErrorCode = 500;
					return res;
				}

				Hashtable paramJson = JsonConvert.DeserializeObject<Hashtable>(GetStr(objparam));
				
				
				// The "uuid" key is required. If it is missing, ToString throws and the catch
				// reports 500.
				AppResModel<AppQrModel> qrCode = AppHelper.QueryQRResult(appConifgModel, paramJson["uuid"].ToString());
				if (qrCode.code == "200")
				{
					// Only the result member of the reply data is returned to the caller.
					string jsonData = JsonConvert.SerializeObject(qrCode.data.result);
					GetReturn(jsonData, ref res);
				}
				else
				{
					res.ErrorMsg = qrCode.msg;

				}
				
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_APP_QueryQRResult:{0}", ex);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
		public static ReturnModel SOF_APP_MessageDecryptQRCode(object objparam)
		{
			ReturnModel res = new ReturnModel();
			try
			{
				if (appConifgModel == null)
				{
					res.ErrorMsg = "未配置APP环境";
					res.ErrorCode = 500;
					return res;
				}
				Hashtable paramJson = JsonConvert.DeserializeObject<Hashtable>(GetStr(objparam));

				// Passes "31" where SOF_APP_MessageEncryptQRCode passes "30". The rest of the flow
				// is the same.
				AppResModel<AppQrModel> qrCode = AppHelper.GetQrCode(appConifgModel, "31", JsonConvert.SerializeObject(paramJson));
				if (qrCode.code == "200")
				{

					string jsonData = JsonConvert.SerializeObject(qrCode.data);
					GetReturn(jsonData, ref res);
				}
				else
				{
					res.ErrorMsg = qrCode.msg;

				}
			}
			catch (Exception ex)
			{
				LogHelper.ShowMsg("SOF_APP_MessageDecryptQRCode:{0}", ex);
				res.ErrorMsg = ex.Message;
				res.ErrorCode = 500;
			}
			return res;
		}
	}
}
