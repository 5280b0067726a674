/*
 * Sends messages to the debugger output and, when a marker file exists in the system drive's root,
 * appends them to a daily log file there. The ShowMsg overloads format with string.Format and pass
 * the result to WriteMsg.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace AlriRo
{
    public class LogHelper
    {

        public static void ShowMsg(string msg)
        {
            Debug.WriteLine(msg);
            LogHelper.WriteMsg(msg);
        }

        public static void ShowMsg(string msg, object arg0)
        {
            Debug.WriteLine(string.Format(msg, arg0));
            LogHelper.WriteMsg(string.Format(msg, arg0));
        }
        
        public static void ShowMsg(string msg, object arg0,object arg1)
        {
            Debug.WriteLine(string.Format(msg, arg0, arg1));
            LogHelper.WriteMsg(string.Format(msg, arg0, arg1));
        }


        public static void WriteMsg(string msg) {

            try
            {
                string disk = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
                // If the marker file is absent, nothing is written to disk.
                if (!System.IO.File.Exists((disk + "ggzylog.dll")))
                {
                    return;
                }
                string path = disk + "GGZYLOG/";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string nowtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // One file per day, named by date; each line carries a millisecond timestamp.
                string logpath = path + "/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
                using (StreamWriter sw = File.AppendText(logpath))
                {
                    string log = nowtime + ": " + msg;
                    sw.WriteLine(log);
                }
            }
            catch (Exception ex)
            {
                // Failures are swallowed and only echoed to debug output, so logging never throws
                // to callers.
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

    }
}
