// Stand-in for the CA's cloud seal service ("electronicSealSignature") that NordaLio.CAShareApi
// calls: every job is a form post of businessData to <server>/cloudseal, chosen by the FeatureCode
// header. The caller is checked against store cloudclient (Basic clientId:clientSecret, its
// tradingSystemCode) and by the Signature header: HMAC-SM3 with its signatureSecret of the sorted
// header fields and businessData, then the first 3 characters of Timestamp and Nonce. The replies
// are NordaLio's ShareResModel {code, success, msg, data}. The phone app that scans the QR code is
// played by a GET of the QR text (/cloudseal/scan?tid=): the holder of the soft token
// (SOFTTOKEN_DIR, else stubs/SoftToken) authorises it, its SM2 key signs the texts, its signing
// certificate names the user, and the test CA in ca/ makes the seal (GB/T 38540 SESeal).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using static ApiServer.Program;
using static ApiServer.Store;

namespace ApiServer;
public static class CloudSeal
{
    /// <summary>The reply to one call of the service, as JSON bytes.</summary>
    public static byte[] Answer(Req r, string path)
    {
        string feature = path.TrimEnd('/') == "/cloudseal/scan" ? "scan" : r.Headers["FeatureCode"];
        JObject ret = Reply(() =>
        {
            if (feature == "scan") return Scan(Tx(r.Q["tid"]));
            string businessData = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(r.Raw), Encoding.UTF8)["businessData"];
            Check(r, businessData);
            return Job(feature, JObject.Parse(businessData ?? "{}"), r.BaseUrl);
        });
        Log("cloudseal " + feature + " -> " + ret["code"]);
        return Encoding.UTF8.GetBytes(ret.ToString(Newtonsoft.Json.Formatting.None));
    }

    /// <summary>A reply in the CA-share platform's shape {code, success, msg, data}: the data of job, or its refusal.</summary>
    public static JObject Reply(Func<JToken> job)
    {
        JObject ret = new JObject { ["code"] = "200", ["success"] = true, ["msg"] = "操作成功" };
        try
        {
            lock (Db) ret["data"] = job();
        }
        catch (Exception e)
        {
            if (!(e is ApiError)) Log(e.ToString());
            ret["code"] = (e as ApiError)?.Code ?? "500";
            ret["success"] = false;
            ret["msg"] = e.Message;
        }
        return ret;
    }

    static void Check(Req r, string businessData)
    {
        string auth = r.Headers["Authorization"] ?? "", ts = r.Headers["Timestamp"] ?? "", nonce = r.Headers["Nonce"] ?? "";
        string[] basic = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(new[] { ':' }, 2) : new string[2];
        JObject client = Db.Find("cloudclient", "clientId", basic[0]);
        if (client == null || S(client, "clientSecret") != basic[1] || S(client, "tradingSystemCode") != r.Headers["TradingSystemCode"])
            throw new ApiError("401", "应用认证失败");
        SortedDictionary<string, string> fields = new SortedDictionary<string, string>(StringComparer.Ordinal);
        foreach (string k in new[] { "ServiceCode", "FeatureCode", "Version", "Timestamp", "Nonce", "Authorization" }) fields[k] = r.Headers[k];
        if (!E(businessData)) fields["businessData"] = businessData;
        byte[] msg = Encoding.UTF8.GetBytes(string.Join(",", fields.Select(f => f.Key + "=" + f.Value)) + ts.Substring(0, Math.Min(3, ts.Length)) + nonce.Substring(0, Math.Min(3, nonce.Length)));
        HMac mac = new HMac(new SM3Digest());
        mac.Init(new KeyParameter(Encoding.UTF8.GetBytes(S(client, "signatureSecret"))));
        mac.BlockUpdate(msg, 0, msg.Length);
        byte[] sig = new byte[mac.GetMacSize()];
        mac.DoFinal(sig, 0);
        if (Hex.ToHexString(sig) != (r.Headers["Signature"] ?? "").ToLowerInvariant()) throw new ApiError("401", "签名验证失败");
    }

    static JToken Job(string feature, JObject b, string baseUrl)
    {
        switch (feature)
        {
            case "generateElectronicSealSignatureQRCode":
                JObject tx = Db.Add("cloudseal", "tid", new JObject { ["tid"] = Guid.NewGuid().ToString("N").ToUpperInvariant(), ["signatureData"] = S(b, "signatureData"), ["scannedStatus"] = "02", ["qrCodeType"] = "QR_CODE_SIGNATURE_AUTHORIZED" });
                string text = baseUrl + "/cloudseal/scan?tid=" + S(tx, "tid");
                return new JObject { ["tid"] = tx["tid"], ["qrCodeShowText"] = text, ["qrCodeJumpUrl"] = text, ["hyperLinkText"] = "请使用手机APP扫码签章" };
            case "queryQRCodeScannedStatus":
                tx = Tx(S(b, "tid"));
                return new JObject { ["tid"] = tx["tid"], ["scannedStatus"] = tx["scannedStatus"], ["qrCodeType"] = tx["qrCodeType"] };
            case "getElectronicSealSignatureUserInfo":
                tx = Tx(S(b, "tid"));
                if (S(tx, "scannedStatus") != "01") throw new ApiError("500", "二维码尚未授权");
                JObject user = (JObject)tx["user"].DeepClone();
                user["signatureOriginalText"] = tx["signatureData"];
                user["originalTextSignatureValue"] = Sign(S(tx, "signatureData"));
                return user;
            case "getUserSeals":
                tx = Authorised(b);
                return new JArray(new JObject { ["sealType"] = "01", ["sealImage"] = Picture(S(tx["user"] as JObject, "orgName")), ["sealBelongType"] = "01", ["sealName"] = S(tx["user"] as JObject, "orgName") + "公章", ["sealSn"] = SealSn(tx) });
            case "getUserSealInfo":
                tx = Authorised(b);
                if (S(b, "sealSn") != SealSn(tx)) throw new ApiError("404", "印章不存在：" + S(b, "sealSn"));
                return new JObject { ["sealInfo"] = Seal(tx) };
            case "uploadSignatureOriginalText":
                tx = Authorised(b);
                if (S(b, "sealSn") != SealSn(tx)) throw new ApiError("404", "印章不存在：" + S(b, "sealSn"));
                tx["sealSn"] = b["sealSn"];
                tx["texts"] = b["signatureOriginalTextList"];
                Db.Save("cloudseal");
                return new JObject { ["tid"] = tx["tid"] };
            case "getOriginalTextSignatureValue":
                tx = Tx(S(b, "tid"));
                if (tx["texts"] == null) throw new ApiError("500", "未上传签名原文");
                JArray list = new JArray(tx["texts"].Children<JObject>().Select(t => new JObject { ["signatureOriginalTextId"] = t["signatureOriginalTextId"], ["signatureOriginalText"] = t["signatureOriginalText"], ["originalTextSignatureValue"] = Sign(S(t, "signatureOriginalText")) }));
                return new JObject { ["tid"] = tx["tid"], ["sealSn"] = tx["sealSn"], ["signatureOriginalTextList"] = list };
        }
        throw new ApiError("404", "功能不存在：" + feature);
    }

    static JObject Tx(string tid) => Db.Get("cloudseal", "tid", tid, "交易");

    static JObject Authorised(JObject b)
    {
        JObject tx = Tx(S(b, "tid"));
        if (S(tx, "scannedStatus") != "01" || S(tx["user"] as JObject, "accessToken") != S(b, "accessToken")) throw new ApiError("401", "accessToken无效");
        return tx;
    }

    /// <summary>The phone scans the QR code and its holder authorises it: the token's certificate becomes the user.</summary>
    static JToken Scan(JObject tx)
    {
        X509Certificate cert = TokenCert();
        string org = Name(cert, X509Name.O), code = Name(cert, X509Name.BusinessCategory);
        tx["user"] = new JObject
        {
            ["tid"] = tx["tid"], ["signatureCertSn"] = cert.SerialNumber.ToString(16).ToUpperInvariant(), ["signatureCert"] = Convert.ToBase64String(cert.GetEncoded()),
            ["orgTransactionCode"] = Guid.NewGuid().ToString("N"), ["personalTransactionCode"] = Guid.NewGuid().ToString("N"), ["personalName"] = Name(cert, X509Name.CN),
            ["orgCode"] = code, ["orgName"] = org, ["accessToken"] = Guid.NewGuid().ToString("N"), ["sealSignatureUserType"] = "01", ["idCardHash"] = "",
            ["publicKeyAlgorithm"] = "SM2", ["caOrgCode"] = Name(new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(Dir, "ca", "ca_sm2_cert.pem"))), X509Name.O)
        };
        tx["scannedStatus"] = "01";
        Db.Save("cloudseal");
        return new JObject { ["tid"] = tx["tid"], ["scannedStatus"] = "01" };
    }

    static string Token(string file) => Path.Combine(Environment.GetEnvironmentVariable("SOFTTOKEN_DIR") ?? Path.Combine(Dir, "..", "..", "..", "SoftToken"), file);

    static X509Certificate TokenCert() => new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Token("sign_cert.pem")));

    static string Name(X509Certificate cert, DerObjectIdentifier oid) => cert.SubjectDN.GetValueList(oid).FirstOrDefault() ?? "";

    static string SealSn(JObject tx) => S(tx["user"] as JObject, "orgCode") + "01";

    /// <summary>SM3withSM2 of the text's UTF-8 by the token's signing key, Base64 DER (as the key signs original texts).</summary>
    static string Sign(string text) => Convert.ToBase64String(Sm2((AsymmetricKeyParameter)new PemReader(File.OpenText(Token("sign_key.pem"))).ReadObject(), Encoding.UTF8.GetBytes(text ?? "")));

    static byte[] Sm2(AsymmetricKeyParameter key, byte[] data)
    {
        ISigner signer = SignerUtilities.GetSigner("SM3withSM2");
        signer.Init(true, key);
        signer.BlockUpdate(data, 0, data.Length);
        return signer.GenerateSignature();
    }

    /// <summary>A round red seal with the organisation's name, PNG in Base64.</summary>
    static string Picture(string org)
    {
        using (Bitmap bitmap = new Bitmap(151, 151))
        using (Graphics g = Graphics.FromImage(bitmap))
        using (MemoryStream ms = new MemoryStream())
        {
            g.Clear(Color.Transparent);
            g.DrawEllipse(new Pen(Color.Red, 5), 4, 4, 142, 142);
            g.DrawString("★", new Font(FontFamily.GenericSansSerif, 36), Brushes.Red, 46, 44);
            g.DrawString(org, new Font(FontFamily.GenericSansSerif, 9), Brushes.Red, new RectangleF(20, 100, 111, 30), new StringFormat { Alignment = StringAlignment.Center });
            bitmap.Save(ms, ImageFormat.Png);
            return Convert.ToBase64String(ms.ToArray());
        }
    }

    /// <summary>The GB/T 38540 seal (SESeal, Base64 DER) of the user's certificate, made and signed by the test CA.</summary>
    static string Seal(JObject tx)
    {
        JObject user = (JObject)tx["user"];
        X509Certificate cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(S(user, "signatureCert")));
        byte[] caCert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(Dir, "ca", "ca_sm2_cert.pem"))).GetEncoded();
        AsymmetricKeyParameter caKey = (AsymmetricKeyParameter)new PemReader(File.OpenText(Path.Combine(Dir, "ca", "ca_sm2_key.pem"))).ReadObject();
        DerSequence sealInfo = new DerSequence(
            new DerSequence(new DerIA5String("ES"), new DerInteger(4), new DerIA5String("ApiServer")),
            new DerIA5String(SealSn(tx)),
            new DerSequence(new DerInteger(1), new DerUtf8String(S(user, "orgName") + "公章"), new DerInteger(1), new DerSequence(new DerOctetString(cert.GetEncoded())),
                new DerGeneralizedTime(DateTime.UtcNow), new DerGeneralizedTime(cert.NotBefore), new DerGeneralizedTime(cert.NotAfter)),
            new DerSequence(new DerIA5String("png"), new DerOctetString(Convert.FromBase64String(Picture(S(user, "orgName")))), new DerInteger(40), new DerInteger(40)));
        byte[] toSign = new DerSequence(sealInfo, new DerOctetString(caCert), GMObjectIdentifiers.sm2sign_with_sm3).GetEncoded();
        return Convert.ToBase64String(new DerSequence(sealInfo, new DerOctetString(caCert), GMObjectIdentifiers.sm2sign_with_sm3, new DerBitString(Sm2(caKey, toSign))).GetEncoded());
    }
}
