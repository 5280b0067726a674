using System.IO;
using System.Text;

namespace SyreRen.Http
{
    /// <summary>
    /// 本地缓存文件帮助类
    /// </summary>
    public static class CacheHelper
    {
        /// <summary>
        /// 读取缓存文件
        /// </summary>
        public static string GetCache(string path)
        {
            return System.IO.File.ReadAllText(path, Encoding.UTF8);
        }

        /// <summary>
        /// 写入缓存文件（覆盖），目录不存在时创建
        /// </summary>
        public static void SetCache(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text, Encoding.UTF8);
        }
    }
}
