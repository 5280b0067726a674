using System.Diagnostics;

namespace SyreRen.Common
{
    /// <summary>
    /// 浏览器帮助类
    /// </summary>
    public static class BrowserHelper
    {
        /// <summary>
        /// 用默认浏览器打开网址
        /// </summary>
        /// <param name="url"></param>
        public static void OpenDefaultBrowserUrl(string url)
        {
            Process.Start(url);
        }
    }
}
