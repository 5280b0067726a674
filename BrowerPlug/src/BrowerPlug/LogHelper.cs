using System;
using System.Diagnostics;

namespace BrowerPlug
{
    public class LogHelper
    {
        public static void WriteLog(string info)
        {
            try
            {
                // Only emitted in builds defining DEBUG.
                System.Diagnostics.Debug.WriteLine(info);
            }
            catch
            {

            }
        }
        public static void WriteLog(string method, string info)
        {
            try
            {
                // method is the format string: a {0} in it takes info; bad braces throw
                // FormatException, which is swallowed.
                System.Diagnostics.Debug.WriteLine(String.Format(method, info));
            }
            catch
            {

            }
        }
        public static void WriteLog(string info, System.Exception ex)
        {
            try
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            catch
            {

            }
        }
    }
}
