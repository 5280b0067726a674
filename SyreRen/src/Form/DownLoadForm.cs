using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace SyreRen.Form
{
    public class DownLoadForm : System.Windows.Forms.Form
    {
        public DownLoadForm(string fjUrl)
        {
            this.InitializeComponent();
            try
            {
                this.MaximizeBox = false;
                string edition = fjUrl.Substring(fjUrl.LastIndexOf('.'));
                if (!Directory.Exists(Application.StartupPath + @"\temp"))
                {
                    //不存在临时目录，则自动创建
                    Directory.CreateDirectory(Application.StartupPath + @"\temp");
                }
                string _fjName = Application.StartupPath + @"\temp\" + Guid.NewGuid().ToString().Replace("-", "") + edition;
                this._fjName = _fjName;
                this.DownloadFile(fjUrl, this._fjName, new Action<int>(this.DownloadProgressChanged), new Action(this.downloadFileCompleted));
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
                base.Close();
            }
        }

        public DownLoadForm(string fjUrl, string saveName)
        {
            this.InitializeComponent();
            try
            {
                this.MaximizeBox = false;
                string edition = fjUrl.Substring(fjUrl.LastIndexOf('.'));
                if (!Directory.Exists(Application.StartupPath + @"\temp"))
                {
                    //不存在临时目录，则自动创建
                    Directory.CreateDirectory(Application.StartupPath + @"\temp");
                }
                string _fjName = Application.StartupPath + @"\temp\" + saveName;
                this._fjName = _fjName;
                this.DownloadFile(fjUrl, this._fjName, new Action<int>(this.DownloadProgressChanged), new Action(this.downloadFileCompleted2));
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
                base.Close();
            }
        }

        private void downloadFileCompleted2()
        {
            base.Close();
        }

        private void downloadFileCompleted()
        {
            try
            {
                Process.Start(this._fjName);
            }
            catch
            {
                try
                {
                    Process process = new Process();
                    process.StartInfo.FileName = this._fjName;
                    process.StartInfo.Arguments = "rundll32.exe C://WINDOWS//system32//shimgvw.dll,ImageView_Fullscreen";
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    process.Start();
                    process.Dispose();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message);
                }
            }
            base.Close();
        }

        private void DownloadFile(string url, string savefile, Action<int> downloadProgressChanged, Action downloadFileCompleted)
        {
            WebClient webClient = new WebClient();
            if (downloadProgressChanged != null)
            {
                webClient.DownloadProgressChanged += (sender, e) => Invoke(downloadProgressChanged, new object[] { e.ProgressPercentage });
            }
            if (downloadFileCompleted != null)
            {
                webClient.DownloadFileCompleted += (sender, e) => Invoke(downloadFileCompleted);
            }
            webClient.DownloadFileAsync(new Uri(url), savefile);
        }

        private void DownloadProgressChanged(int val)
        {
            this.progressBar1.Value = val;
            this.lbValue.Text = val.ToString() + "%";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.progressBar1 = new ProgressBar();
            this.lbValue = new Label();
            base.SuspendLayout();
            this.progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar1.Location = new Point(13, 0x13);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(0x177, 0x17);
            this.progressBar1.TabIndex = 0;
            this.lbValue.AutoSize = true;
            this.lbValue.Location = new Point(0x196, 0x18);
            this.lbValue.Name = "lbValue";
            this.lbValue.Size = new Size(11, 12);
            this.lbValue.TabIndex = 1;
            this.lbValue.Text = "0";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x1ed, 0x3a);
            base.Controls.Add(this.lbValue);
            base.Controls.Add(this.progressBar1);
            base.Name = "DownLoadForm";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "下载";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private string _fjName = "";
        private IContainer components = null;
        private Label lbValue;
        private ProgressBar progressBar1;


        #region 共享UI呼叫函式
        private delegate void Action();
        #endregion
    }
}
