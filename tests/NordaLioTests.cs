using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using NordaLio;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.X509;
using Security.Tests;
using Xunit;

/// <summary>
/// NordaLio's seals on a PDF it is given, signed by the soft token's SM2 or RSA key through AlriRo,
/// read back and removed by PdfUtility; the SES structures.
/// </summary>
[Collection("SoftToken")]
public class NordaLioTests : IDisposable
{
    readonly SoftTokenFixture token;
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NordaLioTests-" + Guid.NewGuid().ToString("N"))).FullName;

    public NordaLioTests(SoftTokenFixture token)
    {
        this.token = token;
        AlriRo.CryptoHelper.PinCache = File.ReadAllText(Path.Combine(token.Dir, "pin.txt")).Trim();
    }

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>A PDF of the given pages, each with the keyword line, and a 160 px seal picture.</summary>
    string Pdf(int pages, out string seal)
    {
        string pdf = Path.Combine(dir, "in.pdf");
        seal = Path.Combine(dir, "seal.png");
        using (Document document = new Document(PageSize.A4))
        {
            PdfWriter.GetInstance(document, new FileStream(pdf, FileMode.Create));
            document.Open();
            for (int i = 0; i < pages; i++)
            {
                document.NewPage();
                document.Add(new Paragraph("Party A (seal): ____"));
            }
        }
        using (Bitmap bitmap = new Bitmap(160, 160))
        {
            Graphics.FromImage(bitmap).FillEllipse(Brushes.Red, 0, 0, 160, 160);
            bitmap.Save(seal, ImageFormat.Png);
        }
        return pdf;
    }

    string Seal(int type, int pages = 1)
    {
        string seal, pdf = Pdf(pages, out seal), dest = Path.Combine(dir, "out.pdf"), msg = "";
        Assert.True(UkeySign.SignPdf(pdf, dest, seal, 1, 100, 500, type, "Party A", Enumerable.Range(1, pages).ToList(), ref msg), msg);
        return dest;
    }

    [Fact]
    public void Sm2SealIsAnSesSignatureOfTheSignedBytesByTheKey()
    {
        string dest = Seal(1);
        string name = PdfUtility.GetPdfSealInfo(dest).Single().name;
        byte[] file = File.ReadAllBytes(dest);
        using (PdfReader reader = new PdfReader(dest))
        {
            PdfDictionary sig = reader.AcroFields.GetSignatureDictionary(name);
            long[] range = sig.GetAsArray(PdfName.BYTERANGE).AsLongArray();
            SES_Signature ses = SES_Signature.GetInstance(new Asn1InputStream(sig.GetAsString(PdfName.CONTENTS).GetOriginalBytes()).ReadObject());
            X509Certificate cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(token.Dir, "sign_cert.pem")));

            Assert.Equal(CAShareSign.GetHash2(file.Take((int)range[1]).Concat(file.Skip((int)range[2]).Take((int)range[3])).ToArray()), ses.ToSign.DataHash.GetOctets());
            Assert.Equal(cert.GetEncoded(), ses.Cert.GetOctets());
            // The key signs the TBS original text (the Base64 of its DER) as it signs any text.
            SM2Signer signer = new SM2Signer(new SM3Digest());
            signer.Init(false, cert.GetPublicKey());
            byte[] tbs = Encoding.UTF8.GetBytes(CAShareSign.BuildSignatureOriginalText(ses.ToSign));
            signer.BlockUpdate(tbs, 0, tbs.Length);
            Assert.True(signer.VerifySignature(ses.Signature.GetOctets()));
        }
        Assert.Equal(1, PdfUtility.GetPdfInfo(dest).sealnums);
        Assert.True(PdfUtility.GetSignatureSealInfo(dest, name).lis[0].isvalid);
    }

    [Theory, InlineData(1), InlineData(4)]
    public void RsaSealVerifiesAsCms(int type)
    {
        var own = new SoftTokenFixture();
        try
        {
            foreach (string file in Directory.GetFiles(own.Dir, "sign_*").Concat(Directory.GetFiles(own.Dir, "enc_*"))) File.Delete(file);
            // An older, longer output is replaced, not overwritten in place.
            File.WriteAllBytes(Path.Combine(dir, "out.pdf"), new byte[100000]);
            string dest = Seal(type), name = PdfUtility.GetPdfSealInfo(dest).Single().name;
            using (PdfReader reader = new PdfReader(dest))
            {
                PdfPKCS7 pkcs7 = reader.AcroFields.VerifySignature(name);
                Assert.True(pkcs7.Verify());
                Assert.True(reader.AcroFields.SignatureCoversWholeDocument(name));
                Assert.Equal(new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(own.Dir, "rsa_cert.pem"))), pkcs7.Certificates[0]);
            }
            Assert.Equal("sha1WithRSA", PdfUtility.GetSignatureSealInfo(dest, name).alg);
        }
        finally
        {
            own.Dispose();
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", token.Dir);
        }
    }

    [Fact]
    public void KeywordSealStandsAtEachHit()
    {
        List<NordaLio.Model.PdfSealInfoModel> seals = PdfUtility.GetPdfSealInfo(Seal(4, 3), true);

        Assert.Equal(new[] { 1, 2, 3 }, seals.Select(s => s.page).OrderBy(p => p));
        Assert.All(seals, s => Assert.True(s.lis[0].isvalid));
        Assert.All(seals, s => Assert.InRange(s.y, 650, 800));
    }

    [Fact]
    public void MergedSm2SealCoversTheUnsealedFile()
    {
        // Type 5 signs the digest of the file as it was before sealing.
        Assert.All(PdfUtility.GetPdfSealInfo(Seal(5, 2), true), s => Assert.True(s.lis[0].isvalid, s.lis[0].remark));
    }

    [Fact]
    public void ChangedBytesReadAsModified()
    {
        string dest = Seal(1);
        byte[] file = File.ReadAllBytes(dest);
        // A byte of the header's binary comment: the file still opens.
        file[Array.IndexOf(file, (byte)'%', 1) + 1] ^= 1;
        File.WriteAllBytes(dest, file);

        Assert.False(PdfUtility.GetPdfSealInfo(dest, true).Single().lis[0].isvalid);
    }

    [Fact]
    public void DelSignatureClearsTheSeal()
    {
        string dest = Seal(1), name = PdfUtility.GetPdfSealInfo(dest).Single().name, cleared = Path.Combine(dir, "cleared.pdf");

        Assert.True(PdfUtility.DelSignature(dest, name, cleared).isvalid);
        Assert.Equal(0, PdfUtility.GetPdfInfo(cleared).sealnums);
    }

    [Fact]
    public void SealOfAnotherCertificateIsNotDeleted()
    {
        string dest = Seal(1), name = PdfUtility.GetPdfSealInfo(dest).Single().name, cleared = Path.Combine(dir, "cleared.pdf");
        // A key that holds only the RSA certificate.
        var own = new SoftTokenFixture();
        try
        {
            foreach (string file in Directory.GetFiles(own.Dir, "sign_*").Concat(Directory.GetFiles(own.Dir, "enc_*"))) File.Delete(file);
            NordaLio.Model.ValidInfoModel result = PdfUtility.DelSignature(dest, name, cleared);
            Assert.False(result.isvalid);
            Assert.Equal("锁内证书和签章证书不一致", result.remark);
            Assert.False(File.Exists(cleared));
        }
        finally
        {
            own.Dispose();
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", token.Dir);
        }
    }

    [Fact]
    public void DeferredSealGivesTheDigestOfTheBytesToSign()
    {
        string seal, pdf = Pdf(1, out seal), temp = Path.Combine(dir, "temp.pdf");
        byte[] digest = Convert.FromBase64String(UkeySign.GetBytesToSign(pdf, temp, "Sig1", seal));
        byte[] file = File.ReadAllBytes(temp);
        using (PdfReader reader = new PdfReader(temp))
        {
            long[] range = reader.AcroFields.GetSignatureDictionary("Sig1").GetAsArray(PdfName.BYTERANGE).AsLongArray();
            byte[] signed = file.Take((int)range[1]).Concat(file.Skip((int)range[2]).Take((int)range[3])).ToArray();
            Assert.Equal(System.Security.Cryptography.SHA256.Create().ComputeHash(signed), digest);
        }
    }

    [Fact]
    public void SESignature_WithSealAndOptionalFields_ReadsBackAsWritten()
    {
        ExtensionDatas ext = new ExtensionDatas().Add(new ExtData(new DerObjectIdentifier("1.2.840.113549.1.1.4"), DerBoolean.True, new DerOctetString(new byte[] { 9 })));
        SES_ESPropertyInfo property = new SES_ESPropertyInfo(new DerInteger(1), new DerUtf8String("测试章"), new DerInteger(1),
            new CertInfoList(new Asn1OctetString[] { new DerOctetString(new byte[] { 1, 2, 3 }) }),
            new DerGeneralizedTime(DateTime.Now), new DerGeneralizedTime(DateTime.Now), new DerGeneralizedTime(DateTime.Now.AddYears(1)));
        SES_SealInfo sealInfo = new SES_SealInfo(new SES_Header(new DerIA5String("vid")), new DerIA5String("es1"), property,
            new SES_ESPictrueInfo(new DerIA5String("png"), new DerOctetString(new byte[] { 7 }), new DerInteger(40), new DerInteger(40)), ext);
        DerObjectIdentifier sm2 = new DerObjectIdentifier("1.2.156.10197.1.501");
        SESeal seal = new SESeal(sealInfo, new DerOctetString(new byte[] { 4 }), sm2, new DerBitString(new byte[] { 5 }));
        TBS_Sign toSign = new TBS_Sign(new DerInteger(4), seal, new DerGeneralizedTime(DateTime.Now), new DerBitString(new byte[32]), new DerIA5String("Signature.xml"), ext);
        byte[] der = new SES_Signature(toSign, new DerOctetString(new byte[] { 6 }), sm2, new DerBitString(new byte[] { 8 }), new DerBitString(new byte[] { 3 })).GetEncoded();

        SES_Signature read = SES_Signature.GetInstance(der);

        Assert.Equal(der, read.GetEncoded());
        Assert.Equal("测试章", read.ToSign.Eseal.ESealInfo.Property.Name.GetString());
        Assert.IsType<CertInfoList>(read.ToSign.Eseal.ESealInfo.Property.CertList);
    }
}

/// <summary>NordaLio's cloud seal client against the service's stand-in (stubs/ApiServer, /cloudseal).</summary>
[Collection("ApiServer")]
public class NordaLioCloudTests
{
    readonly string url;

    ShareSysConifgModel Config(string signatureSecret = "c1oudSeal-signature-secret") => new ShareSysConifgModel
    {
        tradingSystemCode = "T001",
        clientId = "T001-seal",
        clientSecret = "c1oudSeal-client-secret",
        signatureSecret = signatureSecret,
        callbackRequestUrl = url
    };

    public NordaLioCloudTests(ApiServerFixture server)
    {
        url = server.Url + "/cloudseal";
    }

    [Fact]
    public void ScannedQrCodeLeadsToTheSignedOriginalText()
    {
        CAShareApi api = new CAShareApi(Config());
        ShareResModel<QRCodeModel> res = api.SignatureQrCode();
        Assert.True(res.success, res.msg);
        QRCodeModel qr = res.data;
        api.tid = qr.tid;
        Assert.Equal("02", api.queryQRCodeScannedStatus().data.scannedStatus);
        new WebClient().DownloadString(qr.qrCodeShowText);// the phone scans and authorises
        Assert.Equal("01", api.queryQRCodeScannedStatus().data.scannedStatus);
        ElectronicSealSignatureUserInfoModel user = api.GetElectronicSealSignatureUserInfo().data;
        ElectronicUserSealsInfoModel seal = api.GetUserSeals().data.Single();
        string original = CAShareSign.BuildOriSignDataBase64(api.GetUserSealInfo(seal.sealSn).data.sealInfo);
        Assert.Equal("200", api.UploadSignatureOriginalText(seal, original).code);

        ElectronicSignatureOriginalTextResult signed = api.GetOriginalTextSignatureValue(api.tid).data.signatureOriginalTextList.Single();
        Assert.Equal(original, signed.signatureOriginalText);
        Assert.Equal(user.orgName + "公章", TBS_Sign.GetInstance(Convert.FromBase64String(original)).Eseal.ESealInfo.Property.Name.GetString());
        SM2Signer signer = new SM2Signer(new SM3Digest());
        signer.Init(false, new X509CertificateParser().ReadCertificate(Convert.FromBase64String(user.signatureCert)).GetPublicKey());
        byte[] text = Encoding.UTF8.GetBytes(original);
        signer.BlockUpdate(text, 0, text.Length);
        Assert.True(signer.VerifySignature(Convert.FromBase64String(signed.originalTextSignatureValue)));
    }

    [Fact]
    public void RequestSignedWithAnotherSecretIsRefused()
    {
        ShareResModel<QRCodeModel> res = new CAShareApi(Config("another secret")).SignatureQrCode();

        Assert.Equal("401", res.code);
        Assert.Null(res.data);
    }
}
