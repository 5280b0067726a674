using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using AlriRo;
using ElvaRio;
using MitaVo;
using SyreRen.Alvorio;
using SyreRen.BrabeNix;
using SyreRen.EncDec;
using SyreRen.KingGrid;
using SyreRen.SytaVan;
using SyreRen.TalmeRio;
using SyreRen.Xml;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A copy of the soft token, then the server stand-in, which serves the seal vendors' services and
    /// plays the local ones on that token; the SytaVan seal SDK finds the service through HRSEAL_URL.
    /// </summary>
    public class SealFixture : IDisposable
    {
        public readonly SoftTokenFixture Token = new SoftTokenFixture();
        public readonly ApiServerFixture Server = new ApiServerFixture();

        public SealFixture()
        {
            Environment.SetEnvironmentVariable("HRSEAL_URL", Server.Url);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HRSEAL_URL", null);
            Server.Dispose();
            Token.Dispose();
        }
    }

    /// <summary>The seal jobs of the vendors' helpers, through to the seals the seal tools read from the key.</summary>
    public class SealTests : IClassFixture<SealFixture>
    {
        const string Project = "江苏省公共资源交易";
        static readonly string Pic = Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
        readonly SealFixture fixture;

        public SealTests(SealFixture fixture)
        {
            this.fixture = fixture;
        }

        string Serial => File.ReadAllText(Path.Combine(fixture.Token.Dir, "serial.txt")).Trim();

        string Cert => Convert.ToBase64String(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(fixture.Token.Dir, "sign_cert.pem"))).GetEncoded());

        static string Login() => LoginApi.TelLogin("13800000001", "Test@123456").data.access_token;

        static XsSealEntity XsModel(string customer) => new XsSealEntity
        {
            projectname = Project, customername = customer, receivables = "300", validtime = "12", customerType = "1", paperNum1 = "91320000MA00000001",
            sealdata = "1-公章," + Pic + "|2-法定代表人章," + Pic
        };

        static string Business(RetEntity<object> ret, string node) => XmlHelper.GetXmlNodeText(Base64Helper.DecodeBase64("gbk", ret.data.ToString()), "business/" + node);

        static SealItemModel XsSeal(string name) => new SealToolHelper("JSZY_SealTool.dll").TORNEZA_ReadSealsData("").seallist.Single(s => s.sealname == name);

        [Fact]
        public void XsSealAppliedIsWrittenToTheKeyAndReadBack()
        {
            RetEntity<object> applied = SealApplyHelper.Apply(XsModel("南京写章测试有限公司"));
            Assert.Equal("200", applied.code);
            Assert.Equal(Serial, Business(applied, "keysn"));
            Assert.Equal("200", SealApplyHelper.Write(applied.data.ToString()).code);

            SealItemModel seal = XsSeal("1-公章");
            Assert.Equal(Pic, seal.sealpic);
            Assert.Equal(Project, seal.projectcode[0]);
            Assert.Equal(DateTime.Now.AddMonths(12).Date, DateTime.Parse(seal.validend).Date);
            Assert.Equal(2, SealApplyHelper.GetSealInfos().data.sealinfo.Rows.Count);
        }

        [Fact]
        public void XsRenewalExtendsTheSealOnTheKey()
        {
            XsSealEntity model = XsModel("南京延期测试有限公司");
            RetEntity<object> applied = SealApplyHelper.Apply(model);
            SealApplyHelper.Write(applied.data.ToString());
            DateTime before = DateTime.Parse(XsSeal("2-法定代表人章").validend);

            model.keysn = Business(applied, "keysn");
            RetEntity<object> renewed = SealDeferHelper.Defer(model);
            Assert.Equal("200", renewed.code);
            Assert.Equal("200", SealDeferHelper.Write(Business(renewed, "businessid")).code);
            Assert.Equal(before.AddMonths(12), DateTime.Parse(XsSeal("2-法定代表人章").validend));
            Assert.Equal(Pic, XsSeal("2-法定代表人章").sealpic);
        }

        [Fact]
        public void XsInvoiceIsIssuedForTheBusiness()
        {
            RetEntity<object> applied = SealApplyHelper.Apply(XsModel("南京开票测试有限公司"));
            YwFpEntity fp = new YwFpEntity { businessid = Business(applied, "businessid"), fpqqlsh = "XS" + Guid.NewGuid().ToString("N"), gmfMc = "南京开票测试有限公司",
                gmfNssbh = "91320000MA00000001", jshj = "300", fpstate = "0" };
            Assert.Equal("200", SealApplyHelper.InvoiceFp(ref fp).code);
            Assert.Equal("9", fp.fpstate);
            Assert.Matches("^\\d{8}$", fp.fpHm);
            using (WebClient web = new WebClient())
                Assert.Contains("Invoice number " + fp.fpHm, web.DownloadString(fp.pdfUrl));

            fp.businessid = "none";
            fp.fpqqlsh = "XS" + Guid.NewGuid().ToString("N");
            Assert.NotEqual("200", SealDeferHelper.InvoiceFp(ref fp).code);
        }

        [Fact]
        public void SytaVanSealOrderIsWrittenToTheKeyAndReadBack()
        {
            string token = Login();
            RetEntity<object> order = SytaVanSealHelper.CreateSealOrder(new Hashtable { { "base64Cert", Cert }, { "keySn", Serial } }, token);
            Assert.Equal("200", order.code);
            Assert.Equal("200", SytaVanSealHelper.WriteSeal(order.data.ToString(), "2-公章," + Pic + "|1-法人章," + Pic, token).code);

            List<SealItemModel> seals = new SealToolHelper("HRSealSdkV21.dll").TORNEZA_ReadSealsData("").seallist;
            Assert.Equal(new[] { "公章", "法人章" }, seals.Select(s => s.sealname));
            Assert.Equal(new[] { "2", "1" }, seals.Select(s => s.sealtype));
            Assert.Equal(Project, seals[0].projectcode[0]);
            Assert.Equal(order.data.ToString(), SytaVanSealHelper.GetKeyToken(Serial, token).data.ToString());
        }

        [Fact]
        public void KingGridSealsAreWrittenByItsRunnerAndClearedThroughItsLocalService()
        {
            Assert.Equal("200", KingGridWebApi.KGAddOrdinarySeal("jshr", "2-公章," + Pic + "|3-签名," + Pic, "张测试").code);
            Assert.True(((KGKeyInfoModel)KingGridWebApi.KGGetKeyInfo("jshr").data).result);
            Assert.Equal(new[] { "公章", "签名" }, new SealToolHelper("KG_ReadSealInfo.dll").TORNEZA_ReadSealsData("").seallist.Select(s => s.sealname));

            RetEntity<object> caller = KingGridWebApi.GetCallerOld();
            Assert.Equal("200", KingGridWebApi.KGDelOrdinarySealOld(caller.data.ToString(), Serial).code);
            Assert.False(new SealToolHelper("KG_ReadSealInfo.dll").TORNEZA_IsExist(""));
            Assert.NotEqual("200", KingGridWebApi.KGDelOrdinarySealOld("unknown", Serial).code);

            // Through the runner: the seals are cleared, and without the key the clearing fails.
            Assert.Equal("200", KingGridWebApi.KGAddOrdinarySeal("jshr", "2-公章," + Pic, "张测试").code);
            Assert.Equal("200", KingGridWebApi.KGDelOrdinarySeal("jshr", Serial).code);
            Assert.False(new SealToolHelper("KG_ReadSealInfo.dll").TORNEZA_IsExist(""));
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", fixture.Token.Dir + "-removed");
            try
            {
                Assert.NotEqual("200", KingGridWebApi.KGDelOrdinarySeal("jshr", Serial).code);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", fixture.Token.Dir);
            }
        }

        [Fact]
        public void WestCallsReachItsServerAndLocalClient()
        {
            WestHelper west = new WestHelper();
            RetEntity<string> picture = west.GeneratePicture(new West_GeneratePictureParam { picType = "1", name = "测试公章", size = "200", color = "red" });
            Assert.Equal("0", picture.code);
            using (Image image = Image.FromStream(new MemoryStream(Convert.FromBase64String(picture.data))))
                Assert.Equal(200, image.Width);
            Assert.Equal(Serial, west.ES_GetDevSerial().data);
            Assert.Equal("0", west.ES_WriteFile(Serial, "seal1.esl", "ESL").code);
            Assert.Contains("seal1.esl", west.ES_GetSealFileNameList(Serial).data.Split(','));
            Assert.NotEqual("0", west.ES_WriteFile("other", "seal1.esl", "ESL").code);
        }

        [Fact]
        public void AlvorioSealsAreMadeAndWrittenThroughItsAssistant()
        {
            string token = Login();
            RetEntity<List<AlvorioSealServiceSealEntity>> seals = AlvorioSealHelper.GetSealList(new CertificateModel { Content = Cert, SerialNumber = "01" },
                new OrderEntity { custype = "01", cusname = "苏州新点测试有限公司" }, "1-公章," + Pic, null, null, token);
            Assert.Equal("200", seals.code);
            Assert.Equal("200", AlvorioSealHelper.WriteFile(seals.data).code);
            Assert.Equal(seals.data[0].sealasn, File.ReadAllText(Path.Combine(fixture.Token.Dir, "files", "ExtSeal01")));

            Assert.Equal("未注册", OrderApi.GetSZcxk("苏州新点测试有限公司"));
        }
    }
}
