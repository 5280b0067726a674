// Stand-in for the SytaVan (HR) seal services of SyreRen.SytaVan.SytaVanSealHelper:
// - the business server's seal routes (after /dev-api), seal orders of a key in store hrseal
//   {token, keySn, cert, projectcode (the user's item), validEnd, seals [{id, sealName, sealType, sealContent}]}:
//     3td/garvedex/seals/createSealOrder {base64Cert, keySn} -> the token of a new order, valid a year
//     3td/garvedex/seals/addSeal {token, sealName, sealType, sealContent}
//     3td/garvedex/seals/renew {token, base64Cert} -> the token, valid a year longer
//     3td/garvedex/seals/update {token, base64Cert, keySn} -> the token
//     3td/garvedex/seals/getSealList {token} -> the seals [{id, sealTypeName, sealTypeTag}] as JSON text
//     3td/garvedex/seals/rmSeal {token, sealId}
//     jshr/henryseals/keyno/info/{keySn} -> the token of the key's newest order
// - the service of the seal SDK HRCASealServiceSdk.dll (WriteToKey, stubs/native/hrseal.c):
//     GET /hrseal/key/{token} -> one "<n>TAB<seal JSON of the token's seals/ folder>" line per seal
// - the JH platform on "JHApiUrl", signed as in QrApp (headers appId, signature = HMAC-SHA1):
//     hlht/jg/addAndMakeGmSeals SealReqModel -> {code "0", message, data: the model, each seal with
//       its signSn}: each seal made a GB/T 38540 seal of the user's certificate by the test CA (store jhseal)
//     hlht/jg/deleteUser {keySn} -> the key's seals removed
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using static ApiServer.Program;
using static ApiServer.Store;

namespace ApiServer;
public static class SytaVanSeal
{
    public static void Add()
    {
        R("POST", "3td/garvedex/seals/createSealOrder", r =>
        {
            if (E(S(r.Body, "keySn")) || E(S(r.Body, "base64Cert"))) throw new ApiError("500", "密钥序列号与证书不能为空");
            return S(Db.Add("hrseal", "token", new JObject { ["token"] = Guid.NewGuid().ToString("N"), ["keySn"] = S(r.Body, "keySn"), ["cert"] = S(r.Body, "base64Cert"),
                ["projectcode"] = S(Db.Find("item", "id", S(r.User, "itemId")), "name") ?? "", ["validEnd"] = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"), ["seals"] = new JArray() }), "token");
        });
        R("POST", "3td/garvedex/seals/addSeal", r =>
        {
            if (E(S(r.Body, "sealContent"))) throw new ApiError("500", "印章图片不能为空");
            ((JArray)Order(r)["seals"]).Add(new JObject { ["id"] = NewId(), ["sealName"] = S(r.Body, "sealName"), ["sealType"] = S(r.Body, "sealType"), ["sealContent"] = S(r.Body, "sealContent") });
            Db.Save("hrseal");
            return null;
        });
        R("POST", "3td/garvedex/seals/renew", r =>
        {
            JObject o = Order(r);
            DateTime end = DateTime.Parse(S(o, "validEnd"));
            o["validEnd"] = (end > DateTime.Now ? end : DateTime.Now).AddYears(1).ToString("yyyy-MM-dd");
            o["cert"] = S(r.Body, "base64Cert") ?? S(o, "cert");
            Db.Save("hrseal");
            return S(o, "token");
        });
        R("POST", "3td/garvedex/seals/update", r =>
        {
            JObject o = Order(r);
            o["cert"] = S(r.Body, "base64Cert") ?? S(o, "cert");
            o["keySn"] = S(r.Body, "keySn") ?? S(o, "keySn");
            Db.Save("hrseal");
            return S(o, "token");
        });
        R("POST", "3td/garvedex/seals/getSealList", r => new JArray(Order(r)["seals"].Select(s => new JObject { ["id"] = s["id"], ["sealTypeName"] = s["sealName"], ["sealTypeTag"] = s["sealType"] }))
            .ToString(Formatting.None));
        R("POST", "3td/garvedex/seals/rmSeal", r =>
        {
            JObject o = Order(r);
            (o["seals"].FirstOrDefault(s => S((JObject)s, "id") == S(r.Body, "sealId")) ?? throw new ApiError("404", "印章不存在：" + S(r.Body, "sealId"))).Remove();
            Db.Save("hrseal");
            return null;
        });
        R("GET", "jshr/henryseals/keyno/info/{keySn}", r => S(Db.By("hrseal", "keySn", r.P["keySn"]).OrderBy(o => S(o, "createTime")).LastOrDefault()
            ?? throw new ApiError("404", "该密钥没有签章订单：" + r.P["keySn"]), "token"));
        Services["/hrseal/key/"] = (r, path) =>
        {
            JObject o = Db.Get("hrseal", "token", path.Substring("/hrseal/key/".Length), "签章订单");
            return string.Concat(o["seals"].Select((s, i) => (i + 1).ToString("D3") + "\t" + new JObject { ["sealtype"] = s["sealType"], ["sealname"] = s["sealName"],
                ["sealpic"] = s["sealContent"], ["projectcode"] = new JArray(S(o, "projectcode")), ["validend"] = o["validEnd"], ["token"] = o["token"] }.ToString(Formatting.None) + "\n"));
        };

        R("POST", "hlht/jg/addAndMakeGmSeals", r =>
        {
            QrApp.App(r);
            JObject u = (JObject)r.Body.DeepClone();
            if (E(S(u, "keySn")) || E(S(u, "certBase64")) || !(u["seals"] is JArray seals) || seals.Count == 0)
                return new JObject { ["code"] = "1", ["message"] = "密钥、证书与印章不能为空" };
            int n = 0;
            foreach (JObject s in seals.Children<JObject>())
            {
                s["signSn"] = S(u, "keySn") + (++n).ToString("D2");
                s["signData"] = GmSeal(S(s, "signSn"), S(s, "signName"), S(u, "certBase64"), S(s, "signImg"), S(s, "signExt") ?? "png");
            }
            foreach (JObject old in Db.By("jhseal", "keySn", S(u, "keySn")).ToList()) Db.Remove("jhseal", old);
            Db.Add("jhseal", "keySn", u);
            return new JObject { ["code"] = "0", ["message"] = "成功", ["data"] = u };
        }, true);
        R("POST", "hlht/jg/deleteUser", r =>
        {
            QrApp.App(r);
            var had = Db.By("jhseal", "keySn", S(r.Body, "keySn")).ToList();
            foreach (JObject old in had) Db.Remove("jhseal", old);
            return had.Count > 0 ? new JObject { ["code"] = "0", ["message"] = "成功" } : new JObject { ["code"] = "1", ["message"] = "用户不存在" };
        }, true);
    }

    static JObject Order(Req r) => Db.Get("hrseal", "token", S(r.Body, "token"), "签章订单");

    /// <summary>A GB/T 38540 seal (SESeal, Base64 DER) of the certificate with the picture, made and signed by the test CA.</summary>
    public static string GmSeal(string sn, string name, string certBase64, string picBase64, string picType)
    {
        X509Certificate cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(certBase64));
        byte[] caCert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(Dir, "ca", "ca_sm2_cert.pem"))).GetEncoded();
        AsymmetricKeyParameter caKey = (AsymmetricKeyParameter)new PemReader(File.OpenText(Path.Combine(Dir, "ca", "ca_sm2_key.pem"))).ReadObject();
        DerSequence sealInfo = new DerSequence(
            new DerSequence(new DerIA5String("ES"), new DerInteger(4), new DerIA5String("ApiServer")),
            new DerIA5String(sn),
            new DerSequence(new DerInteger(1), new DerUtf8String(name ?? ""), new DerInteger(1), new DerSequence(new DerOctetString(cert.GetEncoded())),
                new DerGeneralizedTime(DateTime.UtcNow), new DerGeneralizedTime(cert.NotBefore), new DerGeneralizedTime(cert.NotAfter)),
            new DerSequence(new DerIA5String(picType), new DerOctetString(Convert.FromBase64String(picBase64 ?? "")), new DerInteger(40), new DerInteger(40)));
        byte[] toSign = new DerSequence(sealInfo, new DerOctetString(caCert), GMObjectIdentifiers.sm2sign_with_sm3).GetEncoded();
        ISigner signer = SignerUtilities.GetSigner("SM3withSM2");
        signer.Init(true, caKey);
        signer.BlockUpdate(toSign, 0, toSign.Length);
        return Convert.ToBase64String(new DerSequence(sealInfo, new DerOctetString(caCert), GMObjectIdentifiers.sm2sign_with_sm3, new DerBitString(signer.GenerateSignature())).GetEncoded());
    }
}
