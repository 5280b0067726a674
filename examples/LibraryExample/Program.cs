using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ElvaRio;
using ICSharpCode.SharpZipLib.Zip;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MitaVo;
using SyreRen.File;

namespace LibraryExample
{
    /// <summary>
    /// Runs each library job once that no program start reaches. The export asks for a file name
    /// in a save dialog: a timer plays the user and types one.
    /// </summary>
    internal static class Program
    {
        static readonly string dir = Path.Combine(Path.GetTempPath(), "LibraryExample");

        [STAThread]
        private static void Main()
        {
            // A run's output from before would make the export's save dialog ask to overwrite it.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            Timer user = new Timer { Interval = 300 };
            user.Tick += (s, e) => Answer();
            user.Start();
            System.Windows.Forms.Form host = new System.Windows.Forms.Form();
            host.Shown += (s, e) => { Run(); host.Close(); };
            Application.Run(host);
        }

        private static void Run()
        {
            string zip = Path.Combine(dir, "share.zip");
            using (ZipOutputStream zo = new ZipOutputStream(System.IO.File.Create(zip)))
            {
                zo.PutNextEntry(new ZipEntry("bid.txt"));
                byte[] text = System.Text.Encoding.UTF8.GetBytes("投标文件 bid file");
                zo.Write(text, 0, text.Length);
            }
            Show("zip decompressed", ZipHelper.Decompress(zip, Path.Combine(dir, "unzipped")) + " " + System.IO.File.ReadAllText(Path.Combine(dir, "unzipped", "bid.txt")));

            string token = LoginApi.TelLogin("13800000001", "Test@123456").data.access_token;
            OrderParamEntity page = new OrderParamEntity { pageNum = 1, pageSize = 20 };
            OrderEntity order = OrderApi.AddOrder(new OrderEntity { itemid = "1", packageid = "12", cusname = "江苏测试科技有限公司", custype = "01", ordertype = "01", jine = "300", needfp = "1" }, token).data;
            List<OrderEntity> orders = OrderApi.GetExcelList(page, token).data;
            DataTable table = OrderApi.ListToDt(orders.Where(o => o.custype != null).ToList(), token);
            ExcelHelper.ExportDataToExcel(table, "订单");
            Show("orders exported", table.Rows.Count + " rows to " + Path.Combine(dir, "订单.xlsx"));

            string form = Path.Combine(dir, "form.pdf"), filled = Path.Combine(dir, "filled.pdf");
            using (FileStream fs = new FileStream(form, FileMode.Create))
            {
                Document doc = new Document(PageSize.A4);
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new Paragraph("Application form"));
                writer.AddAnnotation(new TextField(writer, new iTextSharp.text.Rectangle(100, 700, 400, 730), "cusname").GetTextField());
                doc.Close();
            }
            PdfHelper.PutText(form, filled, new Dictionary<string, string> { { "cusname", "江苏测试科技有限公司" } });
            PdfHelper.ConvertAllPDF2Images(filled, dir + Path.DirectorySeparatorChar, "page", ImageFormat.Png, PdfHelper.Definition.Two);
            Show("PDF filled and rendered", string.Join(", ", Directory.GetFiles(dir, "page*.Png").Select(Path.GetFileName)));

            Bitmap qr = QrCodeHelper.GenByZXingNet("http://127.0.0.1:18765/dev-api/jshr/order/pay/confirm/1");
            Show("QR code read back", new ZXing.BarcodeReader().Decode(qr).Text);

            RetEntity<IList<UserEntity>> users = UserApi.GetUserList(new UserQueryEntity { pageNum = 1, pageSize = 20 }, token);
            Show("registered users", string.Join(", ", users.data.Select(u => u.UserName + " " + u.orderNum + " orders")));
            FpApi.AddFp(order.orderid, token);
            YwFpEntity fp = OrderApi.GetFpList(new YwFpEntity { orderid = order.orderid }, token).data[0];
            FpApi.ExecuteFpAction(fp, 4, token);
            Show("invoice issued", OrderApi.GetFpList(new YwFpEntity { orderid = order.orderid }, token).data[0].fpHm);
            YwApi.AddXsYw(new YwEntity { ywid = "yw" + order.orderid, orderId = order.orderid, ywType = "01", status = "1" }, token);
            ReturnApi.ApplyReturn(new ReturnEntity { orderYwId = "yw" + order.orderid, type = "1", money = "300", reason = "01" }, token);
            Show("refunds", string.Join(", ", ReturnApi.GetList(page, token).data.Select(r => r.cusname + " " + r.money + " (" + r.itemName + ")")));
        }

        /// <summary>Types the export's file name into the save dialog and answers "no" to opening it.</summary>
        private static void Answer()
        {
            foreach (System.Windows.Forms.Form f in Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
            {
                FileDialog dialog = f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(x => x.GetValue(f)).OfType<FileDialog>().FirstOrDefault();
                if (dialog != null)
                {
                    Func<string, object> part = n => typeof(FileDialog).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                    ((ComboBox)part("fileNameComboBox")).Text = Path.Combine(dir, "订单.xlsx");
                    ((Button)part("openSaveButton")).PerformClick();
                }
                else if (f.GetType().Name.Contains("MessageBox"))
                    f.Close();
            }
        }

        private static void Show(string job, object result)
        {
            Console.WriteLine(job + ": " + result);
        }
    }
}
