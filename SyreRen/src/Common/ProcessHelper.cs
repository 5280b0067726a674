/*
 * Starts, finds and stops Windows processes to install and check drivers and components. The
 * version checks read a version or file path from the registry via RegistryHelper and compare with
 * System.Version. The launch helpers start executables, installers, cmd.exe or regsvr32; some
 * return at once and some block until the child exits. Process lookups compare Process.ProcessName
 * case-insensitively against a snapshot from Process.GetProcesses. Failures are handled
 * differently: version checks and InstallDriver show a FormHelper warning, StartProcess and
 * SilentInstall log, the DLL helpers return false, and KillProcess, IsExsitProcess and
 * RunCMDCommand let exceptions reach the caller.
 */
using SyreRen.Form;
using SyreRen.Log;
using SyreRen.Reg;
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;

namespace SyreRen.Common
{
    public class ProcessHelper
    {
        public static bool CheckPDF(string path, string newVer)
        {
            // Returns true when the DisplayVersion under the HKLM key at path is at least newVer.
            // Version compares numerically part by part, so "11.0.23" ≥ "11.0.9" is true, though
            // the strings sort the other way. A missing value, or text Version cannot parse,
            // throws; the user sees a warning and gets false.
            bool flag = false;
            try
            {
                string ver = RegistryHelper.GetLocalMachineValue(path, "DisplayVersion");
                Version v1 = new Version(ver);
                Version v2 = new Version(newVer);
                if (v1 >= v2)
                {
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "检测PDF");
            }
            return flag;
        }

        /// <summary>
        /// 自动安装驱动
        /// </summary>
        /// <param name="path"></param>
        public static void AutoInstallDriver(string path)
        {
            try
            {
                // Blocks the calling thread until no running process shares the started program's
                // name: a fixed 5-second wait first, then a fresh snapshot once a second. Any
                // unrelated process with the same name keeps the loop going. An exception while
                // reading names ends the wait through the inner catch; this includes a null
                // curProcess, which Process.Start(string) can return, or reading the name of a
                // process that has already exited.
                var curProcess = Process.Start(path);
                var doWhile = true;
                System.Threading.Thread.Sleep(5000);
                while (doWhile)
                {
                    Process[] process = Process.GetProcesses();
                    //判断进程是否结束
                    try
                    {
                        //判断进程是否结束
                        if (process.Where(t => t.ProcessName.Equals(curProcess.ProcessName, StringComparison.OrdinalIgnoreCase))
                            .Count() == 0)
                        {
                            doWhile = false;
                            break;
                        }
                    }
                    catch
                    {
                        doWhile = false;
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "启动程序");
            }
        }

        /// <summary>
        /// 安装驱动
        /// </summary>
        /// <param name="path"></param>
        public static void InstallDriver(string path)
        {
            try
            {
                // Starts the program and returns at once without waiting; a failure to start shows
                // a warning instead of throwing.
                Process.Start(path);
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "启动程序");
            }
        }
        
        /// <summary>
        /// 检测ocx
        /// </summary>
        /// <param name="path"></param>
        public static bool CheckOcx2(string path,string strVer)
        {
            bool flag = false;
            try
            {
                string ver = RegistryHelper.GetClassesRootValue(path, "");
                if (!string.IsNullOrEmpty(ver))
                {
                    if (System.IO.File.Exists(ver))
                    {
                        FileVersionInfo versionInfo =FileVersionInfo.GetVersionInfo(ver);
                        Version v1 = new Version(versionInfo.FileVersion.Replace(", ", "."));
                        Version v2 = new Version(strVer.Replace(", ", "."));
                        if (v1 >= v2)
                        {
                            flag = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "检测ocx");
            }
            return flag;
        }



        /// <summary>  
        /// 检测ocx  
        /// </summary>  
        /// <param name="path"></param>  
        public static bool CheckOcx(string path, string filename)
        {
            // Uses the same registry and file lookup as CheckOcx2, but takes the required version
            // from the file named filename in the Driver folder under the startup path. True
            // therefore means the registered file is not older than the bundled one. A missing
            // bundled file makes GetVersionInfo throw, which shows a warning and returns false.
            bool flag = false;
            try
            {
                string ver = RegistryHelper.GetClassesRootValue(path, "");
                if (!string.IsNullOrEmpty(ver))
                {
                    if (System.IO.File.Exists(ver))
                    {
                        FileVersionInfo versionInfo1 = FileVersionInfo.GetVersionInfo(ver);
                        Version v1 = new Version(versionInfo1.FileVersion.Replace(", ", "."));
                        string strDll = Application.StartupPath + "\\Driver\\" + filename;
                        FileVersionInfo versionInfo2 = FileVersionInfo.GetVersionInfo(strDll);
                        Version v2 = new Version(versionInfo2.FileVersion.Replace(", ", "."));
                        if (v1 >= v2)
                        {
                            flag = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "检测ocx");
            }
            return flag;
        }


        /// <summary>
        /// 安装驱动
        /// </summary>
        /// <param name="path"></param>
        public static void InstallDriver(string path, string arguments, ref string output)
        {
            try
            {
                // Launches path with the fixed argument "/S" and a hidden window style, then
                // returns without waiting for it to finish.
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.Arguments = "/S";
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.FileName = path;
                Process.Start(startInfo);

            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "启动程序");
            }
        }

        //静默安装
        public static void SilentInstall(string fileName, string arguments, bool isRunas = true, bool isCreateNoWindow = false)
        {
            try
            {
                // Runs fileName with arguments and blocks until it exits. With isRunas, the
                // "runas" verb requests elevation, which can show a consent prompt; declining it
                // makes Start throw, and that, like every other failure here, is only logged.
                // CreateNoWindow is set only when isCreateNoWindow is true.
                Process p = new Process();
                //set process start info;
                p.StartInfo.FileName = fileName;
                if (isCreateNoWindow)
                    p.StartInfo.CreateNoWindow = true;
                p.StartInfo.Arguments = arguments;
                p.EnableRaisingEvents = true;  //启用Exited事件
                if (isRunas)
                    p.StartInfo.Verb = "runas";
                p.Exited += (object sender, EventArgs e) =>
                {
                    
                };
                p.Start();
                p.WaitForExit();
                int ExitCode = p.ExitCode;
                p.Close();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("SilentInstall=" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 启动程序
        /// </summary>
        /// <param name="startPath"></param>
        /// <param name="WindowStyle"></param>
        public static void StartProcess(string startPath, ProcessWindowStyle WindowStyle = ProcessWindowStyle.Minimized)
        {
            try
            {
                // Starts startPath with no check for a running copy or for the file's existence;
                // the window style defaults to Minimized, and failures are logged rather than
                // thrown.
                Process p = new Process();
                p.StartInfo.FileName = startPath;
                p.StartInfo.WindowStyle = WindowStyle;
                p.Start();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("StartProcess=" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 启动程序
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="startPath"></param>
        /// <param name="WindowStyle"></param>
        public static void StartProcess(string processName, string startPath, ProcessWindowStyle WindowStyle = ProcessWindowStyle.Minimized)
        {
            // Starts startPath only if the file exists and no process named processName is
            // running, compared case-insensitively. ProcessName carries no extension, so pass
            // "app", not "app.exe". A missing file is logged, while an existing instance causes a
            // silent return. The check and the start are separate steps, so a copy started in
            // between is not detected.
            if (System.IO.File.Exists(startPath))
            {
                Process[] process = Process.GetProcesses();
                if (process.Where(u => u.ProcessName.ToLower() == processName.ToLower()).Count() == 0)
                {
                    try
                    {
                        Process p = new Process();
                        p.StartInfo.FileName = startPath;
                        p.StartInfo.WindowStyle = WindowStyle;
                        p.Start();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog("StartProcess=" + ex.Message, ex);
                    }
                }
            }
            else
            {
                LogHelper.WriteLog("StartProcess=" + startPath + "文件不存在！");
            }
        }

        /// <summary>
        /// 判断进程是否存在
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static bool IsExsitProcess(string processName)
        {
            // True when any running process has this name, ignoring case. Because ProcessName has
            // no extension, "notepad" can match but "notepad.exe" never does. The scan continues
            // after a match without changing the result.
            bool flag = false;
            Process[] process = Process.GetProcesses();
            foreach (Process p in process)
            {
                if (p.ProcessName.ToLower() == processName.ToLower())
                {
                    flag = true;
                }
            }
            return flag;
        }

        public static void KillProcess(string processName)
        {
            // Kills every process with this name. There is no try here, so a Kill that fails, for
            // instance on a process that has already ended or that the user may not stop, throws
            // to the caller and leaves later matches running.
            Process[] process = Process.GetProcesses();
            foreach (Process p in process)
            {
                if (p.ProcessName.ToLower() == processName.ToLower())
                {
                    p.Kill();
                }
            }
        }

        public static void RepaireChrome()
        {
            try
            {
                // Launches RepaireBrower.exe from the package folder under the startup path unless
                // a process named RepaireBrower is already running. StartProcess logs its own
                // errors, so this catch only sees failures before that call.
                string path = Application.StartupPath;
                StartProcess("RepaireBrower", path + "\\package\\RepaireBrower.exe");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("RepaireChrome", e);
            }
        }

        /// <summary>
        /// 运行cmd命令
        /// </summary>
        public static void RunCMDCommand(out string outPut, params string[] command)
        {
            //创建进程
            using (Process p = new Process())
            {
                // Runs the given lines through a hidden cmd.exe and returns its standard output.
                // Each command is written as a line of input, followed by "exit", and all output
                // is then read until cmd closes it. outPut holds everything cmd wrote to standard
                // output, which can include text around the commands, not only their results;
                // standard error is not part of it.
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                // Redirecting the streams requires UseShellExecute to be false; with it true,
                // Start throws.
                p.StartInfo.UseShellExecute = false;
                p.Start();
                int length = command.Length;
                foreach (var item in command)
                {
                    p.StandardInput.WriteLine(item);
                }
                // Without this final line cmd would keep waiting for input, and ReadToEnd below
                // would never return.
                p.StandardInput.WriteLine("exit");
                p.StandardInput.AutoFlush = true;
                outPut = p.StandardOutput.ReadToEnd();

                p.WaitForExit();
                p.Close();
            }
        }

        #region 卸载或注册 repairebrower.dll

        /// <summary>
        /// 卸载dll文件
        /// </summary>
        /// <param name="dllPath">指定dll文件的路径</param>
        /// <returns>操作成功返回true，否则返回false</returns>
        /// <remarks>
        /// 注销dll文件的bat代码:
        /// @set path1=%~dp0
        /// @%SystemRoot%\System32\regsvr32.exe /u /s %path1%RepaireBrower.dll
        /// </remarks>
        public static bool UninstallDll(string dllPath)
        {
            bool retValue = true;
            try
            {
                if (!System.IO.File.Exists(dllPath))
                {
                    LogHelper.WriteLog(string.Format("“{0}”无此文件！", dllPath));
                    return false;
                }
                // /u unregisters the DLL and /s suppresses regsvr32's message boxes; the path is
                // quoted so a path with spaces stays one argument. True means only that regsvr32
                // was started and exited, whatever its exit code. False means the file is missing
                // or the launch failed, for example when the elevation prompt is declined.
                string args = string.Format(" /u /s \"{0}\"", dllPath);
                Process p = new Process();
                //set process start info;
                p.StartInfo.FileName = "regsvr32";
                p.StartInfo.Arguments = args;

                // Under UAC, IsInRole(Administrator) is true only for an elevated token, so a
                // non-elevated administrator also gets the runas verb and its prompt.
                var identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    p.StartInfo.Verb = "runas";
                }
                p.Start();
                p.WaitForExit();
                p.Close();
                p.Dispose();
            }
            catch (Exception)
            {
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// 注册dll文件
        /// </summary>
        /// <param name="dllPath">指定dll文件的路径</param>
        /// <returns>操作成功返回true，否则返回false</returns>
        /// <remarks>
        /// 注册dll文件的bat代码:
        /// @set path1=%~dp0
        /// @%SystemRoot%\System32\regsvr32.exe  /s  %path1%RepaireBrower.dll
        /// </remarks>
        public static bool RegisterDll(string dllPath)
        {
            bool retValue = true;
            try
            {
                if (!System.IO.File.Exists(dllPath))
                {
                    LogHelper.WriteLog(string.Format("“{0}”无此文件！", dllPath));
                    return false;
                }
                // Registers the DLL the same way UninstallDll unregisters it, with /s but without
                // /u. The same true/false meaning and elevation rule apply.
                string args = string.Format("/s \"{0}\"", dllPath);
                Process p = new Process();
                //set process start info;
                p.StartInfo.FileName = "regsvr32";
                p.StartInfo.Arguments = args;

                var identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    p.StartInfo.Verb = "runas";
                }

                p.Start();
                p.WaitForExit();
                p.Close();
                p.Dispose();
            }
            catch (Exception)
            {
                retValue = false;
            }
            return retValue;
        }

        #endregion
    }


}
