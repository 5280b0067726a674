using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SyreRen.Common;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using MitaVo;

namespace PriraVio.Ywbl
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class JianCeForm : Form
    {
        private WebBrowser webBrowser1;

        private IContainer components = null;

        string tmpDir = Application.StartupPath + "/chajian/";

        RetEntity<List<ZhushouNewPlugEntity>> retEntity = new RetEntity<List<ZhushouNewPlugEntity>>();

        public JianCeForm(List<string> listError)
        {
            InitializeComponent();
            //编码
            this.LisCodes = JsonConvert.SerializeObject(listError);
            this.ShowInTaskbar = false;
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/blqjc.html");
            webBrowser1.ObjectForScripting = this;
            retEntity = ElvaRio.CacheApi.ZhushouNewPlugList();
        }

        // 编码
        public string LisCodes { get; set; }

        public void CloseForm()
        {
            this.Close();
        }

        //安装文件
        public void InstallFile(string id)
        {
            ZhushouNewPlugEntity model = retEntity.data.Where(u => u.test == id).FirstOrDefault();
            string ext = model.downurl.Substring(model.downurl.LastIndexOf("."));
            string file = tmpDir + model.id + "(" + model.version + ")" + ext;
            if (File.Exists(file))
            {
                ProcessHelper.SilentInstall(file, model.command, true, false);
                //安装成功
                webBrowser1.Document.InvokeScript("showNormalInfo", new object[] { id });
            }
            else
            {
                DownFile("", model.id);
            }
        }

        //下载文件
        public void DownFile(string url, string id)
        {
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }

            ZhushouNewPlugEntity model = retEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = model.downurl;
            string ext = url.Substring(url.LastIndexOf("."));
            string tmpfile = tmpDir + model.id + "(" + model.version + ").tmp" + ext;
            string savefile = tmpDir + model.id + "(" + model.version + ")" + ext;
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += (sender, e) =>
            {
            };

            wc.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Error != null || e.Cancelled)
                {
                    return;
                }
                File.Copy(tmpfile, savefile, true);
                File.Delete(tmpfile);
                //下载成功
                webBrowser1.Document.InvokeScript("installFile", new object[] { model.test });

            };
            wc.DownloadFileAsync(new Uri(url), tmpfile);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser1 = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new Size(500, 360);
            this.webBrowser1.TabIndex = 4;
            this.webBrowser1.Url = new Uri("", UriKind.Relative);
            // 
            // JianCeForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(500, 360);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "JianCeForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "JianCeForm";
            this.ResumeLayout(false);
        }

    }
}
