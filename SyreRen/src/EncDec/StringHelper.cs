/*
 * Provides two string utilities: a counter of overlapping substring occurrences that logs every
 * window it inspects, and a masker that hides the middle digits of an 11-character mobile number.
 */
using SyreRen.Log;

namespace SyreRen.EncDec
{
    /// <summary>
    /// 字符串助手类
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// 获取字符串中包含指定子字符串的个数
        /// </summary>
        /// <param name="str"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static int GetSearchStringNum(string str,string search)
        {
            int num = 0;
            // Windows overlap, so "aaa" searched for "aa" counts 2; a search longer than str gives
            // 0, and an empty search matches at all str.Length+1 positions.
            for (int i = 0;i<=str.Length - search.Length;i++)
            {
                string ge = str.Substring(i, search.Length);
                // A log entry is written for every position, so a long string produces about one
                // entry per character.
                MyLogHelper.WriteLog("", ge,str);
                if (str.Substring(i, search.Length)==search)//搜索到进行计数
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// 隐藏手机号
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public static string HideMobile(string mobile)
        {
            if (string.IsNullOrEmpty(mobile))
            {
                return "";
            }
            else
            {
                if (mobile.Length == 11)
                {
                    // The first three and last four characters are kept, so "12345678901" becomes
                    // "123****8901", while other lengths come back unchanged.
                    return mobile.Substring(0, 3) + "****" + mobile.Substring(7);
                }
                else
                {
                    return mobile;
                }
            }
        }
    }
}
