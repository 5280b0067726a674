// Stand-in for two outside services of the local web service's TORNEZAServer part and of ZaldaTo's
// session key decryption:
// - The QR app API on "JHApiUrl" (SyreRen.SytaVan.AppHelper). Routes (after /dev-api), all POST,
//   JSON body signed in the headers appId + signature (HMAC-SHA1 of the body with the app's secret,
//   store qrapp {systemCode, appkeyid, appsecret}):
//     api/QRCode/GetConfig      {systemCode}        -> the app registered for the system code
//     api/QRCode/CreateQRData   {type, data}        -> {uuid, type, data, result} stored (store qrdata)
//     api/QRCode/UpdateQRResult {uuid, result}      -> the phone puts its result on the QR data
//     api/QRCode/QueryQRResult  {uuid}              -> the QR data with the result (null until then)
// - The CA-share platform's message encryption service (TORNEZAServer.CAShareApi): one form POST
//   share/messageEncrypt with businessData, the headers ServiceCode, FeatureCode, Version, Timestamp,
//   Nonce, Authorization (Basic clientId:clientSecret), TradingSystemCode and Signature (HMAC-SM3 with
//   the signatureSecret of the client, store shareclient), dispatched by FeatureCode:
//   generateMessageEncryptQRCode, queryQRCodeScannedStatus, getUserEncryptionCert (store sharemsg).
//   The phone that scans the QR posts the user's encryption certificate to qrCodeJumpUrl
//   (share/messageEncrypt/scan/{tid}). Its replies are the platform's {code, success, msg, data}, as
//   its client (NordaLio's ShareResModel) reads them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;
using static ApiServer.Program;
using static ApiServer.Store;

namespace ApiServer;
public static class QrApp
{
    public static void Add()
    {
        R("POST", "api/QRCode/GetConfig", r =>
        {
            App(r);
            JObject app = Db.Get("qrapp", "systemCode", S(r.Body, "systemCode"), "系统编码");
            return new JObject { ["systemCode"] = S(app, "systemCode"), ["appkeyid"] = S(app, "appkeyid"), ["appsecret"] = S(app, "appsecret") };
        }, true);
        R("POST", "api/QRCode/CreateQRData", r =>
        {
            App(r);
            return Qr(Db.Add("qrdata", "uuid", new JObject { ["uuid"] = Guid.NewGuid().ToString("N"), ["type"] = S(r.Body, "type"), ["data"] = S(r.Body, "data"), ["result"] = null }));
        }, true);
        R("POST", "api/QRCode/UpdateQRResult", r =>
        {
            App(r);
            JObject q = Db.Get("qrdata", "uuid", S(r.Body, "uuid"), "二维码");
            q["result"] = S(r.Body, "result");
            q["resultTime"] = Now();
            Db.Save("qrdata");
            return Qr(q);
        }, true);
        R("POST", "api/QRCode/QueryQRResult", r =>
        {
            App(r);
            return Qr(Db.Get("qrdata", "uuid", S(r.Body, "uuid"), "二维码"));
        }, true);

        Services["/dev-api/share/messageEncrypt"] = (r, path) => CloudSeal.Reply(() =>
        {
            if (!path.Contains("/scan/")) return MessageEncrypt(r);
            JObject m = Db.Get("sharemsg", "tid", path.Substring(path.LastIndexOf('/') + 1), "二维码");
            JObject body = JObject.Parse(Encoding.UTF8.GetString(r.Raw));
            if (E(S(body, "encryptionCert"))) throw new ApiError("500", "encryptionCert不能为空");
            foreach (JProperty p in body.Properties()) m[p.Name] = p.Value;
            m["scannedStatus"] = "01";
            Db.Save("sharemsg");
            return null;
        }).ToString(Newtonsoft.Json.Formatting.None);
    }

    static JObject Qr(JObject q) => new JObject { ["uuid"] = S(q, "uuid"), ["type"] = S(q, "type"), ["data"] = S(q, "data"), ["result"] = S(q, "result") };

    /// <summary>The app of the appId header, when the signature header is the HMAC-SHA1 of the body with its secret.</summary>
    public static JObject App(Req r)
    {
        JObject app = Db.Find("qrapp", "appkeyid", r.Headers["appId"]);
        if (app == null) throw new ApiError("403", "appId无效");
        using (HMACSHA1 h = new HMACSHA1(Encoding.UTF8.GetBytes(S(app, "appsecret"))))
            if (BitConverter.ToString(h.ComputeHash(r.Raw)).Replace("-", "") != (r.Headers["signature"] ?? "").ToUpperInvariant())
                throw new ApiError("403", "签名错误");
        return app;
    }

    static JObject MessageEncrypt(Req r)
    {
        string businessData = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(r.Raw))["businessData"] ?? "";
        JObject client = Db.Find("shareclient", "tradingSystemCode", r.Headers["TradingSystemCode"]);
        if (client == null || r.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(S(client, "clientId") + ":" + S(client, "clientSecret"))))
            throw new ApiError("401", "客户端认证失败");
        SortedDictionary<string, string> dict = new SortedDictionary<string, string>(StringComparer.Ordinal);
        foreach (string k in new[] { "ServiceCode", "FeatureCode", "Version", "Timestamp", "Nonce", "Authorization" }) dict[k] = r.Headers[k];
        if (!E(businessData)) dict["businessData"] = businessData;
        string ts = r.Headers["Timestamp"] ?? "", nonce = r.Headers["Nonce"] ?? "";
        string text = string.Join(",", dict.Select(p => p.Key + "=" + p.Value)) + ts.Substring(0, Math.Min(3, ts.Length)) + nonce.Substring(0, Math.Min(3, nonce.Length));
        HMac mac = new HMac(new SM3Digest());
        mac.Init(new KeyParameter(Encoding.UTF8.GetBytes(S(client, "signatureSecret"))));
        byte[] b = Encoding.UTF8.GetBytes(text), sign = new byte[mac.GetMacSize()];
        mac.BlockUpdate(b, 0, b.Length);
        mac.DoFinal(sign, 0);
        if (Hex.ToHexString(sign) != r.Headers["Signature"]) throw new ApiError("401", "签名错误");

        string tid = E(businessData) ? null : S(JObject.Parse(businessData), "tid");
        switch (r.Headers["FeatureCode"])
        {
            case "generateMessageEncryptQRCode":
                JObject m = Db.Add("sharemsg", "tid", new JObject { ["tid"] = Guid.NewGuid().ToString("N").ToUpperInvariant(), ["tradingSystemCode"] = S(client, "tradingSystemCode"),
                    ["scannedStatus"] = "02", ["qrCodeType"] = "QR_CODE_ENCRYPT_AUTHORIZED" });
                return new JObject { ["tid"] = S(m, "tid"), ["qrCodeShowText"] = "请使用手机扫码授权加密", ["qrCodeJumpUrl"] = r.BaseUrl + "/dev-api/share/messageEncrypt/scan/" + S(m, "tid") };
            case "queryQRCodeScannedStatus":
                JObject s = Db.Get("sharemsg", "tid", tid, "二维码");
                return new JObject { ["tid"] = tid, ["scannedStatus"] = S(s, "scannedStatus"), ["qrCodeType"] = S(s, "qrCodeType") };
            case "getUserEncryptionCert":
                JObject u = Db.Get("sharemsg", "tid", tid, "二维码");
                if (S(u, "scannedStatus") != "01") throw new ApiError("500", "用户尚未授权");
                return u;
            default:
                throw new ApiError("404", "不支持的功能：" + r.Headers["FeatureCode"]);
        }
    }
}
