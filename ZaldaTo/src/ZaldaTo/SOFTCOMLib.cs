/*
 * Declares two contracts: IObjectSafety, whose GUID and HRESULT-returning signatures follow the
 * standard COM interface a script host queries for safety options, and
 * ISOF_CertificateCollectionX, whose SOF_ operations answer with a ReturnModel.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Policy;
namespace ZaldaTo
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    public interface IObjectSafety
    {
        /// <summary>
        /// PreserveSig keeps the HRESULT as the int return value instead of turning a failure into
        /// an exception, so callers must check it themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetInterfaceSafetyOptions(
            [In] ref Guid riid,
            [MarshalAs(UnmanagedType.U4)] ref int pdwSupportedOptions,
            [MarshalAs(UnmanagedType.U4)] ref int pdwEnabledOptions);


        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetInterfaceSafetyOptions(
            [In] ref Guid riid,
            [MarshalAs(UnmanagedType.U4)] int dwOptionSetMask,
            [MarshalAs(UnmanagedType.U4)] int dwEnabledOptions);
    }

    public interface ISOF_CertificateCollectionX
    {
        ReturnModel SOF_Pkcs1String(SOF_Pkcs1StringParam model);
        ReturnModel SOF_GetCertInfo();
        ReturnModel SOF_GetEncCertInfo();
        ReturnModel SOF_GetSignCertInfo();
        ReturnModel SOF_ExtSealFile(SOF_ExtSealFileParam model); //加密文件
        ReturnModel SOF_ExtOpen(SOF_EnvOpenParam model);//解密文件
        ReturnModel SOF_DecryptSessionKeyInit(DecryptSessionKeyInitParam model);//安全文件解密
        /// <summary>
        /// Unlike the other members that take input, this one receives its parameters as a single
        /// raw string rather than a parameter model.
        /// </summary>
        ReturnModel SOF_DecryptSessionKeyFinal(string bstrparams);//安全文件解密
    }

}
