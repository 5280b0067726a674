/*
 * Works with Windows CryptoAPI providers through CryptHelper. It checks that a named provider can
 * be opened, lists its key containers and deletes containers by name. Each operation first
 * acquires a context with CryptAcquireContext. Enumeration walks PP_ENUMCONTAINERS with
 * CRYPT_FIRST and then 0, while deletion passes flag 0x10, CRYPT_DELETEKEYSET, which makes the
 * call remove the named container instead of opening it. Failures are logged through
 * showWin32Error with the last Win32 error. IsProvider and the delete methods catch exceptions, so
 * their callers see only a bool or nothing.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using SyreRen.Log;
using MitaVo;

namespace SyreRen.USB
{
    /// <summary>
    /// 枚举密钥容器
    /// </summary>
    public static class KeyContainersHelper
    {
        /// <summary>
        /// These are the CryptoAPI constants of the same names. Every acquire in this class uses
        /// the full RSA provider type.
        /// </summary>
        const UInt32 PROV_RSA_FULL = 1;
        const UInt32 CRYPT_VERIFYCONTEXT = 0xF0000000;
        const UInt32 CRYPT_FIRST = 1;
        const UInt32 PP_ENUMCONTAINERS = 2;
        const UInt32 CRYPT_MACHINE_KEYSET = 0x00000020;

        #region 公共方法
        /// <summary>
        /// 操作CSP
        /// </summary>
        /// <param name="provider">CSP名称 "Microsoft Base Cryptographic Provider v1.0"</param>
        /// <returns></returns>
        public static bool IsProvider(string provider)
        {

            bool gotcsp = false;
            try
            {
                ArrayList containernames = new ArrayList();
                Byte[] bCSPname = new Byte[1024];
                String pszContainer = null;
                UInt32 dwProvType = PROV_RSA_FULL;
                // CRYPT_VERIFYCONTEXT opens the provider without a key container, which is why
                // pszContainer is null. Success only shows that the provider can be opened.
                UInt32 dwFlags = CRYPT_VERIFYCONTEXT;


                IntPtr phProv = IntPtr.Zero;


                gotcsp = CryptHelper.CryptAcquireContext(ref phProv, pszContainer, provider, dwProvType, dwFlags);//获取CSP
                if (!gotcsp)
                {
                    LogHelper.WriteLog("provider: " + provider);
                    showWin32Error(Marshal.GetLastWin32Error());
                }
            }
            catch (Exception ex)
            {
            }


            // Returns false both when the provider cannot be opened and when an exception is
            // thrown, since the catch leaves gotcsp unchanged.
            return gotcsp;
        }

        public static void DelOldContainer(List<CertificateModel> lisCert, string cspName)
        {
            try
            {
                // Acts only for one exact provider name. Any other name returns at once without
                // touching containers.
                if (cspName != "CIDC Cryptographic Service Provider For CFCA v1.0")
                {
                    return;
                }
                IntPtr phProv = IntPtr.Zero;
                foreach (var item in lisCert)
                {
                    // The container name is cut at the first '至' and only the part before it is
                    // used, so "ABC至XYZ" gives "ABC". A name without that character is used whole.
                    String pszContainer = item.ContainerName.Split(new char[] { '至' })[0];
                    // Names are not deduplicated here, so a container named by two certificates
                    // gets a second delete call, and its outcome is logged like the first.
                    bool gotcsp = CryptHelper.CryptAcquireContext(ref phProv, pszContainer, cspName, PROV_RSA_FULL, 0x00000010);//删除容器
                    SyreRen.Log.LogHelper.WriteLog(string.Format("CryptAcquireContext=sContainerName:{0};gotcsp:{1}", pszContainer, gotcsp));
                    if (!gotcsp)
                    {
                        showWin32Error(Marshal.GetLastWin32Error());
                    }
                }
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog(ex.Message, "pszContainer");
            }
               
        }
        public static void DelOldContainer2(List<CertificateModel> lisCert, string cspName)
        {
            try
            {
                // Behaves like DelOldContainer, but for another exact provider name and with
                // duplicate container names removed first.
                if (cspName != "HaiTai Cryptographic Service Provider 30686")
                {
                    return;
                }
                IntPtr phProv = IntPtr.Zero;
                List<string> lisContainerName = new List<string>();
                foreach (var item in lisCert)
                {
                    String pszContainer = item.ContainerName.Split(new char[] { '至' })[0];
                    // This linear check keeps each trimmed name once, so two certificates in one
                    // container lead to a single delete call.
                    if (lisContainerName.Where(u => u == pszContainer).Count() == 0)
                    {
                        lisContainerName.Add(pszContainer);
                    }
                }
                foreach (var pszContainer in lisContainerName)
                {
                    bool gotcsp = CryptHelper.CryptAcquireContext(ref phProv, pszContainer, cspName, PROV_RSA_FULL, 0x00000010);//删除容器
                    SyreRen.Log.LogHelper.WriteLog(string.Format("CryptAcquireContext=sContainerName:{0};gotcsp:{1}", pszContainer, gotcsp));
                    if (!gotcsp)
                    {
                        showWin32Error(Marshal.GetLastWin32Error());
                    }
                }

            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog(ex.Message, "pszContainer");
            }

        }
        public static void DelContainer(string cspName, String pszContainer)
        {
            try
            {
                IntPtr phProv = IntPtr.Zero;
                // Deletes one container by its exact name, with no trimming. On failure both names
                // are logged before the Win32 error.
                bool gotcsp = CryptHelper.CryptAcquireContext(ref phProv, pszContainer, cspName, PROV_RSA_FULL, 0x00000010);//删除容器
                if (!gotcsp)
                {
                    LogHelper.WriteLog(pszContainer, "pszContainer");
                    LogHelper.WriteLog(cspName, "cspName");
                    showWin32Error(Marshal.GetLastWin32Error());
                }
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog(ex.Message, "pszContainer");
            }
        }


        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="provider">服务商名称 
        /// 说明：获取微软服务商-"Microsoft Base Cryptographic Provider v1.0"
        /// 获取华大服务商-"HaiTai Cryptographic Service Provider 30686"
        /// 获取CFCA服务商：“CIDC Cryptographic Service Provider For CFCA v1.0”
        /// 获取吉大正元服务商：“SJYB TD Cryptographic Service Provider”
        /// </param>
        /// <returns></returns>
        public static String[] GetContainerNames(string provider)  //Microsoft Base Cryptographic Provider v1.0
        {
            LogHelper.WriteLog("provider: " + provider);
            ArrayList containernames = new ArrayList();
            Byte[] bCSPname = new Byte[1024];
            uint retlen = 1024;
            String pszContainer = null;
            UInt32 dwProvType = PROV_RSA_FULL;
            UInt32 dwFlags = CRYPT_VERIFYCONTEXT;
            UInt32 dwParam = PP_ENUMCONTAINERS;
            IntPtr phProv = IntPtr.Zero;
            UInt32 dwFlags1 = 0;


            bool gotcsp = CryptHelper.CryptAcquireContext(ref phProv, pszContainer, provider, dwProvType, dwFlags);//获取CSP
            LogHelper.WriteLog("provider-gotcsp: " + provider);
            if (!gotcsp)
            {
                showWin32Error(Marshal.GetLastWin32Error());
                // A provider that cannot be opened yields an empty array, not null, so callers can
                // iterate the result directly.
                return (string[])containernames.ToArray(typeof(string));
            }
            else
            {
                ASCIIEncoding ascii = new ASCIIEncoding();
                //密钥容器名称
                int count = 0;

                dwFlags1 = CRYPT_FIRST;

                StringBuilder byteContainerName = new StringBuilder(1024);
                // CRYPT_FIRST on the first call starts the enumeration, and 0 on later calls
                // continues it. The loop ends at the first false return, which covers both no
                // names left and an error.
                while (CryptHelper.CryptGetProvParam(phProv, dwParam, byteContainerName, ref retlen, dwFlags1))
                {
                    dwFlags1 = 0;//取第一条数据再循环取数据
                    containernames.Add(byteContainerName.ToString());
                    // retlen carries the buffer size in and the written length out, so it is reset
                    // to 1024 before the next call. Without the reset, a short name would shrink
                    // the buffer offered for the next one.
                    retlen = 1024;
                }
                LogHelper.WriteLog("provider-containernames: " + containernames.Count.ToString());


                // The context from the acquire above is released only here, after enumeration has
                // finished.
                if (phProv != IntPtr.Zero)
                    CryptHelper.CryptReleaseContext(phProv, 0);
                if (containernames.Count == 0)
                    return (string[])containernames.ToArray(typeof(string));
                return (string[])containernames.ToArray(typeof(string));
            }
        }


        /// <summary>
        /// 检查和显示错误
        /// </summary>
        /// <param name="errorcode"></param>
        public static void showWin32Error(int errorcode)
        {
            // Win32Exception turns the code into the system's message text, which is logged
            // together with the exception object. Nothing is thrown.
            Win32Exception ex = new Win32Exception(errorcode);
            SyreRen.Log.LogHelper.WriteLog("Error code:" + ex.ErrorCode, ex);
            SyreRen.Log.LogHelper.WriteLog("Error message: " + ex.Message, ex);
        }
        #endregion
    }
}
