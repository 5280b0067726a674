using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ElvaRio;
using MitaVo;
using PriraVio;
using Security.FormJobs;
using Xunit;

namespace Security.Tests
{
    /// <summary>The new-CA, order, resubmission, driver check and other-CA key jobs, and the checks of the application steps.</summary>
    [Collection("ApiServer")]
    public class ApplyFormTests
    {
        /// <summary>Logs in on a copy of the key, runs job; its result must tell what it made.</summary>
        static string Run(System.Func<string> job)
        {
            using (new SoftTokenFixture())
            {
                FormHarness.Login();
                string result = job();
                Assert.False(result.StartsWith("stopped"), result);
                return result;
            }
        }

        static OrderEntity OrderOf(string result)
        {
            return OrderApi.GetOrderDetail(Regex.Match(result, @"order (\d+)").Groups[1].Value, FormHarness.Config.Access_Token).data;
        }

        static string[] Files(OrderEntity order) => order.orderFiles.Select(f => f.fileType).OrderBy(t => t).ToArray();

        [Fact]
        public void NewUnitCAIsOrderedWithItsDocumentsAndPaidThroughTheQrCode()
        {
            int mark = Mono.WebKit.ScriptLog.Calls.Count;
            OrderEntity order = OrderOf(Run(ApplyJobs.NewUnitCA));
            Assert.Equal(new[] { "南京表单测试有限公司", "01", "12", "300", "4" }, new[] { order.cusname, order.custype, order.packageid, order.jine, order.status });
            Assert.Equal(new[] { "01", "02", "05", "06" }, Files(order));
            Assert.Contains(FormHarness.Calls("payBack", mark), c => c.Page.EndsWith("h5/applydw.html"));
        }

        [Fact]
        public void NewPersonalCAIsOrderedAsThePersonAndAwaitsTheTransfer()
        {
            OrderEntity order = OrderOf(Run(ApplyJobs.NewPersonalCA));
            Assert.Equal(new[] { "李个人", "34_0", "320102198505054321", "20", "09", "3" }, new[] { order.cusname, order.cuszjlx, order.cuszjhm, order.packageid, order.payType, order.status });
            Assert.Equal(new[] { "01", "05", "06", "31" }, Files(order));
        }

        [Fact]
        public void ApprovedOrderIsIssuedIntoTheNewKeyAndFinished()
        {
            string result = Run(ApplyJobs.ApproveAndIssue);
            Assert.Equal("10", OrderOf(result).status);
            CFCAEntity cert = Assert.Single(CFCAApi.QueryCert(new CFCAEntity { SubscriberName = "南京表单测试有限公司" }).data);
            Assert.Equal("4", cert.CertStatus);
            Assert.Contains(cert.SerialNo.TrimStart('0') + " SM2", result);
        }

        [Fact]
        public void ApprovedSealOrderPutsTheCompanySealOnTheNewKey()
        {
            string result = Run(ApplyJobs.ApproveAndIssueWithSeal);
            Assert.Equal("10", OrderOf(result).status);
            Assert.Contains("seals: 1-公章 to " + System.DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"), result);
        }

        [Fact]
        public void ReturnedOrderIsResubmittedWithTheNewName()
        {
            string result = Run(ApplyJobs.ResubmitReturned);
            OrderEntity order = OrderOf(result);
            Assert.Equal(new[] { "南京退回测试科技有限公司", "4", "营业执照不清晰，名称有误" }, new[] { order.cusname, order.status, order.bz });
            Assert.Equal(new[] { "01", "02" }, Files(order));
            Assert.EndsWith("[messages: 退回成功 | 提交成功]", result);
        }

        [Fact]
        public void DriverCheckListsTheMissingDriverAndInstallsIt()
        {
            string result = Run(ApplyJobs.DriverCheck);
            Assert.StartsWith("missing drivers [\"6001\"], installed: ", result);
            Assert.Contains("showNormalInfo", result);
        }

        [Fact]
        public void KeyReadThroughTheOtherCAsInterfaceGetsANewCertificate()
        {
            string result = Run(ApplyJobs.KeyOfOtherCA);
            OrderEntity order = OrderOf(result);
            Assert.Equal(new[] { "00D6FC346256263425", "JS2026000001", "12", "7" }, new[] { order.oldcetno, order.oldkeyno, order.packageid, order.status });
            Assert.Matches("key holds \\w+ SM2 [^;]*OU=entCert", result);
        }

        [Theory]
        [InlineData("Jbr", "UserName", "请输入经办人姓名！")]
        [InlineData("Jbr", "CardID", "请输入证件号码！")]
        [InlineData("Jbr", "Email", "请输入经办人邮箱！")]
        [InlineData("Jbr", "Phonenumber", "请输入手机号码！")]
        [InlineData("Jbr", "05", "请上传身份证照片！")]
        [InlineData("Dw", "cusname", "请输入单位名称！")]
        [InlineData("Dw", "cuszjhm", "请输入证件号码！")]
        [InlineData("Dw", "02", "请上传营业执照！")]
        [InlineData("Fp", "gmfMc", "请输入发票抬头！")]
        [InlineData("Fp", "gmfNssbh", "请输入纳税人识别号！")]
        [InlineData("Fp", "gmfDzyx", "请输入接收邮箱！")]
        public void ApplicationStepRefusesAnEmptyField(string check, string field, string message)
        {
            UserEntity agent = new UserEntity { UserName = "张测试", CardID = "320102199001011234", Email = "zhang@example.com" };
            UserEntity user = new UserEntity { Phonenumber = "13800000001" };
            OrderEntity order = new OrderEntity { cusname = "南京表单测试有限公司", cuszjhm = "91320100MA1FRM001X", needfp = "1", gmfMc = "南京表单测试有限公司", gmfNssbh = "91320100MA1FRM001X", gmfDzyx = "fp@example.com" };
            Hashtable files = new Hashtable { { "02", "yyzz.jpg" }, { "05", "sfzzm.jpg" }, { "06", "sfzfm.jpg" } };
            files.Remove(field);
            foreach (object o in new object[] { agent, user, order }) o.GetType().GetProperty(field)?.SetValue(o, "");
            bool passed = true;
            List<string> shown = FormHarness.Run(() => passed = check == "Jbr" ? Expand.CheckJbr(agent, user, files) : check == "Dw" ? Expand.CheckDw(order, files) : Expand.CheckFp(order));
            Assert.False(passed);
            Assert.Equal(new[] { message }, shown);
        }
    }
}
