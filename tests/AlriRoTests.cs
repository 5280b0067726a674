using System;
using System.IO;
using System.Linq;
using System.Text;
using AlriRo;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The crypto classes of AlriRo against the soft token's keys; the test plays the key's part
    /// (private-key decrypt and sign).
    /// </summary>
    public class AlriRoTests
    {
        private static string TokenDir()
        {
            string dir = Environment.GetEnvironmentVariable("SOFTTOKEN_DIR");
            if (!string.IsNullOrEmpty(dir)) return dir;
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "stubs", "SoftToken");
                if (Directory.Exists(candidate)) return candidate;
            }
            throw new DirectoryNotFoundException("stubs/SoftToken");
        }

        private static string Pem(string name)
        {
            string[] lines = File.ReadAllLines(Path.Combine(TokenDir(), name));
            return string.Concat(lines.Where(l => !l.StartsWith("-----")));
        }

        private static AsymmetricKeyParameter Key(string name)
        {
            return PrivateKeyFactory.CreateKey(Convert.FromBase64String(Pem(name)));
        }

        private static byte[] Sm2Decrypt(byte[] c1c3c2)
        {
            SM2Engine engine = new SM2Engine(new SM3Digest(), SM2Engine.Mode.C1C3C2);
            engine.Init(false, Key("enc_key.pem"));
            return engine.ProcessBlock(c1c3c2, 0, c1c3c2.Length);
        }

        [Fact]
        public void Sm2EncryptedSessionKeyOpensWithTokenEncKey()
        {
            string publicKey = X509Helper.GetPublicKey(Pem("enc_cert.pem"));
            byte[] cipher = Convert.FromBase64String(SMCrypto.Sm2EncryptBase64("0123456789abcdef", publicKey));

            Assert.Equal(113, cipher.Length);
            Assert.Equal("0123456789abcdef", Encoding.UTF8.GetString(Sm2Decrypt(cipher)));
        }

        [Fact]
        public void CAShareEnvelopeGivesTheFileKeyBack()
        {
            string key = Convert.ToBase64String(Encoding.UTF8.GetBytes("a1b2c3d4e5f60718"));
            string envelope = SM2Utils.EnvelopDataHex(Pem("enc_cert.pem"), key);

            byte[] sessionKey = Sm2Decrypt(Hex.Decode(SM2Utils.GetEnvelopSM2Data(envelope)));
            string iv;
            string sm4Data = SM2Utils.GetEnvelopSM4Data(envelope, out iv);
            string fileKey = SM2Utils.GetSm4DecryptStr(sm4Data, Convert.ToBase64String(sessionKey), iv);

            Assert.Equal(Hex.ToHexString(Convert.FromBase64String(key)), fileKey);
        }

        [Fact]
        public void Sm4FileEncryptedWithBase64KeyDecryptsWithHexKey()
        {
            string dir = Path.Combine(Path.GetTempPath(), "AlriRoTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                byte[] data = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
                string src = Path.Combine(dir, "bid.pdf"), enc = src + ".enc", dst = Path.Combine(dir, "out.pdf");
                File.WriteAllBytes(src, data);
                byte[] keyBytes = Encoding.UTF8.GetBytes("a1b2c3d4e5f60718");

                Assert.True(new SM4EncryptFile().EncryptLargeFile(src, enc, Convert.ToBase64String(keyBytes)));
                Assert.True(SM4EncryptFile.DecryptFile(enc, dst, Hex.ToHexString(keyBytes)));
                Assert.Equal(data, File.ReadAllBytes(dst));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void RsaSignatureOfTheTokenVerifiesAgainstRsaCert()
        {
            // GetRSAP1 has the CSP sign SHA1 over the UTF-8 data and hands back the big-endian value.
            ISigner signer = SignerUtilities.GetSigner("SHA1withRSA");
            signer.Init(true, Key("rsa_key.pem"));
            byte[] data = Encoding.UTF8.GetBytes("投标文件摘要");
            signer.BlockUpdate(data, 0, data.Length);
            string signature = Convert.ToBase64String(signer.GenerateSignature());

            RSACrypto rsaCrypto = new RSACrypto();
            Assert.True(rsaCrypto.ValidationPublicKey2("投标文件摘要", signature, Pem("rsa_cert.pem")));
            Assert.False(rsaCrypto.ValidationPublicKey2("投标文件摘要.", signature, Pem("rsa_cert.pem")));
        }

        [Fact]
        public void Sm2SignatureOfTheTokenVerifies()
        {
            // The key signs with the default SM2 ID and hands back DER (r, s), as GetSM2Pk1 builds it.
            SM2Signer signer = new SM2Signer(new SM3Digest());
            signer.Init(true, Key("sign_key.pem"));
            byte[] data = Encoding.UTF8.GetBytes("投标文件摘要");
            signer.BlockUpdate(data, 0, data.Length);
            byte[] signature = signer.GenerateSignature();

            byte[] publicKey = SM2Utils.Decode(X509Helper.GetPublicKey(Pem("sign_cert.pem")));
            Assert.True(SMCrypto.VerifySign(data, publicKey, signature, null));
            Assert.False(SMCrypto.VerifySign(Encoding.UTF8.GetBytes("投标文件摘要."), publicKey, signature, null));
        }
    }
}
