/*
 * Builds and takes apart CMS enveloped-data messages using the SM2, SM3 and SM4 algorithms, and
 * also provides SM3 hashing helpers. To build an envelope, a fresh 16-byte SM4 key and IV are
 * generated, and the key is SM2-encrypted to the certificate's public key. That SM2 result is
 * reordered to C1C3C2 and wrapped as an ASN.1 sequence, while the payload is SM4-CBC encrypted;
 * both go into a single-recipient EnvelopedData returned as base64. To open one, GetEnvelopSM2Data
 * extracts the SM2 ciphertext of the key as uppercase hex, GetEnvelopSM4Data extracts the SM4
 * ciphertext and IV as hex, and GetSm4DecryptStr decrypts that ciphertext once the key is supplied
 * as base64. The public string-returning methods catch every exception and return an empty string
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using System.IO;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;

#pragma warning disable 1591

namespace AlriRo
{
    /// <summary>
    /// Stateless static helpers; the public fields below are mutable statics read on every call, so
    /// assigning one changes the cipher string or OIDs used by all later calls.
    /// </summary>
    public class SM2Utils
    {
        /// <summary>
        /// Transformation name passed to CipherUtilities for both SM4 encryption and decryption;
        /// with PKCS7 padding the ciphertext is always a whole number of 16-byte blocks and at
        /// least one byte longer than the plaintext, e.g. 5 bytes become 16 and 16 bytes become 32.
        /// </summary>
        public static string sm4Aly = "SM4/CBC/PKCS7Padding";

        /// <summary>
        /// Written as the key-encryption algorithm of the recipient info, with a DER NULL as its
        /// parameters.
        /// </summary>
        public static string SM2_pubKey_encrypt_oid = "1.2.156.10197.1.301.3";

        /// <summary>
        /// Content type recorded inside EncryptedContentInfo for the SM4-encrypted payload.
        /// </summary>
        public static string sm2Data_oid = "1.2.156.10197.6.1.4.2.1";

        /// <summary>
        /// Content type of the outer ContentInfo that wraps the EnvelopedData.
        /// </summary>
        public static string sm2EnvelopedData_oid = "1.2.156.10197.6.1.4.2.3";

        /// <summary>
        /// Content-encryption algorithm identifier; its parameter is the raw 16-byte IV as an octet
        /// string, which GetEnvelopSM4Data reads back by position.
        /// </summary>
        public static string sm4_CBC_oid = "1.2.156.10197.1.104";

        /// <summary>
        /// Extension OID used to pull the subject key identifier out of the recipient certificate.
        /// </summary>
        public static string SubjectKey_oid = "2.5.29.14";

        /// <summary>
        /// Names the two byte orders of an SM2 ciphertext made of point C1, encrypted data C2 and
        /// digest C3; C123ToC132 and C132ToC123 convert between them.
        /// </summary>
        public enum Mode
        {
            C1C2C3,

            C1C3C2
        }

        /// <summary>
        /// Draws a fresh random 16-byte SM4 key and a 16-byte IV, one SM4 block, from SecureRandom;
        /// each envelope call gets its own pair, so two envelopes of the same input differ.
        /// </summary>
        public static KeyAndIV generateKeyAndIV()
        {
            SecureRandom random = new SecureRandom();
            byte[] key = new byte[16];
            random.NextBytes(key);
            byte[] iv = new byte[16];
            random.NextBytes(iv);
            return new KeyAndIV(key, iv);
        }

        /// <summary>
        /// Accepts a key as hex or base64. Any non-empty string made only of hex digits, in either
        /// case, is decoded as hex, so a base64 string that happens to use only those characters is
        /// also taken as hex. An empty string fails the match and goes to base64, which yields an
        /// empty array.
        /// </summary>
        internal static byte[] Decode(String key)
        {
            if(System.Text.RegularExpressions.Regex.IsMatch(key,"^[0-9a-f]+$",System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                return Hex.Decode(key);
            }
            else
            {
                return Convert.FromBase64String(key);
            }
        }
        public static string EnvelopData(string sCert, string source)
        {
            string encdata = "";
            try
            {
                //签名值
                byte[] source_bytes = Encoding.UTF8.GetBytes(source);

                string publicKey = X509Helper.GetPublicKey(sCert);
                KeyAndIV keyAndIV = generateKeyAndIV();
                X9ECParameters x9ECPatameters = GMNamedCurves.GetByName("SM2P256V1");

                // The public key is decoded as an encoded SM2P256V1 point, e.g. 65 bytes starting
                // 04 for an uncompressed point, and bound to the curve's domain parameters.
                var pubKeyParameters = new ECPublicKeyParameters(x9ECPatameters.Curve.DecodePoint(Decode(publicKey)), new ECDomainParameters(x9ECPatameters));
                SM2Engine sm2Engine = new SM2Engine(new SM3Digest());


                // The same pwr is later passed to GetSm2CipherObject, which casts its Parameters
                // back to EC key parameters to learn the curve size.
                ParametersWithRandom pwr = new ParametersWithRandom(pubKeyParameters);
                sm2Engine.Init(true, pwr);

                // Only the 16-byte SM4 key is SM2-encrypted, giving C1 (65) + C2 (16) + C3 (32) =
                // 113 bytes, which C123ToC132 treats as C1C2C3 order.
                byte[] sm2Encrypt_bytes = sm2Engine.ProcessBlock(keyAndIV.Key, 0, keyAndIV.Key.Length);
                // Reordering must happen first because GetSm2CipherObject slices its input as C1,
                // then C3, then C2.
                byte[] nc = C123ToC132(sm2Encrypt_bytes);
                DerOctetString doctetstring = GetSm2CipherObject(nc, pwr);

                // The payload is UTF-8 encoded and SM4-CBC encrypted with the same key that was
                // just SM2-encrypted, so recovering the payload requires first recovering that
                // key.
                byte[] sm4Encrypt_bytes = GetSm4Encrypt(source, keyAndIV);

                DerOctetString derEncryptData = new DerOctetString(sm4Encrypt_bytes);
                // The IV is stored as the algorithm parameter, which is where GetEnvelopSM4Data
                // looks for it.
                EncryptedContentInfo encryptedContentInfo = new EncryptedContentInfo(new DerObjectIdentifier(sm2Data_oid),
                    new AlgorithmIdentifier(new DerObjectIdentifier(sm4_CBC_oid), new DerOctetString(keyAndIV.IV)), derEncryptData);
                RecipientIdentifier recipientIdentifier = GetRecipientIdentifier(sCert);
                Asn1EncodableVector asn1EncodableVector = GetAsn1EncodableVector(recipientIdentifier, doctetstring);

                // With originator info and unprotected attributes left null, the sequence runs
                // version, recipientInfos, encryptedContentInfo, the field order both parse
                // methods step through by position.
                EnvelopedData envelopedData = new EnvelopedData(null, new DerSet(asn1EncodableVector), encryptedContentInfo, Asn1Set.GetInstance(null));

                ContentInfo contentInfo = new ContentInfo(new DerObjectIdentifier(sm2EnvelopedData_oid), envelopedData);

                //顶层最上
                CmsEnvelopedData cmsEnvelopedData = new CmsEnvelopedData(contentInfo);

                encdata = Convert.ToBase64String(cmsEnvelopedData.GetEncoded());
            }
            catch (Exception ex)
            {
                return "";
            }
            return encdata;
        }

        /// <summary>
        /// Builds the same envelope as EnvelopData except for the payload: password must be base64,
        /// and what gets SM4-encrypted is the UTF-8 text of its lowercase hex form, as done in
        /// GetSm4EncryptHex.
        /// </summary>
        public static string EnvelopDataHex(string sCert, string password)
        {
            string encdata = "";
            try
            {
                string publicKey = X509Helper.GetPublicKey(sCert);
                KeyAndIV keyAndIV = generateKeyAndIV();
                X9ECParameters x9ECPatameters = GMNamedCurves.GetByName("SM2P256V1");

                var pubKeyParameters = new ECPublicKeyParameters(x9ECPatameters.Curve.DecodePoint(Decode(publicKey)), new ECDomainParameters(x9ECPatameters));
                SM2Engine sm2Engine = new SM2Engine(new SM3Digest());


                ParametersWithRandom pwr = new ParametersWithRandom(pubKeyParameters);
                sm2Engine.Init(true, pwr);

                byte[] sm2Encrypt_bytes = sm2Engine.ProcessBlock(keyAndIV.Key, 0, keyAndIV.Key.Length);
                byte[] nc = C123ToC132(sm2Encrypt_bytes);
                DerOctetString doctetstring = GetSm2CipherObject(nc, pwr);

                var sm4Encrypt_bytes = GetSm4EncryptHex(password, keyAndIV);

                DerOctetString derEncryptData = new DerOctetString(sm4Encrypt_bytes);
                EncryptedContentInfo encryptedContentInfo = new EncryptedContentInfo(new DerObjectIdentifier(sm2Data_oid),
                    new AlgorithmIdentifier(new DerObjectIdentifier(sm4_CBC_oid), new DerOctetString(keyAndIV.IV)), derEncryptData);
                RecipientIdentifier recipientIdentifier = GetRecipientIdentifier(sCert);
                Asn1EncodableVector asn1EncodableVector = GetAsn1EncodableVector(recipientIdentifier, doctetstring);

                EnvelopedData envelopedData = new EnvelopedData(null, new DerSet(asn1EncodableVector), encryptedContentInfo, Asn1Set.GetInstance(null));

                ContentInfo contentInfo = new ContentInfo(new DerObjectIdentifier(sm2EnvelopedData_oid), envelopedData);

                //顶层最上
                CmsEnvelopedData cmsEnvelopedData = new CmsEnvelopedData(contentInfo);

                encdata = Convert.ToBase64String(cmsEnvelopedData.GetEncoded());
            }
            catch (Exception ex)
            {
                return "";
            }
            return encdata;
        }

        /// <summary>
        /// Walks the envelope by field position, not by type, so it depends on the layout
        /// EnvelopData writes: one recipient and no originator info. It rebuilds the key's SM2
        /// ciphertext as uppercase hex: 04, the 32-byte x and y of C1, then the third and fourth
        /// sequence elements, which GetSm2CipherObject writes as the 32-byte digest and the
        /// encrypted key. For a 16-byte key that is 2+64+64+64+32 = 226 hex characters. Any cast or
        /// parse failure returns an empty string.
        /// </summary>
        public static string GetEnvelopSM2Data(string encData)
        {
            string SM2Sk = "";
            try
            {
                byte[] source_bate = Convert.FromBase64String(encData);
                CmsEnvelopedData cmsEnvelopedData = new CmsEnvelopedData(source_bate);
                ContentInfo contentInfo = cmsEnvelopedData.ContentInfo;
                Asn1Encodable x = contentInfo.Content;
                //解析 content 里面的数据
                Asn1EncodableVector contentEncodable = new Asn1EncodableVector(x);
                IEnumerator contentEnumerator = contentEncodable.GetEnumerator();
                contentEnumerator.MoveNext();
                // The cast to BerSequence throws, and the method returns empty, if the content is
                // any other sequence type.
                BerSequence asn1Sequence = (BerSequence)contentEnumerator.Current;
                IEnumerator envelopeFields = asn1Sequence.GetEnumerator();
                //skip version
                envelopeFields.MoveNext();
                // recipientInfos 第二个字段
                envelopeFields.MoveNext();
                // With no originator info, the second field is the recipientInfos set; only its
                // first recipient is read.
                DerSet recipientInfos = (DerSet)envelopeFields.Current;
                //第二个字段 ，解析 recipientInfos
                IEnumerator recipients = recipientInfos.GetEnumerator();
                recipients.MoveNext();

                // 没有额外的字段，RecipInfo 实现了最上级 ；
                DerSequence recipientInfo = (DerSequence)recipients.Current;
                //第三个字段，解析 DerSequence;
                IEnumerator recipientFields = recipientInfo.GetEnumerator();
                recipientFields.MoveNext();
                DerInteger version = (DerInteger)recipientFields.Current;
                //skip version

                recipientFields.MoveNext();
                //skip rid
                recipientFields.MoveNext();
                //skip keyEncryptionAlgorithm
                recipientFields.MoveNext();

                // SM2/SM3 Encrypt data;
                DerOctetString sm2CPki = (DerOctetString)recipientFields.Current;

                //解析sm2CPki 的数据
                //Sequence(R,S,C1,C3)
                Asn1InputStream asn1InputStreams = new Asn1InputStream(sm2CPki.GetOctets());
                // The encrypted key octets hold the DER sequence built by GetSm2CipherObject: x,
                // y, digest, then encrypted key.
                Asn1Object asn1Object = asn1InputStreams.ReadObject();
                // Wrapping the parsed object in another DerSequence makes the first element the
                // inner sequence, which is why the next step takes it as xy.
                DerSequence derSequence = new DerSequence(asn1Object);

                IEnumerator theSequence = derSequence.GetEnumerator();
                theSequence.MoveNext();
                DerSequence xy = (DerSequence)theSequence.Current;
                IEnumerator xyEnumerator = xy.GetEnumerator();

                xyEnumerator.MoveNext();
                DerInteger derInteg = (DerInteger)xyEnumerator.Current; ;
                // Each coordinate is written as exactly 32 bytes: without the leading 00 a DER
                // integer carries when the high bit is set, and with the leading zeros a small
                // coordinate lacks.
                string R = Hex.ToHexString(Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, derInteg.Value));

                xyEnumerator.MoveNext();
                DerInteger derInteg1 = (DerInteger)xyEnumerator.Current;
                string S = Hex.ToHexString(Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, derInteg1.Value));

                // The two octet strings are read in stored order, so the output follows C1C3C2:
                // the digest comes before the encrypted key.
                xyEnumerator.MoveNext();
                DerOctetString derC1 = (DerOctetString)xyEnumerator.Current;
                string C1 = Hex.ToHexString(derC1.GetOctets());


                xyEnumerator.MoveNext();
                DerOctetString derC3 = (DerOctetString)xyEnumerator.Current;
                string C3 = Hex.ToHexString(derC3.GetOctets());

                //最終拼接出前面數據
                SM2Sk = "04" + R + S + C1 + C3;
                // Upper-casing only affects hex letters, e.g. bytes 0a ff become "0AFF".
                SM2Sk = SM2Sk.ToUpper();

            }
            catch (Exception ex)
            {
                SM2Sk = "";
            }
            return SM2Sk;
        }

        /// <summary>
        /// Extracts the SM4 ciphertext and IV from an envelope as lowercase hex, with the IV
        /// returned through the out parameter; these are the source and iv forms GetSm4DecryptStr
        /// expects. Like GetEnvelopSM2Data, it walks fields by position. On failure the return
        /// value is empty, but iv keeps any value set before the failing step.
        /// </summary>
        public static string GetEnvelopSM4Data(string encData, out string iv)
        {
            string sm4Data = "";
            iv = "";
            try
            {
                byte[] source_bate = Convert.FromBase64String(encData);
                CmsEnvelopedData cmsEnvelopedData = new CmsEnvelopedData(source_bate);

                ContentInfo contentInfo = cmsEnvelopedData.ContentInfo;
                Asn1Encodable x = contentInfo.Content;
                //1
                Asn1EncodableVector contentEncodable = new Asn1EncodableVector(x);
                IEnumerator contentEnumerator = contentEncodable.GetEnumerator();
                contentEnumerator.MoveNext();
                BerSequence asn1Sequence = (BerSequence)contentEnumerator.Current;
                IEnumerator envelopeFields = asn1Sequence.GetEnumerator();
                //skip version
                envelopeFields.MoveNext();
                //skip recipientInfos
                envelopeFields.MoveNext();
                //encryptedContentInfo
                envelopeFields.MoveNext();

                // The third field is EncryptedContentInfo: contentType,
                // contentEncryptionAlgorithm, then the [0]-tagged encrypted content.
                DerSequence algAIV = (DerSequence)envelopeFields.Current;

                IEnumerator contentInfoFields = algAIV.GetEnumerator();
                //contentType
                contentInfoFields.MoveNext();
                //DerObjectIdentifier
                contentInfoFields.MoveNext();
                DerSequence encryptOID = (DerSequence)contentInfoFields.Current;
                IEnumerator algorithmFields = encryptOID.GetEnumerator();
                algorithmFields.MoveNext();
                //DerObjectIdentifier
                algorithmFields.MoveNext();
                // The second element of the algorithm identifier is its parameter, where
                // EnvelopData stores the raw IV.
                DerOctetString derIV = (DerOctetString)algorithmFields.Current;
                iv  = Hex.ToHexString(derIV.GetOctets());
              
                //encryptedContent
                contentInfoFields.MoveNext();
                // The encrypted content is the [0]-tagged field; the object inside the tag must be
                // an octet string or the cast fails and the result is empty.
                DerTaggedObject derTag = (DerTaggedObject)contentInfoFields.Current;
                DerOctetString derContent = (DerOctetString)derTag.GetObject();
                sm4Data = Hex.ToHexString(derContent.GetOctets());

            }
            catch (Exception ex)
            {
                sm4Data = "";
            }
            return sm4Data;
        }
        /// <summary>
        /// 生成Asn1List 列表
        /// </summary>
        /// <returns></returns>
        private static Asn1EncodableVector GetAsn1EncodableVector(RecipientIdentifier recipientIdentifier, DerOctetString sm2CipherObject)
        {
            // Builds the single recipient entry: key transport to the identified certificate,
            // algorithm SM2_pubKey_encrypt_oid with NULL parameters, and the SM2 cipher object as
            // the encrypted key.
            KeyTransRecipientInfo keyTransRecipientInfo = new KeyTransRecipientInfo(
                 recipientIdentifier,
                 new AlgorithmIdentifier(new DerObjectIdentifier(SM2_pubKey_encrypt_oid), DerNull.Instance),
                 sm2CipherObject);

            RecipientInfo recipientInfo = new RecipientInfo(keyTransRecipientInfo);

            //最上切片
            Asn1EncodableVector asn1EncodableVector = new Asn1EncodableVector();
            asn1EncodableVector.Add(recipientInfo);

            return asn1EncodableVector;
        }
        /// <summary>
        /// Identifies the recipient by subject key identifier rather than by issuer and serial
        /// number. sCert must be plain base64 of the DER certificate and must carry the subject key
        /// identifier extension; otherwise this throws, and both envelope methods turn that into an
        /// empty result.
        /// </summary>
        private static RecipientIdentifier GetRecipientIdentifier(string sCert)
        {
            var parser = new X509CertificateParser();
            X509Certificate[] certChain = new X509Certificate[] { parser.ReadCertificate(Convert.FromBase64String(sCert)) };
            X509Certificate cert = certChain[0];//证书链中的第一个证书才是用户证书，其他是CA证书链
            TbsCertificateStructure certStructure = TbsCertificateStructure.GetInstance(cert.GetTbsCertificate());
            X509Extensions extensions = certStructure.Extensions;

            X509Extension extension = extensions.GetExtension(new DerObjectIdentifier(SubjectKey_oid));
            // 调用X509Extension的getValue()方法，得到一个DerOctetString，调用getOctects()方法返回一个字节数组
            byte[] bytes = extension.Value.GetOctets();
            // 以这个字节数组为输入流创建一个ASN.1输入流Asn1InputStream类型的对象，
            Asn1InputStream fInput = new Asn1InputStream(new MemoryStream(bytes));
            // 调用该对象的readObject()方法，返回一个ASN.1对象
            Asn1Object asn1Object = (Asn1Object)fInput.ReadObject();

            // 调用SubjectKeyIdentifier.getInstance(Object)方法，
            // 得到一个SubjectKeyIdentifier类型的对象
            SubjectKeyIdentifier skIdent = SubjectKeyIdentifier.GetInstance(asn1Object);
            byte[] keyBytes = skIdent.GetKeyIdentifier();


            // The identifier bytes are wrapped in an octet string, which selects the
            // key-identifier form of RecipientIdentifier.
            DerOctetString repIdentifier = new DerOctetString(keyBytes);
            RecipientIdentifier recipientIdentifier = new RecipientIdentifier(repIdentifier);

            return recipientIdentifier;
        }
        /// <summary>
        /// Returns null instead of throwing on failure. The ciphertext length is the UTF-8 length
        /// rounded up to the next multiple of 16, always adding at least one padding byte, e.g. 20
        /// bytes become 32.
        /// </summary>
        private static byte[] GetSm4Encrypt(string source, KeyAndIV keyAndIV)
        {
            byte[] bytes;

            try
            {
                //1,将字符串经过 utf-8 编码
                byte[] bytes_2 = Encoding.UTF8.GetBytes(source);
                //2, sm4 调用对称加密
                KeyParameter keyParameter = ParameterUtilities.CreateKeyParameter("SM4", keyAndIV.Key);
                IBufferedCipher cipher = CipherUtilities.GetCipher(sm4Aly);
                cipher.Init(true, new ParametersWithIV(keyParameter, keyAndIV.IV));

                //3,加密得到密文
                bytes = cipher.DoFinal(bytes_2);
            }
            catch (Exception ex)
            {
                bytes = null;
            }
            return bytes;
        }

        /// <summary>
        /// The input must be base64; it is turned into lowercase hex text, and that text's UTF-8
        /// bytes are encrypted, which doubles the plaintext length. Example: base64 "AQI=" decodes
        /// to 01 02, becomes "0102", four bytes that pad to one 16-byte block. Invalid base64
        /// returns null.
        /// </summary>
        private static byte[] GetSm4EncryptHex(string source, KeyAndIV keyAndIV)
        {
            byte[] bytes;

            try
            {
                //1,将字符串经过 utf-8 编码
                var byte_base64=Convert.FromBase64String(source);
                string base64Resoult = Hex.ToHexString(byte_base64);
                byte[] bytes_2 = Encoding.UTF8.GetBytes(base64Resoult);
                //2, sm4 调用对称加密
                KeyParameter keyParameter = ParameterUtilities.CreateKeyParameter("SM4", keyAndIV.Key);
                IBufferedCipher cipher = CipherUtilities.GetCipher(sm4Aly);
                cipher.Init(true, new ParametersWithIV(keyParameter, keyAndIV.IV));

                //3,加密得到密文
                bytes = cipher.DoFinal(bytes_2);
            }
            catch (Exception ex)
            {
                bytes = null;
            }
            return bytes;
        }
        /// <summary>
        /// Decrypts hex ciphertext with a base64 key and a hex IV, then decodes the plaintext as
        /// UTF-8. GetSm4Decrypt yields null on any failure, such as a padding error; GetString then
        /// throws on null, and the empty catch leaves the result empty.
        /// </summary>
        public static string GetSm4DecryptStr(string source, string sessionKey, string iv)
        {
            string result = "";
            try
            {
                byte[] byte_8 = GetSm4Decrypt(source, sessionKey, iv);
                result = Encoding.UTF8.GetString(byte_8);
            }
            catch (Exception ex)
            {
            }
            return result;
        }
        private static byte[] GetSm4Decrypt(string source, string sessionKey, string iv)
        {
            byte[] bytes;

            try
            {
                //解密用的 IV
                var byte_5 = Hex.Decode(iv);
                string hexString = Hex.ToHexString(byte_5);

                // The key is base64 while the IV and ciphertext are hex, matching the forms
                // GetEnvelopSM4Data returns for iv and ciphertext.
                KeyAndIV keyAndIV = new KeyAndIV(Convert.FromBase64String(sessionKey), Hex.Decode(iv));
                //1,字符串hec 解码
                byte[] bytes_2 = Hex.Decode(source);

                //2, sm4 调用对称解密
                KeyParameter keyParameter = ParameterUtilities.CreateKeyParameter("SM4", keyAndIV.Key);
                IBufferedCipher cipher = CipherUtilities.GetCipher(sm4Aly);
                cipher.Init(false, new ParametersWithIV(keyParameter, keyAndIV.IV));

                //3,解密得到明文
                bytes = cipher.DoFinal(bytes_2);
            }
            catch (Exception ex)
            {
                bytes = null;
            }
            return bytes;
        }

        //生成 Sm2 密文
        private static DerOctetString GetSm2CipherObject(byte[] bytes, ParametersWithRandom parametersWithRandom)
        {

            //1, 获得 公钥信息
            ECKeyParameters ecKeyParameters = (ECKeyParameters)parametersWithRandom.Parameters;
            // Expects input already in C1C3C2 order and takes the curve from the key parameters to
            // size C1.
            ECDomainParameters ecDomainParameters = ecKeyParameters.Parameters;
            // For SM2P256V1 the field size is 256 bits, so C1 is 2*32+1 = 65 bytes (04, x, y); the
            // C2 length below uses 65 literally. With 113 input bytes: C1 is bytes 0-64, C3 bytes
            // 65-96, C2 bytes 97-112, 16 bytes.
            byte[] c1Bytes = new byte[2 * ((ecDomainParameters.Curve.FieldSize + 7) / 8) + 1];
            Array.Copy(bytes, 0, c1Bytes, 0, c1Bytes.Length);

            byte[] c3Bytes = new byte[32];
            Array.Copy(bytes, c1Bytes.Length, c3Bytes, 0, c3Bytes.Length);
            byte[] c2Bytes = new byte[bytes.Length - 32 - 65];
            Array.Copy(bytes, c1Bytes.Length + c3Bytes.Length, c2Bytes, 0, c2Bytes.Length);

            //2, 密文类===    C1C3C2
            ECPoint ecPoint = ecDomainParameters.Curve.DecodePoint(c1Bytes);
            // C1 is decoded back to a point to get its affine coordinates as integers; DER
            // integers drop leading zero bytes, which GetEnvelopSM2Data later undoes.
            BigInteger x = ecPoint.Normalize().AffineXCoord.ToBigInteger();
            BigInteger y = ecPoint.Normalize().AffineYCoord.ToBigInteger();
            Asn1EncodableVector asn = new Asn1EncodableVector();
            asn.Add(new DerInteger(x));
            asn.Add(new DerInteger(y));
            asn.Add(new DerOctetString(c3Bytes));
            asn.Add(new DerOctetString(c2Bytes));
            // The sequence x, y, C3, C2 is DER-encoded and wrapped in an octet string, the form
            // the recipient info's encrypted key takes.
            DerOctetString doctetstring = new DerOctetString(new DerSequence(asn));

            return doctetstring;
        }



        /// <summary>
        /// Moves the 32-byte digest from the end to just after C1. With 113 bytes: bytes 0-64 stay,
        /// 81-112 go to 65-96, and 65-80 go to 97-112. Inputs shorter than 97 bytes make a copy
        /// length or index negative and Array.Copy throws.
        /// </summary>
        private static byte[] C123ToC132(byte[] c1c2c3)
        {
            //公共参数设置
            X9ECParameters x9ECPatameters = GMNamedCurves.GetByName("SM2P256V1");
            int curveLen = (x9ECPatameters.Curve.FieldSize + 7) / 8;
            int digestLen = 32;

            int c1len = curveLen * 2 + 1;
            int c3len = digestLen;

            //C1NC2  传进来的一定是 sm2 加密的全过程：
            byte[] c1c3c2 = new byte[c1c2c3.Length];

            Array.Copy(c1c2c3, 0, c1c3c2, 0, c1len);
            Array.Copy(c1c2c3, c1c2c3.Length - c3len, c1c3c2, c1len, c3len);
            Array.Copy(c1c2c3, c1len, c1c3c2, c1len + c3len, c1c2c3.Length - c1len - c3len);

            return c1c3c2;
        }


        /// <summary>
        /// Inverse of C123ToC132: C2 moves back to just after C1 and the digest goes to the end, so
        /// applying one conversion after the other restores the input.
        /// </summary>
        private static byte[] C132ToC123(byte[] c1c3c2)
        {
            X9ECParameters x9ecParameters = GMNamedCurves.GetByName("SM2P256V1");
            int curveLen = (x9ecParameters.Curve.FieldSize + 7) / 8;
            int digestLen = 32;

            int c1len = curveLen * 2 + 1;
            int c3len = digestLen;

            //C1NC2
            byte[] c1c2c3 = new byte[c1c3c2.Length];

            Array.Copy(c1c3c2, 0, c1c2c3, 0, c1len);
            Array.Copy(c1c3c2, c1len + c3len, c1c2c3, c1len, c1c3c2.Length - c1len - c3len);
            Array.Copy(c1c3c2, c1len, c1c2c3, c1c3c2.Length - c3len, c3len);

            return c1c2c3;
        }
    }

    /// <summary>
    /// 密钥-向量（初始化向量）
    /// </summary>
    public class KeyAndIV
    {
        /// <summary>
        /// Held by reference: the constructor stores the arrays passed in without copying them, so
        /// later changes to those arrays show here.
        /// </summary>
        public byte[] Key
        {
            get;
            set;
        }

        /// <summary>
        /// Must be 16 bytes, one SM4 block, to initialise the CBC cipher.
        /// </summary>
        public byte[] IV
        {
            get;
            set;
        }

        public KeyAndIV(byte[] key, byte[] iv)
        {
            Key = key;
            IV = iv;
        }
    }

    /// <summary>
    /// SM3工具类
    /// </summary>
    class SM3Utils
    {

        /// <summary>
        /// 计算SM3值
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal static string ComputeSM3(string fileName)
        {
            // Hashes a file's contents with SM3, streaming in 8 KB chunks so memory use does not
            // grow with file size. Returns 64 lowercase hex characters, an empty string if the
            // file does not exist, and an empty string after logging if reading fails.
            try
            {
                var hash = string.Empty;//保存所生成的hash  
                if (File.Exists(fileName))
                {
                    //创建一个SM3对象  
                    Org.BouncyCastle.Crypto.Digests.SM3Digest sm3 = new Org.BouncyCastle.Crypto.Digests.SM3Digest();
                    // SM3 digests are 32 bytes, which is exactly what DoFinal writes here.
                    byte[] bytesResult = new byte[32];
                    using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        byte[] bytes = new byte[8192];//这个不能太大，否则会内存溢出  
                        int readLen;
                        while ((readLen = fileStream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            sm3.BlockUpdate(bytes, 0, readLen);
                        }
                    }
                    sm3.DoFinal(bytesResult, 0);
                    hash = Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(bytesResult);//16进制字符串  
                }               
                return hash;
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("ComputeSM3:"+ex.Message);
                return "";
            }

        }

        /// <summary> 
        /// 计算字符串sm3值 
        /// </summary> 
        /// <param name="str"></param> 
        /// <returns></returns> 
        internal static string ComputeStringSM3(string str)
        {
            // Hashes the UTF-8 bytes of the string; an empty string still gives a full 32-byte
            // digest, 64 hex characters. A null argument makes GetBytes throw, which is caught and
            // returns empty.
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(str);
                var hash = string.Empty;//保存所生成的hash   
                SM3Digest sm3 = new SM3Digest();
                sm3.BlockUpdate(bytes, 0, bytes.Length);

                byte[] bytesResult = new byte[sm3.GetDigestSize()];
                sm3.DoFinal(bytesResult, 0);
                hash = Hex.ToHexString(bytesResult);

                return hash;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }
}
