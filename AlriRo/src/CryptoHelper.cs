/*
 * Builds and opens encrypted file packages and key envelopes. A fresh 16-character key is made
 * from a GUID and base64-encoded. It is then wrapped for one or two certificates, either through
 * the key device via SKFHelper or in software via RSACrypto or SMCrypto's SM2 routine.
 * CreateXmlFile then writes the wrapped keys beside the source, which is encrypted block by block
 * with SMCrypto.Sm4Encrypt. DecryptFile and SymDecryptFile read that XML back, recover the key and
 * append each decrypted FileItem to the output. The static keyPath must be set before device-based
 * wrapping, and errors are caught in each public method and turned into empty strings or false.
 */
using ICSharpCode.SharpZipLib.Zip;
using Org.BouncyCastle.X509;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml;
using System.Text;
using AlriRo;

namespace AlriRo
{
    /// <summary>
    /// Static helpers only; keyPath and PinCache are process-wide static state shared by every
    /// caller of this class.
    /// </summary>
    class CryptoHelper
    {
        /// <summary>
        /// Win32 call used by ClearMemory; passing -1 for both sizes asks Windows to trim the
        /// working set of the given process.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);
        /// <summary>
        /// 清理内存
        /// </summary>
        public static void ClearMemory()
        {
            // Collecting and then waiting for finalizers frees managed objects first, so the trim
            // below can release their pages.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The kernel32 import exists only on Windows NT-family systems, so the trim is skipped
            // on any other platform.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
        }
        /// <summary>
        /// Wraps sData through the key device and makes one more attempt when the first returns
        /// empty. The result, which may still be empty, is logged and returned, and any exception
        /// yields an empty string.
        /// </summary>
        public static string EncStr(string sData, string sCert)
        {
            try
            {
                string encStr = EncStr4SKF(sData, sCert);
                if (string.IsNullOrEmpty(encStr))
                {
                    encStr = EncStr4SKF(sData, sCert);
                }
                LogHelper.WriteMsg("EncStr=" + encStr);
                return encStr;
            }
            catch (Exception ex)
            {

                LogHelper.WriteMsg("EncStr=" + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// Builds a digital envelope on the key device. A fresh 16-character key is wrapped for
        /// sCert by SKFHelper.EncStr, and sData is encrypted with that key by SMCrypto.Sm4Encrypt.
        /// The result is the base64 of the wrapped-key bytes followed by the ciphertext bytes, and
        /// it is empty when no key entity is found, when wrapping fails or on any exception.
        /// </summary>
        public static string EncStr4SKF(string sData, string sCert)
        {
            try
            {

                // keyPath is the static property declared below; when no device is found there the
                // lookup returns null and the method stops.
                InfoKeyModel keyEntity = USBHelper.GetKeyEntity(keyPath);
                if (keyEntity == null)
                {
                    LogHelper.WriteMsg("未检测到CA锁");
                    return "";
                }
                X509CertificateParser oX509CertificateParser = new X509CertificateParser();
                X509Certificate x509 = oX509CertificateParser.ReadCertificate(Convert.FromBase64String(sCert));
                // A GUID has 32 hex digits once the dashes are removed; keeping the first 16 gives
                // 16 ASCII characters, hence 16 key bytes.
                string secretKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
                string ienv_str = "";
                SKFHelper skfHelper = new SKFHelper();
                // The device wraps the key for the certificate; an empty return means that step
                // failed, and no data is encrypted.
                ienv_str = skfHelper.EncStr(keyEntity.skfPath, sCert, secretKey);
                if (string.IsNullOrEmpty(ienv_str))
                {
                    return "";
                }
                // sData is encrypted with the same 16 characters that were just wrapped, so
                // unwrapping the envelope gives the key for this ciphertext.
                string md_str = SMCrypto.Sm4Encrypt(sData, secretKey);

                byte[] bienv_str = Convert.FromBase64String(ienv_str);
                byte[] bmd_str = Convert.FromBase64String(md_str);


                // Envelope first, ciphertext second. A reader must know the envelope length to
                // split them, and the checks below tie that length to 256 or 113 bytes.
                byte[] bytes = bienv_str.Concat(bmd_str).ToArray();
                string iresult = Convert.ToBase64String(bytes);
                // Decoding the freshly built string again lets the prefix check work on exactly
                // the bytes the caller will receive.
                byte[] bdata = Convert.FromBase64String(iresult);
                // Only an envelope of exactly 256 bytes passes this branch; a longer one makes the
                // 256-byte prefix differ from ienv_str, and the method returns empty.
                if (bienv_str.Length >= 256)
                {
                    byte[] keyPart = new byte[256];
                    Array.Copy(bdata, keyPart, keyPart.Length);
                    if (Convert.ToBase64String(keyPart) == ienv_str)
                    {
                        return iresult;
                    }
                }
                else
                {
                    // Shorter envelopes must be exactly 113 bytes. A combined result under 113
                    // bytes makes Array.Copy throw, which the catch turns into an empty string.
                    byte[] keyPart = new byte[113];
                    Array.Copy(bdata, keyPart, keyPart.Length);
                    if (Convert.ToBase64String(keyPart) == ienv_str)
                    {
                        return iresult;
                    }
                }

                return "";
            }
            catch (Exception ex)
            {
                LogHelper.WriteMsg("EncStr4SKF=" + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// 生成数字信封【0.0已生成的数据结构】
        /// </summary>
        /// <param name="sData"></param>
        /// <param name="sCert"></param>
        /// <returns></returns>
        public static string EncEnvStr4BC(string sData, string sCert)
        {
            // Software-only form of the envelope with the same layout as EncStr4SKF: wrapped key
            // bytes, then SM4 ciphertext, base64-encoded together. The key is wrapped with the
            // certificate's public key here, without the device and without the length checks.
            try
            {
                X509CertificateParser oX509CertificateParser = new X509CertificateParser();
                // Parsing the certificate first makes malformed base64 or certificate data throw
                // into the catch, which returns empty.
                X509Certificate x509 = oX509CertificateParser.ReadCertificate(Convert.FromBase64String(sCert));
                string secretKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
                string ienv_str = "";
                // The choice rests on the certificate's signature algorithm name, such as
                // SHA256WITHRSA; any name without RSA in it goes to SM2.
                if (x509.SigAlgName.ToUpper().IndexOf("RSA") > -1)
                {
                    RSACrypto rsaCrypto = new RSACrypto();
                    ienv_str = rsaCrypto.EncryptStr(secretKey, x509.GetPublicKey());
                }
                else
                {
                    ienv_str = Sm2EncryptBase64(sCert, secretKey);
                }
                string md_str = SMCrypto.Sm4Encrypt(sData, secretKey);

                byte[] bienv_str = Convert.FromBase64String(ienv_str);
                byte[] bmd_str = Convert.FromBase64String(md_str);


                byte[] bytes = bienv_str.Concat(bmd_str).ToArray();
                string iresult = Convert.ToBase64String(bytes);
                return iresult;
            }
            catch (Exception ex)
            {

                LogHelper.WriteMsg("EncEnvStr4BC=" + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// 用证书公钥加密对称密钥
        /// </summary>
        /// <param name="secretKey"></param>
        /// <param name="sCert"></param>
        /// <returns></returns>
        public static string EncStr4BC(string secretKey, string sCert)
        {
            // Returns only the wrapped key as base64, using the same RSA or SM2 choice as
            // EncEnvStr4BC; it is empty on any exception.
            try
            {
                X509CertificateParser oX509CertificateParser = new X509CertificateParser();
                X509Certificate x509 = oX509CertificateParser.ReadCertificate(Convert.FromBase64String(sCert));

                string enc_str = "";
                if (x509.SigAlgName.ToUpper().IndexOf("RSA") > -1)
                {
                    RSACrypto rsaCrypto = new RSACrypto();
                    enc_str = rsaCrypto.EncryptStr(secretKey, x509.GetPublicKey());
                }
                else
                {
                    enc_str = Sm2EncryptBase64(sCert, secretKey);
                }

                return enc_str;
            }
            catch (Exception ex)
            {

                LogHelper.WriteMsg("EncStr4BC=" + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// Gets the public key string of the base64 certificate from X509Helper and encrypts sData
        /// to it. Note the argument order here is certificate then data, the reverse of
        /// SMCrypto.Sm2EncryptBase64.
        /// </summary>
        public static string Sm2EncryptBase64(string sCert, string sData)
        {
            try
            {
                string publicKey = X509Helper.GetPublicKey(sCert);
                string enc_str = SMCrypto.Sm2EncryptBase64(sData, publicKey);
                return enc_str;
            }
            catch (Exception ex)
            {
                LogHelper.WriteMsg("Sm2EncryptBase64=" + ex.Message);
                return "";
            }
        }
        public static string PinCache { get; set; }
        /// <summary>
        /// Device location read by EncStr4SKF; it must be set before any device-based wrapping and
        /// is shared across the process as a static.
        /// </summary>
        public static string keyPath { get; set; }
        /// <summary>
        /// Unwraps an envelope on the key device at skfPath, and an empty sPin is passed to
        /// SKFHelper unchanged. Null or empty input returns empty before SKFHelper is created.
        /// </summary>
        public static string DecStr(string skfPath, string encStr, string sPin = "")
        {
            if (string.IsNullOrEmpty(encStr))
            {
                return "";
            }
            SKFHelper skfHelper = new SKFHelper();
            string decStr = skfHelper.DecStr(skfPath, encStr, sPin);
            return decStr;
        }
        /// <summary>
        /// Single-recipient package with the key wrapped on the device; returns false for an empty
        /// certificate or on any exception.
        /// </summary>
        public static bool EncryptFile(string sCert, string sSrcFileName, string sDstFileName)
        {
            var result = false;
            try
            {
                if (string.IsNullOrEmpty(sCert))
                {
                    return false;
                }

                result = Sm2EncryptFileOnce(sCert, sSrcFileName, sDstFileName);

                return result;
            }
            catch (Exception e)
            {
                return false;
            }

        }
        /// <summary>
        /// Same as EncryptFile, but the key is wrapped in software through ZBRSm2EncryptFileOnce
        /// and EncEnvStr4BC, so no key device is needed.
        /// </summary>
        public static bool ZBREncryptFile(string sCert, string sSrcFileName, string sDstFileName)
        {
            var result = false;
            try
            {
                if (string.IsNullOrEmpty(sCert))
                {
                    return false;
                }

                result = ZBRSm2EncryptFileOnce(sCert, sSrcFileName, sDstFileName);

                return result;
            }
            catch (Exception e)
            {
                return false;
            }

        }
        /// <summary>
        /// Two-recipient package: one file key is wrapped once per certificate, and both
        /// certificates are required.
        /// </summary>
        public static bool EncryptFile(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName)
        {
            var result = false;
            try
            {
                if (string.IsNullOrEmpty(sTbrCert))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(sZbrCert))
                {
                    return false;
                }
                result = Sm2EncryptFileTwice(sTbrCert, sZbrCert, sSrcFileName, sDstFileName);

                return result;
            }
            catch (Exception e)
            {
                return false;
            }

        }
        /// <summary>
        /// Decrypts a package when the plain file key is already known. Each FileItem's base64 text
        /// is decrypted with the UTF-8 bytes of decStr and appended to the destination in document
        /// order. The destination is created or truncated first, so it stays empty when decStr is
        /// empty or there are no items; the result is true once at least one item is written.
        /// </summary>
        public static bool SymDecryptFile(string decStr, string sSrcFileName, string sDstFileName)
        {
            var result = false;
            try
            {

                using (FileStream fs = new FileStream(sDstFileName, FileMode.Create, FileAccess.Write))
                {
                    using (XmlReader reader = XmlReader.Create(sSrcFileName))
                    {
                        reader.MoveToContent();
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {

                                case XmlNodeType.Element:
                                    switch (reader.Name)
                                    {
                                        case "FileItem":
                                            if (!string.IsNullOrEmpty(decStr))
                                            {
                                                // ReadString consumes the element's text, so the
                                                // next Read continues after this item.
                                                byte[] bFileByte = Convert.FromBase64String(reader.ReadString());
                                                // CreateXmlFile encrypted each FileItem on its own,
                                                // so each one decrypts independently and the
                                                // plaintext blocks simply concatenate.
                                                byte[] bData = SMCrypto.Sm4Decrypt(bFileByte, Encoding.UTF8.GetBytes(decStr));
                                                fs.Write(bData, 0, bData.Length);
                                                result = true;
                                            }
                                            break;

                                    }
                                    break;

                            }
                        }
                    }

                }
                return result;
            }
            catch (Exception e)
            {
                // Any parse or decrypt error ends in false, and bytes already written stay in the
                // destination.
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Returns the text of the named element. With several matches the last one wins, since
        /// each overwrites result; the result is empty when the element is absent, the file can't
        /// be read or the XML is malformed.
        /// </summary>
        public static string GetNodeData(string sSrcFileName, string sNodeName)
        {
            var result = "";
            try
            {
                using (XmlReader reader = XmlReader.Create(sSrcFileName))
                {
                    reader.MoveToContent();
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {

                            case XmlNodeType.Element:
                                if (reader.Name == sNodeName)
                                {
                                    result = reader.ReadString();
                                }
                                break;

                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                result = "";
            }
            return result;
        }
        /// <summary>
        /// Opens a package with the key device. The public key of sCert is compared with each
        /// stored public key, and the matching wrapped key is unwrapped by DecStr with an empty
        /// PIN. This works because CreateXmlFile writes every public-key element before any EncKey
        /// element, so the comparison value is already known when the wrapped key is read.
        /// </summary>
        public static bool DecryptFile(string sCert, string skfPath, string sSrcFileName, string sDstFileName)
        {
            var result = false;
            try
            {
                // If this key matches none of the stored keys, sEncKey stays empty, every FileItem
                // is skipped, and the result is false with an empty destination.
                var publicKey = X509Helper.GetPublicKey(sCert);
                string sEncKey = "";
                FileEncEntity encEntity = new FileEncEntity();
                using (FileStream fs = new FileStream(sDstFileName, FileMode.Create, FileAccess.Write))
                {
                    using (XmlReader reader = XmlReader.Create(sSrcFileName))
                    {
                        reader.MoveToContent();
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {

                                case XmlNodeType.Element:
                                    switch (reader.Name)
                                    {
                                        case "PublicKey":
                                            encEntity.PublicKey = reader.ReadString();
                                            break;
                                        case "TbrPublicKey":
                                            encEntity.TbrPublicKey = reader.ReadString();
                                            break;
                                        case "ZbrPublicKey":
                                            encEntity.ZbrPublicKey = reader.ReadString();
                                            break;
                                        case "EncKey":
                                            encEntity.EncKey = reader.ReadString();
                                            // The keys are compared as strings, so
                                            // X509Helper.GetPublicKey must return exactly the form
                                            // that was stored when the package was written.
                                            if (publicKey == encEntity.PublicKey)
                                            {
                                                sEncKey = DecStr(skfPath, encEntity.EncKey);
                                            }
                                            break;
                                        case "TbrEncKey":
                                            encEntity.TbrEncKey = reader.ReadString();
                                            if (publicKey == encEntity.TbrPublicKey)
                                            {
                                                sEncKey = DecStr(skfPath, encEntity.TbrEncKey);
                                            }
                                            break;
                                        case "ZbrEncKey":
                                            encEntity.ZbrEncKey = reader.ReadString();
                                            if (publicKey == encEntity.ZbrPublicKey)
                                            {
                                                sEncKey = DecStr(skfPath, encEntity.ZbrEncKey);
                                            }
                                            break;
                                        case "FileItem":
                                            // FileItem elements read before a key is recovered are
                                            // skipped rather than failing the call.
                                            if (!string.IsNullOrEmpty(sEncKey))
                                            {
                                                // The file key was base64-encoded before wrapping
                                                // (see Sm2EncryptFileOnce), so it is decoded back to
                                                // its 16 characters here; a 16-character key travels
                                                // as 24 base64 characters.
                                                if (Base64Utility.IsBase64(sEncKey))
                                                {
                                                    sEncKey = Base64Utility.DecodeBase64("utf-8", sEncKey);
                                                }
                                                byte[] bFileByte = Convert.FromBase64String(reader.ReadString());
                                                // For these ASCII hex characters, UTF-8 gives the
                                                // same 16 bytes that Encoding.Default gave in
                                                // CreateXmlFile.
                                                byte[] bData = SMCrypto.Sm4Decrypt(bFileByte, Encoding.UTF8.GetBytes(sEncKey));
                                                fs.Write(bData, 0, bData.Length);
                                                result = true;
                                            }
                                            break;
                                    }
                                    break;

                            }
                        }
                    }

                }
                return result;
            }
            catch (Exception e)
            {
                // Failures are reported through LogHelper.ShowMsg and end in false, and the partly
                // written destination remains.
                LogHelper.ShowMsg("DecryptFile:" + e.Message);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 生成加密文件
        /// </summary>
        /// <param name="sSrcFileName"></param>
        /// <param name="sDstFileName"></param>
        /// <param name="encEntity"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public static bool CreateFileZip(string sSrcFileName, string sDstFileName, FileEncEntity encEntity, string secretKey)
        {
            // Encrypts the source into a flat binary file 1024 bytes at a time, each chunk
            // separately through SMCrypto.Sm4Encrypt, with no XML or key elements. For a 2500-byte
            // source, size falls to 1476, 452 and 0, so the last 452 bytes are copied out and
            // encrypted alone. An empty source gives an empty file and true.
            try
            {
                // A base64 key, as made by the file-encryption methods, is decoded to its plain
                // characters before its bytes are taken.
                if (Base64Utility.IsBase64(secretKey))
                {
                    secretKey = Base64Utility.DecodeBase64("utf-8", secretKey);
                }
                byte[] bKey = Encoding.Default.GetBytes(secretKey);
                using (FileStream fs = new FileStream(sDstFileName, FileMode.Create, FileAccess.Write))
                {
                    using (FileStream fileStream = new FileStream(sSrcFileName, FileMode.Open, FileAccess.Read))
                    {
                        long size = fileStream.Length;
                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            size -= bytesRead;
                            // size reaches zero only on the final read, whose shorter length needs
                            // its own trimmed buffer.
                            if (size == 0)
                            {
                                byte[] bBuffer = new byte[bytesRead];
                                Array.Copy(buffer, bBuffer, bytesRead);
                                byte[] enBuffer = SMCrypto.Sm4Encrypt(bBuffer, bKey);
                                fs.Write(enBuffer, 0, enBuffer.Length);
                            }
                            else
                            {
                                byte[] enBuffer = SMCrypto.Sm4Encrypt(buffer, bKey);
                                fs.Write(enBuffer, 0, enBuffer.Length);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 生成加密文件
        /// </summary>
        /// <param name="sSrcFileName"></param>
        /// <param name="sDstFileName"></param>
        /// <param name="encEntity"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public static bool CreateXmlFile(string sSrcFileName, string sDstFileName, FileEncEntity encEntity, string secretKey)
        {

            // Writes the package read by DecryptFile and SymDecryptFile. A Response root holds
            // each non-empty key field of encEntity, followed by a FileStr element with one
            // FileItem per block of up to 81920 source bytes. Each block is encrypted separately
            // with SMCrypto.ivBytes and stored as base64, and on any error the message is shown
            // and false is returned.
            try
            {
                if (Base64Utility.IsBase64(secretKey))
                {
                    secretKey = Base64Utility.DecodeBase64("utf-8", secretKey);
                }
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sDstFileName))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Response");   //跟节点
                    // All public-key elements come before all EncKey elements; DecryptFile depends
                    // on this order to match a key before reading its wrapped value.
                    if (!string.IsNullOrEmpty(encEntity.PublicKey))
                    {
                        writer.WriteStartElement("PublicKey");
                        writer.WriteString(encEntity.PublicKey);
                        writer.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(encEntity.ZbrPublicKey))
                    {
                        writer.WriteStartElement("ZbrPublicKey");
                        writer.WriteString(encEntity.ZbrPublicKey);
                        writer.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(encEntity.TbrPublicKey))
                    {
                        writer.WriteStartElement("TbrPublicKey");
                        writer.WriteString(encEntity.TbrPublicKey);
                        writer.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(encEntity.EncKey))
                    {
                        writer.WriteStartElement("EncKey");
                        writer.WriteString(encEntity.EncKey);
                        writer.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(encEntity.ZbrEncKey))
                    {
                        writer.WriteStartElement("ZbrEncKey");
                        writer.WriteString(encEntity.ZbrEncKey);
                        writer.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(encEntity.TbrEncKey))
                    {
                        writer.WriteStartElement("TbrEncKey");
                        writer.WriteString(encEntity.TbrEncKey);
                        writer.WriteEndElement();
                    }

                    writer.WriteStartElement("FileStr");

                    // Block size in bytes: a 200000-byte source gives items of 81920, 81920 and
                    // 36160 bytes, and an empty source gives an empty FileStr.
                    int FlagInfoLength = 81920;
                    byte[] bKey = Encoding.Default.GetBytes(secretKey);
                    // FileShare.None refuses other opens while the source is read. The length is
                    // held as an int, so the source must be under int.MaxValue bytes.
                    using (FileStream fileStream = new FileStream(sSrcFileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        int size = (int)fileStream.Length;
                        int rBytes = 0;
                        while (rBytes < size)
                        {
                            writer.WriteStartElement("FileItem");
                            var iBlock = FlagInfoLength;
                            // The last block shrinks to the bytes that remain, so each item's
                            // plaintext is exactly its share of the file.
                            if (size - rBytes < FlagInfoLength)
                            {
                                iBlock = size - rBytes;
                            }
                            byte[] buffer = new byte[iBlock];
                            fileStream.Read(buffer, 0, buffer.Length);
                            byte[] enBuffer = SMCrypto.Sm4Encrypt(buffer, bKey, SMCrypto.ivBytes);
                            var ienc_fileStr = Convert.ToBase64String(enBuffer);
                            writer.WriteString(ienc_fileStr);
                            writer.WriteEndElement();
                            rBytes += FlagInfoLength;
                        }
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("CreateXmlFile:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Single-recipient package through the key device. A fresh key is base64-encoded, wrapped
        /// for sCert by EncStr, and stored with the certificate's public key. CreateXmlFile runs
        /// only when both are non-empty, so otherwise no destination is written.
        /// </summary>
        public static bool Sm2EncryptFileOnce(string sCert, string sSrcFileName, string sDstFileName)
        {
            var result = false;

            try
            {
                if (string.IsNullOrEmpty(sCert))
                {
                    return false;
                }

                var secretKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
                // The encoded form is what gets wrapped; CreateXmlFile and DecryptFile decode it
                // back before taking its bytes.
                secretKey = Base64Utility.EncodeBase64("utf-8", secretKey);
                FileEncEntity encEntity = new FileEncEntity();
                encEntity.PublicKey = X509Helper.GetPublicKey(sCert);
                encEntity.EncKey = EncStr(secretKey, sCert);
                if (!string.IsNullOrEmpty(encEntity.PublicKey) && !string.IsNullOrEmpty(encEntity.EncKey))
                {
                    result = CreateXmlFile(sSrcFileName, sDstFileName, encEntity, secretKey);
                }
                return result;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// Same as Sm2EncryptFileOnce, but EncKey comes from EncEnvStr4BC. There the file key is
        /// the SM4-encrypted payload under a second random key, wrapped in software for the
        /// certificate.
        /// </summary>
        public static bool ZBRSm2EncryptFileOnce(string sCert, string sSrcFileName, string sDstFileName)
        {
            var result = false;

            try
            {
                if (string.IsNullOrEmpty(sCert))
                {
                    return false;
                }

                var secretKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
                secretKey = Base64Utility.EncodeBase64("utf-8", secretKey);
                FileEncEntity encEntity = new FileEncEntity();
                encEntity.PublicKey = X509Helper.GetPublicKey(sCert);
                encEntity.EncKey = EncEnvStr4BC(secretKey, sCert);
                if (!string.IsNullOrEmpty(encEntity.PublicKey) && !string.IsNullOrEmpty(encEntity.EncKey))
                {
                    result = CreateXmlFile(sSrcFileName, sDstFileName, encEntity, secretKey);
                }
                return result;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// Two-recipient package: one file key is wrapped separately for each certificate through
        /// EncStr, and all four key fields must be non-empty before CreateXmlFile runs. Either
        /// certificate's holder can then open the file through DecryptFile.
        /// </summary>
        public static bool Sm2EncryptFileTwice(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName)
        {
            var result = false;
            try
            {
                if (string.IsNullOrEmpty(sTbrCert) || string.IsNullOrEmpty(sZbrCert))
                {
                    return false;
                }

                var secretKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
                secretKey = Base64Utility.EncodeBase64("utf-8", secretKey);
                FileEncEntity encEntity = new FileEncEntity();
                encEntity.TbrPublicKey = X509Helper.GetPublicKey(sTbrCert);
                // Each EncStr call may try the device twice, so one package can take up to four
                // device wraps.
                encEntity.TbrEncKey = EncStr(secretKey, sTbrCert);
                encEntity.ZbrPublicKey = X509Helper.GetPublicKey(sZbrCert);
                encEntity.ZbrEncKey = EncStr(secretKey, sZbrCert);
                if (!string.IsNullOrEmpty(encEntity.TbrPublicKey) && !string.IsNullOrEmpty(encEntity.TbrEncKey) && !string.IsNullOrEmpty(encEntity.ZbrPublicKey) && !string.IsNullOrEmpty(encEntity.ZbrEncKey))
                {
                    result = CreateXmlFile(sSrcFileName, sDstFileName, encEntity, secretKey);
                }
                return result;
            }
            catch (Exception e)
            {
                return false;
            }

        }
    }
}
