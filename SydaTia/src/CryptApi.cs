using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;


namespace SydaTia
{
    public class CryptApi
    {
        /// <summary>
        /// The class ID used to look up the registered COM type; if that class is not registered on
        /// the machine, every call on this wrapper falls back to its empty or false result.
        /// </summary>
        private string classid = "140D9957-9BAE-4ED9-A96D-F9DE0FC67911";
        /// <summary>
        /// Holds the single COM instance that all calls share. It is created on first use and then
        /// reused for the lifetime of this wrapper, so state such as a verified PIN is kept by one
        /// object.
        /// </summary>
        private dynamic dyObject = null;
        /// <summary>
        /// Returns the shared COM object, or null if the class is not registered or creation
        /// throws. A failed attempt leaves the field null, so the next call tries again.
        /// </summary>
        private dynamic GetDyComObject()
        {
            try
            {
                // The null check and the assignment are not locked, so two threads calling at the
                // same time on first use can each create an instance.
                if (dyObject == null)
                {
                    Type objDyType = Type.GetTypeFromCLSID(new Guid(classid));
                    if (objDyType != null)
                    {
                        dyObject = new SydaTiaServer.CryptServer();
                        return dyObject;
                    }
                }
                else
                {
                    return dyObject;
                }
                // Reached only when the class ID has no registered type.
                return null;
            }
            catch (Exception)
            {
                return null;
            }


        }

       /// <summary>
       /// 获取API版本
       /// </summary>
       /// <returns>返回API版本</returns>
        public string TORNEZA_GetVersion()
        {
            try
            {
                string result = "";
                // The null-conditional operator lets a missing COM object produce a null string
                // without any call being made. Callers may therefore get null as well as the empty
                // string when something fails.
                result = (string)this.GetDyComObject()?.TORNEZA_GetVersion();
                return result;
            }
            catch (Exception)
            {
                return "";
            }
            

        }

       /// <summary>
       /// 获取KEY数量
       /// </summary>
       /// <returns>
       /// 大于0 KEY数量
       /// </returns>
        public int TORNEZA_GetKeyNum() 
        {
            try
            {
                int result = 0;
                // There is no null-conditional operator here. When the COM object is missing, the
                // dynamic call on null throws, and the catch returns 0, which callers cannot tell
                // apart from a device with no keys.
                result = (int)this.GetDyComObject().TORNEZA_GetKeyNum();
                return result;
            }
            catch (Exception)
            {
                return 0;
            }
            
        }

       /// <summary>
       /// 获取指定类型证书
       /// </summary>
       /// <param type="{int}">1- 加密证书 2- 签名证书</param>
       /// <returns>
       ///  失败返回空 
       ///  成功返回Base64证书
       /// </returns>
        public string TORNEZA_GetCert(int type)
        {
            try
            {
                string result = "";
                // The type is passed through unchecked. Per the summary, 1 selects the encryption
                // certificate and 2 the signing certificate.
                result = (string)this.GetDyComObject()?.TORNEZA_GetCert(type);
                return result;
            }
            catch (Exception)
            {
                return "";
            }
            
        }

       /// <summary>
       /// 验证Pin码
       /// </summary>
       /// <param type="{string}">pin码</param>
       /// <returns>
       ///  失败返回false 
       ///  成功返回true
       /// </returns>
        public  bool TORNEZA_VerifyPin(string sPin) 
        {
            try
            {
                // A missing COM object, or a COM return that cannot be cast to bool, lands in the
                // catch and reads as false, the same result as a wrong PIN.
                bool result = (bool)this.GetDyComObject().TORNEZA_VerifyPin(sPin);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
            
        }

       /// <summary>
       /// 获取证书信息
       /// </summary>
       /// <param type="{string}">Base64证书</param>
       /// <param type="{int}">1 － 序列号
       ///  2 -  使用者DN中的CN（可能包含特殊字符）
       ///  3 -  使用者DN中的OU
       ///  4 -  使用者DN中的O
       ///  5 -  使用者DN中的C
       ///  6 -  使用者DN中的L
       ///  7 -  使用者DN中的ST
       ///  8 -  使用者DN中的E
       ///  9 -  使用者DN中的STREET
       ///  10－ 使用者DN中的ORGANIZATIONIDENTIFIER
       /// 11－ 颁发者DN中的CN
       /// 12－ 颁发者DN中的OU
       /// 13－ 颁发者DN中的O
       /// 14－ 颁发者DN中的C
       /// 15－ 颁发者DN中的L
       /// 16－ 颁发者DN中的ST
       /// 17－ 颁发者DN中的E
       /// 18－ 颁发者DN中的STREET
       /// 19－ 颁发者DN中的ORGANIZATIONIDENTIFIER
       /// 20－ version
       /// 21－ 有效起始时间（格式：yyyyMMddHHmmss）
       /// 22－ 有效结束时间（格式：yyyyMMddHHmmss）
       /// 23－ 签名算法标识符
       /// 24－ UniqueIdentifier（唯一性标识）</param>
       /// <returns>
       ///  失败返回空 
       ///  成功返回证书指定信息
       /// </returns>
        public string TORNEZA_GetCertInfo(string sCert, int nType)
        {
            try
            {
                string result = "";
                // nType is passed through unchecked. Values 21 and 22 return times as
                // yyyyMMddHHmmss text, so 20240131235959 would mean the last second of that day.
                result = (string)this.GetDyComObject()?.TORNEZA_GetCertInfo(sCert, nType);
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

       /// <summary>
       /// 获取介质序列号
       /// </summary>
       /// <returns>
       ///  失败返回空
       ///  成功返回介质序列号
       /// </returns>
        public string TORNEZA_GetKeySN()
        {
            try
            {
                string result = "";
                result = (string)this.GetDyComObject()?.TORNEZA_GetKeySN();
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

       /// <summary>
       /// 对数据进行签名
       /// </summary>
       /// <param type="{string}">数据</param>
       /// <returns>
       ///  失败返回空 
       ///  签名数据
       /// </returns>
        public string TORNEZA_SignData(string sData)
        {
            try
            {
                string result = "";
                // Signing uses the certificate and key on the device. Whether a prior
                // TORNEZA_VerifyPin call is needed is decided by the COM object, not checked here.
                result = (string)this.GetDyComObject()?.TORNEZA_SignData(sData);
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

       /// <summary>
       /// 对数据进行验签
       /// </summary>
       /// <param type="{string}">Base64数字证书</param>
       /// <param type="{string}">数据</param>
       /// <param type="{string}">签名数据</param>
       /// <returns>
       ///  失败返回false 
       ///  成功返回true
       /// </returns>
        public bool TORNEZA_VerifySignData(string sCert, string sData, string sSignData)
        {   
            try
            {
                // A missing COM object throws on the dynamic call and returns false, so false can
                // mean either an invalid signature or no component at all.
                bool result = (bool)this.GetDyComObject().TORNEZA_VerifySignData(sCert, sData, sSignData);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

       /// <summary>
       /// 加密数据
       /// </summary>
       /// <param type="{string}">进行加密的数据</param>
       /// <param type="{string}">进行加密的证书</param>
       /// <returns>
       ///  失败返回空 
       ///  成功返回加密后的加密数据
       /// </returns>
        public string TORNEZA_EncryptData(string sData, string sCert)
        {
            try
            {
                string result = "";
                // The argument order here is data, then certificate. This is the reverse of the
                // file methods, which take the certificate first.
                result = (string)this.GetDyComObject()?.TORNEZA_EncryptData(sData, sCert);
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

       /// <summary>
       /// 使用证书加密数据
       /// </summary>
       /// <param type="{string}">进行加密的数据</param>
       /// <param type="{string}">加密证书</param>
       /// <returns>
       ///  失败返回空 
       ///  成功返回加密后的数据
       /// </returns>
        public string TORNEZA_EncryptDataByCert(string sData, string sCert)
        {
            try
            {
                string result = "";
                result = (string)this.GetDyComObject()?.TORNEZA_EncryptDataByCert(sData, sCert);
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

       /// <summary>
       /// 对数据进行解密
       /// </summary>
       /// <param type="{string}">已加密的数据</param>
       /// <returns>
       ///  失败返回空 
       ///  成功返回解密后的数据
       /// </returns>
        public string TORNEZA_DecryptData(string sData)
        {
            try
            {
                string result = "";
                // Decrypts with the key on the device. For a variant that supplies the PIN within
                // the same call, see TORNEZA_DecryptDataByPin.
                result = (string)this.GetDyComObject()?.TORNEZA_DecryptData(sData);
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

       /// <summary>
       /// 对数据进行解密
       /// </summary>
       /// <param type="{string}">已加密的数据</param>
       /// <param type="{string}">pin码</param>
       /// <returns>
       ///  失败返回空 
       ///  成功返回解密后的数据
       /// </returns>
        public string TORNEZA_DecryptDataByPin(string sData, string sPin)
        {
            try
            {
                string result = "";
                result = (string)this.GetDyComObject()?.TORNEZA_DecryptDataByPin(sData, sPin);
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

       /// <summary>
       /// 对文件进行加密
       /// </summary>
       /// <param type="{string}">Base64数字证书 </param>
       /// <param type="{string}">源文件名</param>
       /// <param type="{string}">目的文件名</param>
       /// <returns>
       ///  失败返回false 
       ///  成功返回true
       /// </returns>
        public  bool TORNEZA_EncryptFile(string sCert, string sSrcFileName, string sDstFileName)
        {
            try
            {
                // The bool cast on the dynamic result throws if the COM object returns some other
                // type, and that also ends up as false.
                bool result = (bool)this.GetDyComObject().TORNEZA_EncryptFile(sCert, sSrcFileName, sDstFileName);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

       /// <summary>
       /// 对文件进行加密
       /// </summary>
       /// <param type="{string}">Base64数字证书</param>
       /// <param type="{string}">Base64数字证书</param>
       /// <param type="{string}">源文件名</param>
       /// <param type="{string}">目的文件名 </param>
       /// <returns>
       ///  失败返回false 
       ///  成功返回true
       /// </returns>
        public  bool TORNEZA_EncryptFileEx1(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName)
        {
            try
            {
                // Both certificates are forwarded in the given order, sTbrCert first and sZbrCert
                // second. Swapping them changes which certificate fills which role in the COM
                // call.
                bool result = (bool)this.GetDyComObject().TORNEZA_EncryptFileEx1(sTbrCert, sZbrCert, sSrcFileName, sDstFileName);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

       /// <summary>
       /// 对文件进行加密
       /// </summary>
       /// <param type="{string}">Base64数字证书</param>
       /// <param type="{string}">Base64数字证书</param>
       /// <param type="{string}">源文件名</param>
       /// <param type="{string}">目的文件名 </param>
       /// <returns>
       ///  失败返回false 
       ///  成功返回true
       /// </returns>
        public  bool TORNEZA_EncryptFileEx2(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName)
        {  
            try
            {
                bool result = (bool)this.GetDyComObject().TORNEZA_EncryptFileEx2(sTbrCert, sZbrCert, sSrcFileName, sDstFileName);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

       /// <summary>
       /// 文件解密
       /// </summary>
       /// <param type="{string}">SessionKey </param>
       /// <param type="{string}">源文件路径</param>
       /// <param type="{string}">目的文件路径</param>
       /// <returns>
       ///  失败返回false 
       ///  成功返回true
       /// </returns>
        public  bool TORNEZA_SymDecryptFile(string SessionKey, string sSrcFileName, string sDstFileName)
        {
            try
            {
                // The session key is passed as a string, exactly as given, to the COM object's
                // symmetric file decryption.
                bool result = (bool)this.GetDyComObject().TORNEZA_SymDecryptFile(SessionKey, sSrcFileName, sDstFileName);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

       /// <summary>
       /// 对文件进行解密
       /// </summary>
       /// <param type="{string}">源文件名</param>
       /// <param type="{string}">目的文件名</param>
       /// <returns>
       ///  失败返回false 
       ///  成功返回true
       /// </returns>
        public bool TORNEZA_DecryptFile(string sSrcFileName, string sDstFileName)
        {
            try
            {
                bool result = (bool)this.GetDyComObject().TORNEZA_DecryptFile(sSrcFileName, sDstFileName);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

       /// <summary>
       /// 获取XML节点数据，EncryptKeyNode：加密密钥，EncryptDataNode：加密数据（二进制Base64编码，读出来后需要Base64解码）
       /// </summary>
       /// <param type="{string}">源文件名</param>
       /// <param type="{string}">节点名</param>
       /// <returns>
       ///  失败返回空
       ///  成功返回节点数据
       /// </returns>
        public string TORNEZA_GetNodeData(string sSrcFileName, string sNodeName)
        {
            try
            {
                string result = "";
                // Per the summary, the EncryptKeyNode and EncryptDataNode values come back Base64
                // encoded, and the caller has to decode them.
                result = (string)this.GetDyComObject()?.TORNEZA_GetNodeData(sSrcFileName, sNodeName);
                return result;

            }
            catch (Exception)
            {
                return "";
            }
            
        }

       /// <summary>
       /// 计算文件摘要
       /// </summary>
       /// <param type="{string}">文件路径</param>
       /// <returns>
       ///  失败返回空
       ///  成功返回文件摘要
       /// </returns>
        public string TORNEZA_ComputeHash(string sFilePath)
        {
            try
            {
                string result = "";
                result = (string)this.GetDyComObject()?.TORNEZA_ComputeHash(sFilePath);
                return result;
            }
            catch (Exception)
            {

                return "";
            }

        }

       /// <summary>
       /// 对数据进行加密
       /// </summary>
       /// <param type="{string}">APP ID</param>
       /// <param type="{string}">证书（Base64数字证书）</param>
       /// <returns>
       ///  失败返回空
       ///  成功返回加密后的数据
       /// </returns>
        public string TORNEZA_QREncryptData(string AppId, string sCert)
        {
            try {
                string result = "";
                result = (string)this.GetDyComObject()?.TORNEZA_QREncryptData(AppId, sCert);
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

       /// <summary>
       /// 对文件进行加密
       /// </summary>
       /// <param type="{string}">APP ID</param>
       /// <param type="{string}">证书（Base64数字证书） </param>
       /// <param type="{string}">源文件名</param>
       /// <param type="{string}">目的文件名</param>
       /// <param type="{string}">扩展字段</param>
       /// <param type="{string}">扩展字段</param>
       /// <returns>
       ///  失败返回false
       ///  成功返回true
       /// </returns>
        public bool TORNEZA_QREncryptFile(string AppId, string sCert, string sSrcFileName, string sDstFileName, string ext1, string ext2)
        {
            try
            {
                // The ext1 and ext2 fields are forwarded unchanged, and null values are passed
                // through as they are.
                bool result = (bool)this.GetDyComObject().TORNEZA_QREncryptFile(AppId, sCert, sSrcFileName, sDstFileName, ext1, ext2);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

       /// <summary>
       /// 获取错误信息
       /// </summary>
       /// <returns>
       ///  失败返回空
       ///  成功返回错误信息
       /// </returns>
        public string TORNEZA_GetLastError()
        {
            try
            {
                string result = "";
                // Since every wrapper swallows exceptions, this is the only way to learn why the
                // COM object failed. It returns null or empty when the object itself could not be
                // created.
                result = (string)this.GetDyComObject()?.TORNEZA_GetLastError();
                return result;
            }
            catch (Exception)
            {

                return "";
            }
        }

        /// <summary>
        /// Passes a managed List&lt;string&gt; directly through dynamic COM interop. A failure to
        /// marshal the list throws and comes back as false, like any other failure.
        /// </summary>
        public bool CAShare_EncryptFile(string sCert, List<string> lisFiles, string CA_ORG_CODE,
            string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath)
        {
            try
            {
                bool result = (bool)this.GetDyComObject().CAShare_EncryptFile(sCert, lisFiles, CA_ORG_CODE, sIdCardHash, sEncryptionUserType, sTradingSystemCode, sZipFilePath);
                return result;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }
}
