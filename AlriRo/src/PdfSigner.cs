/*
 * Declares interop types: a COM interface for getting and setting an object's safety options, and
 * a sequentially laid out structure whose fields follow CryptoAPI key-based message signing
 * parameters.
 */
namespace AlriRo {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    #region Help Structures

    /// <summary>
    /// ComImport with InterfaceIsIUnknown makes calls go through the native vtable in declaration
    /// order, so these two methods must keep their order.
    /// </summary>
    [ComImport, Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety {
        /// <summary>
        /// PreserveSig hands back the HRESULT as an Int32 instead of throwing on failure, so
        /// callers must check it themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        Int32 GetInterfaceSafetyOptions(
            [In] ref Guid riid,
            [In, Out, MarshalAs(UnmanagedType.U4)] ref Int32 pdwSupportedOptions,
            [In, Out, MarshalAs(UnmanagedType.U4)] ref Int32 pdwEnabledOptions);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        Int32 SetInterfaceSafetyOptions(
            [In] ref Guid riid,
            [In, MarshalAs(UnmanagedType.U4)] Int32 dwOptionSetMask,
            [In, MarshalAs(UnmanagedType.U4)] Int32 dwEnabledOptions);
    }

    /// <summary>
    /// Sequential layout keeps the fields in declared order, which native code reading this
    /// structure relies on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Obfuscation(Exclude = true)]
    internal struct PCRYPT_KEY_SIGN_MESSAGE_PARA {
        internal int cbSize;
        internal int dwMsgAndCertEncodingType;
        internal IntPtr hCryptProv;
        internal int dwKeySpec;
        internal CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
        internal byte[] pvHashAuxInfo;
        internal CRYPT_ALGORITHM_IDENTIFIER PubKeyAlgorithm;
    }
    #endregion
}
