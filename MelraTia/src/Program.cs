using System;
using System.Windows.Forms;

namespace MelraTia
{
    static class Program
    {
        /// <summary>
        /// 重新安装插件：参数为插件标识
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new InstallForm(args[0]));
        }
    }
}
