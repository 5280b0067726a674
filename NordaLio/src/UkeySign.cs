/*
 * Signs PDF files with a certificate read from a USB key and draws a visible seal image for each
 * signature. SignPdf selects the certificate, rejects an expired one, and dispatches on the
 * algorithm and a type code. RSA certificates go to the RSA methods here; other algorithms go
 * through CAShareSign, which prepares a temp PDF and the bytes to sign, builds a seal and
 * to-be-signed structure, gets the key's signature and embeds it. Some methods sign page by page:
 * each pass rewrites destFile and reopens a copy, so every seal becomes a new incremental
 * revision. Others reserve one 8192-byte signature slot, build the PKCS#7 container outside iText,
 * and write it in with SignDeferred. UpdateRange can then rewrite the ByteRange so that it covers
 * the unsigned original's length.
 */
using AlriRo;
using iTextSharp.text;
using iTextSharp.text.io;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Image = iTextSharp.text.Image;

namespace NordaLio
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share nothing but the fixed temp file
    /// paths that several methods build.
    /// </summary>
    public class UkeySign
    {
        /// <summary>
        /// UKEY签章接口
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="signImage"></param>
        /// <param name="page"></param>
        /// <param name="lx"></param>
        /// <param name="ly"></param>
        /// <param name="type"></param>
        /// <param name="keyWords"></param>
        /// <param name="pageList">批量盖章的页码</param>
        /// <param name="msg"></param>
        /// <param name="sealItemModel"></param>
        /// <returns></returns>
        public static bool SignPdf(string sourceFile, string destFile, string signImage, int page, float lx, float ly, int type, string keyWords, List<int> pageList, ref string msg, SealItemModel sealItemModel = null)
        {
            CryptApi cryptyAPI = new CryptApi();
            // A null result means no certificate could be read from the key; the caller gets false
            // and a message asking to reinsert the key.
            CertificateX cert = cryptyAPI.SelectSignCertificate();
            if (cert == null)
            {
                msg = "未读取到证书，请重新插拔锁！";
                return false;
            }
            // NotAfterSystemTime is text parsed with DateTime.Parse in the current culture. A
            // value that does not parse throws here, outside any catch, so the exception reaches
            // the caller.
            if (DateTime.Parse(cert.NotAfterSystemTime) < DateTime.Now)
            {
                msg = "当前证书已过期，请延期后再操作！";
                return false;
            }
            // msg is preset to the generic failure text, so an RSA branch that returns false
            // without writing msg still reports failure; most RSA methods only log their errors.
            msg = "盖章失败！";
            // Only the exact string RSA takes this branch; any other algorithm name goes to the
            // seal-structure path below.
            if (cert.Algorithm == "RSA")
            {
                // Type 7 is treated like type 1 only on the RSA path; in the other path it falls
                // to the failure branch.
                if (type == 1 || type == 7)//单页章
                {
                    // The single-page RSA seal uses page, lx and ly and passes null for the page
                    // list.
                    return RSASignPdf(sourceFile, destFile, signImage, cert, page, lx, ly, null, ref msg);
                }
                else if (type == 2)//批量章
                {
                    // The batch seal is one signature whose field sits on the first page of
                    // pageList at (lx, ly).
                    return RSABatchSignPdf(sourceFile, destFile, signImage, cert, lx, ly, pageList, ref msg);
                }
                else if (type == 3)//骑缝章
                {
                    // The seam seal takes no position; it is placed from page 1's size inside
                    // RSAQFSignPdf.
                    return RSAQFSignPdf(sourceFile, destFile, signImage, cert, ref msg);
                }
                else if (type == 4)//关键字签章
                {
                    // The keyword seal takes no position; the boxes come from where keyWords is
                    // found in the text.
                    return RSAKeySignPdf(sourceFile, destFile, signImage, cert, keyWords, ref msg);
                }
                else if (type == 5)//分页批量签字
                {
                    // Type 5 uses the merge method, whose digest covers the unsigned file's bytes
                    // and whose ByteRange is rewritten afterwards.
                    return RSAMergeSignPdf(sourceFile, destFile, signImage, cert, page, lx, ly, ref msg);
                }
                else return false;
            }
            else
            {
                byte[] bytesToSign = null;
                string signatureFieldName = "";
                TBS_Sign tbsSign = null;
                string tbsSignOriginalText = "";
                SESeal seSeal = null;
                // msg is cleared so that it works as the error flag. Each CAShareSign call below
                // writes into it on failure, and the signing block runs only while it stays empty.
                msg = string.Empty;
                //重新定义证书印章临时pdf
                string tempPdf = destFile + ".tmp";
                // Only the type 5 call fills pageCount; it is then passed to UpdateRange as the
                // unsigned length.
                int pageCount = 0;
                if (type == 1)//单页章
                {
                    // Types 1 and 2 make the same call with pageList, lx and ly. The page argument
                    // is not used on this path, so a single-page seal here depends on pageList.
                    bytesToSign = CAShareSign.GetBytesToSign(sourceFile, tempPdf, signImage, pageList, lx, ly, ref signatureFieldName, ref msg);
                }
                else if (type == 2)//批量章
                {
                    bytesToSign = CAShareSign.GetBytesToSign(sourceFile, tempPdf, signImage, pageList, lx, ly, ref signatureFieldName, ref msg);
                }
                else if (type == 3)//骑缝章
                {
                    // The seam seal on this path takes no position; only the image and the files
                    // are passed.
                    bytesToSign = CAShareSign.GetQFBytesToSign(sourceFile, tempPdf, signImage, ref signatureFieldName, ref msg);
                }
                else if (type == 4)//关键字签章
                {
                    bytesToSign = CAShareSign.GetKeyBytesToSign(sourceFile, tempPdf, signImage, keyWords, ref signatureFieldName, ref msg);
                }
                else if (type == 5)//分页批量签字
                {
                    // The merge variant also reports pageCount by ref, which the type 5 step after
                    // embedding needs.
                    bytesToSign = CAShareSign.GetBytesToSignMerge(sourceFile, tempPdf, signImage, pageList, lx, ly, ref signatureFieldName, ref msg, ref pageCount);
                }
                else
                {
                    // Setting msg makes the IsNullOrEmpty check below fail, so an unknown type
                    // returns false.
                    msg = "盖章失败！";
                }
                // The seal, the to-be-signed structure and its original text have to be built in
                // this order: the TBS structure holds the Base64 of the encoded seal.
                if (string.IsNullOrEmpty(msg))
                {
                    // The seal is built from the Base64 certificate and the optional seal model,
                    // which defaults to null.
                    seSeal = UkeySM2Sign.BuildSESeal(cert.Content, sealItemModel);
                    string sealBase64 = Convert.ToBase64String(seSeal.GetEncoded());
                    tbsSign = CAShareSign.BuildTBS_Sign(sealBase64, bytesToSign);
                    // The original text derived from the TBS structure is what the key signs, not
                    // bytesToSign directly.
                    tbsSignOriginalText = CAShareSign.BuildSignatureOriginalText(tbsSign);
                    //获取电子签名
                    string Random = "";
                    // The key is reached through cert.SKFPath. The returned signature string goes
                    // unchanged to EmbedSignature.
                    string signature = SKFHelper.GetPk1(cert.SKFPath, ref Random, tbsSignOriginalText);
                    // The field name filled in by the preparation call ties the signature to the
                    // slot that was reserved in tempPdf; the result of embedding is what SignPdf
                    // returns.
                    bool signResult = CAShareSign.EmbedSignature(tbsSign, tempPdf, destFile, signatureFieldName, signature, cert.Content, ref msg);
                    // 分页批量签字的摘要是未盖章原文的，签章范围同RSA改为原文长度
                    if (signResult && type == 5)
                    {
                        // The ByteRange is taken from the prepared tempPdf, while destFile is both
                        // the input and the output of UpdateRange. This works because UpdateRange
                        // reads all bytes of its input before it writes.
                        using (PdfReader tempReader = new PdfReader(tempPdf))
                            UpdateRange(pageCount, destFile, destFile, tempReader.AcroFields.GetSignatureDictionary(signatureFieldName).GetAsArray(PdfName.BYTERANGE));
                    }
                    return signResult;
                }
                else return false;
            }
        }
        #region SM2证书电子印章


        /// <summary>
        /// SM2盖章实现--插入签名图片盖章
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="signImage"></param>
        /// <param name="certificate"></param>
        /// <param name="page"></param>
        /// <param name="lx"></param>
        /// <param name="ly"></param>
        /// <returns></returns>
        public static bool SM2MergeSignPdf(string sourceFile, string destFile, string signImage, CertificateX certificate, int page, float lx, float ly)
        {
            // These three are declared outside try so that the finally block can close whichever
            // of them was opened before an exception.
            PdfReader reader = null;
            FileStream signature = null;
            PdfStamper stamper = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };
                // The container signs through the key at SKFPath; SignExternalContainer passes it
                // the bytes to be signed.
                IExternalSignatureContainer external = new UkeyGMExternalSignatureContainer(certificate.SKFPath);
                reader = new PdfReader(sourceFile);
                signature = new FileStream(destFile, FileMode.Create);
                // The final true opens the stamper in append mode, so the source bytes stay as
                // they are and the seal is added as an incremental revision. '\0' keeps the file's
                // PDF version, and the null temp file keeps the work in memory.
                stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true);
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.Acro6Layers = true;
                Image gif = Image.GetInstance(signImage);
                appearance.SignatureGraphic = (gif);
                appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                // GetNewSigName gives a field name not yet used in the document.
                string newSigName = appearance.GetNewSigName();
                // The box has (lx, ly) as its lower-left corner and is three quarters of the
                // image's size. A 200×160 image gives a 150×120 box from (lx, ly) to (lx+150,
                // ly+120).
                appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(lx, ly, lx + (gif.Width * 3 / 4), ly + (gif.Height * 3 / 4)), page, newSigName);
                // 90000 is the number of bytes reserved in the file for the container's output,
                // which must fit in that space.
                MakeSignature.SignExternalContainer(appearance, external, 90000);
                return true;
            }
            catch (System.Exception e)
            {
                // Only the exception message is logged; the caller gets false with no other
                // detail.
                LogHelper.ShowMsg("SM2MergeSignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (signature != null)
                {
                    signature.Close();
                }
                if (stamper != null)
                {
                    stamper.Close();
                }
            }
        }


        /// <summary>
        /// SM2盖章实现--插入签名图片首页盖章
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="signImage"></param>
        /// <param name="certificate"></param>
        /// <param name="page"></param>
        /// <param name="lx"></param>
        /// <param name="ly"></param>
        /// <returns></returns>
        public static bool SM2SignPdf(string sourceFile, string destFile, string signImage, CertificateX certificate, int page, float lx, float ly)
        {
            // The flow is the same as in SM2MergeSignPdf: one container signed by the key at
            // SKFPath, and one visible seal on the given page.
            PdfReader reader = null;
            FileStream signature = null;
            PdfStamper stamper = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };
                IExternalSignatureContainer external = new UkeyGMExternalSignatureContainer(certificate.SKFPath);
                reader = new PdfReader(sourceFile);
                signature = new FileStream(destFile, FileMode.Create);
                // Append mode keeps the source bytes and adds the seal as a new revision.
                stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true);
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.Acro6Layers = true;
                Image gif = Image.GetInstance(signImage);
                appearance.SignatureGraphic = (gif);
                appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                string newSigName = appearance.GetNewSigName();
                // The box runs from (lx, ly) up and right by three quarters of the image's width
                // and height.
                appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(lx, ly, lx + (gif.Width * 3 / 4), ly + (gif.Height * 3 / 4)), page, newSigName);
                // 90000 bytes are reserved for the SM2 container's output.
                MakeSignature.SignExternalContainer(appearance, external, 90000);
                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.ShowMsg("SM2SignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (signature != null)
                {
                    signature.Close();
                }
                if (stamper != null)
                {
                    stamper.Close();
                }
            }
        }

        /// <summary>
        /// SM2批量盖章实现
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="signImage"></param>
        /// <param name="certificate"></param>
        /// <param name="lx"></param>
        /// <param name="ly"></param>
        /// <param name="pageList"></param>
        /// <returns></returns>
        public static bool SM2BatchSignPdf(string sourceFile, string destFile, string signImage, CertificateX certificate, float lx, float ly, List<int> pageList)
        {
            // The reader is replaced on every pass, so it is declared outside try for the finally
            // block.
            PdfReader reader = null;

            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };

                reader = new PdfReader(sourceFile);
                // The image is loaded once and reused for every page's seal.
                Image gif = Image.GetInstance(signImage);
                // Every pass uses this fixed file under the application's uploads folder as the
                // copy that the next pass reads.
                string tempPDF = AppDomain.CurrentDomain.BaseDirectory + "uploads/temp.pdf";
                //记录系统时间
                DateTime signingDateTime = DateTime.Now;
                int sealCount = 0;
                // Each page in pageList gets its own signature and revision, in list order, and a
                // repeated page number gets two seals. An empty list skips the loop, so destFile
                // is never written and the method still returns true.
                foreach (int page in pageList)
                {
                    // A new container is made for each pass, so each revision is signed separately
                    // by the key.
                    IExternalSignatureContainer external = new UkeyGMExternalSignatureContainer(certificate.SKFPath);
                    // FileMode.Create empties destFile on every pass; append mode then writes the
                    // reader's whole file followed by the new revision.
                    using (FileStream signature = new FileStream(destFile, FileMode.Create))
                    {
                        using (PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true))
                        {
                            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                            appearance.Acro6Layers = true;
                            appearance.SignatureGraphic = (gif);
                            appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                            appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                            appearance.SignDate = signingDateTime;
                            appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(lx, ly, lx + (gif.Width * 3 / 4), ly + (gif.Height * 3 / 4)), page, appearance.GetNewSigName());
                            MakeSignature.SignExternalContainer(appearance, external, 90000);
                            sealCount++;
                        }
                    }
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    // destFile is copied and the copy reopened because the next pass empties
                    // destFile while writing it. For pages [1, 3], pass one writes the page 1
                    // seal, then pass two reads that copy and writes destFile with both seals.
                    File.Copy(destFile, tempPDF, true);
                    reader = new PdfReader(tempPDF);
                }
                if (reader != null)
                {
                    reader.Close();
                }
                // After the last pass the copy is removed; destFile holds the result.
                if (File.Exists(tempPDF)) File.Delete(tempPDF);
                return true;
            }
            catch (System.Exception e)
            {
                //写调试日志
                LogHelper.ShowMsg("SM2BatchSignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// SM2骑缝章处理(国密)
        /// </summary>
        /// <param name="sourceFile">原文件地址</param>
        /// <param name="destFile">目标文件地址</param>
        /// <param name="signImage">骑缝章的图片地址</param>
        /// <param name="certificate">证书信息</param>
        /// <returns></returns>
        public static bool SM2QFSignPdf(string sourceFile, string destFile, string signImage, CertificateX certificate)
        {
            PdfReader reader = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };
                reader = new PdfReader(sourceFile);
                // The image array is indexed by page below, with page i using element i - 1, so it
                // must hold at least one image per page.
                System.Drawing.Image[] image = ImageManager.GetImage(signImage, reader.NumberOfPages);
                int n = reader.NumberOfPages;
                // Only page 1's size is read, and its width and half height are used on every
                // page.
                iTextSharp.text.Rectangle psize = reader.GetPageSize(1);
                float width = psize.Width;
                float height = psize.Height / 2;
                string tempPDF = AppDomain.CurrentDomain.BaseDirectory + "uploads/temp.pdf";
                //记录系统时间
                DateTime signingDateTime = DateTime.Now;
                // Pages are signed from 1 to n, one revision each, so the seal slices stay in page
                // order.
                for (int i = 1; i <= n; ++i)
                {
                    IExternalSignatureContainer external = new UkeyGMExternalSignatureContainer(certificate.SKFPath);

                    using (FileStream signature = new FileStream(destFile, FileMode.Create))
                    {
                        using (PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true))
                        {
                            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                            appearance.Acro6Layers = true;
                            // The System.Drawing slice for this page is turned into an iText image
                            // encoded as GIF.
                            Image gif = Image.GetInstance(image[i - 1], ImageFormat.Gif);
                            appearance.SignatureGraphic = (gif);
                            appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                            appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                            appearance.SignDate = signingDateTime;
                            float sealWidth = gif.Width;
                            // The raw width is raised to at least 10 before the three-quarter
                            // scaling, so a slice is at least 7.5 units wide; the height is not
                            // clamped.
                            if (sealWidth < 10)
                            {
                                sealWidth = 10;
                            }
                            // The box reaches from the page's right edge inward. With a width of
                            // 595 and a 40×160 slice, it spans x from 565 to 595 and y from half
                            // the height up by 120.
                            appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(width, height, width - (sealWidth * 3 / 4), height + (gif.Height * 3 / 4)), i, appearance.GetNewSigName());
                            MakeSignature.SignExternalContainer(appearance, external, 90000);
                        }
                    }
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    // After the last page no further read is needed, so the copy and reopen happen
                    // only between pages.
                    if (i < n)
                    {
                        File.Copy(destFile, tempPDF, true);
                        reader = new PdfReader(tempPDF);
                    }
                }
                if (File.Exists(tempPDF)) File.Delete(tempPDF);
                return true;
            }
            catch (System.Exception e)
            {
                //写调试日志
                LogHelper.ShowMsg("SM2QFSignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }


        /// <summary>
        /// SM2关键字盖章
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="signImage"></param>
        /// <param name="certificate"></param>
        /// <param name="SignKeyWord"></param>
        /// <returns></returns>
        public static bool SM2KeySignPdf(string sourceFile, string destFile, string signImage, CertificateX certificate, string SignKeyWord)
        {
            PdfReader reader = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };

                reader = new PdfReader(sourceFile);
                Image gif = Image.GetInstance(signImage);
                int n = reader.NumberOfPages;
                iTextSharp.text.Rectangle psize = reader.GetPageSize(1);
                float width = psize.Width;
                string tempPDF = AppDomain.CurrentDomain.BaseDirectory + "uploads/temp.pdf";
                //记录系统时间
                DateTime signingDateTime = DateTime.Now;
                int sealCount = 0;
                // Pages are searched one after another in the current reader, which after any seal
                // is the reopened copy holding every earlier revision.
                for (int i = 1, j = 1; j <= n; j++)
                {
                    //每次读取按页，按页搜索关键字
                    PdfLocation locationStrategy = new PdfLocation();
                    // The parser is built on the current reader, so each page is searched in the
                    // file as it stands at that moment.
                    PdfReaderContentParser contentParser = new PdfReaderContentParser(reader);
                    contentParser.ProcessContent(j, locationStrategy);
                    // SearchKeywords fills TextLocationInfo with one entry per match on this page.
                    SearchKeywords(locationStrategy, SignKeyWord);
                    if (locationStrategy.TextLocationInfo.Count > 0)
                    {
                        for (int k = 0, loopTo = locationStrategy.TextLocationInfo.Count - 1; k <= loopTo; k++)
                        {
                            XTextInfo info = locationStrategy.TextLocationInfo[k];
                            // The corner's text form is split on the comma into x and y, each
                            // parsed with float.Parse.
                            string[] topLeft = info.TopLeft.ToString().Split(char.Parse(","));
                            float left = float.Parse(topLeft[0]);
                            float top = float.Parse(topLeft[1]);

                            string[] bottomRight = info.BottomRight.ToString().Split(char.Parse(","));
                            float right = float.Parse(bottomRight[0]);
                            float bottom = float.Parse(bottomRight[1]);

                            // For a match with left 100, right 140, top 520 and bottom 508, the
                            // centre is (120, 514).
                            float lx = ((right - left) / 2) + left;
                            float ly = ((top - bottom) / 2) + bottom;

                            // A 120×120 image gives a 90×90 seal, so the box runs from x 75 to 165
                            // and from y 469 to 559.
                            float sealWidth = gif.Width * 3 / 4;
                            float sealHeight = gif.Height * 3 / 4;

                            // A new container is made for every match, so each match is a separate
                            // signature by the key.
                            IExternalSignatureContainer external = new UkeyGMExternalSignatureContainer(certificate.SKFPath);

                            using (FileStream signature = new FileStream(destFile, FileMode.Create))
                            {
                                using (PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true))
                                {
                                    PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                                    appearance.Acro6Layers = true;
                                    appearance.SignatureGraphic = (gif);
                                    appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                                    appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                                    appearance.SignDate = signingDateTime;
                                    // The seal is centred on the keyword, on the page where the
                                    // keyword was found.
                                    appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(lx - sealWidth / 2, ly + sealHeight / 2, lx + sealWidth / 2, ly - sealHeight / 2), j, appearance.GetNewSigName());
                                    MakeSignature.SignExternalContainer(appearance, external, 90000);
                                    sealCount++;
                                }
                            }
                            if (reader != null)
                            {
                                reader.Close();
                            }

                            // The copy is reopened after each match, so the next match on this
                            // page or a later page is signed on top of this revision. Positions
                            // already found on this page are used as they are.
                            File.Copy(destFile, tempPDF, true);
                            reader = new PdfReader(tempPDF);
                        }
                    }
                }
                if (reader != null)
                {
                    reader.Close();
                }
                // When nothing matched, destFile was never opened, so the source is copied over it
                // as the unsigned result and the method still returns true.
                if (sealCount == 0) File.Copy(sourceFile, destFile, true);
                if (File.Exists(tempPDF)) File.Delete(tempPDF);
                return true;
            }
            catch (System.Exception e)
            {
                //写调试日志
                LogHelper.ShowMsg("SM2KeySignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        #endregion
        #region RSA证书电子印章
        /// <summary>
        /// RSA签章
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="signImage"></param>
        /// <param name="certificate"></param>
        /// <param name="page"></param>
        /// <param name="lx"></param>
        /// <param name="ly"></param>
        /// <param name="pageList"></param>
        /// <returns></returns>
        public static bool RSASignPdf(string sourceFile, string destFile, string signImage, CertificateX certificate, int page, float lx, float ly, List<int> pageList, ref string msg)
        {
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                // The chain holds only the key's own certificate, decoded from the Base64 Content.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };
                // The nested usings close the stamper first, then the output stream, then the
                // reader.
                using (PdfReader reader = new PdfReader(sourceFile))
                {
                    using (FileStream signature = new FileStream(destFile, FileMode.Create))
                    {
                        using (PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true))
                        {
                            // UkeyRSASignature does the raw signing with the key, and iText builds
                            // the CMS container around it.
                            IExternalSignature external = new UkeyRSASignature(certificate);
                            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                            appearance.Acro6Layers = true;
                            Image gif = Image.GetInstance(signImage);
                            appearance.SignatureGraphic = (gif);
                            appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                            appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                            // The box is placed on the given page with its lower-left corner at
                            // (lx, ly) and three quarters of the image's size.
                            appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(lx, ly, lx + (gif.Width * 3 / 4), ly + (gif.Height * 3 / 4)), page, appearance.GetNewSigName());
                            // An estimated size of 0 lets iText choose how much space to reserve.
                            // The null arguments add no CRL, OCSP or timestamp.
                            MakeSignature.SignDetached(appearance, external, chain, null, null, null, 0, CryptoStandard.CMS);
                        }
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                //写调试日志
                LogHelper.ShowMsg("RSASignPdf:{0}", e.Message);
                return false;
            }
        }
        /// <summary>
        /// RSA合并方式盖章
        /// </summary>
        /// <param name="unsignedPdf"></param>
        /// <param name="signedPdf"></param>
        /// <param name="signImage"></param>
        /// <param name="certificate"></param>
        /// <param name="page"></param>
        /// <param name="lx"></param>
        /// <param name="ly"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool RSAMergeSignPdf(string unsignedPdf, string signedPdf, string signImage, CertificateX certificate, int page, float lx, float ly, ref string msg)
        {
            try
            {
                Image signImg = Image.GetInstance(signImage);
                // An image whose bits per component are not 8 is rejected with a message before
                // any file is touched.
                if (signImg.Bpc != 8)
                {
                    msg = "签章图片数据有问题，请发章公司重新处理！";
                    return false;
                }
                // The digest below covers these bytes of the whole unsigned file, not the prepared
                // revision's byte range, and their count later becomes the second ByteRange
                // number.
                byte[] pdfContent = File.ReadAllBytes(unsignedPdf);
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };
                string tempPdf = AppDomain.CurrentDomain.BaseDirectory + "uploads/";
                tempPdf = tempPdf + "tempPdf.pdf";
                string tempPath = System.IO.Path.GetTempPath();
                // Of the assignments to tempPdf, only this one takes effect: the prepared revision
                // goes to hrtemp.tmp in the system temp folder. It is deleted first because
                // OpenWrite does not shorten an existing file.
                tempPdf = System.IO.Path.Combine(tempPath, "hrtemp.tmp");
                if (System.IO.File.Exists(tempPdf)) File.Delete(tempPdf);
                string sig = "";
                string newSigName = "";
                // This reader is outside any using; it is closed after the deferred step.
                PdfReader reader = new PdfReader(unsignedPdf);
                using (FileStream signature = System.IO.File.OpenWrite(tempPdf))
                {
                    Stream data = null;
                    PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true);
                    PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                    appearance.Acro6Layers = true;
                    appearance.SignatureGraphic = (signImg);
                    appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                    appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                    // The field name is a fixed prefix plus the 32 hex digits of a new GUID, so it
                    // is unique and can be looked up again below.
                    newSigName = "HbpdfSingature" + Guid.NewGuid().ToString().Replace("-", "");
                    appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(lx, ly, lx + (signImg.Width * 3 / 4), ly + (signImg.Height * 3 / 4)), page, newSigName);
                    // The blank container writes no signature; it only reserves 8192 bytes with
                    // the Adobe PPKLite filter and the detached PKCS#7 subfilter.
                    IExternalSignatureContainer external = new com.itextpdf.text.pdf.security.ExternalBlankSignatureContainer(PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED);
                    MakeSignature.SignExternalContainer(appearance, external, 8192);

                    // The digest input is the in-memory copy of the unsigned original, so the
                    // signature covers exactly those bytes.
                    data = new MemoryStream(pdfContent);
                    IExternalSignature ukeySignature = new UkeyRSASignature(certificate);
                    string hashAlgorithm = ukeySignature.GetHashAlgorithm();
                    // PdfPKCS7 gets no private key because the key does the signing; here it only
                    // assembles the container.
                    PdfPKCS7 pkc = new PdfPKCS7(null, chain, hashAlgorithm, false);
                    byte[] bytesToSign = DigestAlgorithms.Digest(data, hashAlgorithm);
                    // Under CMS the key signs these authenticated attributes, which wrap the
                    // digest, rather than the digest itself.
                    byte[] authAttr = pkc.getAuthenticatedAttributeBytes(bytesToSign, null, null, CryptoStandard.CMS);
                    byte[] signedMessageDigest = ukeySignature.Sign(authAttr);
                    // The key's signature is set together with its encryption algorithm name, so
                    // the encoded container states how it was made.
                    pkc.SetExternalDigest(signedMessageDigest, null, ukeySignature.GetEncryptionAlgorithm());
                    byte[] encodedSigData = pkc.GetEncodedPKCS7(bytesToSign, null, null, null, CryptoStandard.CMS);
                    // The container is copied into a zero-filled buffer of 8192 bytes, the size
                    // reserved above. A container longer than that makes Array.Copy throw, and the
                    // method returns false.
                    byte[] paddedSig = new byte[8192];
                    System.Array.Copy(encodedSigData, 0, paddedSig, 0, encodedSigData.Length);
                    // The padded bytes are held as Base64 and decoded below; the round trip gives
                    // back the same bytes.
                    sig = Convert.ToBase64String(paddedSig);
                }
                string signedTempPdf = AppDomain.CurrentDomain.BaseDirectory + "uploads/";
                // The signed revision goes to hrtemp2.tmp in the system temp folder before its
                // ByteRange is rewritten into signedPdf.
                signedTempPdf = System.IO.Path.Combine(tempPath, "hrtemp2.tmp");
                if (System.IO.File.Exists(signedTempPdf)) File.Delete(signedTempPdf);
                byte[] paddedSigData = Convert.FromBase64String(sig);
                using (PdfReader revisionReader = new PdfReader(tempPdf))
                {
                    AcroFields fields = revisionReader.AcroFields;
                    PdfDictionary sigDict = fields.GetSignatureDictionary(newSigName);
                    // The ByteRange is read from the prepared file. SignDeferred only fills the
                    // reserved contents, so these offsets also hold for the signed temp file.
                    PdfArray bytesRange = sigDict.GetAsArray(PdfName.BYTERANGE);
                    using (FileStream signature = System.IO.File.OpenWrite(signedTempPdf))
                    {
                        IExternalSignatureContainer external = new MyExternalSignatureContainer(paddedSigData);
                        // iText's SignDeferred writes the padded bytes into the reserved slot of
                        // the named field.
                        MakeSignature.SignDeferred(revisionReader, newSigName, signature, external);
                    }
                    // UpdateRange rewrites the ByteRange so it names the unsigned original's
                    // length as the signed span, which matches the digest taken above.
                    UpdateRange(pdfContent.Length, signedTempPdf, signedPdf, bytesRange);
                }
                if (reader != null)
                {
                    reader.Close();
                }
                // The two temp files are removed only on this success path.
                System.IO.File.Delete(tempPdf);
                System.IO.File.Delete(signedTempPdf);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("RSAMergeSignPdf:{0}", ex.Message);
                return false;
            }
        }
        //重新计算盖章字节范围
        private static void UpdateRange(int unsignedPdfLen, string tempPdf, string signedPdf, PdfArray pdfByteArray)
        {
            // The whole input is read into memory first, so the input and output may be the same
            // path.
            byte[] tempPdfBytes = File.ReadAllBytes(tempPdf);
            // startPos and endPos are the first two ByteRange numbers: where the first signed span
            // starts and how long it is, which is also where the reserved contents begin when
            // startPos is 0.
            int startPos = pdfByteArray.GetAsNumber(0).IntValue;
            int endPos = pdfByteArray.GetAsNumber(1).IntValue;
            // The ByteRange array is looked for in the 200 bytes just before endPos. If there is
            // no '[' there, arrayPos stays empty and indexing it throws; an endPos below 200 makes
            // the copy throw.
            int rangeMoveLen = 200;
            byte[] byteRangeWindow = new byte[rangeMoveLen];

            Array.Copy(tempPdfBytes, (endPos - rangeMoveLen), byteRangeWindow, 0, rangeMoveLen);
            List<int> arrayPos = new List<int>();
            for (int i = 0; i < byteRangeWindow.Length; i++)
            {
                // 91 is the ASCII code of '['. Only the first one in the window is kept, as the
                // start of the ByteRange array.
                if (byteRangeWindow[i] == 91)
                {
                    arrayPos.Add(i);
                    break;
                }
            }

            // The written lengths of the second, third and fourth numbers are used to pad the new
            // values with leading zeros to the same widths.
            int snumberLen = ((PdfObject)pdfByteArray.GetAsNumber(1)).Length;
            int fnumLen = ((PdfObject)pdfByteArray.GetAsNumber(2)).Length;
            int fOffsetLen = ((PdfObject)pdfByteArray.GetAsNumber(3)).Length;

            // With ByteRange [0 1500 17886 3000] and an unsigned length of 1200, this builds "[0
            // 1200 00000 0000 ]": the first span ends at 1200 and the second span is empty.
            string sByteRange = "[" + startPos + " " + unsignedPdfLen.ToString().PadLeft(snumberLen, '0') + " " + "0".PadLeft(fnumLen, '0') + " " + "0".PadLeft(fOffsetLen, '0') + " ]";

            byte[] byteRange = Encoding.ASCII.GetBytes(sByteRange);

            MemoryStream ms = new MemoryStream();

            // Writes the bytes before the window, which start at the file start when startPos is
            // 0.
            ms.Write(tempPdfBytes, startPos, (endPos - rangeMoveLen));
            // The window is written up to '[', then the new array, then the rest of the window
            // past the new array's length. The new text replaces the same number of old bytes, so
            // every later byte keeps its offset.
            ms.Write(byteRangeWindow, 0, arrayPos[0]);
            ms.Write(byteRange, 0, byteRange.Length);
            ms.Write(byteRangeWindow, (arrayPos[0] + byteRange.Length), (byteRangeWindow.Length - arrayPos[0] - byteRange.Length));
            // Everything from endPos on, meaning the reserved contents and the rest of the file,
            // is copied unchanged.
            ms.Write(tempPdfBytes, endPos, (tempPdfBytes.Length - endPos));

            ms.Position = 0;

            File.WriteAllBytes(signedPdf, ms.ToArray());
        }
        /// <summary>
        /// RSA批量盖章
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="signImage"></param>
        /// <param name="certificate"></param>
        /// <param name="pageList"></param>
        /// <returns></returns>
        private static bool RSABatchSignPdf2(string sourceFile, string destFile, string signImage, CertificateX certificate, float lx, float ly, List<int> pageList)
        {
            // Gives each page in pageList its own detached RSA signature, one revision per page,
            // with the same copy-and-reopen cycle as SM2BatchSignPdf.
            PdfReader reader = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };
                reader = new PdfReader(sourceFile);
                Image gif = Image.GetInstance(signImage);
                string tempPDF = AppDomain.CurrentDomain.BaseDirectory + "uploads/temp.pdf";
                //记录系统时间
                DateTime signingDateTime = DateTime.Now;
                int sealCount = 0;
                foreach (int page in pageList)
                {
                    // A new signer is made per page, and iText builds the CMS container around
                    // each signature.
                    IExternalSignature external = new UkeyRSASignature(certificate);
                    using (FileStream signature = new FileStream(destFile, FileMode.Create))
                    {
                        using (PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true))
                        {
                            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                            appearance.Acro6Layers = true;
                            appearance.SignatureGraphic = (gif);
                            appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                            appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                            // One shared SignDate gives every page's revision the same signing
                            // time.
                            appearance.SignDate = signingDateTime;
                            appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(lx, ly, lx + (gif.Width * 3 / 4), ly + (gif.Height * 3 / 4)), page, appearance.GetNewSigName());
                            MakeSignature.SignDetached(appearance, external, chain, null, null, null, 0, CryptoStandard.CMS);
                            sealCount++;
                        }
                    }
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    // The copy is reopened because the next pass empties destFile while writing
                    // it.
                    File.Copy(destFile, tempPDF, true);
                    reader = new PdfReader(tempPDF);
                }
                if (reader != null)
                {
                    reader.Close();
                }
                if (File.Exists(tempPDF)) File.Delete(tempPDF);
                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.ShowMsg("RSABatchSignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// Puts one RSA signature over a batch of pages. The visible field sits on the first page
        /// of pageList, BatchSignatureContainer receives the whole list, and the signature is
        /// computed outside iText and written into the reserved slot by SignDeferred. An empty
        /// pageList makes pageList[0] throw, which is logged and returns false; msg is not written
        /// here.
        /// </summary>
        private static bool RSABatchSignPdf(string sourceFile, string destFile, string signImage, CertificateX certificate, float lx, float ly, List<int> pageList, ref string msg)
        {
            PdfReader reader = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };
                Image gif = Image.GetInstance(signImage);
                string tempPDF = AppDomain.CurrentDomain.BaseDirectory + "uploads/temp.pdf";
                string tempPath = System.IO.Path.GetTempPath();
                // The prepared revision goes to hrtemp.tmp in the system temp folder. It is
                // deleted first because OpenWrite does not shorten an existing file.
                tempPDF = System.IO.Path.Combine(tempPath, "hrtemp.tmp");
                if (System.IO.File.Exists(tempPDF)) File.Delete(tempPDF);
                //记录系统时间
                DateTime signingDateTime = DateTime.Now;
                string sig = "";
                string newSigName = "";
                reader = new PdfReader(sourceFile);
                using (FileStream signature = System.IO.File.OpenWrite(tempPDF))
                {
                    Stream data = null;
                    PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true);
                    PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                    appearance.Acro6Layers = true;
                    appearance.SignatureGraphic = (gif);
                    appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                    appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                    // The field name is the 32 hex digits of a new GUID, kept in newSigName so
                    // that SignDeferred finds the same field.
                    newSigName = Guid.NewGuid().ToString().Replace("-", "");
                    appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(lx, ly, lx + (gif.Width * 3 / 4), ly + (gif.Height * 3 / 4)), pageList[0], newSigName);

                    LogHelper.ShowMsg("RSABatchSignPdf:{0}", "1");
                    // The container gets the appearance and pageList, and SignExternalContainer
                    // reserves 8192 bytes for the signature.
                    IExternalSignatureContainer external = new BatchSignatureContainer(appearance, PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED, pageList);

                    MakeSignature.SignExternalContainer(appearance, external, 8192);
                    LogHelper.ShowMsg("RSABatchSignPdf:{0}", "11");
                    // The range stream is read after SignExternalContainer has fixed the
                    // ByteRange, so the digest covers the prepared file except the reserved
                    // contents.
                    data = appearance.GetRangeStream();
                    IExternalSignature ukeySignature = new UkeyRSASignature(certificate);
                    string hashAlgorithm = ukeySignature.GetHashAlgorithm();
                    PdfPKCS7 pkc = new PdfPKCS7(null, chain, hashAlgorithm, false);
                    byte[] bytesToSign = DigestAlgorithms.Digest(data, hashAlgorithm);
                    byte[] authAttr = pkc.getAuthenticatedAttributeBytes(bytesToSign, null, null, CryptoStandard.CMS);
                    // The key signs the authenticated attributes; the resulting value goes into
                    // the container as its external digest.
                    byte[] signedMessageDigest = ukeySignature.Sign(authAttr);
                    pkc.SetExternalDigest(signedMessageDigest, null, ukeySignature.GetEncryptionAlgorithm());
                    byte[] encodedSigData = pkc.GetEncodedPKCS7(bytesToSign, null, null, null, CryptoStandard.CMS);
                    // The encoded container is padded to the 8192 bytes reserved above; a longer
                    // container makes the copy throw.
                    byte[] paddedSig = new byte[8192];
                    System.Array.Copy(encodedSigData, 0, paddedSig, 0, encodedSigData.Length);
                    sig = Convert.ToBase64String(paddedSig);
                }
                // paddedSigData is 8192 bytes, the size of the reserved slot that SignDeferred
                // checks.
                byte[] paddedSigData = Convert.FromBase64String(sig);
                LogHelper.ShowMsg("RSABatchSignPdf:{0}", "12");

                using (PdfReader revisionReader = new PdfReader(tempPDF))
                {
                    LogHelper.ShowMsg("RSABatchSignPdf:{0}", "13");
                    // FileMode.Create truncates destFile, so no earlier content is left after
                    // the revision.
                    using (FileStream signature = new FileStream(destFile, FileMode.Create))
                    {
                        LogHelper.ShowMsg("RSABatchSignPdf:{0}", "14");
                        IExternalSignatureContainer external = new MyExternalSignatureContainer(paddedSigData);
                        LogHelper.ShowMsg("RSABatchSignPdf:{0}", "15");
                        // The local SignDeferred writes the prepared file into destFile with the
                        // padded container in the reserved slot.
                        SignDeferred(revisionReader, newSigName, signature, external);
                        LogHelper.ShowMsg("RSABatchSignPdf:{0}", "46");
                    }
                    LogHelper.ShowMsg("RSABatchSignPdf:{0}", "47");
                }
                if (reader != null)
                {
                    reader.Close();
                }
                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.ShowMsg("RSABatchSignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// SignDeferred实现pdf正确私钥（RSA）签章
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="fieldName"></param>
        /// <param name="outs"></param>
        /// <param name="externalSignatureContainer"></param>
        public static void SignDeferred(PdfReader reader, string fieldName, Stream outs, IExternalSignatureContainer externalSignatureContainer)
        {
            AcroFields af = reader.AcroFields;
            IList<string> names = af.GetSignatureNames();
            PdfDictionary sigDic = af.GetSignatureDictionary(fieldName);
            // The ByteRange must have four numbers starting at 0: a first signed span, then the
            // reserved hex contents, then a second signed span to the end.
            PdfArray b = sigDic.GetAsArray(PdfName.BYTERANGE);
            long[] gaps = b.AsLongArray();
            if (b.Size != 4 || gaps[0] != 0)
                throw new DocumentException("Single exclusion space supported");
            var source = reader.SafeFile.CreateSourceView();
            // The ranged source presents only the two signed spans back to back, and the container
            // signs that stream.
            Stream readStream = new RASInputStream(new RandomAccessSourceFactory().CreateRanged(source, gaps));
            byte[] bc = externalSignatureContainer.Sign(readStream);
            // gaps[2] - gaps[1] covers '<', the hex digits and '>', so 2 is taken off. With gaps
            // [0, 1000, 17386, 3000] there are 16384 hex digits, which is room for 8192 bytes.
            int spaceAvailable = (int)(gaps[2] - gaps[1]) - 2;
            // Each byte needs two hex digits, so an odd digit count cannot hold whole bytes.
            if ((spaceAvailable & 1) != 0)
                throw new DocumentException("Gap is not a multiple of 2");//间隔不是2的倍数
            spaceAvailable /= 2;
            // A container larger than the slot is rejected before anything is written to outs.
            if (spaceAvailable < bc.Length)
                throw new DocumentException("Not enough space");//空间不够
            // Copies from the file start through the '<' at gaps[1], that is gaps[1] + 1 bytes.
            StreamUtil.CopyBytes(source, 0, gaps[1] + 1, outs);
            ByteBuffer bb = new ByteBuffer(spaceAvailable * 2);
            foreach (byte bi in bc)
            {
                // Each byte becomes two hex digits.
                bb.AppendHex(bi);
            }
            // The unused part of the slot is filled with '0' characters (48 is ASCII '0'). A
            // 6000-byte container in an 8192-byte slot leaves 4384 of them.
            int remain = (spaceAvailable - bc.Length) * 2;
            for (int k = 0; k < remain; ++k)
            {
                bb.Append((byte)48);
            }
            bb.WriteTo(outs);
            // Copies from the '>' at gaps[2] - 1 to the end; gaps[3] + 1 bytes covers that '>' and
            // the whole second span.
            StreamUtil.CopyBytes(source, gaps[2] - 1, gaps[3] + 1, outs);
        }

        /// <summary>
        /// 全文搜索的方式查找关键字，按位置进行关键字搜索，转换为；文本对象
        /// </summary>
        /// <param name="location"></param>
        /// <param name="sKeyword"></param>
        public static void SearchKeywords(PdfLocation location, string sKeyword)
        {
            int keywordLen = sKeyword.Length;
            List<char> chars = sKeyword.ToList(); //关键字分割字符串记录到集合中
                                                  //转化成文本对象
            List<XTextChunk> textPointsList = new List<XTextChunk>();
            // The chunks are sorted in the order their comparison defines before they are split,
            // and matching depends on that order.
            location.LocationResult.Sort();
            // Earlier results are cleared, so each call leaves only this keyword's matches.
            location.TextLocationInfo.Clear();
            //文本区域分割为单个文本对象
            for (int j = 0; j < location.LocationResult.Count; j++)
            {
                XTextChunk l = location.LocationResult[j];
                // Chunks that are blank after trimming are skipped. Spaces inside a chunk are kept
                // as their own characters and can split a keyword.
                if (!string.IsNullOrEmpty(l.Text.Trim()))
                {
                    List<char> chs = l.Text.ToList();
                    foreach (char ch in chs)
                    {
                        // Each character becomes a clone of its chunk with that one character as
                        // its text, so it keeps the chunk's position data.
                        XTextChunk txt = (XTextChunk)l.Clone();
                        txt.Text = ch.ToString();
                        textPointsList.Add(txt);
                    }
                }
            }
            // The search runs only when there was at least one chunk; a page with no text leaves
            // TextLocationInfo empty.
            if (location.LocationResult != null && location.LocationResult.Any())
            {
                for (int t = 0; t < textPointsList.Count; t++)
                {
                    // A fresh result is built for each start position. An empty keyword makes
                    // chars[0] throw as soon as any character is examined.
                    XTextInfo txtInfo = new XTextInfo();
                    //包含查找的关键字的第一个字，表示可能切割了关键字，需要合并处理
                    if (textPointsList[t].Text == chars[0].ToString())
                    {
                        //关键字大于一个字的时候的处理方式
                        if (keywordLen > 1)
                        {
                            // The characters at t, t+1 and so on are appended when they match the
                            // keyword at the same position, and a mismatch is skipped rather than
                            // ending the loop. For the keyword 甲方, 甲 followed by 方 appends both
                            // and is kept, while 甲 followed by 乙 appends only 甲 and is dropped by
                            // the Contains check.
                            for (int k = 0; k < chars.Count; k++)
                            {
                                if (t + k < textPointsList.Count && textPointsList[t + k].Text == chars[k].ToString())
                                {
                                    txtInfo.appendText(textPointsList[t + k]);
                                }
                            }
                        }
                        else
                        {
                            //处理只有一个关键字的情况
                            txtInfo.appendText(textPointsList[t]);
                        }
                        //确保添加的文本和关键字一致
                        if (txtInfo.Text.Contains(sKeyword))
                        {
                            //关键字坐标增加到集合中
                            location.TextLocationInfo.Add(txtInfo);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// RSA关键字盖章
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="signImage"></param>
        /// <param name="certificate"></param>
        /// <param name="SignKeyWord"></param>
        /// <returns></returns>
        public static bool RSAKeySignPdf2(string sourceFile, string destFile, string signImage, CertificateX certificate, string SignKeyWord)
        {
            // The reader is replaced after every match, so it is declared outside try for the
            // finally block.
            PdfReader reader = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };

                reader = new PdfReader(sourceFile);
                Image gif = Image.GetInstance(signImage);
                int n = reader.NumberOfPages;
                iTextSharp.text.Rectangle psize = reader.GetPageSize(1);
                float width = psize.Width;
                string tempPDF = AppDomain.CurrentDomain.BaseDirectory + "uploads/temp.pdf";
                //记录系统时间
                DateTime signingDateTime = DateTime.Now;
                int sealCount = 0;
                // The page loop and seal placement work the same way as in the SM2 keyword path:
                // each match is signed on its own page and appended as a new revision.
                for (int i = 1, j = 1; j <= n; j++)
                {
                    //每次读取按页，按页搜索关键字
                    PdfLocation locationStrategy = new PdfLocation();
                    PdfReaderContentParser contentParser = new PdfReaderContentParser(reader);
                    contentParser.ProcessContent(j, locationStrategy);
                    SearchKeywords(locationStrategy, SignKeyWord);
                    if (locationStrategy.TextLocationInfo.Count > 0)
                    {
                        for(int k=0;k< locationStrategy.TextLocationInfo.Count; k++)
                        {
                            XTextInfo info = locationStrategy.TextLocationInfo[k];
                            // The corner's text form is split on the comma into x and y and parsed
                            // with float.Parse.
                            string[] topLeft = info.TopLeft.ToString().Split(char.Parse(","));
                            float left = float.Parse(topLeft[0]);
                            float top = float.Parse(topLeft[1]);

                            string[] bottomRight = info.BottomRight.ToString().Split(char.Parse(","));
                            float right = float.Parse(bottomRight[0]);
                            float bottom = float.Parse(bottomRight[1]);

                            // This is the centre of the keyword's box, used for all of the seal's
                            // edges.
                            float lx = ((right - left) / 2) + left;
                            float ly = ((top - bottom) / 2) + bottom;

                            // A 120×120 image gives a 90×90 seal. Around a centre of (120, 514)
                            // the box spans x 75 to 165 and y 469 to 559.
                            float sealWidth = gif.Width * 3 / 4;
                            float sealHeight = gif.Height * 3 / 4;

                            // The left and top edges come from the keyword's centre, as do
                            // the right and bottom edges.
                            float sealLeft = lx - sealWidth / 2;
                            float sealTop = ly + sealHeight / 2;

                            float sealRight = lx + sealWidth / 2;
                            float sealBottom = ly - sealHeight / 2;

                            // A new signer is made per match, so each match is its own detached
                            // signature.
                            IExternalSignature external = new UkeyRSASignature(certificate);
                            using (FileStream signature = new FileStream(destFile, FileMode.Create))
                            {
                                using (PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true))
                                {
                                    PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                                    appearance.Acro6Layers = true;
                                    appearance.SignatureGraphic = (gif);
                                    appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                                    appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                                    appearance.SignDate = signingDateTime;
                                    appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(sealLeft, sealTop, sealRight, sealBottom), j, appearance.GetNewSigName());
                                    // iText builds the CMS container around the key's signature,
                                    // with no CRL, OCSP or timestamp.
                                    MakeSignature.SignDetached(appearance, external, chain, null, null, null, 0, CryptoStandard.CMS);
                                    sealCount++;
                                }
                            }
                            if (reader != null)
                            {
                                reader.Close();
                            }

                            // The copy is reopened because the next match empties destFile while
                            // writing it.
                            File.Copy(destFile, tempPDF, true);
                            reader = new PdfReader(tempPDF);
                        }
                    }
                }
                if (reader != null)
                {
                    reader.Close();
                }
                // When nothing matched, destFile is neither written nor copied here, and the
                // method still returns true.
                if (File.Exists(tempPDF)) File.Delete(tempPDF);
                return true;
            }
            catch (Exception e)
            {
                //写调试日志
                LogHelper.ShowMsg("RSAKeySignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Finds every keyword match on all pages first, then puts one RSA signature over them. The
        /// visible field sits at the first match, and KeyWordsSignatureContainer receives every
        /// page and box pair. The signature is computed outside iText and written into the reserved
        /// slot of destFile.
        /// </summary>
        public static bool RSAKeySignPdf(string sourceFile, string destFile, string signImage, CertificateX certificate, string SignKeyWord, ref string msg)
        {
            PdfReader reader = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };
                string tempPDF = AppDomain.CurrentDomain.BaseDirectory + "uploads/temp.pdf";
                string tempPath = System.IO.Path.GetTempPath();
                tempPDF = System.IO.Path.Combine(tempPath, "hrtemp.tmp");
                // The prepared revision goes to hrtemp.tmp in the system temp folder, deleted
                // first because OpenWrite does not shorten an existing file.
                if (System.IO.File.Exists(tempPDF)) File.Delete(tempPDF);
                string sig = "";
                string newSigName = "";
                reader = new PdfReader(sourceFile);
                int n = reader.NumberOfPages;
                Image gif = Image.GetInstance(signImage);
                List<KeyWordsInfoModel> keyWordsList = new List<KeyWordsInfoModel>();
                // All pages are scanned in the original file before anything is written, so every
                // position refers to the unsigned pages.
                for (int i = 1; i <= n; i++)
                {
                    
                    //每次读取按页，按页搜索关键字
                    PdfLocation locationStrategy = new PdfLocation();
                    PdfReaderContentParser contentParser = new PdfReaderContentParser(reader);
                    contentParser.ProcessContent(i, locationStrategy);
                    SearchKeywords(locationStrategy, SignKeyWord);
                    if (locationStrategy.TextLocationInfo.Count > 0)
                    {
                        for (int k = 0; k < locationStrategy.TextLocationInfo.Count; k++)
                        {
                            XTextInfo info = locationStrategy.TextLocationInfo[k];
                            string[] topLeft = info.TopLeft.ToString().Split(char.Parse(","));
                            float left = float.Parse(topLeft[0]);
                            float top = float.Parse(topLeft[1]);

                            string[] bottomRight = info.BottomRight.ToString().Split(char.Parse(","));
                            float right = float.Parse(bottomRight[0]);
                            float bottom = float.Parse(bottomRight[1]);
                            float lx = ((right - left) / 2) + left;
                            float ly = ((top - bottom) / 2) + bottom;

                            float sealWidth = gif.Width * 3 / 4;
                            float sealHeight = gif.Height * 3 / 4;
                            // This box is given lower-left corner first. A centre of (120, 514)
                            // with a 90×90 seal gives (75, 469, 165, 559).
                            keyWordsList.Add(new KeyWordsInfoModel(i, new iTextSharp.text.Rectangle(lx - sealWidth / 2, ly - sealHeight / 2, lx + sealWidth / 2, ly + sealHeight / 2)));
                        }
                    }
                }
                if (keyWordsList.Count > 0)
                {
                    using (FileStream signature = System.IO.File.OpenWrite(tempPDF))
                    {
                        Stream data = null;
                        PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true);
                        PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                        appearance.Acro6Layers = true;
                        appearance.SignatureGraphic = (gif);
                        appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                        appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                        //设置图章的印签字段，SetVisibleSignature(Rectangle pageRect,int page,string fieldName)字段是指印签字段
                        newSigName = Guid.NewGuid().ToString().Replace("-", "");
                        // The visible field uses the first match, and the whole list goes to the
                        // container.
                        appearance.SetVisibleSignature(keyWordsList[0].rect, keyWordsList[0].page, newSigName);

                        LogHelper.ShowMsg("RSAKeySignPdf:{0}", "1");
                        // The container gets the appearance and every match, and 8192 bytes are
                        // reserved for the signature.
                        IExternalSignatureContainer external = new KeyWordsSignatureContainer(appearance, PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED, keyWordsList);

                        MakeSignature.SignExternalContainer(appearance, external, 8192);
                        LogHelper.ShowMsg("RSAKeySignPdf:{0}", "11");
                        // The range stream is read after the ByteRange is fixed, so the digest
                        // covers the prepared file except the reserved contents.
                        data = appearance.GetRangeStream();
                        IExternalSignature ukeySignature = new UkeyRSASignature(certificate);
                        string hashAlgorithm = ukeySignature.GetHashAlgorithm();
                        PdfPKCS7 pkc = new PdfPKCS7(null, chain, hashAlgorithm, false);
                        byte[] bytesToSign = DigestAlgorithms.Digest(data, hashAlgorithm);
                        byte[] authAttr = pkc.getAuthenticatedAttributeBytes(bytesToSign, null, null, CryptoStandard.CMS);
                        byte[] signedMessageDigest = ukeySignature.Sign(authAttr);
                        pkc.SetExternalDigest(signedMessageDigest, null, ukeySignature.GetEncryptionAlgorithm());
                        byte[] encodedSigData = pkc.GetEncodedPKCS7(bytesToSign, null, null, null, CryptoStandard.CMS);
                        // The container is padded to the 8192 bytes reserved above; a longer one
                        // makes the copy throw.
                        byte[] paddedSig = new byte[8192];
                        System.Array.Copy(encodedSigData, 0, paddedSig, 0, encodedSigData.Length);
                        sig = Convert.ToBase64String(paddedSig);
                    }
                    byte[] paddedSigData = Convert.FromBase64String(sig);
                    LogHelper.ShowMsg("RSAKeySignPdf:{0}", "12");

                    using (PdfReader revisionReader = new PdfReader(tempPDF))
                    {
                        LogHelper.ShowMsg("RSAKeySignPdf:{0}", "13");
                        using (FileStream signature = new FileStream(destFile, FileMode.Create))
                        {
                            LogHelper.ShowMsg("RSAKeySignPdf:{0}", "14");
                            IExternalSignatureContainer external = new MyExternalSignatureContainer(paddedSigData);
                            LogHelper.ShowMsg("RSAKeySignPdf:{0}", "15");
                            // iText's SignDeferred fills the reserved slot of the named field in
                            // destFile.
                            MakeSignature.SignDeferred(revisionReader, newSigName, signature, external);
                            LogHelper.ShowMsg("RSAKeySignPdf:{0}", "46");
                        }
                        LogHelper.ShowMsg("RSAKeySignPdf:{0}", "47");
                    }
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
                else
                {
                    // With no match the source is copied without the overwrite flag, so an
                    // existing destFile makes File.Copy throw and the method returns false.
                    System.IO.File.Copy(sourceFile, destFile);
                }
                if (reader != null)
                {
                    reader.Close();
                }
                if (File.Exists(tempPDF)) File.Delete(tempPDF);
                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.ShowMsg("RSAQFSignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// RSA骑缝章
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="signImage"></param>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static bool RSAQFSignPdf2(string sourceFile, string destFile, string signImage, CertificateX certificate)
        {
            // Gives every page its own detached RSA signature with that page's slice of the seal,
            // one revision per page.
            PdfReader reader = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };

                reader = new PdfReader(sourceFile);
                // The slice array is indexed by page below, so it must hold at least one slice per
                // page.
                System.Drawing.Image[] image = ImageManager.GetImage(signImage, reader.NumberOfPages);
                int n = reader.NumberOfPages;
                // Only page 1's size is read, and its width and half height are used on every
                // page.
                iTextSharp.text.Rectangle psize = reader.GetPageSize(1);
                float width = psize.Width;
                float height = psize.Height / 2;
                string tempPDF = AppDomain.CurrentDomain.BaseDirectory + "uploads/temp.pdf";
                //记录系统时间
                DateTime signingDateTime = DateTime.Now;
                for (int i = 1; i <= n; ++i)
                {
                    IExternalSignature external = new UkeyRSASignature(certificate);

                    using (FileStream signature = new FileStream(destFile, FileMode.Create))
                    {
                        using (PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true))
                        {
                            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                            appearance.Acro6Layers = true;
                            Image gif = Image.GetInstance(image[i - 1], ImageFormat.Gif);
                            appearance.SignatureGraphic = (gif);
                            appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                            appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                            appearance.SignDate = signingDateTime;
                            // Here the floor of 10 applies after the three-quarter scaling; in
                            // SM2QFSignPdf it applies to the raw width.
                            float sealWidth = gif.Width * 3 / 4;
                            if (sealWidth < 10)
                            {
                                sealWidth = 10;
                            }
                            float sealHeight = gif.Height * 3 / 4;
                            // Each slice is placed on its own page i, against the right edge at half the
                            // page height.
                            appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(width, height, width - sealWidth, height + sealHeight), i, appearance.GetNewSigName());
                            MakeSignature.SignDetached(appearance, external, chain, null, null, null, 0, CryptoStandard.CMS);
                        }
                    }
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    // The copy is reopened only between pages; after the last page there is
                    // nothing left to read.
                    if (i < n)
                    {
                        File.Copy(destFile, tempPDF, true);
                        reader = new PdfReader(tempPDF);
                    }
                }
                if (File.Exists(tempPDF)) File.Delete(tempPDF);
                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.ShowMsg("RSAQFSignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }


        /// <summary>
        /// Puts one RSA signature over a seal split across all pages. The visible field on page 1
        /// shows the first image, and PagingSignatureContainer receives every image. The signature
        /// is computed outside iText and written into the reserved slot of destFile.
        /// </summary>
        public static bool RSAQFSignPdf(string sourceFile, string destFile, string signImage, CertificateX certificate, ref string msg)
        {
            PdfReader reader = null;
            try
            {
                X509CertificateParser _parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { _parser.ReadCertificate(Convert.FromBase64String(certificate.Content)) };
                string tempPDF = AppDomain.CurrentDomain.BaseDirectory + "uploads/temp.pdf";
                string tempPath = System.IO.Path.GetTempPath();
                tempPDF = System.IO.Path.Combine(tempPath, "hrtemp.tmp");
                // The prepared revision goes to hrtemp.tmp in the system temp folder, deleted
                // first because OpenWrite does not shorten an existing file.
                if (System.IO.File.Exists(tempPDF)) File.Delete(tempPDF);
                string sig = "";
                string newSigName = "";
                reader = new PdfReader(sourceFile);
                using (FileStream signature = System.IO.File.OpenWrite(tempPDF))
                {
                    int n = reader.NumberOfPages;
                    iTextSharp.text.Rectangle psize = reader.GetPageSize(1);
                    float width = psize.Width;
                    float height = psize.Height / 2;
                    //记录系统时间
                    DateTime signingDateTime = DateTime.Now;
                    // GetImgAllList is asked for n images with a further argument of 4. The first
                    // image is drawn in the page 1 field and the whole list goes to the container.
                    List<Bitmap> image = ImageManager.GetImgAllList(signImage, n, 4);
                    Image gif = Image.GetInstance(image[0], ImageFormat.Gif);
                    float sealWidth = gif.Width * 3 / 4;
                    float sealHeight = gif.Height * 3 / 4;
                    Stream data = null;
                    PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0', null, true);
                    PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                    appearance.Acro6Layers = true;
                    appearance.SignatureGraphic = (gif);
                    appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                    appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                    newSigName = Guid.NewGuid().ToString().Replace("-", "");
                    // The field reaches from page 1's right edge inward at half its height, three
                    // quarters of the first image's size.
                    appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(width, height, width - sealWidth, height + sealHeight), 1, newSigName);
                    
                    LogHelper.ShowMsg("RSAQFSignPdf:{0}", "1");
                    IExternalSignatureContainer external = new PagingSignatureContainer(appearance, PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED, image);

                    // 8192 bytes are reserved, matching the padded container built below.
                    MakeSignature.SignExternalContainer(appearance, external, 8192);
                    LogHelper.ShowMsg("RSAQFSignPdf:{0}", "11");
                    // The range stream is read after the ByteRange is fixed, so the digest covers
                    // the prepared file except the reserved contents.
                    data = appearance.GetRangeStream();
                    IExternalSignature ukeySignature = new UkeyRSASignature(certificate);
                    string hashAlgorithm = ukeySignature.GetHashAlgorithm();
                    PdfPKCS7 pkc = new PdfPKCS7(null, chain, hashAlgorithm, false);
                    byte[] bytesToSign = DigestAlgorithms.Digest(data, hashAlgorithm);
                    byte[] authAttr = pkc.getAuthenticatedAttributeBytes(bytesToSign, null, null, CryptoStandard.CMS);
                    byte[] signedMessageDigest = ukeySignature.Sign(authAttr);
                    pkc.SetExternalDigest(signedMessageDigest, null, ukeySignature.GetEncryptionAlgorithm());
                    byte[] encodedSigData = pkc.GetEncodedPKCS7(bytesToSign, null, null, null, CryptoStandard.CMS);
                    // The container is padded to the 8192 reserved bytes; a longer one makes the
                    // copy throw.
                    byte[] paddedSig = new byte[8192];
                    System.Array.Copy(encodedSigData, 0, paddedSig, 0, encodedSigData.Length);
                    sig = Convert.ToBase64String(paddedSig);
                }
                byte[] paddedSigData = Convert.FromBase64String(sig);
                LogHelper.ShowMsg("RSAQFSignPdf:{0}", "12");

                using (PdfReader revisionReader = new PdfReader(tempPDF))
                {
                    LogHelper.ShowMsg("RSAQFSignPdf:{0}", "13");
                    using (FileStream signature = new FileStream(destFile, FileMode.Create))
                    {
                        LogHelper.ShowMsg("RSAQFSignPdf:{0}", "14");
                        IExternalSignatureContainer external = new MyExternalSignatureContainer(paddedSigData);
                        LogHelper.ShowMsg("RSAQFSignPdf:{0}", "15");
                        // The local SignDeferred writes the prepared file into destFile with the
                        // container in the reserved slot.
                        SignDeferred(revisionReader, newSigName, signature, external);
                        LogHelper.ShowMsg("RSAQFSignPdf:{0}", "46");
                    }
                    LogHelper.ShowMsg("RSAQFSignPdf:{0}", "47");
                }

                if (reader != null)
                {
                    reader.Close();
                }
                return true;
            }
            catch (System.Exception e)
            {
                LogHelper.ShowMsg("RSAQFSignPdf:{0}", e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        #endregion

        #region 获取签名摘要，将签名值合并到PDF
        /// <summary>
        /// 得到待签名内容摘要
        /// </summary>
        /// <param name="unsignedPdf"></param>
        /// <param name="tempPdf"></param>
        /// <param name="signatureFieldName"></param>
        /// <param name="signImage"></param>
        /// <returns></returns>
        public static string GetBytesToSign(string unsignedPdf, string tempPdf, string signatureFieldName, string signImage)
        {
            // The temp file is deleted first because OpenWrite does not shorten an existing file.
            if (File.Exists(tempPdf)) File.Delete(tempPdf);
            using (PdfReader reader = new PdfReader(unsignedPdf))
            {
                using (FileStream signature = File.OpenWrite(tempPdf))
                {
                    iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(signImage);
                    // Without the append argument the stamper writes a complete new file rather
                    // than an incremental revision.
                    PdfStamper stamper = PdfStamper.CreateSignature(reader, signature, '\0');
                    PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                    appearance.Acro6Layers = true;
                    // The field is a fixed 200×200 box at the lower-left of page 1 under the
                    // caller's field name, and the same name must later go to EmbedSignature.
                    appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(0, 0, 200, 200), 1, signatureFieldName);
                    appearance.SignatureGraphic = image;
                    appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                    IExternalSignatureContainer external = new com.itextpdf.text.pdf.security.ExternalBlankSignatureContainer(PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED);
                    // The blank container reserves 8192 bytes and writes no signature into them.
                    MakeSignature.SignExternalContainer(appearance, external, 8192);
                    // SHA-256 of the byte range stream gives 32 bytes, which are returned as 44
                    // Base64 characters.
                    byte[] hash = SHA256.Create().ComputeHash(appearance.GetRangeStream());
                    return Convert.ToBase64String(hash);
                }
            }
        }

        /// <summary>
        /// 将签名值添加到PDF文件
        /// </summary>
        /// <param name="tempPdf"></param>
        /// <param name="signedPdf"></param>
        /// <param name="signatureFieldName"></param>
        /// <param name="signature"></param>
        public static void EmbedSignature(string tempPdf, string signedPdf, string signatureFieldName, string signature)
        {
            // The signature must be Base64. Its decoded bytes have to fit the 8192 bytes reserved
            // by GetBytesToSign for the same tempPdf and field name.
            byte[] paddedSigData = Convert.FromBase64String(signature);
            using (PdfReader reader = new PdfReader(tempPdf))
            {
                using (FileStream signatureFile = new FileStream(signedPdf, FileMode.Create))
                {
                    IExternalSignatureContainer external = new MyExternalSignatureContainer(paddedSigData);
                    // iText's SignDeferred copies tempPdf into signedPdf with the given bytes in
                    // the named field's reserved slot.
                    MakeSignature.SignDeferred(reader, signatureFieldName, signatureFile, external);
                }
            }
        }
        #endregion
    }
}
