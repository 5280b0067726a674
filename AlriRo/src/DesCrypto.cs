/*
 * Triple DES helpers over the .NET TripleDESCryptoServiceProvider, all using PKCS7 padding. Keys
 * come as UTF-8 strings or raw bytes and must form a valid 16- or 24-byte TripleDES key. In CBC
 * mode, the default, the iv string's UTF-8 bytes become the IV and must be 8 bytes long; other
 * modes do not assign it. Every method catches all exceptions, so string results fall back to
 * string.Empty and byte results to null, and a bad key or IV shows up only as an empty result.
 */
using System;
using AlriRo;
using System.Text;

namespace AlriRo
{
    class DesCrypto
    {
        /// <summary>
        /// 3Des加密算法
        /// </summary>
        /// <param name="aStrString"></param>
        /// <param name="aStrKey"></param>
        /// <param name="mode"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static string Encrypt3Des(string aStrString, string aStrKey, System.Security.Cryptography.CipherMode mode = System.Security.Cryptography.CipherMode.CBC, string iv = "12345678")
        {
            // PKCS7 always adds 1 to 8 bytes: a 13-byte UTF-8 input gives 16 ciphertext bytes (24
            // Base64 characters), and a 16-byte input gives 24 bytes.
            try
            {
                var DES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                // A 24-character ASCII key gives 24 bytes. A key whose UTF-8 length is not 16 or
                // 24, or that the provider rejects as weak, throws here, and the method returns
                // empty.
                DES.Key = System.Text.Encoding.UTF8.GetBytes(aStrKey);
                DES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                DES.Mode = mode;
                // The IV is set only for CBC; any other mode keeps whatever IV the provider
                // generated.
                if(mode== System.Security.Cryptography.CipherMode.CBC)
                {
                    DES.IV = System.Text.Encoding.UTF8.GetBytes(iv);
                }
                var DESEncrypt = DES.CreateEncryptor();
                var Buffer = System.Text.Encoding.UTF8.GetBytes(aStrString);
                return Convert.ToBase64String(DESEncrypt.TransformFinalBlock(Buffer, 0, Buffer.Length));
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 3Des加密文件算法
        /// </summary>
        /// <param name="inFile"></param>
        /// <param name="aStrKey"></param>
        /// <param name="mode"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static byte[] EncryptFile3Des(string inFile, string aStrKey, System.Security.Cryptography.CipherMode mode = System.Security.Cryptography.CipherMode.CBC, string iv = "12345678")
        {
            // Reads the whole file into memory under FileShare.None, closes it, then encrypts it
            // in one TransformFinalBlock call. Returns the raw ciphertext, or null if the file
            // can't be opened or the key or IV is rejected.
            try
            {
                System.IO.FileStream DesInFile = new System.IO.FileStream(inFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
                byte[] bytIn = new byte[DesInFile.Length];
                DesInFile.Read(bytIn, 0, bytIn.Length);
                DesInFile.Close();
                var DES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                DES.Key = System.Text.Encoding.UTF8.GetBytes(aStrKey);
                DES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                DES.Mode = mode;
                if (mode == System.Security.Cryptography.CipherMode.CBC)
                {
                    DES.IV = System.Text.Encoding.UTF8.GetBytes(iv);
                }
                var DESEncrypt = DES.CreateEncryptor();
                return DESEncrypt.TransformFinalBlock(bytIn, 0, bytIn.Length);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 3Des加密算法
        /// </summary>
        /// <param name="data"></param>
        /// <param name="aStrKey"></param>
        /// <param name="mode"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static byte[] Encrypt3Des(byte[] data, byte[] aStrKey, System.Security.Cryptography.CipherMode mode = System.Security.Cryptography.CipherMode.CBC, string iv = "12345678")
        {
            // Byte-key variant: aStrKey is used exactly as given, so it must already be 16 or 24
            // bytes long; only the IV still comes from a string.
            try
            {
                var DES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                DES.Key = aStrKey;
                DES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                DES.Mode = mode;
                if (mode == System.Security.Cryptography.CipherMode.CBC)
                {
                    DES.IV = System.Text.Encoding.UTF8.GetBytes(iv);
                }
                var DESEncrypt = DES.CreateEncryptor();

                return DESEncrypt.TransformFinalBlock(data, 0, data.Length);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        ///  3Des解密算法
        /// </summary>
        /// <param name="aStrString"></param>
        /// <param name="aStrKey"></param>
        /// <param name="mode"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static string Decrypt3Des(string aStrString, string aStrKey, System.Security.Cryptography.CipherMode mode = System.Security.Cryptography.CipherMode.CBC, string iv = "12345678")
        {
            // Reverses the string Encrypt3Des: Base64 decode, decrypt, then UTF-8 decode, with
            // key, mode and iv matching the encryption. Bad Base64, a wrong key or broken padding
            // all end in string.Empty.
            try
            {
                var DES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                DES.Key = System.Text.Encoding.UTF8.GetBytes(aStrKey);
                DES.Mode = mode;
                DES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                if (mode == System.Security.Cryptography.CipherMode.CBC)
                {
                    DES.IV = System.Text.Encoding.UTF8.GetBytes(iv);
                }
                var DESDecrypt = DES.CreateDecryptor();
                string result = "";

                var Buffer = Convert.FromBase64String(aStrString);
                result = System.Text.Encoding.UTF8.GetString(DESDecrypt.TransformFinalBlock(Buffer, 0, Buffer.Length));

                return result;

            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 3Des解密算法
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="aStrKey"></param>
        /// <param name="mode"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static byte[] Decrypt3Des(byte[] buffer, string aStrKey, System.Security.Cryptography.CipherMode mode = System.Security.Cryptography.CipherMode.CBC, string iv = "12345678")
        {
            // Byte counterpart of the string decryptor, taking raw ciphertext such as the output
            // of EncryptFile3Des.
            try
            {
                var DES = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                DES.Key = System.Text.Encoding.UTF8.GetBytes(aStrKey);
                DES.Mode = mode;
                DES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                if (mode == System.Security.Cryptography.CipherMode.CBC)
                {
                    DES.IV = System.Text.Encoding.UTF8.GetBytes(iv);
                }
                var DESDecrypt = DES.CreateDecryptor();
                // PKCS7 padding is checked and stripped here; a wrong key usually fails that
                // check, and the method returns null.
                var Buffer = DESDecrypt.TransformFinalBlock(buffer, 0, buffer.Length);
                return Buffer;

            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
