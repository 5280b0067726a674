/*
 * Converts between text and Base64 using a named text encoding; RoutesHelper calls DecodeBase64
 * with "utf-8" to rebuild a request sent in parts. Decoding catches every failure and returns an
 * empty string, while encoding can still throw before its try block.
 */
using System;
using System.Text;
namespace SyreRen.EncDec {
    public class Base64Helper
    {
        /// <summary>
        /// Base64加密
        /// </summary>
        /// <param name="code_type">编码类型</param>
        /// <param name="code">编码内容</param>
        /// <returns></returns>
        public static string EncodeBase64(string code_type, string code)
        {
            string encode = "";
            // GetEncoding and GetBytes run outside the try, so an unknown encoding name or null
            // text throws to the caller.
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
        /// Base64解密
        /// </summary>
        /// <param name="code_type">解码类型</param>
        /// <param name="code">解码内容</param>
        /// <returns></returns>
        public static string DecodeBase64(string code_type, string code)
        {
            string decode = "";
            try
            {
                byte[] bytes = Convert.FromBase64String(code);
                // For example, "aGk=" under "utf-8" gives "hi".
                decode = Encoding.GetEncoding(code_type).GetString(bytes);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in DecodeBase64" + ex.Message);
                // Invalid Base64 or an unknown encoding name both yield "", which the caller
                // passes on to JSON deserialization.
                decode = "";
            }
            return decode;
        }
    }
}
