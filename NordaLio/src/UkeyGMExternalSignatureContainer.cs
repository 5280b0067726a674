using AlriRo;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using System;
using System.IO;
using System.Linq;

namespace NordaLio
{
    /// <summary>
    /// SM2签章容器：锁内签名证书的电子印章、对签章范围SM3摘要的SES_Signature
    /// </summary>
    public class UkeyGMExternalSignatureContainer : IExternalSignatureContainer
    {
        private string skfPath;

        public UkeyGMExternalSignatureContainer(string skfPath)
        {
            this.skfPath = skfPath;
        }

        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            signDic.Put(PdfName.FILTER, new PdfName("GM.PKILite"));
            signDic.Put(PdfName.SUBFILTER, new PdfName("GM.sm2seal"));
        }

        /// <summary>
        /// Signs as UkeySign.SignPdf's SM2 branch does: the key's seal, the TBS over the range's SM3,
        /// the key's signature of its original text, wrapped as SES_Signature.
        /// </summary>
        public byte[] Sign(Stream data)
        {
            CertificateX cert = new SKFHelper(skfPath).lisCertificateX.First(c => c.KeyUsage == 1);
            //签章范围读完为止（读到末尾返回-1）
            MemoryStream range = new MemoryStream();
            byte[] buffer = new byte[8192];
            for (int n; (n = data.Read(buffer, 0, buffer.Length)) > 0;)
                range.Write(buffer, 0, n);
            range.Position = 0;
            SESeal seSeal = UkeySM2Sign.BuildSESeal(cert.Content, null);
            TBS_Sign tbsSign = CAShareSign.BuildTBS_Sign(Convert.ToBase64String(seSeal.GetEncoded()), CAShareSign.GetHash(range));
            string random = "";
            string signature = SKFHelper.GetPk1(skfPath, ref random, CAShareSign.BuildSignatureOriginalText(tbsSign));
            return new SES_Signature(tbsSign, new DerOctetString(Convert.FromBase64String(cert.Content)), GMObjectIdentifiers.sm2sign_with_sm3, new DerBitString(Convert.FromBase64String(signature)), null).GetEncoded();
        }
    }
}
