/*
 * Acts as an iTextSharp external signature container that sets the filter entries and adds one
 * extra signature widget for each keyword position after the first. All the widgets share the main
 * appearance and point at one precomputed reference. Sign contributes no signature bytes.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using System;
using System.Collections.Generic;
using System.IO;

namespace NordaLio
{
    /// <summary>
    /// 创建关键字签名容器
    /// </summary>
    public class KeyWordsSignatureContainer : IExternalSignatureContainer
    {
        private PdfSignatureAppearance appearance;
        private PdfName FILTER;
        private PdfName SUBFILTER;
        private List<KeyWordsInfoModel> lisKey;
        public KeyWordsSignatureContainer(PdfSignatureAppearance appearance, PdfName FILTER, PdfName SUBFILTER, List<KeyWordsInfoModel> lisKey)
        {
            this.appearance = appearance;
            this.FILTER = FILTER;
            this.SUBFILTER = SUBFILTER;
            this.lisKey = lisKey;
        }

        /** Modify signature dictionary. **/
        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            signDic.Put(PdfName.FILTER, FILTER);
            signDic.Put(PdfName.SUBFILTER, SUBFILTER);

            PdfStamper stp = appearance.Stamper;
            PdfReader reader = stp.Reader;
            PdfDictionary dic = new PdfDictionary();
            PdfDictionary sigDict = new PdfDictionary();
            dic.Put(PdfName.N, appearance.GetAppearance().IndirectReference);
            sigDict.Put(PdfName.AP, dic);

            PdfIndirectReference xref = stp.Writer.PdfIndirectReference;
            // Built before the first entry is removed, so the count includes that entry. Reference
            // number 40 with 3 keywords gives "43 0 R", because the two integers are added before
            // the string is joined.
            PdfLiteral literal = new PdfLiteral((xref.Number) + lisKey.Count + " 0 R");
            // Removes an entry from the caller's list; an empty list throws
            // ArgumentOutOfRangeException here.
            lisKey.RemoveAt(0);
            foreach (var key in lisKey)
            {
                // Each widget gets a random 32-character hex name, so field names do not collide,
                // and reuses the main signature's normal-appearance dictionary.
                PdfFormField signme = PdfFormField.CreateSignature(stp.Writer);
                signme.Put(PdfName.T, new PdfString(Guid.NewGuid().ToString().Replace("-", "")));//创建或者获取 AcroForms >> Fields 下面的字段

                signme.Put(PdfName.V, literal);
                signme.SetWidget(key.rect, null);
                signme.Put(PdfName.SUBTYPE, PdfName.WIDGET);
                signme.Put(PdfName.AP, dic);

                stp.AddAnnotation(signme, key.page);
            }
        }

        /** Performs the signing. We simply return an empty byte array. **/
        public byte[] Sign(Stream data)
        {
            return new byte[0];
        }
    }
}
