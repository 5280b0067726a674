using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Mono.WebKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraVio.Ywbl;
using Security.Tests;

namespace Security.FormJobs
{
    /// <summary>
    /// New certificates and orders: new unit and personal CA, approving and issuing an order,
    /// resubmitting a returned order, the driver check and the keys of other CAs.
    /// </summary>
    public static class ApplyJobs
    {
        /// <summary>单位新办: agent, unit, documents, package, invoice, order, payment QR, paid status.</summary>
        public static string NewUnitCA()
        {
            string result = null;
            FormHarness.Run(() =>
            {
                int mark = ScriptLog.Calls.Count;
                ApplyDwForm form = FormHarness.Open<ApplyDwForm>("单位新办");
                Wait(() => form.PackageListStr != null && form.PaymentAccountListStr != "");
                Choose(() => form.ChooseImg("05", "imgSfzzm", "身份证人像面", 800), Image("sfzzm"));
                Choose(() => form.ChooseImg("06", "imgSfzfm", "身份证国徽面", 800), Image("sfzfm"));
                form.SaveJbr(JsonConvert.SerializeObject(new { jbrName = "张测试", jbrCardNo = "320102199001011234", jbrEmail = "zhang@example.com" }));
                Choose(() => form.ChooseImg("02", "imgYyzz", "营业执照", 800), Image("yyzz"));
                form.SaveDw(JsonConvert.SerializeObject(new { cusname = "南京表单测试有限公司", cuszjlx = "38_N", cuszjhm = "91320100MA1FRM001X" }));
                Choose(() => form.ChooseImg("01", "imgSqd", "申请单", 800), Image("sqd"));
                JObject package = JArray.Parse(form.PackageListStr).Cast<JObject>().Last();
                form.SaveCp(JsonConvert.SerializeObject(new { packageid = package["id"] + "@" + package["year"], num = "1", jine = (string)package["price"] }));
                form.SaveFp(JsonConvert.SerializeObject(new { needfp = "0", sendLx = "0" }));
                form.CreateOrder("01");
                string payText = Pay(Await("showQrCode", mark));
                form.IsPay();
                Await("payBack", mark);
                form.CloseForm();
                result = Describe(Order(form).orderid) + ", QR " + payText;
            }).ForEach(m => Console.WriteLine("  [message] " + m));
            return result;
        }

        /// <summary>个人新办: applicant, documents, package, invoice and post, order paid by transfer (voucher).</summary>
        public static string NewPersonalCA()
        {
            string result = null;
            FormHarness.Run(() =>
            {
                int mark = ScriptLog.Calls.Count;
                ApplyGrForm form = FormHarness.Open<ApplyGrForm>("个人新办");
                Wait(() => form.ItemStr != null && form.PaymentAccountListStr != "");
                Choose(() => form.ChooseImg("05", "imgSfzzm", "身份证人像面", 800), Image("sfzzm"));
                Choose(() => form.ChooseImg("06", "imgSfzfm", "身份证国徽面", 800), Image("sfzfm"));
                form.SaveJbr(JsonConvert.SerializeObject(new { jbrName = "李个人", jbrCardNo = "320102198505054321", jbrEmail = "li@example.com" }));
                Choose(() => form.ChooseImg("01", "imgSqd", "申请单", 800), Image("sqd"));
                JObject package = JArray.Parse(form.PackageListStr).Cast<JObject>().First();
                form.SaveCp(JsonConvert.SerializeObject(new { packageid = package["id"] + "@" + package["year"], num = "1", jine = (string)package["price"] }));
                form.SaveFp(JsonConvert.SerializeObject(new { needfp = "1", gmfMc = "李个人", gmfNssbh = "320102198505054321", gmfDzyx = "li@example.com", sendLx = "1", sendAddres = "南京市玄武区测试路1号" }));
                form.GetTransferPay();
                string transfer = Await("showTransfer", mark).Arguments;
                Choose(() => form.ChooseImg("31", "imgZzpz", "转账凭证", 800), Image("zzpz"));
                form.CreateOrder("09");
                Await("showkf", mark);
                form.CloseForm();
                result = Describe(Order(form).orderid) + ", transfer to " + transfer;
            }).ForEach(m => Console.WriteLine("  [message] " + m));
            return result;
        }

        /// <summary>The order as the server holds it.</summary>
        static string Describe(string orderid)
        {
            MitaVo.OrderEntity order = ElvaRio.OrderApi.GetOrderDetail(orderid, FormHarness.Config.Access_Token).data;
            return "order " + orderid + " (" + order.cusname + " " + order.cuszjlx + " " + order.cuszjhm + ", package " + order.packageid + ", " + order.jine + ", pay " + order.payType
                + ", files " + string.Join(",", order.orderFiles.Select(f => f.fileType).OrderBy(t => t)) + ") status " + order.status;
        }

        /// <summary>The order the form made (its field orderEntity).</summary>
        static MitaVo.OrderEntity Order(Form form)
        {
            return (MitaVo.OrderEntity)form.GetType().GetField("orderEntity", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>Reads the payment text from the QR code shown and confirms the payment, as the payment provider does.</summary>
        static string Pay(ScriptCall showQrCode)
        {
            string data = showQrCode.Arguments.Trim('"');
            using (Bitmap bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(data.Substring(data.IndexOf(',') + 1)))))
            {
                string text = new ZXing.BarcodeReader().Decode(bitmap).Text;
                using (WebClient web = new WebClient())
                    web.UploadString(text, "POST", "");
                return text;
            }
        }

        /// <summary>A small picture standing for a scanned document.</summary>
        static string Image(string name)
        {
            string file = Path.Combine(Path.GetTempPath(), name + ".jpg");
            using (Bitmap bitmap = new Bitmap(60, 40))
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.SteelBlue);
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            return file;
        }

        /// <summary>Runs choose and answers the file dialog it opens with file (its path typed in, Open pressed).</summary>
        static void Choose(Action choose, string file)
        {
            Type dialogForm = typeof(CommonDialog).GetNestedType("DialogForm", BindingFlags.NonPublic);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(dialogForm.IsInstanceOfType);
                    if (dialog == null) return;
                    timer.Stop();
                    object owner = dialogForm.GetField("owner", flags).GetValue(dialog);
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", flags).GetValue(owner)).Text = file;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", flags).GetValue(owner)).PerformClick();
                };
                timer.Start();
                choose();
            }
        }

        /// <summary>Waits (pumping the window messages) for the form's call of fn to its page after mark.</summary>
        static ScriptCall Await(string fn, int mark)
        {
            ScriptCall call = null;
            Wait(() => (call = ScriptLog.Calls.Skip(mark).LastOrDefault(c => c.Function == fn)) != null);
            return call;
        }

        static void Wait(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException("the form did not get there; page calls: " + string.Join(" ", ScriptLog.Calls.Select(c => c.Function)));
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
