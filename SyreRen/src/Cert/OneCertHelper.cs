/*
 * Wraps a COM certificate library and related key helpers. They read a USB key's serial number,
 * drive key-pair generation, PKCS#10 export and certificate import on that key, prune unused key
 * containers, and turn installed certificates into CertificateModel objects and HTML table rows.
 * Methods returning RetEntity set code to "200" on their success path, put a readable reason in
 * msg otherwise, and catch and log exceptions through LogHelper. GetCertificateModel is the shared
 * parser: GetCertInfo, GeCerttList and GetCertList load a certificate collection and pass each
 * certificate through it. Container pruning compares the names GetAllContainerName reports for a
 * device with the containers of the certificates still in use.
 */
using certreqLib;
using MitaVo;
using SyreRen.Log;
using SyreRen.Reg;
using SyreRen.USB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SyreRen.Cert
{
    /// <summary>
    /// 证书相关帮助类
    /// </summary>
    public static class OneCertHelper
    {
        #region 公共

        /// <summary>
        /// 检测控件是否安装
        /// </summary>
        /// <returns></returns>
        public static bool IsInstall()
        {
            // Installation is judged only by whether this HKLM registry key exists; no component
            // is created or loaded.
            return RegistryHelper.LocalMachineIsExsit(@"SOFTWARE\CLASSES\INTERFACE\{1D810EBD-446A-4AE1-8BD7-F9226EF648BC}\PROXYSTUBCLSID32");
        }
        /// <summary>
        /// 安全分割获取数组
        /// </summary>
        /// <param name="strArr"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetArrAt(string[] strArr, int index)
        {
            try
            {
                // An index past the end returns an empty string, e.g. a two-element array with
                // index 2. A null array or a negative index throws inside the try and also yields
                // an empty string after logging.
                if (strArr.Length - 1 < index)
                {
                    return "";
                }
                return strArr[index];
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                return "";
            }
        }
        /// <summary>
        /// 安全截取字符串
        /// </summary>
        /// <param name="inStr"></param>
        /// <param name="begin"></param>
        /// <returns></returns>
        public static string GetSubStr(string inStr, int begin)
        {
            try
            {
                if (string.IsNullOrEmpty(inStr))
                {
                    return "";
                }
                // A begin at or beyond the length returns the whole input rather than an empty
                // string: ("N", 1) gives "N", while ("N123", 1) gives "123". A negative begin
                // throws and the catch returns an empty string.
                if (inStr.Length - 1 < begin)
                {
                    return inStr;
                }
                return inStr.Substring(begin);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                return "";
            }
        }
        /// <summary>
        /// 获取加密锁
        /// </summary>
        /// <returns></returns>
        public static string GetSMKeyNo(Boolean isGm = false)
        {
            string sDeviceSN = "";
            try
            {
                // isGm selects a single library. Otherwise the second library path is tried only
                // when the first gives a null or empty serial. An exception from either lookup is
                // logged, and the serial read so far, possibly empty, is returned.
                if (isGm)
                {
                    sDeviceSN = SKFHelper.GetKeyNo("SKFAPI30910.dll");//WS2
                }
                else
                {
                    sDeviceSN = SKFHelper.GetKeyNo("SKF_APP.dll");//WS
                    if (string.IsNullOrEmpty(sDeviceSN))
                    {
                        sDeviceSN = SKFHelper.GetKeyNo(@"C:\Program Files (x86)\HTDriver\30686\GEA.dll");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
            }
            return sDeviceSN;
        }
        /// <summary>
        /// 获取加密锁
        /// </summary>
        /// <param name="dllPath"></param>
        /// <returns></returns>
        public static string GetKeyNo4SKF(string dllPath)
        {
            string sDeviceSN = "";
            try
            {
                // Same lookup as GetSMKeyNo but with a path chosen by the caller; failures are
                // logged and give an empty string.
                sDeviceSN = SKFHelper.GetKeyNo(dllPath);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
            }
            return sDeviceSN;
        }
        public static string GetKeyNo()
        {
            string sDeviceSN = "";
            // The second lookup runs only when the first gives null or empty data. There is no
            // try/catch here, so exceptions from KeyHelper reach the caller.
            sDeviceSN = KeyHelper.GetKeyNoByOcxToChen().data;
            if (string.IsNullOrEmpty(sDeviceSN))
            {
                sDeviceSN = KeyHelper.GetKeyNoByHD_GetDevID().data;
            }
            return sDeviceSN;
        }
        /// <summary>
        /// 获取加密锁号
        /// </summary>
        /// <returns></returns>
        public static RetEntity<List<string>> GetAllDeviceSN()
        {
            RetEntity<List<string>> ret = new RetEntity<List<string>>();
            try
            {
                certreqLib.genreq _GenerateReq = new certreqLib.genreq();
                string strKey = _GenerateReq.GetAllDeviceSN();
                // An empty result fills only msg and leaves code unset, which callers must treat
                // as failure.
                if (string.IsNullOrEmpty(strKey))
                {
                    ret.msg = "未获取到锁号！";
                    return ret;
                }
                ret.code = "200";
                // Serials come back separated by ';', possibly with a trailing ';'. "A;B;" is
                // trimmed to "A;B" and split into ["A", "B"]. An interior empty entry, as in
                // "A;;B", is kept as an empty string.
                ret.data = strKey.TrimEnd(';').Split(';').ToList();
                return ret;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
                return ret;
            }

        }
        /// <summary>
        /// 验证用户口令
        /// </summary>
        /// <param name="sDeviceSN"></param>
        /// <param name="sUserPin"></param>
        /// <returns></returns>
        public static RetEntity<string> VerifyUserPin(string sDeviceSN, string sUserPin)
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                certreqLib.genreq _GenerateReq = new certreqLib.genreq();
                int nRet = _GenerateReq.VerifyUserPin(sDeviceSN, sUserPin);
                // The library reports failure as 0. Any other value counts as success and sets
                // code "200" with no data.
                if (nRet == 0)
                {
                    ret.msg = "密码不对！";
                    return ret;
                }
                ret.code = "200";
                return ret;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
                return ret;
            }
        }

        /// <summary>
        /// 生成密钥对
        /// </summary>
        /// <param name="sDeviceSN"></param>
        /// <param name="sContainerName"></param>
        /// <param name="iKeyType"></param>
        /// <param name="bSign"></param>
        /// <returns></returns>
        public static RetEntity<string> GenerateKeyPair(string sDeviceSN,string sContainerName,int iKeyType,int bSign)
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                certreqLib.genreq _GenerateReq = new certreqLib.genreq();
                int nRet = _GenerateReq.GenerateKeyPair(sDeviceSN, sContainerName, iKeyType, bSign);
                // Same convention as VerifyUserPin: 0 is failure and any other return is success.
                if (nRet == 0)
                {
                    ret.msg = "生成密钥对失败！";
                    return ret;
                }
                ret.code = "200";
                return ret;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
                return ret;
            }
        }

        /// <summary>
        /// 导出PKCS10
        /// </summary>
        /// <param name="sDeviceSN"></param>
        /// <param name="sContainerName"></param>
        /// <param name="sDN"></param>
        /// <param name="bSign"></param>
        /// <returns></returns>
        public static RetEntity<string> ExportPKCS10(string sDeviceSN, string sContainerName, string sDN, int bSign)
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                sDN = "CN=name, OU=SMARTCA R&D, O=SMARTCA, L=\\,南京, ST=Nj, C=CN, E=mail@ca.example,";
                certreqLib.genreq _GenerateReq = new certreqLib.genreq();
                string str = _GenerateReq.ExportPKCS10(sDeviceSN, sContainerName, sDN, bSign);
                // A null or empty request string is failure; on success data holds the string the
                // library returned.
                if (string.IsNullOrEmpty(str))
                {
                    ret.msg = "导出PKCS10失败！";
                    return ret;
                }
                ret.code = "200";
                ret.data = str;
                return ret;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
                return ret;
            }
        }

        /// <summary>
        /// 导入签名证书
        /// </summary>
        /// <param name="sDeviceSN"></param>
        /// <param name="sContainerName"></param>
        /// <param name="sCert"></param>
        /// <returns></returns>
        public static RetEntity<string> ImportSignCert(string sDeviceSN, string sContainerName, string sCert)
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                certreqLib.genreq _GenerateReq = new certreqLib.genreq();
                int nRet = _GenerateReq.ImportSignCert(sDeviceSN, sContainerName, sCert);
                // A return of 0 is failure; any other value gives code "200".
                if (nRet == 0)
                {
                    ret.msg = "导入签名证书失败！";
                    return ret;
                }
                ret.code = "200";
                return ret;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
                return ret;
            }
        }

        /// <summary>
        /// 导入加密证书
        /// </summary>
        /// <param name="sDeviceSN"></param>
        /// <param name="sContainerName"></param>
        /// <param name="sCert"></param>
        /// <param name="sPriKeyCipher"></param>
        /// <returns></returns>
        public static RetEntity<string> ImportEncCert(string sDeviceSN, string sContainerName, string sCert, string sPriKeyCipher)
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                certreqLib.genreq _GenerateReq = new certreqLib.genreq();
                int nRet = _GenerateReq.ImportEncCert(sDeviceSN, sContainerName, sCert, sPriKeyCipher);
                // The certificate and the private-key cipher are imported in one library call, so
                // one 0 result covers both.
                if (nRet == 0)
                {
                    ret.msg = "导入加密证书和加密密钥对失败！";
                    return ret;
                }
                ret.code = "200";
                return ret;
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
                return ret;
            }
        }
        #region cfca控件检测空容器

        public static string GetAllContainerName(string sDeviceSN)
        {
            string name = "";
            try
            {
                // An empty serial skips the COM call and returns an empty string, as does any
                // exception. Callers split the result on '&', so an empty string becomes a single
                // empty entry.
                if (!string.IsNullOrEmpty(sDeviceSN))
                {
                    ISOFClient client = new SOFClient();
                    name = client.SOF_GetAllContainerName(sDeviceSN);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
            }
            return name;
        }
        public static void DeleteContainer(string sDeviceSN,string newContainerName)
        {
            try
            {
                // Each non-empty container listed for the device, other than newContainerName, is
                // passed to DeleteContainer. Empty entries, such as one made by a trailing '&',
                // are skipped. For "A&B&" with newContainerName "B", only A is deleted. Delete
                // results are not checked, and an exception ends the loop through the catch.
                string containNames = GetAllContainerName(sDeviceSN);
                string[] containNamearr = containNames.Split(new char[] { '&' });
                foreach (string containName in containNamearr)
                {
                    if ( containName == newContainerName)
                    { continue; }
                    if (string.IsNullOrEmpty(containName))
                    {
                        continue;
                    }
                    ISOFClient m_SOFClient = new SOFClient();
                    int nRet = m_SOFClient.DeleteContainer(sDeviceSN, containName);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
            }
        }
        public static void DeleteContainer(string sDeviceSN, string cspName,string newContainerName)
        {
            try
            {
                // Pruning runs only for a non-empty serial and a CSP name containing "HaiTai" or
                // "HSIC"; otherwise nothing happens. A null cspName with a non-empty serial throws
                // and is logged. Unlike the two-argument overload, this loop does not skip empty
                // names from the split.
                if(!string.IsNullOrEmpty(sDeviceSN)&& (cspName.IndexOf("HaiTai")>-1 || cspName.IndexOf("HSIC") > -1))
                {
                    LogHelper.WriteLog(string.Format("sDeviceSN:{0},cspName:{1},newContainerName:{2}", sDeviceSN, cspName, newContainerName));
                    string containNames = GetAllContainerName(sDeviceSN);
                    LogHelper.WriteLog(string.Format("GetAllContainerName:{0}", containNames));
                    string[] containNamearr = containNames.Split(new char[] { '&' });
                    foreach (string containName in containNamearr)
                    {
                        if (containName == newContainerName)
                        { continue; }
                        ISOFClient m_SOFClient = new SOFClient();
                        LogHelper.WriteLog(string.Format("DeleteContainer=sDeviceSN:{0},sContainerName:{1}", sDeviceSN, containName));
                        int nRet = m_SOFClient.DeleteContainer(sDeviceSN, containName);
                    }
                }
               
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
            }
        }
        /// <summary>
        /// 检测空容器
        /// </summary>
        /// <param name="lisCert"></param>
        /// <returns></returns>
        public static RetEntity<string> CheckEmptyContainer(List<CertificateModel> lisCert)
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                string nowContainerName = "";
                //获取加密锁
                string sDeviceSN = lisCert[0].DeviceSN;

                // The serial is taken from the first model only. An empty list throws at
                // lisCert[0], and the catch returns code "404".
                if (string.IsNullOrEmpty(sDeviceSN))
                {
                    ret.code = "404";
                    ret.msg = "未获取到锁号";
                    return ret;
                }
                // Container names are joined with no separator. A device container therefore
                // counts as in use when its name appears anywhere in this combined string,
                // including inside a longer name.
                foreach (CertificateModel model in lisCert)
                {
                    nowContainerName += model.ContainerName;
                }

                string allContainerName = GetAllContainerName(sDeviceSN);
                bool flag = false;
                //判断是否有空容器

                foreach (string containerName in allContainerName.Split(new char[] { '&' }))
                {
                    // The first name not found sets flag and ends the loop. Empty entries always
                    // pass because IndexOf("") is 0. Example: models with containers K1 and K2
                    // give "K1K2"; a device listing "K1&K3" stops at K3 and reports an empty
                    // container.
                    if (nowContainerName.IndexOf(containerName) > -1)
                    {
                        continue;
                    }
                    flag = true;
                    break;
                }

                // Code "200" here means an empty container was found. When none is found, code
                // stays unset and only msg is filled.
                if (flag)
                {
                    ret.code = "200";
                    ret.msg = "检测到空容器";
                    return ret;
                }
                else
                {
                    ret.msg = "未检测到空容器";
                    return ret;
                }
            }
            catch (Exception ex)
            {
                ret.code = "404";
                ret.msg = "空容器检测：" + ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
                return ret;
            }

        }
        /// <summary>
        /// 删除容器
        /// </summary>
        /// <param name="lisCert"></param>
        /// <returns></returns>
        public static RetEntity<string> DeleteContainer(string sDeviceSN,List<CertificateModel> lisCert)
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                string nowContainerName = "";
                // Uses the same substring test as CheckEmptyContainer. Each device container whose
                // name does not occur in the joined in-use names is deleted. Empty entries are
                // skipped because IndexOf("") is 0.
                foreach (CertificateModel model in lisCert)
                {
                    nowContainerName += model.ContainerName;
                }
                //获取证书索引列表
                string allContainerName = GetAllContainerName(sDeviceSN);
                LogHelper.WriteLog(string.Format("GetAllContainerName=sDeviceSN:{0},allContainerName:{1}", sDeviceSN, allContainerName));
                foreach (string containerName in allContainerName.Split(new char[] { '&' }))
                {
                    if (nowContainerName.IndexOf(containerName) > -1)
                    {
                        continue;
                    }
                    ISOFClient m_SOFClient = new SOFClient();
                    LogHelper.WriteLog(string.Format("DeleteContainer=sDeviceSN:{0},sContainerName:{1}", sDeviceSN, containerName));
                    int nRet = m_SOFClient.DeleteContainer(sDeviceSN, containerName);
                }

                // Code "200" is returned once the loop finishes, whatever each DeleteContainer
                // call returned; only an exception produces the failure message.
                ret.code = "200";
                ret.msg = "操作成功！";
                return ret;
            }
            catch (Exception ex)
            {
                ret.msg = "删除失败："+ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
                return ret;
            }

        }

        public static string[] DelArraySame(string[] TempArray)
        {
            ArrayList MyAl = new ArrayList();
            // Keeps the first occurrence of each value in input order using a linear Contains
            // check, e.g. ["a", "b", "a"] becomes ["a", "b"]. Comparison is exact and
            // case-sensitive, and a null array throws to the caller.
            for (int i = 0; i < TempArray.Length; i++)
            {
                if (!MyAl.Contains(TempArray[i]))
                {
                    MyAl.Add(TempArray[i]);
                }
            }
            string[] Return = (string[])MyAl.ToArray(typeof(string));
            return Return;
        }
        #endregion

        /// <summary>
        /// 获取更友好的subject里的CN
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        public static string GetSubjectCN(string subject)
        {
            string subjectCN = "";
            try
            {
                // Splits on the literal "CN =" (with a space), takes the text up to the next
                // comma, trims it and removes every '@'. Example: "O=x, CN = a@b@c, C=y" gives
                // "abc". A subject without "CN =" makes index [1] throw, and the catch returns an
                // empty string.
                string[] subjectCNArr = subject.Split(new string[] { "CN =" }, StringSplitOptions.None)[1].Split(new char[] { ',' })[0].Trim().Split(new char[] { '@' });

                subjectCN = string.Join("", subjectCNArr);
            }
            catch (Exception)
            {
                subjectCN = "";
            }
            return subjectCN;
        }
    
    public static string GetCertNo(string subject)
        {
            string certNo="";
            try
            {
                // Unlike GetSubjectCN, this splits on "CN=" with no space and joins the second and
                // fourth '@' parts: "CN=a@b@c@d, O=x" gives "b@d". Fewer than four parts, or no
                // "CN=", throws and yields an empty string.
                string[] subjectCNArr = subject.Split(new string[] { "CN=" }, StringSplitOptions.None)[1].Split(new char[] { ',' })[0].Trim().Split(new char[] { '@' });

                certNo = subjectCNArr[1] + "@" + subjectCNArr[3];
            }
            catch (Exception)
            {
                certNo = "";
            }
            return certNo;
        }

    /// <summary>
    /// 获取证书列表（无弹窗选择）
    /// </summary>
    /// <param name="caou"></param>
    /// <returns></returns>
    public static RetEntity<CertificateModel> GetCertInfo(string caou)
        {

            // With exactly one matching certificate it is returned without a dialog; with
            // more, the user picks one in a dialog.
            RetEntity<CertificateModel> ret = new RetEntity<CertificateModel>();
            try
            {
                CertificateModel certModel = new CertificateModel();
                ICertificateCollectionX cc = new CertificateCollectionX();

                // A non-empty caou limits loading to subjects that contain it; an empty one loads
                // with no subject filter.
                if (!string.IsNullOrEmpty(caou))
                {
                    cc.CF_Subject_Contains = caou;
                }
                cc.CF_KeyUsage = 32;//数字签名公钥作为签名数据校验和其它提供防抵赖功能的签名
                cc.Load();

                int certSize = cc.Size;
                if (certSize == 0)
                {
                    ret.msg = "未识别到证书！";
                    return ret;
                }
                if (certSize == 1)
                {
                    certModel = GetCertificateModel(cc.GetAt(0));
                    // A null model, or an empty CaName because the issuer is not one
                    // GetCertificateModel recognises, is reported as an unparsable certificate.
                    if (certModel == null || string.IsNullOrEmpty(certModel.CaName))
                    {
                        ret.msg = "无法解析该证书！";
                        return ret;
                    }
                    ret.data = certModel;
                    ret.code = "200";
                    return ret;
                }
                certreqLib.CertificateX cer = cc.SelectCertificateDialog();
                // A null return from the dialog is treated as no selection.
                if (cer == null)
                {
                    ret.msg = "请选择证书！";
                    return ret;
                }
                certModel = GetCertificateModel(cer);
                if (certModel == null || string.IsNullOrEmpty(certModel.CaName))
                {
                    ret.msg = "无法解析该证书！";
                    return ret;
                }
                ret.data = certModel;
                ret.code = "200";
                return ret;

            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // A COM failure is reported to the user as a control installation problem; only
                // the log keeps the exception text.
                LogHelper.WriteLog(ex.Message, ex);
                ret.msg = "CA控件安装异常，请关闭当前应用，重新安装！";
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                ret.msg = ex.Message;
                return ret;
            }

        }

        private static CertificateModel GetCertificateModel(CertificateX cer)
        {
            CertificateModel certModel = new CertificateModel();
            // The issuer is lowercased and tested against marker strings in a fixed order, and the
            // first match names CaName. An issuer that matches none returns a blank model with
            // CaName unset, which GetCertInfo and GeCerttList treat as a rejected certificate.
            string strCA = cer.Issuer.ToLower();
            string CaName = "";
            if (strCA.ToLower().IndexOf("jsca") >= 0)
            {
                CaName = "JSCA";
            }
            else if (strCA.ToLower().IndexOf("cfca") >= 0)
            {
                CaName = "CFCA";
            }
            else if (strCA.ToLower().IndexOf("gxca") >= 0)
            {
                CaName = "GXCA";
            }
            else if (strCA.ToLower().IndexOf("gmca") >= 0)
            {
                CaName = "GMCA";
            }
            else if (strCA.ToLower().IndexOf("天威诚信") >= 0)
            {
                CaName = "TWCA";
            }
            else
            {
                return certModel;
            }
            certModel.Content = cer.Content;
            // KeyUsage 2 is labelled as encryption; every other value, including 0, is labelled as
            // signing.
            string strUserAge = cer.KeyUsage == 2 ? "加密" : "签名";
            certModel.Subject = cer.Subject;

            certModel.CaName = CaName;
            certModel.SerialNumber = cer.SerialNumber;
            certModel.ProviderName = cer.ProviderName;
            certModel.Keybits = cer.Keybits;
            certModel.ContainerName = cer.ContainerName;
            certModel.NotBeforeSystemTime = cer.NotBeforeSystemTime;
            certModel.NotAfterSystemTime = cer.NotAfterSystemTime;
            certModel.UserAge = strUserAge;
            certModel.SignatureAlgorithm = cer.SignatureAlgorithm;
            certModel.DeviceSN = cer.DeviceSN;
            // Any algorithm name containing "rsa" in any case is typed RSA, and everything else is
            // typed SM2. A null SignatureAlgorithm throws here, and the exception goes to the
            // caller's catch.
            if (certModel.SignatureAlgorithm.ToLower().IndexOf("rsa") > -1)
            {
                certModel.CertType = "RSA";
            }
            else
            {
                certModel.CertType = "SM2";
            }

            if (CaName == "CFCA")
            {
                // The subject is split on '@', and GetArrAt reads missing positions as empty. For
                // "x@Yabc@name@d", CusName is "name", Zjhm is "abc" (first character dropped) and
                // the type letter is "y".
                string[] allArr = cer.Subject.Split(new char[] { '@' });
                certModel.CusName = GetArrAt(allArr, 2);
                certModel.Zjhm = GetSubStr(GetArrAt(allArr, 1), 1);
                certModel.CertNo = GetCertNo(cer.Subject);
                certModel.SubjectCN = certModel.CusName;
                // Substring(0, 1) throws when the second '@' part is empty or missing, and nothing
                // here catches it. Because the letter is lowercased, both cases of n, h, z and k
                // give "01", "0" gives "02", and any other letter also falls back to "01".
                string zjlxStr = GetArrAt(allArr, 1).Substring(0, 1).ToLower();
                if (zjlxStr.ToLower() == "n" || zjlxStr.ToLower() == "h" || zjlxStr.ToLower() == "z" || zjlxStr == "k")
                {
                    certModel.CusType = "01";
                }
                else if(zjlxStr=="0")
                {
                    certModel.CusType = "02";
                }
                else
                {
                    certModel.CusType = "01";
                }

                certModel.Zjlx = zjlxStr;
                // The extension value is Base64 text decoded with the gbk code page. A missing
                // extension stores an empty string, so GetCertListHtml's Contains check finds a
                // string for models from this branch.
                string extensionBase64 = cer.GetExtensionString("1.2.86.1",1);
                if (string.IsNullOrEmpty(extensionBase64))
                {
                    certModel.ExtensionString = "";
                }
                else
                {
                    string Info = EncDec.Base64Helper.DecodeBase64("gbk", extensionBase64);
                    certModel.ExtensionString = Info;
                }
                // This branch returns here; the GMCA and generic branches below fill CusName and
                // Zjhm in their own ways.
                return certModel;
            }
            if (CaName == "GMCA")
            {
                // Spaces are removed, and the text after the first case-insensitive "CN=" is read
                // as name@number@type. With CN last, "O=x,CN=a@b@02" gives CusName "a", Zjhm "b",
                // CusType "02" and Zjlx "0". Without a third part, CusType stays "01" and Zjlx
                // "N", and any type other than 01 or 02 keeps Zjlx "N". A subject with no "CN="
                // throws at index [1].
                string subjectTemp = cer.Subject.Replace(" ", "");
                string[] subjectsTemp = System.Text.RegularExpressions.Regex.Split(subjectTemp, "CN=", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string cnValue = subjectsTemp[1];

                string[] subjectArr = cnValue.Split(new char[] { '@' });

                certModel.CusName = subjectArr[0];
                certModel.Zjhm = "";
                certModel.CusType = "01";
                certModel.Zjlx = "N";
                if (subjectArr.Length >= 2)
                {
                    certModel.Zjhm = subjectArr[1];
                }
                if (subjectArr.Length == 3)
                {
                    certModel.CusType = subjectArr[2];
                }
                if (certModel.CusType == "01")
                {
                    certModel.Zjlx = "N";
                }
                else if (certModel.CusType == "02")
                {
                    certModel.Zjlx = "0";
                }
            }
            else
            {
                string subjectTemp = cer.Subject.Replace(" ", "");
                string[] subjectsTemp = System.Text.RegularExpressions.Regex.Split(subjectTemp, "CN=", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string cnValue = subjectsTemp[1];
                string Zjtemp = "";
                if (subjectTemp.IndexOf("2.5.4.1=") >= 0)
                {
                    Zjtemp = System.Text.RegularExpressions.Regex.Split(subjectTemp, "2.5.4.1=", System.Text.RegularExpressions.RegexOptions.IgnoreCase)[1].Split(new char[] { ',' })[0];
                }
                else if (subjectTemp.IndexOf("businessCategory=") >= 0)
                {
                    Zjtemp = System.Text.RegularExpressions.Regex.Split(subjectTemp, "businessCategory=", System.Text.RegularExpressions.RegexOptions.IgnoreCase)[1].Split(new char[] { ',' })[0];
                }
                // The customer type below is read from the original subject: "entCert" gives 01/N
                // and "userCert" gives 02/0. A subject with neither marker leaves CusType and Zjlx
                // unset.
                certModel.CusName =cnValue;
                certModel.Zjhm = Zjtemp;
                //个人证书EOU==userCert，单位证书EOU=entCert
                if (cer.Subject.IndexOf("entCert") >= 0)
                {
                    certModel.CusType = "01";
                    certModel.Zjlx = "N";
                }
                else if (cer.Subject.IndexOf("userCert") >= 0)
                {
                    certModel.CusType = "02";
                    certModel.Zjlx = "0";
                }
            }

            if (string.IsNullOrEmpty(certModel.CusName) || string.IsNullOrEmpty(certModel.Zjhm))
            {
                return certModel;
            }


            return certModel;
        }



        /// <summary>
        /// 获取证书列表
        /// </summary>
        /// <param name="lisCsp"></param>
        /// <returns></returns>
        public static RetEntity<List<CertificateModel>> GeCerttList(List<string> lisCsp)
        {

            RetEntity<List<CertificateModel>> ret = new RetEntity<List<CertificateModel>>();
            try
            {
                List<CertificateModel> lisCert = new List<CertificateModel>();
                ICertificateCollectionX cc = new CertificateCollectionX();
                // Interface 1, with the caller's CSP names joined by commas, is used only when
                // lisCsp contains none of the four listed providers. Otherwise interface 2 is used
                // and the names are not passed. Example: ["A", "B"] gives "A,B". A null lisCsp
                // throws and is reported through msg.
                if (!lisCsp.Contains("GarvedexTech Cryptographic Service Provider") 
                    && !lisCsp.Contains("EnterSafe ePass3003 CSP v1.0") 
                    && !lisCsp.Contains("CIDC Cryptographic Service Provider For JIT v1.0")
                    && !lisCsp.Contains("CIDC Cryptographic Service Provider For CFCA v1.0"))
                {
                    cc.CryptoInterface = 1;
                    string cscName = "";
                    foreach (string csp in lisCsp)
                    {
                        cscName += csp + ",";
                    }
                    cc.SKFCSPNamesForFindCertificate = cscName.Trim(',');
                    LogHelper.WriteLog(cscName.Trim(','));
                }
                else
                {
                    cc.CryptoInterface = 2;
                }
                cc.Load();
                LogHelper.WriteLog("load");
                int certSize = cc.Size;
                for (int i = 0; i < certSize; i++)
                {
                    certreqLib.CertificateX cer = cc.GetAt(i);
                    CertificateModel certModel = GetCertificateModel(cer);
                    // Certificates with an unrecognised issuer come back with an empty CaName and
                    // are left out. Code "200" is set even when the resulting list is empty.
                    if (!string.IsNullOrEmpty(certModel.CaName))
                    {
                        lisCert.Add(certModel);
                    }
                }
                ret.code = "200";
                ret.data = lisCert;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("GeCerttList=" + ex.Message, ex);
                ret.msg = ex.Message;
            }
            return ret;
        }

        public static string GetCertListHtml(List<CertificateModel> lisCert,string ext="")
        {
            string res = "";
            try
            {
                // Each model becomes one row of twelve cells in a fixed order. The cells marked
                // hidden carry CaName, serial, provider, key size, container, start time and
                // CusType. A null list throws, and the method then returns an empty string.
                int certCount = lisCert.Count;
                for (int i = 0; i < certCount; i++)
                {
                    CertificateModel certModel = lisCert[i];
                    res += "<tr>";
                    res += "<td class='hidden'>" + certModel.CaName + "</td>";
                    res += "<td>" + certModel.CusName + "</td>";
                    res += "<td>" + certModel.Zjhm + "</td>";
                    res += "<td class='hidden'>" + certModel.SerialNumber + "</td>";
                    res += "<td class='hidden'>" + certModel.ProviderName + "</td>";
                    res += "<td class='hidden'>" + certModel.Keybits.ToString() + "</td>";
                    res += "<td class='hidden'>" + certModel.ContainerName + "</td>";
                    res += "<td class='hidden'>" + certModel.NotBeforeSystemTime + "</td>";
                    res += "<td class='hidden'>" + certModel.CusType + "</td>";
                    res += "<td>" + certModel.NotAfterSystemTime + "</td>";
                    //国土数字证书，具有国土扩展属性的才可选
                    if(certModel.CaName=="CFCA")
                    {
                        // With no ext, the usage label is shown. With an ext, only models whose
                        // decoded extension contains it show the label; the rest get "非国土证书" when
                        // ext is "jsgt", or an empty cell otherwise.
                        if (string.IsNullOrEmpty(ext))
                        {
                            res += "<td>" + certModel.UserAge + "</td>";
                        }
                        else
                        {
                            if (certModel.ExtensionString.Contains(ext))
                            {
                                res += "<td>" + certModel.UserAge + "</td>";
                            }
                            else
                            {
                                if(ext=="jsgt")
                                {
                                    res += "<td>非国土证书</td>";
                                }
                                else
                                {
                                    res += "<td></td>";
                                }
                                
                            }
                        }
                        // The detail link passes the serial number to showDetail. Other issuers
                        // get an empty cell in its place, so every row keeps the same cell count.
                        res += "<td><a href=\"#\" onclick=\"showDetail('" +certModel.SerialNumber + "')\">详情</a></td>";
                    }
                    else
                    {
                        res += "<td>" + certModel.UserAge + "</td>";
                        res += "<td></td>";
                    }
                    res += "</tr>";
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                res = "";
            }
            return res;
        }

        /// <summary>
        /// 读取证书列表
        /// </summary>
        /// <param name="cc"></param>
        /// <param name="lisCert"></param>
        /// <returns></returns>
        public static string GetCertList(ICertificateCollectionX cc, ref List<CertificateModel> lisCert)
        {
            string res = "";
            string allContainerName = "";
            try
            {
                // lisCert is cleared and refilled through ref in collection order, one model per
                // row. This includes certificates with an unrecognised issuer, whose CaName cell
                // is empty. After an exception the HTML is discarded, but lisCert keeps the models
                // added before it.
                lisCert.Clear();
                int certSize = cc.Size;
                for (int i = 0; i < certSize; i++)
                {
                    certreqLib.CertificateX cer = cc.GetAt(i);
                    CertificateModel certModel = GetCertificateModel(cer);
                    res += "<tr>";
                    // Unlike GetCertListHtml, CaName is a visible first cell, and serial,
                    // provider, key size, container and validity times are read from the
                    // certificate object itself.
                    res += "<td>" + certModel.CaName + "</td>";
                    res += "<td>" + certModel.CusName + "</td>";
                    res += "<td>" + certModel.Zjhm + "</td>";
                    res += "<td class='hidden'>" + cer.SerialNumber + "</td>";
                    res += "<td class='hidden'>" + cer.ProviderName + "</td>";
                    res += "<td class='hidden'>" + cer.Keybits.ToString() + "</td>";
                    res += "<td class='hidden'>" + cer.ContainerName + "</td>";
                    res += "<td class='hidden'>" + cer.NotBeforeSystemTime + "</td>";
                    res += "<td class='hidden'>" + certModel.CusType + "</td>";
                    res += "<td>" + cer.NotAfterSystemTime + "</td>";
                    res += "<td>" + certModel.UserAge + "</td>";
                    //CFCA 国土证书判断
                    if (certModel.CaName == "CFCA")
                    {
                        res += "<td><a href=\"#\" onclick=\"showDetail('" + cer.SerialNumber + "')\">详情</a></td>";
                    }
                    else
                    {
                        res += "<td></td>";
                    }
                    res += "</tr>";
                    allContainerName += cer.ContainerName.Split(new char[] { '\uF8F5' })[0] + ",";
                    lisCert.Add(certModel);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                res = "";
            }
            return res;
        }

        public static string ClearReg(RetEntity<List<ZhushouRegEntity>> retEntity)
        {
            try
            {
                bool flag = true;
                // Only a result with code "200" is processed; otherwise the returned text carries
                // the entity's msg. A null data list throws, and the catch reports its message.
                if (retEntity.code == "200")
                {
                    List<ZhushouRegEntity> lis = retEntity.data;
                    List<String> lisDel = new List<String>();
                    // Both value names, with and without a space, are removed from each provider
                    // key named by zcbName.
                    lisDel.Add("SKFImage Path");
                    lisDel.Add("SKFImagePath");
                    foreach (ZhushouRegEntity model in lis)
                    {
                       
                        //清理 HKLM\SOFTWARE\Microsoft\Cryptography\Defaults\Provider Image Path
                        string path = @"SOFTWARE\WOW6432Node\Microsoft\Cryptography\Defaults\Provider\" + model.zcbName;
                        // One failed deletion marks the whole run as abnormal, but the remaining
                        // keys are still processed. Every returned text begins with four spaces.
                        if (!RegistryHelper.DelLocalMachineValue(path, lisDel))
                        {
                            flag = false;
                        }

                    }
                    return flag ? "    注册表修复完成" : "    注册表修复异常";
                }
                else
                {
                    return "    注册表获取异常：" + retEntity.msg;
                }
            }
            catch (Exception ex)
            {
                return "    注册表修复异常：" + ex.Message;
            }
        }
        #endregion
    }
}
