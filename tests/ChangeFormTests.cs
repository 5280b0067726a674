using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlriRo;
using MitaVo;
using Security.FormJobs;
using Xunit;

namespace Security.Tests
{
    /// <summary>The change, renewal, seal and reinstall jobs of the program, each on a fresh copy of the token.</summary>
    [Collection("ApiServer")]
    public class ChangeFormTests
    {
        // The token's signing certificate as issued (stubs/SoftToken/sign_cert.pem).
        const string Serial = "6778C65171F43290";
        static readonly DateTime End = new DateTime(2028, 12, 12, 21, 31, 12);

        static CertificateModel Cert => FormHarness.Config.lisCert.First(c => c.UserAge == "签名");

        static List<SealItemModel> XsSeals => new SealToolHelper("JSZY_SealTool.dll").TORNEZA_ReadSealsData("").seallist;

        [Fact]
        public void NameChangePutsACertificateWithTheNewNameOnTheKey()
        {
            using (new SoftTokenFixture())
            {
                ChangeJobs.ChangeName();
                OrderEntity order = ChangeJobs.NewestOrder("41");
                Assert.Equal(new[] { "10", "江苏更名测试有限公司" }, new[] { order.status, order.cusname });
                Assert.Equal("江苏更名测试有限公司", Cert.CusName);
                Assert.NotEqual(Serial, Cert.SerialNumber);
                Assert.Equal(End, DateTime.Parse(Cert.NotAfterSystemTime));
                SealItemModel seal = Assert.Single(XsSeals);
                Assert.Equal(new[] { "1-公章", DateTime.Now.AddYears(1).ToString("yyyy-MM-dd") }, new[] { seal.sealname, DateTime.Parse(seal.validend).ToString("yyyy-MM-dd") });
            }
        }

        [Fact]
        public void SealChangeIsPaidThenChangesCertificateAndSeal()
        {
            using (new SoftTokenFixture())
            {
                int mark = Mono.WebKit.ScriptLog.Calls.Count;
                ChangeJobs.ChangeSeal();
                OrderEntity order = ChangeJobs.NewestOrder("42");
                Assert.Equal(new[] { "10", "100" }, new[] { order.status, order.jine });
                Assert.NotEqual(Serial, Cert.SerialNumber);
                Assert.Single(XsSeals);
                Assert.Contains(FormHarness.Calls("showSuccess", mark), c => c.Page.EndsWith("jlbl.html"));
            }
        }

        [Fact]
        public void SealWithoutCertificateGoesStraightToTheSeal()
        {
            using (new SoftTokenFixture())
            {
                ChangeJobs.AddSeals();
                Assert.Equal("10", ChangeJobs.NewestOrder("12").status);
                Assert.Equal(Serial, Cert.SerialNumber);
                Assert.Single(XsSeals);
            }
        }

        [Fact]
        public void SealChangeAcceptanceChangesTheCertificateAtOnce()
        {
            using (new SoftTokenFixture())
            {
                ChangeJobs.AcceptSealChange();
                Assert.Equal("10", ChangeJobs.NewestOrder("42").status);
                Assert.Equal("江苏测试科技有限公司@91320100MA17E570XJ@jssldzztb", Cert.CusName);
            }
        }

        [Fact]
        public void RenewalExtendsCertificateAndSealsByTheOrdersYear()
        {
            using (new SoftTokenFixture())
            {
                ChangeJobs.RenewCert();
                Assert.Equal("10", ChangeJobs.NewestOrder("03").status);
                Assert.Equal(End.AddYears(1), DateTime.Parse(Cert.NotAfterSystemTime));
                Assert.All(XsSeals, s => Assert.Equal(DateTime.Now.AddYears(2).Date, DateTime.Parse(s.validend).Date));
            }
        }

        [Fact]
        public void RenewalApplicationIssuesACertificateForTheOrdersYear()
        {
            using (new SoftTokenFixture())
            {
                ChangeJobs.ApplyRenewal();
                Assert.Equal("10", ChangeJobs.NewestOrder("03").status);
                Assert.Equal(DateTime.Now.AddYears(1).Date, DateTime.Parse(Cert.NotAfterSystemTime).Date);
                Assert.All(XsSeals, s => Assert.Equal(DateTime.Now.AddYears(2).Date, DateTime.Parse(s.validend).Date));
            }
        }

        [Fact]
        public void SealApplicationIssuesTheCertificateThenRefusesItsXsSeal()
        {
            using (new SoftTokenFixture())
            {
                string result = ChangeJobs.ApplySeal();
                Assert.Equal("7", ChangeJobs.NewestOrder("32").status);
                Assert.Contains("订单产品包错误", result);
                Assert.NotEqual(Serial, Cert.SerialNumber);
                Assert.Empty(XsSeals);
            }
        }

        [Fact]
        public void ReinstallDownloadsThePlugInAndStartsItsInstaller()
        {
            using (new SoftTokenFixture())
            {
                Assert.EndsWith("[messages: 安装成功！]", ChangeJobs.Reinstall());
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(root, "stubs")))
                    root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
                Assert.Equal(File.ReadAllBytes(Path.Combine(root, "stubs", "ApiServer", "seed", "files", "plug", "softtoken.zip")),
                    File.ReadAllBytes(Path.Combine(Application.StartupPath, "chajian", "1(1.0.0).zip")));
            }
        }
    }
}
