/*
 * Two PDF utilities that share no state. PutText fills a template's AcroForm fields with the given
 * values and flattens them into a new file, using iTextSharp. ConvertAllPDF2Images renders each
 * page of a PDF to its own image file with PDFRender4NET, halving large pages. PutText logs its
 * errors, and the converter logs and skips failed pages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using System.IO;
using iTextSharp.text.pdf;
using SyreRen.Common;
using SyreRen.Log;

using O2S.Components.PDFRender4NET;

namespace SyreRen.File
{
    public static class PdfHelper
    {
        /// <summary>
        /// 图片清晰度
        /// </summary>
        public enum Definition
        {
            /// <summary>
            /// The value times 56 is the second argument to GetPageImage, so One gives 56 and Ten
            /// gives 560.
            /// </summary>
            One = 1,
            Two = 2,
            Three = 3,
            Four = 4,
            Five = 5,
            Six = 6,
            Seven = 7,
            Eight = 8,
            Nine = 9,
            Ten = 10
        }

        /// <summary>
        /// pdf赋值
        /// </summary>
        /// <param name="pdfTemplate"></param>
        /// <param name="tempFilePath"></param>
        /// <param name="parameters"></param>
        public static void PutText(string pdfTemplate, string tempFilePath, Dictionary<string, string> parameters)
        {
            PdfReader pdfReader = null;
            PdfStamper pdfStamper = null;
            try
            {
                // The old output is deleted first because FileMode.OpenOrCreate does not truncate,
                // so a shorter new PDF would leave stale bytes at the end.
                if (System.IO.File.Exists(tempFilePath))
                {
                    System.IO.File.Delete(tempFilePath);
                }

                pdfReader = new PdfReader(pdfTemplate);
                pdfStamper = new PdfStamper(pdfReader, new FileStream(tempFilePath, FileMode.OpenOrCreate));

                AcroFields pdfFormFields = pdfStamper.AcroFields;

                // Flattening turns the filled fields into plain page content when the stamper
                // closes, so the result can no longer be edited as a form.
                pdfStamper.FormFlattening = true;

                BaseFont bfHelevetica = BaseFont.CreateFont("Helvetica", "Cp1252", false);

                // The substitution font supplies Chinese glyphs that field fonts lack: the TrueType
                // file named by the PdfFont setting (on Windows C:\Windows\Fonts\simfang.ttf). If this
                // font file is missing, the exception is logged, but the finally block still
                // closes the stamper and writes the output without values.
                BaseFont bfChinese = BaseFont.CreateFont(ConfigHelper.GetConfigValue("PdfFont"), BaseFont.IDENTITY_H, BaseFont.EMBEDDED);
                pdfFormFields.AddSubstitutionFont(bfChinese);

                foreach (KeyValuePair<string, string> item in parameters)
                {
                    // Keys with no matching field in the template are skipped silently.
                    if (pdfFormFields.Fields[item.Key] != null)
                    {
                        pdfFormFields.SetField(item.Key, item.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("PutText=" + ex.Message, ex);
            }
            finally
            {
                // Closing the stamper writes the PDF and closes the FileStream it wraps; the
                // reader is closed after it because the stamper still reads from it until then.
                if (pdfStamper != null)
                {
                    pdfStamper.Close();
                }
                if (pdfReader != null)
                {
                    pdfReader.Close();
                }
                pdfStamper = null;
                pdfReader = null;
            }
        }

        /// <summary>
        /// 将PDF文档转换为图片的方法
        /// </summary>
        /// <param name="pdfStream">PDF文件路径</param>
        /// <param name="imageOutputPath">生成的图片文件存放目录</param>
        /// <param name="imageName">生成的图片文件名称</param>
        /// <param name="imageFormat">生成的图片文件格式</param>
        /// <param name="definition">生成的图片的清晰度，数字越大越清晰</param>
        public static void ConvertAllPDF2Images(string pdfStream, string imageOutputPath, string imageName, ImageFormat imageFormat, Definition definition)
        {
            PDFFile pdfFile = PDFFile.Open(pdfStream);
            // Page numbers start at 1 for the file names, while GetPageImage takes a zero-based
            // index, hence i - 1.
            int startPageNum = 1;

            int endPageNum = pdfFile.PageCount;

            Bitmap[] imageArray = new Bitmap[endPageNum];

            for (int i = startPageNum; i <= endPageNum; i++)
            {
                try
                {
                    //将pdf文档转换为图片的核心方法
                    Bitmap pageImage = pdfFile.GetPageImage(i - 1, 56 * (int)definition);

                    // index is the shorter side of the rendered page.
                    int index = pageImage.Width > pageImage.Height ? pageImage.Height : pageImage.Width;

                    // When the shorter side exceeds 1080 pixels both sides are halved, e.g.
                    // 1240×1754 becomes 620×877; at 1080 or below the size is kept.
                    int height = index > 1080 ? pageImage.Height / 2 : pageImage.Height;

                    int width = index > 1080 ? pageImage.Width / 2 : pageImage.Width;

                    Bitmap newImage = new Bitmap(width, height);

                    Graphics g = Graphics.FromImage(newImage);

                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                    g.DrawImage(pageImage, new Rectangle(0, 0, width, height),
                        new Rectangle(0, 0, pageImage.Width, pageImage.Height), GraphicsUnit.Pixel);

                    // Path, name and page number are joined directly, so imageOutputPath needs a
                    // trailing separator; "out\" + "p" + 3 + "." + ImageFormat.Png gives
                    // out\p3.Png.
                    newImage.Save(imageOutputPath + imageName + i + "." + imageFormat, imageFormat);

                    g.Dispose();

                    newImage.Dispose();

                    pageImage.Dispose();
                }
                catch (Exception ex)
                {
                    // A failed page is logged and skipped, and the loop moves on to the remaining pages.
                    string error = ex.ToString();
                    LogHelper.WriteLog("ConvertAllPDF2Images=" + error);
                }
            }

            pdfFile.Dispose();
        }
    }
}
