// Stand-in for iTextSharp 5 names of iTextSharp.text.pdf / .security that iTextSharp.LGPLv2.Core
// (a port of iTextSharp 4.1.6) spells otherwise or lacks: PdfName, PdfAnnotation and CryptoStandard
// constants, Image.GetInstance(System.Drawing.Image, ImageFormat),
// PdfSignatureAppearance.SignatureRenderingMode and GetRangeStream, AcroFields.ClearSignatureField,
// PdfArray.AsLongArray, RandomAccessFileOrArray.CreateSourceView, PdfPKCS7 and
// com.itextpdf.text.pdf.security.ExternalBlankSignatureContainer. Each hands on to the package.
// Static names are C# 14 extension members, so the callers keep the iText 5 spelling.
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using iTextSharp.text.io;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace iTextSharp.text.pdf
{
    /// <summary>iText 5 PdfSignatureAppearance.RenderingMode (the package's SignatureRender).</summary>
    public enum RenderingMode { GRAPHIC_AND_DESCRIPTION = 2 }

    public static class ITextSharp5Extensions
    {
        extension(PdfName)
        {
            public static PdfName ADBE_PKCS7_DETACHED => PdfName.AdbePkcs7Detached;
            public static PdfName ADOBE_PPKLITE => PdfName.AdobePpklite;
            public static PdfName AP => PdfName.Ap;
            public static PdfName AS => PdfName.As;
            public static PdfName BYTERANGE => PdfName.Byterange;
            public static PdfName CONTENTS => PdfName.Contents;
            public static PdfName DV => PdfName.Dv;
            public static PdfName FF => PdfName.Ff;
            public static PdfName FILTER => PdfName.Filter;
            public static PdfName SV => PdfName.Sv;
            public static PdfName SUBFILTER => PdfName.Subfilter;
            public static PdfName SUBTYPE => PdfName.Subtype;
            public static PdfName WIDGET => PdfName.Widget;
        }

        extension(PdfAnnotation)
        {
            public static PdfName APPEARANCE_NORMAL => PdfAnnotation.AppearanceNormal;
        }

        extension(CryptoStandard)
        {
            public static CryptoStandard CMS => CryptoStandard.Cms;
        }

        extension(Image)
        {
            /// <summary>Saves the picture in the given format and reads those bytes back.</summary>
            public static Image GetInstance(System.Drawing.Image image, ImageFormat format)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    image.Save(ms, format);
                    return Image.GetInstance(ms.ToArray());
                }
            }
        }

        extension(PdfSignatureAppearance appearance)
        {
            /// <summary>
            /// iText 5 describes a signature whose certificate it was not given (external containers)
            /// as signed by an empty name; the package throws there instead, so that text is set here.
            /// </summary>
            public RenderingMode SignatureRenderingMode
            {
                set
                {
                    appearance.Render = (PdfSignatureAppearance.SignatureRender)value;
                    if (appearance.Layer2Text == null && appearance.CertChain == null)
                        appearance.Layer2Text = "Digitally signed by \nDate: " + appearance.SignDate.ToString("yyyy.MM.dd HH:mm:ss zzz");
                }
            }

            /// <summary>
            /// The bytes the signature covers (the file less the /Contents gap) as iText 5's
            /// RASInputStream: with a Length, seekable, and filled by one Read. The package's range
            /// stream has none of these and ends with -1.
            /// </summary>
            public Stream GetRangeStream()
            {
                Stream range = appearance.RangeStream;
                MemoryStream ms = new MemoryStream();
                byte[] buf = new byte[8192];
                int n;
                while ((n = range.Read(buf, 0, buf.Length)) > 0)
                    ms.Write(buf, 0, n);
                return new RASInputStream(new ArrayRandomAccessSource(ms.ToArray()));
            }
        }

        /// <summary>Blanks a signature field the way iText 5 does, leaving an empty field.</summary>
        public static bool ClearSignatureField(this AcroFields af, string name)
        {
            if (!af.GetSignatureNames().Contains(name))
                return false;
            AcroFields.Item sig = af.GetFieldItem(name);
            sig.MarkUsed(af, AcroFields.Item.WRITE_VALUE | AcroFields.Item.WRITE_WIDGET);
            for (int k = 0; k < sig.Size; ++k)
            {
                foreach (PdfDictionary dic in new[] { sig.GetMerged(k), sig.GetWidget(k), sig.GetValue(k) })
                {
                    foreach (PdfName key in new[] { PdfName.Ap, PdfName.As, PdfName.V, PdfName.Dv, PdfName.Sv, PdfName.Ff })
                        dic.Remove(key);
                    dic.Put(PdfName.F, new PdfNumber(PdfAnnotation.FLAGS_PRINT));
                }
            }
            return true;
        }

        public static long[] AsLongArray(this PdfArray array) =>
            array.ArrayList.Select(o => ((PdfNumber)o).LongValue).ToArray();

        /// <summary>The whole file behind a reader, read into memory.</summary>
        public static IRandomAccessSource CreateSourceView(this RandomAccessFileOrArray file)
        {
            byte[] bytes = new byte[file.Length];
            file.ReOpen();
            try
            {
                file.Seek(0);
                file.ReadFully(bytes);
            }
            finally
            {
                file.Close();
            }
            return new ArrayRandomAccessSource(bytes);
        }
    }
}

namespace iTextSharp.text.pdf.security
{
    /// <summary>iText 5 PdfPKCS7, handing on to the package's PdfPkcs7.</summary>
    public class PdfPKCS7
    {
        private readonly PdfPkcs7 pkcs7;

        private PdfPKCS7(PdfPkcs7 pkcs7) { this.pkcs7 = pkcs7; }

        public PdfPKCS7(ICipherParameters privKey, ICollection<X509Certificate> certChain, string hashAlgorithm, bool hasRSAdata)
        {
            pkcs7 = privKey == null
                ? new PdfPkcs7(certChain, hashAlgorithm, hasRSAdata)
                : new PdfPkcs7(privKey, certChain.ToArray(), null, hashAlgorithm, hasRSAdata);
        }

        public static implicit operator PdfPKCS7(PdfPkcs7 pkcs7) => pkcs7 == null ? null : new PdfPKCS7(pkcs7);

        public System.DateTime SignDate => pkcs7.SignDate;

        public X509Certificate[] Certificates => pkcs7.Certificates;

        public bool Verify() => pkcs7.Verify();

        public byte[] getAuthenticatedAttributeBytes(byte[] secondDigest, byte[] ocsp, ICollection<byte[]> crlBytes, CryptoStandard sigtype) =>
            pkcs7.GetAuthenticatedAttributeBytes(secondDigest, ocsp, crlBytes, sigtype);

        public void SetExternalDigest(byte[] digest, byte[] rsaData, string digestEncryptionAlgorithm) =>
            pkcs7.SetExternalDigest(digest, rsaData, digestEncryptionAlgorithm);

        public byte[] GetEncodedPKCS7(byte[] secondDigest, ITsaClient tsaClient, byte[] ocsp, ICollection<byte[]> crlBytes, CryptoStandard sigtype) =>
            pkcs7.GetEncodedPkcs7(secondDigest, tsaClient, ocsp, crlBytes, sigtype);
    }
}

namespace com.itextpdf.text.pdf.security
{
    using iTextSharp.text.pdf;

    /// <summary>iText 5 ExternalBlankSignatureContainer: reserves the signature space, signs nothing.</summary>
    public class ExternalBlankSignatureContainer : IExternalSignatureContainer
    {
        private readonly PdfDictionary sigDic = new PdfDictionary();

        public ExternalBlankSignatureContainer(PdfName filter, PdfName subFilter)
        {
            sigDic.Put(PdfName.Filter, filter);
            sigDic.Put(PdfName.Subfilter, subFilter);
        }

        public byte[] Sign(Stream data) => new byte[0];

        public void ModifySigningDictionary(PdfDictionary signDic) => signDic.Merge(sigDic);
    }
}
