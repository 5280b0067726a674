/*
 * Makes SM4 key strings from a random GUID and converts bytes to hex text.
 */
using System;

namespace AlriRo
{
    internal class SM4KeyUtils
    {
       /// <summary>
       /// SM4对称密钥算法生成
       /// </summary>
        public static string SM4KeyGenerator()
        {
            // A GUID without hyphens is 32 lowercase hex characters; its first 16 are the key
            // material, and each is an ASCII character.
            string guid = System.Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
            byte[] buffer = System.Text.Encoding.Default.GetBytes(guid);
            string keyHex = BytesToHex(buffer);
            string keyBase64 = Base64Utility.EncodeBase64("utf-8", guid);
            return keyBase64;
        }

        public static string BytesToHex(byte[] hash)
        {
            return Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(hash);
        }
    }



}
