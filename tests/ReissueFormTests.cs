using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ElvaRio;
using MitaVo;
using Security.FormJobs;
using Xunit;

namespace Security.Tests
{
    /// <summary>The reissue jobs played from HomeForm on a copy of the token: what each left in the server and on the key.</summary>
    [Collection("ApiServer")]
    public class ReissueFormTests : IDisposable
    {
        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
        }

        static OrderEntity Order(string result) =>
            OrderApi.GetOrderDetail(Regex.Match(result, @"^order (\d+)").Groups[1].Value, FormHarness.Config.Access_Token).data;

        static string Serial(string dir) =>
            new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(dir, "sign_cert.pem"))).SerialNumber.ToString(16);

        static YwEntity Business(OrderEntity order) => YwApi.GetNewestYw(order.orderid, FormHarness.Config.Access_Token).data;

        [Fact]
        public void CertificateReissuePutsANewCertificateOnTheKey()
        {
            using (SoftTokenFixture token = new SoftTokenFixture())
            {
                FormHarness.Login();
                string before = Serial(token.Dir);
                int mark = Mono.WebKit.ScriptLog.Calls.Count;
                OrderEntity order = Order(ReissueJobs.CertReissue());
                Assert.Equal(new[] { "21", "10", before.ToUpper() }, new[] { order.ordertype, order.status, order.oldcetno });
                Assert.Equal("1", Business(order).status);
                Assert.NotEqual(before, Serial(token.Dir));
                Assert.Contains(FormHarness.Calls("showSuccess", mark), c => c.Page.EndsWith("jlbl.html"));
            }
        }

        [Fact]
        public void CertificateReissueOfAKeyWithSealsKeepsTheSeals()
        {
            using (SoftTokenFixture token = new SoftTokenFixture())
            {
                FormHarness.Login();
                ReissueJobs.XsSealsOnKey();
                string before = Serial(token.Dir);
                OrderEntity order = Order(ReissueJobs.CertReissue());
                // The seals' project holds none of BGWords: the order goes under type 43.
                Assert.Equal(new[] { "43", "10" }, new[] { order.ordertype, order.status });
                Assert.NotEqual(before, Serial(token.Dir));
                Assert.Equal(new[] { "1-公章", "2-法定代表人章" }, new AlriRo.SealToolHelper("JSZY_SealTool.dll").TORNEZA_ReadSealsData("").seallist.Select(s => s.sealname));
            }
        }

        [Fact]
        public void SealRepairWritesTheCutSealsBackToTheKey()
        {
            using (new SoftTokenFixture())
            {
                FormHarness.Login();
                string result = ReissueJobs.SealRepair();
                OrderEntity order = Order(result);
                Assert.Equal(new[] { "22", "10", "1" }, new[] { order.ordertype, order.status, Business(order).status });
                Assert.Contains("seals on the key: 1-公章 to ", result);
                Assert.Equal(2, Regex.Matches(result, @"\(new picture\)").Count);
            }
        }

        [Fact]
        public void SealReissueBringsTheLostSealsBack()
        {
            using (new SoftTokenFixture())
            {
                FormHarness.Login();
                string result = ReissueJobs.SealReissue();
                OrderEntity order = Order(result);
                Assert.Equal(new[] { "22", "10" }, new[] { order.ordertype, order.status });
                Assert.Equal(new[] { "02", "1" }, new[] { Business(order).ywType, Business(order).status });
                Assert.Equal(new[] { "1-公章", "2-法定代表人章" }, new AlriRo.SealToolHelper("JSZY_SealTool.dll").TORNEZA_ReadSealsData("").seallist.Select(s => s.sealname));
                Assert.Contains("0 before", result);
            }
        }
    }
}
