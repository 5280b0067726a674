/*
 * Declares P/Invoke entry points into the Windows CryptoAPI in advapi32 for acquiring and
 * releasing a cryptographic provider context and reading provider parameters. SetLastError lets
 * callers read the Win32 error after a false return.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace SyreRen.USB
{
    public class CryptHelper
    {
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);
        
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);
        
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGetProvParam(IntPtr hProv, uint dwParam, [In] [Out] byte[] pbData, ref uint dwDataLen, uint dwFlags);
        
        /// <summary>
        /// This overload receives the parameter as an ANSI string instead of raw bytes.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGetProvParam(IntPtr hProv, uint dwParam, [MarshalAs(UnmanagedType.LPStr)] StringBuilder pbData, ref uint dwDataLen, uint dwFlags);

    }
}
