// Stand-in for the USB key behind the COM libraries of this project: the soft token folder named by
// the environment variable SOFTTOKEN_DIR (see stubs/SoftToken/README.md), read and written as
// PEM/text with BouncyCastle. Keys made for a request wait in pending/<container>.sign.pem (or
// .enc.pem) until their certificate is imported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.Pkcs;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace ComStubs
{
    /// <summary>One certificate of the token with its private key (no key files for a certificate given from outside).</summary>
    internal class TokenSlot
    {
        internal X509Certificate Cert;
        internal AsymmetricKeyParameter Key;
        internal int Usage;      // 1 signing, 2 encryption
        internal bool OnToken;
    }

    internal static class SoftToken
    {
        internal static readonly SecureRandom Random = new SecureRandom();
        // cert file, key file, usage
        static readonly string[][] Slots = { new[] { "sign_cert.pem", "sign_key.pem", "1" }, new[] { "enc_cert.pem", "enc_key.pem", "2" }, new[] { "rsa_cert.pem", "rsa_key.pem", "1" } };
        static readonly Dictionary<string, string> Symbols = new Dictionary<string, string> { { "2.5.4.6", "C" }, { "2.5.4.8", "ST" }, { "2.5.4.7", "L" }, { "2.5.4.10", "O" }, { "2.5.4.11", "OU" }, { "2.5.4.3", "CN" }, { "2.5.4.15", "businessCategory" }, { "2.5.4.5", "SERIALNUMBER" }, { "1.2.840.113549.1.9.1", "E" } };
        static readonly DerObjectIdentifier Sm4Cbc = new DerObjectIdentifier("1.2.156.10197.1.104.2"), GmData = new DerObjectIdentifier("1.2.156.10197.6.1.4.2.1"), GmEnveloped = new DerObjectIdentifier("1.2.156.10197.6.1.4.2.3");

        static string FilePath(string name) => Path.Combine(Environment.GetEnvironmentVariable("SOFTTOKEN_DIR") ?? "", name);
        internal static string Text(string name) => File.Exists(FilePath(name)) ? File.ReadAllText(FilePath(name)).Trim() : "";
        internal static string Serial => Text("serial.txt");
        internal static string Provider => Text("provider.txt");
        internal static string Container => Text("container.txt");
        internal static bool IsDevice(string sn) => Serial != "" && sn == Serial;

        internal static object ReadPem(string name)
        {
            if (!File.Exists(FilePath(name))) return null;
            using (var r = File.OpenText(FilePath(name))) return new PemReader(r).ReadObject();
        }

        static void WritePem(string name, object obj)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath(name)));
            using (var w = new StreamWriter(FilePath(name)))
            {
                var pem = new PemWriter(w);
                if (obj is AsymmetricKeyParameter key) pem.WriteObject(new Pkcs8Generator(key)); else pem.WriteObject(obj);
            }
        }

        /// <summary>The token's certificates, in slot order.</summary>
        internal static List<TokenSlot> Read()
        {
            return Slots.Where(s => File.Exists(FilePath(s[0]))).Select(s => new TokenSlot { Cert = (X509Certificate)ReadPem(s[0]), Key = ReadPem(s[1]) as AsymmetricKeyParameter, Usage = int.Parse(s[2]), OnToken = true }).ToList();
        }

        /// <summary>A certificate given as Base64 DER or PEM; with its key when it is one of the token's.</summary>
        internal static TokenSlot FromBase64(string data)
        {
            var cert = ParseCert(data);
            return Read().FirstOrDefault(s => s.Cert.Equals(cert)) ?? new TokenSlot { Cert = cert, Usage = cert.GetKeyUsage() != null && !cert.GetKeyUsage()[0] ? 2 : 1 };
        }

        static X509Certificate ParseCert(string data)
        {
            var cert = new X509CertificateParser().ReadCertificate(data.Contains("-----") ? Encoding.ASCII.GetBytes(data) : Convert.FromBase64String(data));
            if (cert == null) throw new ArgumentException("not a certificate");
            return cert;
        }

        /// <summary>Distinguished name as "C=CN, O=..., CN=...", in the order the certificate holds it.</summary>
        internal static string Dn(X509Name name)
        {
            var oids = name.GetOidList();
            var values = name.GetValueList();
            return string.Join(", ", oids.Select((oid, i) => (Symbols.TryGetValue(oid.Id, out var s) ? s : oid.Id) + "=" + values[i]));
        }

        internal static AsymmetricCipherKeyPair NewKey(bool rsa, int bits)
        {
            IAsymmetricCipherKeyPairGenerator gen;
            if (rsa)
            {
                gen = new RsaKeyPairGenerator();
                gen.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), Random, bits > 0 ? bits : 2048, 80));
            }
            else
            {
                gen = new ECKeyPairGenerator();
                gen.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, Random));
            }
            return gen.GenerateKeyPair();
        }

        internal static AsymmetricKeyParameter PublicOf(AsymmetricKeyParameter key)
        {
            if (key is ECPrivateKeyParameters ec) return new ECPublicKeyParameters(ec.AlgorithmName, ec.Parameters.G.Multiply(ec.D).Normalize(), ec.Parameters);
            var rsa = (RsaPrivateCrtKeyParameters)key;
            return new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent);
        }

        static bool Matches(X509Certificate cert, AsymmetricKeyParameter key)
        {
            if (key == null) return false;
            var pub = cert.GetPublicKey();
            if (pub is ECPublicKeyParameters ep) return key is ECPrivateKeyParameters && ((ECPublicKeyParameters)PublicOf(key)).Q.Equals(ep.Q);
            return key is RsaKeyParameters rk && rk.Modulus.Equals(((RsaKeyParameters)pub).Modulus);
        }

        /// <summary>PKCS#10 request, Base64 DER. The DN is read in LDAP order (last RDN first).</summary>
        internal static string Pkcs10(AsymmetricKeyParameter key, string dn, string sigAlg)
        {
            var req = new Pkcs10CertificationRequest(new Asn1SignatureFactory(sigAlg, key, Random), new X509Name(true, dn.Trim().TrimEnd(',').Trim()), PublicOf(key), null);
            return Convert.ToBase64String(req.GetEncoded());
        }

        internal static byte[] Sign(AsymmetricKeyParameter key, byte[] data, string digest)
        {
            var signer = SignerUtilities.GetSigner(key is ECPrivateKeyParameters ? "SM3WITHSM2" : digest + "WITHRSA");
            signer.Init(true, new ParametersWithRandom(key, Random));
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }

        internal static bool Verify(AsymmetricKeyParameter pub, byte[] data, byte[] signature, string digest)
        {
            var signer = SignerUtilities.GetSigner(pub is ECPublicKeyParameters ? "SM3WITHSM2" : digest + "WITHRSA");
            signer.Init(false, pub);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(signature);
        }

        #region containers
        static string PendingFile(string container, bool sign) => Path.Combine("pending", container + (sign ? ".sign.pem" : ".enc.pem"));

        internal static void SetPending(string container, bool sign, AsymmetricKeyParameter key) => WritePem(PendingFile(container, sign), key);

        /// <summary>The key waiting in a container, else the current container's own key.</summary>
        internal static AsymmetricKeyParameter ContainerKey(string container, bool sign)
        {
            var key = ReadPem(PendingFile(container, sign)) as AsymmetricKeyParameter;
            if (key == null && container == Container) key = ReadPem(sign ? "sign_key.pem" : "enc_key.pem") as AsymmetricKeyParameter;
            return key;
        }

        internal static List<string> Containers()
        {
            var names = new List<string>();
            if (Container != "") names.Add(Container);
            if (Directory.Exists(FilePath("pending")))
                names.AddRange(Directory.GetFiles(FilePath("pending"), "*.pem").Select(f => Path.GetFileName(f)).Select(f => f.Substring(0, f.LastIndexOf('.', f.Length - 5))));
            return names.Distinct().ToList();
        }

        /// <summary>Deletes a container with its keys and certificates; false when there is none by that name.</summary>
        internal static bool DeleteContainer(string container)
        {
            bool found = false;
            foreach (string f in new[] { PendingFile(container, true), PendingFile(container, false) }.Concat(container == Container ? Slots.SelectMany(s => s.Take(2)).Concat(new[] { "container.txt" }) : new string[0]))
            {
                if (File.Exists(FilePath(f))) { File.Delete(FilePath(f)); found = true; }
            }
            return found;
        }

        /// <summary>Writes an issued signing certificate beside its key; a new container replaces the token's old one. Returns an error text, "" when done.</summary>
        internal static string ImportSign(string container, string certData)
        {
            var cert = ParseCert(certData);
            bool rsa = cert.GetPublicKey() is RsaKeyParameters;
            var key = ReadPem(PendingFile(container, true)) as AsymmetricKeyParameter;
            if (key == null && container == Container) key = ReadPem(rsa ? "rsa_key.pem" : "sign_key.pem") as AsymmetricKeyParameter;
            if (!Matches(cert, key)) return "容器" + container + "中没有与证书对应的私钥";
            if (container != Container)
            {
                DeleteContainer(Container);
                File.WriteAllText(FilePath("container.txt"), container);
            }
            WritePem(rsa ? "rsa_key.pem" : "sign_key.pem", key);
            WritePem(rsa ? "rsa_cert.pem" : "sign_cert.pem", cert);
            File.Delete(FilePath(PendingFile(container, true)));
            return "";
        }

        /// <summary>Writes an SM2 encryption certificate and its key: the key made in the container, or the one
        /// sent enveloped to the container's signing key (GM/T 0009 SM2EnvelopedKey, Base64).</summary>
        internal static string ImportEnc(string container, string certData, string envelopedKey)
        {
            var cert = ParseCert(certData);
            if (!(cert.GetPublicKey() is ECPublicKeyParameters)) return "加密证书须为SM2证书";
            if (container != Container) return "容器" + container + "中没有签名证书";
            AsymmetricKeyParameter key = ContainerKey(container, false);
            if (!string.IsNullOrEmpty(envelopedKey))
            {
                var signKey = ReadPem("sign_key.pem") as ECPrivateKeyParameters;
                if (signKey == null) return "容器" + container + "中没有SM2签名密钥";
                var seq = Asn1Sequence.GetInstance(Convert.FromBase64String(envelopedKey));
                byte[] symKey = Sm2Decrypt(signKey, seq[1].GetEncoded());
                byte[] d = Sm4(false, "ECB/NoPadding", symKey.Take(16).ToArray(), null, DerBitString.GetInstance(seq[3]).GetBytes());
                key = new ECPrivateKeyParameters(signKey.AlgorithmName, new BigInteger(1, d, d.Length - 32, 32), signKey.Parameters);
            }
            if (!Matches(cert, key)) return "加密私钥与加密证书不对应";
            WritePem("enc_key.pem", key);
            WritePem("enc_cert.pem", cert);
            File.Delete(FilePath(PendingFile(container, false)));
            return "";
        }
        #endregion

        #region envelopes
        /// <summary>SM2Cipher (GM/T 0009): SEQUENCE { x, y, hash, cipherText }.</summary>
        internal static byte[] Sm2Encrypt(ECPublicKeyParameters pub, byte[] data)
        {
            var engine = new SM2Engine(SM2Engine.Mode.C1C3C2);
            engine.Init(true, new ParametersWithRandom(pub, Random));
            byte[] c = engine.ProcessBlock(data, 0, data.Length);
            return new DerSequence(new DerInteger(new BigInteger(1, c, 1, 32)), new DerInteger(new BigInteger(1, c, 33, 32)), new DerOctetString(c.Skip(65).Take(32).ToArray()), new DerOctetString(c.Skip(97).ToArray())).GetEncoded();
        }

        internal static byte[] Sm2Decrypt(ECPrivateKeyParameters key, byte[] der)
        {
            var s = Asn1Sequence.GetInstance(der);
            byte[] c = new byte[] { 4 }.Concat(BigIntegers32(s[0])).Concat(BigIntegers32(s[1])).Concat(Asn1OctetString.GetInstance(s[2]).GetOctets()).Concat(Asn1OctetString.GetInstance(s[3]).GetOctets()).ToArray();
            var engine = new SM2Engine(SM2Engine.Mode.C1C3C2);
            engine.Init(false, key);
            return engine.ProcessBlock(c, 0, c.Length);
        }

        static byte[] BigIntegers32(Asn1Encodable i) => Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, DerInteger.GetInstance(i).Value);

        static byte[] Sm4(bool encrypt, string mode, byte[] key, byte[] iv, byte[] data)
        {
            var cipher = CipherUtilities.GetCipher("SM4/" + mode);
            cipher.Init(encrypt, iv == null ? (ICipherParameters)new KeyParameter(key) : new ParametersWithIV(new KeyParameter(key), iv));
            return cipher.DoFinal(data);
        }

        static byte[] Rsa(bool encrypt, AsymmetricKeyParameter key, byte[] data)
        {
            var cipher = new Pkcs1Encoding(new RsaEngine());
            cipher.Init(encrypt, encrypt ? (ICipherParameters)new ParametersWithRandom(key, Random) : key);
            return cipher.ProcessBlock(data, 0, data.Length);
        }

        /// <summary>Digital envelope to a certificate: EnvelopedData with SM4-CBC content (GM/T 0010 types for SM2, PKCS#7 for RSA).</summary>
        internal static byte[] Seal(X509Certificate cert, byte[] data)
        {
            byte[] key = new byte[16], iv = new byte[16];
            Random.NextBytes(key);
            Random.NextBytes(iv);
            var pub = cert.GetPublicKey();
            bool sm2 = pub is ECPublicKeyParameters;
            var rid = new RecipientIdentifier(new IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber));
            var wrapped = sm2 ? Sm2Encrypt((ECPublicKeyParameters)pub, key) : Rsa(true, pub, key);
            var recipient = new RecipientInfo(new KeyTransRecipientInfo(rid, new AlgorithmIdentifier(sm2 ? GMObjectIdentifiers.sm2encrypt : PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance), new DerOctetString(wrapped)));
            var content = new EncryptedContentInfo(sm2 ? GmData : PkcsObjectIdentifiers.Data, new AlgorithmIdentifier(Sm4Cbc, new DerOctetString(iv)), new DerOctetString(Sm4(true, "CBC/PKCS7Padding", key, iv, data)));
            return new ContentInfo(sm2 ? GmEnveloped : PkcsObjectIdentifiers.EnvelopedData, new EnvelopedData(null, new DerSet(recipient), content, (Asn1Set)null)).GetEncoded(Asn1Encodable.Der);
        }

        internal static byte[] Open(AsymmetricKeyParameter key, byte[] der)
        {
            var env = EnvelopedData.GetInstance(ContentInfo.GetInstance(der).Content);
            var kt = KeyTransRecipientInfo.GetInstance(RecipientInfo.GetInstance(env.RecipientInfos[0]).Info);
            byte[] wrapped = kt.EncryptedKey.GetOctets();
            byte[] symKey = key is ECPrivateKeyParameters ec ? Sm2Decrypt(ec, wrapped) : Rsa(false, key, wrapped);
            var eci = env.EncryptedContentInfo;
            return Sm4(false, "CBC/PKCS7Padding", symKey, Asn1OctetString.GetInstance(eci.ContentEncryptionAlgorithm.Parameters).GetOctets(), eci.EncryptedContent.GetOctets());
        }
        #endregion
    }
}
