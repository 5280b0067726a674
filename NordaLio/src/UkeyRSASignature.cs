using AlriRo;
using iTextSharp.text.pdf.security;
using System;

namespace NordaLio
{
    /// <summary>
    /// RSA签名（锁内CSP容器，SHA1）
    /// </summary>
    public class UkeyRSASignature : IExternalSignature
    {
        private CertificateX certificate;

        public UkeyRSASignature(CertificateX certificate)
        {
            this.certificate = certificate;
        }

        public string GetHashAlgorithm()
        {
            return "SHA1";
        }

        public string GetEncryptionAlgorithm()
        {
            return "RSA";
        }

        /// <summary>
        /// The PKCS#1 signature of message by the key's container (the CSP hashes it with SHA1).
        /// </summary>
        public byte[] Sign(byte[] message)
        {
            return Convert.FromBase64String(Pkcs1Helper.GetRSAP1(certificate.ProviderName, certificate.ContainerName, message));
        }
    }
}
