using System;
using System.Diagnostics;

namespace SyreRen.Common
{
    /// <summary>
    /// msi安装包帮助类（msiexec）
    /// </summary>
    public static class InstallHelper
    {
        /// <summary>
        /// 静默安装msi
        /// </summary>
        /// <param name="msiFile">msi文件</param>
        /// <param name="arguments">附加参数</param>
        /// <param name="error">错误信息</param>
        /// <returns></returns>
        public static bool Install4MicrosoftWindowsInstaller(string msiFile, string arguments, out string error)
        {
            return RunMsiexec("/i \"" + msiFile + "\" /qn " + arguments, out error);
        }

        /// <summary>
        /// 静默卸载：有产品代码时按产品代码，否则按msi文件
        /// </summary>
        /// <param name="msiFile">msi文件</param>
        /// <param name="productCode">产品代码</param>
        /// <param name="error">错误信息</param>
        /// <returns></returns>
        public static bool Uninstall4MicrosoftWindowsInstaller(string msiFile, string productCode, out string error)
        {
            return RunMsiexec("/x " + (string.IsNullOrEmpty(productCode) ? "\"" + msiFile + "\"" : productCode) + " /qn", out error);
        }

        private static bool RunMsiexec(string arguments, out string error)
        {
            error = "";
            try
            {
                using (Process p = Process.Start(new ProcessStartInfo("msiexec", arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        error = "msiexec " + arguments + " 返回 " + p.ExitCode;
                    }
                    return p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
