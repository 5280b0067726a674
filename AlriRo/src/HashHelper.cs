/*
 * Computes the MD5 digest of a file's contents and returns it as a lowercase hex string.
 */
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace AlriRo
{
    class HashHelper
    {
        //计算MD5值
        internal static string ComputeMD5(string fileName)
        {
            // An empty string is returned when the file does not exist, so a missing path yields
            // no exception.
            string resMD5 = string.Empty;
            if (File.Exists(fileName))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    MD5 md5 = MD5.Create();
                    byte[] hash = md5.ComputeHash(fs);
                    md5.Clear();
                    //将字节类型数组转换为MD5字符串
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        // Format "x2" writes each byte as two lowercase hex digits, so the 16-byte
                        // digest becomes 32 characters.
                        sb.Append(hash[i].ToString("x2"));
                    }
                    resMD5 = sb.ToString();
                }
            }
            return resMD5;
        }

   
    }
}
