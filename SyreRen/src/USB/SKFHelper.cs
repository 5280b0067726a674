/*
 * Drives SKF-style hardware key libraries that are loaded at run time from a path by
 * NotHostingDLLHandler. Its Invoke turns each exported function into one of the delegate types
 * declared here or in SyreRen.SKF.SKFHelper. Device access follows a fixed order: SKF_EnumDev is
 * called first with a null buffer to learn the name-list size and then with a buffer,
 * SKF_ConnectDev turns the first name into a device handle, and later calls use that handle.
 * GetKeyNo reads the serial this way, and ClearFilesByPath opens the first application and deletes
 * files from it. AddLicensed and RepaireLicensed handle licensing through an ActiveX control and a
 * native export.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using SyreRen.Log;
using SyreRen.EncDec;
using SkfApi = SyreRen.SKF.SKFHelper;

namespace SyreRen.USB
{
    /// <summary>
    /// 手持锁初始化
    /// </summary>
    public static class SKFHelper
    {

        
        #region 锁初始化相关
        /// <summary>
        /// Bound by P/Invoke with the cdecl convention. If the library cannot be loaded, the call
        /// throws, and RepaireLicensed catches that.
        /// </summary>
        [DllImport("LocalToolLicHr.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WriteLic();

        #endregion



        #region 证书签名相关
        /// <summary>
        /// The size comes back through an IntPtr out parameter, so callers cast it to int to size
        /// the buffer. Callers later reuse the same variable to hold the device handle.
        /// </summary>
        public delegate int SKF_EnumDev(bool bPresent, StringBuilder szNameList, out IntPtr pulSize);

        #endregion

        #region 公共方法
        /// <summary>
        /// 判断是否有锁
        /// </summary>
        /// <param name="path">锁DLL文件路径</param>
        /// <returns></returns>
        public static bool EnumDev(string path)
        {
            bool flag = false;
            try
            {
                NotHostingDLLHandler dlles = new NotHostingDLLHandler(path);
                SKF_EnumDev CountSDDD = (SKF_EnumDev)dlles.Invoke("SKF_EnumDev", typeof(SKF_EnumDev));
                IntPtr readLen = IntPtr.Zero;
                // A null buffer asks only for the size of the device name list. A nonzero size is
                // taken as a present key, and the return code itself is not consulted.
                int nResult = CountSDDD(true, null, out readLen);
                flag = readLen != IntPtr.Zero;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("EnumDev: ", ex);
            }
            // Any exception, for example from a missing library or export, is logged and gives
            // false.
            return flag;
        }

        public static string GetKeyNo(string dllPath)
        {
            string str = "";
            try
            {
                LogHelper.WriteLog("dllPath="+ dllPath);
                NotHostingDLLHandler dlles = new NotHostingDLLHandler(dllPath);
                SKFHelper.SKF_EnumDev CountSDDD = (SKFHelper.SKF_EnumDev)dlles.Invoke("SKF_EnumDev", typeof(SKFHelper.SKF_EnumDev));
                IntPtr readLen = IntPtr.Zero;

                // First pass of the two-call pattern: with a null buffer, only the required length
                // comes back, in readLen.
                int nKeyResult = CountSDDD(true, (StringBuilder)null, out readLen);
                LogHelper.WriteLog("skf_EnumDev=" + nKeyResult);
                if (nKeyResult == 0)
                {
                    // The capacity is the length from the first call. The StringBuilder is read up
                    // to its first null, so sport holds only the first device name even when
                    // several are listed.
                    StringBuilder pport = new StringBuilder((int)readLen);
                    CountSDDD(true, pport, out readLen);
                    string sport = pport.ToString();

                    SkfApi.SKF_ConnectDev CDev = (SkfApi.SKF_ConnectDev)dlles.Invoke("SKF_ConnectDev", typeof(SkfApi.SKF_ConnectDev));
                    // On success readLen holds the device handle, not a length, and SKF_GetDevInfo
                    // receives it as that handle.
                    nKeyResult = CDev.Invoke(sport, out readLen);


                    LogHelper.WriteLog("skf_ConnectDev=" + nKeyResult);
                    if (nKeyResult == 0)
                    {
                        //通过上面的操作连接成功后，会带出hDev这个句柄参数

                        SkfApi.SKF_GetDevInfo GetDev = (SkfApi.SKF_GetDevInfo)dlles.Invoke("SKF_GetDevInfo", typeof(SkfApi.SKF_GetDevInfo));
                        SkfApi.DEVINFO DevInfo = new SkfApi.DEVINFO();
                        nKeyResult = GetDev.Invoke(readLen, out DevInfo);
                        LogHelper.WriteLog("sKF_GetDevInfo=" + nKeyResult);
                        LogHelper.WriteLog("SerialNumber="+DevInfo.SerialNumber);
                        if (nKeyResult == 0)
                        {
                            // The serial is returned only when SKF_GetDevInfo returns zero. Every
                            // other path returns "".
                            str= DevInfo.SerialNumber;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
            }
            return str;
        }

        /// <summary>
        /// 证书添加
        /// </summary>
        /// <returns></returns>
        public static bool AddLicensed()
        {
            bool bl = false;

            try
            {
                string sKey = "YOUR_LICENSE_KEY";
                string url = @"http://activation.example:8880/activate/";

                AxXSKeyActivationCtlLib.AxXSKeyActivationCtl axXSKeyActivationCtl = new AxXSKeyActivationCtlLib.AxXSKeyActivationCtl();
                axXSKeyActivationCtl.CreateControl();
                int retInt;
                // The result of adding the license is overwritten at once, so only the key type
                // result decides what happens next.
                retInt = axXSKeyActivationCtl.XS_API_AddAboutLicense(sKey);

                retInt = axXSKeyActivationCtl.XS_API_GetUKType();
                // A key type result of 100 ends the method with true and skips activation.
                if (100 == retInt)
                {
                    return true;
                }
                string applyStr = @"<activationparam><url>";
                string _orgid = url;
                string _orgname = "互通签章";
                // The activation request is a small XML document holding the service address and
                // an organization name:
                // <activationparam><url>…</url><username>…</username></activationparam>.
                applyStr += _orgid + "</url>" + "<username>" + _orgname + "</username></activationparam>";

                // Both request documents are Base64-encoded from their GBK bytes before they reach
                // the control.
                applyStr = Base64Helper.EncodeBase64("gbk", applyStr);
                string activatecode = axXSKeyActivationCtl.XS_API_ApplyActivationcode(applyStr);
                // A blank activation code ends the method with false before the activation call.
                if (string.IsNullOrWhiteSpace(activatecode))
                {
                    return bl;
                }
                string dataStr = @"<activationparam><url>";
                dataStr += _orgid + "</url>" + "<activationcode>" + activatecode + "</activationcode></activationparam>";
                dataStr = Base64Helper.EncodeBase64("gbk", dataStr);
                int rValue = axXSKeyActivationCtl.XS_API_ActivateUK(dataStr);
                // Only a zero return from the activation call counts as success. Any exception is
                // logged and also gives false.
                bl = 0 == rValue;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("AddLicensed", ex);
            }
            return bl;
        }
        /// <summary>
        /// 修复证书
        /// </summary>
        /// <param name="dllPath"></param>
        /// <returns></returns>
        public static bool RepaireLicensed(string dllPath)
        {
            try
            {
                // Success is a zero return from the native WriteLic. An exception, such as a
                // missing library, is logged and gives false.
                return SKFHelper.WriteLic() == 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                return false;
            }
        }
        #endregion

        #region Key释放
        /// <summary>
        /// Key释放
        /// </summary>
        public static void ClearFiles()
        {
            // "{sys}" and the fixed Program Files prefix are resolved inside ClearFilesByPath.
            // Each path is tried on its own, and its result is not checked here.
            ClearFilesByPath("{sys}\\SKF_APP.dll");
            ClearFilesByPath("C:\\Program Files (x86)\\HTDriver\\30686\\GEA.dll");
            ClearFilesByPath("{sys}\\mtoken_gm3000.dll");
        }

        /// <summary>
        /// 通过DLL删除证书
        /// </summary>
        /// <param name="dllPath">DLL路径</param>
        /// <returns></returns>
        public static bool ClearFilesByPath(string dllPath)
        {
            bool flag = false;
            bool connected = false;
            try
            {
                // SpecialFolder.SystemX86 is the 32-bit system folder, SysWOW64 on 64-bit Windows
                // and System32 on 32-bit, and it replaces the "{sys}" token.
                dllPath = dllPath.Replace("{sys}", Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86));
                String programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                // The literal Program Files (x86) prefix is swapped for the folder Windows
                // reports, so an install on another drive still maps to the right path.
                dllPath=dllPath.Replace(@"C:\Program Files (x86)", programFiles);
                
                // A missing library returns before anything is loaded or called.
                if (System.IO.File.Exists(dllPath) == false)
                    return flag;
                NotHostingDLLHandler dlles = new NotHostingDLLHandler(dllPath);
                SKFHelper.SKF_EnumDev CountSDDD = (SKFHelper.SKF_EnumDev)dlles.Invoke("SKF_EnumDev", typeof(SKFHelper.SKF_EnumDev));
                IntPtr readLen = IntPtr.Zero;

                int nKeyResult = CountSDDD(true, (StringBuilder)null, out readLen);
                LogHelper.WriteLog("skf_EnumDev=" + nKeyResult);
                if (nKeyResult == 0)
                {
                    StringBuilder pport = new StringBuilder((int)readLen);
                    CountSDDD(true, pport, out readLen);
                    string sport = pport.ToString();

                    SkfApi.SKF_ConnectDev CDev = (SkfApi.SKF_ConnectDev)dlles.Invoke("SKF_ConnectDev", typeof(SkfApi.SKF_ConnectDev));
                    nKeyResult = CDev.Invoke(sport, out readLen);


                    LogHelper.WriteLog("skf_ConnectDev=" + nKeyResult);
                    if (nKeyResult == 0)
                    {
                        //通过上面的操作连接成功后，会带出hDev这个句柄参数

                        connected = true;
                        SkfApi.SKF_EnumApplication CApplication = (SkfApi.SKF_EnumApplication)dlles.Invoke("SKF_EnumApplication", typeof(SkfApi.SKF_EnumApplication));
                        IntPtr sappname = IntPtr.Zero;
                        // Application names use the same two-call pattern: a null buffer returns
                        // the length in sappname, then a buffer of that size is filled. Only the
                        // first name is used to open the application.
                        nKeyResult = CApplication.Invoke(readLen, null, out sappname);
                        if (nKeyResult == 0)
                        {

                            StringBuilder szAppName = new StringBuilder((int)sappname);
                            nKeyResult = CApplication.Invoke(readLen, szAppName, out sappname);

                            if (nKeyResult == 0)
                            {
                                IntPtr hApplication = IntPtr.Zero;
                                SkfApi.SKF_OpenApplication COpenApplication = (SkfApi.SKF_OpenApplication)dlles.Invoke("SKF_OpenApplication", typeof(SkfApi.SKF_OpenApplication));
                                nKeyResult = COpenApplication.Invoke(readLen, szAppName.ToString(), out hApplication);
                                SkfApi.SKF_CloseApplication sCloseApp;
                                if (nKeyResult == 0)
                                {
                                    //这里暴力都删掉
                                    int iFileList = 0;
                                    SkfApi.SKF_EnumFiles CEnumFiles = (SkfApi.SKF_EnumFiles)dlles.Invoke("SKF_EnumFiles", typeof(SkfApi.SKF_EnumFiles));
                                    nKeyResult = CEnumFiles.Invoke(hApplication, null, out iFileList);
                                    if (nKeyResult == 0)
                                    {
                                        // File names come back as raw bytes so that their null
                                        // separators survive. A StringBuilder would stop at the
                                        // first one.
                                        byte[] szFileList = new byte[iFileList];
                                        nKeyResult = CEnumFiles.Invoke(hApplication, szFileList, out iFileList);

                                        // Null separators become '@', trailing ones are trimmed,
                                        // then the string is split. For example, bytes "a\0b\0\0"
                                        // give "a@b@@", then "a@b", then the names "a" and "b".
                                        string strJ = Encoding.UTF8.GetString(szFileList).Replace("\0", "@").TrimEnd(new char[] { '@' });
                                        string[] lisName = strJ.Split(new char[] { '@' });
                                        foreach (var item in lisName)
                                        {
                                            // Every file whose name lacks "SKF_File_" is deleted,
                                            // and names containing it are kept. Each deletion
                                            // result is only logged.
                                            if (item.Contains("SKF_File_") == false)
                                            {
                                                SkfApi.SKF_DeleteFile DelF = (SkfApi.SKF_DeleteFile)dlles.Invoke("SKF_DeleteFile", typeof(SkfApi.SKF_DeleteFile));
                                                nKeyResult = DelF.Invoke(hApplication, item);
                                                LogHelper.WriteLog("SKF_DeleteFile=" + item + ":" + nKeyResult);
                                            }
                                        }
                                    }
                                }
                                // Closing runs whenever both enumeration calls succeeded, whatever
                                // the open and delete steps returned.
                                sCloseApp = (SkfApi.SKF_CloseApplication)dlles.Invoke("SKF_CloseApplication", typeof(SkfApi.SKF_CloseApplication));
                                nKeyResult = sCloseApp.Invoke(hApplication);
                            }
                        }

                    }
                }
                // Disconnect is called only after a successful connect, when readLen holds the
                // device handle.
                if (connected)
                {
                    SkfApi.SKF_DisConnectDev DCDev = (SkfApi.SKF_DisConnectDev)dlles.Invoke("SKF_DisConnectDev", typeof(SkfApi.SKF_DisConnectDev));
                    nKeyResult = DCDev.Invoke(readLen);
                }
            }
            catch (Exception ex)
            {
                flag = false;
                LogHelper.WriteLog(ex.Message, ex);
            }
            
            return flag;
        }
        #endregion
    }
}
