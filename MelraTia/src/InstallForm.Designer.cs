namespace MelraTia
{
    partial class InstallForm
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

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallForm));
            this.labLoading = new System.Windows.Forms.Label();
            this.picLoading = new System.Windows.Forms.PictureBox();
            this.panLoading = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.picLoading)).BeginInit();
            this.panLoading.SuspendLayout();
            this.SuspendLayout();
            // 
            // labLoading
            // 
            this.labLoading.Font = new System.Drawing.Font("微软雅黑", 21F);
            this.labLoading.Location = new System.Drawing.Point(96, 312);
            this.labLoading.Name = "labLoading";
            this.labLoading.Size = new System.Drawing.Size(486, 36);
            this.labLoading.TabIndex = 3;
            this.labLoading.Text = "安装中，请稍后。。。";
            this.labLoading.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // picLoading
            // 
            this.picLoading.Image = global::MelraTia.Properties.Resources.loading;
            this.picLoading.Location = new System.Drawing.Point(214, 34);
            this.picLoading.Name = "picLoading";
            this.picLoading.Size = new System.Drawing.Size(250, 250);
            this.picLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLoading.TabIndex = 2;
            this.picLoading.TabStop = false;
            // 
            // panLoading
            // 
            this.panLoading.BackColor = System.Drawing.Color.White;
            this.panLoading.Controls.Add(this.labLoading);
            this.panLoading.Controls.Add(this.picLoading);
            this.panLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panLoading.Location = new System.Drawing.Point(0, 0);
            this.panLoading.Name = "panLoading";
            this.panLoading.Size = new System.Drawing.Size(679, 419);
            this.panLoading.TabIndex = 3;
            // 
            // InstallForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(679, 419);
            this.Controls.Add(this.panLoading);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "InstallForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "重新安装";
            this.Shown += new System.EventHandler(this.InstallForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.picLoading)).EndInit();
            this.panLoading.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labLoading;
        private System.Windows.Forms.PictureBox picLoading;
        private System.Windows.Forms.Panel panLoading;
    }
}
