/*
 * Declares CryptoAPI constants and advapi32/crypt32 entry points, including the algorithm ids for
 * SM2 signing, SM2 key exchange and SM3 hashing. The imports follow the CryptoAPI handle flow. A
 * provider context from CryptAcquireContext yields key handles (CryptGenKey, CryptGetUserKey,
 * CryptImportKey) and hash handles (CryptCreateHash), which are freed with CryptDestroyHash and
 * CryptReleaseContext. Each import reports failure through its Boolean result and sets the last
 * Win32 error.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms.VisualStyles;
using System.Security.Cryptography;

namespace AlriRo
{
    class CryptoAPIHelper
    {
        internal const UInt32 PROV_RSA_FULL = 1;
        internal const UInt32 PROV_RSA_SIG = 2;
        internal const UInt32 PROV_DSS = 3;
        internal const UInt32 PROV_FORTEZZA = 4;
        internal const UInt32 PROV_MS_EXCHANGE = 5;
        internal const UInt32 PROV_SSL = 6;
        internal const UInt32 PROV_RSA_SCHANNEL = 12;
        internal const UInt32 PROV_DSS_DH = 13;
        internal const UInt32 PROV_EC_ECDSA_SIG = 14;
        internal const UInt32 PROV_EC_ECNRA_SIG = 15;
        internal const UInt32 PROV_EC_ECDSA_FULL = 16;
        internal const UInt32 PROV_EC_ECNRA_FULL = 17;
        internal const UInt32 PROV_DH_SCHANNEL = 18;
        internal const UInt32 PROV_SPYRUS_LYNKS = 20;
        internal const UInt32 PROV_RNG = 21;
        internal const UInt32 PROV_INTEL_SEC = 22;

        /// <summary>
        /// Flags for the dwFlags argument of CryptAcquireContext; CRYPT_VERIFYCONTEXT opens a
        /// provider without a key container, so stored private keys are not reachable through it.
        /// </summary>
        internal const UInt32 CRYPT_VERIFYCONTEXT = 0xF0000000;
        internal const UInt32 CRYPT_NEWKEYSET = 0x00000008;
        internal const UInt32 CRYPT_DELETEKEYSET = 0x00000010;
        internal const UInt32 CRYPT_MACHINE_KEYSET = 0x00000020;
        internal const UInt32 CRYPT_SILENT = 0x00000040;
        /// <summary>
        /// Key spec values for CryptGetUserKey and CryptSignHash, naming the exchange key pair or
        /// the signature key pair of a container.
        /// </summary>
        internal const UInt32 AT_KEYEXCHANGE = 1;
        internal const UInt32 AT_SIGNATURE = 2;
        internal const UInt32 SM2_MAX_XCOORDINATE_BITS_LEN = 512;
        internal const UInt32 SM2_MAX_YCOORDINATE_BITS_LEN = 512;
        internal const UInt32 SM2_MAX_MODULUS_BITS_LEN = 512;
        /// <summary>
        /// ALG_ID packs the class into bits 13-15 and the type into bits 9-12, so
        /// ALG_CLASS_SIGNATURE is 0x2000 and ALG_TYPE_SM2 is 0x1E00.
        /// </summary>
        internal const UInt32 ALG_CLASS_SIGNATURE = (1 << 13);
        internal const UInt32 ALG_TYPE_SM2 = (15 << 9);
        internal const UInt32 ALG_SID_SM2_ANY = 0;
        internal const UInt32 ALG_CLASS_KEY_EXCHANGE = (5 << 13);
        internal const UInt32 ALG_CLASS_HASH = (4 << 13);
        internal const UInt32 ALG_TYPE_ANY = 0;
        internal const UInt32 ALG_SID_SM3 = 15;
        /// <summary>
        /// Worked values: CALG_SM2_SIGN = 0x2000 | 0x1E00 | 0 = 0x3E00, CALG_SM2_KEYX = 0xA000 |
        /// 0x1E00 = 0xBE00, and CALG_SM3 = 0x8000 | 0 | 15 = 0x800F.
        /// </summary>
        internal const UInt32 CALG_SM2_SIGN = (ALG_CLASS_SIGNATURE | ALG_TYPE_SM2 | ALG_SID_SM2_ANY);
        internal const UInt32 CALG_SM2_KEYX = (ALG_CLASS_KEY_EXCHANGE | ALG_TYPE_SM2 | ALG_SID_SM2_ANY);
        internal const UInt32 CALG_SM3 = (ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_SM3);
        internal const UInt32 KP_CERTIFICATE = 26;

        /// <summary>
        /// Public-key layout: a 4-byte bit length followed by the 32-byte X and Y coordinates
        /// inline, 68 bytes in all. Each array must hold exactly 32 bytes when the struct is
        /// marshalled.
        /// </summary>
        internal struct Struct_SM2internalKEYBLOB
        {
            internal Int32 BitLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            internal Byte[] XCoordinate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            internal Byte[] YCoordinate;
        }

        /// <summary>
        /// CharSet.Auto binds the wide-character CryptAcquireContextW on current Windows, so
        /// container and provider names are passed as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean CryptAcquireContext(
                    ref IntPtr hProv,
                    String pszContainer,
                    String pszProvider,
                    UInt32 dwProvType,
                    UInt32 dwFlags
                    );

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean CryptGenKey(
                    IntPtr hProv,
                    UInt32 Algid,
                    UInt32 dwFlags,
                    ref IntPtr phKey
                );

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptReleaseContext(
  IntPtr hProv,
  Int32 dwFlags
);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptGetProvParam(
        IntPtr hProv,
        Int32 dwParam,
        [In, Out] Byte[] pbData,
        ref Int32 dwDataLen,
        Int32 dwFlags
    );
        /// <summary>
        /// Overload for string-valued provider parameters: the StringBuilder receives an ANSI
        /// string, and dwDataLen gives the buffer size in bytes and returns the length written.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptGetProvParam(
        IntPtr hProv,
        Int32 dwParam,
        [MarshalAs(UnmanagedType.LPStr)]
        StringBuilder pbData,
        ref Int32 dwDataLen,
        Int32 dwFlags
    );


        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptGetUserKey(
        IntPtr hProv,
        UInt32 dwKeySpec,
        ref IntPtr phUserKey
    );

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptImportKey(
        IntPtr hProv,
        Byte[] pbData,
        UInt32 dwDataLen,
        IntPtr hPubKey,
        UInt32 dwFlags,
        ref IntPtr phKey
    );

        /// <summary>
        /// Passing a null pbData makes the call report the needed size in pdwDataLen, so a buffer
        /// is sized by one call and filled by a second; CryptSignHash and CryptSignMessageWithKey
        /// follow the same pattern.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptExportKey(
        IntPtr hKey,
        IntPtr hExpKey,
        UInt32 dwBlobType,
        UInt32 dwFlags,
        [In, Out] Byte[] pbData,
        ref UInt32 pdwDataLen
    );


        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptCreateHash(
        IntPtr hProv,
        UInt32 Algid,
        IntPtr hKey,
        UInt32 dwFlags,
        ref IntPtr phHash
    );

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptHashData(
        IntPtr hHash,
        Byte[] pbData,
        Int32 dwDataLen,
        Int32 dwFlags
    );

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptSignHash(
             IntPtr hHash,
            UInt32 dwKeySpec,
            String szDescription,
            UInt32 dwFlags,
            Byte[] pbSignature,
            ref UInt32 pdwSigLen
        );


        /// <summary>
        /// Binds the ANSI export by its exact name. The CryptSignHash import above has no CharSet,
        /// so it also marshals szDescription as ANSI and resolves to this same export.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptSignHashA(
             IntPtr hHash,
            UInt32 dwKeySpec,
            String szDescription,
            UInt32 dwFlags,
            Byte[] pbSignature,
            ref UInt32 pdwSigLen
        );

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptDestroyHash(
        IntPtr hHash
    );

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptSetKeyParam(
        IntPtr hKey,
        UInt32 dwParam,
        Byte[] pbData,
        UInt32 dwFlags
    );

        /// <summary>
        /// Decrypts in place: pbData holds ciphertext on input and plaintext on return, pdwDataLen
        /// is updated to the plaintext length, and Final marks the last block.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean CryptDecrypt(
        IntPtr hKey,
        IntPtr hHash,
        bool Final,
        UInt32 dwFlags,
        Byte[] pbData,
        ref UInt32 pdwDataLen
    );

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern Boolean CryptSignMessageWithKey(
          PCRYPT_KEY_SIGN_MESSAGE_PARA pSignPara,
          Byte[] pbToBeSigned,
          Int32 cbToBeSigned,
          Byte[] pbSignedBlob,
          ref Int32 pcbSignedBlob
          );

        /// <summary>
        /// Writes the method name and the text for a Win32 error code to debug output only.
        /// Debug.WriteLine calls are dropped in builds without DEBUG, and nothing is thrown or
        /// returned.
        /// </summary>
        internal static void showWin32Error(Int32 errorcode, string method)
        {
            Debug.WriteLine(method);
            Win32Exception win32ex = new Win32Exception(errorcode);
            Debug.WriteLine("Error code:" + win32ex.ErrorCode.ToString());
            Debug.WriteLine("Error message: " + win32ex.Message);
        }
    }
}
