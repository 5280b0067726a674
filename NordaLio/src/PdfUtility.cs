/*
 * Reads signature information from PDF files and can remove a signature. GetPdfInfo and
 * GetPdfSealInfo report page, size and signature-field data. GetSignatureSealInfo picks a
 * verification path from the signature dictionary's /Filter: the SM2 path parses an SES signature
 * from /Contents and checks it against an SM3 hash of the signed byte ranges, while the RSA path
 * uses iText's PdfPKCS7 verification. DelSignature uses the same /Filter test to compare the
 * certificate selected through CryptApi with the seal's certificate before it clears the field and
 * writes a new file.
 */
using Newtonsoft.Json;
using AlriRo;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1.X509;
using iTextSharp.text.pdf.parser;
using iTextSharp.text.io;
using NordaLio.Model;

namespace NordaLio
{
    public class PdfUtility
    {
        /// <summary>
        /// Any failure while opening or reading the file, such as a missing file or a damaged PDF,
        /// makes this return null rather than a partial model. Width and height come only from page
        /// 1.
        /// </summary>
        public static PdfInfoModel GetPdfInfo(string sourceFile)
        {
            PdfInfoModel model = new PdfInfoModel();
            try
            {
                using (PdfReader reader = new PdfReader(sourceFile))
                {
                    AcroFields af = reader.AcroFields;
                    IList<string> lsSignature = af.GetSignatureNames();
                    model.sealnums = lsSignature.Count;
                    model.pagenums = reader.NumberOfPages;
                    Rectangle pSize = reader.GetPageSize(1);
                    model.height = pSize.Height;
                    model.width = pSize.Width;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return model;
        }

        /// <summary>
        /// 获取文档的印章信息
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="ShowYx">查询位置时--居中找下一个关键字--考虑是否影响其他业务及SearchKeywords(1/0)</param>
        /// <returns></returns>
        public static List<PdfSealInfoModel> GetPdfSealInfo(string sourceFile, bool ShowYx = false)
        {
            List<PdfSealInfoModel> lis = new List<PdfSealInfoModel>();
            using (PdfReader reader = new PdfReader(sourceFile))
            {
                AcroFields af = reader.AcroFields;
                foreach (string signatureName in af.GetSignatureNames())
                {
                    //页码、左下角、右上角
                    float[] pos = af.GetFieldPositions(signatureName);
                    // GetFieldPositions returns the page followed by the lower-left and
                    // upper-right corners of the field's first widget. For example, [2, 100, 200,
                    // 250, 300] gives page 2, x 100, y 200, width 150 and height 100.
                    PdfSealInfoModel model = new PdfSealInfoModel() { name = signatureName, page = (int)pos[0], x = pos[1], y = pos[2], width = pos[3] - pos[1], height = pos[4] - pos[2] };
                    if (ShowYx)
                    {
                        // Each call reopens the file. A failed lookup returns null, so the ?.
                        // operator leaves lis null instead of throwing.
                        model.lis = GetSignatureSealInfo(sourceFile, signatureName)?.lis;
                    }
                    lis.Add(model);
                }
            }
            return lis;
        }

        private static SignatureSealInfoModel GetSM2SignatureSealInfo(byte[] singedValueBuffer, byte[] rangeHash)
        {
            // The six zero bytes come after the DER object. Only the first ASN.1 object is read,
            // so the padding is never parsed.
            byte[] lastByte = new byte[3 * 2];
            byte[] sigbuffer = singedValueBuffer.Concat(lastByte).ToArray();
            string signValue = Convert.ToBase64String(sigbuffer);

            SignatureSealInfoModel model = new SignatureSealInfoModel();
            //只读第一个对象，补上的0不参与解析
            Asn1Sequence seq = Asn1Sequence.GetInstance(new Asn1InputStream(sigbuffer).ReadObject());
            SES_Signature sesSignature = SES_Signature.GetInstance(seq);
            TBS_Sign toSign = sesSignature.ToSign;
            byte[] certBytes = sesSignature.Cert.GetOctets();
            DateTime dt = toSign.TimeInfo.ToDateTime().ToLocalTime();
            model.cert = Convert.ToBase64String(certBytes);
            System.Security.Cryptography.X509Certificates.X509Certificate2 X509cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(certBytes);
            model.subject = X509cert.Subject;
            model.alg = "SM3withSM2";
            model.reason = "验证PDF的完整性及签名者身份";
            model.local = GetIP();
            model.date = dt.ToString("yyyy-MM-dd HH:mm:ss");
            //签名值是锁对TBS_Sign签名原文（DER的Base64）的SM2签名，dataHash是签章范围的SM3摘要
            ISigner signer = SignerUtilities.GetSigner("SM3withSM2");
            // The SM2 signature is checked against the UTF-8 bytes of the original text that
            // CAShareSign builds from TBS_Sign, using the public key from the embedded
            // certificate.
            signer.Init(false, new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(certBytes).GetPublicKey());
            byte[] tbs = System.Text.Encoding.UTF8.GetBytes(CAShareSign.BuildSignatureOriginalText(toSign));
            signer.BlockUpdate(tbs, 0, tbs.Length);
            // The seal counts as valid only when the signature verifies and the DataHash stored in
            // the seal equals the hash of the document's signed byte ranges, so a change to either
            // makes this false.
            bool v = signer.VerifySignature(sesSignature.Signature.GetOctets()) && toSign.DataHash.GetOctets().SequenceEqual(rangeHash);
            DateTime validEnd = toSign.Eseal.ESealInfo.Property.ValidEnd.ToDateTime().ToLocalTime();
            // The signing time, already converted to local time, must fall before both the
            // certificate's NotAfter and the seal's ValidEnd.
            bool inTime = X509cert.NotAfter > dt && validEnd > dt;
            List<ValidInfoModel> lis = new List<ValidInfoModel>();
            lis.Add(new ValidInfoModel() { isvalid = v, remark = v ? "自签名以来，文档未被修改" : "文档被修改" });
            // This certificate-status entry is always reported as false, because no online status
            // check is done on either path.
            lis.Add(new ValidInfoModel() { isvalid = false, remark = "无法在线获取证书状态" });
            lis.Add(new ValidInfoModel() { isvalid = inTime, remark = inTime ? "签章时间在证书和印章有效期内" : "签章时间不在证书和印章有效期内" });
            model.lis = lis;
            return model;
        }

        private static SignatureSealInfoModel GetRSASignatureSealInfo(AcroFields acroFields, string signatureName)
        {
            SignatureSealInfoModel model = new SignatureSealInfoModel();
            // iText parses the PKCS#7 data of the named signature. Verify then checks the
            // signature over the signed data.
            PdfPKCS7 pk = acroFields.VerifySignature(signatureName);
            DateTime dt = pk.SignDate;
            // The first certificate in the PKCS#7 list is the one reported and checked for
            // validity.
            model.cert = Convert.ToBase64String(pk.Certificates.First().GetEncoded());
            System.Security.Cryptography.X509Certificates.X509Certificate2 X509cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(pk.Certificates.First().GetEncoded());
            model.subject = X509cert.Subject;
            model.alg = "sha1WithRSA";
            model.reason = "验证PDF的完整性及签名者身份";
            model.local = GetIP();
            model.date = dt.ToString("yyyy-MM-dd HH:mm:ss");
            bool v = pk.Verify();
            List<ValidInfoModel> lis = new List<ValidInfoModel>();
            lis.Add(new ValidInfoModel() { isvalid = v, remark = v ? "自签名以来，文档未被修改" : "文档被修改" });
            lis.Add(new ValidInfoModel() { isvalid = false, remark = "无法在线获取证书状态" });
            // Unlike the SM2 path, only the certificate's NotAfter is compared with the signing
            // time here.
            lis.Add(new ValidInfoModel() { isvalid = X509cert.NotAfter > dt, remark = X509cert.NotAfter > dt ? "签章时间在证书和印章有效期内" : "签章时间不在证书和印章有效期内" });
            model.lis = lis;
            return model;
        }
        /// <summary>
        /// 获取签章信息
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="signatureName"></param>
        /// <returns></returns>
        public static SignatureSealInfoModel GetSignatureSealInfo(string sourceFile, string signatureName)
        {
            SignatureSealInfoModel model = new SignatureSealInfoModel();
            try
            {
                using (PdfReader reader = new PdfReader(sourceFile))
                {
                    AcroFields af = reader.AcroFields;
                    IList<string> lsSignature = af.GetSignatureNames();
                    PdfDictionary pdic = af.GetSignatureDictionary(signatureName);
                    PdfName filter = pdic.GetAsName(PdfName.FILTER);
                    // A missing /Filter or a "GM.PKILite" filter selects the SM2 path. Any other
                    // filter goes through iText's PKCS#7 verification.
                    if (filter == null || filter.CompareTo(new PdfName("GM.PKILite")) == 0)
                    {
                        //Sm2
                        long[] gaps = pdic.GetAsArray(PdfName.BYTERANGE).AsLongArray();
                        // /ByteRange holds offset and length pairs for the signed parts of the
                        // file. The ranged source chains those parts into a single stream, so the
                        // hash covers only the signed bytes.
                        Stream range = new RASInputStream(new RandomAccessSourceFactory().CreateRanged(reader.SafeFile.CreateSourceView(), gaps));
                        // The /Contents placeholder is padded with zeros after the signature, so
                        // trailing zero bytes are stripped before the data is parsed.
                        byte[] contents = bytesTrimEnd(pdic.GetAsString(PdfName.CONTENTS).GetOriginalBytes());
                        model = GetSM2SignatureSealInfo(contents, CAShareSign.GetHash(range));
                    }
                    else
                    {
                        //RSA
                        model = GetRSASignatureSealInfo(af, signatureName);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return model;
        }

        /// <summary>
        /// isvalid starts as false and becomes true only after the new file is written. Each early
        /// return and each exception leaves it false and puts the reason in remark.
        /// </summary>
        public static ValidInfoModel DelSignature(string sourceFile, string signatureName, string destFile)
        {
            ValidInfoModel model = new ValidInfoModel();
            model.isvalid = false;
            try
            {
                AlriRo.CryptApi api = new CryptApi();
                AlriRo.CertificateX cer = api.SelectSignCertificate();
                if (cer == null)
                {
                    model.remark = "请插入CA锁";
                    return model;
                }
                using (MemoryStream fs = new MemoryStream())
                {
                    using (PdfReader reader = new PdfReader(sourceFile))
                    {
                        AcroFields af = reader.AcroFields;
                        IList<string> lsSignature = af.GetSignatureNames();
                        PdfDictionary pdic = af.GetSignatureDictionary(signatureName);
                        PdfName filter = pdic.GetAsName(PdfName.FILTER);
                        if (filter == null || filter.CompareTo(new PdfName("GM.PKILite")) == 0)
                        {
                            // An SM2 seal carries its signer's certificate in the SES signature.
                            if (cer.Content != GetSignatureSealInfo(sourceFile, signatureName).cert)
                            {
                                model.remark = "锁内证书和签章证书不一致";
                                return model;
                            }
                        }
                        else
                        {
                            PdfPKCS7 pk = af.VerifySignature(signatureName);
                            string source = Convert.ToBase64String(pk.Certificates.First().GetEncoded());
                            if (cer.Content != source)
                            {
                                model.remark = "锁内证书和签章证书不一致";
                                return model;
                            }
                        }
                        // Clearing the field changes the reader's copy of the document. Disposing
                        // the stamper at the end of the empty using block writes that copy into
                        // the memory stream.
                        af.ClearSignatureField(signatureName);
                        using (PdfStamper stamp = new PdfStamper(reader, fs))
                        {

                        }
                    }
                    // destFile is written only after the stamper is disposed, so a failure before
                    // this point leaves destFile untouched.
                    File.WriteAllBytes(destFile, fs.ToArray());
                    model.isvalid = true;
                }
            }
            catch (Exception ex)
            {
                model.remark = ex.Message;
            }
            return model;
        }

        private static void ClearSignatureDictionary(PdfDictionary dic)
        {
            // Removes the appearance, state, value, default-value, seed-value and field-flag
            // entries from the dictionary.
            dic.Remove(PdfName.AP);
            dic.Remove(PdfName.AS);
            dic.Remove(PdfName.V);
            dic.Remove(PdfName.DV);
            dic.Remove(PdfName.SV);
            dic.Remove(PdfName.FF);
            // An annotation flag value of 4 sets only the Print flag.
            dic.Put(PdfName.F, new PdfNumber(4));
        }

        private static string GetIP()
        {
            //获取本机的IP列表
            System.Net.IPHostEntry ips = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            string ip = "";
            // Returns the first IPv4 address the host name resolves to, or an empty string if none
            // is found.
            foreach (IPAddress ipa in ips.AddressList)
            {
                if (ipa.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ip = ipa.ToString();
                    break;
                }
            }
            return ip;
        }

        public static byte[] bytesTrimEnd(byte[] bytes)
        {
            //获取其值不为0的byte[]
            var list = bytes.ToList();
            // Walks back from the end and stops at the first non-zero byte, so zeros before it
            // stay. For example, [0x30, 0x05, 0x00, 0x00] becomes [0x30, 0x05], and an all-zero or
            // empty array becomes empty.
            for (int j = bytes.Length - 1; j >= 0; j--)
            {
                if (bytes[j] == (byte)0)
                {
                    list.RemoveAt(j);
                }
                else
                {
                    break;
                }
            }
            return list.ToArray();
        }
    }
}
