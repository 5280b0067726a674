using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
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
            return Play(() =>
            {
                int mark = ScriptLog.Calls.Count;
                ApplyDwForm form = FormHarness.Open<ApplyDwForm>("单位新办");
                Wait(() => form.PackageListStr != null && form.PaymentAccountListStr != "");
                FormHarness.Pick(Image("sfzzm"), () => form.ChooseImg("05", "imgSfzzm", "身份证人像面", 800));
                FormHarness.Pick(Image("sfzfm"), () => form.ChooseImg("06", "imgSfzfm", "身份证国徽面", 800));
                form.SaveJbr(JsonConvert.SerializeObject(new { jbrName = "张测试", jbrCardNo = "320102199001011234", jbrEmail = "zhang@example.com" }));
                FormHarness.Pick(Image("yyzz"), () => form.ChooseImg("02", "imgYyzz", "营业执照", 800));
                form.SaveDw(JsonConvert.SerializeObject(new { cusname = "南京表单测试有限公司", cuszjlx = "38_N", cuszjhm = "91320100MA1FRM001X" }));
                FormHarness.Pick(Image("sqd"), () => form.ChooseImg("01", "imgSqd", "申请单", 800));
                JObject package = JArray.Parse(form.PackageListStr).Cast<JObject>().Last();
                form.SaveCp(JsonConvert.SerializeObject(new { packageid = package["id"] + "@" + package["year"], num = "1", jine = (string)package["price"] }));
                form.SaveFp(JsonConvert.SerializeObject(new { needfp = "0", sendLx = "0" }));
                form.CreateOrder("01");
                string paid = FormHarness.Pay(Await("showQrCode", mark).Arguments);
                form.IsPay();
                Await("payBack", mark);
                form.CloseForm();
                return Describe(Order(form).orderid) + ", paid " + paid;
            });
        }

        /// <summary>个人新办: applicant, documents, package, invoice and post, order paid by transfer (voucher).</summary>
        public static string NewPersonalCA()
        {
            return Play(() =>
            {
                int mark = ScriptLog.Calls.Count;
                ApplyGrForm form = FormHarness.Open<ApplyGrForm>("个人新办");
                Wait(() => form.ItemStr != null && form.PaymentAccountListStr != "");
                FormHarness.Pick(Image("sfzzm"), () => form.ChooseImg("05", "imgSfzzm", "身份证人像面", 800));
                FormHarness.Pick(Image("sfzfm"), () => form.ChooseImg("06", "imgSfzfm", "身份证国徽面", 800));
                form.SaveJbr(JsonConvert.SerializeObject(new { jbrName = "李个人", jbrCardNo = "320102198505054321", jbrEmail = "li@example.com" }));
                FormHarness.Pick(Image("sqd"), () => form.ChooseImg("01", "imgSqd", "申请单", 800));
                JObject package = JArray.Parse(form.PackageListStr).Cast<JObject>().First();
                form.SaveCp(JsonConvert.SerializeObject(new { packageid = package["id"] + "@" + package["year"], num = "1", jine = (string)package["price"] }));
                form.SaveFp(JsonConvert.SerializeObject(new { needfp = "1", gmfMc = "李个人", gmfNssbh = "320102198505054321", gmfDzyx = "li@example.com", sendLx = "1", sendAddres = "南京市玄武区测试路1号" }));
                form.GetTransferPay();
                string transfer = Await("showTransfer", mark).Arguments;
                FormHarness.Pick(Image("zzpz"), () => form.ChooseImg("31", "imgZzpz", "转账凭证", 800));
                form.CreateOrder("09");
                Await("showkf", mark);
                form.CloseForm();
                return Describe(Order(form).orderid) + ", transfer to " + transfer;
            });
        }

        /// <summary>订单办理: the operator approves the paid order of 单位新办; its certificate is issued into a new key.</summary>
        public static string ApproveAndIssue()
        {
            string applied = NewUnitCA();
            return Play(() => Issue(applied.Split(' ')[1]));
        }

        /// <summary>订单办理 of a paid certificate and seal order with the company seal's picture: the certificate and the XS seal go into a new key.</summary>
        public static string ApproveAndIssueWithSeal()
        {
            return Play(() =>
            {
                string token = FormHarness.Config.Access_Token;
                MitaVo.FileEntity seal = ElvaRio.FileApi.UpLoad(Image("seal"), token).data;
                return Issue(ElvaRio.OrderApi.AddOrder(new MitaVo.OrderEntity
                {
                    itemid = "1", packageid = "11", year = "1", num = "1", jine = "500", custype = "01", ordertype = "01", status = "4", sendLx = "2",
                    cusname = "南京签章测试有限公司", cuszjlx = "38_N", cuszjhm = "91320100MA1QZ0001X", jbrName = "张测试", jbrEmail = "zhang@example.com",
                    jbrTelphone = "13800000001", orderFiles = new List<MitaVo.OrderFileEntity> { new MitaVo.OrderFileEntity { fileType = "11", filePath = seal.FilePath } }
                }, token).data.orderid);
            });
        }

        /// <summary>Opens the order in 订单办理 and accepts it with a new key in place; what the order and the key hold after.</summary>
        static string Issue(string orderid)
        {
            int mark = ScriptLog.Calls.Count;
            string key = Environment.GetEnvironmentVariable("SOFTTOKEN_DIR"), newKey = NewKey(key);
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", newKey);
            try
            {
                ApplyForm form = FormHarness.Open<ApplyForm>("订单办理", orderid);
                Wait(() => form.OrderStr != null);
                form.BanLi("1", "");
                Await("showSuccess", mark);
                IEnumerable<string> certs = SyreRen.Cert.OneCertHelper.GeCerttList(FormHarness.Config.lisCsp).data.Select(c => c.SerialNumber + " " + c.CertType + " " + c.Subject);
                IEnumerable<string> seals = new AlriRo.SealToolHelper("JSZY_SealTool.dll").TORNEZA_ReadSealsData("").seallist.Select(x => x.sealname + " to " + x.validend);
                form.CloseForm();
                return Describe(orderid) + ", key " + File.ReadAllText(Path.Combine(newKey, "serial.txt")) + " holds " + string.Join("; ", certs) + "; seals: " + string.Join(", ", seals);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", key);
                Directory.Delete(newKey, true);
            }
        }

        /// <summary>退回订单重新提交: the operator returns an order (订单办理), the user resubmits it with new documents and name.</summary>
        public static string ResubmitReturned()
        {
            return Play(() =>
            {
                string token = FormHarness.Config.Access_Token;
                string orderid = ElvaRio.OrderApi.AddOrder(new MitaVo.OrderEntity { itemid = "1", packageid = "12", year = "1", num = "1", jine = "300", custype = "01", ordertype = "01",
                    status = "4", cusname = "南京退回测试有限公司", cuszjlx = "38_N", cuszjhm = "91320100MA1TH0001X" }, token).data.orderid;
                ApplyForm apply = FormHarness.Open<ApplyForm>("订单办理", orderid);
                Wait(() => apply.OrderStr != null);
                apply.BanLi("0", "营业执照不清晰，名称有误");
                Wait(() => apply.IsDisposed);
                string returned = ElvaRio.OrderApi.GetOrderDetail(orderid, token).data.bz;
                CxTjForm form = FormHarness.Open<CxTjForm>("退回订单重新提交", orderid);
                Wait(() => form.OrderStr != null);
                FormHarness.Pick(Image("sqd"), () => form.ChooseImg("01", "imgSqd", "申请单", 800));
                FormHarness.Pick(Image("yyzz"), () => form.ChooseImg("02", "imgYyzz", "营业执照", 800));
                form.Tj(JsonConvert.SerializeObject(new { needfp = "0" }), "南京退回测试科技有限公司", "南京退回测试科技有限公司");
                Wait(() => form.IsDisposed);
                return "returned (" + returned + "), resubmitted " + Describe(orderid) + ", dialog " + form.DialogResult;
            });
        }

        /// <summary>驱动检测: the drivers the key needs that are missing or outdated, each downloaded and installed.</summary>
        public static string DriverCheck()
        {
            return Play(() =>
            {
                int mark = ScriptLog.Calls.Count;
                JianCeForm form = FormHarness.Open<JianCeForm>("驱动检测");
                List<string> missing = JsonConvert.DeserializeObject<List<string>>(form.LisCodes);
                foreach (string code in missing)
                {
                    form.InstallFile(code);
                    if (ScriptLog.Calls.Skip(mark).All(c => c.Function != "showNormalInfo"))
                        form.InstallFile(JsonConvert.DeserializeObject<string>(Await("installFile", mark).Arguments));
                    Await("showNormalInfo", mark);
                }
                form.CloseForm();
                return "missing drivers " + form.LisCodes + (missing.Count == 0 ? ", nothing to install" : ", installed: " + string.Join(" ", ScriptLog.Calls.Skip(mark)));
            });
        }

        /// <summary>其他CA换锁: the key's certificate read through the other CAs' interface, an order for a new one, paid, issued into the key.</summary>
        public static string KeyOfOtherCA()
        {
            return Play(() =>
            {
                int mark = ScriptLog.Calls.Count;
                HSForm form = FormHarness.Open<HSForm>("其他CA换锁");
                string drivers = form.LisCodes;
                form.GetKeyInfo();
                Await("setKeyInfo", mark);
                MitaVo.OrderEntity old = Order(form);
                string key = old.oldkeyno + " with " + old.oldcetno + " (" + old.oldcusname + ", " + old.freemonth + " months left)";
                FormHarness.Pick(Image("sfzzm"), () => form.ChooseImg("05", "imgSfzzm", "身份证人像面", 800));
                FormHarness.Pick(Image("sfzfm"), () => form.ChooseImg("06", "imgSfzfm", "身份证国徽面", 800));
                form.SaveJbr(JsonConvert.SerializeObject(new { jbrName = "张测试", jbrCardNo = "320102199001011234", jbrEmail = "zhang@example.com" }));
                Await("getPackageList", mark);
                FormHarness.Pick(Image("sqd"), () => form.ChooseImg("01", "imgSqd", "申请单", 800));
                JObject package = JArray.Parse(form.PackageListStr).Cast<JObject>().First();
                form.SaveCp(JsonConvert.SerializeObject(new { packageid = package["id"] + "@" + package["year"], num = "1", jine = (string)package["price"] }), "", "");
                form.SaveFp(JsonConvert.SerializeObject(new { needfp = "0", sendLx = "0" }));
                form.CreateOrder("01");
                FormHarness.Pay(Await("showQrCode", mark).Arguments);
                form.IsPay();
                Await("payBack", mark);
                form.DeferCert();
                Await("showSuccess", mark);
                IEnumerable<string> certs = SyreRen.Cert.OneCertHelper.GeCerttList(FormHarness.Config.lisCsp).data.Select(c => c.SerialNumber + " " + c.CertType + " " + c.Subject);
                form.CloseForm();
                return "drivers missing " + drivers + ", key " + key + "; " + Describe(Order(form).orderid) + ", key holds " + string.Join("; ", certs);
            });
        }

        /// <summary>A new key as it comes from the maker: the device files of the key in use, its own number, nothing on it.</summary>
        static string NewKey(string key)
        {
            string dir = Path.Combine(Path.GetTempPath(), "newkey-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in new[] { "pin.txt", "provider.txt", "usb.txt" }) File.Copy(Path.Combine(key, f), Path.Combine(dir, f));
            File.WriteAllText(Path.Combine(dir, "serial.txt"), "JS" + DateTime.Now.ToString("yyMMddHHmmss"));
            return dir;
        }

        /// <summary>The order as the server holds it.</summary>
        static string Describe(string orderid)
        {
            MitaVo.OrderEntity order = ElvaRio.OrderApi.GetOrderDetail(orderid, FormHarness.Config.Access_Token).data;
            return "order " + orderid + " (" + order.cusname + " " + order.cuszjlx + " " + order.cuszjhm + ", package " + order.packageid + ", " + order.jine + ", pay " + order.payType
                + ", files " + string.Join(",", (order.orderFiles ?? new List<MitaVo.OrderFileEntity>()).Select(f => f.fileType).OrderBy(t => t)) + ") status " + order.status;
        }

        /// <summary>Plays job through the harness: what it produced, or where it stopped, and the messages shown.</summary>
        static string Play(Func<string> job)
        {
            string result = null;
            List<string> shown = FormHarness.Run(() =>
            {
                try { result = job(); }
                catch (InvalidOperationException e) { result = "stopped: " + e.Message; }
            });
            return result + (shown.Count > 0 ? " [messages: " + string.Join(" | ", shown) + "]" : "");
        }

        /// <summary>The order the form made (its field orderEntity).</summary>
        static MitaVo.OrderEntity Order(Form form)
        {
            return (MitaVo.OrderEntity)form.GetType().GetField("orderEntity", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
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

        /// <summary>Waits (pumping the window messages) for the form's call of fn to its page after mark.</summary>
        static ScriptCall Await(string fn, int mark)
        {
            ScriptCall call = null;
            Wait(() => (call = ScriptLog.Calls.Skip(mark).LastOrDefault(c => c.Function == fn)) != null);
            return call;
        }

        /// <summary>Pumps the window messages until done, or throws when the job's forms are closed or after a minute.</summary>
        static void Wait(Func<bool> done)
        {
            bool open = true;
            if (!FormHarness.Until(() => done() || !(open = Application.OpenForms.Cast<Form>().Any(f => f.Name != "HomeForm"))) || !open)
                throw new InvalidOperationException("the form stopped; its page calls: " + string.Join(" ", ScriptLog.Calls.Select(c => c.Function)));
        }
    }
}
