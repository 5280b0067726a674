/*
 * Prepares PDF seal signatures in two phases around an external signer and builds the SES
 * structures they carry. A GetBytesToSign method first writes a temporary PDF with a blank
 * signature placeholder, placed on one or several pages, straddling pages, or at keyword matches,
 * reports the new field name and returns an SM3 digest for signing elsewhere. EmbedSignature then
 * wraps the returned signature and certificate with the matching TBS_Sign into an SES_Signature
 * and writes it into that field of the same temporary PDF. The methods that take msg catch
 * exceptions and report them there with a null or false result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using iTextSharp.text.pdf.parser;
using com.itextpdf.text.pdf.security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Asn1.GM;
using System.IO;
using Org.BouncyCastle.X509;
using System.Web;
using NordaLio;

namespace NordaLio
{
    public class CAShareSign
    {
        /// <summary>
        /// 构建原始签名数据
        /// </summary>
        /// <param name="toSign"></param>
        /// <returns></returns>
        public static string BuildSignatureOriginalText(TBS_Sign toSign)
        {
            // DER gives the structure one fixed byte form, which is then carried as Base64 text.
            return Convert.ToBase64String(toSign.ToAsn1Object().GetEncoded());
        }

        /// <summary>
        /// 构建对电子印章标识的待签名数据
        /// </summary>
        /// <param name="sESeal"></param>
        /// <param name="array"></param>
        /// <returns></returns>
        public static TBS_Sign BuildTBS_Sign(string sESeal, byte[] array)
        {
            // The supplied bytes become the data field as a bit string, alongside a fixed integer
            // 4, the current time, the fixed name "Signature.xml" and no extension data.
            DerBitString inputString = new DerBitString(array);
            // sESeal must be Base64 of a DER-encoded seal; bad Base64 or a bad structure throws,
            // since nothing here catches.
            SESeal upcertSeal = SESeal.GetInstance((Convert.FromBase64String(sESeal)));
            TBS_Sign toSign = new TBS_Sign(new DerInteger(4),
                upcertSeal, new DerGeneralizedTime(DateTime.Now),
                inputString, new DerIA5String("Signature.xml"), null);
            return toSign;
        }

        public static string BuildOriSignDataBase64(string sESeal)
        {
            string strRet = "";
            try
            {
                SESeal upcertSeal = SESeal.GetInstance((Convert.FromBase64String(sESeal)));
                ExtensionDatas tempExtData = new ExtensionDatas();
                // The chain text is Base64-decoded before it is stored, so if it is not valid
                // Base64 the whole method returns an empty string.
                string strCaPath = CertChainsUtil.CertificateChain("");
                tempExtData.Add(new ExtData(new DerObjectIdentifier("1.2.840.113549.1.1.5"), DerBoolean.True, new DerOctetString(Convert.FromBase64String(strCaPath))));
                // The host values are turned into bytes with the system's default code page, so
                // the same text can give different bytes under a different locale.
                tempExtData.Add(new ExtData(new DerObjectIdentifier("1.2.840.113549.1.1.1"), DerBoolean.True, new DerOctetString(System.Text.Encoding.Default.GetBytes(SystemUtil.DiskSerialNumber()))));
                tempExtData.Add(new ExtData(new DerObjectIdentifier("1.2.840.113549.1.1.2"), DerBoolean.True, new DerOctetString(System.Text.Encoding.Default.GetBytes(SystemUtil.GetMacAddress()))));
                tempExtData.Add(new ExtData(new DerObjectIdentifier("1.2.840.113549.1.1.3"), DerBoolean.True, new DerOctetString(System.Text.Encoding.Default.GetBytes(SystemUtil.GetCpuSerialNumber()))));
                tempExtData.Add(new ExtData(new DerObjectIdentifier("1.2.840.113549.1.1.4"), DerBoolean.True, new DerOctetString(System.Text.Encoding.Default.GetBytes(SystemUtil.GetLocalIpAddress()))));
                //待签名数据：印章、本机信息扩展，摘要为印章的SM3
                TBS_Sign toSign = new TBS_Sign(new DerInteger(4),
                    upcertSeal, new DerGeneralizedTime(DateTime.Now),
                    new DerBitString(GetHash2(upcertSeal.GetEncoded())), new DerIA5String("Signature.xml"), tempExtData);
                strRet = BuildSignatureOriginalText(toSign);
            }
            catch (Exception)
            {
                // Any exception while building the structure yields an empty string instead of
                // propagating.
                strRet = "";
            }
            return strRet;



        }

        /// <summary>
        /// 准备需要通过算法签名机认证的计算摘要值
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="tempPdf"></param>
        /// <param name="signImage"></param>
        /// <param name="pageList"></param>
        /// <param name="lx"></param>
        /// <param name="ly"></param>
        /// <param name="signatureFieldName"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static byte[] GetBytesToSign(string sourceFile, string tempPdf, string signImage, List<int> pageList, float lx, float ly, ref string signatureFieldName, ref string msg)
        {
            msg = "";
            try
            {
                // File.OpenWrite does not truncate an existing file, so an old, longer temp file
                // is deleted first to avoid stale trailing bytes.
                if (File.Exists(tempPdf))
                    File.Delete(tempPdf);
                using (PdfReader reader = new PdfReader(sourceFile))
                {
                    using (FileStream fs = File.OpenWrite(tempPdf))
                    {
                        Image image = Image.GetInstance(signImage);
                        // Append mode keeps the original file bytes and adds the signature as an
                        // incremental update, with the PDF version left as it is.
                        PdfStamper stamper = PdfStamper.CreateSignature(reader, fs, '\0', null, true);
                        PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                        appearance.Acro6Layers = true;
                        appearance.SignatureGraphic = image;
                        appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                        appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                        // The generated field name goes back through the ref parameter because
                        // EmbedSignature needs it to find the placeholder to fill.
                        signatureFieldName = appearance.GetNewSigName();
                        // The box starts at (lx, ly) on the first listed page and is three
                        // quarters of the image's size; a 200 by 160 image at (100, 50) gives
                        // corners (100, 50) and (250, 170).
                        appearance.SetVisibleSignature(new Rectangle(lx, ly, lx + image.Width * 3f / 4f, ly + image.Height * 3f / 4f), pageList[0], signatureFieldName);
                        // With one page a plain blank container is enough; with more,
                        // BatchSignatureContainer adds the extra widgets and removes the first
                        // page from pageList.
                        if (pageList.Count == 1)
                        {
                            IExternalSignatureContainer external = new ExternalBlankSignatureContainer(new PdfName("GM.PKILite"), new PdfName("GM.sm2seal"));
                            // This reserves 80002 bytes for the signature contents and writes the
                            // temp PDF with that space left empty.
                            MakeSignature.SignExternalContainer(appearance, external, 80002);
                        }
                        else
                        {
                            IExternalSignatureContainer external = new BatchSignatureContainer(appearance, new PdfName("GM.PKILite"), new PdfName("GM.sm2seal"), pageList);
                            MakeSignature.SignExternalContainer(appearance, external, 80002);
                        }
                        // The digest covers the prepared file's signed byte range, which is
                        // everything except the reserved contents.
                        return GetHash(appearance.GetRangeStream());
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                // An empty pageList also ends here, since pageList[0] throws.
                return null;
            }
        }

        /// <summary>
        /// OCX合并文件时
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="tempPdf"></param>
        /// <param name="signImage"></param>
        /// <param name="pageList"></param>
        /// <param name="lx"></param>
        /// <param name="ly"></param>
        /// <param name="signatureFieldName"></param>
        /// <param name="msg"></param>
        /// <param name="pdfbufferlen"></param>
        /// <returns></returns>
        public static byte[] GetBytesToSignMerge(string sourceFile, string tempPdf, string signImage, List<int> pageList, float lx, float ly, ref string signatureFieldName, ref string msg,ref int pdfbufferlen)
        {
            msg = "";
            try
            {
                if (File.Exists(tempPdf))
                    File.Delete(tempPdf);
                // The source file is read whole so that its length can be reported through
                // pdfbufferlen and its bytes digested at the end.
                byte[] sourceBytes = File.ReadAllBytes(sourceFile) ;
                pdfbufferlen = sourceBytes.Length;
                  using (PdfReader reader = new PdfReader(sourceFile))
                {
                    using (FileStream fs = File.OpenWrite(tempPdf))
                    {
                        Image image = Image.GetInstance(signImage);
                        PdfStamper stamper = PdfStamper.CreateSignature(reader, fs, '\0', null, true);
                        PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                        appearance.Acro6Layers = true;
                        appearance.SignatureGraphic = image;
                        appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                        appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                        // Unlike GetBytesToSign, the field name is a fixed prefix plus a dash-free
                        // GUID rather than the next name iTextSharp picks.
                        signatureFieldName = "HbpdfSingature" + System.Guid.NewGuid().ToString().Replace("-", "");
                        appearance.SetVisibleSignature(new Rectangle(lx, ly, lx + image.Width * 3f / 4f, ly + image.Height * 3f / 4f), pageList[0], signatureFieldName);
                        if (pageList.Count == 1)
                        {
                            IExternalSignatureContainer external = new ExternalBlankSignatureContainer(new PdfName("GM.PKILite"), new PdfName("GM.sm2seal"));
                            MakeSignature.SignExternalContainer(appearance, external, 80002);
                        }
                        else
                        {
                            IExternalSignatureContainer external = new BatchSignatureContainer(appearance, new PdfName("GM.PKILite"), new PdfName("GM.sm2seal"), pageList);
                            MakeSignature.SignExternalContainer(appearance, external, 80002);
                        }
                        // The returned digest covers the original source bytes, not the byte range
                        // of the temp file, even though the temp PDF is still written with its
                        // placeholder.
                        Stream data = new MemoryStream(sourceBytes);
                        byte[] hashdata = GetHash(data);
                        return hashdata;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 准备需要通过算法签名机认证的计算摘要值(骑缝章)
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="tempPdf"></param>
        /// <param name="signImage"></param>
        /// <param name="signatureFieldName"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static byte[] GetQFBytesToSign(string sourceFile, string tempPdf, string signImage,
            ref string signatureFieldName, ref string msg)
        {
            try
            {
                if (File.Exists(tempPdf))
                    File.Delete(tempPdf);
                using (PdfReader reader = new PdfReader(sourceFile))
                {
                    // The page count is passed with 4 to GetImgAllList; its first bitmap becomes
                    // the visible seal on page 1, and the whole list goes to
                    // PagingSignatureContainer.
                    int n = reader.NumberOfPages;//总页数
                    Rectangle r = reader.GetPageSize((1));//获取PDF第一页可视图形区
                    float x = r.Width; //页面宽度
                    // Example: on a 595 by 842 page, x is 595 and y is 421, so a 100 by 100 slice
                    // gives a 75 by 75 box spanning x 520 to 595 and y 421 to 496.
                    float y = r.Height / 2;// 页面高度的一半
                    DateTime dt = System.DateTime.Now;//获取当前时间
                    List<System.Drawing.Bitmap> stampList = ImageManager.GetImgAllList(signImage, n,4);
                    Image image = Image.GetInstance(stampList[0], System.Drawing.Imaging.ImageFormat.Gif);
                    float sealWidth = image.Width * 3 / 4;
                    float sealHeight = image.Height * 3 / 4;
                    using (FileStream fs = File.OpenWrite(tempPdf))
                    {
                        PdfStamper stamper = PdfStamper.CreateSignature(reader, fs, '\0', null, true);
                        PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                        appearance.Acro6Layers = true;
                        appearance.SignatureGraphic = image;
                        appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                        appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                        signatureFieldName = appearance.GetNewSigName();
                        // The first corner lies on the page's right edge and the second lies to
                        // its left, so the box sits flush with the right side of page 1, starting
                        // at mid-height.
                        appearance.SetVisibleSignature(
                        new iTextSharp.text.Rectangle(x, y, x - sealWidth, y + sealHeight), 1, signatureFieldName);

                        IExternalSignatureContainer external = new PagingSignatureContainer(appearance, new PdfName("GM.PKILite"),
                        new PdfName("GM.sm2seal"), stampList);
                        MakeSignature.SignExternalContainer(appearance, external, 80002);
                        return GetHash(appearance.GetRangeStream());
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// 准备需要通过算法签名机认证的计算摘要值(按关键字定位盖章)
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="tempPdf"></param>
        /// <param name="signImage"></param>
        /// <param name="SignKeyWord"></param>
        /// <param name="signatureFieldName"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static byte[] GetKeyBytesToSign(string sourceFile, string tempPdf, string signImage, string SignKeyWord,
            ref string signatureFieldName, ref string msg)
        {
            try
            {
                if (File.Exists(tempPdf))
                    File.Delete(tempPdf);
                using (PdfReader reader = new PdfReader(sourceFile))
                {
                    int n = reader.NumberOfPages;
                    //目标印章图片解析
                    Image image = Image.GetInstance(signImage);
                    List<KeyWordsInfoModel> KeyWordsRects = new List<KeyWordsInfoModel>();
                    Stream AllRangeStream = null;
                    //签章文件页数循环，定位到印章在页面中的位置加以收集。
                    for (int i = 1; i <= n; i++)
                    {
                        PdfLocation info = new PdfLocation();//位置提取策略
                        PdfReaderContentParser parser = new PdfReaderContentParser(reader);//读取pdf文件
                        parser.ProcessContent(i, info);//获取该页的行的详细信息
                        //根据关键字获取其关键字相对应的区块集合
                        UkeySign.SearchKeywords(info, SignKeyWord);
                        if (info.TextLocationInfo.Count > 0)
                        {
                            for (int j = 0; j < info.TextLocationInfo.Count; j++)
                            {
                                XTextInfo singleinfo = info.TextLocationInfo[j];
                                //计算关键字区块的中心点，作为印章中心
                                string[] Point1 = singleinfo.TopLeft.ToString().Split(',');
                                float point1x = float.Parse(Point1[0]) ;
                                float point1y = float.Parse(Point1[1]);
                                string[] Point2 = singleinfo.BottomRight.ToString().Split(',');
                                float point2x = float.Parse(Point2[0]);
                                float point2y = float.Parse(Point2[1]);
                                // The seal is centred on the match: TopLeft (100, 200) and
                                // BottomRight (160, 190) give centre (130, 195), and an 80 by 80
                                // image gives a box from (100, 165) to (160, 225).
                                float Middlex = (point2x - point1x) / 2 + point1x;
                                float Middley = (point1y - point2y) / 2 + point2y;
                                float sealWidth = image.Width * 3 / 4;
                                float sealHeight = image.Height * 3 / 4;
                                KeyWordsRects.Add(new KeyWordsInfoModel(i, new iTextSharp.text.Rectangle(Middlex - sealWidth / 2, Middley - sealHeight / 2, Middlex + sealWidth / 2, 
                                    Middley + sealHeight / 2)));
                 
                            }
                        }
                    }
                    //如果循环后获得该印章所对应部分需要盖章的地方，开始执行盖章
                    if (KeyWordsRects.Count > 0)
                    {
                        using (FileStream fs = File.OpenWrite(tempPdf))
                        {
                            PdfStamper stamper = PdfStamper.CreateSignature(reader, fs, '\0', null, true);
                            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                            appearance.Acro6Layers = true;
                            appearance.SignatureGraphic = image;
                            appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                            appearance.SignatureRenderingMode = RenderingMode.GRAPHIC_AND_DESCRIPTION;
                            signatureFieldName = appearance.GetNewSigName();
                            // The first match carries the main signature field; the full list,
                            // first entry included, goes to KeyWordsSignatureContainer.
                            appearance.SetVisibleSignature(KeyWordsRects[0].rect, KeyWordsRects[0].page, signatureFieldName);
                            
                            IExternalSignatureContainer external = new KeyWordsSignatureContainer(appearance, new PdfName("GM.PKILite"),
                                new PdfName("GM.sm2seal"), KeyWordsRects);
                            MakeSignature.SignExternalContainer(appearance, external, 80002);
                            return GetHash(appearance.GetRangeStream());
                        }
                    }
                    else
                    {
                        // When nothing matches, no temp file is created, and any old one has
                        // already been deleted above.
                        msg = "未发现该关键字";
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// toSign must be the same structure whose encoding was signed, and tempPdf and
        /// signatureFieldName must come from one GetBytesToSign call; p1Sign and sCert are Base64
        /// text of the signature value and the certificate.
        /// </summary>
        public static bool EmbedSignature(TBS_Sign toSign, string tempPdf, string signedPdf, string signatureFieldName, string p1Sign, string sCert, ref string msg)
        {
            try
            {
                DerBitString derBitString = new DerBitString(Convert.FromBase64String(p1Sign));
                DerOctetString derOcString = new DerOctetString(Convert.FromBase64String(sCert));
                // The seal signature combines the to-be-signed data, the certificate bytes, the
                // SM2-with-SM3 algorithm identifier and the signature bits, with a null final
                // field.
                SES_Signature ses_signature = new SES_Signature(toSign, derOcString, GMObjectIdentifiers.sm2sign_with_sm3, derBitString, null);
                byte[] sesSignatureBytes = ses_signature.ToAsn1Object().GetEncoded();
                using (var reader = new PdfReader(tempPdf))
                {
                    using (FileStream fs = File.Create(signedPdf))
                    {
                        // The container hands back these fixed encoded bytes, and SignDeferred
                        // writes them into the named field of a copy created or overwritten at
                        // signedPdf.
                        IExternalSignatureContainer external = new MyExternalSignatureContainer(sesSignatureBytes);
                        UkeySign.SignDeferred(reader, signatureFieldName, fs, external);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        public static byte[] GetHash(Stream data)
        {
            // The whole stream is read into memory in one call and then rewound so the caller can
            // reuse it from the start, so it must support Length and Seek.
            byte[] buffer = new byte[data.Length];
            data.Read(buffer, 0, buffer.Length);
            data.Seek(0, SeekOrigin.Begin);

            // SM3 over the buffer yields a 32-byte digest.
            SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(buffer, 0, buffer.Length);

            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);

            return hash;
        }

        /// <summary>
        /// Computes the same SM3 digest as GetHash, but over a byte array already in memory.
        /// </summary>
        public static byte[] GetHash2(byte[] bytes)
        {
            SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(bytes, 0, bytes.Length);

            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);

            return hash;
        }
        /// <summary>
        /// 计算文件的SM3哈希值
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal static byte[] ComputeSM3(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    SM3Digest digest = new SM3Digest();
                    // 32 bytes is the SM3 digest size, the value GetDigestSize gives in the other
                    // hash methods.
                    byte[] hash = new byte[32];
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {

                        // The file is hashed in 8 KiB chunks so large files are never loaded
                        // whole; only the n bytes actually read are fed in.
                        byte[] buffer = new byte[8192];
                        int n;
                        while ((n = fs.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            digest.BlockUpdate(buffer, 0, n);
                        }
                    }

                    digest.DoFinal(hash, 0);

                    return hash;
                }
                else
                {
                    // A missing file, like any exception while reading, yields null rather than an
                    // error.
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
