using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace AlriRo
{
    /// <summary>
    /// RSA with a certificate's public key: PKCS#1 v1.5 encryption of a session key, and the check
    /// of the SHA1 PKCS#1 signatures Pkcs1Helper.GetRSAP1 makes through the CSP.
    /// </summary>
    internal class RSACrypto
    {
        /// <summary>
        /// Returns the Base64 ciphertext of the UTF-8 bytes of sData (256 bytes for a 2048-bit key).
        /// </summary>
        public string EncryptStr(string sData, AsymmetricKeyParameter publicKey)
        {
            IBufferedCipher cipher = CipherUtilities.GetCipher("RSA/ECB/PKCS1Padding");
            cipher.Init(true, publicKey);
            return Convert.ToBase64String(cipher.DoFinal(Encoding.UTF8.GetBytes(sData)));
        }

        /// <summary>
        /// sSignData is the Base64 big-endian signature over the UTF-8 bytes of sData; sCert is the
        /// Base64 DER certificate.
        /// </summary>
        public bool ValidationPublicKey2(string sData, string sSignData, string sCert)
        {
            X509Certificate cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(sCert));
            ISigner signer = SignerUtilities.GetSigner("SHA1withRSA");
            signer.Init(false, cert.GetPublicKey());
            byte[] data = Encoding.UTF8.GetBytes(sData);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(Convert.FromBase64String(sSignData));
        }
    }
}
