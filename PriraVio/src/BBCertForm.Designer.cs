namespace PriraVio.Ywbl
{
    partial class BBCertForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BBCertForm));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.labSeal103 = new System.Windows.Forms.Label();
            this.labSeal102 = new System.Windows.Forms.Label();
            this.labSeal101 = new System.Windows.Forms.Label();
            this.picSeal103 = new System.Windows.Forms.PictureBox();
            this.picSeal102 = new System.Windows.Forms.PictureBox();
            this.picSeal101 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal103)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal102)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal101)).BeginInit();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new System.Drawing.Size(900, 600);
            this.webBrowser1.TabIndex = 8;
            this.webBrowser1.Url = new System.Uri("", System.UriKind.Relative);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.webBrowser1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(900, 600);
            this.panel1.TabIndex = 9;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.labSeal103);
            this.panel2.Controls.Add(this.labSeal102);
            this.panel2.Controls.Add(this.labSeal101);
            this.panel2.Controls.Add(this.picSeal103);
            this.panel2.Controls.Add(this.picSeal102);
            this.panel2.Controls.Add(this.picSeal101);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(900, 600);
            this.panel2.TabIndex = 10;
            // 
            // labSeal103
            // 
            this.labSeal103.AutoSize = true;
            this.labSeal103.Location = new System.Drawing.Point(65, 322);
            this.labSeal103.Name = "labSeal103";
            this.labSeal103.Size = new System.Drawing.Size(89, 12);
            this.labSeal103.TabIndex = 163;
            this.labSeal103.Text = "法定代表人签名";
            this.labSeal103.Visible = false;
            // 
            // labSeal102
            // 
            this.labSeal102.AutoSize = true;
            this.labSeal102.Location = new System.Drawing.Point(65, 282);
            this.labSeal102.Name = "labSeal102";
            this.labSeal102.Size = new System.Drawing.Size(89, 12);
            this.labSeal102.TabIndex = 162;
            this.labSeal102.Text = "法定代表人印鉴";
            this.labSeal102.Visible = false;
            // 
            // labSeal101
            // 
            this.labSeal101.AutoSize = true;
            this.labSeal101.Location = new System.Drawing.Point(65, 247);
            this.labSeal101.Name = "labSeal101";
            this.labSeal101.Size = new System.Drawing.Size(89, 12);
            this.labSeal101.TabIndex = 161;
            this.labSeal101.Text = "法定代表人公章";
            this.labSeal101.Visible = false;
            // 
            // picSeal103
            // 
            this.picSeal103.Location = new System.Drawing.Point(656, 209);
            this.picSeal103.Name = "picSeal103";
            this.picSeal103.Size = new System.Drawing.Size(180, 180);
            this.picSeal103.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picSeal103.TabIndex = 160;
            this.picSeal103.TabStop = false;
            // 
            // picSeal102
            // 
            this.picSeal102.Location = new System.Drawing.Point(448, 211);
            this.picSeal102.Name = "picSeal102";
            this.picSeal102.Size = new System.Drawing.Size(180, 180);
            this.picSeal102.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picSeal102.TabIndex = 159;
            this.picSeal102.TabStop = false;
            // 
            // picSeal101
            // 
            this.picSeal101.Location = new System.Drawing.Point(240, 209);
            this.picSeal101.Name = "picSeal101";
            this.picSeal101.Size = new System.Drawing.Size(180, 180);
            this.picSeal101.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picSeal101.TabIndex = 158;
            this.picSeal101.TabStop = false;
            // 
            // BBCertForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BBCertForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BBCertForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BBCertForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal103)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal102)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal101)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label labSeal103;
        private System.Windows.Forms.Label labSeal102;
        private System.Windows.Forms.Label labSeal101;
        private System.Windows.Forms.PictureBox picSeal103;
        private System.Windows.Forms.PictureBox picSeal102;
        private System.Windows.Forms.PictureBox picSeal101;
    }
}
