/*
 * Binds to the COM certificate collection through its fixed GUID and dispatch IDs. A caller sets
 * the filters (CF_KeyUsage, CF_Subject_Contains, CryptoInterface, SKFCSPNamesForFindCertificate)
 * first, then calls Load, then reads Size and GetAt or calls SelectCertificateDialog.
 * CreateCertificateBase64 builds a certificate from data, independent of the loaded list.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace certreqLib
{
  /// <summary>
  /// ComImport: the GUID must match the COM type library exactly.
  /// </summary>
  [ComImport]
  [Guid("74191BDB-BDDE-4BB3-B4A1-B08FE3B0BB32")]
  public interface ICertificateCollectionX
  {
    /// <summary>
    /// In CertificateCollectionX, 0 keeps every certificate, bit 32 adds signing certificates
    /// (KeyUsage 1) and bit 16 adds encryption ones (KeyUsage 2), so 48 keeps both.
    /// </summary>
    [DispId(1)]
    int CF_KeyUsage { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.I4)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [param: In] [param: MarshalAs(UnmanagedType.I4)] set; }

    [DispId(2)]
    string CF_Subject_Contains { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(4)]
    int Size { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [return: MarshalAs(UnmanagedType.I4)] get; }

    /// <summary>
    /// pos runs from 0 to Size - 1 and is read after Load has filled the list.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(6)]
    [return: MarshalAs(UnmanagedType.Interface)]
    CertificateX GetAt([In] int pos);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(7)]
    [return: MarshalAs(UnmanagedType.Interface)]
    CertificateX SelectCertificateDialog();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(8)]
    [return: MarshalAs(UnmanagedType.Interface)]
    CertificateX CreateCertificateBase64([In] [MarshalAs(UnmanagedType.BStr)] string data);

    /// <summary>
    /// In CertificateCollectionX, 3 keeps every algorithm, 2 keeps only RSA, and any other value
    /// keeps only non-RSA certificates.
    /// </summary>
    [DispId(11)]
    int CryptoInterface { [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] [return: MarshalAs(UnmanagedType.I4)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] [param: In] [param: MarshalAs(UnmanagedType.I4)] set; }

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(12)]
    [return: MarshalAs(UnmanagedType.I4)]
    int Load();

    [DispId(23)]
    string SKFCSPNamesForFindCertificate { [MethodImpl(MethodImplOptions.InternalCall), DispId(23)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
  }
}
