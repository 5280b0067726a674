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
        /// 写入缓存文件（覆盖），目录不存在时创建；先写临时文件再替换，后台刷新时读到的总是完整内容
        /// </summary>
        public static void SetCache(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + "." + System.Guid.NewGuid().ToString("N");
            System.IO.File.WriteAllText(temp, text, Encoding.UTF8);
            if (System.IO.File.Exists(path)) System.IO.File.Replace(temp, path, null); else System.IO.File.Move(temp, path);
        }
    }
}
