using AlriRo;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace NordaLio
{
    /// <summary>
    /// 锁内证书电子印章（GB/T 38540 SESeal），由锁签名
    /// </summary>
    public class UkeySM2Sign
    {
        /// <summary>
        /// The seal of the certificate certB64 with the seal item's type, name, picture and end date
        /// (with no item: type 1, the certificate's name and end date, no picture). The key signs it
        /// as it signs an original text: the Base64 of the DER of seal info, certificate and algorithm.
        /// </summary>
        public static SESeal BuildSESeal(string certB64, SealItemModel sealItemModel)
        {
            byte[] certBytes = Convert.FromBase64String(certB64);
            X509Certificate2 cert = new X509Certificate2(certBytes);
            SealItemModel item = sealItemModel ?? new SealItemModel() { sealtype = "1", sealname = cert.GetNameInfo(X509NameType.SimpleName, false) };
            int type;
            int.TryParse(item.sealtype, out type);
            byte[] pic = Convert.FromBase64String(item.sealpic ?? "");
            int width = 0, height = 0;
            if (pic.Length > 0)
            {
                //印模尺寸（毫米，按96dpi）
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(pic)))
                {
                    width = (int)Math.Round(image.Width * 25.4 / 96);
                    height = (int)Math.Round(image.Height * 25.4 / 96);
                }
            }
            DateTime now = DateTime.Now;
            SES_ESPropertyInfo property = new SES_ESPropertyInfo(new DerInteger(type), new DerUtf8String(item.sealname ?? ""), new DerInteger(1),
                new CertInfoList(new Asn1OctetString[] { new DerOctetString(certBytes) }), new DerGeneralizedTime(now), new DerGeneralizedTime(now),
                new DerGeneralizedTime(string.IsNullOrEmpty(item.validend) ? cert.NotAfter : DateTime.Parse(item.validend)));
            SES_SealInfo sealInfo = new SES_SealInfo(new SES_Header(new DerIA5String("NordaLio")), new DerIA5String(cert.SerialNumber), property,
                new SES_ESPictrueInfo(new DerIA5String("png"), new DerOctetString(pic), new DerInteger(width), new DerInteger(height)), null);
            DerOctetString sealCert = new DerOctetString(certBytes);
            string signedValue = new CryptApi().TORNEZA_SignData(Convert.ToBase64String(new DerSequence(sealInfo, sealCert, GMObjectIdentifiers.sm2sign_with_sm3).GetEncoded()));
            return new SESeal(sealInfo, sealCert, GMObjectIdentifiers.sm2sign_with_sm3, new DerBitString(Convert.FromBase64String(signedValue)));
        }
    }
}
