// Stand-in for the certreqLib COM type library (the certificate assistant's CertificateCollectionX,
// CertificateX, genreq and SOFClient coclasses): the members this project calls, working on the soft
// token (ComStubs.SoftToken). The interface ICertificateCollectionX is the project's own file, linked in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComStubs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace certreqLib
{
    /// <summary>One certificate; signing and opening envelopes use the token's key when the certificate is on the token.</summary>
    public class CertificateX
    {
        private readonly TokenSlot slot;
        internal CertificateX(TokenSlot slot) { this.slot = slot; }

        private static string Time(DateTime utc) => DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        private static int Stamp(DateTime utc) => (int)(DateTime.SpecifyKind(utc, DateTimeKind.Utc) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        private string Thumbprint(string alg) => Hex.ToHexString(DigestUtilities.CalculateDigest(alg, slot.Cert.GetEncoded())).ToUpperInvariant();

        public string Subject => SoftToken.Dn(slot.Cert.SubjectDN);
        public string Issuer => SoftToken.Dn(slot.Cert.IssuerDN);
        public string SerialNumber => Hex.ToHexString(slot.Cert.SerialNumber.ToByteArray()).ToUpperInvariant();
        public string Content => Convert.ToBase64String(slot.Cert.GetEncoded());
        public string ProviderName => slot.OnToken ? SoftToken.Provider : "";
        public string ContainerName => slot.OnToken ? SoftToken.Container : "";
        public string DeviceSN => slot.OnToken ? SoftToken.Serial : "";
        public int Keybits => slot.Cert.GetPublicKey() is RsaKeyParameters rsa ? rsa.Modulus.BitLength : ((ECPublicKeyParameters)slot.Cert.GetPublicKey()).Parameters.Curve.FieldSize;
        /// <summary>1 signing, 2 encryption.</summary>
        public int KeyUsage => slot.Usage;
        public string Algorithm => slot.Cert.GetPublicKey() is RsaKeyParameters ? "RSA" : "SM2";
        public string SignatureAlgorithm => slot.Cert.SigAlgName;
        public string NotBeforeSystemTime => Time(slot.Cert.NotBefore);
        public string NotAfterSystemTime => Time(slot.Cert.NotAfter);
        public int NotBeforeTimestamp => Stamp(slot.Cert.NotBefore);
        public int NotAfterTimestamp => Stamp(slot.Cert.NotAfter);
        public string ThumbprintSHA1 => Thumbprint("SHA1");
        public string ThumbprintMD5 => Thumbprint("MD5");
        /// <summary>Digest of RSA PKCS#1 signatures (SM2 always signs with SM3).</summary>
        public string DefaultP1Digest { get; set; } = "sha1";
        public string DefaultCipher { get; set; } = "sm4-cbc";
        public string errorstring { get; private set; } = "";

        /// <summary>Base64 of the extension's value (unwrapped when it is an OCTET STRING), "" when the certificate has none.</summary>
        public string GetExtensionString(string oid, int format)
        {
            var ext = slot.Cert.GetExtensionValue(new DerObjectIdentifier(oid));
            if (ext == null) return "";
            byte[] value = ext.GetOctets();
            try
            {
                var inner = Asn1Object.FromByteArray(value);
                if (inner is Asn1OctetString octets) value = octets.GetOctets();
            }
            catch (Exception) { }
            return Convert.ToBase64String(value);
        }

        private bool HasKey()
        {
            if (slot.Key != null) return true;
            errorstring = "证书不在Key中，没有对应的私钥";
            return false;
        }

        /// <summary>PKCS#1 signature (Base64) of Base64-given data.</summary>
        public string PKCS1String(string data)
        {
            try
            {
                return HasKey() ? Convert.ToBase64String(SoftToken.Sign(slot.Key, Convert.FromBase64String(data), DefaultP1Digest.ToUpperInvariant())) : "";
            }
            catch (Exception ex) { errorstring = ex.Message; return ""; }
        }

        /// <summary>0 when the signature verifies over the Base64-given data.</summary>
        public int PKCS1Verify(string signature, string data)
        {
            try
            {
                if (SoftToken.Verify(slot.Cert.GetPublicKey(), Convert.FromBase64String(data), Convert.FromBase64String(signature), DefaultP1Digest.ToUpperInvariant())) return 0;
                errorstring = "验签失败";
            }
            catch (Exception ex) { errorstring = ex.Message; }
            return -1;
        }

        /// <summary>Writes srcFile sealed in a digital envelope to this certificate into dstFile (DER); 0 when done.</summary>
        public int ExtSealFile(string srcFile, string dstFile)
        {
            try
            {
                if (!string.Equals(DefaultCipher, "sm4-cbc", StringComparison.OrdinalIgnoreCase)) { errorstring = "不支持的算法：" + DefaultCipher; return -1; }
                File.WriteAllBytes(dstFile, SoftToken.Seal(slot.Cert, File.ReadAllBytes(srcFile)));
                return 0;
            }
            catch (Exception ex) { errorstring = ex.Message; return -1; }
        }

        /// <summary>Opens a Base64 envelope with this certificate's key; the content comes back as Base64.</summary>
        public string EnvOpen(string data)
        {
            try
            {
                return HasKey() ? Convert.ToBase64String(SoftToken.Open(slot.Key, Convert.FromBase64String(data))) : "";
            }
            catch (Exception ex) { errorstring = ex.Message; return ""; }
        }
    }

    /// <summary>The token's certificates, filtered as set before Load.</summary>
    public class CertificateCollectionX : ICertificateCollectionX
    {
        private List<CertificateX> certs = new List<CertificateX>();
        private string subjectContains = "";
        private string providerNames = "";

        /// <summary>32 signing, 16 encryption, 0 or 48 both.</summary>
        public int CF_KeyUsage { get; set; }
        public string CF_Subject_Contains { set { subjectContains = value ?? ""; } }
        /// <summary>1 SM2 certificates, 2 RSA, 3 all.</summary>
        public int CryptoInterface { get; set; } = 1;
        /// <summary>Comma-separated provider names the certificates must come from ("" any).</summary>
        public string SKFCSPNamesForFindCertificate { set { providerNames = value ?? ""; } }
        public int Size => certs.Count;

        public CertificateX GetAt(int pos) => certs[pos];

        public CertificateX CreateCertificateBase64(string data) => new CertificateX(SoftToken.FromBase64(data));

        /// <summary>Returns the number of certificates loaded.</summary>
        public int Load()
        {
            certs = SoftToken.Read().Select(s => new CertificateX(s)).Where(c =>
                (CF_KeyUsage == 0 || ((CF_KeyUsage & 32) != 0 && c.KeyUsage == 1) || ((CF_KeyUsage & 16) != 0 && c.KeyUsage == 2))
                && (CryptoInterface == 3 || (CryptoInterface == 2) == (c.Algorithm == "RSA"))
                && (providerNames == "" || providerNames.Split(',').Contains(c.ProviderName))
                && c.Subject.Contains(subjectContains)).ToList();
            return certs.Count;
        }

        /// <summary>The user picks one in a plain list; without a display the first is taken. Null when cancelled or empty.</summary>
        public CertificateX SelectCertificateDialog()
        {
            if (certs.Count == 0) return null;
            if (Environment.OSVersion.Platform == PlatformID.Unix && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return certs[0];
            using (var form = new Form { Text = "选择证书", Width = 560, Height = 260, StartPosition = FormStartPosition.CenterScreen })
            {
                var list = new ListBox { Dock = DockStyle.Fill };
                list.Items.AddRange(certs.Select(c => (object)(c.Subject + "    " + c.SerialNumber + "    " + (c.KeyUsage == 2 ? "加密" : "签名"))).ToArray());
                list.SelectedIndex = 0;
                var ok = new Button { Text = "确定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                return form.ShowDialog() == DialogResult.OK && list.SelectedIndex >= 0 ? certs[list.SelectedIndex] : null;
            }
        }
    }

    /// <summary>Key-pair generation, requests and certificate import on the key (1 done, 0 failed).</summary>
    public class genreq
    {
        /// <summary>Serial numbers of the keys present, each followed by ';'.</summary>
        public string GetAllDeviceSN() => SoftToken.Serial == "" ? "" : SoftToken.Serial + ";";

        public int VerifyUserPin(string sDeviceSN, string sUserPin) => SoftToken.IsDevice(sDeviceSN) && sUserPin == SoftToken.Text("pin.txt") ? 1 : 0;

        /// <summary>iKeyType 1 makes an RSA 2048 key, any other an SM2 key; bSign 0 makes the encryption key.</summary>
        public int GenerateKeyPair(string sDeviceSN, string sContainerName, int iKeyType, int bSign)
        {
            if (!SoftToken.IsDevice(sDeviceSN) || string.IsNullOrEmpty(sContainerName)) return 0;
            SoftToken.SetPending(sContainerName, bSign != 0, SoftToken.NewKey(iKeyType == 1, 2048).Private);
            return 1;
        }

        /// <summary>PKCS#10 (Base64) of the container's key, "" when there is none.</summary>
        public string ExportPKCS10(string sDeviceSN, string sContainerName, string sDN, int bSign)
        {
            var key = SoftToken.IsDevice(sDeviceSN) ? SoftToken.ContainerKey(sContainerName, bSign != 0) : null;
            return key == null ? "" : SoftToken.Pkcs10(key, sDN, key is RsaKeyParameters ? "SHA256WITHRSA" : "SM3WITHSM2");
        }

        public int ImportSignCert(string sDeviceSN, string sContainerName, string sCert) => SoftToken.IsDevice(sDeviceSN) && SoftToken.ImportSign(sContainerName, sCert) == "" ? 1 : 0;

        /// <summary>sPriKeyCipher: the encryption key enveloped to the signing key (SM2EnvelopedKey, Base64), "" for a key made in the container.</summary>
        public int ImportEncCert(string sDeviceSN, string sContainerName, string sCert, string sPriKeyCipher) => SoftToken.IsDevice(sDeviceSN) && SoftToken.ImportEnc(sContainerName, sCert, sPriKeyCipher) == "" ? 1 : 0;
    }

    public interface ISOFClient
    {
        string SOF_GetAllContainerName(string sDeviceSN);
        int DeleteContainer(string sDeviceSN, string sContainerName);
    }

    /// <summary>Container management on the key (SOF interface).</summary>
    public class SOFClient : ISOFClient
    {
        /// <summary>Container names joined by '&amp;'.</summary>
        public string SOF_GetAllContainerName(string sDeviceSN) => SoftToken.IsDevice(sDeviceSN) ? string.Join("&", SoftToken.Containers()) : "";

        /// <summary>0 when the container was deleted.</summary>
        public int DeleteContainer(string sDeviceSN, string sContainerName) => SoftToken.IsDevice(sDeviceSN) && SoftToken.DeleteContainer(sContainerName) ? 0 : -1;
    }
}
