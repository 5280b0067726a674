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
using iTextSharp.text.pdf;
using MitaVo;
using SyreRen.File;
using Xunit;

namespace Security.Tests
{
    public class LibraryTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "LibraryTests-" + Guid.NewGuid().ToString("N"));

        public LibraryTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>A PDF form of two pages with the text field "cusname" on the first.</summary>
        string Form()
        {
            string file = Path.Combine(dir, "form.pdf");
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                iTextSharp.text.Document doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new iTextSharp.text.Paragraph("Form"));
                writer.AddAnnotation(new TextField(writer, new iTextSharp.text.Rectangle(100, 700, 400, 730), "cusname").GetTextField());
                doc.NewPage();
                doc.Add(new iTextSharp.text.Paragraph("Page 2"));
                doc.Close();
            }
            return file;
        }

        [Fact]
        public void ZipIsMadeAndReadBack()
        {
            byte[] data = new byte[200000];
            new Random(1).NextBytes(data);
            string zip = Path.Combine(dir, "a.zip");
            using (ZipOutputStream zo = new ZipOutputStream(File.Create(zip)))
            {
                zo.PutNextEntry(new ZipEntry("sub/a.bin"));
                zo.Write(data, 0, data.Length);
            }
            Assert.True(ZipHelper.Decompress(zip, Path.Combine(dir, "out")));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "out", "sub", "a.bin")));
        }

        [Fact]
        public void ExcelSheetIsWrittenAndRead()
        {
            DataTable table = new DataTable();
            table.Columns.Add("用户名称");
            table.Columns.Add("付款金额");
            table.Rows.Add("江苏测试科技有限公司", "300.5");
            string file = Path.Combine(dir, "orders.xlsx");
            // Plays the user: types the file name into the save dialog, then declines to open the file.
            System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 200 };
            user.Tick += (s, e) =>
            {
                foreach (System.Windows.Forms.Form f in Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                {
                    FileDialog dialog = f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(x => x.GetValue(f)).OfType<FileDialog>().FirstOrDefault();
                    Func<string, object> part = n => typeof(FileDialog).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                    if (dialog != null) { ((ComboBox)part("fileNameComboBox")).Text = file; ((Button)part("openSaveButton")).PerformClick(); }
                    else if (f.GetType().Name.Contains("MessageBox")) f.Close();
                }
            };
            user.Start();
            ExcelHelper.ExportDataToExcel(table, "订单");
            user.Stop();
            using (FileStream fs = File.OpenRead(file))
            {
                NPOI.SS.UserModel.ISheet sheet = new NPOI.XSSF.UserModel.XSSFWorkbook(fs).GetSheet("订单");
                Assert.Equal("用户名称", sheet.GetRow(0).GetCell(0).StringCellValue);
                Assert.Equal("江苏测试科技有限公司", sheet.GetRow(1).GetCell(0).StringCellValue);
                // Amount columns are numbers.
                Assert.Equal(300.5, sheet.GetRow(1).GetCell(1).NumericCellValue);
            }
        }

        [Fact]
        public void PdfFieldIsFilled()
        {
            string filled = Path.Combine(dir, "filled.pdf");
            PdfHelper.PutText(Form(), filled, new Dictionary<string, string> { { "cusname", "江苏测试科技有限公司" }, { "nofield", "x" } });
            using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(filled))
                Assert.Contains("江苏测试科技有限公司", pdf.GetPage(1).Text);
        }

        [Fact]
        public void EachPageIsRenderedToItsOwnImage()
        {
            PdfHelper.ConvertAllPDF2Images(Form(), dir + Path.DirectorySeparatorChar, "page", ImageFormat.Png, PdfHelper.Definition.Two);
            using (Bitmap page1 = new Bitmap(Path.Combine(dir, "page1.Png")))
            using (Bitmap page2 = new Bitmap(Path.Combine(dir, "page2.Png")))
            {
                // A4 at 112 DPI: a white page with dark text near the top.
                Assert.Equal(new Size(925, 1309), page1.Size);
                Assert.True(page1.GetPixel(460, 1000).R > 250);
                Assert.Contains(Enumerable.Range(0, 400).SelectMany(x => Enumerable.Range(50, 60).Select(y => page2.GetPixel(x, y))), c => c.R < 128);
            }
        }

        [Fact]
        public void PageThatCannotBeSavedIsLogged()
        {
            string log = Path.Combine(SyreRen.Log.LogHelper.LogPath, DateTime.Now.ToString("yyyyMM"), DateTime.Now.ToString("yyyyMMdd") + ".log");
            int before = File.Exists(log) ? File.ReadAllBytes(log).Length : 0;
            PdfHelper.ConvertAllPDF2Images(Form(), Path.Combine(dir, "missing") + Path.DirectorySeparatorChar, "page", ImageFormat.Png, PdfHelper.Definition.Two);
            Assert.Contains("ConvertAllPDF2Images=", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(log).Skip(before).ToArray()));
        }

        [Fact]
        public void QrCodeIsDecodedBack()
        {
            string text = "http://127.0.0.1/dev-api/jshr/order/pay/confirm/1?单位";
            using (Bitmap qr = QrCodeHelper.GenByZXingNet(text))
                Assert.Equal(text, new ZXing.BarcodeReader().Decode(qr).Text);
        }
    }

    [Collection("ApiServer")]
    public class LibraryServerTests
    {
        static string Token() => LoginApi.TelLogin("13800000001", "Test@123456").data.access_token;

        static OrderEntity NewOrder(string token) =>
            OrderApi.AddOrder(new OrderEntity { itemid = "1", packageid = "12", cusname = "苏州退款测试有限公司", custype = "01", ordertype = "01", jine = "300", needfp = "1" }, token).data;

        [Fact]
        public void RefundIsAppliedAndListed()
        {
            string token = Token();
            OrderEntity order = NewOrder(token);
            YwApi.AddXsYw(new YwEntity { ywid = "yw" + order.orderid, orderId = order.orderid, ywType = "01", status = "1" }, token);
            Assert.Equal("200", ReturnApi.ApplyReturn(new ReturnEntity { orderYwId = "yw" + order.orderid, type = "1", money = "300", reason = "01" }, token).code);
            ReturnEntity refund = Assert.Single(ReturnApi.GetList(new OrderParamEntity { pageNum = 1, pageSize = 10, cusname = "苏州退款" }, token).data);
            Assert.Equal("300", refund.money);
            Assert.Equal("01", Assert.Single(ReturnApi.GetLogList(refund.id, token).data).remark);
            Assert.Equal("yw" + order.orderid, Assert.Single(ReturnApi.GetReturnDetail(refund.id, token).data.ywList).ywid);
        }

        [Fact]
        public void InvoiceIsIssuedAndListed()
        {
            string token = Token();
            OrderEntity order = NewOrder(token);
            Assert.Equal("200", FpApi.AddFp(order.orderid, token).code);
            YwFpEntity fp = Assert.Single(OrderApi.GetFpList(new YwFpEntity { orderid = order.orderid }, token).data);
            Assert.Equal("1", fp.fpstate);
            Assert.Equal("200", FpApi.ExecuteFpAction(fp, 4, token).code);
            fp = Assert.Single(OrderApi.GetFpList(new YwFpEntity { orderid = order.orderid }, token).data);
            Assert.Equal("9", fp.fpstate);
            Assert.NotEmpty(fp.fpHm);
        }
    }
}
