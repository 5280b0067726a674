using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using NordaLio;

namespace NordaLioExample
{
    /// <summary>
    /// Makes a three-page PDF, seals it with each seal type by the key's SM2 certificate and then by
    /// a key that holds only its RSA certificate, and reads each file's seals back.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            string token = Environment.GetEnvironmentVariable("SOFTTOKEN_DIR");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NordaLioExample")).FullName;
            string pdf = Path.Combine(dir, "contract.pdf"), seal = Path.Combine(dir, "seal.png");
            using (Document document = new Document(PageSize.A4))
            {
                PdfWriter.GetInstance(document, new FileStream(pdf, FileMode.Create));
                document.Open();
                for (int page = 1; page <= 3; page++)
                {
                    if (page > 1) document.NewPage();
                    document.Add(new Paragraph("Contract page " + page));
                    document.Add(new Paragraph("Party A (seal): ________"));
                }
            }
            using (Bitmap bitmap = new Bitmap(160, 160))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.DrawEllipse(new Pen(Color.Red, 6), 6, 6, 148, 148);
                g.DrawString("SEAL", new System.Drawing.Font(FontFamily.GenericSansSerif, 24), Brushes.Red, 38, 62);
                bitmap.Save(seal, ImageFormat.Png);
            }
            Show("PDF", PdfUtility.GetPdfInfo(pdf));

            var api = new AlriRo.CryptApi();
            api.TORNEZA_VerifyPin(File.ReadAllText(Path.Combine(token, "pin.txt")).Trim());
            SealEachType(pdf, seal, dir, "SM2");

            string rsa = Directory.CreateDirectory(Path.Combine(dir, "rsa-token")).FullName;
            foreach (string file in Directory.GetFiles(token).Where(f => !Path.GetFileName(f).StartsWith("sign_") && !Path.GetFileName(f).StartsWith("enc_")))
                File.Copy(file, Path.Combine(rsa, Path.GetFileName(file)), true);
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", rsa);
            SealEachType(pdf, seal, dir, "RSA");
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", token);
        }

        private static void SealEachType(string pdf, string seal, string dir, string algorithm)
        {
            string[] names = { "", "one page", "pages 1-3", "cross-page", "at each keyword", "merged" };
            for (int type = 1; type <= 5; type++)
            {
                string dest = Path.Combine(dir, algorithm + "-type" + type + ".pdf"), msg = "";
                bool done = UkeySign.SignPdf(pdf, dest, seal, 1, 100, 500, type, "Party A", new List<int> { 1, 2, 3 }.Take(type == 1 ? 1 : 3).ToList(), ref msg);
                Show(algorithm + " type " + type + " (" + names[type] + ")", done ? "sealed" : "failed: " + msg);
                if (!done) continue;
                Show("  file", PdfUtility.GetPdfInfo(dest));
                foreach (var s in PdfUtility.GetPdfSealInfo(dest, true))
                    Show("  seal " + s.name, "page " + s.page + " at (" + s.x + ", " + s.y + ") " + s.width + "x" + s.height + ": "
                        + string.Join("; ", s.lis.Select(v => v.isvalid + " " + v.remark)));
            }
        }

        private static void Show(string job, object result)
        {
            Console.WriteLine(job + ": " + (result as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(result)));
        }
    }
}
