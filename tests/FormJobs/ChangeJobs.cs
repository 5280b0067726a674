using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ElvaRio;
using MitaVo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraVio.Ywbl;
using Security.Tests;
using SyreRen.BrabeNix;

namespace Security.FormJobs
{
    /// <summary>
    /// Change (BgSqForm → BgForm, BgSLForm), renewal (DeferForm, DeferApplyForm), seal with certificate
    /// (SealApplyForm) and MelraTia's reinstall, each opened from HomeForm and played as its page would.
    /// </summary>
    public static class ChangeJobs
    {
        public const string Project = "江苏省公共资源交易";
        const string Agent = "{jbrName:'张测试',jbrCardNo:'11010519491231002X',jbrEmail:'zhang@example.com'}";
        const string Invoice = "{needfp:'1',gmfMc:'江苏测试科技有限公司',gmfNssbh:'91320100MA17E570XJ',gmfDzyx:'zhang@example.com',sendLx:'2'}";

        /// <summary>名称变更: the order for a new name and seal, then 变更办理 puts the certificate with the new name and the new XS seal on the key.</summary>
        public static string ChangeName()
        {
            return Play(() =>
            {
                string name = "江苏更名测试有限公司";
                XsSealOnKey();
                BgSqForm form = FormHarness.Open<BgSqForm>("名称变更");
                JObject package = AgentAndPackage(form);
                FormHarness.Pick(Image("licence"), () => form.ChooseImg("02", "yyzz", "新营业执照", 800));
                FormHarness.Pick(Image("seal"), () => form.ChooseImg("11", "seal1", "公章", 300));
                Await(form, "showKfInfo", () => form.SaveCp(Cp(package), name, name));
                OrderEntity order = NewestOrder("41");
                produced = "order " + order.orderid + " type " + order.ordertype + " status " + order.status + " name " + order.cusname;
                return produced + "; " + Handle(order.orderid);
            });
        }

        /// <summary>签章变更: a paid order with the new seal picture, then 变更办理 changes the certificate and the XS seals on the key.</summary>
        public static string ChangeSeal()
        {
            return Play(() =>
            {
                XsSealOnKey();
                BgSqForm form = FormHarness.Open<BgSqForm>("签章变更");
                JObject package = AgentAndPackage(form);
                FormHarness.Pick(Image("seal"), () => form.ChooseImg("11", "seal1", "公章", 300));
                return PayOrder(form, "42", package, () => form.SaveCp(Cp(package), "", ""), form.SaveFp, form.CreateOrder, form.IsPay) + "; " + Handle(NewestOrder("42").orderid);
            });
        }

        /// <summary>副锁加章: a paid order for a seal without a certificate; 变更办理 goes straight to the XS seal.</summary>
        public static string AddSeals()
        {
            return Play(() =>
            {
                XsSealOnKey();
                BgSqForm form = FormHarness.Open<BgSqForm>("副锁加章");
                JObject package = AgentAndPackage(form);
                FormHarness.Pick(Image("seal"), () => form.ChooseImg("11", "seal1", "公章", 300));
                return PayOrder(form, "12", package, () => form.SaveCp(Cp(package), "", ""), form.SaveFp, form.CreateOrder, form.IsPay) + "; " + Handle(NewestOrder("12").orderid);
            });
        }

        /// <summary>签章变更受理: the agent's details make the order and the certificate is changed on the key at once.</summary>
        public static string AcceptSealChange()
        {
            return Play(() =>
            {
                BgSLForm form = FormHarness.Open<BgSLForm>("签章变更受理");
                Await(form, "setKeyInfo", form.GetKeyInfo);
                IdCard(form.ChooseImg);
                Await(form, "showKfInfo", () => form.SaveJbr(Agent));
                OrderEntity order = NewestOrder("42");
                return "order " + order.orderid + " type " + order.ordertype + " status " + order.status + "; " + Key();
            });
        }

        /// <summary>证书展期: a paid renewal order, then the certificate renewed on the key and its XS seals deferred.</summary>
        public static string RenewCert() => Renew<DeferForm>("证书展期");

        /// <summary>展期申请: the same renewal through DeferApplyForm.</summary>
        public static string ApplyRenewal() => Renew<DeferApplyForm>("展期申请");

        static string Renew<T>(string button) where T : Form
        {
            return Play(() =>
            {
                XsSealOnKey();
                dynamic form = FormHarness.Open<T>(button);
                Await((Form)form, "setKeyInfo", () => form.GetKeyInfo());
                IdCard((a, b, c, d) => form.ChooseImg(a, b, c, d));
                Await((Form)form, "getPackageList", () => form.SaveJbr(Agent));
                JObject package = JArray.Parse((string)form.PackageListStr).Cast<JObject>().First();
                string paid = PayOrder((Form)form, "03", package, () => form.SaveCp(Cp(package)), s => form.SaveFp(s), s => form.CreateOrder(s), () => form.IsPay());
                Await((Form)form, "showSuccess", () => form.DeferCert());
                return paid + "; renewed: status " + NewestOrder("03").status + ", " + Key() + ", " + Seals("JSZY_SealTool.dll");
            });
        }

        /// <summary>签章申请: a paid seal order, then the certificate issued again to the key's end and the seal step.</summary>
        public static string ApplySeal()
        {
            return Play(() =>
            {
                SealApplyForm form = FormHarness.Open<SealApplyForm>("签章申请");
                Await(form, "setKeyInfo", form.GetKeyInfo);
                FormHarness.Pick(Image("seal"), () => form.ChooseImg("11", "seal1", "公章", 300));
                JObject package = AgentAndPackage(form, form.ChooseImg, form.SaveJbr, () => form.PackageListStr);
                string paid = PayOrder(form, "32", package, () => form.SaveCp(Cp(package), "", ""), form.SaveFp, form.CreateOrder, form.IsPay);
                Await(form, "showSuccess", form.DeferCert);
                return paid + "; " + Key();
            });
        }

        /// <summary>MelraTia.exe &lt;setup name&gt;: InstallForm downloads the plug-in of the cached list and starts its installer.</summary>
        public static string Reinstall()
        {
            return Play(() =>
            {
                // The login caches the plug-in list in the background; MelraTia reads it once written.
                string cache = Path.Combine(Application.StartupPath, "Cache", "ZhuShouNewPlugList.txt");
                Wait(() => File.Exists(cache) && File.GetLastWriteTime(cache) >= loggedIn && CacheApi.ZhushouNewPlugList().data != null, "the cached plug-in list");
                ZhushouNewPlugEntity plug = CacheApi.ZhushouNewPlugList().data.First();
                string file = Path.Combine(Application.StartupPath, "chajian", plug.id + "(" + plug.version + ")" + Path.GetExtension(plug.downurl));
                File.Delete(file);
                MelraTia.InstallForm form = new MelraTia.InstallForm(plug.setup);
                form.Show();
                Wait(() => File.Exists(file), "the download of " + plug.downurl);
                Wait(() => form.IsDisposed, "the installer's end");
                return "downloaded " + plug.downurl + " (" + new FileInfo(file).Length + " bytes) to " + Path.GetFileName(file) + ", installer: " + plug.command;
            });
        }

        /// <summary>变更办理 of the order: accepts it (BanLi) and waits for the certificate and seal steps.</summary>
        static string Handle(string orderid)
        {
            BgForm form = FormHarness.Open<BgForm>("变更办理", orderid);
            Wait(() => form.IsDisposed || form.OrderStr != null, "the order's details");
            // The page is read when the seal pictures of the order have loaded beside their names.
            Wait(() => form.IsDisposed || form.Controls.Find("labSeal101", true).All(l => l.Text == "" || l.Text.Contains(",")), "the seal pictures");
            Await(form, "showSuccess", () => form.BanLi("1", ""));
            OrderEntity order = OrderApi.GetOrderDetail(orderid, FormHarness.Config.Access_Token).data;
            return "handled: status " + order.status + ", " + Key() + ", " + Seals("JSZY_SealTool.dll");
        }

        // ---- the page's steps

        static JObject AgentAndPackage(BgSqForm form)
        {
            Await(form, "setKeyInfo", form.GetKeyInfo);
            return AgentAndPackage(form, form.ChooseImg, form.SaveJbr, () => form.PackageListStr);
        }

        static JObject AgentAndPackage(Form form, Action<string, string, string, int> chooseImg, Action<string> saveJbr, Func<string> packages)
        {
            IdCard(chooseImg);
            Await(form, "getPackageList", () => saveJbr(Agent));
            FormHarness.Pick(Image("form"), () => chooseImg("01", "sqd", "申请单", 800));
            return JArray.Parse(packages()).Cast<JObject>().Single();
        }

        static void IdCard(Action<string, string, string, int> chooseImg)
        {
            FormHarness.Pick(Image("front"), () => chooseImg("05", "sfzzm", "身份证正面", 800));
            FormHarness.Pick(Image("back"), () => chooseImg("06", "sfzfm", "身份证反面", 800));
        }

        static string Cp(JObject package) => new JObject { ["itemid"] = (string)package["itemId"], ["packageid"] = package["id"] + "@" + package["year"], ["num"] = "1", ["jine"] = (string)package["price"] }.ToString();

        /// <summary>The invoice, the order with online payment, the payment made by scanning the QR code, and the page's poll.</summary>
        static string PayOrder(Form form, string type, JObject package, Action saveCp, Action<string> saveFp, Action<string> createOrder, Action isPay)
        {
            Await(form, "getFpInfo", saveCp);
            Await(form, "activeStep", () => saveFp(Invoice));
            string qr = Await(form, "showQrCode", () => createOrder("01"));
            string paid = FormHarness.Pay(qr);
            Await(form, "payBack", isPay);
            OrderEntity order = NewestOrder(type);
            return produced = "order " + order.orderid + " type " + order.ordertype + " package " + package["alias"] + " " + order.jine + " paid (" + JObject.Parse(paid)["data"] + ") status " + order.status;
        }

        // ---- the key and the server

        /// <summary>The key holds the XS seals the vendor issued for the certificate's company.</summary>
        static void XsSealOnKey()
        {
            CertificateModel cert = FormHarness.Config.lisCert.First(c => c.UserAge == "签名");
            string pic = Picture(Color.Red);
            RetEntity<object> applied = SealApplyHelper.Apply(new XsSealEntity
            {
                projectname = Project, customername = cert.CusName, receivables = "300", validtime = "12", customerType = "1", paperNum1 = cert.Zjhm,
                sealdata = "1-公章," + pic + "|3-法定代表人章," + pic
            });
            if (applied.code != "200" || SealApplyHelper.Write(applied.data.ToString()).code != "200") throw new InvalidOperationException("XS seal: " + applied.msg);
        }

        internal static OrderEntity NewestOrder(string type)
        {
            return OrderApi.GetWebList(new OrderParamEntity { pageNum = 1, pageSize = 5, orderType = type }, FormHarness.Config.Access_Token).data.OrderByDescending(o => o.orderid).First();
        }

        /// <summary>The signing certificate on the key now (logging in again reads the key).</summary>
        internal static string Key()
        {
            FormHarness.Login();
            CertificateModel cert = FormHarness.Config.lisCert.First(c => c.UserAge == "签名");
            return "key certificate " + cert.SerialNumber + " " + cert.CusName + " to " + cert.NotAfterSystemTime;
        }

        internal static string Seals(string tool)
        {
            return "seals " + string.Join(",", new AlriRo.SealToolHelper(tool).TORNEZA_ReadSealsData("").seallist.Select(s => s.sealname + " to " + s.validend));
        }

        // ---- playing the page

        // What the job has produced so far, reported with the step it stopped at.
        static string produced;
        static DateTime loggedIn;

        static string Play(Func<string> job)
        {
            string result = null;
            produced = null;
            loggedIn = DateTime.Now;
            FormHarness.Login();
            List<string> shown = FormHarness.Run(() =>
            {
                try
                {
                    result = job();
                }
                catch (JobStopped e)
                {
                    result = (produced == null ? "" : produced + "; ") + "stopped: " + e.Message + "; " + Key();
                }
            });
            return result + (shown.Count == 0 ? "" : " [messages: " + string.Join(" / ", shown) + "]");
        }

        class JobStopped : Exception
        {
            public JobStopped(string message) : base(message) { }
        }

        /// <summary>Runs the page's call and waits for the form's answer to fn; returns its argument text.</summary>
        static string Await(Form form, string fn, Action call)
        {
            int seen = Mono.WebKit.ScriptLog.Calls.Count;
            call();
            Mono.WebKit.ScriptCall answer = null;
            Wait(() => (answer = Mono.WebKit.ScriptLog.Calls.Skip(seen).FirstOrDefault(c => c.Function == fn)) != null || form.IsDisposed, fn);
            if (answer == null) throw new JobStopped(form.GetType().Name + " closed before " + fn);
            return answer.Arguments;
        }

        static void Wait(Func<bool> done, string what)
        {
            if (!FormHarness.Until(done)) throw new JobStopped("no " + what);
        }

        /// <summary>A small picture of the given kind in the temp folder.</summary>
        static string Image(string kind)
        {
            string file = Path.Combine(Path.GetTempPath(), "formjob-" + kind + ".jpg");
            using (Bitmap bitmap = Draw(Color.Red))
                bitmap.Save(file, ImageFormat.Jpeg);
            return file;
        }

        static Bitmap Draw(Color color)
        {
            Bitmap bitmap = new Bitmap(120, 120);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.DrawEllipse(new Pen(color, 4), 8, 8, 104, 104);
            }
            return bitmap;
        }

        static string Picture(Color color)
        {
            using (Bitmap bitmap = Draw(color))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Gif);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
