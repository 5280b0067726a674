/*
 * Forwards each public method to a member on a lazily created COM object, bound through dynamic so
 * member names and argument lists are resolved only at run time. GetDyComObject builds that object
 * once and caches it in dyObject, and every wrapper reaches the component through it. Each wrapper
 * catches and discards every exception and returns a fallback instead. The fallback is an empty
 * string, false or zero, or null for string methods when no component exists. Any state the
 * component keeps between calls is shared by all wrappers of one CryptApi object, but not across
 * separate CryptApi objects, because dyObject is an instance field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORNEZACrypt
{
    public class CryptApi
    {
        /// <summary>
        /// Parsed into a Guid on each call while dyObject is still null. The resulting Type is only
        /// null-checked and is not what creates the instance.
        /// </summary>
        private string classid = "B88433D2-D471-4449-87E7-661E5603E303"; //系统定义的CLASSID 固定
        /// <summary>
        /// Stays null until the first successful creation and is then reused by every wrapper. It
        /// is never reset, so once set, the same instance is called for the life of this CryptApi.
        /// </summary>
        private object dyObject = null;

        /// <summary>
        /// Returns the cached instance, or null on any failure. Callers depend on ?. to turn that
        /// null into a null result instead of a NullReferenceException.
        /// </summary>
        private object GetDyComObject()
        {
            try
            {
                // The cache is checked first, so the Guid parse, type lookup and construction run
                // only until one creation succeeds.
                if (dyObject == null)
                {
                    //将字符串 classid 转换成 GUID
                    Guid gs = new Guid(classid);
                    // t only gates the creation below. The object itself comes from the
                    // AlriRo.CryptApi type, not from t.
                    Type t = Type.GetTypeFromCLSID(gs);
                    if (t != null)
                    {
                        //创建com实例
                        dyObject = new AlriRo.CryptApi();
                        return dyObject;
                    }
                }
                else
                    return dyObject;

                // Reached only when t is null. Nothing is cached, so the next wrapper call repeats
                // the lookup.
                return null;
            }
            catch (Exception ex)
            {
                // Any failure, such as the constructor throwing, yields null and the exception is
                // discarded. dyObject stays null, so the next wrapper call tries creation again.
                return null;
            }
        }

        public string TORNEZA_GetVersion()
        {
            string sVersion = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // With no component, ?. yields null and sVersion becomes null. The method can
                // therefore return null, and only a caught exception leaves the initial empty
                // string.
                sVersion = dynamicObj?.TORNEZA_GetVersion();
            }
            catch (Exception ex)
            {
            }
            return sVersion;
        }

        public int TORNEZA_GetKeyNum()
        {
            int nRet = 0;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // Example with no component: GetDyComObject returns null, ?. yields null, and null
                // cannot convert to int. The resulting runtime binder exception is caught, so nRet
                // stays 0. A 0 result thus cannot tell a missing component from a key count of
                // zero.
                nRet = dynamicObj?.TORNEZA_GetKeyNum();
            }
            catch (Exception ex)
            {
            }
            return nRet;
        }

        public string TORNEZA_GetCert(int type)
        {
            string sCert = "";//0为申请时文件中的证书,1为制作时文件的证书,2为获取数字证书链
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // type is forwarded unchecked. As in the other string wrappers, the result is null
                // when there is no component and empty after an exception.
                sCert = dynamicObj?.TORNEZA_GetCert(type);
            }
            catch (Exception ex)
            {
            }
            return sCert;
        }

        public bool TORNEZA_VerifyPin(string sPin)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // A null result from a missing component fails conversion to bool and is caught.
                // False therefore covers a missing component as well as a false answer from the
                // component.
                bRet = dynamicObj?.TORNEZA_VerifyPin(sPin);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        /// <summary>
        /// nType 4 is the Chinese-language variant. Other values are passed through unchecked.
        /// </summary>
        public string TORNEZA_GetCertInfo(string sCert, int nType)// 中文的版本是4
        {
            string sText = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                sText = dynamicObj?.TORNEZA_GetCertInfo(sCert, nType);
            }
            catch (Exception ex)
            {
            }
            return sText;
        }

        /// <summary>
        /// Like TORNEZA_GetVersion, this returns null rather than an empty string when the
        /// component cannot be created.
        /// </summary>
        public string TORNEZA_GetKeySN()
        {
            string sKeySN = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                sKeySN = dynamicObj?.TORNEZA_GetKeySN();
            }
            catch (Exception ex)
            {
            }
            return sKeySN;
        }

        public string TORNEZA_SignData(string sData)
        {
            string sSignData = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // An empty or null result means signing failed. TORNEZA_GetLastError may then
                // describe the failure, as long as it is called on the same instance.
                sSignData = dynamicObj?.TORNEZA_SignData(sData);
            }
            catch (Exception ex)
            {
            }
            return sSignData;
        }

        public bool TORNEZA_VerifySignData(string sCert, string sData, string sSignData)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // The arguments go out as certificate, original data, then signature. Nothing here
                // checks that order, so callers must keep it.
                bRet = dynamicObj?.TORNEZA_VerifySignData(sCert, sData, sSignData);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        /// <summary>
        /// This is for callers who are not the recipient.
        /// TORNEZA_EncryptDataByCert is the recipient-side counterpart, and the two take the same
        /// arguments.
        /// </summary>
        public string TORNEZA_EncryptData(string sData, string sCert)//如果不是接收者，调用这个
        {
            string sEncryptData = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // sData and sCert are forwarded in that order, the same order
                // TORNEZA_EncryptDataByCert uses. Only the component member that is called
                // differs.
                sEncryptData = dynamicObj?.TORNEZA_EncryptData(sData, sCert);
            }
            catch (Exception ex)
            {
            }
            return sEncryptData;
        }

        public string TORNEZA_EncryptDataByCert(string sData, string sCert)//如果是接收者，则调用这个
        {
            string sEncryptData = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                sEncryptData = dynamicObj?.TORNEZA_EncryptDataByCert(sData, sCert);
            }
            catch (Exception ex)
            {
            }
            return sEncryptData;
        }

        public string TORNEZA_DecryptData(string sData)
        {
            string sDecryptData = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // Only the data is passed, with no PIN, unlike TORNEZA_DecryptDataByPin.
                sDecryptData = dynamicObj?.TORNEZA_DecryptData(sData);
            }
            catch (Exception ex)
            {
            }
            return sDecryptData;
        }

        /// <summary>
        /// The PIN is passed with the data, so no earlier TORNEZA_VerifyPin call is needed for this
        /// path.
        /// </summary>
        public string TORNEZA_DecryptDataByPin(string sData, string sPin)
        {
            string sDecryptData = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                sDecryptData = dynamicObj?.TORNEZA_DecryptDataByPin(sData, sPin);
            }
            catch (Exception ex)
            {
            }
            return sDecryptData;
        }

        /// <summary>
        /// A false result covers a missing component, an exception and a failure the component
        /// reports. Check TORNEZA_GetLastError to tell these apart.
        /// </summary>
        public bool TORNEZA_EncryptFile(string sCert, string sSrcFileName, string sDstFileName)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                bRet = dynamicObj?.TORNEZA_EncryptFile(sCert, sSrcFileName, sDstFileName);
            }
            catch (Exception ex)
            {

            }
            return bRet;
        }
        /// <summary>
        /// Same parameters as TORNEZA_EncryptFile, but it calls the component's
        /// TORNEZA_ZBREncryptFile. False covers the same set of causes.
        /// </summary>
        public bool TORNEZA_ZBREncryptFile(string sCert, string sSrcFileName, string sDstFileName)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                bRet = dynamicObj?.TORNEZA_ZBREncryptFile(sCert, sSrcFileName, sDstFileName);
            }
            catch (Exception ex)
            {

            }
            return bRet;
        }

        /// <summary>
        /// Two certificates, sTbrCert then sZbrCert, precede the file paths. TORNEZA_EncryptFileEx2
        /// has an identical signature and differs only in the component member it calls.
        /// </summary>
        public bool TORNEZA_EncryptFileEx1(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                bRet = dynamicObj?.TORNEZA_EncryptFileEx1(sTbrCert, sZbrCert, sSrcFileName, sDstFileName);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }
        public bool TORNEZA_EncryptFileEx2(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                bRet = dynamicObj?.TORNEZA_EncryptFileEx2(sTbrCert, sZbrCert, sSrcFileName, sDstFileName);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Takes a session key string in place of a certificate, and passes it to the component
        /// unchanged.
        /// </summary>
        public bool TORNEZA_SymDecryptFile(string SessionKey, string sSrcFileName, string sDstFileName)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                bRet = dynamicObj?.TORNEZA_SymDecryptFile(SessionKey, sSrcFileName, sDstFileName);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Paths go straight to the component with no existence check here. A missing source file
        /// shows up to the caller only as false.
        /// </summary>
        public bool TORNEZA_DecryptFile(string sSrcFileName, string sDstFileName)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                bRet = dynamicObj?.TORNEZA_DecryptFile(sSrcFileName, sDstFileName);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Both the file path and sNodeName are forwarded unchanged. The result follows the same
        /// null-or-empty fallback as the other string wrappers.
        /// </summary>
        public string TORNEZA_GetNodeData(string sSrcFileName, string sNodeName)
        {
            string nodeData = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                nodeData = dynamicObj?.TORNEZA_GetNodeData(sSrcFileName, sNodeName);
            }
            catch (Exception ex)
            {
            }
            return nodeData;
        }

        /// <summary>
        /// Takes a file path rather than data. The returned string is whatever the component
        /// produces, or null or empty on failure.
        /// </summary>
        public string TORNEZA_ComputeHash(string sFilePath)
        {
            string fileHash = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                fileHash = dynamicObj?.TORNEZA_ComputeHash(sFilePath);
            }
            catch (Exception ex)
            {
            }
            return fileHash;
        }

        /// <summary>
        /// The first argument is AppId, not payload data. It and sCert are forwarded in that order.
        /// </summary>
        public string TORNEZA_QREncryptData(string AppId, string sCert)
        {
            string sEncryptData = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                sEncryptData = dynamicObj?.TORNEZA_QREncryptData(AppId, sCert);
            }
            catch (Exception ex)
            {
            }
            return sEncryptData;
        }

        //加密文件
        public bool TORNEZA_QREncryptFile(string AppId, string sCert, string sSrcFileName, string sDstFileName, string ext1, string ext2)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // ext1 and ext2 are forwarded unchanged as the last two of six arguments, after
                // the destination path.
                bRet = dynamicObj?.TORNEZA_QREncryptFile(AppId, sCert, sSrcFileName, sDstFileName, ext1, ext2);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Goes through GetDyComObject like every wrapper. With no component it returns null, so it
        /// cannot explain a false that came from a missing component.
        /// </summary>
        public string TORNEZA_GetLastError()
        {
            string sErrorDesc = "";
            try
            {
                dynamic dynamicObj = GetDyComObject();
                sErrorDesc = dynamicObj?.TORNEZA_GetLastError();
            }
            catch (Exception ex)
            {
            }
            return sErrorDesc;
        }

        //加密文件
        public bool CAShare_EncryptFile(string sCert,
                                                                                string ORG_CODE,
                                                                                string ENCRYPTION_CERT_SN,
                                                                                List<string> lisFiles,
                                                                                string CA_ORG_CODE,
                                                                                string sIdCardHash,
                                                                                string sEncryptionUserType,
                                                                                string sTradingSystemCode,
                                                                                string sZipFilePath
                                                        )
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();                
                // Nine arguments are passed in declaration order. Because binding is dynamic, a
                // mismatch with the component member's parameters appears only at run time as an
                // exception, which is caught and leaves false.
                bRet = dynamicObj?.CAShare_EncryptFile(
                        sCert,
                        ORG_CODE,
                        ENCRYPTION_CERT_SN,
                        lisFiles,  // pdf/word文件的完整路径
                        CA_ORG_CODE,  //该机构下的主键（按时间生成，也可以是原单编号）
                        sIdCardHash,
                        sEncryptionUserType,
                        sTradingSystemCode,                        
                        sZipFilePath
                );
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        //加密文件
        public bool CAShare_EncryptFileEx(string sCert,
                                                                                string ORG_CODE,
                                                                                string ENCRYPTION_CERT_SN,
                                                                                List<string> lisFiles,
                                                                                string CA_ORG_CODE,
                                                                                string sIdCardHash,
                                                                                string sEncryptionUserType,
                                                                                string sTradingSystemCode,
                                                                                string sZipFilePath,
                                                                                string sBdbh
                                                        )
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();                
                // Same call as CAShare_EncryptFile with sBdbh added as a tenth argument, sent to
                // the component's CAShare_EncryptFileEx.
                bRet = dynamicObj?.CAShare_EncryptFileEx(
                        sCert,
                        ORG_CODE,
                        ENCRYPTION_CERT_SN,
                        lisFiles,  // pdf/word文件的完整路径
                        CA_ORG_CODE,  //该机构下的主键（按时间生成，也可以是原单编号）
                        sIdCardHash,
                        sEncryptionUserType,
                        sTradingSystemCode,                        
                        sZipFilePath,
                        sBdbh
                );
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        //加密文件
        public bool CAShare_EncryptFileCEBOld(string sCert,
                                                                                string ORG_CODE,
                                                                                string ENCRYPTION_CERT_SN,
                                                                                List<string> lisFiles,
                                                                                string CA_ORG_CODE,
                                                                                string sIdCardHash,
                                                                                string sEncryptionUserType,
                                                                                string sTradingSystemCode,
                                                                                string sZipFilePath,
                                                                                string sBdbh
                                                        )
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();                
                // Calls the component's CAShare_EncryptFileCEB, not a member named with Old, and
                // passes ten arguments. The public CAShare_EncryptFileCEB below calls that same
                // member with twelve. Each wrapper succeeds only if the component accepts its
                // argument count.
                bRet = dynamicObj?.CAShare_EncryptFileCEB(
                        sCert,
                        ORG_CODE,
                        ENCRYPTION_CERT_SN,
                        lisFiles,  // pdf/word文件的完整路径
                        CA_ORG_CODE,  //该机构下的主键（按时间生成，也可以是原单编号）
                        sIdCardHash,
                        sEncryptionUserType,
                        sTradingSystemCode,                        
                        sZipFilePath,
                        sBdbh
                );
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }


        /// <summary>
        /// sExtEncryptedMode defaults to an empty string and lisNotBidderCAEncryptionCert to null.
        /// Both are always forwarded, so the component gets twelve arguments even when a caller
        /// supplies only ten.
        /// </summary>
        public bool CAShare_EncryptFileCEB(string sCert,
                                                                                string ORG_CODE,
                                                                                string ENCRYPTION_CERT_SN,
                                                                                List<string> lisFiles,
                                                                                string CA_ORG_CODE,
                                                                                string sIdCardHash,
                                                                                string sEncryptionUserType,
                                                                                string sTradingSystemCode,
                                                                                string sZipFilePath,
                                                                                string sBdbh,
                                                                                string sExtEncryptedMode = "",
                                                                                List<string> lisNotBidderCAEncryptionCert = null
                                                        )
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();                
                bRet = dynamicObj?.CAShare_EncryptFileCEB(
                        sCert,
                        ORG_CODE,
                        ENCRYPTION_CERT_SN,
                        lisFiles,  // pdf/word文件的完整路径
                        CA_ORG_CODE,  //该机构下的主键（按时间生成，也可以是原单编号）
                        sIdCardHash,
                        sEncryptionUserType,
                        sTradingSystemCode,                        
                        sZipFilePath,
                        sBdbh,
                        sExtEncryptedMode,
                        lisNotBidderCAEncryptionCert
                );
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        public bool TORNEZA_EncryptFile2(string sSrcFileName, string sDstFileName)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // No certificate is passed, only source and destination paths.
                // TORNEZA_DecryptFile2 takes the same pair.
                bRet = dynamicObj?.TORNEZA_EncryptFile2(sSrcFileName, sDstFileName);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }

        public bool TORNEZA_DecryptFile2(string sSrcFileName, string sDstFileName)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                bRet = dynamicObj?.TORNEZA_DecryptFile2(sSrcFileName, sDstFileName);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }
        /// <summary>
        /// Always returns false without contacting the component. It would report whether the
        /// electronic seal needs a restart, so callers never see that a restart is needed.
        /// </summary>
        public bool JSZY_IsNeedUpdateAssitant()//检测是否需要重启电子签章
        {
            return false;
        }


        public bool TORNEZA_SetPID(string pid)
        {
            bool bRet = false;
            try
            {
                dynamic dynamicObj = GetDyComObject();
                // The call goes to the cached instance, so whatever the component keeps from pid
                // stays on the object that later wrappers of this CryptApi use. False also covers
                // a component that could not be created.
                bRet = dynamicObj?.TORNEZA_SetPID(pid);
            }
            catch (Exception ex)
            {
            }
            return bRet;
        }
    }
}
