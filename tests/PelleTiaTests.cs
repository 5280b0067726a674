using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SyreRen.SytaVan;
using Xunit;

namespace Security.Tests
{
    /// <summary>The local web service (PelleTia.WebServer) on 127.0.0.1, called as the browser page calls it.</summary>
    static class LocalService
    {
        static int port;

        /// <summary>Sends one GET, answers the body of the reply.</summary>
        public static string Get(string target)
        {
            lock (typeof(LocalService))
                if (port == 0)
                {
                    var used = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(e => e.Port).ToList();
                    port = Enumerable.Range(9000, 10).First(p => !used.Contains(p));
                    new PelleTia.WebServer();
                }
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                byte[] request = Encoding.ASCII.GetBytes("GET " + target + " HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                string reply = new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
                return reply.Substring(reply.IndexOf("\r\n\r\n") + 4);
            }
        }

        public static string Part(string method, object param) =>
            Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { method, param }))));

        public static JObject Call(string word, string method, object param = null) =>
            JObject.Parse(Get("/" + word + "?part=" + Part(method, param) + "&total=1&sort=0"));
    }

    /// <summary>
    /// ZaldaTo takes only the JSHR CA's certificates: each test runs on a copy of the token holding
    /// them (stubs/SoftToken/jshr).
    /// </summary>
    [Collection("SoftToken")]
    public class PelleTiaTests : IDisposable
    {
        readonly SoftTokenFixture token;
        readonly string dir = Path.Combine(Path.GetTempPath(), "jshrtoken-" + Guid.NewGuid().ToString("N"));

        public PelleTiaTests(SoftTokenFixture token)
        {
            this.token = token;
            string jshr = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(jshr, "stubs", "SoftToken", "jshr")))
                jshr = Path.GetDirectoryName(jshr.TrimEnd(Path.DirectorySeparatorChar));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(token.Dir).Concat(Directory.GetFiles(Path.Combine(jshr, "stubs", "SoftToken", "jshr")).Where(f => !f.EndsWith(".md"))))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", token.Dir);
            Directory.Delete(dir, true);
        }

        X509Certificate Pem(string name) => (X509Certificate)new PemReader(File.OpenText(Path.Combine(dir, name))).ReadObject();

        [Fact]
        public void GetVersion()
        {
            JObject ret = LocalService.Call("onecertx", "SOF_GetVersion");
            Assert.Equal(1, (int)ret["Status"]);
            Assert.Equal("2.0.1", (string)ret["Result"]["Version"]);
        }

        [Fact]
        public void SignCertInfoIsTheTokensSigningCertificate()
        {
            JObject info = (JObject)LocalService.Call("onecertx", "SOF_GetSignCertInfo")["Result"];
            X509Certificate sign = Pem("sign_cert.pem");
            Assert.Equal(Convert.ToBase64String(sign.GetEncoded()), (string)info["Content"]);
            Assert.Equal(File.ReadAllText(Path.Combine(dir, "serial.txt")).Trim(), (string)info["DeviceSN"]);
            Assert.Equal(new[] { "江苏测试科技有限公司", "91320100MA17E570XJ", "SM2" }, new[] { (string)info["OrgName"], (string)info["OrgCode"], (string)info["CertType"] });
        }

        /// <summary>Runs getCertInfo while a timer plays the user at the certificate picker: picks the row of serial and clicks OK, or Cancel when serial is null.</summary>
        static ZaldaTo.ReturnModel Picking(string serial, Func<ZaldaTo.ReturnModel> getCertInfo)
        {
            using (System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 150 })
            {
                user.Tick += (s, e) =>
                {
                    foreach (System.Windows.Forms.Form picker in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Text == "选择证书").ToList())
                    {
                        foreach (System.Windows.Forms.ListViewItem row in picker.Controls.OfType<System.Windows.Forms.ListView>().First().Items) row.Selected = row.SubItems[2].Text == serial;
                        ((System.Windows.Forms.Button)(serial == null ? picker.CancelButton : picker.AcceptButton)).PerformClick();
                    }
                };
                user.Start();
                return getCertInfo();
            }
        }

        [Fact]
        public void CertInfoIsTheCertificatePickedAmongTheKeys()
        {
            ZaldaTo.SOF_CertificateCollectionX control = new ZaldaTo.SOF_CertificateCollectionX();
            byte[] enc = Pem("enc_cert.pem").GetEncoded();
            ZaldaTo.ReturnModel picked = Picking(new System.Security.Cryptography.X509Certificates.X509Certificate2(enc).SerialNumber, control.SOF_GetCertInfo);
            Assert.Equal(Convert.ToBase64String(enc), ((ZaldaTo.CertInfoModel)picked.Result).Content);
            Assert.Equal("请选择证书！", Picking(null, control.SOF_GetCertInfo).ErrorMsg);
        }

        [Fact]
        public void Pkcs1SignatureVerifiesWithTheSigningCertificate()
        {
            byte[] data = Encoding.UTF8.GetBytes("投标文件摘要");
            JObject info = (JObject)LocalService.Call("onecertx", "SOF_Pkcs1String", new { data = Convert.ToBase64String(data) })["Result"];
            var verifier = SignerUtilities.GetSigner("SM3WITHSM2");
            verifier.Init(false, Pem("sign_cert.pem").GetPublicKey());
            verifier.BlockUpdate(data, 0, data.Length);
            Assert.True(verifier.VerifySignature(Convert.FromBase64String((string)info["SignData"])));
        }

        [Fact]
        public void SealedFileOpensAgain()
        {
            string src = Path.Combine(Path.GetTempPath(), "pelletia-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(src, "开标一览表");
            JObject sealedRet = LocalService.Call("onecertx", "SOF_ExtSealFile", new { srcFile = src, dstFile = src + ".env" });
            Assert.Equal(1, (int)sealedRet["Status"]);
            JObject opened = LocalService.Call("onecertx", "SOF_ExtOpen", new { data = Convert.ToBase64String(File.ReadAllBytes(src + ".env")) });
            Assert.Equal("开标一览表", Encoding.UTF8.GetString(Convert.FromBase64String((string)opened["Result"])));
        }

        [Fact]
        public void PayloadInThreeChunks()
        {
            string part = Uri.UnescapeDataString(LocalService.Part("SOF_GetSignCertInfo", null));
            int n = part.Length / 3;
            string[] chunks = { part.Substring(0, n), part.Substring(n, n), part.Substring(2 * n) };
            for (int i = 0; i < 2; i++)
                Assert.Equal(2, (int)JObject.Parse(LocalService.Get("/onecertx?part=" + Uri.EscapeDataString(chunks[i]) + "&total=3&sort=" + i))["Status"]);
            JObject ret = JObject.Parse(LocalService.Get("/onecertx?part=" + Uri.EscapeDataString(chunks[2]) + "&total=3&sort=2"));
            Assert.Equal(Convert.ToBase64String(Pem("sign_cert.pem").GetEncoded()), (string)ret["Result"]["Content"]);
        }

        [Fact]
        public void JsonpCallbackWrapsTheReply()
        {
            string reply = LocalService.Get("/onecertx?part=" + LocalService.Part("SOF_GetVersion", null) + "&total=1&sort=0&callback=jQuery123");
            Assert.StartsWith("jQuery123(", reply);
            Assert.Equal(1, (int)JObject.Parse(reply.Substring(10, reply.Length - 11))["Status"]);
        }

        [Fact]
        public void UnknownMethodFailsAndTheNextCallWorks()
        {
            JObject bad = LocalService.Call("onecertx", "SOF_NoSuchMethod", new { data = "x" });
            Assert.Equal(0, (int)bad["Status"]);
            Assert.NotEqual("", (string)bad["ErrorMsg"]);
            Assert.Equal(1, (int)LocalService.Call("onecertx", "SOF_GetVersion")["Status"]);
        }

        [Fact]
        public void TornezaRouteGetsTheSigningCertificate()
        {
            JObject ret = LocalService.Call("torneza", "SOF_TORNEZA_GetCert", new { type = 0 });
            Assert.Equal(1, (int)ret["Status"]);
            Assert.Equal(Convert.ToBase64String(Pem("sign_cert.pem").GetEncoded()), ((string)ret["Result"]).Replace("\r", "").Replace("\n", ""));
        }

        [Fact]
        public void TornezaRouteKeepsTheSpacesInTheData()
        {
            string cert = (string)LocalService.Call("torneza", "SOF_TORNEZA_GetCert", new { type = 1 })["Result"];
            string cipher = (string)LocalService.Call("torneza", "SOF_TORNEZA_EncryptData", new { sCert = cert, sData = "开标 一览表" })["Result"];
            Assert.Equal(1, (int)LocalService.Call("torneza", "SOF_TORNEZA_VerifyPin", new { sPin = File.ReadAllText(Path.Combine(dir, "pin.txt")).Trim() })["Status"]);
            Assert.Equal("开标 一览表", (string)LocalService.Call("torneza", "SOF_TORNEZA_DecryptData", new { sData = cipher })["Result"]);
        }
    }

    [Collection("ApiServer")]
    public class PelleTiaQrTests
    {
        [Fact]
        public void MessageIsEncryptedToTheCertificateOfThePhoneThatScanned()
        {
            using (SoftTokenFixture token = new SoftTokenFixture())
            {
                JObject client = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed", "shareclient.json")))[0].Value<JObject>();
                client["callbackRequestUrl"] = SyreRen.Common.ConfigHelper.GetConfigValue("ApiUrl") + "/dev-api/share/messageEncrypt";
                Assert.True((bool)LocalService.Call("torneza", "SOF_Share_Setting", client)["Result"]);
                JObject qr = JObject.Parse((string)LocalService.Call("torneza", "SOF_Share_MessageEncryptQRCode")["Result"]);
                object tid = new { tid = (string)qr["tid"] };
                JObject unscanned = LocalService.Call("torneza", "SOF_Share_MessageEncryptQrCodeScanStatus", tid);
                Assert.Equal(new object[] { 0, "" }, new object[] { (int)unscanned["Status"], (string)unscanned["ErrorMsg"] });

                // The phone scans the QR code and hands over its user's encryption certificate.
                X509Certificate enc = (X509Certificate)new PemReader(File.OpenText(Path.Combine(token.Dir, "enc_cert.pem"))).ReadObject();
                using (System.Net.WebClient phone = new System.Net.WebClient { Encoding = Encoding.UTF8 })
                    phone.UploadString((string)qr["qrCodeJumpUrl"], JsonConvert.SerializeObject(new { encryptionCert = Convert.ToBase64String(enc.GetEncoded()), personalName = "张测试" }));
                Assert.True((bool)LocalService.Call("torneza", "SOF_Share_MessageEncryptQrCodeScanStatus", tid)["Result"]);

                string cert = (string)JObject.Parse((string)LocalService.Call("torneza", "SOF_Share_GetUserEncryptionCert")["Result"])["encryptionCert"];
                string envelope = (string)LocalService.Call("torneza", "SOF_Share_EncryptData", new { sCert = cert, sData = Convert.ToBase64String(Encoding.UTF8.GetBytes("投标文件口令")) })["Result"];
                var recipient = new Org.BouncyCastle.Cms.CmsEnvelopedData(Convert.FromBase64String(envelope)).GetRecipientInfos().GetRecipients().Cast<Org.BouncyCastle.Cms.RecipientInformation>().Single();
                // The envelope names its recipient by the certificate's subject key identifier.
                Assert.Equal(enc.GetExtensionValue(Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectKeyIdentifier).GetOctets(), recipient.RecipientID.SubjectKeyIdentifier);
            }
        }

        [Fact]
        public void SessionKeyIsDecryptedByThePhone()
        {
            JObject init = LocalService.Call("zcd", "SOF_DecryptSessionKeyInit", new { bs64encsessionkey = "MHcCAQEEIB0=", bstrphonenum = "13800000000" });
            Assert.Equal(1, (int)init["Status"]);
            string uuid = (string)init["Result"]["param"];
            Assert.Equal(0, (int)LocalService.Call("zcd", "SOF_DecryptSessionKeyFinal", new { bstrparams = uuid })["Status"]);

            // The phone reads the QR code, decrypts the key and puts its result on the QR data.
            using (var image = new Bitmap(new MemoryStream(Convert.FromBase64String((string)init["Result"]["bs64qrcodeimg"]))))
                Assert.Equal(uuid, new ZXing.BarcodeReader().Decode(image).Text);
            Assert.True(AppHelper.UpdateQRResult(new AppQrModel { uuid = uuid, result = "<result><errcode>0</errcode><data>A1B2C3D4</data></result>" }));

            JObject final = LocalService.Call("zcd", "SOF_DecryptSessionKeyFinal", new { bstrparams = uuid });
            Assert.Equal(1, (int)final["Status"]);
            Assert.Equal("A1B2C3D4", (string)final["Result"]);
        }
    }
}
