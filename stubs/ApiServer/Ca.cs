// Stand-in for the CA service behind ElvaRio.CFCAApi: the test CA in ca/ issues certificates for
// the PKCS#10 requests that SyreRen.CFCA.CFCAHelper wraps. Routes (after /dev-api), all POST:
//   jshr/cfca/download/{orderid}/{productId}/{ywid}  token; body: CFCAHelper.GetParam(entity).data
//       (requesttype 3401 apply, 3402 key update, 3403 renew, 3401B modify)   -> DownloadCert
//   jshr/cfca/query                                   no token; body: CFCAHelper.GetQueryParam(entity).data (3301) -> QueryCert
//   jshr/cfca/crl                                     token; body: the CFCAEntity DownloadCert returned -> AddCertCrl
// The body {appkeyid, requestdata (Base64 of the <Request> XML), requesttype, timestamp, datasign}
// must carry the datasign made with the secret of appkeyid (store cfcaapp). data of the reply is
// shaped like MitaVo.CFCAResponseQueryEntity: {Head {TxType, TxTime, Code, Message}, Body {Certlist: [CFCAEntity]}}.
// An SM2 request (SM3withSM2) gets a signing and an encryption certificate, the encryption key
// enveloped to the signing key as GM/T 0009 SM2EnvelopedKey (Base64 DER) in EncryptionPrivateKey;
// an RSA request (SHA-256) gets the signing certificate only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using static ApiServer.Program;
using static ApiServer.Store;

namespace ApiServer;
public static class Ca
{
    static readonly SecureRandom random = new SecureRandom();

    public static void Add()
    {
        R("POST", "jshr/cfca/download/{orderid}/{productId}/{ywid}", Download);
        R("POST", "jshr/cfca/query", r =>
        {
            XElement x = Open(r, "3301");
            IEnumerable<JObject> certs = Db["cfcacert"];
            foreach (string f in new[] { "SerialNo", "SubscriberName", "IdentificationNo", "SubjectDn" })
                if (!E((string)x.Element(f))) certs = certs.Where(c => f == "SerialNo" ? Same(S(c, f), (string)x.Element(f)) : S(c, f) == (string)x.Element(f));
            if (!certs.Any()) throw new ApiError("404", "未查询到证书");
            return Reply("3301", certs);
        }, true);
        R("POST", "jshr/cfca/crl", r =>
        {
            JObject c = Cert(S(r.Body, "SerialNo"));
            return Db.Add("cfcacrl", "id", new JObject { ["SerialNo"] = S(c, "SerialNo"), ["KeyNo"] = S(c, "KeyNo"), ["userId"] = S(r.User, "UserId") });
        });
    }

    /// <summary>Serial numbers in hex, the same with or without leading zeros and in either case.</summary>
    public static bool Same(string a, string b)
    {
        return a != null && b != null && string.Equals(a.TrimStart('0'), b.TrimStart('0'), StringComparison.OrdinalIgnoreCase);
    }

    public static JObject Cert(string serial)
    {
        JObject c = Db["cfcacert"].FirstOrDefault(x => Same(S(x, "SerialNo"), serial));
        if (c == null) throw new ApiError("404", "证书不存在：" + serial);
        return c;
    }

    static JObject Reply(string txType, IEnumerable<JObject> certs)
    {
        return new JObject
        {
            ["Head"] = new JObject { ["TxType"] = txType, ["TxTime"] = DateTime.Now.ToString("yyyyMMddHHmmss"), ["Code"] = "200", ["Message"] = "成功" },
            ["Body"] = new JObject { ["Certlist"] = new JArray(certs) }
        };
    }

    /// <summary>Checks appkeyid, datasign and requesttype; returns the request XML.</summary>
    static XElement Open(Req r, params string[] types)
    {
        string secret = S(Db.Find("cfcaapp", "appkeyid", S(r.Body, "appkeyid")), "appsecret");
        if (secret == null) throw new ApiError("403", "appkeyid无效");
        StringBuilder sb = new StringBuilder(secret);
        foreach (JProperty p in r.Body.Properties().Where(p => p.Name != "datasign").OrderBy(p => p.Name, StringComparer.Ordinal)) sb.Append(p.Name + (string)p.Value);
        string sign;
        using (SHA1 sha1 = SHA1.Create()) sign = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()))).Replace("-", "");
        if (sign != S(r.Body, "datasign")) throw new ApiError("403", "数据签名错误");
        if (!types.Contains(S(r.Body, "requesttype"))) throw new ApiError("500", "不支持的业务请求类型：" + S(r.Body, "requesttype"));
        return XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(S(r.Body, "requestdata"))));
    }

    static object Download(Req r)
    {
        XElement x = Open(r, "3401", "3402", "3403", "3401B");
        string type = S(r.Body, "requesttype");
        Func<string, string> X = n => E((string)x.Element(n)) ? null : (string)x.Element(n);
        JObject old = type == "3401" ? null : Cert(X("SerialNo"));
        if (old != null && S(old, "CertStatus") != "4") throw new ApiError("500", "证书" + X("SerialNo") + "状态为" + S(old, "CertStatus") + "，不能办理");
        if (X("Csr") == null) throw new ApiError("500", "Csr不能为空");
        Pkcs10CertificationRequest csr = new Pkcs10CertificationRequest(Convert.FromBase64String(Regex.Replace(X("Csr"), "-----[^-]+-----|\\s", "")));
        if (!csr.Verify()) throw new ApiError("500", "证书请求的签名无效");
        AsymmetricKeyParameter pub = csr.GetPublicKey();
        ECPublicKeyParameters ec = pub as ECPublicKeyParameters;
        bool sm2 = ec != null;
        if (sm2 && !GMObjectIdentifiers.sm2p256v1.Equals(ec.PublicKeyParamSet)) throw new ApiError("500", "只签发SM2或RSA证书");

        JObject c = new JObject();
        foreach (string f in new[] { "SubscriberName", "IdentificationType", "IdentificationNo", "Email", "TemplateId", "KeyNo", "PhoneNo", "Address", "ExtensionInfo", "itemid" })
            c[f] = X(f) ?? S(old, f);
        string name = S(c, "SubscriberName");
        if (E(name)) throw new ApiError("500", "SubscriberName不能为空");
        var oids = new List<DerObjectIdentifier> { X509Name.C, X509Name.O, X509Name.OU };
        var values = new List<string> { "CN", name, S(c, "IdentificationType") == "0" ? "perCert" : "entCert" };
        if (!E(S(c, "IdentificationNo"))) { oids.Add(X509Name.BusinessCategory); values.Add(S(c, "IdentificationNo")); }
        oids.Add(X509Name.CN);
        values.Add(name);
        X509Name subject = new X509Name(oids, values);

        // A key update (3402) adds its period to the old end when that is still ahead; a modify (3401B) keeps the old end.
        int months;
        DateTime nb = DateTime.Now, na, end = old == null ? nb : DateTime.Parse(S(old, "NotAfter"));
        if (int.TryParse(X("Period"), out months) && months > 0) na = (type == "3402" && end > nb ? end : nb).AddMonths(months);
        else if (!DateTime.TryParse(X("NotAfter"), out na)) na = type == "3401B" ? end : nb.AddMonths(12);

        string kind = sm2 ? "sm2" : "rsa", dir = Path.Combine(Dir, "ca");
        X509Certificate caCert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(dir, "ca_" + kind + "_cert.pem")));
        AsymmetricKeyParameter caKey = (AsymmetricKeyParameter)new PemReader(new StringReader(File.ReadAllText(Path.Combine(dir, "ca_" + kind + "_key.pem")))).ReadObject();
        Func<AsymmetricKeyParameter, int, X509Certificate> issue = (key, usage) =>
        {
            byte[] b = new byte[8];
            random.NextBytes(b);
            b[0] = (byte)(b[0] & 0x7F | 0x10);
            X509V3CertificateGenerator g = new X509V3CertificateGenerator();
            g.SetSerialNumber(new BigInteger(1, b));
            g.SetIssuerDN(caCert.SubjectDN);
            g.SetSubjectDN(subject);
            g.SetNotBefore(nb.ToUniversalTime());
            g.SetNotAfter(na.ToUniversalTime());
            g.SetPublicKey(key);
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(usage));
            g.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(caCert));
            g.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(key));
            return g.Generate(new Asn1SignatureFactory(sm2 ? "SM3WITHSM2" : "SHA256WITHRSA", caKey, random));
        };
        X509Certificate sign = issue(pub, KeyUsage.DigitalSignature | KeyUsage.NonRepudiation);
        c["SerialNo"] = sign.SerialNumber.ToString(16).ToUpperInvariant();
        c["SubjectDn"] = subject.ToString();
        c["CaName"] = caCert.SubjectDN.GetValueList(X509Name.CN).FirstOrDefault();
        c["CertStatus"] = "4";
        c["NotBefore"] = nb.ToString("yyyy-MM-dd HH:mm:ss");
        c["NotAfter"] = na.ToString("yyyy-MM-dd HH:mm:ss");
        c["CertType"] = sm2 ? "2" : "1";
        c["KeyAlg"] = sm2 ? "SM2" : "RSA";
        c["KeyLength"] = sm2 ? 256 : ((RsaKeyParameters)pub).Modulus.BitLength;
        c["HashAlg"] = sm2 ? "SM3" : "SHA256";
        c["SignatureCert"] = Convert.ToBase64String(sign.GetEncoded());
        c["EncryptionCert"] = "";
        c["orderid"] = r.P["orderid"];
        c["productId"] = r.P["productId"];
        c["ywid"] = r.P["ywid"];
        c["itemid"] = S(Db.Find("order", "orderid", r.P["orderid"]), "itemid") ?? S(c, "itemid");
        c["requesttype"] = type;
        c["oldSerialNo"] = S(old, "SerialNo");
        string encKey = "";
        if (sm2)
        {
            ECKeyPairGenerator gen = new ECKeyPairGenerator();
            gen.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, random));
            AsymmetricCipherKeyPair enc = gen.GenerateKeyPair();
            c["EncryptionCert"] = Convert.ToBase64String(issue(enc.Public, KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment | KeyUsage.KeyAgreement).GetEncoded());
            encKey = Envelope((ECPrivateKeyParameters)enc.Private, (ECPublicKeyParameters)enc.Public, ec);
        }
        Db.Add("cfcacert", "SerialNo", c);
        JObject back = (JObject)c.DeepClone();
        back["EncryptionPrivateKey"] = encKey;
        return Reply(type, new[] { back });
    }

    /// <summary>
    /// GM/T 0009 SM2EnvelopedKey: SEQUENCE { symAlgID (SM4-ECB), symEncryptedKey SM2Cipher
    /// {x, y, hash, cipherText} of the SM4 key to signPub, sm2PublicKey, sm2EncryptedPrivateKey }.
    /// </summary>
    static string Envelope(ECPrivateKeyParameters encKey, ECPublicKeyParameters encPub, ECPublicKeyParameters signPub)
    {
        byte[] k = new byte[16];
        random.NextBytes(k);
        SM2Engine sm2 = new SM2Engine(SM2Engine.Mode.C1C3C2);
        sm2.Init(true, new ParametersWithRandom(signPub, random));
        byte[] c = sm2.ProcessBlock(k, 0, k.Length);
        DerSequence cipher = new DerSequence(new DerInteger(new BigInteger(1, c, 1, 32)), new DerInteger(new BigInteger(1, c, 33, 32)),
            new DerOctetString(Arrays.CopyOfRange(c, 65, 97)), new DerOctetString(Arrays.CopyOfRange(c, 97, c.Length)));
        IBufferedCipher sm4 = CipherUtilities.GetCipher("SM4/ECB/NoPadding");
        sm4.Init(true, new KeyParameter(k));
        byte[] d = sm4.DoFinal(BigIntegers.AsUnsignedByteArray(32, encKey.D));
        return Convert.ToBase64String(new DerSequence(new AlgorithmIdentifier(GMObjectIdentifiers.sms4_ecb), cipher,
            new DerBitString(encPub.Q.GetEncoded(false)), new DerBitString(d)).GetEncoded());
    }
}
