// Stand-in for O2S.Components.PDFRender4NET.PDFFile (a PDF renderer not served): opens a PDF file and
// renders one page at a given DPI into a Bitmap through Docnet.Core (PDFium), on a white page.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;

namespace O2S.Components.PDFRender4NET
{
    public class PDFFile : IDisposable
    {
        readonly byte[] pdf;

        PDFFile(byte[] pdf) { this.pdf = pdf; }

        public static PDFFile Open(string fileName) => new PDFFile(System.IO.File.ReadAllBytes(fileName));

        public int PageCount
        {
            get { using (var doc = DocLib.Instance.GetDocReader(pdf, new PageDimensions(1.0))) return doc.GetPageCount(); }
        }

        /// <summary>The page (from 0) at dpi dots per inch (a PDF unit is 1/72 inch).</summary>
        public Bitmap GetPageImage(int pageIndex, float dpi)
        {
            using (var doc = DocLib.Instance.GetDocReader(pdf, new PageDimensions(dpi / 72.0)))
            using (var page = doc.GetPageReader(pageIndex))
            {
                int w = page.GetPageWidth(), h = page.GetPageHeight();
                byte[] bgra = page.GetImage(new NaiveTransparencyRemover(255, 255, 255));
                Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, bmp.PixelFormat);
                Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
                bmp.UnlockBits(data);
                return bmp;
            }
        }

        public void Dispose() { }
    }
}
