namespace SyreRen.Log
{
    /// <summary>
    /// 按方法记录的日志
    /// </summary>
    public class MyLogHelper
    {
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="fileName">日志文件名，为空时写当天的日志文件</param>
        /// <param name="msg">内容</param>
        /// <param name="method">方法名</param>
        public static void WriteLog(string fileName, string msg, string method)
        {
            LogHelper.Write(fileName, method + "：" + msg);
        }
    }
}
