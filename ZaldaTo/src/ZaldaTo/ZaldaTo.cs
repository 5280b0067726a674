/*
 * Certificate operations that sign, verify, seal files and open envelopes using certificates read
 * through certreqLib. CertificateCollectionX fills a parameter object and calls the matching
 * OneCertHelper method. The plain variants return raw strings or ints and hide exceptions. The
 * SOF_ variants wrap the outcome in a ReturnModel that starts as a failure and is marked Status 1,
 * ErrorCode 0 only on success. Every operation first obtains a CertificateX from GetCertX, either
 * from a supplied base64 certificate or by enumerating installed certificates filtered by key
 * usage ('32' signing, '16' encryption), and GetCertInfoModel flattens that certificate into a
 * CertInfoModel.
 */
using System;
using System.Text;
using certreqLib;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

namespace ZaldaTo
{
    /// <summary>
    /// 证书助手控件
    /// </summary>
    public class CertificateCollectionX :ICertificateCollectionX
    {
        /// <summary>
        /// 获取默认证书
        /// </summary>
        /// <returns></returns>
        public CertInfoModel GetCertInfo()
        {
            // No keyUsage is set, so GetCertX leaves CF_KeyUsage at the library default. With no
            // cert either, GetCertX searches the installed certificates.
            var param = new SOF_GetCertInfoParam();
            return OneCertHelper.GetCertInfo(param);
        }

        /// <summary>
        /// 获取签名默认证书
        /// </summary>
        /// <returns></returns>
        public CertInfoModel GetSignCertInfo()
        {
            var param = new SOF_GetCertInfoParam();
            // GetCertX turns '32' into CF_KeyUsage through int.Parse; the parameter's own comment
            // marks 32 as the signing usage.
            param.keyUsage = "32";
            return OneCertHelper.GetCertInfo(param);
        }

        /// <summary>
        /// 获取加密证书
        /// </summary>
        /// <returns></returns>
        public CertInfoModel GetEncCertInfo()
        {
            var param = new SOF_GetCertInfoParam();
            // '16' selects the encryption usage, the same value that the sealing and
            // envelope-opening helpers force.
            param.keyUsage = "16";
            return OneCertHelper.GetCertInfo(param);
        }

        /// <summary>
        ///  pkcs1 签名
        /// </summary>
        /// <param name="srcData"></param>
        /// <param name="certData"></param>
        /// <returns>返回签名的值（base64）</returns>
        public string PKCS1String(string srcData, string certData = "")
        {
            var param = new SOF_Pkcs1StringParam();
            // OneCertHelper.PKCS1String ignores an empty certData, and GetCertX then picks an
            // installed signing certificate.
            param.cert = certData;
            param.data = srcData;
            // Returns the base64 signature, or an empty string when no certificate is found or any
            // step throws.
            return OneCertHelper.PKCS1String(param);
        }
       
        /// <summary>
        /// pkcs1 验签
        /// </summary>
        /// <param name="singData">签名(base64)</param>
        /// <param name="srcData">源数据</param>
        /// <param name="certData">签名证书</param>
        /// <returns></returns>
        public int PKCS1Verify(string singData, string srcData, string certData)
        {
            var param = new Pkcs1InfoModel();
            param.srcData = srcData;
            param.singData = singData;
            param.certData = certData;
            // Returns the library's verification result unchanged, or -1 when no certificate is
            // obtained or an exception occurs.
            return OneCertHelper.PKCS1Verify(param);
        }

        /// <summary>
        /// 加密文件签名
        /// </summary>
        /// <param name="srcFile">待加密文件</param>
        /// <param name="dstFile">加密后文件</param>
        /// <param name="encCertData">加密证书信息</param>
        /// <returns></returns>
        public int ExtSealFile(string srcFile, string dstFile, string encCertData = "")
        {
            var param = new SOF_ExtSealFileParam();
            param.srcFile = srcFile;
            param.dstFile = dstFile;
            param.encCertData = encCertData;
            // Returns the library's ExtSealFile code, which SOF_ExtSealFile treats as success when
            // it is 0. Returns -1 when a path is empty, no certificate is found or anything
            // throws.
            return OneCertHelper.ExtSealFile(param);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="data">密文</param>
        /// <param name="encCertData">加密证书</param>
        /// <returns></returns>
        public string EnvOpen(string data, string encCertData = "")
        {
            var param = new SOF_EnvOpenParam();
            param.encCertData = encCertData;
            param.data = data;
            // Returns the plaintext opened with the encryption certificate, or an empty string on
            // empty input or any failure.
            return OneCertHelper.EnvOpen(param);
        }
    }

    /// <summary>
    /// Holds the certificate lookup and the operations built on it. There are no static fields, and
    /// each call constructs its own certreqLib objects, so no state carries over between calls.
    /// </summary>
    internal static class OneCertHelper
    {

        /// <summary>
        /// Supplies the owner window for the certificate picker that GetCertX shows when several
        /// candidates match.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// pkcs1 签名
        /// </summary>
        /// <param name="param"></param>
        /// <returns>返回签名的值（base64）</returns>
        public static string PKCS1String(SOF_Pkcs1StringParam model)
        {
            string result = "";
            try
            {
                certreqLib.CertificateCollectionX certCollect = new certreqLib.CertificateCollectionX();
                SOF_GetCertInfoParam getFromParam = new SOF_GetCertInfoParam();
                // Only a non-empty cert is copied, so an empty one makes GetCertX enumerate the
                // installed certificates.
                if (!string.IsNullOrEmpty(model.cert))
                {
                    getFromParam.cert = model.cert;
                }
                // Key usage is fixed to '32' here; SOF_Pkcs1StringParam carries no usage field.
                getFromParam.keyUsage = "32";
                string msg = "";
                // The reason text in msg is dropped here, so callers only see an empty result.
                var cert = GetCertX(getFromParam, ref msg);
                if (cert != null)
                {
                    var certInfo = GetCertInfoModel(cert);
                    // Sets SHA-1 as the digest for the PKCS#1 signature computed on the next line.
                    cert.DefaultP1Digest = "sha1";
                    // model.data is passed as given, and the returned string is the base64
                    // signature.
                    string signature = cert.PKCS1String(model.data);
                    result = signature;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// 加密文件
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static int ExtSealFile(SOF_ExtSealFileParam model)
        {
            int result = -1;
            try
            {
                // Both paths are required; otherwise no certificate is looked up and -1 is
                // returned.
                if (!string.IsNullOrEmpty(model.srcFile)&&!string.IsNullOrEmpty(model.dstFile))
                {
                    certreqLib.CertificateCollectionX certCollect = new certreqLib.CertificateCollectionX();
                    SOF_GetCertInfoParam getFromParam = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        getFromParam.cert = model.encCertData;
                    }
                    // Sealing always uses the encryption usage '16'.
                    getFromParam.keyUsage = "16";
                    string msg = "";
                    var cert = GetCertX(getFromParam, ref msg);
                    if (cert != null)
                    {
                        var certInfo = GetCertInfoModel(cert);
                        // Sets SM4 in CBC mode as the symmetric cipher used to seal the file.
                        cert.DefaultCipher = "sm4-cbc";
                        result = cert.ExtSealFile(model.srcFile, model.dstFile);
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }


        public static string EnvOpen(SOF_EnvOpenParam model)
        {
            string result = "";
            try
            {
                // Empty ciphertext skips the certificate lookup and returns an empty string.
                if (!string.IsNullOrEmpty(model.data))
                {
                    certreqLib.CertificateCollectionX certCollect = new certreqLib.CertificateCollectionX();
                    SOF_GetCertInfoParam getFromParam = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        getFromParam.cert = model.encCertData;
                    }
                    getFromParam.keyUsage = "16";
                    string msg = "";
                    var cert = GetCertX(getFromParam, ref msg);
                    if (cert != null)
                    {
                        var certInfo = GetCertInfoModel(cert);
                        // Returns whatever the library's EnvOpen yields; an empty string here
                        // cannot be told apart from a failure.
                        result = cert.EnvOpen(model.data);
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// 加密文件签名
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ReturnModel SOF_ExtSealFile(SOF_ExtSealFileParam model)
        {
            // The constructor leaves ErrorCode 404, Status 0 and an empty ErrorMsg, so every path
            // except the success branch reports failure.
            ReturnModel result = new ReturnModel();
            try
            {
                if (!string.IsNullOrEmpty(model.srcFile) && !string.IsNullOrEmpty(model.dstFile))
                {
                    certreqLib.CertificateCollectionX certCollect = new certreqLib.CertificateCollectionX();
                    SOF_GetCertInfoParam getFromParam = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        getFromParam.cert = model.encCertData;
                    }
                    getFromParam.keyUsage = "16";
                    string msg = "";
                    var cert = GetCertX(getFromParam, ref msg);
                    // Copies GetCertX's reason (expired, none found, none selected, or an
                    // exception message) even when it is empty. Later failures overwrite it.
                    result.ErrorMsg = msg;
                    if (cert != null)
                    {
                        var certInfo = GetCertInfoModel(cert);
                        cert.DefaultCipher = "sm4-cbc";
                        int index = cert.ExtSealFile(model.srcFile, model.dstFile);
                        // A non-zero code from the library counts as failure, and the
                        // certificate's errorstring becomes the message.
                        if (index != 0)
                        {
                            result.ErrorMsg = cert.errorstring;
                        }
                        else
                        {
                            result.Status = 1;
                            result.ErrorCode = 0;
                            // On success, Result is the encryption certificate's base64 Content,
                            // not the sealed data, which stays in dstFile.
                            result.Result = certInfo.Content;
                        }
                    }
                }
                else
                {
                    // Message for an empty source or destination path.
                    result.ErrorMsg = "待加密文件和加密后文件路径不能为空！";
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and its message returned in ErrorMsg,
                // with Status still 0.
                Console.WriteLine("SOF_ExtSealFile:{0}", ex.Message);
                result.ErrorMsg = ex.Message;
            }
            return result;
        }

        public static ReturnModel SOF_ExtOpen(SOF_EnvOpenParam model)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                // Empty ciphertext is reported through ErrorMsg rather than attempted.
                if (!string.IsNullOrEmpty(model.data))
                {
                    certreqLib.CertificateCollectionX certCollect = new certreqLib.CertificateCollectionX();
                    SOF_GetCertInfoParam getFromParam = new SOF_GetCertInfoParam();
                    if (!string.IsNullOrEmpty(model.encCertData))
                    {
                        getFromParam.cert = model.encCertData;
                    }
                    getFromParam.keyUsage = "16";
                    string msg = "";
                    var cert = GetCertX(getFromParam, ref msg);
                    result.ErrorMsg = msg;
                    if (cert != null)
                    {
                        var certInfo = GetCertInfoModel(cert);
                        // Sets the same SM4-CBC cipher used for sealing before the envelope is
                        // opened.
                        cert.DefaultCipher = "sm4-cbc";
                        string data = cert.EnvOpen(model.data);
                        // An empty plaintext is treated as failure, so data that decrypts to
                        // nothing cannot be told apart from an error.
                        if (string.IsNullOrEmpty(data))
                        {
                            result.ErrorMsg = cert.errorstring;
                        }
                        else
                        {
                            result.Status = 1;
                            result.ErrorCode = 0;
                            // Result holds the plaintext string.
                            result.Result = data;
                        }
                    }
                }
                else
                {
                    result.ErrorMsg = "密文不能为空！";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_ExtSealFile:{0}", ex.Message);
                result.ErrorMsg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Encodes code into bytes using the encoding named by code_type and returns them as
        /// base64; for example, 'ab' in utf-8 gives bytes 0x61 0x62 and then 'YWI='. An unknown
        /// encoding name or a null code throws from GetEncoding or GetBytes, which sit outside the
        /// try.
        /// </summary>
        private static string EncodeBase64(string code_type, string code)
        {
            string encode = "";
            byte[] bytes = Encoding.GetEncoding(code_type).GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        /// <summary>
        /// pkcs1 验签
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static int PKCS1Verify(Pkcs1InfoModel model)
        {
            // The result stays -1 if no certificate is found or any step throws.
            int result = -1;
            try
            {
                certreqLib.CertificateCollectionX certCollect = new certreqLib.CertificateCollectionX();
                SOF_GetCertInfoParam getFromParam = new SOF_GetCertInfoParam();
                if (!string.IsNullOrEmpty(model.certData))
                {
                    getFromParam.cert = model.certData;
                }
                getFromParam.keyUsage = "32";
                string msg = "";
                var cert = GetCertX(getFromParam, ref msg);
                if (cert != null)
                {
                    // 明文base64
                    string srcData = EncodeBase64("utf-8", model.srcData);
                    // The library's int result is returned as-is, with no mapping to success or
                    // failure here.
                    int s = cert.PKCS1Verify(model.singData, srcData);                   
                    result = s;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        ///  pkcs1 签名
        /// </summary>
        /// <param name="param"></param>
        /// <returns>返回签名的值（base64）</returns>
        public static ReturnModel SOF_Pkcs1String(SOF_Pkcs1StringParam model)
        {
            // Performs the same lookup and SHA-1 signing as PKCS1String, but returns the outcome
            // and the reason in a ReturnModel.
            ReturnModel result = new ReturnModel();
            try
            {
                certreqLib.CertificateCollectionX certCollect = new certreqLib.CertificateCollectionX();
                SOF_GetCertInfoParam getFromParam = new SOF_GetCertInfoParam();
                if (!string.IsNullOrEmpty(model.cert))
                {
                    getFromParam.cert = model.cert;
                }
                getFromParam.keyUsage = "32";
                string msg = "";
                var cert = GetCertX(getFromParam, ref msg);

                // GetCertX's reason is kept so that a missing, expired or unselected certificate
                // is explained to the caller.
                result.ErrorMsg = msg;
                if (cert != null)
                {
                    var certInfo = GetCertInfoModel(cert);
                    cert.DefaultP1Digest = "sha1";
                    string signature = cert.PKCS1String(model.data);
                    // An empty signature counts as failure, and the library's errorstring explains
                    // it.
                    if (String.IsNullOrEmpty(signature))
                    {
                        result.ErrorMsg = cert.errorstring;
                    }
                    else
                    {
                        // The signature is attached to the certificate details, so Result carries
                        // both the signer's information and SignData.
                        certInfo.SignData = signature;
                        result.Status = 1;
                        result.ErrorCode = 0;
                        result.Result = certInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_Pkcs1String:{0}", ex.Message);
                result.ErrorMsg = ex.Message;
            }
            return result;
        }


        /// <summary>
        /// 获取证书信息
        /// </summary>
        /// <returns></returns>
        public static ReturnModel SOF_GetCertInfo(SOF_GetCertInfoParam model)
        {
            // Unlike the sign and seal helpers, this passes the caller's parameter object to
            // GetCertX as is, so its keyUsage and cert decide the lookup.
            ReturnModel result = new ReturnModel();
            try
            {
                string msg = "";
                var cert = GetCertX(model, ref msg);
                result.ErrorMsg = msg;
                if (cert != null)
                {
                    var certInfo = GetCertInfoModel(cert);
                    result.Status = 1;
                    result.ErrorCode = 0;
                    result.Result = certInfo;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_GetCertInfo:{0}", ex.Message);
                result.ErrorMsg = ex.Message;
            }
            return result;
        }

        public static CertInfoModel GetCertInfo(SOF_GetCertInfoParam model)
        {
            // Starts with an empty model, so an exception returns a model with every field unset,
            // while a failed lookup returns null. Callers must handle both cases.
            CertInfoModel certInfo = new CertInfoModel();
            try
            {
                string msg = "";
                var cert = GetCertX(model, ref msg);
                if (cert != null)
                {
                    certInfo = GetCertInfoModel(cert);
                }
                else
                {
                    certInfo = null;
                }
            }
            catch (Exception)
            {
            }
            return certInfo;
        }


        /// <summary>
        /// 数组值获取（通过下标）
        /// </summary>
        /// <param name="strArr"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static string GetArrAt(string[] strArr, int index)
        {
            string result = "";
            try
            {
                // Returns the element at index, or '' when index is past the end; for example,
                // ['a','b'] with index 2 gives ''. A negative index or a null array throws and is
                // caught, which also gives ''.
                return strArr.Length - 1 >= index ? strArr[index] : "";
            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// 截取字符串
        /// </summary>
        /// <param name="inStr"></param>
        /// <param name="begin"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static string GetSubStr(string inStr, int begin, int length)
        {
            string result = "";
            try
            {
                if (string.IsNullOrEmpty(inStr))
                {
                    return "";
                }

                // When begin lies beyond the last character, the whole input is returned unchanged
                // rather than an empty string.
                if (inStr.Length - 1 < begin)
                {
                    return inStr;
                }

                // A positive length takes exactly that many characters, so ('X123', 0, 1) gives
                // 'X'. Zero or less takes the rest, so ('X123', 1, 0) gives '123'. A length
                // running past the end throws and yields ''.
                if (length > 0)
                {
                    return inStr.Substring(begin, length);
                }
                else
                {
                    return inStr.Substring(begin);
                }
            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// 获取证书编号
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        private static string GetCertNo(string subject)
        {
            string result = "";
            try
            {
                // Takes the text after the first 'CN =', cuts it at the next comma, trims it and
                // splits it on '@'. For example, 'CN = a@b@c@d, O = x' gives the parts a, b, c, d
                // and the result 'b@d'.
                var arr = subject.Split(new string[] { "CN =" }, StringSplitOptions.None)[1].Split(',')[0].Trim().Split('@');
                result = arr[1] + "@" + arr[3];
            }
            catch (Exception)
            {
                // A missing 'CN =' marker or fewer than four '@' parts causes an index error that
                // ends here with ''.
                result = "";
            }
            return result;
        }

        /// <summary>
        /// 解析制证程序模型
        /// </summary>
        /// <param name="cer"></param>
        /// <returns></returns>
        private static CertInfoModel GetCertInfoModel(CertificateX cer)
        {
            var subject = cer.Subject;

            // The whole subject is split on '@'. Part 2 becomes OrgName, and part 1 is split into
            // its first character (OrgType) and the rest (OrgCode); for example, parts 'p',
            // 'T123', 'Name' give OrgType 'T', OrgCode '123' and OrgName 'Name'. A one-character
            // part 1 such as 'T' also yields OrgCode 'T', because GetSubStr returns its input when
            // begin is past the end.
            var subjectParts = cer.Subject.Split('@');
            var orgName = GetArrAt(subjectParts, 2);
            var orgCode = GetSubStr(GetArrAt(subjectParts, 1), 1, 0);
            var orgType = GetSubStr(GetArrAt(subjectParts, 1), 0, 1);

            CertInfoModel certInfo = new CertInfoModel();
            certInfo.OrgName = orgName;
            certInfo.OrgCode = orgCode;
            certInfo.CertNo = GetCertNo(cer.Subject);
            certInfo.Content = cer.Content;
            certInfo.DeviceSN = cer.DeviceSN;
            certInfo.Issuer = cer.Issuer;
            certInfo.NotAfterSystemTime = cer.NotAfterSystemTime;
            certInfo.NotAfterTimestamp = cer.NotAfterTimestamp;
            certInfo.NotBeforeSystemTime = cer.NotBeforeSystemTime;
            certInfo.NotBeforeTimestamp = cer.NotBeforeTimestamp;
            certInfo.SerialNumber = cer.SerialNumber;
            certInfo.SignatureAlgorithm = cer.SignatureAlgorithm;
            certInfo.Subject = cer.Subject;
            certInfo.ThumbprintMD5 = cer.ThumbprintMD5;
            certInfo.ThumbprintSHA1 = cer.ThumbprintSHA1;
            // Version is always left empty.
            certInfo.Version = "";
            // CertType takes the certificate's Algorithm value.
            certInfo.CertType = cer.Algorithm;
            certInfo.OrgType = orgType;

            // Only when the certificate reports no device serial is the ID read from HDGetIDClass.
            if (string.IsNullOrEmpty(certInfo.DeviceSN))
            {
                var hdGetIDClass = new HD_GETDEVID_JHLib.HDGetIDClass();
                certInfo.DeviceSN = hdGetIDClass.HD_GetDeviceID();
            }

            return certInfo;
        }

        /// <summary>
        /// 获取证书
        /// </summary>
        /// <returns></returns>
        public static CertificateX GetCertX(SOF_GetCertInfoParam model,ref string msg)
        {
            // Returns null, with msg giving the reason, when no usable certificate is found. msg
            // can also stay empty with a null result, for example when no enumerated certificate's
            // serial number matches the chosen one.
            CertificateX cert = null;
          
            try
            {
                certreqLib.CertificateCollectionX certCollect = new certreqLib.CertificateCollectionX();
                if (!string.IsNullOrEmpty(model.keyUsage))
                {
                    // int.Parse throws on a non-numeric keyUsage; the catch then returns null with
                    // the exception message.
                    certCollect.CF_KeyUsage = int.Parse(model.keyUsage);
                }
                // The first search uses CryptoInterface 1, restricted to the provider names listed
                // on the next lines.
                certCollect.CryptoInterface = 1;
                // With no certificate supplied, the installed certificates are enumerated; a
                // supplied one is built directly in the else branch.
                if (string.IsNullOrEmpty(model.cert))
                {
                    certCollect.SKFCSPNamesForFindCertificate = "HSIC SKF CSP For HD Provider,HaiTai Cryptographic Service Provider 30686";
                    certCollect.Load();
                    var count = certCollect.Size;
                    if (count == 0)
                    {
                        // If interface 1 finds nothing, a fresh collection is searched through
                        // CryptoInterface 2. The key usage has to be set again on it, and the
                        // provider-name list is not applied to this retry.
                        certCollect = new certreqLib.CertificateCollectionX();
                        if (!string.IsNullOrEmpty(model.keyUsage))
                        {
                            certCollect.CF_KeyUsage = int.Parse(model.keyUsage);
                        }
                        certCollect.CryptoInterface = 2;
                        certCollect.Load();
                        count = certCollect.Size;
                    }

                    // Candidates are the certificates whose lower-cased subject contains either
                    // marker string. Each candidate's base64 Content is decoded into an
                    // X509Certificate2 so that the standard selection dialog can show it.
                    X509Certificate2Collection xcos = new X509Certificate2Collection();
                    for (int i = 0; i < count; i++)
                    {
                        var cs = certCollect.GetAt(i);
                        var src = cs.Subject;

                        if (cs.Subject.ToLower().IndexOf("jshr") > 0 || cs.Subject.ToLower().IndexOf("hrca") > 0)
                        {
                            // FromBase64String throws on invalid Content, which aborts the whole
                            // lookup through the catch.
                            byte[] decBytes = Convert.FromBase64String(cs.Content);
                            X509Certificate2 xc = new X509Certificate2(decBytes);
                            xcos.Add(xc);
                        }
                    }

                    if (xcos.Count > 0)
                    {
                        // A single candidate is taken without prompting.
                        if (xcos.Count == 1)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                var cs = certCollect.GetAt(i);
                                
                                // The chosen X509Certificate2 is matched back to the library
                                // certificate by comparing SerialNumber strings, so both must use
                                // the same text format.
                                if (cs.SerialNumber == xcos[0].SerialNumber)
                                {
                                    // NotAfterSystemTime is parsed with the current culture and
                                    // compared with local time. An expired match sets the message
                                    // and leaves cert null, and text that cannot be parsed throws
                                    // into the catch.
                                    if (DateTime.Parse(cs.NotAfterSystemTime) > DateTime.Now)
                                    {
                                        cert = cs;
                                    }
                                    else
                                    {
                                        msg = "当前证书已经过期，请延期后再使用！";
                                    }
                                    // Stops at the first serial-number match, whether or not that
                                    // certificate was still valid.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With several candidates, the user picks one in a single-selection
                            // dialog owned by the current foreground window.
                            X509Certificate2Collection xx = X509Certificate2UI.SelectFromCollection(xcos, "选择证书", "", X509SelectionFlag.SingleSelection, GetForegroundWindow());
                            if (xx.Count > 0)
                            {
                                X509Certificate2 e = xx[0];
                                for (int i = 0; i < count; i++)
                                {
                                    var cs = certCollect.GetAt(i);
                                    if (cs.SerialNumber == e.SerialNumber)
                                    {
                                        if (DateTime.Parse(cs.NotAfterSystemTime) > DateTime.Now)
                                        {
                                            cert = cs;
                                        }
                                        else
                                        {
                                            msg = "当前证书已经过期，请延期后再使用！";
                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Cancelling the dialog returns an empty collection, which is
                                // reported as no certificate chosen.
                                msg = "请选择证书！";
                            }
                        }
                    }
                    else
                    {
                        // No certificate passed the subject filter.
                        msg = "未获取到证书！";
                    }
                }
                else
                {
                    // A supplied base64 certificate is used directly, skipping the subject filter
                    // and the expiry check applied to enumerated certificates.
                    cert = certCollect.CreateCertificateBase64(model.cert);
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes the message, and cert stays null.
                msg = ex.Message;
            }
            return cert;
        }
    }

    /// <summary>
    /// 通用请求返回数据模型
    /// </summary>
    public class ReturnModel
    {
        /// <summary>
        /// The defaults describe a failure, ErrorCode 404 and Status 0, until a method sets Status
        /// 1 and ErrorCode 0 on success.
        /// </summary>
        public ReturnModel()
        {
            this.ErrorCode = 404;
            this.Status = 0;
            this.ErrorMsg = "";
        }
        /// <summary>
        /// 错误码 0正常 ，-1异常，其他 按文档详解执行
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// 错误详细消息
        /// </summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// 是否成功，0失败 1成功
        /// </summary>
        public int Status { get; set; }
    }

    public class RequestModel
    {
        public string method { get; set; }
        public object param { get; set; }
    }

    public class SOF_ReqParam
    {
        public int type { get; set; }
        public string sPin { get; set; }
        public string sCert { get; set; }
        public string nType { get; set; }
        public string sData { get; set; }
        public string sSignData { get; set; }
        public string sSrcFileName { get; set; }
        public string sDstFileName { get; set; }
        public string sTbrCert { get; set; }
        public string sZbrCert { get; set; }
        public string SessionKey { get; set; }
    }

    public class SOF_GetCertInfoParam
    {
        /// <summary>
        /// Base64 certificate. When non-empty, GetCertX builds the certificate from it instead of
        /// enumerating.
        /// </summary>
        public string cert { get; set; }
        /// <summary>
        /// 证书指纹（可为空）
        /// </summary>
        public string finger { get; set; }
        /// <summary>
        /// 指定证书的subject必须包含的字符串 （可为空,优先于finger）
        /// </summary>
        public string subjectContains { get; set; }

        /// <summary>
        /// 指定证书的issuer必须包含的字符串（可为空，优先于subjectContains）
        /// </summary>
        public string issuerContains { get; set; }

        /// <summary>
        /// 用户证书用途选择（证书签名验证是32，证书加密是16）
        /// </summary>
        public string keyUsage { get; set; }

        /// <summary>
        /// 取证书方式选择（取证书的接口是1,缺省是1）
        /// </summary>
        public string cryptoInterface { get; set; }

        /// <summary>
        /// 多张符合条件的证书中不弹框选择的情况下，用以指定返回那张证书(值为 0|当前所有满足条件中的第1张证书，值为1|最后一张证书)
        /// </summary>
        public string defaultSelect { get; set; }

        /// <summary>
        /// 无匹配证书时的错误处理（返回错误信息:noCertError=0*** ;退出后台exp:0）
        /// </summary>
        public string noCertErr { get; set; }
    }
    public class SOF_ExtSealFileParam
    {
        public string srcFile { get; set; }
        public string dstFile { get; set; }
        /// <summary>
        /// Optional base64 encryption certificate; when empty, GetCertX enumerates the installed
        /// certificates.
        /// </summary>
        public string encCertData { get; set; }
    }

    public class SOF_EnvOpenParam
    {
        /// <summary>
        /// Ciphertext passed to the certificate's EnvOpen.
        /// </summary>
        public string data { get; set; }
        public string encCertData { get; set; }
    }

    public class SOF_Pkcs1StringParam
    {
        /// <summary>
        /// Text passed unchanged to the certificate's PKCS1String.
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// Optional base64 signing certificate; when empty, the installed certificates are
        /// searched.
        /// </summary>
        public string cert { get; set; }
        public string finger { get; set; }
        public string alg { get; set; }
        public string cryptoInterface { get; set; }
        public string defaultSelect { get; set; }
        public string noCertErr { get; set; }
    }

    /// <summary>
    /// 验签签名模型
    /// </summary>
    public class Pkcs1InfoModel
    {
        /// <summary>
        /// 回填的签名字符串
        /// </summary>
        public string singData { get; set; }

        /// <summary>
        /// 源数据，注意转换成base64
        /// </summary>
        public string srcData { get; set; }

        /// <summary>
        /// 签名证书
        /// </summary>
        public string certData { get; set; }
    }
    /// <summary>
    /// 证书信息模型
    /// </summary>
    public class CertInfoModel
    {
        /// <summary>
        /// 组织名称
        /// </summary>
        public string OrgName { get; set; }
        /// <summary>
        /// 组织机构代码
        /// </summary>
        public string OrgCode { get; set; }
        /// <summary>
        /// 证书类别
        /// </summary>
        public string CertType { get; set; }
        /// <summary>
        /// 证书内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 物理序列号
        /// </summary>
        public string DeviceSN { get; set; }
        /// <summary>
        /// 颁发机构
        /// </summary>
        public string Issuer { get; set; }
        /// <summary>
        /// 过期时间
        /// </summary>
        public string NotAfterSystemTime { get; set; }
        /// <summary>
        /// 过期时间戳
        /// </summary>
        public int NotAfterTimestamp { get; set; }
        /// <summary>
        /// 有效时间
        /// </summary>
        public string NotBeforeSystemTime { get; set; }
        /// <summary>
        /// 有效时间戳
        /// </summary>
        public int NotBeforeTimestamp { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// 签名算法
        /// </summary>
        public string SignatureAlgorithm { get; set; }
        /// <summary>
        /// 证书主题
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// 签名MD5
        /// </summary>
        public string ThumbprintMD5 { get; set; }
        /// <summary>
        /// 签名SHA1
        /// </summary>
        public string ThumbprintSHA1 { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// 签名结果(非证书属性，接口调用后赋值)
        /// </summary>
        public string SignData { get; set; }
        /// <summary>
        /// 证书编号
        /// </summary>
        public string CertNo { get; set; }
        /// <summary>
        /// 机构类型
        /// </summary>
        public string OrgType { get; set; }
    }

    /// <summary>
    /// 解密seesonkey 初始化
    /// </summary>
    public class DecryptSessionKeyInitParam
    {
        /// <summary>
        /// Serialized to JSON as the payload of the QR-code request in
        /// ZcdHelper.SOF_DecryptSessionKeyInit.
        /// </summary>
        public string bs64encsessionkey { get; set; }
        public string bstrphonenum { get; set; }
    }
    /// <summary>
    /// 解密seesonkey 初始化数据模型
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType("result")]
    public class DecryptSessionKeyInitModel
    {
        /// <summary>
        /// XmlType("result") makes XmlHelper.DESerializer expect a root element named result, with
        /// the child elements errcode, bs64qrcodeimg, params and data. ZcdHelper requires errcode
        /// to parse as an int.
        /// </summary>
        [System.Xml.Serialization.XmlElement("errcode")]
        public string errcode { get; set; }
        [System.Xml.Serialization.XmlElement("bs64qrcodeimg")]
        public string bs64qrcodeimg { get; set; }
        /// <summary>
        /// The C# property param maps to the XML element named params.
        /// </summary>
        [System.Xml.Serialization.XmlElement("params")]
        public string param { get; set; }
        [System.Xml.Serialization.XmlElement("data")]
        public string data { get; set; }
    }
}
