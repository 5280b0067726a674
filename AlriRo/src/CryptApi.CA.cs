/*
 * Adds certificate-authority entry points to CryptApi that work on the state kept by the main
 * partial class: errMsg, the config paths and the key and CA entries. TORNEZA_SetPID reads
 * iteminfo.json under basePath and picks the two config file names for a project id. It then
 * repoints path, pathReg and CryptoHelper.keyPath, so it has to run before the key or regex config
 * is read if a project-specific setup is wanted. CA_EncryptSessionKey uses the key's encryption
 * certificate when no certificate is passed. SelectSignCertificate reloads the key's certificates
 * through GetKeyCAEntity before choosing one.
 */
using AlriRo.Model;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace AlriRo
{
    public partial class CryptApi
    {
        /// <summary>
        /// 设置证书属性类型
        /// </summary>
        /// <param name="nCertType"></param>
        public void CA_SetCertType(int nCertType)
        {
            LogHelper.ShowMsg("TORNEZA_SetCertType");
            LogHelper.ShowMsg("nCertType="+ nCertType);
            // Inverts the flag: 0 is stored as 1, and every other value, negative ones included,
            // is stored as 0.
            iCertType = (nCertType==0? 1: 0);
        }


        /// <summary>
        /// 数字证书方式加密会话秘钥 CA_EncryptSessionKey
        /// </summary>
        /// <param name="sData">被加密数据</param>
        /// <param name="sCert">加密证书</param>
        /// <returns></returns>
        public string CA_EncryptSessionKey(string sData, string sCert)
        {
            string result = "";
            try
            {
                LogHelper.ShowMsg("CA_EncryptSessionKey");
                if (string.IsNullOrEmpty(sCert))
               {
                   // Type 1 selects the key certificate with KeyUsage 2. That call returns an
                   // empty string when no key is present or no configured CA matches, and the
                   // empty string is then handed to the encryptor as is.
                   sCert = TORNEZA_GetCert(1);
                }

                // The plaintext is turned into Base64 of its UTF-8 bytes before enveloping. The
                // envelope therefore carries the Base64 text, not the raw string;
                // TORNEZA_EncryptDataByCert skips this step.
                sData = Base64Utility.EncodeBase64("utf-8",sData);

               // Uses the same enveloping call as TORNEZA_EncryptDataByCert and the
               // CAShare_EncryptFile variants.
               result = CryptoHelper.EncEnvStr4BC(sData, sCert);
            }
            catch (Exception exp)
            {
                // Any failure, including one inside TORNEZA_GetCert, ends here: the result stays
                // empty and the message is kept for TORNEZA_GetLastError.
                errMsg = exp.Message;
                LogHelper.ShowMsg("CA_EncryptSessionKey:"+exp.StackTrace);
            }
            return result;
        }


        /// <summary>
        /// 判断是否需要升级,此接口暂时用不到
        /// </summary>
        /// <returns></returns>
        public bool CA_IsNeedUpdateAssitant()
        {
            LogHelper.ShowMsg("CA_IsNeedUpdateAssitant");
            return false;
        }

        #region 未实现的接口

        /// <summary>
        /// CA操作 取最后一次的错误描述,此接口未实现
        /// </summary>
        /// <param name="sError"></param>
        /// <returns></returns>
        public int CA_GetLastError(string sError)
        {
            LogHelper.ShowMsg("CA_GetLastError");
            return -1;
        }

        /// <summary>
        /// 投标文件加解密模块-文件用投标人开发证书加密,此接口未实现
        /// </summary>
        /// <param name="sSrcFileName"></param>
        /// <param name="sDstFileName"></param>
        /// <param name="sCert"></param>
        /// <returns></returns>
        public bool CA_EncryptFileByTbrDevCert(string sSrcFileName, string sDstFileName, string sCert)
        {
            LogHelper.ShowMsg("CA_EncryptFileByTbrDevCert");

            return false;
        }


        /// <summary>
        /// 投标文件加解密模块-查看招标文件,此接口未实现
        /// </summary>
        /// <param name="sSrcFileName"></param>
        /// <param name="sDstFileName"></param>
        /// <returns></returns>
        public bool CA_DecryptFileByTbrCert(string sSrcFileName, string sDstFileName)
        {
            LogHelper.ShowMsg("CA_DecryptFileByTbrCert");
            return false;
        }


        /// <summary>
        /// 投标文件加解密模块-文件加密,用秘钥进行加密,此接口未实现
        /// </summary>
        /// <param name="sSrcFileName"></param>
        /// <param name="sDstFileName"></param>
        /// <returns></returns>
        public bool CA_EncryptFileBySessionKey(string sSrcFileName, string sDstFileName)
        {
            LogHelper.ShowMsg("CA_EncryptFileBySessionKey");
            return false;
        }


        /// <summary>
        /// CA操作 取得工具箱生成的对称密钥,此接口未实现
        /// </summary>
        /// <returns></returns>
        public string CA_GetSessionKey()
        {
            LogHelper.ShowMsg("CA_GetSessionKey");
            string result = "";
            return result;
        }

        #endregion

        /// <summary>
        /// 通过项目id设置配置文件
        /// </summary>
        /// <param name="pid"></param>
        public bool TORNEZA_SetPID(string pid)
        {
            bool ret = false;
            try
            {
                //初始化配置文件 每个项目id有 1.ukey配置 2.reg配置
                string itemPath = basePath + "\\iteminfo.json";
                List<ItemModel> itemEntityList = new List<ItemModel>();
                // The file holds a JSON array of ItemModel; each project id is expected to have
                // one entry of type 01 (key config) and one of type 02 (regex config).
                string json = System.IO.File.ReadAllText(itemPath);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                itemEntityList = serializer.Deserialize<List<ItemModel>>(json);
                //配置文件1
                if (itemEntityList.Where(u => u.itemId == pid && u.configFileType == "01").Count() != 1)
                {
                    // A count other than one records the message but does not return; the
                    // assignments below still run.
                    errMsg = "配置文件异常";
                }
                //配置文件2
                if (itemEntityList.Where(u => u.itemId == pid && u.configFileType == "02").Count() != 1)
                {
                    errMsg = "配置文件异常";
                }
                // With no matching entry, FirstOrDefault yields null and reading configFileName
                // throws, so the catch returns false. If only the 02 lookup fails, path has
                // already been changed while pathReg and CryptoHelper.keyPath keep their old
                // values.
                path = basePath + "\\" + itemEntityList.Where(u => u.itemId == pid && u.configFileType == "01").FirstOrDefault().configFileName;
                pathReg = basePath + "\\" + itemEntityList.Where(u => u.itemId == pid && u.configFileType == "02").FirstOrDefault().configFileName;
                // CryptoHelper reads its key path from this static member, so it must be kept in
                // step with path, as the constructor also does.
                CryptoHelper.keyPath = path;

                ret = true;
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("TORNEZA_SetPID:" + exp.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// 获取锁内签名证书（无锁或无签名证书时为null）
        /// </summary>
        public CertificateX SelectSignCertificate()
        {
            errMsg = "";
            try
            {
                CertificateCollectionX collectionX = new CertificateCollectionX();
                // May leave collectionX as the empty collection made above, when no key entity is
                // found or the driver file is missing. The selection then runs on that empty
                // collection, and errMsg may hold the missing-driver message.
                GetKeyCAEntity(ref collectionX);
                return collectionX.SelectSignCertificate();
            }
            catch (Exception exp)
            {
                errMsg = exp.Message;
                LogHelper.ShowMsg("SelectSignCertificate:" + exp.StackTrace);
                return null;
            }
        }
    }
}
