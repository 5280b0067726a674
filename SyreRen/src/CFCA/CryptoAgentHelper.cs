/*
 * Requests and installs certificates through a COM cryptography control, and builds SM2 PKCS#10
 * requests by hand through an SKF USB-key library loaded at run time. PKCS10Requisition drives the
 * control with the key settings held in the properties and records the container the control used.
 * InstallCert later reads those same properties and that container to import the issued
 * certificates. The two GetSM2GMP104SKF overloads walk the SKF chain from device to container,
 * generate an SM2 key pair, assemble the request body with BouncyCastle, have the key hash and
 * sign it, and return Base64 DER. Each public method sets code to "200" only on success.
 */
using MitaVo;
using SyreRen.Log;
using SyreRen.Reg;
using SyreRen.SKF;
using NotHostingDLLHandler = SyreRen.USB.NotHostingDLLHandler;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SyreRen.CFCA
{
    /// <summary>
    /// Wraps the CFCA CryptoKit COM control and the SKF USB-key interface. PKCS10Requisition and
    /// GetSM2GMP104SKF store the container name in containerName, and InstallCert later needs that
    /// same value, so one instance should be used across request and install.
    /// </summary>
    public class CryptoAgentHelper
    {

        /// <summary>
        /// 获取控件版本
        /// </summary>
        /// <returns></returns>
        public RetEntity<string> CFCA_GetVersion()
        {
            // Two cases leave the result without code "200" and without data: a control older than
            // the minimum, and any exception. msg is never set in this method, so callers cannot
            // tell these cases apart from the result.
            var re = new RetEntity<string>();

            try
            {
                Type tpObj = Type.GetTypeFromCLSID(new Guid("71BB5253-EF2B-4C5B-85FF-1FD6A03C29A6"));
                // A new COM object is created on each call, and nothing is cached between methods.
                var obj = new CryptoKitLib.CryptoAgent();
                string ver = obj.CFCA_GetVersion();
                string vCur = ver;
                string vNew = "3.2.3.0";
                // CheckVer returns true when the installed control is older than the required
                // version, so the negation means "new enough". If either string cannot be parsed,
                // CheckVer also returns false, and the version is accepted.
                if (!CheckVer(vCur, vNew))
                {
                    re.code = "200";
                    re.data = ver;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and then swallowed, so the caller only sees the empty
                // result.
                LogHelper.WriteLog("CFCA_GetVersion=" + ex.Message, ex);
            }

            return re;
        }

        private string RemoveLetters(string input)
        {
            return System.Text.RegularExpressions.Regex.Replace(input, "[A-Za-z]", "").Replace(", ", ".");
        }

        /// <summary>
        /// True only when both strings parse and vCur is strictly lower than vNew. Equal versions
        /// give false.
        /// </summary>
        private bool CheckVer(string vCur, string vNew)
        {
            // Starts as false, so every failure reads as "not older". That includes a parse
            // failure and an exception from RemoveLetters.
            bool re = false;

            try
            {
                LogHelper.WriteLog("vCur=" + vCur);
                LogHelper.WriteLog("vNew=" + vNew);
                // These instances are only placeholders, because TryParse assigns both out
                // parameters whatever it returns.
                Version VCurVer = new Version();
                Version VNewVer = new Version();
                // Version needs two to four numeric parts. A bare "3" or a five-part "3.2.3.0.1"
                // fails to parse, and the result stays false.
                if (Version.TryParse(RemoveLetters(vCur), out VCurVer) && Version.TryParse(RemoveLetters(vNew), out VNewVer))
                {
                    if (VCurVer < VNewVer)//如果旧版本小于版本1
                    {
                        re = true;
                    }
                }
                LogHelper.WriteLog("CheckVer=" + re.ToString());
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
            }

            return re;
        }

        /// <summary>
        /// These settings are passed unchanged to the control. They must be set before
        /// PKCS10Requisition, and InstallCert must see the same values, since it sets the CSP and
        /// key algorithm again on a fresh control instance.
        /// </summary>
        public string keyAlg { get; set; } = "RSA";              //密钥类型
        /// <summary>
        /// The digest is only compared with "SHA1", and only when keyAlg is "RSA".
        /// PKCS10Requisition shows which request call each case reaches.
        /// </summary>
        public string digestAlg { get; set; } = "SHA1";          //摘要算法
        /// <summary>
        /// Passed unchanged to the request calls. In InstallCert the value 1 selects the sign-only
        /// import. Every other value, including 0 and 3, takes the path that imports the signing
        /// certificate and then an optional encryption certificate.
        /// </summary>
        public int certType { get; set; } = 2;                   //证书类型(0:CA证书;1:认证证书(签名证书);2:认证证书和加密证书;3:加密证书)
        /// <summary>
        /// Zero by default. It goes unchanged to CFCA_SetCSPInfo in both PKCS10Requisition and
        /// InstallCert, and no range is checked here.
        /// </summary>
        public int keyLength { get; set; } = 0;                  //密钥长度
        /// <summary>
        /// Empty by default. One exact provider name also triggers the empty-container cleanup at
        /// the start of PKCS10Requisition.
        /// </summary>
        public string cspName { get; set; } = "";                //csp名称
        /// <summary>
        /// A public field rather than a property. Only PKCS10Requisition reads it, while the SKF
        /// overloads use their own subject strings.
        /// </summary>
        public string subjectDN = "CN=certRequisition,O=CFCA TEST CA,C=CN";    //客户端subjectDN
        /// <summary>
        /// Both GetSM2GMP104SKF overloads write this name before touching the device, and
        /// PKCS10Requisition writes it after a successful request. InstallCert refuses to import
        /// while it is empty. Any later request call on the same instance replaces an earlier name.
        /// </summary>
        public string containerName { get; set; } = "";          //密钥容器名称

        /// <summary>
        /// P10申请
        /// </summary>
        /// <returns></returns>
        public RetEntity<string> PKCS10Requisition()
        {
            // On every early return, msg holds the control's last error description and code stays
            // unset.
            RetEntity<string> re = new RetEntity<string>();
            try
            {
                // The control is only used when its CLSID is registered under the 32-bit view of
                // the registry. If it is missing there, the install-error message is returned
                // without trying to create the object.
                bool isControlRegistered = RegistryHelper.ClassesRootIsExsit(@"WOW6432Node\CLSID\{71BB5253-EF2B-4C5B-85FF-1FD6A03C29A6}");
                if (isControlRegistered)
                {
                    Type tpObj = Type.GetTypeFromCLSID(new Guid("71BB5253-EF2B-4C5B-85FF-1FD6A03C29A6"));
                    var obj = new CryptoKitLib.CryptoAgent();

                    // Empty containers are cleared for this one CSP before a new request, so that
                    // a new container is not mixed up with leftovers.
                    if (cspName == "CIDC Cryptographic Service Provider For CFCA v1.0")
                    {
                        DllHelper.HD_ClearEmptyContainer();
                    }

                    // keyAlg and subjectDN are read once into locals. The log below uses the
                    // property values, which are the same at this point.
                    string sKeyAlg = keyAlg;
                    string sSubjectDN = subjectDN;
                    //设置CSP信息
                    bool bRet = obj.CFCA_SetCSPInfo(keyLength, cspName);
                    if (!bRet)
                    {
                        string err = obj.GetLastErrorDesc();
                        re.msg = err;
                        return re;
                    }
                    //设置密钥算法
                    bRet = obj.CFCA_SetKeyAlgorithm(sKeyAlg);
                    if (!bRet)
                    {
                        string err = obj.GetLastErrorDesc();
                        re.msg = err;
                        return re;
                    }

                    // These settings are gathered only for the log line and serialized with
                    // Json.NET. The containerName logged here is still the value from before this
                    // request, because it is replaced only after success.
                    Hashtable info = new Hashtable();
                    info.Add("keyAlg", keyAlg);
                    info.Add("digestAlg", digestAlg);
                    info.Add("certType", certType);
                    info.Add("keyLength", keyLength);
                    info.Add("cspName", cspName);
                    info.Add("containerName", containerName);
                    info.Add("subjectDN", sSubjectDN);

                    LogHelper.WriteLog("PKCS10Requisition=" + Newtonsoft.Json.JsonConvert.SerializeObject(info));
                    string p10Request = "";
                    // Only RSA requests look at digestAlg. For any other keyAlg, such as "SM2",
                    // the plain request call is used and the digest setting is ignored.
                    if (sKeyAlg == "RSA")
                    {
                        // For RSA, any digest other than "SHA1" goes to the MD5 request call. No
                        // other digest names are told apart.
                        if (digestAlg != "SHA1")
                        {
                            p10Request = obj.CFCA_PKCS10CertRequisitionwithMD5(sSubjectDN, certType, 0);
                        }
                        else
                        {
                            p10Request = obj.CFCA_PKCS10CertRequisition(sSubjectDN, certType, 0);
                        }
                    }
                    else
                    {
                        p10Request = obj.CFCA_PKCS10CertRequisition(sSubjectDN, certType, 0);
                    }

                    // An empty string from the control marks failure, and the reason is then read
                    // from GetLastErrorDesc.
                    if (p10Request == "")
                    {
                        string err = obj.GetLastErrorDesc();
                        re.msg = err;
                        return re;
                    }

                    string p10 = p10Request;
                    // The control reports the container it used only after the request succeeds.
                    // InstallCert must import into exactly this container, where the private key
                    // lives.
                    containerName = obj.CFCA_GetContainer();
                    // An empty container name counts as failure even though a request was
                    // produced. This way no request is handed out without a container that
                    // InstallCert can import into.
                    if (containerName == "")
                    {
                        string err = obj.GetLastErrorDesc();
                        re.msg = err;
                        return re;
                    }

                    // On success the request text is returned exactly as the control produced it.
                    re.code = "200";
                    re.data = p10;
                }
                else
                {
                    // The same install message is used when the registry check fails and, below,
                    // when COM creation throws the class-factory error.
                    re.msg = @"CFCA控件cry安装异常，请关闭当前应用，重新安装，或联系客服处理，客服QQ：4000000000！"; ;
                    return re;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Exception=" + ex.Message, ex);
                // This matches the COM class-factory error text that the Chinese-language runtime
                // gives when the control is not registered, and replaces it with the install
                // message.
                if (ex.Message.IndexOf("检索 COM 类工厂中 CLSID") > -1)
                {
                    re.msg = @"CFCA控件cry安装异常，请关闭当前应用，重新安装，或联系客服处理，客服QQ：4000000000！";
                }
                else
                {
                    // Any other exception text is passed to the caller unchanged.
                    re.msg = ex.Message;
                }
            }

            return re;
        }

        /// <summary>
        /// 导入证书
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public RetEntity<string> InstallCert(MitaVo.CFCAEntity entity)
        {
            // The three strings from the entity are passed to the control as given. An empty
            // EncryptionCert skips the encryption import, and EncryptionPrivateKey is used only by
            // that import.
            string sSignatureCert = entity.SignatureCert;
            string sEncryptionCert = entity.EncryptionCert;
            string sEncryptionPrivateKey = entity.EncryptionPrivateKey;

            RetEntity<string> re = new RetEntity<string>();
            try
            {
                // Unlike PKCS10Requisition, this method does no registry pre-check. If the control
                // is missing, creation throws and its raw message is returned.
                Type tpObj = Type.GetTypeFromCLSID(new Guid("71BB5253-EF2B-4C5B-85FF-1FD6A03C29A6"));
                var obj = new CryptoKitLib.CryptoAgent();

                string sKeyAlg = keyAlg;
                //设置密钥算法
                bool bRet = obj.CFCA_SetKeyAlgorithm(sKeyAlg);
                if (!bRet)
                {
                    string err = obj.GetLastErrorDesc();
                    re.msg = err;
                    return re;
                }

                // The algorithm is set before the CSP here, the reverse of the request path. Both
                // come from the instance properties, so they must not have changed since the
                // request.
                bRet = obj.CFCA_SetCSPInfo(keyLength, cspName);
                if (!bRet)
                {
                    string err = obj.GetLastErrorDesc();
                    re.msg = err;
                    return re;
                }

                // This check runs after the control has been configured. containerName stays empty
                // until a request method has filled it or a caller has set it directly.
                if (containerName == "")
                {
                    re.msg = "密钥容器名称内容为空";
                    return re;
                }


                bRet = false;
                // Certificate type 1 imports only the signing certificate. Any other type imports
                // the signing certificate and then, if one was supplied, the encryption
                // certificate with its wrapped private key.
                if (certType == 1)
                {
                    //导入签名证书
                    bRet = obj.CFCA_ImportSignCert(1, sSignatureCert, containerName);
                    if (!bRet)
                    {
                        string err = obj.GetLastErrorDesc();
                        re.msg = err;
                        return re;
                    }

                    // Success for sign-only. Nothing else is imported, even when EncryptionCert is
                    // filled.
                    re.code = "200";
                }
                else
                {
                    //导入签名证书
                    bRet = obj.CFCA_ImportSignCert(2, sSignatureCert, containerName);
                    if (!bRet)
                    {
                        string err = obj.GetLastErrorDesc();
                        re.msg = err;
                        return re;
                    }
                    //导入加密证书
                    if (sEncryptionCert != "")
                    {
                        // The encryption import uses the same container as the signing
                        // certificate. If it fails, the signing certificate has already been
                        // imported and this method does not undo that.
                        bRet = obj.CFCA_ImportEncryptCert(sEncryptionPrivateKey, sEncryptionCert, containerName, 3);
                        if (!bRet)
                        {
                            string err = obj.GetLastErrorDesc();
                            re.msg = err;
                            return re;
                        }
                    }

                    re.code = "200";
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including a failed COM creation, are returned only as their message.
                // Nothing is logged in this method.
                re.msg = ex.Message;
            }

            return re;
        }

        /// <summary>
        /// 生成国密P10
        /// </summary>
        /// <param name="sPin"></param>
        /// <returns></returns>
        public RetEntity<string> GetSM2GMP104SKF(string sPin)
        {
            // The library name is fixed in this overload. The other overload takes the library
            // path from the caller.
            string szDllName = "SKFAPI30910.dll";
            // A new braced GUID becomes the container name. It is stored in containerName before
            // any device call, so the earlier name is replaced even if this request fails.
            containerName = "{" + Guid.NewGuid().ToString() + "}";
            string szContainerName = containerName;

            RetEntity<string> re = new RetEntity<string>();
            string sP10 = "";

            try
            {
                //加载SKF动态库函数
                NotHostingDLLHandler handler = new NotHostingDLLHandler(szDllName);
                SKFHelper.SKF_EnumDev EnumDev = (SKFHelper.SKF_EnumDev)handler.Invoke("SKF_EnumDev", typeof(SKFHelper.SKF_EnumDev));

                IntPtr retnleng = IntPtr.Zero;
                // SKF calls are made twice: first with a null buffer to learn the needed length,
                // then again with a buffer of that size. A length of 0 means no device, and the
                // method ends with the generic failure message.
                int iRetnleng = EnumDev(true, null, out retnleng);
                if ((int)retnleng > 0) //输出值
                {
                    StringBuilder szListBuf = new StringBuilder((int)retnleng);
                    EnumDev(true, szListBuf, out retnleng);

                    // The device list is a multi-string, but StringBuilder marshaling stops at the
                    // first null, so only the first device is used.
                    var szDevName = szListBuf.ToString();

                    //打开USBKEY
                    SKFHelper.SKF_ConnectDev ConnectDev = (SKFHelper.SKF_ConnectDev)handler.Invoke("SKF_ConnectDev", typeof(SKFHelper.SKF_ConnectDev));
                    // From here on, retnleng holds the device handle and no longer a length. It is
                    // passed to the application calls, DigestInit and DisConnectDev.
                    iRetnleng = ConnectDev(szDevName, out retnleng);
                    if (iRetnleng == 0)
                    {
                        //SKFAPI:获取设备句柄
                        SKFHelper.SKF_EnumApplication EnumApplication = (SKFHelper.SKF_EnumApplication)handler.Invoke("SKF_EnumApplication", typeof(SKFHelper.SKF_EnumApplication));
                        IntPtr retAPPlen = IntPtr.Zero;
                        // The same two-call pattern as the device list: a null buffer to learn the
                        // length of the application list, then a second call to fill it. Only the
                        // text that ToString returns is used as the application name.
                        iRetnleng = EnumApplication(retnleng, null, out retAPPlen);
                        if (iRetnleng == 0)
                        {
                            StringBuilder ApppBuf = new StringBuilder((int)retAPPlen);
                            iRetnleng = EnumApplication(retnleng, ApppBuf, out retAPPlen);
                            if (iRetnleng == 0)
                            {
                                IntPtr devHandle = IntPtr.Zero;
                                SKFHelper.SKF_OpenApplication OpenApplication = (SKFHelper.SKF_OpenApplication)handler.Invoke("SKF_OpenApplication", typeof(SKFHelper.SKF_OpenApplication));
                                // devHandle receives the handle returned by OpenApplication. The
                                // PIN check, container creation and signing go through the
                                // application and container handles. DigestInit and DisConnectDev
                                // use the device handle held in retnleng.
                                iRetnleng = OpenApplication(retnleng, ApppBuf.ToString(), out devHandle);
                                if (iRetnleng == 0)
                                {
                                    //校验Pin码
                                    SKFHelper.SKF_VerifyPIN VerifyPin = (SKFHelper.SKF_VerifyPIN)handler.Invoke("SKF_VerifyPIN", typeof(SKFHelper.SKF_VerifyPIN));
                                    int retcount = 0;

                                    // User PIN type 1 is checked. Any non-zero return is reported
                                    // as a wrong PIN.
                                    iRetnleng = VerifyPin(devHandle, 1, sPin, out retcount);
                                    if (iRetnleng == 0)
                                    {
                                        //创建容器
                                        IntPtr containerHandle = IntPtr.Zero;
                                        SKFHelper.SKF_CreateContainer CreateContainer = (SKFHelper.SKF_CreateContainer)handler.Invoke("SKF_CreateContainer", typeof(SKFHelper.SKF_CreateContainer));
                                        // The container is created under the GUID name generated
                                        // at the top. A non-zero result ends the chain, and the
                                        // method falls through to the generic failure message.
                                        iRetnleng = CreateContainer(devHandle, szContainerName, out containerHandle);

                                        if (iRetnleng == 0)
                                        {
                                            SKFHelper.SKF_GenECCKeyPair GenECCKeyPair = (SKFHelper.SKF_GenECCKeyPair)handler.Invoke("SKF_GenECCKeyPair", typeof(SKFHelper.SKF_GenECCKeyPair));
                                            byte[] bpub = new byte[256];
                                            // The public key blob is written into bpub, a 256-byte
                                            // buffer larger than the fields read below. The return
                                            // value stays in iRetnleng and is tested before
                                            // hashing.
                                            iRetnleng = GenECCKeyPair(containerHandle, 0x00020100, bpub);

                                            SKFHelper.Struct_ECCPUBLICKEYBLOB ECCPublicKEY;
                                            ECCPublicKEY = new SKFHelper.Struct_ECCPUBLICKEYBLOB();
                                            // BitLen is set on the struct, but only the two
                                            // coordinate arrays feed into the request.
                                            ECCPublicKEY.BitLen = 64;
                                            // Reads the last 32 bytes of each coordinate field. If
                                            // the blob is a 4-byte bit length followed by two
                                            // 64-byte fields, X is at 4+32=36 and Y at
                                            // 4+64+32=100.
                                            ECCPublicKEY.XCoordinate = bpub.Skip(36).Take(32).ToArray();
                                            ECCPublicKEY.YCoordinate = bpub.Skip(100).Take(32).ToArray();

                                            // "04" marks an uncompressed point, so the
                                            // subjectPublicKey bits are 1+32+32 = 65 bytes.
                                            string str = "04" + Hex.ToHexString(ECCPublicKEY.XCoordinate) + Hex.ToHexString(ECCPublicKEY.YCoordinate);
                                            // This overload uses a fixed subject. The other
                                            // overload takes the subject as a parameter, with this
                                            // same string as its default.
                                            string subject = "C=CN,ST=北京,O=新一代电力交易平台,OU=111111111111111111,CN=Example Co";
                                            X509Name x509Name = new X509Name(string.Format(subject));
                                            // Collects the SubjectPublicKeyInfo: the algorithm
                                            // sequence first, then the public point as a bit
                                            // string.
                                            Asn1EncodableVector Asn1EncodableVector = new Asn1EncodableVector();

                                            // These are the EC public-key algorithm OID and the
                                            // SM2 curve OID, which together form the
                                            // SubjectPublicKeyInfo algorithm.
                                            DerObjectIdentifier derObjectIdentifier = new DerObjectIdentifier("1.2.840.10045.2.1");
                                            DerObjectIdentifier derObjectIdentifier2 = new DerObjectIdentifier("1.2.156.10197.1.301");
                                            DerSequence derSequence = new DerSequence(new Asn1Encodable[] { derObjectIdentifier, derObjectIdentifier2 });
                                            // The 65 decoded bytes become a bit string with no pad
                                            // bits.
                                            DerBitString derBitString = new DerBitString(Hex.Decode(str));
                                            Asn1EncodableVector.Add(derSequence);
                                            Asn1EncodableVector.Add(derBitString);

                                            // CertificationRequestInfo is made of version 0, the
                                            // subject, and the SubjectPublicKeyInfo. Its DER
                                            // encoding is the data that gets signed.
                                            Asn1EncodableVector Asn1EncodableVector2 = new Asn1EncodableVector(new Asn1Encodable[]
                                            {
                                                    new DerInteger(0),
                                                    x509Name,
                                                    new DerSequence(Asn1EncodableVector)
                                            });

                                            // The hash buffer is 32 bytes, the SM3 output size.
                                            // Digest receives bhashlen by reference and may change
                                            // it.
                                            int bhashlen = 0;
                                            bhashlen = 32;
                                            byte[] btmp = new byte[bhashlen];
                                            // This tests the result from GenECCKeyPair, so a
                                            // failed key generation produces no request and leads
                                            // to the generic failure message.
                                            if (iRetnleng == 0)
                                            {
                                                SKFHelper.SKF_DigestInit DigestInit = (SKFHelper.SKF_DigestInit)handler.Invoke("SKF_DigestInit", typeof(SKFHelper.SKF_DigestInit));
                                                // This is the standard default SM2 user ID.
                                                // DigestInit gets it together with the public key,
                                                // so the SM3 hash includes the Z value that SM2
                                                // signing requires, and a verifier must use the same
                                                // ID.
                                                string ID = "1234567812345678";
                                                IntPtr hHash = IntPtr.Zero;

                                                // DigestInit gets the device handle, the whole
                                                // 256-byte public key blob, the 16-character ID and
                                                // its length. hHash is the handle that Digest then
                                                // uses.
                                                iRetnleng = DigestInit(retnleng, 0x00000001, bpub, ID, ID.Length, out hHash);

                                                // These are the DER bytes of the
                                                // CertificationRequestInfo, built from the same
                                                // vector that is placed first in the outer request
                                                // below. If the signed bytes and the embedded bytes
                                                // differed, the signature would not verify.
                                                byte[] byte_tbs = new DerSequence(Asn1EncodableVector2).GetDerEncoded();
                                                SKFHelper.SKF_Digest Digest = (SKFHelper.SKF_Digest)handler.Invoke("SKF_Digest", typeof(SKFHelper.SKF_Digest));
                                                // The 32-byte digest lands in btmp, which is what
                                                // the key signs next.
                                                iRetnleng = Digest(hHash, byte_tbs, byte_tbs.Length, btmp, ref bhashlen);


                                                SKFHelper.Struct_ECCSIGNATUREBLOB structECCs;
                                                structECCs = new SKFHelper.Struct_ECCSIGNATUREBLOB(); ;
                                                byte[] structECC_byte = new byte[128];

                                                SKFHelper.SKF_ECCSignData ECCSignData = (SKFHelper.SKF_ECCSignData)handler.Invoke("SKF_ECCSignData", typeof(SKFHelper.SKF_ECCSignData));
                                                // The key signs the 32-byte SM3 digest. r and s are
                                                // read from the second half of each 64-byte field,
                                                // at offsets 32 and 96, without leading zero bytes
                                                // (a DER INTEGER is minimal).
                                                iRetnleng = ECCSignData(containerHandle, btmp, 32, structECC_byte);
                                                structECCs.r = structECC_byte.Skip(32).Take(32).SkipWhile(b => b == 0).ToArray();
                                                structECCs.s = structECC_byte.Skip(96).Take(32).SkipWhile(b => b == 0).ToArray();

                                                // The identifier carries only the sm2sign-with-sm3
                                                // OID and no parameters.
                                                AlgorithmIdentifier algorithmIdentifier = new AlgorithmIdentifier(GMObjectIdentifiers.sm2sign_with_sm3);

                                                // The hex strings are built from the stripped
                                                // arrays. If r began with three zero bytes, it is
                                                // now 29 bytes long before the sign check below.
                                                string rStr = Hex.ToHexString(structECCs.r);
                                                string sStr = Hex.ToHexString(structECCs.s);
                                                // A DER INTEGER is signed, so a leading byte of 0x80
                                                // or higher would read as negative. Prefixing 00
                                                // keeps the value positive. For example, r starting
                                                // 0x9A is encoded as 33 bytes, 00 9A ….
                                                if (structECCs.r[0] >= 128)
                                                {
                                                    rStr = "00" + rStr;
                                                }
                                                if (structECCs.s[0] >= 128)
                                                {
                                                    sStr = "00" + sStr;
                                                }

                                                // r and s form the SEQUENCE of two INTEGERs that is
                                                // placed inside the signature bit string.
                                                DerSequence derSequence2 = new DerSequence(new Asn1Encodable[]
                                                {
                                                    new DerInteger(Hex.Decode(rStr)),
                                                    new DerInteger(Hex.Decode(sStr))
                                                });
                                                // The bit string wraps the DER encoding of that
                                                // sequence, with no pad bits.
                                                DerBitString derBitString2 = new DerBitString(derSequence2);

                                                // The full request is the info, the sm2sign-with-sm3
                                                // algorithm, and the signature bit string, returned
                                                // as Base64 DER.
                                                sP10 = Convert.ToBase64String(new DerSequence(new Asn1Encodable[]
                                                {
                                                    new DerSequence(Asn1EncodableVector2),
                                                    algorithmIdentifier,
                                                    derBitString2
                                                }).GetEncoded());

                                                // data is filled first. code is set to "200" only in
                                                // the check after the device has been disconnected.
                                                re.data = sP10;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        re.msg = "Pin码错误！";
                                    }
                                }
                            }
                        }
                        //SKFAPI:断开设备
                        SKFHelper.SKF_DisConnectDev DisConnectDev = (SKFHelper.SKF_DisConnectDev)handler.Invoke("SKF_DisConnectDev", typeof(SKFHelper.SKF_DisConnectDev));
                        // The disconnect runs whenever ConnectDev succeeded, whichever inner step
                        // failed after it. If the connection failed, this call is skipped, and an
                        // exception inside the chain jumps straight to the catch.
                        iRetnleng = DisConnectDev(retnleng);
                    }
                }

                // Failed SKF steps leave no message, so an empty result without a wrong-PIN
                // message falls back to the generic failure text.
                if (string.IsNullOrEmpty(sP10))
                {
                    if (string.IsNullOrEmpty(re.msg))
                    {
                        re.msg = "P10生成失败！";
                    }
                }
                else
                {
                    // A request string is the only thing that marks success. Intermediate SKF
                    // return codes are not reported to the caller.
                    re.code = "200";
                }
            }
            catch (Exception ex)
            {
                // An exception from the library calls or from building the ASN.1 is returned as
                // its message. containerName keeps the GUID assigned at the start.
                re.msg = ex.Message;
            }

            return re;
        }


        /// <summary>
        /// 生成国密P10
        /// </summary>
        /// <param name="sPin"></param>
        /// <returns></returns>
        public RetEntity<string> GetSM2GMP104SKF(string skfPath, string szContainerName, string sPin, string subjectDN = "C=CN,ST=北京,O=新一代电力交易平台,OU=111111111111111111,CN=Example Co")
        {
            // The caller's container name is stored before any device call so that a later
            // InstallCert can use it. Unlike the other overload, this one reuses an existing
            // container with the same name.
            containerName = szContainerName;
            RetEntity<string> re = new RetEntity<string>();
            string sP10 = "";

            try
            {
                //加载SKF动态库函数
                NotHostingDLLHandler handler = new NotHostingDLLHandler(skfPath);
                SKFHelper.SKF_EnumDev EnumDev = (SKFHelper.SKF_EnumDev)handler.Invoke("SKF_EnumDev", typeof(SKFHelper.SKF_EnumDev));

                IntPtr retnleng = IntPtr.Zero;
                int iRetnleng = EnumDev(true, null, out retnleng);
                if ((int)retnleng > 0) //输出值
                {
                    StringBuilder szListBuf = new StringBuilder((int)retnleng);
                    EnumDev(true, szListBuf, out retnleng);

                    var szDevName = szListBuf.ToString();

                    //打开USBKEY
                    SKFHelper.SKF_ConnectDev ConnectDev = (SKFHelper.SKF_ConnectDev)handler.Invoke("SKF_ConnectDev", typeof(SKFHelper.SKF_ConnectDev));
                    iRetnleng = ConnectDev(szDevName, out retnleng);
                    if (iRetnleng == 0)
                    {
                        //SKFAPI:获取设备句柄
                        SKFHelper.SKF_EnumApplication EnumApplication = (SKFHelper.SKF_EnumApplication)handler.Invoke("SKF_EnumApplication", typeof(SKFHelper.SKF_EnumApplication));
                        IntPtr retAPPlen = IntPtr.Zero;
                        iRetnleng = EnumApplication(retnleng, null, out retAPPlen);
                        if (iRetnleng == 0)
                        {
                            StringBuilder ApppBuf = new StringBuilder((int)retAPPlen);
                            iRetnleng = EnumApplication(retnleng, ApppBuf, out retAPPlen);
                            if (iRetnleng == 0)
                            {
                                IntPtr devHandle = IntPtr.Zero;
                                SKFHelper.SKF_OpenApplication OpenApplication = (SKFHelper.SKF_OpenApplication)handler.Invoke("SKF_OpenApplication", typeof(SKFHelper.SKF_OpenApplication));
                                iRetnleng = OpenApplication(retnleng, ApppBuf.ToString(), out devHandle);
                                if (iRetnleng == 0)
                                {
                                    //校验Pin码
                                    SKFHelper.SKF_VerifyPIN VerifyPin = (SKFHelper.SKF_VerifyPIN)handler.Invoke("SKF_VerifyPIN", typeof(SKFHelper.SKF_VerifyPIN));
                                    int retcount = 0;

                                    iRetnleng = VerifyPin(devHandle, 1, sPin, out retcount);
                                    if (iRetnleng == 0)
                                    {
                                        //枚举容器
                                        SKFHelper.SKF_EnumContainer EnumContainer = (SKFHelper.SKF_EnumContainer)handler.Invoke("SKF_EnumContainer", typeof(SKFHelper.SKF_EnumContainer));
                                        IntPtr retcplen = IntPtr.Zero;
                                        // A failed or zero-length enumeration leaves iscontainer
                                        // false, and the container is then created.
                                        iRetnleng = EnumContainer(devHandle, null, out retcplen);

                                        bool iscontainer = false;
                                        if (iRetnleng == 0 && (int)retcplen > 0)
                                        {
                                            int nSzName1 = (int)retcplen;
                                            byte[] szname = new byte[nSzName1];
                                            // Here the list is read into a byte array instead of a
                                            // StringBuilder, so every name in the null-separated
                                            // list is visible to the split below.
                                            iRetnleng = EnumContainer(devHandle, szname, out retcplen);
                                            if (iRetnleng == 0)
                                            {
                                                // Container names come back as null-separated UTF-8
                                                // strings. Nulls become '@', trailing ones are
                                                // trimmed, and the rest is split, so "a\0b\0\0"
                                                // gives ["a","b"]. A name containing '@' would be
                                                // split too.
                                                string str3 = Encoding.UTF8.GetString(szname).Replace("\0", "@").TrimEnd(new char[] { '@' });
                                                string[] str5 = str3.Split(new char[] { '@' });
                                                foreach (string s in str5)
                                                {
                                                    // C# string equality is ordinal, so the match is
                                                    // exact and case-sensitive.
                                                    if (s == szContainerName)
                                                    {
                                                        iscontainer = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        IntPtr containerHandle = IntPtr.Zero;
                                        // An existing container is opened and not created again.
                                        // The key-pair generation below then runs in it, either
                                        // way.
                                        if (!iscontainer)
                                        {
                                            SKFHelper.SKF_CreateContainer CreateContainer = (SKFHelper.SKF_CreateContainer)handler.Invoke("SKF_CreateContainer", typeof(SKFHelper.SKF_CreateContainer));
                                            iRetnleng = CreateContainer(devHandle, szContainerName, out containerHandle);
                                        }
                                        else
                                        {
                                            SKFHelper.SKF_OpenContainer OpenContainer = (SKFHelper.SKF_OpenContainer)handler.Invoke("SKF_OpenContainer", typeof(SKFHelper.SKF_OpenContainer));
                                            iRetnleng = OpenContainer(devHandle, szContainerName.ToString(), out containerHandle);
                                        }

                                        // Whichever call ran, the create or the open, its result
                                        // decides whether key generation goes ahead.
                                        if (iRetnleng == 0)
                                        {
                                            SKFHelper.SKF_GenECCKeyPair GenECCKeyPair = (SKFHelper.SKF_GenECCKeyPair)handler.Invoke("SKF_GenECCKeyPair", typeof(SKFHelper.SKF_GenECCKeyPair));
                                            byte[] bpub = new byte[256];
                                            iRetnleng = GenECCKeyPair(containerHandle, 0x00020100, bpub);

                                            SKFHelper.Struct_ECCPUBLICKEYBLOB ECCPublicKEY;
                                            ECCPublicKEY = new SKFHelper.Struct_ECCPUBLICKEYBLOB();
                                            ECCPublicKEY.BitLen = 64;
                                            ECCPublicKEY.XCoordinate = bpub.Skip(36).Take(32).ToArray();
                                            ECCPublicKEY.YCoordinate = bpub.Skip(100).Take(32).ToArray();

                                            string str = "04" + Hex.ToHexString(ECCPublicKEY.XCoordinate) + Hex.ToHexString(ECCPublicKEY.YCoordinate);
                                            // string.Format with no arguments returns the text
                                            // unchanged unless it contains braces. A caller
                                            // subject with braces in it would throw here and end
                                            // in the catch.
                                            X509Name x509Name = new X509Name(string.Format(subjectDN));
                                            Asn1EncodableVector Asn1EncodableVector = new Asn1EncodableVector();

                                            DerObjectIdentifier derObjectIdentifier = new DerObjectIdentifier("1.2.840.10045.2.1");
                                            DerObjectIdentifier derObjectIdentifier2 = new DerObjectIdentifier("1.2.156.10197.1.301");
                                            DerSequence derSequence = new DerSequence(new Asn1Encodable[] { derObjectIdentifier, derObjectIdentifier2 });
                                            DerBitString derBitString = new DerBitString(Hex.Decode(str));
                                            Asn1EncodableVector.Add(derSequence);
                                            Asn1EncodableVector.Add(derBitString);

                                            Asn1EncodableVector Asn1EncodableVector2 = new Asn1EncodableVector(new Asn1Encodable[]
                                            {
                                                    new DerInteger(0),
                                                    x509Name,
                                                    new DerSequence(Asn1EncodableVector)
                                            });

                                            int bhashlen = 0;
                                            bhashlen = 32;
                                            byte[] btmp = new byte[bhashlen];
                                            if (iRetnleng == 0)
                                            {
                                                SKFHelper.SKF_DigestInit DigestInit = (SKFHelper.SKF_DigestInit)handler.Invoke("SKF_DigestInit", typeof(SKFHelper.SKF_DigestInit));
                                                string ID = "1234567812345678";
                                                IntPtr hHash = IntPtr.Zero;

                                                iRetnleng = DigestInit(retnleng, 0x00000001, bpub, ID, ID.Length, out hHash);

                                                // These encoding, hashing and signing steps match
                                                // the first overload. Only the subject and the way
                                                // the container is obtained differ.
                                                byte[] byte_tbs = new DerSequence(Asn1EncodableVector2).GetDerEncoded();
                                                SKFHelper.SKF_Digest Digest = (SKFHelper.SKF_Digest)handler.Invoke("SKF_Digest", typeof(SKFHelper.SKF_Digest));
                                                iRetnleng = Digest(hHash, byte_tbs, byte_tbs.Length, btmp, ref bhashlen);


                                                SKFHelper.Struct_ECCSIGNATUREBLOB structECCs;
                                                structECCs = new SKFHelper.Struct_ECCSIGNATUREBLOB(); ;
                                                byte[] structECC_byte = new byte[128];

                                                SKFHelper.SKF_ECCSignData ECCSignData = (SKFHelper.SKF_ECCSignData)handler.Invoke("SKF_ECCSignData", typeof(SKFHelper.SKF_ECCSignData));
                                                iRetnleng = ECCSignData(containerHandle, btmp, 32, structECC_byte);
                                                structECCs.r = structECC_byte.Skip(32).Take(32).SkipWhile(b => b == 0).ToArray();
                                                structECCs.s = structECC_byte.Skip(96).Take(32).SkipWhile(b => b == 0).ToArray();

                                                AlgorithmIdentifier algorithmIdentifier = new AlgorithmIdentifier(GMObjectIdentifiers.sm2sign_with_sm3);

                                                string rStr = Hex.ToHexString(structECCs.r);
                                                string sStr = Hex.ToHexString(structECCs.s);
                                                if (structECCs.r[0] >= 128)
                                                {
                                                    rStr = "00" + rStr;
                                                }
                                                if (structECCs.s[0] >= 128)
                                                {
                                                    sStr = "00" + sStr;
                                                }

                                                DerSequence derSequence2 = new DerSequence(new Asn1Encodable[]
                                                {
                                                    new DerInteger(Hex.Decode(rStr)),
                                                    new DerInteger(Hex.Decode(sStr))
                                                });
                                                DerBitString derBitString2 = new DerBitString(derSequence2);

                                                sP10 = Convert.ToBase64String(new DerSequence(new Asn1Encodable[]
                                                {
                                                    new DerSequence(Asn1EncodableVector2),
                                                    algorithmIdentifier,
                                                    derBitString2
                                                }).GetEncoded());

                                                // As in the first overload, data is filled here, and
                                                // code is set only after the disconnect.
                                                re.data = sP10;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        re.msg = "Pin码错误！";
                                    }
                                }
                            }
                        }
                        //SKFAPI:断开设备
                        SKFHelper.SKF_DisConnectDev DisConnectDev = (SKFHelper.SKF_DisConnectDev)handler.Invoke("SKF_DisConnectDev", typeof(SKFHelper.SKF_DisConnectDev));
                        // Runs whenever ConnectDev succeeded, whichever later step failed. An
                        // exception skips it.
                        iRetnleng = DisConnectDev(retnleng);
                    }
                }

                if (string.IsNullOrEmpty(sP10))
                {
                    if (string.IsNullOrEmpty(re.msg))
                    {
                        // Failed SKF steps set no message, so this generic text is what the caller
                        // sees unless the PIN check failed.
                        re.msg = "P10生成失败！";
                    }
                }
                else
                {
                    re.code = "200";
                }
            }
            catch (Exception ex)
            {
                // Exceptions are returned only as their message. containerName keeps the caller's
                // value.
                re.msg = ex.Message;
            }

            return re;
        }

        /// <summary>
        /// Copies a structure's unmanaged layout into a byte array through a temporary HGlobal
        /// buffer, which is freed before returning.
        /// </summary>
        private byte[] StructToBytes(object structObj)
        {
            // Marshal.SizeOf gives the unmanaged size from the struct's layout, which can differ
            // from its managed size.
            int size = Marshal.SizeOf(structObj);
            byte[] bytes = new byte[size];
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            // false is passed because the freshly allocated buffer holds no earlier structure
            // whose fields would need freeing.
            Marshal.StructureToPtr(structObj, structPtr, false);
            Marshal.Copy(structPtr, bytes, 0, size);
            Marshal.FreeHGlobal(structPtr);
            return bytes;
        }
    }
}
