using System;
using System.Configuration;

namespace SyreRen.Common
{
    /// <summary>
    /// 配置文件帮助类
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 本程序域的配置文件（exe.config），读取一次
        /// </summary>
        private static readonly Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);

        /// <summary>
        /// 读取appSettings配置值，没有该键时返回""
        /// </summary>
        /// <param name="key">键</param>
        /// <returns></returns>
        public static string GetConfigValue(string key)
        {
            return config.AppSettings.Settings[key]?.Value ?? "";
        }
    }
}
