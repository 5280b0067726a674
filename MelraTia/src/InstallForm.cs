/*
 * Once the form is shown, it picks the plugin entry whose setup value contains the string given to
 * the constructor and downloads that entry's installer into a chajian folder under the startup
 * path, unless a file for that id and version is already saved there. It then installs the file on
 * a background worker and, on success, starts an executable from the startup folder and exits the
 * application. Failures show a warning instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Net;
using MitaVo;
using ElvaRio;
using SyreRen.Form;
using SyreRen.Common;

namespace MelraTia
{
    public partial class InstallForm : Form
    {
        string plugSetup = "";
        string tmpDir = Application.StartupPath + "/chajian/";
        RetEntity<List<ZhushouNewPlugEntity>> retEntity = new RetEntity<List<ZhushouNewPlugEntity>>();
        public InstallForm(string setup)
        {
            InitializeComponent();
            plugSetup = setup;
            // The plugin list is loaded here, so DownFile and InstallFile can read it when the
            // Shown event fires.
            retEntity = CacheApi.ZhushouNewPlugList();
        }

        public void DownFile()
        {
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            // Matching is by substring, and the first matching entry in list order wins.
            ZhushouNewPlugEntity curInfo = retEntity.data.Where(u => u.setup.Contains(plugSetup)).FirstOrDefault();
            if (curInfo == null)
            {
                FormHelper.ShowWarning("未获取到签章工具信息！", "重新安装");
                return;

            }
            string id = curInfo.id;
            string downUrl = curInfo.downurl;
            string ext = downUrl.Substring(downUrl.LastIndexOf("."));

            // Example: id "p1", version "2.0" and ext ".msi" give "p1(2.0).tmp.msi" here and
            // "p1(2.0).msi" below, so a partial download never satisfies the File.Exists check.
            string tmpfile = tmpDir + curInfo.id + "(" + curInfo.version + ").tmp" + ext;
            string savefile = tmpDir + curInfo.id + "(" + curInfo.version + ")" + ext;
            if (File.Exists(savefile))
            {
                InstallFile(id);
            }
            else
            {
                WebClient client = new WebClient();
                client.DownloadProgressChanged += (sender, e) =>
                {
                };
                client.DownloadFileCompleted += (sender, e) =>
                {
                    if (e.Error != null || e.Cancelled)
                    {
                        FormHelper.ShowWarning("下载签章工具失败！", "重新安装");
                        return;
                    }
                    // The saved name appears only after a download finishes without error or
                    // cancellation, overwriting any existing copy.
                    File.Copy(tmpfile, savefile, true);
                    File.Delete(tmpfile);
                    InstallFile(id);
                };
                client.DownloadFileAsync(new Uri(downUrl), tmpfile);
            }
        }

        public void InstallFile(string id)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s1, s2) =>
            {
                // The entry is looked up again by id, and the path is built as in DownFile, so
                // both must stay in step.
                ZhushouNewPlugEntity curInfo = retEntity.data.Where(u => u.id == id).FirstOrDefault();
                string ext = curInfo.downurl.Substring(curInfo.downurl.LastIndexOf("."));
                string savefile = tmpDir + curInfo.id + "(" + curInfo.version + ")" + ext;
                // Type "1" runs an exe with the entry's command, and type "2" is an msi. Any other
                // type installs nothing and still reports success.
                if (curInfo.type == "1")
                {
                    //exe安装
                    ProcessHelper.SilentInstall(savefile, curInfo.command);
                }
                else if (curInfo.type == "2")
                {
                    //msi 安装

                    string uninstallError = "";
                    savefile = savefile.Replace("/", "\\");
                    string errorStr = string.Empty;
                    InstallHelper.Uninstall4MicrosoftWindowsInstaller("", this.plugSetup, out uninstallError);
                    Thread.Sleep(1000);
                    // The same out variable is reused, so only this call's error reaches the check
                    // below.
                    InstallHelper.Install4MicrosoftWindowsInstaller(savefile, "", out uninstallError);
                    if (!string.IsNullOrEmpty(uninstallError))
                    {
                        // The thrown exception comes back as e.Error in the completed handler,
                        // which then shows the failure warning.
                        throw new Exception(uninstallError);
                    }

                }
            };
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BackgroundWorker_RunWorkerCompleted);
            bw.RunWorkerAsync(this);
        }
        void InstallForm_Shown(object sender, EventArgs e)
        {
            DownFile();
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                FormHelper.ShowWarning("安装失败！", "重新安装");
                return;
            }
            FormHelper.ShowSuccess("安装成功！-重新安装");
            ProcessHelper.StartProcess("GarvedexSeal", Application.StartupPath + "\\GarvedexSeal.exe", System.Diagnostics.ProcessWindowStyle.Normal);
            Thread.Sleep(1000);
            Application.Exit();
        }

    }
}
