using System;
using System.IO;
using SyreRen.Common;

namespace SyreRen.Log
{
    /// <summary>
    /// 日志帮助类：日志写在 根目录\yyyyMM\yyyyMMdd.log，FileHelper.DelLog按月清理
    /// </summary>
    public class LogHelper
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 日志根目录：appSettings的LogPath（如D:\GarvedexLog），未配置时为程序目录下的GarvedexLog
        /// </summary>
        public static string LogPath
        {
            get
            {
                string path = ConfigHelper.GetConfigValue("LogPath");
                return path == "" ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarvedexLog") : path;
            }
        }

        public static void WriteLog(string info)
        {
            Write("", info);
        }

        public static void WriteLog(string method, string info)
        {
            Write("", method + "：" + info);
        }

        public static void WriteLog(string info, Exception ex)
        {
            Write("", info + Environment.NewLine + ex);
        }

        /// <summary>
        /// 写入日志，fileName为空时写当天的日志文件
        /// </summary>
        internal static void Write(string fileName, string text)
        {
            try
            {
                DateTime now = DateTime.Now;
                string dir = Path.Combine(LogPath, now.ToString("yyyyMM"));
                lock (locker)
                {
                    Directory.CreateDirectory(dir);
                    System.IO.File.AppendAllText(Path.Combine(dir, (fileName == "" ? now.ToString("yyyyMMdd") : fileName) + ".log"),
                        now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
                }
            }
            catch
            {

            }
        }
    }
}
