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
using PriraVio.Ywbl;
using Security.Tests;

namespace Security.FormJobs
{
    /// <summary>
    /// Reissue jobs played from HomeForm: a certificate (BBCertSqForm, then BBCertForm with the order),
    /// the seals (BBSealSqForm, then BBSealForm with the order) and the seal repair (BBSeal2Form).
    /// </summary>
    public static class ReissueJobs
    {
        static string Token => FormHarness.Config.Access_Token;

        /// <summary>A scan of our own (the application form, the ID card sides) as the user picks it.</summary>
        static string Scan()
        {
            string path = Path.Combine(Path.GetTempPath(), "scan.jpg");
            using (Bitmap bitmap = new Bitmap(320, 200))
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.White);
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        /// <summary>Waits for the form's page, then plays it: calls made after this point are the job's.</summary>
        static int Loaded(Form form)
        {
            WebBrowser page = Controls(form).OfType<WebBrowser>().First();
            FormHarness.Until(() => form.IsDisposed || page.Document != null);
            return Mono.WebKit.ScriptLog.Calls.Count;
        }

        static IEnumerable<Control> Controls(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        /// <summary>Whether the form called fn on its page since mark (or closed itself).</summary>
        static bool Called(Form form, string fn, int mark) => form.IsDisposed || Mono.WebKit.ScriptLog.Calls.Skip(mark).Any(c => c.Function == fn);

        /// <summary>The application form and the ID card sides, as the user picks them on the page.</summary>
        static void Documents(Action<string, string, string, int> chooseImg)
        {
            string scan = Scan();
            foreach (string code in new[] { "01", "05", "06" })
                FormHarness.Pick(scan, () => chooseImg(code, "img" + code, "资料", 800));
        }

        /// <summary>The applicant's details as the page sends them.</summary>
        static readonly string Jbr = JsonConvert.SerializeObject(new OrderEntity { jbrName = "张测试", jbrCardNo = "11010519491231002X", jbrEmail = "test@example.com" });

        const string Project = "江苏省公共资源交易", Holder = "江苏测试科技有限公司";

        /// <summary>The key's XS seals (a company seal and the legal representative's), applied for the holder and written to the key.</summary>
        internal static void XsSealsOnKey()
        {
            string pic;
            using (Bitmap bitmap = new Bitmap(120, 120))
            using (MemoryStream png = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.DrawEllipse(new Pen(Color.Red, 4), 4, 4, 110, 110);
                bitmap.Save(png, ImageFormat.Png);
                pic = Convert.ToBase64String(png.ToArray());
            }
            RetEntity<object> applied = SyreRen.BrabeNix.SealApplyHelper.Apply(new XsSealEntity { projectname = Project, customername = Holder, receivables = "300", validtime = "12",
                customerType = "1", paperNum1 = "91320100MA17E570XJ", sealdata = "1-公章," + pic + "|2-法定代表人章," + pic });
            SyreRen.BrabeNix.SealApplyHelper.Write(applied.data.ToString());
        }

        /// <summary>The XS seals on the key.</summary>
        static List<AlriRo.SealItemModel> XsSeals() => new AlriRo.SealToolHelper("JSZY_SealTool.dll").TORNEZA_ReadSealsData("").seallist;

        static string Describe(List<AlriRo.SealItemModel> seals, List<AlriRo.SealItemModel> before) =>
            string.Join(", ", seals.Select(s => s.sealname + " to " + s.validend + (before.Any(b => b.sealpic == s.sealpic) ? "" : " (new picture)")));

        static OrderEntity NewestOrder(string ordertype) =>
            OrderApi.GetWebList(new OrderParamEntity { pageNum = 1, pageSize = 1, orderType = ordertype }, Token).data.FirstOrDefault();

        /// <summary>The reissue application on the form of button: the key read, the documents, the applicant, the package; the order is made.</summary>
        static List<string> Apply<T>(string button) where T : Form
        {
            return FormHarness.Run(() =>
            {
                T form = FormHarness.Open<T>(button);
                dynamic page = form;
                int mark = Loaded(form);
                page.GetKeyInfo();
                FormHarness.Until(() => Called(form, "setKeyInfo", mark));
                Documents((code, name, title, size) => page.ChooseImg(code, name, title, size));
                page.SaveJbr(Jbr);
                page.GetPackageList();
                page.SaveCp(JsonConvert.SerializeObject(new OrderEntity { bz = button, sendLx = "2" }));
                FormHarness.Until(() => Called(form, "showKfInfo", mark));
                page.CloseForm();
            });
        }

        /// <summary>Certificate reissue: the order from BBCertSqForm, then BBCertForm with it puts a new certificate into the token.</summary>
        public static string CertReissue()
        {
            string before = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("SOFTTOKEN_DIR"), "sign_cert.pem"));
            List<string> shown = Apply<BBCertSqForm>("证书补办");
            // A key holding seals of a project outside BGWords gets an order of type 43.
            OrderEntity order = new[] { "21", "43" }.Select(NewestOrder).Where(o => o != null).OrderByDescending(o => o.orderid).FirstOrDefault();
            if (order == null) return "no order; messages: " + string.Join(" | ", shown);
            shown.AddRange(FormHarness.Run(() =>
            {
                BBCertForm bl = FormHarness.Open<BBCertForm>("证书补办办理", order.orderid);
                if (bl == null) return;
                FormHarness.Until(() => bl.IsDisposed || bl.OrderStr != null);
                int mark = Loaded(bl);
                if (bl.IsDisposed) return;
                bl.BanLi("1", "");
                FormHarness.Until(() => Called(bl, "showSuccess", mark));
                bl.CloseForm();
            }));
            order = OrderApi.GetOrderDetail(order.orderid, Token).data;
            YwEntity yw = YwApi.GetNewestYw(order.orderid, Token).data;
            string after = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("SOFTTOKEN_DIR"), "sign_cert.pem"));
            return "order " + order.orderid + " type " + order.ordertype + " status " + order.status + ", business status " + yw?.status
                + ", token certificate " + (after == before ? "unchanged" : "replaced") + "; messages: " + string.Join(" | ", shown);
        }
    
        /// <summary>Seal repair: BBSeal2Form reads the key's XS seals, previews them cut and reissues them to the key with a new order.</summary>
        public static string SealRepair()
        {
            XsSealsOnKey();
            List<AlriRo.SealItemModel> before = XsSeals();
            List<string> shown = FormHarness.Run(() =>
            {
                BBSeal2Form form = FormHarness.Open<BBSeal2Form>("签章修复");
                int mark = Loaded(form);
                form.GetKeyInfo();
                FormHarness.Until(() => Called(form, "setKeyInfo", mark));
                Documents(form.ChooseImg);
                form.YuLan();
                FormHarness.Until(() => Called(form, "showPreview", mark));
                form.SaveJbr(Jbr);
                FormHarness.Until(() => form.IsDisposed);
            });
            OrderEntity order = NewestOrder("22");
            YwEntity yw = order == null ? null : YwApi.GetNewestYw(order.orderid, Token).data;
            return "order " + order?.orderid + " type " + order?.ordertype + " status " + order?.status + ", business " + yw?.ywlx + " status " + yw?.status
                + ", seals on the key: " + Describe(XsSeals(), before) + "; messages: " + string.Join(" | ", shown);
        }
    
        /// <summary>
        /// Seal reissue: the key's XS seals and their business record, the order from BBSealSqForm, then BBSealForm
        /// with it reissues the seals to the key.
        /// </summary>
        public static string SealReissue()
        {
            XsSealsOnKey();
            YwApi.AddXsYw(new YwEntity { ywid = Guid.NewGuid().ToString("N"), keyno = FormHarness.Config.lisCert[0].DeviceSN, ywType = "02", ywlx = "01", status = "1" }, Token);
            List<AlriRo.SealItemModel> before = XsSeals();
            // The seals are lost from the key; the reissue brings them back.
            foreach (string file in Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("SOFTTOKEN_DIR"), "seals"), "XS_*.json")) File.Delete(file);
            int lost = XsSeals().Count;
            List<string> shown = Apply<BBSealSqForm>("签章补办");
            OrderEntity order = NewestOrder("22");
            if (order == null) return "no order; messages: " + string.Join(" | ", shown);
            // The back office's review names the old seal's business by its success time (nothing in the program fills it).
            string success = SyreRen.BrabeNix.SealApplyHelper.SearchBuBan(Project, Holder).data.Last(b => b.keysn == order.oldkeyno).successtime;
            OrderApi.ShOrder(new OrderEntity { orderid = order.orderid, oldsealsdate = success }, Token);
            shown.AddRange(FormHarness.Run(() =>
            {
                BBSealForm bl = FormHarness.Open<BBSealForm>("签章补办办理", order.orderid);
                if (bl == null) return;
                FormHarness.Until(() => bl.IsDisposed || bl.OrderStr != null);
                Loaded(bl);
                if (bl.IsDisposed) return;
                bl.BanLi("1", "");
                FormHarness.Until(() => bl.IsDisposed);
            }));
            order = OrderApi.GetOrderDetail(order.orderid, Token).data;
            YwEntity yw = YwApi.GetNewestYw(order.orderid, Token).data;
            return "order " + order.orderid + " type " + order.ordertype + " status " + order.status + ", business " + yw?.ywType + " status " + yw?.status
                + ", seals on the key: " + lost + " before, now " + Describe(XsSeals(), before) + "; messages: " + string.Join(" | ", shown);
        }
    }
}
