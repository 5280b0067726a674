/*
 * Parses Base64 DER certificates with X509Certificate2 and extracts the public key, key algorithm,
 * extension values and a CertificateX summary. Each method parses the text afresh and turns
 * failures into an empty string, false or null instead of throwing. GetCertInfo fills the summary
 * and, for certain issuers, calls GetCertOidV on the certificate's own Base64 to read a project
 * extension. When no accepted value is present it returns null and shows a warning box. Results
 * and errors go to LogHelper.ShowMsg.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;

namespace AlriRo
{
    internal class X509Helper
    {
        /// <summary>
        /// Returns the public key bytes as uppercase hex, or an empty string for invalid Base64 or
        /// certificate data.
        /// </summary>
        internal static string GetPublicKey(string sCert) {
            try
            {
                LogHelper.ShowMsg("GetPublicKey:" + sCert);
                byte[] RawData = Convert.FromBase64String(sCert);
                X509Certificate2 cert = new X509Certificate2(RawData);
                string publicKey = cert.GetPublicKeyString().ToUpper();
                LogHelper.ShowMsg("GetPublicKey:" + publicKey);
                return publicKey;
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("GetPublicKey:" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// The key algorithm OID alone decides the result: rsaEncryption gives false,
        /// id-ecPublicKey gives true, and any other OID or a parse error gives false.
        /// </summary>
        internal static bool IsSm2Cert(string sCert)
        {
            try
            {
                byte[] RawData = Convert.FromBase64String(sCert);
                X509Certificate2 cert = new X509Certificate2(RawData);
                string keyAlgorithmOid = cert.GetKeyAlgorithm();
                if (keyAlgorithmOid == "1.2.840.113549.1.1.1") {
                    return false;
                }
                else if (keyAlgorithmOid == "1.2.840.10045.2.1")
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("GetPublicKey:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 获取证书里的扩展信息
        /// </summary>
        /// <param name="sCert"></param>
        /// <param name="oid"></param>
        internal static string GetCertOidV(string sCert, string oid)
        {
            // Takes the first extension whose OID equals oid exactly. If there is none, or the
            // certificate fails to parse, the result is an empty string.
            try
            {
                byte[] RawData = Convert.FromBase64String(sCert);
                X509Certificate2 cert = new X509Certificate2(RawData);
                string oidv = "";
                X509ExtensionEnumerator Extenums = cert.Extensions.GetEnumerator();
                while (Extenums.MoveNext())
                {
                    X509Extension extension = Extenums.Current;
                    string oidStr = extension.Oid.Value;
                    if (oidStr == oid)
                    {
                        // 转换成字符串，并截去乱码（头文件）
                        oidv = System.Text.Encoding.GetEncoding("gbk").GetString(extension.RawData).Replace("\f\x0004", "");
                        oidv = oidv.Replace("\r\n", "");
                        break;
                    }
                }
                LogHelper.ShowMsg("GetCertOidV:" + oidv);
                return oidv;
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("GetCertOidV:" + ex.Message);
                return "";
            }
        }

        internal static CertificateX GetCertInfo(string sCert) {
            CertificateX certificateX = new CertificateX();
            try
            {
                byte[] RawData = Convert.FromBase64String(sCert);
                X509Certificate2 cert = new X509Certificate2(RawData);

                certificateX.SerialNumber = cert.SerialNumber.ToUpper();
                certificateX.Algorithm = cert.GetKeyAlgorithm();
                certificateX.Issuer = cert.Issuer;
                // X509Certificate2 reports these times in local time, and they are formatted with
                // a 24-hour clock.
                certificateX.NotBeforeSystemTime = cert.NotBefore.ToString("yyyy-MM-dd HH:mm:ss");
                certificateX.NotAfterSystemTime = cert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
                certificateX.Subject = cert.Subject;
                certificateX.Content = Convert.ToBase64String(cert.RawData);

                // The OID becomes a short name. RSA takes its size from the public key, and an EC
                // key is recorded as SM2 with a fixed 256 bits. Any other algorithm keeps the OID
                // and leaves CertType and Keybits unassigned.
                if (certificateX.Algorithm == "1.2.840.113549.1.1.1")
                {
                    certificateX.CertType = certificateX.Algorithm = "RSA";
                    certificateX.Keybits = cert.PublicKey.Key.KeySize;
                }
                else if (certificateX.Algorithm == "1.2.840.10045.2.1")
                {
                    certificateX.CertType = certificateX.Algorithm = "SM2";
                    certificateX.Keybits = 256;
                }

                X509ExtensionEnumerator Extenums = cert.Extensions.GetEnumerator();
                while (Extenums.MoveNext())
                {
                    X509Extension extension = Extenums.Current;
                    string oid = extension.Oid.Value;
                    // The flags' ToString lists the set names, such as "KeyEncipherment,
                    // DigitalSignature". Only DigitalSignature contains "Signature", so it gives
                    // KeyUsage 1 and any other mix gives 2. Without this extension, KeyUsage is
                    // not assigned.
                    if (oid == "2.5.29.15")
                    {
                        X509KeyUsageExtension extension2 = Extenums.Current as X509KeyUsageExtension;
                        string KeyUsages = extension2.KeyUsages.ToString();
                        //签名证书
                        if (KeyUsages.Contains("Signature"))
                        {
                            certificateX.KeyUsage = 1;
                        }
                        else
                        {
                            certificateX.KeyUsage = 2;
                        }
                    }

                    if (oid == "2.5.29.14")
                    {
                        X509SubjectKeyIdentifierExtension extension2 = Extenums.Current as X509SubjectKeyIdentifierExtension;
                        certificateX.CertSubjectKeyID = extension2.SubjectKeyIdentifier;
                    }

                }

                string msg = "";
                //如果是BJCA，则判断项目编号是不是一致的，不是则返回说明是不是空CA证书
                if (certificateX.Issuer.Contains("BJCA"))
                {
                    // The extension read here must exist and contain one of the three substrings
                    // checked below, matched anywhere in its text (for example 1050). Otherwise
                    // the result becomes null and msg holds the warning.
                    var prjNO = GetCertOidV(certificateX.Content, "1.2.156.112562.2.1.1.30");
                    if (string.IsNullOrEmpty(prjNO))
                    {
                        msg = "用户非项目专用CA证书，请到集团受理点办理本项目专用CA证书!";
                        certificateX = null;
                    }
                    else
                    {
                        if (!prjNO.Contains("1050") && !prjNO.Contains("1001255") && !prjNO.Contains("1001256"))
                        {
                            msg = "用户非项目专用CA证书，请到集团受理点办理本项目专用CA证书!";
                            certificateX = null;
                        }
                    }

                }
                // The box is modal on the calling thread, so the method returns only after the
                // user closes it.
                if (!string.IsNullOrEmpty(msg)) {
                    System.Windows.Forms.MessageBox.Show(msg, "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // Null therefore means the certificate was either unparseable or rejected.
                certificateX = null;
                LogHelper.ShowMsg("GetCertInfo:" + ex.Message);
            }
            return certificateX;
        }
    }
}
