/*
 * Hands iTextSharp a signature computed beforehand. Sign ignores the document stream it receives
 * and returns the stored array unchanged. The signature dictionary is left as iTextSharp prepared
 * it.
 */
using System.Management;
using System.Net.NetworkInformation;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using iTextSharp.text.pdf.parser;
using iTextSharp.text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace NordaLio
{
    public class MyExternalSignatureContainer : IExternalSignatureContainer
    {

        protected byte[] sig;

        public MyExternalSignatureContainer(byte[] sig)
        {
            this.sig = sig;
        }

        public void ModifySigningDictionary(PdfDictionary signDic)
        {
        }

        public byte[] Sign(Stream data)
        {
            return sig;
        }
    }
}
