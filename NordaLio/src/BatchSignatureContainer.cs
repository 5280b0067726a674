/*
 * Adds extra signature widgets to further pages of a PDF while iTextSharp prepares an externally
 * signed signature, so one signature appearance shows on several pages. The caller first sets the
 * main visible signature on the first listed page. While the signing dictionary is built, each
 * remaining page gets a widget that reuses the same appearance stream and rectangle and points its
 * value at one computed object reference. Sign returns an empty array, which leaves the reserved
 * signature contents blank for a later deferred fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using AlriRo;
using iTextSharp.text;


namespace NordaLio
{
    /// <summary>
    /// 批量签章容器
    /// </summary>
    public class BatchSignatureContainer : IExternalSignatureContainer
    {
        /// <summary>
        /// 外观
        /// </summary>
        private PdfSignatureAppearance appearance;
        /// <summary>
        /// 集合名称
        /// </summary>
        private PdfName FILTER;
        /// <summary>
        /// 子集名称
        /// </summary>
        private PdfName SUBFILTER;
        /// <summary>
        /// 页号
        /// </summary>
        private List<int> pageList;


        /// <summary>
        /// 构造类
        /// </summary>
        public BatchSignatureContainer(PdfSignatureAppearance appearance, PdfName FILTER, PdfName SUBFILTER,
            List<int> pageList)
        {
            // The appearance must already have its visible signature set, because its page
            // rectangle and appearance stream are copied onto every extra widget.
            this.appearance = appearance;
            this.FILTER = FILTER;
            this.SUBFILTER = SUBFILTER;
            this.pageList = pageList;
        }
        /// <summary>
        /// 修改签章字典
        /// </summary>
        /// <param name="signDic"></param>
        public void ModifySigningDictionary2(PdfDictionary signDic)
        {
            signDic.Put(PdfName.FILTER, FILTER);
            signDic.Put(PdfName.SUBFILTER, SUBFILTER);
            //获取盖章对象
            PdfStamper stamper = appearance.Stamper;
            //获取PDF文件对象
            PdfReader reader = stamper.Reader;
            //生成PDF页签章字典
            PdfDictionary normalAppearance = new PdfDictionary();
            PdfDictionary apDictionary = new PdfDictionary();
            normalAppearance.Put(PdfName.N, appearance.GetAppearance().IndirectReference);
            apDictionary.Put(PdfName.AP, normalAppearance);
            //生成签章位置
            Rectangle rect = new Rectangle(appearance.PageRect);
            //获取新的间接引用
            PdfIndirectReference reference = stamper.Writer.PdfIndirectReference;
            //生成引用
            PdfLiteral literal = new PdfLiteral(((int)reference.Number + reader.NumberOfPages) + " 0 R");
            LogHelper.ShowMsg("RSABatchSignPdf:{0}", "4");
            //遍历其余PDF页生成PDF页面签章字典（签章字典必须创建）
            for (int i = 2; i <= reader.NumberOfPages; i++)
            {
                PdfFormField signatureFormField;
                signatureFormField = PdfFormField.CreateSignature(stamper.Writer);
                // Each widget needs its own field name; a dash-free GUID keeps the names distinct
                // across pages.
                signatureFormField.Put(PdfName.T, new PdfString(Guid.NewGuid().ToString().Replace("-", "")));
                signatureFormField.Put(PdfName.V, literal);
                signatureFormField.SetWidget(rect, null);
                signatureFormField.Put(PdfName.SUBTYPE, PdfName.WIDGET);
                signatureFormField.Put(PdfName.AP, normalAppearance);

                stamper.AddAnnotation(signatureFormField, i);
            }
            LogHelper.ShowMsg("RSABatchSignPdf:{0}", "5");
        }


        /// <summary>
        /// 修改签章字典
        /// </summary>
        /// <param name="signDic"></param>
        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            signDic.Put(PdfName.FILTER, FILTER);
            signDic.Put(PdfName.SUBFILTER, SUBFILTER);
            // get a pdfstamper object
            PdfStamper stamper = appearance.Stamper;
            // get a pdfreader object
            PdfReader reader = stamper.Reader;

            // now make a signature dictionary
            PdfDictionary normalAppearance = new PdfDictionary();
            PdfDictionary apDictionary = new PdfDictionary();

            normalAppearance.Put(PdfName.N, appearance.GetAppearance().IndirectReference);
            apDictionary.Put(PdfName.AP, normalAppearance);

            // get the rectangle 
            Rectangle rect = new Rectangle(appearance.PageRect);
            // create a new indirect reference
            PdfIndirectReference reference = stamper.Writer.PdfIndirectReference;
            // create a new literal
            PdfLiteral literal = new PdfLiteral(((int)reference.Number + pageList.Count) + " 0 R");
            //remove the first sign page
            pageList.RemoveAt(0);
            // loop over all the pages creating a signature field
            foreach (int i in pageList)
            {
                PdfFormField signatureFormField;
                signatureFormField = PdfFormField.CreateSignature(stamper.Writer);
                signatureFormField.Put(PdfName.T, new PdfString(Guid.NewGuid().ToString().Replace("-", "")));
                signatureFormField.Put(PdfName.V, literal);
                signatureFormField.SetWidget(rect, null);
                signatureFormField.Put(PdfName.SUBTYPE, PdfName.WIDGET);
                signatureFormField.Put(PdfName.AP, normalAppearance);

                stamper.AddAnnotation(signatureFormField, i);
            }
        }
        /// <summary>
        /// 签章（外部）
        /// </summary>
        public byte[] Sign(System.IO.Stream data)
        {
            // No signature bytes are produced here; the placeholder stays empty until the deferred
            // signing step writes the real signature.
            return new byte[0];
        }
    }
}
