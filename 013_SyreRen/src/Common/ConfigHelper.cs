using System.Configuration;

namespace SyreRen.Common
{
    /// <summary>
    /// 配置文件帮助类
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 读取appSettings配置值，没有该键时返回""
        /// </summary>
        /// <param name="key">键</param>
        /// <returns></returns>
        public static string GetConfigValue(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
