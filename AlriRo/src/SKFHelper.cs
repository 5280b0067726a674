using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Utilities.Encoders;
using SyreRen.USB;

namespace AlriRo
{
    /// <summary>
    /// The key through its SKF driver DLL (GM/T 0016), loaded from skfPath: the certificates of
    /// the first application's containers, PIN check, and the digital envelope of CryptoHelper
    /// (session key wrapped with the certificate's public key, then the data in SM4-CBC with
    /// SMCrypto.ivBytes). The key is opened for each call and closed after it.
    /// </summary>
    public class SKFHelper : SyreRen.SKF.SKFHelper, IDisposable
    {
        #region SKF接口
        public new delegate int SKF_EnumApplication(IntPtr hDev, byte[] szAppName, out IntPtr pulSize);
        /// <summary>
        /// The PIN as bytes; they must end with a NUL.
        /// </summary>
        public delegate int SKF_VerifyPIN2(IntPtr hApplication, int ulPINType, byte[] szPIN, out int pulRetryCount);
        public delegate int SKF_CloseContainer(IntPtr hContainer);
        /// <summary>
        /// 0 empty, 1 RSA, 2 SM2.
        /// </summary>
        public delegate int SKF_GetContainerType(IntPtr hContainer, out int pulContainerType);
        public delegate int SKF_ExportCertificate(IntPtr hContainer, bool bSignFlag, byte[] pbCert, out IntPtr pulCertLen);
        public delegate int SKF_ExportPublicKey(IntPtr hContainer, bool bSignFlag, byte[] pbBlob, ref int pulBlobLen);
        /// <summary>
        /// pPubKey is an ECCPUBLICKEYBLOB (BitLen, X[64], Y[64]); pCipherText receives an
        /// ECCCIPHERBLOB (X[64], Y[64], HASH[32], CipherLen, Cipher).
        /// </summary>
        public delegate int SKF_ExtECCEncrypt(IntPtr hDev, byte[] pPubKey, byte[] pbPlainText, int ulPlainTextLen, byte[] pCipherText);
        /// <summary>
        /// Unwraps a session key with the container's encryption key: an ECCCIPHERBLOB in an SM2
        /// container, PKCS#1 v1.5 ciphertext in an RSA one.
        /// </summary>
        public delegate int SKF_ImportSessionKey(IntPtr hContainer, int ulAlgId, byte[] pbWrapedData, int ulWrapedLen, out IntPtr phKey);
        public delegate int SKF_DecryptInit(IntPtr hKey, BLOCKCIPHERPARAM decryptParam);
        public delegate int SKF_Decrypt(IntPtr hKey, byte[] pbEncryptedData, int ulEncryptedLen, byte[] pbData, ref int pulDataLen);
        public delegate int SKF_CloseHandle(IntPtr hHandle);

        public class SKF_ERRORCODE
        {
            public enum EC_CONNECT_ECCELERATION_DEV
            {
                SKR_OK = 0
            }
        }

        /// <summary>
        /// IV[32] as four 8-byte words: the struct stays blittable, since Mono's marshalling of a
        /// by-value struct holding an array aborts the runtime now and then.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLOCKCIPHERPARAM
        {
            public ulong IV0, IV1, IV2, IV3;
            public uint IVLen;
            public uint PaddingType;
            public uint FeedBitLen;
        }
        #endregion

        private const int SGD_SM4_CBC = 0x00000402;
        private const int USER_TYPE = 1;

        private NotHostingDLLHandler dllHandler;
        private IntPtr hDev = IntPtr.Zero;
        private IntPtr hApplication = IntPtr.Zero;

        public X509Certificate2Collection certificate2Collection { get; set; } = new X509Certificate2Collection();

        public List<CertificateX> lisCertificateX { get; set; } = new List<CertificateX>();

        public int Size
        {
            get { return lisCertificateX.Count; }
        }

        public SKFHelper()
        {
        }

        /// <summary>
        /// Reads the signing and encryption certificates of every container of the key.
        /// </summary>
        public SKFHelper(string skfPath)
        {
            try
            {
                if (!Open(skfPath)) return;
                DEVINFO devInfo;
                Fn<SKF_GetDevInfo>("SKF_GetDevInfo")(hDev, out devInfo);
                foreach (string containerName in ContainerNames())
                {
                    IntPtr hContainer;
                    if (Fn<SKF_OpenContainer>("SKF_OpenContainer")(hApplication, containerName, out hContainer) != 0) continue;
                    foreach (bool bSignFlag in new bool[] { true, false })
                    {
                        SKF_ExportCertificate exportCertificate = Fn<SKF_ExportCertificate>("SKF_ExportCertificate");
                        IntPtr certLen;
                        if (exportCertificate(hContainer, bSignFlag, null, out certLen) != 0 || (int)certLen <= 0) continue;
                        byte[] cert = new byte[(int)certLen];
                        if (exportCertificate(hContainer, bSignFlag, cert, out certLen) != 0) continue;
                        CertificateX certificateX = X509Helper.GetCertInfo(Convert.ToBase64String(cert, 0, (int)certLen));
                        if (certificateX == null) continue;
                        certificateX.DeviceSN = devInfo.SerialNumber;
                        certificateX.ContainerName = containerName;
                        certificateX.SKFPath = skfPath;
                        certificate2Collection.Add(new X509Certificate2(Convert.FromBase64String(certificateX.Content)));
                        lisCertificateX.Add(certificateX);
                    }
                    Fn<SKF_CloseContainer>("SKF_CloseContainer")(hContainer);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("SKFHelper:" + ex.Message);
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Returns the driver's code (0 when the user PIN is right); pcount gets the retries left.
        /// </summary>
        public int VerifyPIN(string skfPath, string sPin, ref int pcount)
        {
            int status = -1;
            try
            {
                if (Open(skfPath))
                {
                    status = Fn<SKF_VerifyPIN>("SKF_VerifyPIN")(hApplication, USER_TYPE, sPin, out pcount);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("VerifyPIN:" + ex.Message);
            }
            finally
            {
                Close();
            }
            return status;
        }

        /// <summary>
        /// Wraps secretKey with the certificate's public key: SM2 by the key's external-key call,
        /// giving the Base64 of C1C3C2 (113 bytes for a 16-byte key); RSA as CryptoHelper.EncStr4BC
        /// does it, since the driver's RSA call has no padding.
        /// </summary>
        public string EncStr(string skfPath, string sCert, string secretKey)
        {
            if (!X509Helper.IsSm2Cert(sCert))
            {
                return CryptoHelper.EncStr4BC(secretKey, sCert);
            }
            try
            {
                if (!Open(skfPath)) return "";
                byte[] point = Hex.Decode(X509Helper.GetPublicKey(sCert));
                byte[] pubKeyBlob = new byte[4 + 64 + 64];
                BitConverter.GetBytes(256).CopyTo(pubKeyBlob, 0);
                Array.Copy(point, 1, pubKeyBlob, 4 + 32, 32);
                Array.Copy(point, 33, pubKeyBlob, 4 + 64 + 32, 32);
                byte[] plain = Encoding.UTF8.GetBytes(secretKey);
                byte[] cipherBlob = new byte[64 + 64 + 32 + 4 + plain.Length];
                if (Fn<SKF_ExtECCEncrypt>("SKF_ExtECCEncrypt")(hDev, pubKeyBlob, plain, plain.Length, cipherBlob) != 0) return "";
                byte[] c1c3c2 = new byte[65 + 32 + plain.Length];
                c1c3c2[0] = 0x04;
                Array.Copy(cipherBlob, 32, c1c3c2, 1, 32);
                Array.Copy(cipherBlob, 64 + 32, c1c3c2, 33, 32);
                Array.Copy(cipherBlob, 128, c1c3c2, 65, 32);
                Array.Copy(cipherBlob, 128 + 32 + 4, c1c3c2, 97, plain.Length);
                return Convert.ToBase64String(c1c3c2);
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("EncStr:" + ex.Message);
                return "";
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Opens an envelope of CryptoHelper.EncStr: the wrapped session key (113 bytes in an SM2
        /// container, 256 in an RSA one) is imported into the key, which then decrypts the rest.
        /// The PIN is sPin, else the cached one, else asked for; a wrong PIN gives "".
        /// </summary>
        public string DecStr(string skfPath, string encStr, string sPin)
        {
            string result = "";
            try
            {
                if (!Open(skfPath)) return result;
                string pin = string.IsNullOrEmpty(sPin) ? CryptoHelper.PinCache : sPin;
                if (string.IsNullOrEmpty(pin))
                {
                    PinForm pinForm = new PinForm();
                    if (pinForm.ShowDialog() != DialogResult.OK) return result;
                    pin = pinForm.Pin;
                }
                int retry;
                if (Fn<SKF_VerifyPIN>("SKF_VerifyPIN")(hApplication, USER_TYPE, pin, out retry) != 0)
                {
                    LogHelper.ShowMsg("DecStr: PIN refused, retries left " + retry);
                    return result;
                }
                CryptoHelper.PinCache = pin;

                byte[] data = Convert.FromBase64String(encStr);
                foreach (string containerName in ContainerNames())
                {
                    IntPtr hContainer;
                    if (Fn<SKF_OpenContainer>("SKF_OpenContainer")(hApplication, containerName, out hContainer) != 0) continue;
                    int containerType;
                    Fn<SKF_GetContainerType>("SKF_GetContainerType")(hContainer, out containerType);
                    int keyLen = containerType == 1 ? 256 : 113;
                    if (containerType != 0 && data.Length > keyLen)
                    {
                        byte[] wraped = containerType == 1 ? data.Take(keyLen).ToArray() : ToEccCipherBlob(data, keyLen);
                        IntPtr hKey;
                        if (Fn<SKF_ImportSessionKey>("SKF_ImportSessionKey")(hContainer, SGD_SM4_CBC, wraped, wraped.Length, out hKey) == 0)
                        {
                            BLOCKCIPHERPARAM param = new BLOCKCIPHERPARAM { IV0 = BitConverter.ToUInt64(SMCrypto.ivBytes, 0), IV1 = BitConverter.ToUInt64(SMCrypto.ivBytes, 8), IVLen = 16, PaddingType = 1 };
                            byte[] encData = data.Skip(keyLen).ToArray();
                            byte[] plain = new byte[encData.Length];
                            int plainLen = plain.Length;
                            if (Fn<SKF_DecryptInit>("SKF_DecryptInit")(hKey, param) == 0
                                && Fn<SKF_Decrypt>("SKF_Decrypt")(hKey, encData, encData.Length, plain, ref plainLen) == 0)
                            {
                                result = Encoding.UTF8.GetString(plain, 0, plainLen);
                            }
                            Fn<SKF_CloseHandle>("SKF_CloseHandle")(hKey);
                        }
                    }
                    Fn<SKF_CloseContainer>("SKF_CloseContainer")(hContainer);
                    if (!string.IsNullOrEmpty(result)) break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("DecStr:" + ex.Message);
            }
            finally
            {
                Close();
            }
            return result;
        }

        /// <summary>
        /// SM2 signature of the UTF-8 bytes of text by the key, Base64 DER; the signing of
        /// Pkcs1Helper.GetSM2Pk1. random is left as it is.
        /// </summary>
        public static string GetPk1(string skfPath, ref string random, string text)
        {
            string container;
            return Pkcs1Helper.GetSM2Pk1(skfPath, text, out container);
        }

        public void Dispose()
        {
            Close();
            if (dllHandler != null)
            {
                dllHandler.Dispose();
                dllHandler = null;
            }
        }

        /// <summary>
        /// Loads the driver, connects the first device and opens its first application.
        /// </summary>
        private bool Open(string skfPath)
        {
            if (dllHandler != null) dllHandler.Dispose();
            dllHandler = new NotHostingDLLHandler(skfPath);
            SKF_EnumDev enumDev = Fn<SKF_EnumDev>("SKF_EnumDev");
            IntPtr size;
            if (enumDev(true, null, out size) != 0 || (int)size <= 0) return false;
            StringBuilder szNameList = new StringBuilder((int)size);
            if (enumDev(true, szNameList, out size) != 0) return false;
            if (Fn<SKF_ConnectDev>("SKF_ConnectDev")(szNameList.ToString(), out hDev) != 0)
            {
                hDev = IntPtr.Zero;
                return false;
            }
            SKF_EnumApplication enumApplication = Fn<SKF_EnumApplication>("SKF_EnumApplication");
            string[] apps = Names((byte[] szAppName, out IntPtr pulSize) => enumApplication(hDev, szAppName, out pulSize));
            if (apps.Length == 0 || Fn<SKF_OpenApplication>("SKF_OpenApplication")(hDev, apps[0], out hApplication) != 0)
            {
                hApplication = IntPtr.Zero;
                return false;
            }
            return true;
        }

        private void Close()
        {
            if (hApplication != IntPtr.Zero)
            {
                Fn<SKF_CloseApplication>("SKF_CloseApplication")(hApplication);
                hApplication = IntPtr.Zero;
            }
            if (hDev != IntPtr.Zero)
            {
                Fn<SKF_DisConnectDev>("SKF_DisConnectDev")(hDev);
                hDev = IntPtr.Zero;
            }
        }

        private string[] ContainerNames()
        {
            SKF_EnumContainer enumContainer = Fn<SKF_EnumContainer>("SKF_EnumContainer");
            return Names((byte[] szContainerName, out IntPtr pulSize) => enumContainer(hApplication, szContainerName, out pulSize));
        }

        private T Fn<T>(string funName) where T : class
        {
            return dllHandler.Invoke(funName, typeof(T)) as T;
        }

        /// <summary>
        /// Reads an SKF name list (names separated by NUL, ending in a double NUL) by the
        /// two-call pattern: size first, then the list.
        /// </summary>
        private static string[] Names(EnumNames enumNames)
        {
            IntPtr size;
            if (enumNames(null, out size) != 0 || (int)size <= 0) return new string[0];
            byte[] nameList = new byte[(int)size];
            if (enumNames(nameList, out size) != 0) return new string[0];
            return Encoding.UTF8.GetString(nameList).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private delegate int EnumNames(byte[] szNameList, out IntPtr pulSize);

        /// <summary>
        /// C1C3C2 at the start of data as an ECCCIPHERBLOB: X and Y right-aligned in 64 bytes,
        /// HASH, CipherLen, Cipher.
        /// </summary>
        private static byte[] ToEccCipherBlob(byte[] data, int len)
        {
            int cipherLen = len - 65 - 32;
            byte[] blob = new byte[64 + 64 + 32 + 4 + cipherLen];
            Array.Copy(data, 1, blob, 32, 32);
            Array.Copy(data, 33, blob, 64 + 32, 32);
            Array.Copy(data, 65, blob, 128, 32);
            BitConverter.GetBytes(cipherLen).CopyTo(blob, 128 + 32);
            Array.Copy(data, 97, blob, 128 + 32 + 4, cipherLen);
            return blob;
        }
    }
}
