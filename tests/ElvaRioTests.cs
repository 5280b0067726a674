using System.IO;
using System.Net;
using ElvaRio;
using MitaVo;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using SyreRen.Common;
using Xunit;

namespace Security.Tests
{
    [Collection("ApiServer")]
    public class ElvaRioTests
    {
        const string Tel = "13800000001";
        readonly ApiServerFixture server;

        public ElvaRioTests(ApiServerFixture server)
        {
            this.server = server;
        }

        static string Token() => LoginApi.TelLogin(Tel, "Test@123456").data.access_token;

        static OrderEntity NewOrder(string token) =>
            OrderApi.AddOrder(new OrderEntity { itemid = "1", packageid = "12", cusname = "江苏测试科技有限公司", jine = "300" }, token).data;

        [Fact]
        public void LoginThenUserInfo()
        {
            RetEntity<TokenEntity> login = LoginApi.TelLogin(Tel, "Test@123456");
            Assert.Equal("200", login.code);
            RetEntity<UserEntity> user = LoginApi.GetUserInfo(Tel, login.data.access_token);
            Assert.Equal("张测试", user.data.UserName);
        }

        [Fact]
        public void ItemPackageAndProductAreLookedUp()
        {
            string token = Token();
            Assert.Contains(ItemApi.GetItemListByUserId(token).data, i => i.id == "1");
            // A package with a certificate and no seal.
            RetEntity<System.Collections.Generic.IList<PackageEntity>> packages = PackageApi.GetPackageList("01", "01", "1", "1", token, true, false, "01");
            Assert.Equal("12", Assert.Single(packages.data).id);
            Assert.Equal("103", ProductApi.GetCAProduct(ProductApi.GetProductListByPackageId("12", token)).id);
        }

        [Fact]
        public void OrderIsPaidOnlyWhenThePaymentIsConfirmed()
        {
            string token = Token();
            OrderEntity order = NewOrder(token);
            RetEntity<object> bar = OrderApi.CreateBarNew("21", order.orderid, "1", token);
            Assert.Equal("200", bar.code);
            Assert.NotEqual("4", OrderApi.IsPay(order.orderid, token).data.ToString());
            server.ConfirmPayment(bar.data.ToString());
            Assert.Equal("4", OrderApi.IsPay(order.orderid, token).data.ToString());
        }

        [Fact]
        public void ReceivedMailOrderOfSource02IsCompleted()
        {
            string token = Token();
            OrderEntity order = NewOrder(token);
            Assert.Equal("200", OrderApi.UpdaetOrderYbsl(new OrderEntity { orderid = order.orderid, status = "9", ybsl = "1", orderCom = "02", sendLx = "1" }, token).code);
            Assert.Equal("10", OrderApi.GetOrderDetail(order.orderid, token).data.status);
            // A mailed order that is not awaiting receipt stays in production.
            OrderApi.UpdaetOrderYbsl(new OrderEntity { orderid = order.orderid, status = "10", ybsl = "1", orderCom = "01", sendLx = "1" }, token);
            Assert.Equal("7", OrderApi.GetOrderDetail(order.orderid, token).data.status);
        }

        [Fact]
        public void BusinessRecordIsAddedAndReadBack()
        {
            string token = Token();
            OrderEntity order = NewOrder(token);
            Assert.Equal("200", YwApi.AddXsYw(new YwEntity { ywid = "yw" + order.orderid, orderId = order.orderid, ywType = "01", status = "0" }, token).code);
            Assert.Equal("200", YwApi.UpdaetYw(new YwEntity { ywid = "yw" + order.orderid, status = "1" }, token).code);
            YwEntity yw = YwApi.GetNewestYw(order.orderid, token).data;
            Assert.Equal("1", yw.status);
            Assert.Equal("01", yw.ywType);
        }

        [Fact]
        public void UploadedFileIsDownloaded()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "营业执照");
            RetEntity<FileEntity> up = FileApi.UpLoad(file, Token());
            Assert.Equal("200", up.code);
            using (WebClient web = new WebClient())
                Assert.Equal(File.ReadAllBytes(file), web.DownloadData(ConfigHelper.GetConfigValue("FileUrl") + up.data.FilePath));
            File.Delete(file);
        }

        [Fact]
        public void CertificateIsIssuedAndFound()
        {
            string token = Token();
            ECKeyPairGenerator gen = new ECKeyPairGenerator();
            gen.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, new SecureRandom()));
            AsymmetricCipherKeyPair key = gen.GenerateKeyPair();
            Pkcs10CertificationRequest csr = new Pkcs10CertificationRequest("SM3WITHSM2", new X509Name("CN=test"), key.Public, null, key.Private);
            CFCAEntity request = new CFCAEntity
            {
                ApplyName = "ApplyAndDownload", Period = 12, KeyLength = 256, Csr = System.Convert.ToBase64String(csr.GetEncoded()),
                SubscriberName = "江苏测试科技有限公司", IdentificationType = "N", IdentificationNo = "91320000MA0000000X"
            };
            RetEntity<CFCAEntity> cert = CFCAApi.DownloadCert(request, NewOrder(token).orderid, "103", "yw1", token);
            Assert.Equal("200", cert.code);
            Assert.NotEmpty(cert.data.EncryptionPrivateKey);
            RetEntity<System.Collections.Generic.List<CFCAEntity>> found = CFCAApi.QueryCert(new CFCAEntity { SerialNo = cert.data.SerialNo });
            Assert.Equal("4", Assert.Single(found.data).CertStatus);
            Assert.Equal("200", CFCAApi.AddCertCrl(cert.data, token).code);
        }

        [Fact]
        public void FailuresComeBackAsCodesInTheBody()
        {
            Assert.NotEqual("200", ItemApi.GetItemListByUserId("bad-token").code);
            Assert.Equal("404", OrderApi.GetOrderDetail("no-such-order", Token()).code);
            // The forms read data[0] of a query only when its code is "200".
            Assert.NotEqual("200", CFCAApi.QueryCert(new CFCAEntity { SerialNo = "0123456789ABCDEF" }).code);
        }
    }

    /// <summary>A server on ApiUrl that answers every request with an empty body.</summary>
    public class ElvaRioEmptyReplyTests
    {
        [Fact]
        public void EmptyReplyIsAFailure()
        {
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(ConfigHelper.GetConfigValue("ApiUrl").TrimEnd('/') + "/");
                listener.Start();
                listener.BeginGetContext(r => listener.EndGetContext(r).Response.Close(), null);
                Assert.Equal("500", ZhuShouApi.GetZhuShouPlugList("1").code);
            }
        }
    }
}
