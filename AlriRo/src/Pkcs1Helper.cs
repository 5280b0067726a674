/*
 * Signs caller text with a private key held in a Windows CSP container or on an SKF token, and
 * signals failure with null or an empty string rather than exceptions. The RSA path is a fixed
 * chain of CryptoAPI calls: open the container, get its signature key, create a SHA-1 hash, hash
 * the bytes, then call sign twice (once for the size, once for the bytes). The SM2 path walks
 * device, application and container lists from the token and signs with the first usable SM2
 * container in each application. Calls on that path share the static CryptoHelper.PinCache, and
 * they may block on a modal PIN dialog, so they need a thread that can show a form.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using Org.BouncyCastle.Utilities.Encoders;

using System.Windows.Forms;
using SyreRen.USB;

namespace AlriRo
{
    /// <summary>
    /// Produces signatures over UTF-8 text. RSA goes through the Windows CryptoAPI and SM2 through
    /// a vendor SKF library loaded at run time. Both methods return Base64 text.
    /// </summary>
    class Pkcs1Helper
    {

        /// <summary>
        /// b RSA 获取P1数据
        /// </summary>
        /// <returns></returns>
        internal static string GetRSAP1(string provider, string container,string sPbData)
        {
            //对传人的数据 值二进制编码格式化进行hash计算
            return GetRSAP1(provider, container, System.Text.Encoding.UTF8.GetBytes(sPbData));
        }

        /// <summary>
        /// Core RSA routine: the string overload only UTF-8 encodes and delegates here, so equal
        /// text always yields the same hashed bytes. Each step uses the handle from the step
        /// before, which is why the order cannot change.
        /// </summary>
        internal static string GetRSAP1(string provider, string container, byte[] dataToBeSigned)
        {
            // API failures return null after showing the Win32 error, but any exception returns an
            // empty string. Callers must treat both null and empty as failure.
            try
            {
                // Starts at zero and is set by CryptAcquireContext. Every later CryptoAPI call in
                // this method works through this provider handle.
                IntPtr hProv = IntPtr.Zero;
                // Flags 0 open the named existing container without creating one.
                if (!CryptoAPIHelper.CryptAcquireContext(ref hProv, container, provider, CryptoAPIHelper.PROV_RSA_FULL, 0))
                {
                    // The numeric messages in this method mark which step was reached, so a log
                    // ending at 13 means hash creation failed.
                    LogHelper.WriteMsg("1");
                    // The failing API's name is passed with the Win32 code, so the error report
                    // names the call that failed.
                    CryptoAPIHelper.showWin32Error(Marshal.GetLastWin32Error(), "CryptAcquireContext");
                    // Returns null here, unlike the catch block's empty string. Both values mean
                    // no signature.
                    return null;
                }
                //PROV_RSA_SIG 签名密钥
                //PROV_RSA_KEYX 加密密钥

                IntPtr hKey = IntPtr.Zero;
                // The container's signature key pair is used rather than the exchange key.
                if (!CryptoAPIHelper.CryptGetUserKey(hProv, CryptoAPIHelper.AT_SIGNATURE, ref hKey))
                {
                    // Reaching this step means the container opened but has no signature key pair.
                    // A container holding only an exchange key stops here.
                    LogHelper.WriteMsg("12");
                    CryptoAPIHelper.showWin32Error(Marshal.GetLastWin32Error(), "CryptGetUserKey");
                    return null;

                }
                // Filled by CryptCreateHash. The hash object is tied to hProv, so it can only be
                // signed with a key from this same container.
                IntPtr pIntHash = IntPtr.Zero;
                //取得Hash对象的句柄 
                if (!CryptoAPIHelper.CryptCreateHash(hProv, 0x00008004, IntPtr.Zero, 0, ref pIntHash))
                {
                    // Logs the step number before the error is shown, so the log shows how far the
                    // signing got.
                    LogHelper.WriteMsg("13");
                    CryptoAPIHelper.showWin32Error(Marshal.GetLastWin32Error(), "CryptCreateHash");
                    return null;
                }
                // CALG_SHA1(0x00008004)摘要算法类型的宏
                if (!CryptoAPIHelper.CryptHashData(pIntHash, dataToBeSigned, dataToBeSigned.Length, 0))
                {
                    // All bytes are hashed in one call. An empty array hashes zero bytes and still
                    // yields a valid SHA-1 digest, so empty text is signed rather than rejected.
                    LogHelper.WriteMsg("14");
                    CryptoAPIHelper.showWin32Error(Marshal.GetLastWin32Error(), "CryptHashData");
                    return null;
                }
                // Zero with a null output buffer turns the next CryptSignHashA call into a size
                // query. It does not sign.
                uint pcbSignature = 0;
                //取得签名需要多少个字节
                if (!CryptoAPIHelper.CryptSignHashA(pIntHash, CryptoAPIHelper.AT_SIGNATURE, null, 0, null, ref pcbSignature))
                {
                    // A failure here is reported before any signature buffer has been allocated.
                    LogHelper.WriteMsg("15");
                    CryptoAPIHelper.showWin32Error(Marshal.GetLastWin32Error(), "CryptSignHashA");
                    return null;
                }

                // Sized from the query. For a 2048-bit RSA key, pcbSignature is 256, so the buffer
                // holds 256 bytes.
                byte[] pbSignature = new byte[pcbSignature];
                // The second call fills the buffer. pcbSignature is updated to the bytes actually
                // written.
                if (!CryptoAPIHelper.CryptSignHashA(pIntHash, CryptoAPIHelper.AT_SIGNATURE, null, 0, pbSignature, ref pcbSignature))
                {
                    // Uses the same step label pattern as the size query. Label 16 marks a failure
                    // during the real signing call, not during the size query.
                    LogHelper.WriteMsg("16");
                    CryptoAPIHelper.showWin32Error(Marshal.GetLastWin32Error(), "CryptSignHashA");
                    return null;
                }

                // 把签名值转化成FIPS-186-1中RSA签名值的顺序。
                Array.Reverse(pbSignature); //把签名值转化成FIPS-186-1中RSA签名值的顺序。
                // Label 17 is written only on the success path, right before the Base64 result is
                // returned.
                LogHelper.WriteMsg("17");
               // Base64 grows the output by a third, rounded up to whole groups of four. A
               // 256-byte signature becomes 86 groups, so 344 characters.
               return Convert.ToBase64String(pbSignature);
            }
            catch (Exception )
            {

                // The exception is swallowed without any log entry, so a failure here leaves no
                // numbered step in the log.
                return "";
            }
        }

        /// <summary>
        /// Walks device, application and container through the SKF library and signs sPbData with
        /// SM2 in the first SM2 container whose certificate exports. It returns a Base64 DER
        /// signature, or an empty string if no container signs. container is set only when an RSA
        /// container is met, and that ends the container loop without signing.
        /// </summary>
        internal static string GetSM2Pk1(string skfPath, string sPbData, out string container)
        {
            // Assigned first because it is an out parameter, so it has a value on every exit path,
            // including the catch block.
            container = "";
            // Stays empty unless the DER encoding at the end of the SM2 branch completes. It is
            // also the value returned after an exception.
            string sign_str = "";
            try
            {

                // Loads the SKF library from skfPath. Each later entry point is bound by export
                // name to a delegate type. If a binding does not match, the as cast yields null,
                // the call on it throws, and the outer catch returns the empty result.
                NotHostingDLLHandler dhskf = new NotHostingDLLHandler(skfPath);
                // In SKF, passing true as the first argument lists only devices that are present,
                // which is why the size query can return zero.
                SKFHelper.SKF_EnumDev _SKF_EnumDev = dhskf.Invoke("SKF_EnumDev", typeof(SKFHelper.SKF_EnumDev)) as SKFHelper.SKF_EnumDev;

                //第一次调用SKF_EnumDev函数得到字符串长度
                IntPtr pUILen =new  IntPtr();
                // This uses the SKF two-call pattern: a null buffer returns the needed length,
                // then a second call fills a buffer of that length.
                var status = _SKF_EnumDev.Invoke(true, null,out pUILen);
                // A length of zero means no device is present, so nothing is connected and the
                // result stays empty.
                if ((int)pUILen > 0)
                {
                    // Capacity comes from the first call's reported length, so the second call has
                    // room for the whole list.
                    StringBuilder szNameList = new StringBuilder((int)pUILen);
                    //第二次调用SKF_EnumDev函数得到字符串
                    _SKF_EnumDev.Invoke(true, szNameList, out pUILen);
                    // Logs the raw device list text before any connection is tried.
                    LogHelper.ShowMsg("SKF_EnumDev-szNameList:" + szNameList.ToString());

                        // The device text is passed whole as the connection name. Unlike the
                        // application and container lists below, it is not split on NUL.
                        string szName = szNameList.ToString();
                        SKFHelper.SKF_ConnectDev _SKF_ConnectDev = dhskf.Invoke("SKF_ConnectDev", typeof(SKFHelper.SKF_ConnectDev)) as SKFHelper.SKF_ConnectDev;
                        //SKF_ConnectDev函数需要先调用第一步获取的设备名称作为参数
                        status = _SKF_ConnectDev.Invoke(szName, out pUILen);
                        // From here on, pUILen no longer holds a length. SKF_ConnectDev wrote the
                        // device handle into it, and later calls pass it as the device.
                        LogHelper.ShowMsg("SKF_ConnectDev-status:" + status.ToString());
                        LogHelper.ShowMsg("SKF_ConnectDev-pulSize:" + pUILen.ToString());
                        // Only a zero status continues. Otherwise the device is neither enumerated
                        // nor disconnected, and the method returns the empty string.
                        if (status == 0)
                        {
                            //第一次调用SKF_EnumApplication函数得到应用字符串长度
                            if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                            {
                                // The application list uses the same two-call pattern: first the
                                // size, then the list itself.
                                SKFHelper.SKF_EnumApplication _SKF_EnumApplication = dhskf.Invoke("SKF_EnumApplication", typeof(SKFHelper.SKF_EnumApplication)) as SKFHelper.SKF_EnumApplication;
                                // Receives the byte length of the application list from the first
                                // call.
                                IntPtr _pulSizeEnum = new IntPtr();
                                // A null buffer asks only for the length of the application name
                                // list on the connected device.
                                status = _SKF_EnumApplication.Invoke(pUILen, null, out _pulSizeEnum);
                                LogHelper.ShowMsg("SKF_EnumApplication-status:" + status.ToString());
                                LogHelper.ShowMsg("SKF_EnumApplication-pulSizeEnum:" + _pulSizeEnum.ToString());
                                // A zero length means the device has no applications, so control
                                // goes straight to disconnecting.
                                if ((int)_pulSizeEnum > 0)
                                {
                                    //第二次调用SKF_EnumApplication函数得到应用字符串
                                    byte[] szAppName = new byte[(int)_pulSizeEnum];
                                    // The second call fills the byte buffer. Its status decides
                                    // whether the names are parsed at all.
                                    status = _SKF_EnumApplication.Invoke(pUILen, szAppName, out _pulSizeEnum);
                                    // On failure the buffer is ignored, and control passes to the
                                    // disconnect after the application block.
                                    if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                    {
                                        // SKF returns names as a NUL-separated list ending in a
                                        // double NUL. NULs become '@' and trailing ones are
                                        // trimmed, so "A\0B\0\0" splits into A and B. A name that
                                        // itself contains '@' would be split in two.
                                        string encryptedData = System.Text.Encoding.UTF8.GetString(szAppName).Replace("\0", "@").TrimEnd('@');

                                        //有时，某台机器上硬件设备（androidkey）中会存在多个应用，此处我们循环使用，以后可根据业务定制
                                        string[] szAppNameList = encryptedData.Split((char)0x40);
                                        // If the list is empty after trimming, Split returns one
                                        // empty string. Opening an application with that empty
                                        // name is then tried once.
                                        foreach (string szName2 in szAppNameList)
                                        {
                                            //根据第二次调用SKF_EnumApplication的到的应用名称得到应用句柄
                                            IntPtr pph = new IntPtr();
                                            // The delegate is bound again on each pass. Binding by
                                            // export name costs a lookup per application, but the
                                            // handle semantics do not change.
                                            SKFHelper.SKF_OpenApplication _SKF_OpenApplication = dhskf.Invoke("SKF_OpenApplication", typeof(SKFHelper.SKF_OpenApplication)) as SKFHelper.SKF_OpenApplication;
                                            // Each application is opened in turn. A failed open
                                            // skips only that application.
                                            status = _SKF_OpenApplication.Invoke(pUILen, szName2.ToString(), out pph);
                                            LogHelper.ShowMsg("SKF_EnumApplication-status:" + status.ToString());
                                            LogHelper.ShowMsg("SKF_EnumApplication-pulSizeEnum:" + _pulSizeEnum.ToString());
                                            // Containers are enumerated, and the application is
                                            // closed later, only for an application that opened. A
                                            // failed open has no handle to close.
                                            if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                            {
                                                //第一次调用SKF_EnumContainer函数得到容器名称字符串长度
                                                SKFHelper.SKF_EnumContainer _SKF_EnumContainer = dhskf.Invoke("SKF_EnumContainer", typeof(SKFHelper.SKF_EnumContainer)) as SKFHelper.SKF_EnumContainer;
                                                // Receives the length of this application's
                                                // container name list from the first call.
                                                IntPtr pulSizeEnum = new IntPtr();
                                                // This is the size query, scoped to the application
                                                // handle pph, not to the device.
                                                status = _SKF_EnumContainer.Invoke(pph, null, out pulSizeEnum);
                                                LogHelper.ShowMsg("SKF_EnumContainer-status:" + status.ToString());
                                                LogHelper.ShowMsg("SKF_EnumContainer-pulSizeEnum:" + pulSizeEnum.ToString());
                                                // If the size query fails, the application is still
                                                // closed before the next one is tried.
                                                if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                                {
                                                    // An application with no containers skips the rest,
                                                    // and control goes to closing the application.
                                                    if ((int)pulSizeEnum > 0)
                                                    {
                                                        //第二次调用SKF_EnumContainer函数得到容器名称字符串
                                                        int strLen = (int)pulSizeEnum;
                                                        // The buffer length matches the reported size, so
                                                        // the UTF-8 decode below also decodes the trailing
                                                        // NULs, which are then trimmed.
                                                        byte[] szContainerName = new byte[strLen];
                                                        // Fills the container name list. Its status is
                                                        // checked only after the names have been decoded and
                                                        // logged.
                                                        status = _SKF_EnumContainer.Invoke(pph, szContainerName, out pulSizeEnum);

                                                        // Container names use the same NUL-separated list
                                                        // layout as the applications.
                                                        string encryptedData2 = System.Text.Encoding.UTF8.GetString(szContainerName).Replace("\0", "@").TrimEnd('@');
                                                        // Logged before the status check, so a failed second
                                                        // call can still show an empty or partial list in
                                                        // the log.
                                                        LogHelper.ShowMsg("SKF_EnumContainer-szContainerName:" + encryptedData2.ToString());
                                                        // Only a successful fill lets the names be split and
                                                        // the containers opened.
                                                        if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                                        {
                                                            //有时，机上某应用（Android）会存在多个容器，此处我们循环使用，以后可根据业务定制
                                                            string[] szContainerNameList = encryptedData2.Split((char)0x40);
                                                            // Containers are tried in list order. The first one
                                                            // that ends in a break stops the rest for this
                                                            // application.
                                                            foreach (string szName3 in szContainerNameList)
                                                            {
                                                                // Bound on every pass, like the other entry points
                                                                // in these loops.
                                                                SKFHelper.SKF_OpenContainer _SKF_OpenContainer = dhskf.Invoke("SKF_OpenContainer", typeof(SKFHelper.SKF_OpenContainer)) as SKFHelper.SKF_OpenContainer;
                                                                // Receives the handle that every later call on this
                                                                // container uses.
                                                                IntPtr hContainer5 = new IntPtr();
                                                                // Opens the container by name inside the open
                                                                // application pph.
                                                                status = _SKF_OpenContainer.Invoke(pph, szName3.ToString(), out hContainer5);
                                                                LogHelper.ShowMsg("SKF_OpenContainer-status:" + status.ToString());
                                                                LogHelper.ShowMsg("SKF_OpenContainer-phContainer:" + hContainer5.ToString());

                                                                // A container that fails to open is skipped. No
                                                                // handle exists, so there is nothing to close for
                                                                // it.
                                                                if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                                                {
                                                                    // Holds the container type code that the next call
                                                                    // writes.
                                                                    int cta = 0;
                                                                    SKFHelper.SKF_GetContainerType _SKF_GetContainerType = dhskf.Invoke("SKF_GetContainerType", typeof(SKFHelper.SKF_GetContainerType)) as SKFHelper.SKF_GetContainerType;
                                                                    // Reads the container type that decides which branch
                                                                    // below handles this container.
                                                                    status = _SKF_GetContainerType.Invoke(hContainer5, out cta);
                                                                    LogHelper.ShowMsg("SKF_GetContainerType-status:" + status.ToString());
                                                                    if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                                                    {
                                                                        // In SKF, container type 0 is an empty container, 1
                                                                        // holds an RSA key and 2 holds an SM2 key. Empty
                                                                        // containers are closed and skipped.
                                                                        if (cta == 0)
                                                                        {
                                                                            // An empty container is closed before moving on, so
                                                                            // its handle is not carried into the next loop pass.
                                                                            SKFHelper.SKF_CloseContainer _SKF_CloseContainer = dhskf.Invoke("SKF_CloseContainer", typeof(SKFHelper.SKF_CloseContainer)) as SKFHelper.SKF_CloseContainer;
                                                                            status = _SKF_CloseContainer.Invoke(hContainer5);
                                                                            LogHelper.ShowMsg("SKF_CloseContainer-status:" + status.ToString());
                                                                            // Moves on to the next container name in the same
                                                                            // application.
                                                                            continue;
                                                                        }
                                                                        else if (cta == 1)
                                                                        {
                                                                            // Binds the export function so it can check whether
                                                                            // this RSA container holds a certificate.
                                                                            SKFHelper.SKF_ExportCertificate _SKF_ExportCertificate = dhskf.Invoke("SKF_ExportCertificate", typeof(SKFHelper.SKF_ExportCertificate)) as SKFHelper.SKF_ExportCertificate;
                                                                            IntPtr pulCertLen2 = IntPtr.Zero;
                                                                            // In SKF, true selects the signing certificate. The
                                                                            // null buffer makes this a probe: only the length is
                                                                            // asked for, and the certificate is not read.
                                                                            status = _SKF_ExportCertificate.Invoke(hContainer5, true, null, out pulCertLen2);
                                                                            LogHelper.ShowMsg("SKF_ExportCertificate-status:" + status.ToString());

                                                                            // Only a container whose signing certificate can be
                                                                            // read is reported back by name.
                                                                            if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                                                            {
                                                                                // For an RSA container with an exportable
                                                                                // certificate, only its name is reported. The break
                                                                                // leaves the container loop, so no SM2 signature is
                                                                                // made for this application.
                                                                                container = szName3;

                                                                                //关闭容器
                                                                                SKFHelper.SKF_CloseContainer _SKF_CloseContainer = dhskf.Invoke("SKF_CloseContainer", typeof(SKFHelper.SKF_CloseContainer)) as SKFHelper.SKF_CloseContainer;
                                                                                // Closes the RSA container before the break, so the
                                                                                // application closes with no container left open.
                                                                                status = _SKF_CloseContainer.Invoke(hContainer5);
                                                                                LogHelper.ShowMsg("SKF_CloseContainer-status:" + status.ToString());

                                                                                // Leaves only the container loop. The application is
                                                                                // still closed, and the next application is still
                                                                                // tried.
                                                                                break;
                                                                            }
                                                                            // Without a signing certificate, the next container
                                                                            // in the list is tried.
                                                                            continue;
                                                                        }
                                                                        else
                                                                        {
                                                                            // In the SM2 branch, container is cleared and never
                                                                            // set to this container's name.
                                                                            container = "";
                                                                            // Binds the same export function for the SM2 branch.
                                                                            SKFHelper.SKF_ExportCertificate _SKF_ExportCertificate = dhskf.Invoke("SKF_ExportCertificate", typeof(SKFHelper.SKF_ExportCertificate)) as SKFHelper.SKF_ExportCertificate;
                                                                            IntPtr pulCertLen2 = IntPtr.Zero;
                                                                            // The same size-only probe for the SM2 signing
                                                                            // certificate. It decides whether this container is
                                                                            // used at all.
                                                                            status = _SKF_ExportCertificate.Invoke(hContainer5, true, null, out pulCertLen2);
                                                                            LogHelper.ShowMsg("SKF_ExportCertificate-status:" + status.ToString());

                                                                            // Only an SM2 container with a signing certificate
                                                                            // reaches PIN verification and signing.
                                                                            if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                                                            {
                                                                                // The delegate type SKF_VerifyPIN2 is bound to the
                                                                                // export named SKF_VerifyPIN. The name in the string
                                                                                // is the one the library must export.
                                                                                SKFHelper.SKF_VerifyPIN2 _SKF_VerifyPIN = dhskf.Invoke("SKF_VerifyPIN", typeof(SKFHelper.SKF_VerifyPIN2)) as SKFHelper.SKF_VerifyPIN2;
                                                                                int era = 0;

                                                                                // A PIN cached from an earlier successful dialog is
                                                                                // tried first, so the user is prompted at most once
                                                                                // per process while that PIN stays valid. Without one
                                                                                // the dialog asks first, so no guessed PIN spends one
                                                                                // of the key's retries.
                                                                                if (string.IsNullOrEmpty(CryptoHelper.PinCache))
                                                                                {
                                                                                    // Any status other than SKR_OK sends control to the
                                                                                    // dialog below. -1 is used here only so that the
                                                                                    // branch is taken.
                                                                                    status = -1;
                                                                                }
                                                                                else
                                                                                {
                                                                                    // In SKF, PIN type 1 is the user PIN. The PIN bytes
                                                                                    // get a trailing NUL, since the library receives raw
                                                                                    // bytes and reads a C string.
                                                                                    status = _SKF_VerifyPIN.Invoke(pph, 1, System.Text.Encoding.UTF8.GetBytes(CryptoHelper.PinCache + "\0"), out era);
                                                                                }
                                                                                
                                                                                // Reached when there is no cached PIN, or when the
                                                                                // cached PIN was rejected, for example after it was
                                                                                // changed on the token.
                                                                                if (status != (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                                                                {
                                                                                    //弹出pin码输入框
                                                                                    PinForm pinForm = new PinForm();

                                                                                    // The dialog blocks the calling thread. If it is
                                                                                    // cancelled, status keeps the failed verify code and
                                                                                    // signing is skipped, but the container is still
                                                                                    // closed below.
                                                                                    DialogResult dialogResult = pinForm.ShowDialog();
                                                                                    // Only OK leads to a verify attempt. Closing or
                                                                                    // cancelling the dialog leaves status at the failed
                                                                                    // value.
                                                                                    if (dialogResult == DialogResult.OK)
                                                                                    {
                                                                                        // The entered text is used as typed. An empty entry
                                                                                        // is still sent to the token.
                                                                                        string pin = pinForm.Pin;
                                                                                        // There is one dialog attempt per container. A wrong
                                                                                        // PIN leaves a failed status, so signing is skipped
                                                                                        // for this container.
                                                                                        status = _SKF_VerifyPIN.Invoke(pph, 1, System.Text.Encoding.UTF8.GetBytes(pin + "\0"), out era);

                                                                                        // Success here also makes later containers and
                                                                                        // applications in this process start with the cached
                                                                                        // PIN.
                                                                                        if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                                                                        {
                                                                                            // Only a PIN the token accepted is cached. A wrong
                                                                                            // entry leaves the cache unchanged.
                                                                                            CryptoHelper.PinCache = pin;
                                                                                        }
                                                                                    }
                                                                                }
                                                                                
                                                                                // From here on the user PIN is verified for
                                                                                // application pph. The export, digest and sign calls
                                                                                // depend on that.
                                                                                if (status == (int)SKFHelper.SKF_ERRORCODE.EC_CONNECT_ECCELERATION_DEV.SKR_OK)
                                                                                {
                                                                                    // The public key is exported because SM2 digest
                                                                                    // initialisation needs it to compute the Z value.
                                                                                    SKFHelper.SKF_ExportPublicKey _SKF_ExportPublicKey = dhskf.Invoke("SKF_ExportPublicKey", typeof(SKFHelper.SKF_ExportPublicKey)) as SKFHelper.SKF_ExportPublicKey;
                                                                                    // Starts at zero, so the first export call only
                                                                                    // reports the blob size.
                                                                                    int pulBlobLen = 0;
                                                                                    // The first call with a null buffer sets pulBlobLen
                                                                                    // to the blob size, and the second call fills the
                                                                                    // blob.
                                                                                    status = _SKF_ExportPublicKey.Invoke(hContainer5, true, null, ref pulBlobLen);
                                                                                    // If the size query fails, pulBlobLen stays 0. The
                                                                                    // blob is then empty and the coordinate slices below
                                                                                    // come out empty too.
                                                                                    byte[] pubkeyBlob = new byte[pulBlobLen];
                                                                                    // The second call fills the blob, and true selects
                                                                                    // the signing key pair's public key.
                                                                                    status = _SKF_ExportPublicKey.Invoke(hContainer5, true, pubkeyBlob, ref pulBlobLen);
                                                                                    // Hex is used only for the log line.
                                                                                    string pk = Hex.ToHexString(pubkeyBlob);
                                                                                    LogHelper.ShowMsg("pk:" + pk);
                                                                                    // This structure only collects the X and Y slices
                                                                                    // that are logged.
                                                                                    SKFHelper.Struct_ECCPUBLICKEYBLOB ecck_pub = new SKFHelper.Struct_ECCPUBLICKEYBLOB();
                                                                                    ecck_pub.BitLen = 64;
                                                                                    // ECCPUBLICKEYBLOB holds a 4-byte BitLen followed by
                                                                                    // 64-byte X and Y fields, with 256-bit values
                                                                                    // right-aligned. That puts X at 4+32=36 and Y at
                                                                                    // 4+64+32=100.
                                                                                    ecck_pub.XCoordinate = pubkeyBlob.Skip(36).Take(32).ToArray();
                                                                                    // Y starts 64 bytes after X, because each coordinate
                                                                                    // field is 64 bytes wide.
                                                                                    ecck_pub.YCoordinate = pubkeyBlob.Skip(100).Take(32).ToArray();

                                                                                    // Logs the coordinates, so they can be compared
                                                                                    // against the certificate's public key.
                                                                                    LogHelper.ShowMsg("x:" + Hex.ToHexString(ecck_pub.XCoordinate));
                                                                                    LogHelper.ShowMsg("y:" + Hex.ToHexString(ecck_pub.YCoordinate));


                                                                                    string pubstr = "04" + Hex.ToHexString(ecck_pub.XCoordinate) + Hex.ToHexString(ecck_pub.YCoordinate);
                                                                                    byte[] pubstrbyte = System.Text.Encoding.GetEncoding("utf-8").GetBytes(pubstr);

                                                                                    // Binds the digest start call, which takes the
                                                                                    // public key and the user ID.
                                                                                    SKFHelper.SKF_DigestInit _SKF_DigestInit = dhskf.Invoke("SKF_DigestInit", typeof(SKFHelper.SKF_DigestInit)) as SKFHelper.SKF_DigestInit;
                                                                                    // This is the default 16-byte SM2 user ID.
                                                                                    // DigestInit with algorithm 1 and the public key
                                                                                    // makes the token prepend the SM2 Z value, so the
                                                                                    // signature verifies only with this same ID.
                                                                                    string pubid = "1234567812345678";
                                                                                    // Receives the digest handle that SKF_Digest uses.
                                                                                    IntPtr phHash = new IntPtr();
                                                                                    // The device handle in pUILen is passed, not the
                                                                                    // container handle. The raw public key blob is
                                                                                    // passed with the ID and its length, which is 16
                                                                                    // here.
                                                                                    status = _SKF_DigestInit.Invoke(pUILen, 1, pubkeyBlob, pubid, pubid.Length, out phHash);

                                                                                    // Binds the one-shot digest call that hashes the
                                                                                    // whole message at once.
                                                                                    SKFHelper.SKF_Digest _SKF_Digest = dhskf.Invoke("SKF_Digest", typeof(SKFHelper.SKF_Digest)) as SKFHelper.SKF_Digest;

                                                                                    int pulHashLen = 0;
                                                                                    // SM3 digests are always 32 bytes, which is why both
                                                                                    // the buffer and the sign call use 32.
                                                                                    pulHashLen = 32;
                                                                                    // A fixed 32-byte output buffer, matching the digest
                                                                                    // size.
                                                                                    byte[] pbHashData = new byte[pulHashLen];
                                                                                    // Like the RSA path, the text is UTF-8 encoded, so
                                                                                    // the same text gives the same message bytes on both
                                                                                    // paths.
                                                                                    byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(sPbData);
                                                                                    // One call hashes the whole message. pulHashLen is
                                                                                    // passed by reference, so the library can report the
                                                                                    // length it wrote.
                                                                                    status = _SKF_Digest.Invoke(phHash, dataBytes, dataBytes.Length, pbHashData, ref pulHashLen);
                                                                                    // Logs the digest, so it can be checked against an
                                                                                    // external SM3-with-Z computation.
                                                                                    LogHelper.ShowMsg("pbHashData:" + Hex.ToHexString(pbHashData));

                                                                                    // Holds the trimmed r and s values that the DER
                                                                                    // encoding below is built from.
                                                                                    SKFHelper.Struct_ECCSIGNATUREBLOB signature_blob = new SKFHelper.Struct_ECCSIGNATUREBLOB();

                                                                                    // ECCSIGNATUREBLOB holds r and s as 64-byte fields
                                                                                    // with 32-byte values right-aligned. So r is read
                                                                                    // from offset 32 and s from offset 96 (32*3); leading
                                                                                    // zero bytes are dropped, as a DER INTEGER is minimal.
                                                                                    byte[] signatureBlob = new byte[128];//STRUCT长度64*2=128
                                                                                    // Binds the sign call, which works on the
                                                                                    // container's SM2 private key.
                                                                                    SKFHelper.SKF_ECCSignData _SKF_ECCSignData = dhskf.Invoke("SKF_ECCSignData", typeof(SKFHelper.SKF_ECCSignData)) as SKFHelper.SKF_ECCSignData;
                                                                                    // Signs the 32-byte digest, not the message. The
                                                                                    // signing output is written into the 128-byte
                                                                                    // buffer.
                                                                                    status = _SKF_ECCSignData.Invoke(hContainer5, pbHashData, 32, signatureBlob);

                                                                                    // For example, if the 32 bytes of r begin 00 00 7A,
                                                                                    // then r becomes 30 bytes starting at 7A. If signing
                                                                                    // wrote nothing and r is all zero, r comes out
                                                                                    // empty, the r[0] check below throws, and the empty
                                                                                    // result is returned.
                                                                                    signature_blob.r = signatureBlob.Skip(32).Take(32).SkipWhile(b => b == 0).ToArray();
                                                                                    // Trimmed the same way as r, so r and s can have
                                                                                    // different lengths.
                                                                                    signature_blob.s = signatureBlob.Skip(32 * 3).Take(32).SkipWhile(b => b == 0).ToArray();

                                                                                    // A byte at or above 0x80 has its top bit set.
                                                                                    // Comparing the first byte against this value is the
                                                                                    // sign test that DER requires.
                                                                                    byte[] tt = new byte[] { 0x80 };

                                                                                    // These hex strings are pasted straight into the DER
                                                                                    // hex below, so they must hold whole bytes without
                                                                                    // any padding byte.
                                                                                    string r = Hex.ToHexString(signature_blob.r);
                                                                                    // s is kept unpadded like r. Any 00 sign byte is
                                                                                    // added separately during assembly.
                                                                                    string s = Hex.ToHexString(signature_blob.s);

                                                                                    LogHelper.ShowMsg("r:" + r);
                                                                                    LogHelper.ShowMsg("s:" + s);

                                                                                    // Starts from the trimmed length. The sign byte, if
                                                                                    // any, is added next.
                                                                                    int s_len = signature_blob.s.Length;
                                                                                    // Same for r: the trimmed length before any sign
                                                                                    // byte.
                                                                                    int r_len = signature_blob.r.Length;

                                                                                    // A DER INTEGER is signed, so a value whose top bit
                                                                                    // is set gets a leading 0x00 byte, making its length
                                                                                    // 33 instead of 32.
                                                                                    if (tt[0] <= signature_blob.s[0])
                                                                                    {
                                                                                        // Counts the 00 sign byte that is added before s
                                                                                        // during assembly.
                                                                                        s_len = s_len + 1;
                                                                                    }
                                                                                    if (tt[0] <= signature_blob.r[0])
                                                                                    {
                                                                                        // Counts the 00 sign byte that is added before r
                                                                                        // during assembly.
                                                                                        r_len = r_len + 1;
                                                                                    }

                                                                                    //计算总长度以及（s）r的0x02的长度
                                                                                    int szLength = r_len + s_len + 4;
                                                                                    //转化为16进制：signatureLengthHex根据s长度决定
                                                                                    String signatureLengthHex = "30" + szLength.ToString("X") + "02" + r_len.ToString("X");

                                                                                    // Worked example: r is 32 bytes starting 0x9F, so
                                                                                    // r_len is 33. s is 32 bytes starting 0x41, so s_len
                                                                                    // is 32. Then szLength is 33+32+4=69=0x45, and the
                                                                                    // header reads 3045 0221. The 4 covers the two 02
                                                                                    // tags and two length bytes. Lengths are at most
                                                                                    // 33+33+4=70, so one short-form length byte
                                                                                    // suffices.
                                                                                    if (tt[0] <= signature_blob.r[0])
                                                                                    {
                                                                                        // The 00 goes right after r's length byte and before
                                                                                        // r itself, which is the position that r_len
                                                                                        // counted.
                                                                                        signatureLengthHex = signatureLengthHex + "00";
                                                                                    }
                                                                                    // Appends r, then the INTEGER tag and length for s.
                                                                                    signatureLengthHex = signatureLengthHex + r + "02" + s_len.ToString("X");
                                                                                    if (tt[0] <= signature_blob.s[0])
                                                                                    {
                                                                                        // Same sign padding for s, placed right after its
                                                                                        // length byte.
                                                                                        signatureLengthHex = signatureLengthHex + "00";
                                                                                    }
                                                                                    // The hex string now holds the complete SEQUENCE of
                                                                                    // the two INTEGERs.
                                                                                    signatureLengthHex = signatureLengthHex + s;
                                                                                    // Logs the DER hex, so it can be compared with what
                                                                                    // a verifier receives.
                                                                                    LogHelper.ShowMsg("sign:" + signatureLengthHex);

                                                                                    // Turns the assembled hex text back into DER bytes,
                                                                                    // typically 70 to 72 bytes.
                                                                                    byte[] sign = Hex.Decode(signatureLengthHex);

                                                                                    // A 72-byte DER signature becomes 96 Base64
                                                                                    // characters. A later application that also signs
                                                                                    // overwrites this value.
                                                                                    sign_str = Convert.ToBase64String(sign);
                                                                                }
                                                                                

                                                                                //关闭容器
                                                                                SKFHelper.SKF_CloseContainer _SKF_CloseContainer = dhskf.Invoke("SKF_CloseContainer", typeof(SKFHelper.SKF_CloseContainer)) as SKFHelper.SKF_CloseContainer;
                                                                                // The container is closed whether or not PIN
                                                                                // verification and signing succeeded.
                                                                                status = _SKF_CloseContainer.Invoke(hContainer5);
                                                                                // Logs the close status for the SM2 container.
                                                                                LogHelper.ShowMsg("SKF_CloseContainer-status:" + status.ToString());

                                                                                // Only the first SM2 container whose certificate
                                                                                // exports is used, whether or not its signature
                                                                                // succeeded.
                                                                                break;

                                                                            }
                                                                            else
                                                                            {
                                                                                // An SM2 container without a signing certificate is
                                                                                // passed over for the next one.
                                                                                continue;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                //关闭应用，关闭设备，退出SKF调用。
                                                SKFHelper.SKF_CloseApplication _SKF_CloseApplication = dhskf.Invoke("SKF_CloseApplication", typeof(SKFHelper.SKF_CloseApplication)) as SKFHelper.SKF_CloseApplication;
                                                // Each opened application is closed before the next
                                                // one is opened, including when the container loop
                                                // ended early.
                                                status = _SKF_CloseApplication.Invoke(pph);
                                                // The application loop then goes on to the next
                                                // name, so the PIN prompt and signing can happen
                                                // again for a later application.
                                                LogHelper.ShowMsg("sKF_CloseApplication-status:" + status.ToString());

                                            }
                                        }
                                    }
                                }
                            }
                            // Binds the disconnect call, reached after the application block.
                            SKFHelper.SKF_DisConnectDev _SKF_DisConnectDev = dhskf.Invoke("SKF_DisConnectDev", typeof(SKFHelper.SKF_DisConnectDev)) as SKFHelper.SKF_DisConnectDev;
                            // The device is disconnected only when the connect call succeeded.
                            status = _SKF_DisConnectDev.Invoke(pUILen);
                            // Logs the status of the disconnect.
                            LogHelper.ShowMsg("sKF_CloseApplication-status:" + status.ToString());

                        }

                }
                else
                {
                    // No device was listed, so nothing was connected and the method returns the
                    // empty string.
                    LogHelper.ShowMsg("pulSize0:" );
                }
                






            }
            catch (Exception ex)
            {
                // Any exception is logged and whatever signature was already built is returned,
                // otherwise the empty string.
                LogHelper.ShowMsg("error:" + ex.Message);

            }

            // The value comes from the last application that completed a signature, or is empty.
            // container may name an RSA container from another application, even when a signature
            // was also made.
            return sign_str;

        }

   
    }
}
