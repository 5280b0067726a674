using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AlriRo;
using ICSharpCode.SharpZipLib.Zip;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The CA library's CryptApi (AlriRo) against the soft token through the native SKF and CSP
    /// stand-ins, and its file and envelope classes.
    /// </summary>
    [Collection("SoftToken")]
    public class AlriRoTests
    {
        const string Code = "91320100MA17E570XJ";
        readonly SoftTokenFixture token;
        readonly CryptApi api = new CryptApi();

        public AlriRoTests(SoftTokenFixture token)
        {
            this.token = token;
        }

        string Text(string name) => File.ReadAllText(Path.Combine(token.Dir, name)).Trim();

        static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "AlriRoTests-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void Sm2SignatureVerifies()
        {
            Assert.True(api.TORNEZA_VerifyPin(Text("pin.txt")));
            string cert = api.TORNEZA_GetCert(0);
            // About one signature in 128 has an r or s with a leading zero byte; its DER must still be minimal.
            for (int i = 0; i < 400; i++)
            {
                string signature = api.TORNEZA_SignData("投标承诺" + i);
                Assert.True(api.TORNEZA_VerifySignData(cert, "投标承诺" + i, signature), signature);
                if (i == 0) Assert.False(api.TORNEZA_VerifySignData(cert, "投标承诺.", signature));
            }
        }

        [Fact]
        public void RsaSignatureVerifies()
        {
            // A key that holds only the RSA certificate: its container is an RSA one, signed in by the CSP.
            var own = new SoftTokenFixture();
            try
            {
                foreach (string file in Directory.GetFiles(own.Dir, "sign_*").Concat(Directory.GetFiles(own.Dir, "enc_*"))) File.Delete(file);
                var rsaApi = new CryptApi();
                Assert.True(rsaApi.TORNEZA_VerifyPin(Text("pin.txt")));
                string signature = rsaApi.TORNEZA_SignData("投标承诺");
                string cert = rsaApi.TORNEZA_GetCert(0);

                Assert.Equal("1.2.840.113549.1.1.1", new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(cert)).GetKeyAlgorithm());
                Assert.True(rsaApi.TORNEZA_VerifySignData(cert, "投标承诺", signature));
                Assert.False(rsaApi.TORNEZA_VerifySignData(cert, "投标承诺.", signature));
            }
            finally
            {
                own.Dispose();
                Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", token.Dir);
            }
        }

        [Fact]
        public void TextEncryptedByCertificateOpensWithTheKey()
        {
            string text = string.Concat(Enumerable.Repeat("招标文件内容", 40));
            string cipher = api.TORNEZA_EncryptDataByCert(text, api.TORNEZA_GetCert(1));

            Assert.Equal(text, api.TORNEZA_DecryptDataByPin(cipher, Text("pin.txt")));
        }

        [Fact]
        public void LongTextEncryptedThroughTheKeyOpens()
        {
            // 300 bytes and more: the envelope is checked against its own wrapped key.
            string text = string.Concat(Enumerable.Repeat("招标文件内容", 40));
            string cipher = api.TORNEZA_EncryptData(text, api.TORNEZA_GetCert(1));

            Assert.Equal(text, api.TORNEZA_DecryptDataByPin(cipher, Text("pin.txt")));
        }

        [Fact]
        public void FileEncryptedToXmlContainerDecrypts()
        {
            string dir = NewDir(), src = Path.Combine(dir, "bid.txt");
            File.WriteAllText(src, string.Concat(Enumerable.Repeat("投标文件 ", 500)));
            Assert.True(api.TORNEZA_VerifyPin(Text("pin.txt")));

            Assert.True(api.TORNEZA_EncryptFile(api.TORNEZA_GetCert(1), src, src + ".xml"));
            Assert.NotNull(XDocument.Load(src + ".xml").Root);
            Assert.True(api.TORNEZA_DecryptFile(src + ".xml", src + ".out"));
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(src + ".out"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CAShareZipOpensWithTheEnvelopedKey()
        {
            string dir = NewDir(), src = Path.Combine(dir, "bid.pdf"), zip = Path.Combine(dir, "bid.zip");
            File.WriteAllBytes(src, Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray());
            string cert = api.TORNEZA_GetCert(1);

            Assert.True(api.CAShare_EncryptFileCEB(cert, Code, api.TORNEZA_GetCertInfo(cert, 2), new List<string> { src }, "JSCA", new string('a', 64), "1", "T001", zip, "BD-1"));
            new FastZip().ExtractZip(zip, dir, null);
            Assert.True(File.Exists(Path.Combine(dir, "Envelope.xml")));

            // The platform opens the envelope with the bidder's encryption key.
            string envelope = XDocument.Load(Path.Combine(dir, "Envelope.xml")).Descendants("ENCRYPTION_KEY").Single().Value;
            SM2Engine engine = new SM2Engine(new SM3Digest(), SM2Engine.Mode.C1C3C2);
            engine.Init(false, PrivateKeyFactory.CreateKey(Convert.FromBase64String(string.Concat(File.ReadAllLines(Path.Combine(token.Dir, "enc_key.pem")).Where(l => !l.StartsWith("-----"))))));
            byte[] sm2 = Hex.Decode(SM2Utils.GetEnvelopSM2Data(envelope));
            string iv, sm4Data = SM2Utils.GetEnvelopSM4Data(envelope, out iv);
            string fileKey = SM2Utils.GetSm4DecryptStr(sm4Data, Convert.ToBase64String(engine.ProcessBlock(sm2, 0, sm2.Length)), iv);

            Assert.True(api.CAShare_DecryptFile(fileKey, Path.Combine(dir, "bid.pdf.enc"), src + ".out"));
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(src + ".out"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CAShareZipKeepsFilesOfTheSameNameFromTwoFolders()
        {
            string dir = NewDir(), zip = Path.Combine(dir, "bid.zip");
            List<string> files = new[] { "a", "b" }.Select(d => Path.Combine(Directory.CreateDirectory(Path.Combine(dir, d)).FullName, "bid.pdf")).ToList();
            files.ForEach(f => File.WriteAllText(f, f));
            string cert = api.TORNEZA_GetCert(1);

            Assert.True(api.CAShare_EncryptFileCEB(cert, Code, api.TORNEZA_GetCertInfo(cert, 2), files, "JSCA", new string('a', 64), "1", "T001", zip, "BD-1"));
            new FastZip().ExtractZip(zip, dir, null);
            string[] encrypted = XDocument.Load(Path.Combine(dir, "Envelope.xml")).Descendants("ENCRYPTED_FILE").Select(e => e.Value).ToArray();
            Assert.Equal(new[] { "bid(1).pdf.enc", "bid.pdf.enc" }, encrypted.OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(encrypted, n => Assert.True(File.Exists(Path.Combine(dir, n))));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CertInfoCodesReadTheTokenCertificate()
        {
            string sign = api.TORNEZA_GetCert(0), enc = api.TORNEZA_GetCert(1);
            var x509 = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(Convert.FromBase64String(sign));

            Assert.Equal(x509.SerialNumber.ToString(16).ToUpper(), api.TORNEZA_GetCertInfo(sign, 2));
            Assert.Equal(new[] { Code, Code, "0", "1" }, new[] { api.TORNEZA_GetCertInfo(sign, 146), api.TORNEZA_GetCertInfo(sign, 144), api.TORNEZA_GetCertInfo(sign, 25), api.TORNEZA_GetCertInfo(enc, 25) });
            Assert.Contains("JSCA", api.TORNEZA_GetCertInfo(sign, 5));
        }

        [Fact]
        public void WrongPinIsRefused()
        {
            Assert.False(api.TORNEZA_VerifyPin("000000"));
            Assert.Equal("", api.TORNEZA_DecryptDataByPin(api.TORNEZA_EncryptDataByCert("abc", api.TORNEZA_GetCert(1)), "000000"));
            Assert.True(api.TORNEZA_VerifyPin(Text("pin.txt")));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void Sm4FileEncryptedWithBase64KeyDecryptsWithHexKey(bool overALongerFile)
        {
            string dir = NewDir();
            try
            {
                byte[] data = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
                string src = Path.Combine(dir, "bid.pdf"), enc = src + ".enc", dst = Path.Combine(dir, "out.pdf");
                File.WriteAllBytes(src, data);
                byte[] keyBytes = Encoding.UTF8.GetBytes("a1b2c3d4e5f60718");
                if (overALongerFile) File.WriteAllBytes(enc, new byte[30000]);

                Assert.True(new SM4EncryptFile().EncryptLargeFile(src, enc, Convert.ToBase64String(keyBytes)));
                Assert.True(SM4EncryptFile.DecryptFile(enc, dst, Hex.ToHexString(keyBytes)));
                Assert.Equal(data, File.ReadAllBytes(dst));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
