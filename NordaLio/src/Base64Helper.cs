/*
 * Converts strings to and from Base64 through a caller-named text encoding, returning the input
 * unchanged when the guarded step throws.
 */
using System;
using System.Text;
using Org.BouncyCastle.Utilities.Encoders;

namespace NordaLio
{
    class Base64Helper
    {
        /// <summary>
        /// 以base64标准进行加密
        /// </summary>
        /// <param name="code_type">编码类型</param>
        /// <param name="code">编码内容</param>
        /// <returns></returns>
        internal static string EncodeBase64(string code_type, string code)
        {
            string encode = "";
            // The encoding lookup sits outside the try, so an unknown code_type name throws to the
            // caller instead of taking the fallback.
            byte[] bytes = Encoding.GetEncoding(code_type).GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }
        /// <summary>
        /// 以base64标准进行解密
        /// </summary>
        /// <param name="code_type"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string DecodeBase64(string code_type, string code)
        {
            string decode = "";
            // Invalid Base64 throws here, outside the try; only a failure while turning the
            // decoded bytes into text returns the original input.
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                decode = Encoding.GetEncoding(code_type).GetString(bytes);
            }
            catch
            {
                decode = code;
            }
            return decode;
        }
    }
}
