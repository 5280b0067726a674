using System;
using System.Text;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace AlriRo
{
    /// <summary>
    /// SM2/SM4 operations with a public key or a symmetric key. SM4 runs in CBC mode with PKCS7
    /// padding (SM2Utils.sm4Aly); the forms without an IV use ivBytes, so data encrypted with
    /// ivBytes opens with the two-argument Sm4Decrypt. SM2 ciphertext is C1C3C2, the order the
    /// envelopes of SM2Utils and the key's import expect.
    /// </summary>
    internal class SMCrypto
    {
        public static byte[] ivBytes = new byte[16];

        /// <summary>
        /// The key is the UTF-8 bytes of secretKey (16 characters give the 16-byte SM4 key); the
        /// result is Base64.
        /// </summary>
        public static string Sm4Encrypt(string sData, string secretKey)
        {
            return Convert.ToBase64String(Sm4Encrypt(Encoding.UTF8.GetBytes(sData), Encoding.UTF8.GetBytes(secretKey)));
        }

        public static byte[] Sm4Encrypt(byte[] data, byte[] key)
        {
            return Sm4Encrypt(data, key, ivBytes);
        }

        public static byte[] Sm4Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            return Sm4(true, data, key, iv);
        }

        public static byte[] Sm4Decrypt(byte[] data, byte[] key)
        {
            return Sm4(false, data, key, ivBytes);
        }

        private static byte[] Sm4(bool forEncryption, byte[] data, byte[] key, byte[] iv)
        {
            IBufferedCipher cipher = CipherUtilities.GetCipher(SM2Utils.sm4Aly);
            cipher.Init(forEncryption, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("SM4", key), iv));
            return cipher.DoFinal(data);
        }

        /// <summary>
        /// publicKey is the uncompressed point (04||X||Y) as hex or Base64; the result is the
        /// Base64 of C1C3C2 over the UTF-8 bytes of sData.
        /// </summary>
        public static string Sm2EncryptBase64(string sData, string publicKey)
        {
            SM2Engine sm2Engine = new SM2Engine(new SM3Digest(), SM2Engine.Mode.C1C3C2);
            sm2Engine.Init(true, new ParametersWithRandom(GetPublicKey(SM2Utils.Decode(publicKey)), new SecureRandom()));
            byte[] data = Encoding.UTF8.GetBytes(sData);
            return Convert.ToBase64String(sm2Engine.ProcessBlock(data, 0, data.Length));
        }

        /// <summary>
        /// signData is the DER SEQUENCE(r, s) the key produces. A null userId means the default SM2
        /// ID 1234567812345678, the one the key's digest uses.
        /// </summary>
        public static bool VerifySign(byte[] data, byte[] publicKey, byte[] signData, byte[] userId)
        {
            SM2Signer signer = new SM2Signer(new SM3Digest());
            ICipherParameters parameters = GetPublicKey(publicKey);
            if (userId != null)
            {
                parameters = new ParametersWithID(parameters, userId);
            }
            signer.Init(false, parameters);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(signData);
        }

        private static ECPublicKeyParameters GetPublicKey(byte[] point)
        {
            X9ECParameters x9ECParameters = GMNamedCurves.GetByName("SM2P256V1");
            return new ECPublicKeyParameters(x9ECParameters.Curve.DecodePoint(point), new ECDomainParameters(x9ECParameters));
        }
    }
}
