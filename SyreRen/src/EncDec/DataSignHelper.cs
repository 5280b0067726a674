/*
 * Produces request signatures. GetSign orders the parameters by ordinal key through
 * AsciiDictionary, puts the secret first, appends each key followed by its value, hashes the
 * string with SHA1 and adds the digest to the same dictionary under "datasign". MD5Encrypt32 is a
 * separate helper that returns an MD5 hex digest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SyreRen.EncDec
{
    /// <summary>
    /// 数据验签助手类
    /// </summary>
    public static class DataSignHelper
    {
        /// <summary>
        /// 对数据进行Ascii排序
        /// </summary>
        /// <param name="sArray"></param>
        public static Dictionary<string, string> AsciiDictionary(Dictionary<string, string> sArray)
        {
            Dictionary<string, string> asciiDic = new Dictionary<string, string>();
            string[] arrKeys = sArray.Keys.ToArray();
            // Ordinal comparison sorts by character code, so keys "b", "A", "a" become "A", "a",
            // "b", unlike a culture-aware sort.
            Array.Sort(arrKeys, string.CompareOrdinal);

            foreach (string akey in arrKeys)
            {
                var avalue = sArray[akey];
                asciiDic.Add(akey, avalue);
            }
            return asciiDic;
        }
        /// <summary>
        /// 生成数据签名
        /// </summary>
        /// <param name="appsecrect">密钥</param>
        /// <param name="dicreq">签名数据</param>
        public static void GetSign(string appsecrect, ref Dictionary<string, string> dicreq)
        {
            Dictionary<string, string> asciiDic = AsciiDictionary(dicreq);
            // 构造hash输入
            StringBuilder s = new StringBuilder();
            // 接入方提供的密钥
            s.Append(appsecrect);

            foreach (KeyValuePair<string, string> kvp in asciiDic)
            {
                // With secret "S" and {b:"2", a:"1"} the hash input is "Sa1b2"; a null value adds
                // nothing after its key.
                s.Append(kvp.Key + kvp.Value);
            }
            string k = s.ToString();

            // 使用SHA1摘要算法
            string datasign = SHA1(k);
            // datasign is added after hashing, so it never feeds its own input, and Add throws
            // ArgumentException if the key already exists.
            dicreq.Add("datasign", datasign);
        }
        /// <summary>
        /// SHA1加密
        /// </summary>
        /// <param name="Source_String"></param>
        /// <returns></returns>
        public static string SHA1(string Source_String)
        {
            // Encoding.Default ties the bytes of non-ASCII text to the platform's default
            // encoding.
            byte[] StrRes = Encoding.Default.GetBytes(Source_String);
            System.Security.Cryptography.HashAlgorithm iSHA = new
            System.Security.Cryptography.SHA1CryptoServiceProvider();
            StrRes = iSHA.ComputeHash(StrRes);
            StringBuilder EnText = new StringBuilder();
            foreach (byte iByte in StrRes)
            {
                EnText.AppendFormat("{0:x2}", iByte);
            }
            // The result is 40 uppercase hex characters, two for each of the 20 digest bytes.
            return EnText.ToString().ToUpper();
        }

        /// <summary> 
        /// MD5 32位加密 
        /// </summary> 
        /// <param name="str"></param> 
        /// <returns></returns> 
        public static string MD5Encrypt32(string str)
        {
            // The result is 32 lowercase hex characters.
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower();
        }
    }
}
