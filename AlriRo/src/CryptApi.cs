/*
 * Implements CryptApi, an ActiveX control with a fixed COM GUID that signs, encrypts and decrypts
 * with a USB key and packages encrypted files. Most public methods clear errMsg, check their
 * inputs, call into USBHelper, CryptoHelper, X509Helper or the SM helpers, and catch exceptions
 * into errMsg, which callers read through TORNEZA_GetLastError after a false or empty result. Key
 * access goes through GetKeyCAEntity, which reloads the key description from the JSON at path,
 * checks its driver file and loads the certificates. It sets cAEntity to the configured CA entry
 * matching the first certificate, and callers treat a null cAEntity as no usable key. The CAShare_
 * methods encrypt each file under its own SM4 key in a temp folder, record per-file key envelopes
 * and SM3 hashes, write an envelope XML and zip the result. TORNEZA_EncryptFile2 and
 * TORNEZA_DecryptFile2 share a length-prefixed chunked file format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.IO.Compression;
using System.Management;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using System.Web.Script.Serialization;
using ICSharpCode.SharpZipLib.GZip;
using System.Windows.Forms;
using System.Data;
using AlriRo.Model;
using ZaldaTo;
using System.Security.AccessControl;

namespace AlriRo
{
    [GuidAttribute("B88433D2-D471-4449-87E7-661E5603E303"), ClassInterfaceAttribute(ClassInterfaceType.None)]
    public partial class CryptApi : ActiveXControl, ICryptApi
    {
        /// <summary>
        /// Key description read from the config at path. GetKeyCAEntity, TORNEZA_DecryptData and
        /// TORNEZA_DecryptDataByPin replace it, and it becomes null when USBHelper finds no key.
        /// Later reads of keyEntity.skfPath then throw into the calling method's catch.
        /// </summary>
        InfoKeyModel keyEntity { get; set; } = new InfoKeyModel();
        /// <summary>
        /// CA entry from keyEntity.raList that matched the key's certificate. It is null when there
        /// is no key, the driver is missing, nothing loads, the key is 1024-bit or no entry
        /// matches, and public methods use that null as their refusal gate.
        /// </summary>
        InfoRaModel cAEntity { get; set; } = new InfoRaModel();

        // Without a system folder (Mono) the settings and key drivers sit where the assembly was loaded from.
        static string basePath { get; set; } = System.Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86) is var s && s != "" ? s : Path.GetDirectoryName(new Uri(typeof(CryptApi).Assembly.CodeBase).LocalPath);
        /// <summary>
        /// Default key config. TORNEZA_SetPID replaces it with the project's type-01 file.
        /// </summary>
        string path { get; set; } = basePath + "\\torneza.json";
        /// <summary>
        /// Default regex config read by GetCertRegInfo. TORNEZA_SetPID replaces it with the
        /// project's type-02 file.
        /// </summary>
        string pathReg { get; set; } = basePath + "\\tornezaRegex.json";

        /// <summary>
        /// Text of the latest failure. Most methods clear it on entry, and nested public calls
        /// (TORNEZA_GetCert inside TORNEZA_SignData, TORNEZA_DecryptData inside
        /// TORNEZA_DecryptFile2) clear and set it too, so the outer method's message can replace
        /// the inner one.
        /// </summary>
        string errMsg = "";
        int iCertType = 0;

        public CryptApi()
        {
            // CryptoHelper.keyPath is a static member, so the most recent constructor or
            // TORNEZA_SetPID call sets it for every instance.
            CryptoHelper.keyPath = path;
        }

        /// <summary>
        /// Loads the key config and certificates and chooses cAEntity. When no key entity is found
        /// or the driver file is missing, collectionX is left as passed and cAEntity stays null;
        /// only the missing driver sets errMsg. Otherwise collectionX is replaced by a freshly
        /// loaded collection, and only its first certificate is matched against keyEntity.raList. A
        /// 1024-bit key never sets cAEntity; for other sizes the first entry whose raKeyword
        /// appears in Issuer, and whose userKeyword (when set) appears in Subject, becomes
        /// cAEntity.
        /// </summary>
        private void GetKeyCAEntity(ref CertificateCollectionX collectionX)
        {
            errMsg = "";
            // Cleared before anything else, so every early return below leaves callers with no CA
            // match.
            cAEntity = null;
            //初始化加载
            keyEntity = USBHelper.GetKeyEntity(path);
            // A null result means no key was found; collectionX stays as the caller passed it and
            // errMsg stays empty.
            if (keyEntity == null) return;

            // A colon marks an absolute path; a name without one is looked up under basePath.
            if (keyEntity.skfPath.IndexOf(":") > -1)
            {
                string newPath = keyEntity.skfPath;
                if (!File.Exists(newPath))
                {
                    // Retries under the other Program Files folder, e.g. C:\Program Files
                    // (x86)\Vendor\skf.dll becomes C:\Program Files\Vendor\skf.dll. Only the path
                    // that exists is stored back into skfPath.
                    newPath = newPath.Replace("Program Files (x86)", "Program Files");
                    if (!File.Exists(newPath))
                    {
                        errMsg = keyEntity.skfPath + "文件不存在，请重新插拔ukey或联系CA公司处理";
                        return;
                    }
                    keyEntity.skfPath = newPath;
                }
            }
            else
            {
                // Relative names are only checked for existence here; skfPath keeps the bare name,
                // and that bare name is what later callers pass to the SKF and crypto helpers.
                if (!File.Exists(basePath + "\\" + keyEntity.skfPath))
                {
                    errMsg = keyEntity.skfPath + "文件不存在，请重新插拔ukey或联系CA公司处理";
                    return;
                }
            }

            #region ca证书
            collectionX = new CertificateCollectionX();
            collectionX.ProviderModuleName = keyEntity.skfPath;
            // The state from Load decides the branch: 0 is treated as nothing loaded, which sets
            // no message and leaves cAEntity null.
            int state = collectionX.Load();
            if (state == 0)
            {
                errMsg = "";
            }
            else
            {
                //获取秘钥对
                CertificateX certificateX = collectionX.GetAt(0);
                //当前这个key如果是1024长度并且在配置的CA目录里面则提示更换
                if (certificateX.Keybits == 1024)
                {
                    InfoRaModel raEntityTemp = null;
                    foreach (InfoRaModel raEntity in keyEntity.raList)
                    {
                        //判断 当前ca 和配置的ca需要匹配
                        if (!string.IsNullOrEmpty(raEntity.raKeyword))
                        {
                            // Matching is a case-insensitive substring test: an Issuer of "CN=Abc
                            // Root CA" matches raKeyword "abc root". Entries with an empty
                            // raKeyword are skipped, and the first match in list order wins.
                            if (certificateX.Issuer.ToUpper().Contains(raEntity.raKeyword.ToUpper()))
                            {
                                if (!string.IsNullOrEmpty(raEntity.userKeyword))
                                {
                                    if (certificateX.Subject.ToUpper().Contains(raEntity.userKeyword.ToUpper()))
                                    {
                                        raEntityTemp = raEntity;
                                        break;
                                    }
                                }
                                else
                                {
                                    raEntityTemp = raEntity;
                                    break;
                                }
                            }
                        }
                    }

                    if (raEntityTemp != null)
                    {
                        // raOrgAddr of the matched entry is placed in the message shown to the
                        // user.
                        errMsg = "根据国家要求，锁内证书已不支持继续使用，请联系" + raEntityTemp.raOrgAddr + "公司进行更换!";
                    }
                }
                else
                {
                    // The same keyword rule as the 1024-bit branch, but here a match becomes the
                    // CA entry that later calls rely on.
                    cAEntity = null;
                    foreach (InfoRaModel raEntity in keyEntity.raList)
                    {
                        //判断是否是配置的ca
                        if (!string.IsNullOrEmpty(raEntity.raKeyword))
                        {
                            if (certificateX.Issuer.ToUpper().Contains(raEntity.raKeyword.ToUpper()))
                            {
                                if (!string.IsNullOrEmpty(raEntity.userKeyword))
                                {
                                    if (certificateX.Subject.ToUpper().Contains(raEntity.userKeyword.ToUpper()))
                                    {
                                        cAEntity = raEntity;
                                        break;
                                    }
                                }
                                else
                                {
                                    cAEntity = raEntity;
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            #endregion
        }

        public string TORNEZA_GetVersion()
        {
            LogHelper.ShowMsg("TORNEZA_GetVersion");
            string result = "";
            errMsg = "";
            try
            {
                // Version.ToString on the executing assembly gives the four-part number, e.g.
                // 1.2.0.0.
                var version=Assembly.GetExecutingAssembly().GetName().Version.ToString();
                return version;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_GetVersion:" + exp.StackTrace);
                return result;
            }
        }

        public int TORNEZA_GetKeyNum()
        {
            LogHelper.ShowMsg("TORNEZA_GetKeyNum");
            errMsg = "";
            int result = 0;
            try
            {
                // USBHelper counts keys using the config at path, so after TORNEZA_SetPID the
                // count follows the project's key config. Failures return 0 with the message in
                // errMsg.
                result = USBHelper.GetKeyNum(path);
                return result;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_GetKeyNum:" + exp.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Returns the Content of the key certificate with the requested usage, or an empty string.
        /// The gate uses the first certificate's match from GetKeyCAEntity; then the chosen
        /// certificate is matched against raList again and may face an extra issuer rule. Both must
        /// pass for Content to be returned.
        /// </summary>
        public string TORNEZA_GetCert(int type)
        {
            LogHelper.ShowMsg("TORNEZA_GetCert");
            errMsg = "";
            string cert = "";
            try
            {
                CertificateCollectionX collectionX = new CertificateCollectionX();
                GetKeyCAEntity(ref collectionX);
                if (cAEntity == null) return cert;
                int nKeyUsage = 1;
                // Callers pass 0 for the signing certificate (TORNEZA_SignData) and 1 for the
                // encryption certificate (TORNEZA_DecryptFile, TORNEZA_EncryptFile2,
                // CA_EncryptSessionKey). Every value other than 1 asks for KeyUsage 1.
                if (type == 1) { nKeyUsage = 2; }
                // FirstOrDefault gives null when no certificate has that usage. The Issuer access
                // below then throws, and the catch returns an empty string with the exception text
                // in errMsg.
                CertificateX certificateX = collectionX.lisCertificateX.Where(u => u.KeyUsage == nKeyUsage).FirstOrDefault();

                //重置背景证书为空
                cAEntity = null;
                // Re-matched for the selected certificate, which can map to a different entry than
                // the first certificate did in GetKeyCAEntity, or to none.
                foreach (InfoRaModel raEntity in keyEntity.raList)
                {
                    //判断 当前ca 和配置的ca需要匹配
                    if (!string.IsNullOrEmpty(raEntity.raKeyword))
                    {
                        if (certificateX.Issuer.ToUpper().Contains(raEntity.raKeyword.ToUpper()))
                        {
                            if (!string.IsNullOrEmpty(raEntity.userKeyword))
                            {
                                if (certificateX.Subject.ToUpper().Contains(raEntity.userKeyword.ToUpper()))
                                {
                                    cAEntity = raEntity;
                                    break;
                                }
                            }
                            else
                            {
                                cAEntity = raEntity;
                                break;
                            }
                        }
                    }
                }
                // This issuer test is case-sensitive, unlike the keyword matching above. For such
                // certificates an extension value read by OID must be present and contain one of
                // three listed substrings.
                if (certificateX.Issuer.Contains("BJCA"))
                {
                    // An empty value means the certificate lacks the extension, and the
                    // certificate is refused.
                    string v = X509Helper.GetCertOidV(certificateX.Content, "1.2.156.112562.2.1.1.30");
                    if (string.IsNullOrEmpty(v))
                    {
                        errMsg = "用户非项目专用CA证书，请到集团受理点办理本项目专用CA证书!";
                        cAEntity = null;
                    }
                    else
                    {
                        // Any one substring is enough, anywhere in the value, e.g. a value with
                        // "1050" in its middle passes.
                        if (!v.Contains("1050") && !v.Contains("1001255") && !v.Contains("1001256"))
                        {
                            errMsg = "用户非项目专用CA证书，请到集团受理点办理本项目专用CA证书!";
                            cAEntity = null;
                        }
                    }
                }
                // cAEntity is non-null here only if the keyword match found an entry and the
                // issuer rule did not clear it.
                if (cAEntity != null)
                {
                    cert = certificateX.Content;
                }

            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_GetCert:" + exp.StackTrace);
            }
            return cert;
        }

        /// <summary>
        /// Checks a PIN through the SKF driver in keyEntity.skfPath. A success stores it in the
        /// static CryptoHelper.PinCache; a failed attempt empties that cache, so a previously
        /// verified PIN is discarded as well.
        /// </summary>
        public bool TORNEZA_VerifyPin(string sPin)
        {
            LogHelper.ShowMsg("TORNEZA_VerifyPin");
            errMsg = "";
            bool result = false;
            try
            {
                //初始化加载
                CertificateCollectionX collectionX = new CertificateCollectionX();
                GetKeyCAEntity(ref collectionX);
                // No usable CA entry means the PIN is never sent to the key.
                if (cAEntity == null) return result;

                //通过SKF接口校验PIN
                int pcount = 0;
                SKFHelper skfHelper = new SKFHelper();
                int nrv = skfHelper.VerifyPIN(keyEntity.skfPath, sPin, ref pcount);
                // VerifyPIN returns 0 on success; any other code counts as a wrong PIN and the
                // method returns false.
                if (nrv == 0)
                {
                    CryptoHelper.PinCache = sPin;
                }
                else
                {
                    CryptoHelper.PinCache = "";
                }
                return nrv == 0;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_VerifyPin:" + exp.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Parses sCert with X509Helper.GetCertInfo and returns the field chosen by nType. An empty
        /// certificate, one that does not parse to a CertificateX, or an nType with no case all
        /// give an empty string.
        /// </summary>
        public string TORNEZA_GetCertInfo(string sCert, int nType)
        {
            errMsg = "";
            string value = "";
            try
            {
                LogHelper.ShowMsg("TORNEZA_GetCertInfo");
                LogHelper.ShowMsg(sCert);
                LogHelper.ShowMsg(nType.ToString());
                // An empty certificate returns before parsing and sets no message.
                if (string.IsNullOrEmpty(sCert))
                {
                    return value;
                }

                CertificateX certificateX = X509Helper.GetCertInfo(sCert);
                if (certificateX != null)
                {
                    switch (nType)
                    {
                        case 2://证书序列号
                            value = certificateX.SerialNumber;
                            break;
                        case 5://颁发者
                            value = certificateX.Issuer;
                            break;
                        case 6://有效期
                            value = "从" + certificateX.NotBeforeSystemTime + "到" + certificateX.NotAfterSystemTime;
                            break;
                        case 7://主题
                            value = certificateX.Subject;
                            break;
                        case 8://公钥
                            value = X509Helper.GetPublicKey(sCert);
                            break;
                        case 25://是否签名证书
                            // Gives "0" for KeyUsage 1, the usage TORNEZA_GetCert(0) selects for
                            // signing, and "1" for every other usage.
                            value = (certificateX.KeyUsage == 1 ? "0" : "1");
                            break;
                        case 53://有效期起始
                            value = certificateX.NotBeforeSystemTime;
                            break;
                        case 54://有效期截止
                            value = certificateX.NotAfterSystemTime;
                            break;
                        case 55://主题密钥标识
                            value = certificateX.CertSubjectKeyID;
                            break;
                        case 144:
                        case 145:
                        case 146://按配置的正则解析
                            // 144, 145 and 146 map to regex rule types 03, 02 and 01 in
                            // GetCertRegInfo. CAShare_EncryptFile2 uses 144 to obtain its
                            // org_code.
                            value = GetCertRegInfo(sCert, nType);
                            break;
                    }
                }

                return value;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_GetCertInfo:" + exp.StackTrace);
                return value;
            }
        }
        /// <summary>
        /// Extracts a value from a certificate using the regex config at pathReg. The first CA
        /// entry whose keywords match the certificate, by the same rule as GetKeyCAEntity, supplies
        /// its zzList rules of the requested type. Rules are tried in file order, and the first
        /// regex that yields a non-empty match gives the result. Any exception, such as a missing
        /// file or bad pattern, yields an empty string with errMsg set.
        /// </summary>
        private string GetCertRegInfo(string sCert, int nType)
        {
            errMsg = "";
            string result = "";
            try
            {
                List<InfoRaModel> regEntityList = new List<InfoRaModel>();
                //获取配置文件
                string json = System.IO.File.ReadAllText(pathReg);

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                regEntityList = serializer.Deserialize<List<InfoRaModel>>(json);
                //获取标识
                string type = "";
                // Any nType other than 144, 145 or 146 leaves type empty, and the method returns
                // an empty string without parsing the certificate.
                if (nType == 144)
                {
                    type = "03";
                }
                else if (nType == 145)
                {
                    type = "02";
                }
                else if (nType == 146)
                {
                    type = "01";
                }
                if (!string.IsNullOrEmpty(type))
                {
                    CertificateX certificateX = X509Helper.GetCertInfo(sCert);
                    if (certificateX != null)
                    {
                        InfoRaModel raEntity = null;
                        foreach (InfoRaModel raEntity1 in regEntityList)
                        {
                            //判断 当前ca 和配置的ca需要匹配
                            if (!string.IsNullOrEmpty(raEntity1.raKeyword))
                            {
                                // Same case-insensitive substring rule as GetKeyCAEntity: the
                                // first entry whose raKeyword is in Issuer and whose userKeyword,
                                // if set, is in Subject.
                                if (certificateX.Issuer.ToUpper().Contains(raEntity1.raKeyword.ToUpper()))
                                {
                                    if (!string.IsNullOrEmpty(raEntity1.userKeyword))
                                    {
                                        if (certificateX.Subject.ToUpper().Contains(raEntity1.userKeyword.ToUpper()))
                                        {
                                            raEntity = raEntity1;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        raEntity = raEntity1;
                                        break;
                                    }
                                }
                            }
                        }
                        if (raEntity != null)
                        {
                            // Where keeps the order of zzList, so earlier rules in the file take
                            // precedence.
                            List<InfoRaRegModel> zzlist = raEntity.zzList.Where(u => u.type == type).ToList();
                            if (zzlist != null && zzlist.Count > 0)
                            {
                                foreach (InfoRaRegModel raRegEntity in zzlist)
                                {
                                    string tornezaReg = raRegEntity.value;
                                    string val = certificateX.Subject;
                                    // trem "01" searches the Subject string. Any other trem
                                    // searches the extension value that X509Helper.GetCertOidV
                                    // returns for tremname.
                                    if (raRegEntity.trem != "01")
                                    {
                                        //还是原始证书 根据编码获取值
                                        val = X509Helper.GetCertOidV(sCert, raRegEntity.tremname);
                                    }
                                    //开始解析 根据正则
                                    MatchCollection mtcol = Regex.Matches(val, tornezaReg);
                                    // Only each pattern's first match counts, e.g. pattern \d{18}
                                    // over "CN=x,OU=123456789012345678" returns the 18 digits. An
                                    // empty first match moves on to the next rule.
                                    if (mtcol.Count > 0)
                                    {
                                        string vak = mtcol[0].Value;
                                        if (!string.IsNullOrEmpty(vak))
                                        {
                                            result = vak;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("GetCertRegInfo:" + exp.StackTrace);
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Returns DeviceSN as reported with the first certificate, and only when a configured CA
        /// matched that certificate.
        /// </summary>
        public string TORNEZA_GetKeySN()
        {
            errMsg = "";
            string result = "";
            try
            {
                LogHelper.ShowMsg("TORNEZA_GetKeySN");

                CertificateCollectionX collectionX = new CertificateCollectionX();
                GetKeyCAEntity(ref collectionX);

                if (cAEntity == null) return result;
                // Size is checked before GetAt(0), so an empty collection returns an empty string
                // instead of throwing.
                if (collectionX.Size > 0)
                {
                    CertificateX certificateX = collectionX.GetAt(0);
                    result = certificateX.DeviceSN;
                }
                return result;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_GetKeySN:" + exp.StackTrace);
                return result;
            }

        }

        /// <summary>
        /// Signs sData with the key. TORNEZA_GetCert(0) must return a signing certificate, which
        /// also reloads keyEntity. Pkcs1Helper.GetSM2Pk1 is then tried with the SKF driver, and
        /// when its out parameter comes back non-empty the signature is produced again by GetRSAP1
        /// through keyEntity.provider. That second result is the one returned.
        /// </summary>
        public string TORNEZA_SignData(string sData)
        {
            errMsg = "";
            string result = "";
            try
            {
                LogHelper.ShowMsg("TORNEZA_SignData");
                if (string.IsNullOrEmpty(sData))
                {
                    errMsg = "待签名字符串为空!";
                    return result;
                }

                // Serves as the gate only: the certificate text is not passed on, but the call
                // refreshes keyEntity, whose skfPath and provider the signers read.
                string cert = TORNEZA_GetCert(0);

                if (string.IsNullOrEmpty(cert))
                {
                    errMsg = "未获取到签名证书!";
                    return result;
                }
                string data = "";

                // The out value selects the signer: empty keeps the SM2 result, and non-empty
                // switches to the RSA path, which takes that value plus the original text.
                result = Pkcs1Helper.GetSM2Pk1(keyEntity.skfPath, sData, out data);
                if (!string.IsNullOrEmpty(data))
                {
                    result = Pkcs1Helper.GetRSAP1(keyEntity.provider, data, sData);
                }

                return result;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.WriteMsg("TORNEZA_SignData=" + exp.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Verifies a signature using only the passed certificate; no key or cAEntity is involved.
        /// sCert must be Base64 of certificate bytes; bad Base64 or an unreadable certificate
        /// throws into the catch and returns false.
        /// </summary>
        public bool TORNEZA_VerifySignData(string sCert, string sData, string sSignData)
        {
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("TORNEZA_VerifySignData");
                // Each empty input sets its own message. When several are empty, the last check's
                // message remains, e.g. an empty certificate and an empty signature report the
                // signature message.
                if (string.IsNullOrEmpty(sCert))
                {
                    errMsg = "签名证书为空!";
                }
                if (string.IsNullOrEmpty(sData))
                {
                    errMsg = "签名原文为空!";
                }
                if (string.IsNullOrEmpty(sSignData))
                {
                    errMsg = "签名值为空!";
                }
                if (string.IsNullOrEmpty(sCert) || string.IsNullOrEmpty(sData) || string.IsNullOrEmpty(sSignData))
                {
                    return result;
                }

                byte[] bytes3 = Convert.FromBase64String(sCert);
                X509Certificate2 cert2 = new X509Certificate2(bytes3);
                string keyAlgorithm= cert2.GetKeyAlgorithm();
                // The RSA public-key OID sends the check to RSACrypto with the Base64 certificate.
                // The EC public-key OID is handled as SM2 below, and any other algorithm returns
                // false without a message.
                if (keyAlgorithm== "1.2.840.113549.1.1.1")
                {
                    RSACrypto rsaCrypto = new RSACrypto();
                    result = rsaCrypto.ValidationPublicKey2(sData, sSignData, sCert);
                }
                else if (keyAlgorithm== "1.2.840.10045.2.1")
                {
                    // GetPublicKeyString gives the key as hex. It and the signature are decoded by
                    // SM2Utils.Decode, and the original text is passed as UTF-8 bytes.
                    string sPublicKey = cert2.GetPublicKeyString();
                    byte[] bytesTemp2 = Encoding.UTF8.GetBytes(sData);
                    result=SMCrypto.VerifySign(bytesTemp2, SM2Utils.Decode(sPublicKey), SM2Utils.Decode(sSignData), null);
                }
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_VerifySignData:" + exp.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Encrypts a string to the given certificate with CryptoHelper.EncStr. The certificate is
        /// written to the log. Empty inputs return an empty string, with errMsg naming the last
        /// empty one checked.
        /// </summary>
        public string TORNEZA_EncryptData(string sData, string sCert)
        {
            errMsg = "";
            string result = "";
            try
            {
                LogHelper.ShowMsg("TORNEZA_EncryptData");
                LogHelper.ShowMsg(sCert);

                if (string.IsNullOrEmpty(sCert))
                {
                    errMsg = "加密证书为空!";
                }
                if (string.IsNullOrEmpty(sData))
                {
                    errMsg = "待加密的字符串为空!";
                }
                if (string.IsNullOrEmpty(sData) || string.IsNullOrEmpty(sCert))
                {
                    return result;
                }

                // EncStr is also what TORNEZA_EncryptFile2 uses to wrap its file key. An empty
                // return is the only failure reported without an exception.
                result = CryptoHelper.EncStr(sData, sCert);

                if (string.IsNullOrEmpty(result))
                {
                    errMsg = "加密失败";
                }

                return result;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_EncryptData:" + exp.StackTrace);
                return result;
            }
        }

        //根据用户证书加密
        public string TORNEZA_EncryptDataByCert(string sData, string sCert)
        {
            // Same input checks as TORNEZA_EncryptData but envelopes with EncEnvStr4BC, the call
            // CA_EncryptSessionKey and the CAShare_EncryptFile variants use. Unlike
            // CA_EncryptSessionKey, the text is not Base64-encoded first.
            errMsg = "";
            string result = "";
            try
            {
                LogHelper.ShowMsg("TORNEZA_EncryptDataByCert");
                LogHelper.ShowMsg(sCert);

                if (string.IsNullOrEmpty(sCert))
                {
                    errMsg = "加密证书为空!";
                }
                if (string.IsNullOrEmpty(sData))
                {
                    errMsg = "待加密的字符串为空!";
                }
                if (string.IsNullOrEmpty(sData) || string.IsNullOrEmpty(sCert))
                {
                    return result;
                }

                //使用bc来加密
                result = CryptoHelper.EncEnvStr4BC(sData, sCert);

                if (string.IsNullOrEmpty(result))
                {
                    errMsg = "加密失败";
                }

                return result;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_EncryptDataByCert:" + exp.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Decrypts with the key's SKF driver and an empty PIN argument. Only the plain result's
        /// length is logged, although the ciphertext is logged in full. An empty result, unlike in
        /// TORNEZA_DecryptDataByPin, leaves errMsg empty.
        /// </summary>
        public string TORNEZA_DecryptData(string sData)
        {
            errMsg = "";
            string result = "";
            try
            {
                LogHelper.ShowMsg("TORNEZA_DecryptData");
                if (string.IsNullOrEmpty(sData))
                {
                    errMsg = "待解密的密文为空!";
                }
                if (string.IsNullOrEmpty(sData))
                {
                    return result;
                }

                LogHelper.ShowMsg("待解密密文:" + sData);

                // keyEntity is reloaded straight from the config, without GetKeyCAEntity's driver
                // and CA checks. A null result makes the skfPath read throw, and the catch returns
                // an empty string with the exception text.
                keyEntity = USBHelper.GetKeyEntity(path);
                result = CryptoHelper.DecStr(keyEntity.skfPath, sData, "");

                LogHelper.ShowMsg("新的解密结果长度:" + (result == null ? 0 : result.Length));

                return result;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_DecryptData:" + exp.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Same flow as TORNEZA_DecryptData, but sPin is passed through to CryptoHelper.DecStr, and
        /// an empty result is reported as a decryption failure.
        /// </summary>
        public string TORNEZA_DecryptDataByPin(string sData, string sPin)
        {
            errMsg = "";
            string result = "";
            try
            {
                LogHelper.ShowMsg("TORNEZA_DecryptDataByPin");
                if (string.IsNullOrEmpty(sData))
                {
                    errMsg = "待解密的密文为空!";
                }
                if (string.IsNullOrEmpty(sData))
                {
                    return result;
                }

                LogHelper.ShowMsg("待解密密文:" + sData);

                keyEntity = USBHelper.GetKeyEntity(path);
                // Reloads keyEntity as TORNEZA_DecryptData does, so a missing key throws into the
                // catch.
                result = CryptoHelper.DecStr(keyEntity.skfPath, sData, sPin);

                if (string.IsNullOrEmpty(result))
                {
                    errMsg = "解密失败";
                }

                return result;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_DecryptDataByPin:" + exp.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Encrypts a file to one certificate through the three-argument CryptoHelper.EncryptFile.
        /// All three arguments must be non-empty, and when several are empty errMsg names the
        /// destination, the last one checked.
        /// </summary>
        public bool TORNEZA_EncryptFile(string sCert, string sSrcFileName, string sDstFileName)
        {
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("TORNEZA_EncryptFile");
                if (string.IsNullOrEmpty(sCert))
                {
                    errMsg = "加密证书为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待加密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "加密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(sCert) || string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName))
                {
                    return result;
                }

                // The boolean from CryptoHelper is returned as is; exceptions become false with
                // errMsg set.
                result = CryptoHelper.EncryptFile(sCert, sSrcFileName, sDstFileName);
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_EncryptFile:" + exp.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Same contract and checks as TORNEZA_EncryptFile, delegating to
        /// CryptoHelper.ZBREncryptFile instead.
        /// </summary>
        public bool TORNEZA_ZBREncryptFile(string sCert, string sSrcFileName, string sDstFileName)
        {
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("TORNEZA_ZBREncryptFile");
                if (string.IsNullOrEmpty(sCert))
                {
                    errMsg = "加密证书为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待加密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "加密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(sCert) || string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName))
                {
                    return result;
                }

                result = CryptoHelper.ZBREncryptFile(sCert, sSrcFileName, sDstFileName);
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_ZBREncryptFile:" + exp.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Encrypts a file to two certificates through the four-argument CryptoHelper.EncryptFile.
        /// All four inputs must be non-empty, and errMsg names the last empty one.
        /// </summary>
        public bool TORNEZA_EncryptFileEx1(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName)
        {
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("TORNEZA_EncryptFileEx1");
                if (string.IsNullOrEmpty(sTbrCert))
                {
                    errMsg = "投标人加密证书为空!";
                }
                if (string.IsNullOrEmpty(sZbrCert))
                {
                    errMsg = "招标人加密证书为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待加密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "加密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(sTbrCert) || string.IsNullOrEmpty(sZbrCert) || string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName))
                {
                    return result;
                }

                // The certificates go in the order sTbrCert, then sZbrCert.
                result = CryptoHelper.EncryptFile(sTbrCert, sZbrCert, sSrcFileName, sDstFileName);
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_EncryptFileEx1:" + exp.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Same checks and the same CryptoHelper.EncryptFile call as TORNEZA_EncryptFileEx1; only
        /// the log label differs.
        /// </summary>
        public bool TORNEZA_EncryptFileEx2(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName)
        {
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("TORNEZA_EncryptFileEx2");
                if (string.IsNullOrEmpty(sTbrCert))
                {
                    errMsg = "投标人加密证书为空!";
                }
                if (string.IsNullOrEmpty(sZbrCert))
                {
                    errMsg = "招标人加密证书为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待加密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "加密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(sTbrCert) || string.IsNullOrEmpty(sZbrCert) || string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName))
                {
                    return result;
                }

                result = CryptoHelper.EncryptFile(sTbrCert, sZbrCert, sSrcFileName, sDstFileName);
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_EncryptFileEx2:" + exp.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// SessionKey秘钥传入时需要base64解码处理一次
        /// </summary>
        /// <param name="SessionKey"></param>
        /// <param name="sSrcFileName"></param>
        /// <param name="sDstFileName"></param>
        /// <returns></returns>
        public bool TORNEZA_SymDecryptFile(string SessionKey, string sSrcFileName, string sDstFileName)
        {
            // Decrypts a file with a caller-supplied session key. Every argument must be
            // non-empty, and the key must pass Base64Utility.IsBase64 or the method returns false
            // with a message.
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("TORNEZA_SymDecryptFile");
                if (string.IsNullOrEmpty(SessionKey))
                {
                    errMsg = "会话密钥为空!";
                }

                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待解密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "解密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(SessionKey) || string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName))
                {
                    return result;
                }

                string newSessionKey = SessionKey;

                // The decoded UTF-8 text, not the Base64 string, becomes the key, e.g. "MTIzNA=="
                // is passed on as "1234".
                if (Base64Utility.IsBase64(SessionKey))
                {
                    newSessionKey = Base64Utility.DecodeBase64("utf-8", SessionKey);
                }
                else
                {
                    errMsg = "会话密钥不是BASE64值!";
                    return result;
                }

                result = CryptoHelper.SymDecryptFile(newSessionKey, sSrcFileName, sDstFileName);

            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_SymDecryptFile:" + exp.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Decrypts a file with the key's encryption certificate and SKF driver. The certificate
        /// can be empty when no CA matched, and it is still passed to CryptoHelper.DecryptFile;
        /// only a missing key entity stops the call here.
        /// </summary>
        public bool TORNEZA_DecryptFile(string sSrcFileName, string sDstFileName)
        {
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("TORNEZA_DecryptFile");
                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待解密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "解密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName))
                {
                    return result;
                }

                // Also reloads keyEntity, so the null check below sees the key as it is now. It
                // clears errMsg, so its own message can remain if it fails.
                string cert = TORNEZA_GetCert(1);

                if (keyEntity == null)
                {
                    errMsg = "未检测到CA锁!";
                    return result;
                }
                result = CryptoHelper.DecryptFile(cert, keyEntity.skfPath, sSrcFileName, sDstFileName);
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_DecryptFile:" + exp.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// 获取文件中节点数据
        /// </summary>
        /// <param name="sSrcFileName"></param>
        /// <param name="sNodeName"></param>
        /// <returns></returns>
        public string TORNEZA_GetNodeData(string sSrcFileName, string sNodeName)
        {
            // No try/catch here: exceptions from CryptoHelper.GetNodeData reach the caller instead
            // of errMsg.
            errMsg = "";
            LogHelper.ShowMsg("TORNEZA_GetNodeData");
            return CryptoHelper.GetNodeData(sSrcFileName, sNodeName);
        }

        /// <summary>
        /// 获取文件的MD5摘要值
        /// 该方法仅用于js环境的MD5无法计算大文件时使用
        /// </summary>
        /// <param name="sFilePath"></param>
        /// <returns></returns>
        public string TORNEZA_ComputeHash(string sFilePath)
        {
            // Returns HashHelper's MD5 text for the file. Any exception yields an empty string
            // with the message in errMsg.
            errMsg = "";
            try
            {
                LogHelper.ShowMsg("TORNEZA_ComputeHash");
                return HashHelper.ComputeMD5(sFilePath);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                LogHelper.ShowMsg("TORNEZA_ComputeHash:" + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Produces an encrypted random key: a GUID's first 16 hex digits, e.g.
        /// 3f2504e0-4f89-11d3-9a0c-0305e82c3301 gives "3f2504e04f8911d3". The key is encrypted to
        /// sCert with EncStr4BC, and only the encrypted form is returned, so the result depends
        /// only on sCert and that fresh value.
        /// </summary>
        public string TORNEZA_QREncryptData(string AppId, string sCert)
        {
            errMsg = "";
            string result = "";
            try
            {
                string str = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
                if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(sCert))
                {
                    return result;
                }

                result = CryptoHelper.EncStr4BC(str, sCert);

                return result;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_QREncryptData:" + exp.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Reads a text file with StreamReader's default UTF-8 decoding and joins the lines without
        /// their line breaks, so lines "a" and "b" read as "ab". A missing file or read error gives
        /// an empty string. This private helper also resets errMsg, or sets it on error, for the
        /// calling method.
        /// </summary>
        private string ReadFileText(string path)
        {
            errMsg = "";
            string fileText = "";
            try
            {
                if (!File.Exists(path))
                {
                    return fileText;
                }
                using (StreamReader sr = new StreamReader(path))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        fileText += line;
                    }
                }
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                fileText = "";
            }
            return fileText;
        }

        /// <summary>
        /// Encrypts a file with a fresh 16-character key. The external DLL listed for AppId in
        /// tornezaApp.json wraps the key's Base64 form with sCert, and that wrapped key plus the
        /// certificate's public key go into a FileEncEntity. CryptoHelper.CreateXmlFile then writes
        /// the destination from the source and the raw key. A missing app entry, DLL path or file,
        /// an unparsable certificate or an empty wrapped key returns false.
        /// </summary>
        public bool TORNEZA_QREncryptFile(string AppId, string sCert, string sSrcFileName, string sDstFileName, string ext1, string ext2)
        {
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("TORNEZA_QREncryptFile:");
                LogHelper.ShowMsg("AppId=" + AppId);
                LogHelper.ShowMsg("sCert=" + sCert);
                LogHelper.ShowMsg("sSrcFileName=" + sSrcFileName);
                LogHelper.ShowMsg("sDstFileName=" + sDstFileName);
                LogHelper.ShowMsg("ext1=" + ext1);
                LogHelper.ShowMsg("ext2=" + ext2);
                if (string.IsNullOrEmpty(AppId))
                {
                    errMsg = "应用AppId为空!";
                }
                if (string.IsNullOrEmpty(sCert))
                {
                    errMsg = "加密证书为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待加密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "加密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(AppId) || string.IsNullOrEmpty(sCert) || string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName))
                {
                    return result;
                }

                // The app list always comes from basePath; TORNEZA_SetPID does not redirect it.
                string appPath = basePath + "\\tornezaApp.json";
                string appListJson = ReadFileText(appPath);
                if (string.IsNullOrEmpty(appListJson))
                {
                    errMsg = "tornezaApp数据不对";
                    LogHelper.ShowMsg("tornezaApp数据不对");
                    return result;
                }

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var appList = serializer.Deserialize<List<AppModel>>(appListJson);

                // The first entry whose appkey equals AppId exactly, with case, is used.
                AppModel app = appList.Where(u => u.appkey == AppId).FirstOrDefault();
                if (app == null)
                {
                    errMsg = "AppId数据不对";
                    LogHelper.ShowMsg("AppId数据不对");
                    return result;
                }
                if (string.IsNullOrEmpty(app.dllPath))
                {
                    errMsg = "dllPath为空";
                    LogHelper.ShowMsg("dllPath为空");
                    return result;
                }
                // This local shadows the path property, so from here on path is the DLL location,
                // not the key config.
                string path = app.dllPath;
                if (!File.Exists(path))
                {
                    errMsg = "dllPath找不到=" + path;
                    LogHelper.ShowMsg("dllPath找不到=" + path);
                    return result;
                }

                string pKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
                // The DLL receives the Base64 text of the key, while CreateXmlFile below receives
                // the raw 16 characters.
                string pKey64 = Base64Utility.EncodeBase64("utf-8", pKey);

                CertificateX certificateX = X509Helper.GetCertInfo(sCert);
                if (certificateX != null)
                {
                    string encKey = "";

                    AppHelper appHelper = new AppHelper();
                    // A DLL path containing this file name selects HRECCEncrypt, which takes no
                    // ext1 or ext2. Other DLLs get ECCEncrypt with both extras.
                    if (app.dllPath.IndexOf("TORNEZAApp.dll") > -1)
                    {
                        // For certificates whose upper-cased Subject contains this marker, ext1
                        // must equal ext2 exactly, or the method returns false before wrapping.
                        if (certificateX.Subject.ToUpper().Contains("JSHR"))
                        {
                            LogHelper.ShowMsg("HRECCEncrypt");
                             if(ext1!=ext2)
                            {
                                return result;
                            }
                        }
                        encKey = appHelper.HRECCEncrypt(path, pKey64, sCert);
                    }
                    else
                    {
                        LogHelper.ShowMsg("ECCEncrypt");
                        encKey = appHelper.ECCEncrypt(path, pKey64, sCert, ext1, ext2);
                    }
                    LogHelper.ShowMsg("encKey=" + encKey);
                    // An empty wrapped key returns false without setting errMsg; only the log
                    // shows the value.
                    if (string.IsNullOrEmpty(encKey))
                    {
                        return result;
                    }
                    FileEncEntity encEntity = new FileEncEntity();
                    encEntity.PublicKey = X509Helper.GetPublicKey(sCert);
                    encEntity.EncKey = encKey;
                    if (!string.IsNullOrEmpty(encEntity.PublicKey) && !string.IsNullOrEmpty(encEntity.EncKey))
                    {
                        // Runs only when both the public key and the wrapped key are present;
                        // otherwise the result stays false.
                        result = CryptoHelper.CreateXmlFile(sSrcFileName, sDstFileName, encEntity, pKey);
                    }
                }

            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_QREncryptFile:" + exp.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Returns errMsg as left by the latest call. Most calls clear it on entry, so it has to be
        /// read right after the failing call.
        /// </summary>
        public string TORNEZA_GetLastError()
        {
            return errMsg;
        }


        #region 发改委接口
        /// <summary>
        /// CA数字证书和密钥共享机制文件加密
        /// </summary>
        /// <param name="sCert">投标人加密证书</param>
        /// <param name="ORG_CODE">投标人组织机构代码</param>
        /// <param name="ENCRYPTION_CERT_SN">投标人加密证书唯一标志</param>
        /// <param name="lisFiles">待加密文件列表</param>
        /// <param name="CA_ORG_CODE">CA机构信用代码</param>
        /// <param name="sIdCardHash">投标人身份证号的Hahs值</param>
        /// <param name="sEncryptionUserType">加密用户类型</param>
        /// <param name="sTradingSystemCode">交易系统代码</param>
        /// <param name="sZipFilePath">加密的数据存储路径名称</param>
        /// <returns></returns>
        public bool CAShare_EncryptFile(string sCert, string ORG_CODE, string ENCRYPTION_CERT_SN, List<string> lisFiles, string CA_ORG_CODE, string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath)
        {
            // Packages a list of files. Each file is encrypted under its own generated SM4 key
            // into the CAShare temp folder, and one entry per file records names, ids, the
            // enveloped key and the source SM3 hash. XMLUtils.MakeXmlEnvelope writes the envelope
            // in that folder and FileUtils.CompressFiles zips lisOutFiles into sZipFilePath. Empty
            // string inputs only log and return false with errMsg empty. An empty lisFiles leaves
            // result false, so no XML or zip is made.
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("CAShare_EncryptFile");
                LogHelper.ShowMsg(sCert);
                LogHelper.ShowMsg(ORG_CODE);
                LogHelper.ShowMsg(ENCRYPTION_CERT_SN);
                LogHelper.ShowMsg(CA_ORG_CODE);
                LogHelper.ShowMsg(sIdCardHash);
                LogHelper.ShowMsg(sEncryptionUserType);
                LogHelper.ShowMsg(sTradingSystemCode);
                LogHelper.ShowMsg(sZipFilePath);
                if (string.IsNullOrEmpty(sCert))
                {
                    LogHelper.ShowMsg("sCert为空");
                    return result;
                }
                if (string.IsNullOrEmpty(CA_ORG_CODE))
                {
                    LogHelper.ShowMsg("CA_ORG_CODE为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sIdCardHash))
                {
                    LogHelper.ShowMsg("sIdCardHash为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sEncryptionUserType))
                {
                    LogHelper.ShowMsg("sEncryptionUserType为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sTradingSystemCode))
                {
                    LogHelper.ShowMsg("sTradingSystemCode为空");
                    return result;
                }

                if (string.IsNullOrEmpty(ORG_CODE))
                {
                    LogHelper.ShowMsg("sCert=" + sCert);
                    LogHelper.ShowMsg("ORG_CODE为空");
                    return result;
                }
                if (string.IsNullOrEmpty(ENCRYPTION_CERT_SN))
                {
                    LogHelper.ShowMsg("sCert=" + sCert);
                    LogHelper.ShowMsg("ENCRYPTION_CERT_SN为空");
                    return result;
                }

                // Non-SM2 certificates stop here; this is the only input check that sets errMsg.
                if (!X509Helper.IsSm2Cert(sCert))
                {
                    errMsg = "非SM2证书";
                    LogHelper.ShowMsg("非SM2证书");
                    return result;
                }

                SM4EncryptFile sM4EncryptFile = new SM4EncryptFile();

                List<ENCRYPTED_KEY_DATA_ENVELOPE> lisItem = new List<ENCRYPTED_KEY_DATA_ENVELOPE>();
                List<string> lisOutFiles = new List<string>();

                // GetTempPath ends with a separator, so this is a CAShare folder inside the user's
                // temp folder, shared by every CAShare_ call.
                string dir = Path.GetTempPath() + "CAShare\\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }


                foreach (var sourceFile in lisFiles)
                {
                    FileInfo fileInfo = new FileInfo(sourceFile);
                    // Names stay unique within one package, e.g. two inputs both named a.txt
                    // become a.txt.enc and a(1).txt.enc.
                    string encFile = GetEncFile(dir, fileInfo, lisItem);

                    // A file of the same name left from an earlier run is deleted before this run
                    // writes it.
                    if (File.Exists(encFile))
                    {
                        File.Delete(encFile);
                    }

                    //加密密钥自动生成
                    string key = SM4KeyUtils.SM4KeyGenerator();

                    // In this variant and in CAShare_EncryptFileEx, the .enc file is written by
                    // CryptoHelper.CreateXmlFile with the public key and an EncEnvStr4BC envelope
                    // of the key. The CEB and EncryptFile2 variants write SM4EncryptFile output
                    // instead.
                    FileEncEntity encEntity = new FileEncEntity();
                    encEntity.PublicKey = X509Helper.GetPublicKey(sCert);

                    string pwd = key;
                    pwd = CryptoHelper.EncEnvStr4BC(pwd, sCert);

                    encEntity.EncKey = pwd;
                    if (!string.IsNullOrEmpty(encEntity.PublicKey) && !string.IsNullOrEmpty(encEntity.EncKey))
                    {
                        result = CryptoHelper.CreateXmlFile(sourceFile, encFile, encEntity, key);
                    }

                    // The first failing file stops the loop. Encrypted files already written stay
                    // in the temp folder, and no XML or zip is produced.
                    if (!result)
                    {
                        break;
                    }

                    EncryptBean encryptBean = new EncryptBean();
                    encryptBean.Password = key;
                    encryptBean.EncryptionAlgorithm = "01"; //sm4

                    FileInfo fileInfoTemp = new FileInfo(encFile);
                    encryptBean.encryptFilePath = fileInfoTemp.FullName;

                    lisOutFiles.Add(encryptBean.encryptFilePath);

                    ENCRYPTED_KEY_DATA_ENVELOPE data = new ENCRYPTED_KEY_DATA_ENVELOPE();
                    data.SOURCE_FILE = fileInfo.Name;
                    data.ENCRYPTED_FILE = fileInfoTemp.Name;
                    data.ENCRYPTION_CERT_SN = ENCRYPTION_CERT_SN;
                    data.CA_ORG_CODE = CA_ORG_CODE;
                    // Each entry gets its own 32-hex-digit id, a GUID without dashes.
                    data.ENCRYPTED_KEY_DATA_ENVELOPE_ID = Guid.NewGuid().ToString().Replace("-", "");
                    data.SYMMETRIC_KEY_ALGORITHM = encryptBean.EncryptionAlgorithm;
                    // The same SM4 key is enveloped again by SM2Utils.EnvelopData for the XML
                    // entry, separately from the envelope inside the .enc file. The CEB variants
                    // use EnvelopDataHex.
                    string password = SM2Utils.EnvelopData(sCert, key);
                    data.PUBLIC_KEY_ALGORITHM = "00";
                    data.ENCRYPTION_KEY = password;
                    // Hash of the original source file, not of the .enc output.
                    data.AWAITING_ENCRYPTION_FILE_HASH = SM3Utils.ComputeSM3(sourceFile);

                    lisItem.Add(data);
                }

                // result is true here only if the list was non-empty and every file was written.
                if (result)
                {
                    //生成加密xml包
                    ENCRYPTED_KEY_ENVELOPE_XML envelopeXml = new ENCRYPTED_KEY_ENVELOPE_XML();
                    envelopeXml.ORG_CODE = ORG_CODE;
                    envelopeXml.ID_CARD_HASH = sIdCardHash;
                    envelopeXml.ENCRYPTION_USER_TYPE = sEncryptionUserType;
                    envelopeXml.TRADING_SYSTEM_CODE = sTradingSystemCode;
                    envelopeXml.ENCRYPTED_KEY_DATA_ENVELOPE_LIST = lisItem;

                    // EnvelopBean repeats three header fields of envelopeXml for MakeXmlEnvelope.
                    EnvelopBean envelopeBean1 = new EnvelopBean();
                    envelopeBean1.ORG_CODE = envelopeXml.ORG_CODE;
                    envelopeBean1.ENCRYPTION_USER_TYPE = envelopeXml.ENCRYPTION_USER_TYPE;
                    envelopeBean1.ID_CARD_HASH = envelopeXml.ID_CARD_HASH;

                    FileInfo fileInfo1 = new FileInfo(sZipFilePath);

                    //生成加密xml包
                    result = XMLUtils.MakeXmlEnvelope(lisOutFiles, envelopeBean1, envelopeXml, dir);
                    // lisOutFiles goes through MakeXmlEnvelope before compression, and
                    // CompressFiles zips whatever that list then holds.
                    if (result)
                    {
                        //投标文件压缩 
                        result = FileUtils.CompressFiles(lisOutFiles, sZipFilePath);
                    }
                }

            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("CAShare_EncryptFile:" + exp.StackTrace);
                result = false;
            }
            return result;
        }


        /// <summary>
        /// CA数字证书和密钥共享机制文件加密
        /// </summary>
        /// <param name="sCert">投标人加密证书</param>
        /// <param name="ORG_CODE">投标人组织机构代码</param>
        /// <param name="ENCRYPTION_CERT_SN">投标人加密证书唯一标志</param>
        /// <param name="lisFiles">待加密文件列表</param>
        /// <param name="CA_ORG_CODE">CA机构信用代码</param>
        /// <param name="sIdCardHash">投标人身份证号的Hahs值</param>
        /// <param name="sEncryptionUserType">加密用户类型</param>
        /// <param name="sTradingSystemCode">交易系统代码</param>
        /// <param name="sZipFilePath">加密的数据存储路径名称</param>
        /// <param name="sBdbh">标段编号</param>
        /// <returns></returns>
        public bool CAShare_EncryptFileEx(string sCert, string ORG_CODE, string ENCRYPTION_CERT_SN, List<string> lisFiles, string CA_ORG_CODE, string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath, string sBdbh)
        {
            // Same package as CAShare_EncryptFile, plus a rule on sIdCardHash tied to sBdbh. The
            // .enc files are also made by CreateXmlFile, and the keys are enveloped with
            // EnvelopData.
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("CAShare_EncryptFileEx");
                if (string.IsNullOrEmpty(sCert))
                {
                    LogHelper.ShowMsg("sCert为空");
                    return result;
                }
                if (string.IsNullOrEmpty(CA_ORG_CODE))
                {
                    LogHelper.ShowMsg("CA_ORG_CODE为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sIdCardHash))
                {
                    LogHelper.ShowMsg("sIdCardHash为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sEncryptionUserType))
                {
                    LogHelper.ShowMsg("sEncryptionUserType为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sTradingSystemCode))
                {
                    LogHelper.ShowMsg("sTradingSystemCode为空");
                    return result;
                }

                if (string.IsNullOrEmpty(ORG_CODE))
                {
                    LogHelper.ShowMsg("sCert=" + sCert);
                    LogHelper.ShowMsg("ORG_CODE为空");
                    return result;
                }
                if (string.IsNullOrEmpty(ENCRYPTION_CERT_SN))
                {
                    LogHelper.ShowMsg("sCert=" + sCert);
                    LogHelper.ShowMsg("ENCRYPTION_CERT_SN为空");
                    return result;
                }

                if (!X509Helper.IsSm2Cert(sCert))
                {
                    errMsg = "非SM2证书";
                    LogHelper.ShowMsg("非SM2证书");
                    return result;
                }


                //以SZT开头的sIdCardHash带标段编号的SM3，校验后取SZT之后的64位
                if (sIdCardHash.Substring(0, 3).ToUpper() == "SZT")
                {
                    // A value starting with SZT in any case must contain the upper-case SM3 hex of
                    // sBdbh somewhere in it. A value shorter than three characters makes the
                    // Substring above throw, which the catch turns into false.
                    string bdbhHash = SM3Utils.ComputeStringSM3(sBdbh).ToUpper();
                    if (!sIdCardHash.ToUpper().Contains(bdbhHash))
                    {
                        errMsg = "标段编号不对";
                        LogHelper.ShowMsg("sIdCardHash=" + sIdCardHash);
                        LogHelper.ShowMsg("sBdbh=" + sBdbh);
                        LogHelper.ShowMsg("标段编号不对");
                        return result;
                    }
                    // Keeps the 64 characters after the prefix, e.g. "SZT" + 64 hex + the bdbh
                    // hash becomes the 64 hex. A value shorter than 67 characters throws here.
                    sIdCardHash = sIdCardHash.Substring(3, 64);
                }

                SM4EncryptFile sM4EncryptFile = new SM4EncryptFile();

                List<ENCRYPTED_KEY_DATA_ENVELOPE> lisItem = new List<ENCRYPTED_KEY_DATA_ENVELOPE>();
                List<string> lisOutFiles = new List<string>();

                string dir = Path.GetTempPath() + "CAShare\\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }


                foreach (var sourceFile in lisFiles)
                {
                    FileInfo fileInfo = new FileInfo(sourceFile);
                    // Same per-package naming and stale-file removal as CAShare_EncryptFile.
                    string encFile = GetEncFile(dir, fileInfo, lisItem);

                    if (File.Exists(encFile))
                    {
                        File.Delete(encFile);
                    }

                    //加密密钥自动生成
                    string key = SM4KeyUtils.SM4KeyGenerator();
                    
                    FileEncEntity encEntity = new FileEncEntity();
                    encEntity.PublicKey = X509Helper.GetPublicKey(sCert);
                    
                    string pwd = key;
                    // The key is enveloped twice per file: here for the .enc file, and again by
                    // EnvelopData for the XML entry.
                    pwd = CryptoHelper.EncEnvStr4BC(pwd, sCert);

                    encEntity.EncKey = pwd;
                    if (!string.IsNullOrEmpty(encEntity.PublicKey) && !string.IsNullOrEmpty(encEntity.EncKey))
                    {
                        result = CryptoHelper.CreateXmlFile(sourceFile, encFile, encEntity, key);
                    }

                    if (!result)
                    {
                        break;
                    }

                    EncryptBean encryptBean = new EncryptBean();
                    encryptBean.Password = key;
                    encryptBean.EncryptionAlgorithm = "01"; //sm4

                    FileInfo fileInfoTemp = new FileInfo(encFile);
                    encryptBean.encryptFilePath = fileInfoTemp.FullName;

                    lisOutFiles.Add(encryptBean.encryptFilePath);

                    ENCRYPTED_KEY_DATA_ENVELOPE data = new ENCRYPTED_KEY_DATA_ENVELOPE();
                    data.SOURCE_FILE = fileInfo.Name;
                    data.ENCRYPTED_FILE = fileInfoTemp.Name;
                    data.ENCRYPTION_CERT_SN = ENCRYPTION_CERT_SN;
                    data.CA_ORG_CODE = CA_ORG_CODE;
                    data.ENCRYPTED_KEY_DATA_ENVELOPE_ID = Guid.NewGuid().ToString().Replace("-", "");
                    data.SYMMETRIC_KEY_ALGORITHM = encryptBean.EncryptionAlgorithm;
                    // Uses the same EnvelopData format as CAShare_EncryptFile, so only the
                    // sIdCardHash handling separates the two outputs.
                    string password = SM2Utils.EnvelopData(sCert, key);
                    data.PUBLIC_KEY_ALGORITHM = "00";
                    data.ENCRYPTION_KEY = password;
                    data.AWAITING_ENCRYPTION_FILE_HASH = SM3Utils.ComputeSM3(sourceFile);

                    lisItem.Add(data);
                }

                if (result)
                {
                    //生成加密xml包
                    ENCRYPTED_KEY_ENVELOPE_XML envelopeXml = new ENCRYPTED_KEY_ENVELOPE_XML();
                    envelopeXml.ORG_CODE = ORG_CODE;
                    envelopeXml.ID_CARD_HASH = sIdCardHash;
                    envelopeXml.ENCRYPTION_USER_TYPE = sEncryptionUserType;
                    envelopeXml.TRADING_SYSTEM_CODE = sTradingSystemCode;
                    envelopeXml.ENCRYPTED_KEY_DATA_ENVELOPE_LIST = lisItem;

                    EnvelopBean envelopeBean1 = new EnvelopBean();
                    envelopeBean1.ORG_CODE = envelopeXml.ORG_CODE;
                    envelopeBean1.ENCRYPTION_USER_TYPE = envelopeXml.ENCRYPTION_USER_TYPE;
                    envelopeBean1.ID_CARD_HASH = envelopeXml.ID_CARD_HASH;

                    FileInfo fileInfo1 = new FileInfo(sZipFilePath);

                    //生成加密xml包
                    result = XMLUtils.MakeXmlEnvelope(lisOutFiles, envelopeBean1, envelopeXml, dir);
                    if (result)
                    {
                        //投标文件压缩 
                        result = FileUtils.CompressFiles(lisOutFiles, sZipFilePath);
                    }
                }

            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("CAShare_EncryptFile:" + exp.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// CA数字证书和密钥共享机制文件加密
        /// </summary>
        /// <param name="sCert">投标人加密证书</param>
        /// <param name="ORG_CODE">投标人组织机构代码</param>
        /// <param name="ENCRYPTION_CERT_SN">投标人加密证书唯一标志</param>
        /// <param name="lisFiles">待加密文件列表</param>
        /// <param name="CA_ORG_CODE">CA机构信用代码</param>
        /// <param name="sIdCardHash">投标人身份证号的Hahs值</param>
        /// <param name="sEncryptionUserType">加密用户类型</param>
        /// <param name="sTradingSystemCode">交易系统代码</param>
        /// <param name="sZipFilePath">加密的数据存储路径名称</param>
        /// <param name="sBdbh">标段编号</param>
        /// <returns></returns>
        public bool CAShare_EncryptFileCEBOld(string sCert, string ORG_CODE, string ENCRYPTION_CERT_SN, List<string> lisFiles, string CA_ORG_CODE, string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath, string sBdbh)
        {
            // Same checks and SZT rule as CAShare_EncryptFileEx. The files, however, are plain
            // SM4EncryptFile output, and the XML keys come from SM2Utils.EnvelopDataHex; the log
            // lines use the CAShare_EncryptFileCEB label.
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("CAShare_EncryptFileCEB");
                if (string.IsNullOrEmpty(sCert))
                {
                    LogHelper.ShowMsg("sCert为空");
                    return result;
                }
                if (string.IsNullOrEmpty(CA_ORG_CODE))
                {
                    LogHelper.ShowMsg("CA_ORG_CODE为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sIdCardHash))
                {
                    LogHelper.ShowMsg("sIdCardHash为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sEncryptionUserType))
                {
                    LogHelper.ShowMsg("sEncryptionUserType为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sTradingSystemCode))
                {
                    LogHelper.ShowMsg("sTradingSystemCode为空");
                    return result;
                }

                if (string.IsNullOrEmpty(ORG_CODE))
                {
                    LogHelper.ShowMsg("sCert=" + sCert);
                    LogHelper.ShowMsg("ORG_CODE为空");
                    return result;
                }
                if (string.IsNullOrEmpty(ENCRYPTION_CERT_SN))
                {
                    LogHelper.ShowMsg("sCert=" + sCert);
                    LogHelper.ShowMsg("ENCRYPTION_CERT_SN为空");
                    return result;
                }

                if (!X509Helper.IsSm2Cert(sCert))
                {
                    errMsg = "非SM2证书";
                    LogHelper.ShowMsg("非SM2证书");
                    return result;
                }


                //以SZT开头的sIdCardHash带标段编号的SM3，校验后取SZT之后的64位
                if (sIdCardHash.Substring(0, 3).ToUpper() == "SZT")
                {
                    string bdbhHash = SM3Utils.ComputeStringSM3(sBdbh).ToUpper();
                    if (!sIdCardHash.ToUpper().Contains(bdbhHash))
                    {
                        errMsg = "标段编号不对";
                        LogHelper.ShowMsg("sIdCardHash=" + sIdCardHash);
                        LogHelper.ShowMsg("sBdbh=" + sBdbh);
                        LogHelper.ShowMsg("标段编号不对");
                        return result;
                    }
                    sIdCardHash = sIdCardHash.Substring(3, 64);
                }

                SM4EncryptFile sM4EncryptFile = new SM4EncryptFile();

                List<ENCRYPTED_KEY_DATA_ENVELOPE> lisItem = new List<ENCRYPTED_KEY_DATA_ENVELOPE>();
                List<string> lisOutFiles = new List<string>();

                string dir = Path.GetTempPath() + "CAShare\\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }


                foreach (var sourceFile in lisFiles)
                {
                    FileInfo fileInfo = new FileInfo(sourceFile);
                    string encFile = GetEncFile(dir, fileInfo, lisItem);

                    if (File.Exists(encFile))
                    {
                        File.Delete(encFile);
                    }

                    //加密密钥自动生成
                    string key = SM4KeyUtils.SM4KeyGenerator();
                    // The SM4 key encrypts the file directly. CAShare_DecryptFile calls
                    // SM4EncryptFile.DecryptFile with a key supplied by its caller.
                    result = sM4EncryptFile.EncryptFile(sourceFile, encFile, key);

                    if (!result)
                    {
                        break;
                    }

                    EncryptBean encryptBean = new EncryptBean();
                    encryptBean.Password = key;
                    encryptBean.EncryptionAlgorithm = "01"; //sm4

                    FileInfo fileInfoTemp = new FileInfo(encFile);
                    encryptBean.encryptFilePath = fileInfoTemp.FullName;

                    lisOutFiles.Add(encryptBean.encryptFilePath);

                    ENCRYPTED_KEY_DATA_ENVELOPE data = new ENCRYPTED_KEY_DATA_ENVELOPE();
                    data.SOURCE_FILE = fileInfo.Name;
                    data.ENCRYPTED_FILE = fileInfoTemp.Name;
                    data.ENCRYPTION_CERT_SN = ENCRYPTION_CERT_SN;
                    data.CA_ORG_CODE = CA_ORG_CODE;
                    data.ENCRYPTED_KEY_DATA_ENVELOPE_ID = Guid.NewGuid().ToString().Replace("-", "");
                    data.SYMMETRIC_KEY_ALGORITHM = encryptBean.EncryptionAlgorithm;
                    // The hex envelope form is shared with CAShare_EncryptFileCEB, while the other
                    // variants use EnvelopData.
                    string password = SM2Utils.EnvelopDataHex(sCert, key);
                    data.PUBLIC_KEY_ALGORITHM = "00";
                    data.ENCRYPTION_KEY = password;
                    data.AWAITING_ENCRYPTION_FILE_HASH = SM3Utils.ComputeSM3(sourceFile);

                    lisItem.Add(data);
                }

                if (result)
                {
                    //生成加密xml包
                    ENCRYPTED_KEY_ENVELOPE_XML envelopeXml = new ENCRYPTED_KEY_ENVELOPE_XML();
                    envelopeXml.ORG_CODE = ORG_CODE;
                    envelopeXml.ID_CARD_HASH = sIdCardHash;
                    envelopeXml.ENCRYPTION_USER_TYPE = sEncryptionUserType;
                    envelopeXml.TRADING_SYSTEM_CODE = sTradingSystemCode;
                    envelopeXml.ENCRYPTED_KEY_DATA_ENVELOPE_LIST = lisItem;

                    EnvelopBean envelopeBean1 = new EnvelopBean();
                    envelopeBean1.ORG_CODE = envelopeXml.ORG_CODE;
                    envelopeBean1.ENCRYPTION_USER_TYPE = envelopeXml.ENCRYPTION_USER_TYPE;
                    envelopeBean1.ID_CARD_HASH = envelopeXml.ID_CARD_HASH;

                    FileInfo fileInfo1 = new FileInfo(sZipFilePath);

                    //生成加密xml包
                    result = XMLUtils.MakeXmlEnvelope(lisOutFiles, envelopeBean1, envelopeXml, dir);
                    if (result)
                    {
                        //投标文件压缩 
                        result = FileUtils.CompressFiles(lisOutFiles, sZipFilePath);
                    }
                }

            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("CAShare_EncryptFileCEB:" + exp.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// CA数字证书和密钥共享机制文件加密
        /// </summary>
        /// <param name="sCert">投标人加密证书</param>
        /// <param name="ORG_CODE">投标人组织机构代码</param>
        /// <param name="ENCRYPTION_CERT_SN">投标人加密证书唯一标志</param>
        /// <param name="lisFiles">待加密文件列表</param>
        /// <param name="CA_ORG_CODE">CA机构信用代码</param>
        /// <param name="sIdCardHash">投标人身份证号的Hahs值</param>
        /// <param name="sEncryptionUserType">加密用户类型</param>
        /// <param name="sTradingSystemCode">交易系统代码</param>
        /// <param name="sZipFilePath">加密的数据存储路径名称</param>
        /// <param name="sBdbh">标段编号</param>
        /// <returns></returns>
        public bool CAShare_EncryptFileCEB(string sCert, string ORG_CODE, string ENCRYPTION_CERT_SN, List<string> lisFiles, string CA_ORG_CODE, string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath, string sBdbh,string sExtEncryptedMode="",List<string> lisNotBidderCAEncryptionCert=null)
        {
            // Same checks and SZT rule as CAShare_EncryptFileCEBOld, with these differences. It
            // deletes any existing zip first and records both source and encrypted SM3 hashes. The
            // header also carries EXT_ENCRYPTION_MODE and a certificate-id list, and the envelope
            // is written with ENCRYPTED_KEY_ENVELOPE_XMLNew and MakeXmlEnvelopeNew.
            // sExtEncryptedMode defaults to empty and lisNotBidderCAEncryptionCert to null.
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("CAShare_EncryptFileCEBNew");
                if (string.IsNullOrEmpty(sCert))
                {
                    LogHelper.ShowMsg("sCert为空");
                    return result;
                }
                if (string.IsNullOrEmpty(CA_ORG_CODE))
                {
                    LogHelper.ShowMsg("CA_ORG_CODE为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sIdCardHash))
                {
                    LogHelper.ShowMsg("sIdCardHash为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sEncryptionUserType))
                {
                    LogHelper.ShowMsg("sEncryptionUserType为空");
                    return result;
                }
                if (string.IsNullOrEmpty(sTradingSystemCode))
                {
                    LogHelper.ShowMsg("sTradingSystemCode为空");
                    return result;
                }

                if (string.IsNullOrEmpty(ORG_CODE))
                {
                    LogHelper.ShowMsg("sCert=" + sCert);
                    LogHelper.ShowMsg("ORG_CODE为空");
                    return result;
                }
                if (string.IsNullOrEmpty(ENCRYPTION_CERT_SN))
                {
                    LogHelper.ShowMsg("sCert=" + sCert);
                    LogHelper.ShowMsg("ENCRYPTION_CERT_SN为空");
                    return result;
                }

                if (!X509Helper.IsSm2Cert(sCert))
                {
                    errMsg = "非SM2证书";
                    LogHelper.ShowMsg("非SM2证书");
                    return result;
                }


                //以SZT开头的sIdCardHash带标段编号的SM3，校验后取SZT之后的64位
                if (sIdCardHash.Substring(0, 3).ToUpper() == "SZT")
                {
                    string bdbhHash = SM3Utils.ComputeStringSM3(sBdbh).ToUpper();
                    if (!sIdCardHash.ToUpper().Contains(bdbhHash))
                    {
                        errMsg = "标段编号不对";
                        LogHelper.ShowMsg("sIdCardHash=" + sIdCardHash);
                        LogHelper.ShowMsg("sBdbh=" + sBdbh);
                        LogHelper.ShowMsg("标段编号不对");
                        return result;
                    }
                    sIdCardHash = sIdCardHash.Substring(3, 64);
                }

                // Removed before any work, so a run that fails later leaves no earlier zip at
                // sZipFilePath.
                if (File.Exists(sZipFilePath))
                {
                    File.Delete(sZipFilePath);
                }

                SM4EncryptFile sM4EncryptFile = new SM4EncryptFile();

                List<ENCRYPTED_KEY_DATA_ENVELOPE> lisItem = new List<ENCRYPTED_KEY_DATA_ENVELOPE>();
                List<string> lisOutFiles = new List<string>();

                string dir = Path.GetTempPath() + "CAShare\\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }


                foreach (var sourceFile in lisFiles)
                {
                    FileInfo fileInfo = new FileInfo(sourceFile);
                    string encFile = GetEncFile(dir, fileInfo, lisItem);

                    if (File.Exists(encFile))
                    {
                        File.Delete(encFile);
                    }

                    //加密密钥自动生成
                    string key = SM4KeyUtils.SM4KeyGenerator();
                    // Plain SM4EncryptFile output, as in the older CEB variant; a false result
                    // stops the loop.
                    result = sM4EncryptFile.EncryptFile(sourceFile, encFile, key);

                    if (!result)
                    {
                        break;
                    }

                    EncryptBean encryptBean = new EncryptBean();
                    encryptBean.Password = key;
                    encryptBean.EncryptionAlgorithm = "01"; //sm4

                    FileInfo fileInfoTemp = new FileInfo(encFile);
                    encryptBean.encryptFilePath = fileInfoTemp.FullName;

                    lisOutFiles.Add(encryptBean.encryptFilePath);

                    ENCRYPTED_KEY_DATA_ENVELOPE data = new ENCRYPTED_KEY_DATA_ENVELOPE();

                    data.SYMMETRIC_KEY_ALGORITHM = encryptBean.EncryptionAlgorithm;
                    data.ENCRYPTED_KEY_DATA_ENVELOPE_ID = Guid.NewGuid().ToString().Replace("-", "");
                    string password = SM2Utils.EnvelopDataHex(sCert, key);
                    data.ENCRYPTION_KEY = password;                    
                    // Left empty in each entry; extra certificates appear only as ids in the
                    // header list.
                    data.EXT_ENCRYPTION_KEY ="";
                    //SOURCE_FILE（原文件名）  SOURCE_FILE_HASH（原文件hash）  ENCRYPTED_FILE（加密文件名）  ENCRYPTED_FILE_HASH（加密文件hash）
                    data.SOURCE_FILE = fileInfo.Name;
                    // The old single hash is cleared in favour of SOURCE_FILE_HASH, the SM3 of the
                    // unencrypted input.
                    data.AWAITING_ENCRYPTION_FILE_HASH = null;
                    data.SOURCE_FILE_HASH =SM3Utils.ComputeSM3(sourceFile);
                    data.ENCRYPTED_FILE = fileInfoTemp.Name;
                    // Computed after SM4EncryptFile has finished, so it covers the final .enc
                    // bytes that go into the zip.
                    data.ENCRYPTED_FILE_HASH = SM3Utils.ComputeSM3(encFile);                  

                    data.CA_ORG_CODE = CA_ORG_CODE;
                    data.ENCRYPTION_CERT_SN = ENCRYPTION_CERT_SN;
                    data.PUBLIC_KEY_ALGORITHM = "00";

                    lisItem.Add(data);
                }

                if (result)
                {
                    //生成加密xml包
                    ENCRYPTED_KEY_ENVELOPE_XMLNew envelopeXml = new ENCRYPTED_KEY_ENVELOPE_XMLNew();
                    envelopeXml.ORG_CODE = ORG_CODE;
                    envelopeXml.ID_CARD_HASH = sIdCardHash;
                    envelopeXml.ENCRYPTION_USER_TYPE = sEncryptionUserType;
                    envelopeXml.TRADING_SYSTEM_CODE = sTradingSystemCode;
                    envelopeXml.ENCRYPTED_KEY_DATA_ENVELOPE_LIST = lisItem;
                    // Passed through as given, empty when the caller omits it.
                    envelopeXml.EXT_ENCRYPTION_MODE = sExtEncryptedMode;
                    //EXT_ENCRYPTION_MODE（扩展加密标志） EXT_ENCRYPTION_CERT_SN_LIST（非投标人CA证书的唯一标识列表）
                    
                    envelopeXml.EXT_ENCRYPTION_CERT_SN_LIST = lisNotBidderCAEncryptionCert;
                    // A null list is replaced with an empty one before the envelope is written.
                    if (lisNotBidderCAEncryptionCert==null)
                    {
                        envelopeXml.EXT_ENCRYPTION_CERT_SN_LIST =new List<string>();
                    }
                    EnvelopBean envelopeBean1 = new EnvelopBean();
                    envelopeBean1.ORG_CODE = envelopeXml.ORG_CODE;
                    envelopeBean1.ENCRYPTION_USER_TYPE = envelopeXml.ENCRYPTION_USER_TYPE;
                    envelopeBean1.ID_CARD_HASH = envelopeXml.ID_CARD_HASH;

                    FileInfo fileInfo1 = new FileInfo(sZipFilePath);

                    //生成加密xml包
                    result = XMLUtils.MakeXmlEnvelopeNew(lisOutFiles, envelopeBean1, envelopeXml, dir);
                    // Same compression step as the other variants, run only if the new-format XML
                    // was written.
                    if (result)
                    {
                        //投标文件压缩 
                        result = FileUtils.CompressFiles(lisOutFiles, sZipFilePath);
                    }
                }

            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("CAShare_EncryptFileCEB:" + exp.StackTrace);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// CA数字证书和密钥共享机制文件加密2
        /// </summary>
        /// <param name="sCert">投标人加密证书</param>
        /// <param name="lisFiles">待加密文件列表</param>
        /// <param name="sIdCardHash">投标人身份证号的Hahs值</param>
        /// <param name="sEncryptionUserType">加密用户类型</param>
        /// <param name="sTradingSystemCode">交易系统代码</param>
        /// <param name="sZipFilePath">加密的数据存储路径名称</param>
        /// <returns></returns>
        public bool CAShare_EncryptFile2(string sCert, List<string> lisFiles, string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath)
        {
            // Needs only the certificate, the files and three header strings. ORG_CODE is
            // extracted by regex type 144 from pathReg's rules, the certificate serial number
            // serves as ENCRYPTION_CERT_SN, and CA_ORG_CODE is a fixed literal. Files are plain
            // SM4 output with keys enveloped by EnvelopData.
            errMsg = "";
            bool result = false;
            try
            {
                string org_code = "";
                string encryptionCertSn = "";
                string ca_org_code = "010001";

                if (string.IsNullOrEmpty(sCert))
                {
                    return result;
                }

                //从证书解析组织机构代码和证书序列号
                org_code = TORNEZA_GetCertInfo(sCert, 144);
                encryptionCertSn = TORNEZA_GetCertInfo(sCert, 2);

                if (string.IsNullOrEmpty(org_code) || string.IsNullOrEmpty(encryptionCertSn) || string.IsNullOrEmpty(ca_org_code))
                {
                    LogHelper.ShowMsg("ORG_CODE为空");
                    LogHelper.ShowMsg("ENCRYPTION_CERT_SN为空");
                    LogHelper.ShowMsg("CA_ORG_CODE为空");
                    return result;
                }

                SM4EncryptFile sM4EncryptFile = new SM4EncryptFile();

                List<ENCRYPTED_KEY_DATA_ENVELOPE> lisItem = new List<ENCRYPTED_KEY_DATA_ENVELOPE>();
                List<string> lisOutFiles = new List<string>();

                string dir = Path.GetTempPath() + "CAShare\\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }


                foreach (var sourceFile in lisFiles)
                {
                    FileInfo fileInfo = new FileInfo(sourceFile);
                    string encFile = GetEncFile(dir, fileInfo, lisItem);

                    if (File.Exists(encFile))
                    {
                        File.Delete(encFile);
                    }

                    //加密密钥自动生成
                    string key = SM4KeyUtils.SM4KeyGenerator();
                    result = sM4EncryptFile.EncryptFile(sourceFile, encFile, key);

                    if (!result)
                    {
                        break;
                    }

                    EncryptBean encryptBean = new EncryptBean();
                    encryptBean.Password = key;
                    encryptBean.EncryptionAlgorithm = "01"; //sm4

                    FileInfo fileInfoTemp = new FileInfo(encFile);
                    encryptBean.encryptFilePath = fileInfoTemp.FullName;

                    lisOutFiles.Add(encryptBean.encryptFilePath);

                    ENCRYPTED_KEY_DATA_ENVELOPE data = new ENCRYPTED_KEY_DATA_ENVELOPE();
                    data.SOURCE_FILE = fileInfo.Name;
                    data.ENCRYPTED_FILE = fileInfoTemp.Name;
                    data.ENCRYPTION_CERT_SN = encryptionCertSn;
                    data.CA_ORG_CODE = ca_org_code;
                    data.ENCRYPTED_KEY_DATA_ENVELOPE_ID = Guid.NewGuid().ToString().Replace("-", "");
                    data.SYMMETRIC_KEY_ALGORITHM = encryptBean.EncryptionAlgorithm;
                    string password = SM2Utils.EnvelopData(sCert, key);
                    data.PUBLIC_KEY_ALGORITHM = "00";
                    data.ENCRYPTION_KEY = password;
                    data.AWAITING_ENCRYPTION_FILE_HASH = SM3Utils.ComputeSM3(sourceFile);

                    lisItem.Add(data);
                }

                if (result)
                {
                    //生成加密xml包
                    ENCRYPTED_KEY_ENVELOPE_XML envelopeXml = new ENCRYPTED_KEY_ENVELOPE_XML();
                    envelopeXml.ORG_CODE = org_code;
                    envelopeXml.ID_CARD_HASH = sIdCardHash;
                    envelopeXml.ENCRYPTION_USER_TYPE = sEncryptionUserType;
                    envelopeXml.TRADING_SYSTEM_CODE = sTradingSystemCode;
                    envelopeXml.ENCRYPTED_KEY_DATA_ENVELOPE_LIST = lisItem;

                    EnvelopBean envelopeBean1 = new EnvelopBean();
                    envelopeBean1.ORG_CODE = envelopeXml.ORG_CODE;
                    envelopeBean1.ENCRYPTION_USER_TYPE = envelopeXml.ENCRYPTION_USER_TYPE;
                    envelopeBean1.ID_CARD_HASH = envelopeXml.ID_CARD_HASH;

                    FileInfo fileInfo1 = new FileInfo(sZipFilePath);

                    //生成加密xml包
                    result = XMLUtils.MakeXmlEnvelope(lisOutFiles, envelopeBean1, envelopeXml, dir);
                    if (result)
                    {
                        //投标文件压缩 
                        result = FileUtils.CompressFiles(lisOutFiles, sZipFilePath);
                    }
                }

            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("CAShare_EncryptFile:" + exp.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 加密文件路径：包内已有同名加密文件时依次加(1)、(2)…
        /// </summary>
        private static string GetEncFile(string dir, FileInfo fileInfo, List<ENCRYPTED_KEY_DATA_ENVELOPE> lisItem)
        {
            // Starts with name.enc. While an entry already in lisItem has that encrypted name,
            // ignoring case, it tries name(1).ext.enc, name(2).ext.enc and so on, e.g. a third
            // Bid.PDF becomes Bid(2).PDF.enc. Only entries already recorded count; files on disk
            // are not checked, and callers delete them.
            string outFile = dir + fileInfo.Name + ".enc";
            int iSeq = 1;
            while (lisItem.Any(u => string.Equals(u.ENCRYPTED_FILE, Path.GetFileName(outFile), StringComparison.OrdinalIgnoreCase)))
            {
                // iSeq counts up from 1 within one call, and each candidate is rebuilt from the
                // original name rather than the previous candidate.
                outFile = dir + Path.GetFileNameWithoutExtension(fileInfo.Name) + "(" + iSeq++ + ")" + fileInfo.Extension + ".enc";
            }
            return outFile;
        }

        /// <summary>
        /// CA数字证书和密钥共享机制文件解密
        /// </summary>
        /// <param name="sSessionKey"></param>
        /// <param name="sSrcFileName"></param>
        /// <param name="sDstFileName"></param>
        /// <returns></returns>
        public bool CAShare_DecryptFile(string sSessionKey, string sSrcFileName, string sDstFileName)
        {
            // Decrypts one file with a caller-supplied SM4 key through SM4EncryptFile.DecryptFile.
            // All three arguments must be non-empty, and errMsg names the destination if several
            // are empty.
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("CAShare_DecryptFile");
                if (string.IsNullOrEmpty(sSessionKey))
                {
                    errMsg = "对称密钥为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待解密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "解密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName) || string.IsNullOrEmpty(sSessionKey))
                {
                    return result;
                }
                result = SM4EncryptFile.DecryptFile(sSrcFileName, sDstFileName, sSessionKey);

            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("CAShare_DecryptFile:" + exp.StackTrace);
            }
            return result;
        }
        #endregion

        //本地文件加密
        public bool TORNEZA_EncryptFile2(string sSrcFileName, string sDstFileName)
        {
            // Writes a self-contained encrypted file. The layout is a 4-byte mark, the 4-byte
            // length of the wrapped key, the key bytes, the mark twice more, then for each 80 KiB
            // slice of the source a 4-byte ciphertext length and the SM4 ciphertext. Integers use
            // BitConverter's machine order. The key is a fresh 16-character GUID prefix; its
            // Base64 form is encrypted to the key's encryption certificate with EncStr.
            // TORNEZA_DecryptFile2 reads the layout back.
            errMsg = "";
            bool result = false;
            try
            {
                LogHelper.ShowMsg("TORNEZA_EncryptFile2");

                LogHelper.ShowMsg("sSrcFileName="+sSrcFileName);
                LogHelper.ShowMsg("sDstFileName=" + sDstFileName);
                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待加密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "加密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName))
                {
                    LogHelper.ShowMsg(errMsg);
                    return result;
                }

                // Also reloads keyEntity; an empty certificate, from no key, no CA match or no
                // KeyUsage 2 certificate, stops before any file is touched.
                string cert = TORNEZA_GetCert(1);

                if (string.IsNullOrEmpty(cert))
                {
                    errMsg = "获取加密正式失败!";
                    LogHelper.ShowMsg(errMsg);
                    return result;
                }

                // Cleared before writing, so the OpenOrCreate stream below starts on an empty
                // file.
                if (File.Exists(sDstFileName))
                {
                    File.Delete(sDstFileName);
                }

                // Written three times in the header and checked at the same positions by
                // TORNEZA_DecryptFile2.
                int mark= 827606834;
                byte[] bytes = BitConverter.GetBytes(mark);

                string pKey = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
                // The SM4 key is these 16 bytes. For hex characters, Encoding.Default gives the
                // same bytes as the UTF-8 that TORNEZA_DecryptFile2 uses.
                byte[] pKeyBytes = System.Text.Encoding.Default.GetBytes(pKey);

                // The wrapped key carries Base64 text, which TORNEZA_DecryptFile2 recognises and
                // decodes back to the 16 characters.
                pKey = Base64Utility.EncodeBase64("utf-8", pKey);
                string encKey = CryptoHelper.EncStr(pKey, cert);
                // The EncStr output is Base64, so it is stored as raw bytes; the decryptor
                // re-encodes them before decrypting.
                byte[] keyBytes = Convert.FromBase64String(encKey);
                byte[] keyBytes1 = BitConverter.GetBytes(keyBytes.Length);

                // Each slice holds 81,920 bytes, e.g. a 200,000-byte file gives slices of 81,920,
                // 81,920 and 36,160 bytes.
                int block = 80 * 1024;

                using (var writer = new FileStream(sDstFileName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // Header order matters: mark, key length, key, mark, mark is exactly what
                    // TORNEZA_DecryptFile2 validates.
                    writer.Write(bytes, 0, bytes.Length);//加密标识
                    writer.Write(keyBytes1, 0, keyBytes1.Length);//秘钥长度
                    writer.Write(keyBytes, 0, keyBytes.Length);//秘钥
                    writer.Write(bytes, 0, bytes.Length);//值
                    writer.Write(bytes, 0, bytes.Length);//值


                    // FileShare.None keeps other writers away from the source while it is read.
                    using (FileStream fs = new FileStream(sSrcFileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        int len = (int)fs.Length;
                        int num = 0;
                        while (num < len)
                        {
                            int buffLen = block;
                            // Only the final slice is shorter than a block.
                            if (len - num < block)
                            {
                                buffLen = len - num;
                            }
                            byte[] buffer = new byte[buffLen];
                            fs.Read(buffer, 0, buffer.Length);

                            // Each slice is encrypted on its own with the same key and
                            // SMCrypto.ivBytes, so chunks can be decrypted one at a time.
                            byte[] encryptedChunk = SMCrypto.Sm4Encrypt(buffer, pKeyBytes, SMCrypto.ivBytes);

                            // The length prefix lets the reader find each chunk's end without
                            // knowing the cipher's output size.
                            byte[] encryptedChunkLen = BitConverter.GetBytes(encryptedChunk.Length);

                            writer.Write(encryptedChunkLen, 0, encryptedChunkLen.Length);

                            writer.Write(encryptedChunk, 0, encryptedChunk.Length);

                            // Advances by a whole block even after the short last slice, which
                            // just moves num past len and ends the loop.
                            num += block;
                        }
                    }
                }

                result = true;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_EncryptFile2:" + exp.StackTrace);
            }
            return result;
        }

       
        /// <summary>
        /// Reverses TORNEZA_EncryptFile2. It checks the first mark and the key length, which must
        /// not exceed the remaining bytes, and then the two following marks. The key is recovered
        /// through TORNEZA_DecryptData, and length-prefixed chunks are read until the payload after
        /// the header is used up, each SM4-decrypted into sDstFileName. Any mismatch returns false
        /// with a format message.
        /// </summary>
        public bool TORNEZA_DecryptFile2(string sSrcFileName, string sDstFileName)
        {
            errMsg = "";
            bool result = false;
            FileStream fs = null;
            BinaryReader br = null;
            try
            {
                LogHelper.ShowMsg("TORNEZA_DecryptFile2");
                if (string.IsNullOrEmpty(sSrcFileName))
                {
                    errMsg = "待解密文件路径为空!";
                }
                if (string.IsNullOrEmpty(sDstFileName))
                {
                    errMsg = "解密后的文件存储路径为空!";
                }
                if (string.IsNullOrEmpty(sSrcFileName) || string.IsNullOrEmpty(sDstFileName))
                {
                    LogHelper.ShowMsg(errMsg);
                    return result;
                }
                // An existing destination is removed before the source is checked, so it is gone
                // even when the source turns out invalid.
                if (File.Exists(sDstFileName))
                {
                    File.Delete(sDstFileName);
                }

                int mark = 827606834;
                fs = System.IO.File.OpenRead(sSrcFileName);
                br = new BinaryReader(fs);
                int intlen = 4;

                //参数
                int num;
                byte[] bytes = new byte[intlen];

                // The same 4-byte buffer is reused for each integer field in the header and for
                // every chunk length.
                br.Read(bytes, 0, intlen);
                num = BitConverter.ToInt32(bytes, 0); ;
                if (num != mark)
                {
                    errMsg="文件格式错误";
                    LogHelper.ShowMsg(errMsg);
                    return result;
                }

                //获取key长度
                br.Read(bytes, 0, intlen);
                int keylong = BitConverter.ToInt32(bytes, 0); ;
                // Bounds the key length by the bytes left, so a corrupt length cannot make the
                // reader allocate more than the file holds.
                if (keylong < 0 || keylong > fs.Length - fs.Position)
                {
                    errMsg = "文件格式错误";
                    LogHelper.ShowMsg(errMsg);
                    return result;
                }

                byte[] keyBytes = new byte[keylong];
                br.Read(keyBytes, 0, keylong);
                // Turns the stored bytes back into the Base64 text that EncStr produced during
                // encryption.
                string strTemp = System.Convert.ToBase64String(keyBytes);

                br.Read(bytes, 0, intlen);
                num = BitConverter.ToInt32(bytes, 0); ;
                if (num != mark)
                {
                    errMsg = "文件格式错误";
                    LogHelper.ShowMsg(errMsg);
                    return result;
                }


                br.Read(bytes, 0, intlen);
                num = BitConverter.ToInt32(bytes, 0); ;
                if (num != mark)
                {
                    errMsg = "文件格式错误";
                    LogHelper.ShowMsg(errMsg);
                    return result;
                }

                // Decrypts through the key via TORNEZA_DecryptData, which reloads keyEntity,
                // passes an empty PIN and clears errMsg. A failure message it sets is replaced by
                // the one below.
                string pKey = TORNEZA_DecryptData(strTemp);

                if (string.IsNullOrEmpty(pKey))
                {
                    errMsg = "解密密钥失败";
                    LogHelper.ShowMsg(errMsg);
                    return result;
                }

                // Removes the Base64 layer added at encryption; a key that does not look like
                // Base64 is used unchanged.
                if (Base64Utility.IsBase64(pKey))
                {
                    pKey = Base64Utility.DecodeBase64("utf-8", pKey);
                }
                byte[] pKeyBytes = Encoding.UTF8.GetBytes(pKey);

                long fileSize = fs.Length;

                // Payload size after the 16 header bytes and the key, e.g. a 1,000-byte file with
                // a 256-byte key leaves 1000 - 16 - 256 = 728 bytes of length-prefixed chunks.
                long bigInt = fileSize - intlen - intlen - keylong - intlen - intlen;
                int num1 = 0;
                int num2 = 0;


                using (FileStream fs1 = new FileStream(sDstFileName, FileMode.Create, FileAccess.Write))
                {
                    while (num1 < bigInt)//当读取字符串的长度小于剩余文件长度时，循环。
                    {
                        br.Read(bytes, 0, intlen);
                        num2 = BitConverter.ToInt32(bytes, 0);
                        // Each chunk length gets the same bounds check as the key length.
                        if (num2 < 0 || num2 > fs.Length - fs.Position)
                        {
                            errMsg = "文件格式错误";
                            LogHelper.ShowMsg(errMsg);
                            return result;
                        }

                        byte[] buffer = new byte[num2];
                        br.Read(buffer, 0, num2);

                        byte[] decryptedChunk = SMCrypto.Sm4Decrypt(buffer, pKeyBytes);

                        fs1.Write(decryptedChunk, 0, decryptedChunk.Length);
                        // num1 counts prefix and chunk bytes consumed, so a well-formed file ends
                        // the loop exactly at its end.
                        num1 = num1 + intlen + num2;
                    }
                }
                result = true;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_DecryptFile2:" + exp.StackTrace);
            }
            finally
            {
                // Closes the reader and the source stream on every path, early returns included;
                // the output stream is closed by its using block.
                if (br != null)
                {
                    br.Close();
                    br = null;
                }
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
            return result;
        }

    }
}
