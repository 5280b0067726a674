// Stand-in for the CFCA CryptoKit COM control (CryptoKitLib.CryptoAgent): makes the request key in the
// soft token (ComStubs.SoftToken), returns its PKCS#10 and imports the issued certificates.
using System;
using ComStubs;

namespace CryptoKitLib
{
    public class CryptoAgent
    {
        private string keyAlgorithm = "RSA";
        private int keyLength;
        private string container = "";
        private string error = "";

        private bool Fail(string message)
        {
            error = message;
            return false;
        }

        private bool Done(Func<string> import)
        {
            try
            {
                error = import();
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return error == "";
        }

        public string CFCA_GetVersion() => "3.2.3.0";

        public string GetLastErrorDesc() => error;

        /// <summary>The token's CSP ("" the default one); keyLength 0 is the algorithm's default.</summary>
        public bool CFCA_SetCSPInfo(int keyLength, string cspName)
        {
            if (SoftToken.Serial == "") return Fail("未检测到Key");
            if (!string.IsNullOrEmpty(cspName) && cspName != SoftToken.Provider) return Fail("CSP不存在：" + cspName);
            this.keyLength = keyLength;
            return true;
        }

        public bool CFCA_SetKeyAlgorithm(string keyAlgorithm)
        {
            if (keyAlgorithm != "RSA" && keyAlgorithm != "SM2") return Fail("不支持的密钥算法：" + keyAlgorithm);
            this.keyAlgorithm = keyAlgorithm;
            return true;
        }

        /// <summary>New key in a new container; PKCS#10 signed SHA-256 with RSA or SM3 with SM2 (Base64).</summary>
        public string CFCA_PKCS10CertRequisition(string subjectDN, int certType, int flag) => Request(subjectDN, keyAlgorithm == "RSA" ? "SHA256WITHRSA" : "SM3WITHSM2");

        public string CFCA_PKCS10CertRequisitionwithMD5(string subjectDN, int certType, int flag) => Request(subjectDN, keyAlgorithm == "RSA" ? "MD5WITHRSA" : "SM3WITHSM2");

        /// <summary>The container of the last request.</summary>
        public string CFCA_GetContainer() => container;

        public bool CFCA_ImportSignCert(int certType, string cert, string containerName) => Done(() => SoftToken.ImportSign(containerName, cert));

        /// <summary>encryptedPrivateKey: SM2EnvelopedKey (GM/T 0009, Base64) to the container's signing key.</summary>
        public bool CFCA_ImportEncryptCert(string encryptedPrivateKey, string cert, string containerName, int flag) => Done(() => SoftToken.ImportEnc(containerName, cert, encryptedPrivateKey));

        private string Request(string subjectDN, string signatureAlgorithm)
        {
            try
            {
                if (SoftToken.Serial == "") { error = "未检测到Key"; return ""; }
                if (keyAlgorithm == "SM2" && keyLength != 0 && keyLength != 256) { error = "SM2密钥长度须为256"; return ""; }
                var key = SoftToken.NewKey(keyAlgorithm == "RSA", keyLength).Private;
                string name = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
                string p10 = SoftToken.Pkcs10(key, subjectDN, signatureAlgorithm);
                SoftToken.SetPending(name, true, key);
                container = name;
                return p10;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return "";
            }
        }
    }
}
