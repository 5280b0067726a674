/*
 * Acts as an iTextSharp external signature container that writes the given filter and subfilter
 * into the signature dictionary and then stamps an image on every page from the second onward.
 * Each of those pages gets a new signature widget showing one bitmap from the list. All widgets
 * share the same appearance dictionary and the same value reference. The signature appearance must
 * already have a stamper attached before signing calls ModifySigningDictionary.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using AlriRo;
using Rectangle = iTextSharp.text.Rectangle;
using Image = iTextSharp.text.Image;

namespace NordaLio
{
    public class PagingSignatureContainer : IExternalSignatureContainer
    {
        private PdfSignatureAppearance appearance;
        private PdfName FILTER;
        private PdfName SUBFILTER;
        private List<Bitmap> lisImg;
        public PagingSignatureContainer(PdfSignatureAppearance appearance, PdfName FILTER, PdfName SUBFILTER, List<Bitmap> lisImg)
        {
            this.appearance = appearance;
            this.FILTER = FILTER;
            this.SUBFILTER = SUBFILTER;
            this.lisImg = lisImg;
        }
        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            signDic.Put(PdfName.FILTER, FILTER);
            signDic.Put(PdfName.SUBFILTER, SUBFILTER);


            // 画骑缝章
            PdfStamper stamper = appearance.Stamper;
            var reader = stamper.Reader;
            var ps = new PdfDictionary();
            var catalog = new PdfDictionary();
            ps.Put(PdfName.N, appearance.GetAppearance().IndirectReference);
            catalog.Put(PdfName.AP, ps);
            Rectangle rect = new Rectangle(appearance.PageRect);
            int pageSize = reader.NumberOfPages;
            PdfIndirectReference Ref = stamper.Writer.PdfIndirectReference;
            // The reference number is derived from the writer's current reference and the page
            // count, e.g. Ref.Number 10 with 4 pages gives "20 0 R".
            PdfLiteral literal = new PdfLiteral(Convert.ToString(Ref.Number + (pageSize) * 3 - 2) + " 0 R");
            Rectangle psize = reader.GetPageSize(1);
            float width = psize.Width;
            float height = psize.Height / 2;
            // The first bitmap's width is the reference: pages whose bitmap matches it reuse the
            // appearance's page rectangle.
            var width1 = lisImg[0].Width;
            // Page i uses lisImg[i - 1], so the list needs one entry per page; a short list
            // throws, and the catch below logs and skips that page.
            for (int i = 2; i <= pageSize; i++)
            {
                try
                {
                    //修改模板
                    PdfFormField sig = PdfFormField.CreateSignature(stamper.Writer);
                    // Each field gets a distinct name from a GUID with its hyphens removed.
                    sig.Put(PdfName.T, new PdfString(Guid.NewGuid().ToString().Replace("-", "")));
                    sig.Put(PdfName.V, literal);
                    Image img = Image.GetInstance(lisImg[i - 1], System.Drawing.Imaging.ImageFormat.Gif);
                    if (lisImg[i - 1].Width == width1)
                    {
                        sig.SetWidget(rect, null);
                    }
                    else
                    {
                        // A 200x100 image gives 150x75, so on a 595x842 page the corners are
                        // (595,421) and (445,496), at the right edge and mid-height.
                        var w1 = img.Width * (3.0f / 4.0f);
                        var h1 = img.Height * (3.0f / 4.0f);
                        var rect1 = new Rectangle(width, height, width - w1, height + h1);
                        sig.SetWidget(rect1, null);
                    }
                    sig.Put(PdfName.SUBTYPE, PdfName.WIDGET);
                    sig.Put(PdfName.AP, ps);
                    PdfAppearance tp = PdfAppearance.CreateAppearance(stamper.Writer, img.Width, img.Height);
                    tp.SetColorStroke(new BaseColor(255, 255, 255));
                    tp.SetColorFill(new BaseColor(255, 255, 255));
                    // The image sits at the template origin, and the template is the image's size,
                    // so the image fills it.
                    img.SetAbsolutePosition(0, 0);
                    tp.AddImage(img);
                    sig.SetAppearance(PdfAnnotation.APPEARANCE_NORMAL, tp);
                    stamper.AddAnnotation(sig, i);

                }
                catch (Exception)
                {
                    LogHelper.ShowMsg("ModifySigningDictionary:{0}", i);
                    continue;
                }
            }
        }
        public byte[] Sign(Stream data)
        {
            return new byte[0];
        }
    }
}
