/*
 * Encrypts and decrypts files with SM4 in ECB mode through BouncyCastle. The small-file methods
 * hold the whole file in memory and make one cipher call. The chunked pair works in 8192-byte
 * pieces and pads only the last piece, so its output matches the one-shot form, because ECB treats
 * each 16-byte block on its own. Encryption decodes the key from Base64 and decryption from hex.
 * The file methods catch every exception and return false, and only the encrypting ones log it.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace AlriRo
{
    class SM4EncryptFile
    {
        /// <summary>
        /// The output is 1 to 16 bytes longer than the input: 20 bytes become 32, and 32 become 48.
        /// </summary>
        public bool EncryptFile(string inputFilePath, string encPath, string password)
        {
            try
            {
                FileStream fs = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                byte[] sourceData = new byte[fs.Length];
                fs.Read(sourceData, 0, sourceData.Length);
                fs.Close();
                // The password must decode from Base64 to 16 bytes, the SM4 key size; otherwise an
                // exception makes the method return false.
                byte[] encData = Sm4Encrypt(sourceData, Convert.FromBase64String(password));
                // OpenOrCreate keeps old bytes past the new end of the file, so SetLength(0)
                // truncates it first.
                FileStream fsEnc = new FileStream(encPath, FileMode.OpenOrCreate, FileAccess.Write);
                fsEnc.SetLength(0);
                fsEnc.Write(encData, 0, encData.Length);
                fsEnc.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("SM4EncryptFile:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The key is decoded before either file is opened, so a bad key fails without creating the
        /// output file.
        /// </summary>
        public bool EncryptLargeFile(string inputFilePath, string encPath, string password)
        {
            try
            {
                byte[] bytePassword = Convert.FromBase64String(password);
                using (FileStream fsEnc = new FileStream(encPath, FileMode.Create, FileAccess.Write))
                {
                    using (FileStream fs = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read))
                    {
                        long len = fs.Length;
                        byte[] encryptData = new byte[8192];
                        int size;
                        // An empty source writes nothing here, giving a zero-length output instead
                        // of the 16-byte block that EncryptFile produces.
                        while ((size = fs.Read(encryptData, 0, encryptData.Length)) != 0)
                        {
                            // len counts the bytes not yet read, and reaching 0 marks the last
                            // piece. For a 10000-byte file, reads of 8192 and 1808 bytes leave
                            // 1808 and then 0.
                            len -= size;
                            if (len == 0)
                            {
                                // The last piece is cut to its real size before padding. 1808 is a
                                // multiple of 16, so a full pad block is added, 1824 bytes are
                                // written, and the output totals 10016.
                                byte[] encResult = new byte[size];
                                Array.Copy(encryptData, encResult, size);
                                byte[] encryptData2 = Sm4Encrypt(encResult, bytePassword);
                                fsEnc.Write(encryptData2, 0, encryptData2.Length);
                            }
                            else
                            {
                                // Every other piece is encrypted whole without padding. 8192 is a
                                // multiple of 16, so each piece yields exactly 8192 bytes.
                                byte[] encryptData2 = Sm4EncryptZero(encryptData, bytePassword);
                                fsEnc.Write(encryptData2, 0, encryptData2.Length);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("SM4EncryptFile:" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// PKCS5 padding rounds the length up to the next multiple of 16, always adding 1 to 16
        /// bytes. ECB uses no IV, so equal plaintext blocks give equal ciphertext blocks.
        /// </summary>
        internal static byte[] Sm4Encrypt(byte[] sourceData, byte[] keyBytes)
        {
            KeyParameter key = ParameterUtilities.CreateKeyParameter("SM4", keyBytes);
            var cipherEnc = Org.BouncyCastle.Security.CipherUtilities.GetCipher("SM4/ECB/PKCS5Padding");
            cipherEnc.Init(true, key);
            byte[] result = cipherEnc.DoFinal(sourceData);
            return result;
        }

        /// <summary>
        /// Without padding, the input length must be a multiple of 16 or DoFinal throws, and the
        /// output has the same length as the input.
        /// </summary>
        internal static byte[] Sm4EncryptZero(byte[] sourceData, byte[] keyBytes)
        {
            KeyParameter key = ParameterUtilities.CreateKeyParameter("SM4", keyBytes);
            var cipherEnc = Org.BouncyCastle.Security.CipherUtilities.GetCipher("SM4/ECB/NoPadding");
            cipherEnc.Init(true, key);
            byte[] result = cipherEnc.DoFinal(sourceData);
            return result;
        }

        /// <summary>
        /// DoFinal strips the PKCS5 padding. It throws if the length is not a multiple of 16 or the
        /// padding bytes are invalid.
        /// </summary>
        internal static byte[] Sm4Decrypt(byte[] sourceData, byte[] keyBytes)
        {
            KeyParameter key = ParameterUtilities.CreateKeyParameter("SM4", keyBytes);
            var cipherEnc = Org.BouncyCastle.Security.CipherUtilities.GetCipher("SM4/ECB/PKCS5Padding");
            cipherEnc.Init(false, key);
            byte[] result = cipherEnc.DoFinal(sourceData);
            return result;
        }

        internal static byte[] Sm4DecryptZero(byte[] sourceData, byte[] keyBytes)
        {
            KeyParameter key = ParameterUtilities.CreateKeyParameter("SM4", keyBytes);
            var cipherEnc = Org.BouncyCastle.Security.CipherUtilities.GetCipher("SM4/ECB/NoPadding");
            cipherEnc.Init(false, key);
            byte[] result = cipherEnc.DoFinal(sourceData);
            return result;
        }


        /// <summary>
        /// The key arrives as hex, and failures return false without logging.
        /// </summary>
        public static bool DecryptSmallFile(string sSrcFileName, string sDstFileName, string password)
        {
            try
            {
                FileStream fs = new FileStream(sSrcFileName, FileMode.Open, FileAccess.Read, FileShare.None);
                byte[] encData = new byte[fs.Length];
                fs.Read(encData, 0, encData.Length);
                fs.Close();

                byte[] decData = Sm4Decrypt(encData, Hex.Decode(password));
                FileStream fsDec = new FileStream(sDstFileName, FileMode.OpenOrCreate, FileAccess.Write);
                fsDec.SetLength(0);
                fsDec.Write(decData, 0, decData.Length);
                fsDec.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DecryptFile(string sSrcFileName, string sDstFileName, string password)
        {
            try
            {
                byte[] bytePassword = Hex.Decode(password);
                using (FileStream fsDec = new FileStream(sDstFileName, FileMode.Create, FileAccess.Write))
                {
                    using (FileStream fs = new FileStream(sSrcFileName, FileMode.Open, FileAccess.Read))
                    {
                        long len = fs.Length;
                        byte[] encryptData = new byte[8192];
                        int size;
                        while ((size = fs.Read(encryptData, 0, encryptData.Length)) != 0)
                        {
                            len -= size;
                            // 最后一次解密，去掉填充数据
                            if (len == 0)
                            {
                                // The whole buffer is decrypted, including bytes past size that
                                // are left over from the previous read. ECB keeps those blocks
                                // from affecting the first size bytes, and the pad length is taken
                                // from the byte at size - 1.
                                byte[] dncData2 = Sm4DecryptZero(encryptData, bytePassword);
                                int last = dncData2[size - 1];
                                // Continuing the example, the last read has 1824 bytes ending in
                                // 16, so 1808 bytes are written and the output is 10000 bytes
                                // again. If the final byte is above 16, the last piece is not
                                // written.
                                if (last <= 16)
                                {
                                    byte[] encResult = new byte[size - last ];
                                    Array.Copy(dncData2, encResult, encResult.Length);
                                    fsDec.Write(encResult, 0, encResult.Length);
                                }
                            }
                            else
                            {
                                byte[] dncData2 = Sm4DecryptZero(encryptData, bytePassword);
                                fsDec.Write(dncData2, 0, dncData2.Length);
                            }
                        }
                    }
                    return true;
                }

            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
