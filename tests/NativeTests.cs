using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.X509;
using SyreRen.Cert;
using SyreRen.USB;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The project's P/Invoke paths into the USB key's driver DLLs and the CSP, served by the
    /// native stand-ins over the soft token.
    /// </summary>
    [Collection("SoftToken")]
    public class NativeTests
    {
        readonly SoftTokenFixture token;

        public NativeTests(SoftTokenFixture token)
        {
            this.token = token;
        }

        string Text(string name) => File.ReadAllText(Path.Combine(token.Dir, name)).Trim();

        [Fact]
        public void KeySerialIsReadThroughTheSkfDriver()
        {
            Assert.Equal(Text("serial.txt"), OneCertHelper.GetSMKeyNo());
            Assert.Equal(Text("serial.txt"), OneCertHelper.GetSMKeyNo(true));
        }

        [Fact]
        public void CspContainerIsListedAndDeleted()
        {
            var own = new SoftTokenFixture();
            try
            {
                Assert.Equal(new[] { Text("container.txt") }, KeyContainersHelper.GetContainerNames(Text("provider.txt")));
                KeyContainersHelper.DelContainer(Text("provider.txt"), Text("container.txt"));
                Assert.Empty(KeyContainersHelper.GetContainerNames(Text("provider.txt")));
            }
            finally
            {
                own.Dispose();
                Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", token.Dir);
            }
        }

        [Fact]
        public void Sm2SignatureOfTheSkfPathVerifiesWithTheCertificate()
        {
            AlriRo.CryptoHelper.PinCache = Text("pin.txt");
            string random = "";
            byte[] signature = Convert.FromBase64String(AlriRo.SKFHelper.GetPk1("SKF_APP.dll", ref random, "投标文件摘要"));

            var cert = (X509Certificate)new PemReader(File.OpenText(Path.Combine(token.Dir, "sign_cert.pem"))).ReadObject();
            var signer = new SM2Signer(new SM3Digest());
            signer.Init(false, cert.GetPublicKey());
            byte[] data = Encoding.UTF8.GetBytes("投标文件摘要");
            signer.BlockUpdate(data, 0, data.Length);
            Assert.True(signer.VerifySignature(signature));
        }

        [Fact]
        public void WithoutACachedPinOnlyTheUserIsAskedForIt()
        {
            AlriRo.CryptoHelper.PinCache = "";
            string retry = Path.Combine(token.Dir, "pin_retry.txt"), before = File.Exists(retry) ? File.ReadAllText(retry) : null;
            // Plays the user: cancels the PIN dialog.
            var user = new System.Windows.Forms.Timer { Interval = 200 };
            user.Tick += (s, e) => { foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.GetType().Name == "PinForm").ToList()) form.Close(); };
            user.Start();
            string random = "";
            Assert.Equal("", AlriRo.SKFHelper.GetPk1("SKF_APP.dll", ref random, "投标文件摘要"));
            user.Stop();
            Assert.Equal(before, File.Exists(retry) ? File.ReadAllText(retry) : null);
        }
    }
}
