/*
 * Gathers WinForms helpers for reading, validating and reporting user input, and for loading
 * images into PictureBox controls. The GetValue overloads parse TextBox text into a struct type
 * through that type's static TryParse. The validation methods show a message box and return false
 * on empty or malformed input, and the Show methods wrap MessageBox with a shared caption prefix.
 * PicHelper loads images from local paths or URLs, showing a local loading image while a URL
 * downloads asynchronously. It stores a path or a label name in each PictureBox's Tag, and its
 * event handlers read that value later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using SyreRen.Log;
using System.Drawing;
using System.IO;
using SyreRen.Common;
using MitaVo;

namespace SyreRen.Form
{
    public static class FormHelper
    {
        /// <summary>
        /// 获取输入值
        /// </summary>
        /// <typeparam name="TResult">值类型</typeparam>
        /// <param name="textBox"></param>
        /// <param name="failed">失败后操作，没有可传入null</param>
        /// <returns></returns>
        public static TResult GetValue<TResult>(this TextBox textBox, Action<TextBox> failed) where TResult : struct
        {
            // Looks up TResult's public static TryParse(string, out TResult) by reflection, so
            // TResult must be a type such as int, double, decimal or DateTime that declares one.
            Type type = typeof(TResult);
            var methods = type.GetMethod("TryParse", new Type[] { typeof(string), type.MakeByRefType() });
            // Invoke writes the out argument back into this array, which is why the parsed value
            // is read from parameters[1] afterwards; default(TResult) is only the initial slot
            // value.
            object[] parameters = new object[] { textBox.Text, default(TResult) };
            var inputOK = methods.Invoke(null, parameters);
            if (!(bool)inputOK)
            {
                // The failure callback runs before the throw, so callers still get an
                // InvalidCastException after any focus or message handling; e.g. "12a" with
                // TResult int reaches here.
                if (failed != null) failed(textBox);
                throw new InvalidCastException("输入值格式不正确，请检查输入值。");
            }
            return (TResult)parameters[1];
        }


        /// <summary>
        /// 获取输入值
        /// </summary>
        /// <typeparam name="TResult">值类型</typeparam>
        /// <param name="textBox"></param>
        /// <param name="isShowError">格式不正确时，是否提示信息（ShowError()）和聚焦文本框(Focus())</param>
        /// <returns></returns>
        public static TResult GetValue<TResult>(this TextBox textBox, bool isShowError) where TResult : struct
        {
            // With isShowError false, bad input still throws, only without focusing the box,
            // selecting its text or showing a message.
            return GetValue<TResult>(textBox, (p) =>
            {
                if (isShowError)
                {
                    p.Focus();
                    p.SelectAll();

                    MessageBox.Show("输入值格式不正确，请重新输入！", "提示--值类型：" + typeof(TResult).Name, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            });

        }

        /// <summary>
        /// 获取输入值 包含提示信息
        /// </summary>
        /// <typeparam name="TResult">值类</typeparam>
        /// <param name="textBox"></param>
        /// <returns></returns>
        public static TResult GetValue<TResult>(this TextBox textBox) where TResult : struct
        {
            // Shows the warning and refocuses the box on bad input, then throws like the other
            // overloads.
            return GetValue<TResult>(textBox, true);
        }

        #region 通用默认窗体提示
        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="_ValidateType"></param>
        /// <param name="errorName"></param>
        /// <returns></returns>
        public static bool ValidateValue(TextBox textBox, ValidateHelper.enumValidateType _ValidateType, string errorName)
        {
            // Text is trimmed before both the empty check and the validation, so " 5 " is
            // validated as "5" and whitespace-only input counts as empty.
            if (String.IsNullOrEmpty(textBox.Text.Trim()))
            {
                MessageBox.Show("请输入" + errorName + "！", "提示：" + errorName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            if (ValidateHelper.Validate(textBox.Text.Trim(), _ValidateType))
            {
                return true;
            }
            else
            {
                MessageBox.Show(errorName + "输入值格式不正确，请重新输入！", "提示--值类型：" + errorName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;

            }
        }

        /// <summary>
        /// Unlike the TextBox overload, v is not trimmed: a whitespace-only string passes the empty
        /// check and is handed to ValidateHelper unchanged.
        /// </summary>
        public static bool ValidateValue(string v, ValidateHelper.enumValidateType _ValidateType, string errorName)
        {
            if (String.IsNullOrEmpty(v))
            {
                MessageBox.Show("请输入" + errorName + "！", "提示：" + errorName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            if (ValidateHelper.Validate(v, _ValidateType))
            {
                return true;
            }
            else
            {
                MessageBox.Show(errorName + "输入值格式不正确，请重新输入！", "提示：" + errorName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;

            }
        }
        /// <summary>
        /// Only checks that trimmed text is present; no format check is made.
        /// </summary>
        public static bool ValidateEmpty(TextBox textBox, string errorName)
        {
            if (String.IsNullOrEmpty(textBox.Text.Trim()))
            {
                MessageBox.Show("请输入" + errorName + "！", "提示：" + errorName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }
        public static bool ValidateEmpty(string v, string errorName)
        {
            if (String.IsNullOrEmpty(v))
            {
                MessageBox.Show("请输入" + errorName + "！", "提示：" + errorName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 警告msg,errorName
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="errorName"></param>
        public static void ShowTopWarning(string msg, string errorName)
        {
            // DefaultDesktopOnly shows the box on the active desktop instead of tying it to the
            // calling window.
            MessageBox.Show(msg, "提示：" + errorName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }
        /// <summary>
        /// 警告msg,errorName
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="errorName"></param>
        public static void ShowWarning(string msg, string errorName)
        {
            MessageBox.Show(msg, "提示：" + errorName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        /// <summary>
        /// 警告msg_errorName 用-分隔后面是title
        /// </summary>
        /// <param name="msg_errorName"></param>
        public static void ShowWarning(string msg_errorName)
        {
            // Splits on '-': "Saved-Done" shows "Saved" under the caption prefix followed by
            // "Done". In "a-b-c" only "a" and "b" are used and "c" is dropped. A string with no
            // dash becomes the whole message under the bare prefix.
            if (msg_errorName.Split('-').Length > 1)
            {
                var msg = msg_errorName.Split('-')[0].ToString();
                var errorName = msg_errorName.Split('-')[1].ToString();
                MessageBox.Show(msg, "提示：" + errorName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                MessageBox.Show(msg_errorName, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// 成功
        /// </summary>
        /// <param name="msg_successName">格式“内容-标题”</param>
        public static void ShowTopSuccess(string msg_successName)
        {
            // Same "message-title" split as ShowWarning, but with the information icon and on the
            // active desktop through DefaultDesktopOnly.
            if (msg_successName.Split('-').Length > 1)
            {
                var msg = msg_successName.Split('-')[0].ToString();
                var successName = msg_successName.Split('-')[1].ToString();
                MessageBox.Show(msg, "提示：" + successName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
            else
            {
                MessageBox.Show(msg_successName, "提示：", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }
        /// <summary>
        /// 成功
        /// </summary>
        /// <param name="msg_successName">格式“内容-标题”</param>
        public static void ShowSuccess(string msg_successName)
        {
            // Same split rules as ShowTopSuccess without DefaultDesktopOnly; with no dash the
            // caption is the prefix alone.
            if (msg_successName.Split('-').Length > 1)
            {
                var msg = msg_successName.Split('-')[0].ToString();
                var successName = msg_successName.Split('-')[1].ToString();
                MessageBox.Show(msg, "提示：" + successName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(msg_successName, "提示：", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// 确认框
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="confirmName"></param>
        public static bool ShowTopConfirm(string msg, string confirmName)
        {
            // Returns true only when Yes is chosen.
            if (MessageBox.Show(msg, "提示：" + confirmName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 确认框
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="confirmName"></param>
        public static bool ShowConfirm(string msg, string confirmName)
        {
            if (MessageBox.Show(msg, "提示：" + confirmName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 确认框
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="confirmName"></param>
        public static bool ShowConfirmOK(string msg, string confirmName)
        {
            // Unlike the other confirm boxes, confirmName is the whole caption with no prefix and
            // the buttons are OK and Cancel; only OK returns true.
            if (MessageBox.Show(msg, confirmName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
    /// <summary>
    /// Loads images into PictureBox controls; the Tag each loader writes is what the Click and
    /// LoadCompleted handlers later read back, so loaders and handlers must agree on what Tag
    /// holds.
    /// </summary>
    public static class PicHelper
    {
        public static void LoadImg(PictureBox pic, string path)
        {
            try
            {
                // Any path containing "http" anywhere counts as remote; everything else is loaded
                // synchronously with PictureBox.Load.
                if (path.IndexOf("http") > -1)
                {
                    LogHelper.WriteLog(path);
                    String FileUrl = ConfigHelper.GetConfigValue("FileUrl");
                    // A remote path is only loaded when it is more than five characters longer
                    // than the configured FileUrl, e.g. a 20-character FileUrl needs a path of at
                    // least 26 characters. Shorter paths, such as the bare base URL, load nothing
                    // and instead reveal the two named buttons on the parent, if they exist.
                    if (path.Length > FileUrl.Length + 5)
                    {
                        LogHelper.WriteLog("1");
                        LogHelper.WriteLog(Application.StartupPath + "\\Img\\loading.gif");
                        try
                        {
                            // The local loading image fills the box while LoadAsync downloads; if
                            // it cannot be read, the error is only logged and the download still
                            // starts.
                            pic.Image = Image.FromFile(Application.StartupPath + "\\Img\\loading.gif");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(ex.Message, ex);
                        }
                        LogHelper.WriteLog("2");
                        pic.LoadAsync(path);
                        LogHelper.WriteLog("3");
                        // Pic_LoadCompleted makes the box visible once the download ends; the
                        // handler is added on every call.
                        pic.LoadCompleted += new AsyncCompletedEventHandler(Pic_LoadCompleted);
                        LogHelper.WriteLog("4");
                    }
                    else {
                        if (pic.Parent.Controls.ContainsKey("btnJbrSfz1"))
                        {
                            pic.Parent.Controls["btnJbrSfz1"].Visible = true;
                        }
                        if (pic.Parent.Controls.ContainsKey("btnJbrSfz2")) {
                            pic.Parent.Controls["btnJbrSfz2"].Visible = true;
                        }
                    }
                }
                else
                {
                    pic.Load(path);
                }
                // Tag is set to "2" in both branches, but only when nothing above threw; this
                // overload attaches no Click handler.
                pic.Tag = "2";
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "图片加载失败");
            }
        }
        static void Pic_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Runs whether the download succeeded, failed or was cancelled, since e is not
            // examined; it only makes the box visible.
            PictureBox pic = (PictureBox)sender;
            pic.Visible = true;
        }
        static void Pic_LoadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PictureBox pic = (PictureBox)sender;
        }
        /// <summary>
        /// 加载图片
        /// </summary>
        /// <param name="pic"></param>
        /// <param name="orderFiles"></param>
        /// <param name="fileType"></param>
        /// <param name="fileUrl"></param>
        /// <param name="bAdd"></param>
        public static void LoadImg(PictureBox pic, List<OrderFileEntity> orderFiles, string fileType, string fileUrl, bool bAdd = true)
        {
            try
            {
                // Only the first file whose fileType matches is shown; with no match the method
                // does nothing and leaves Tag and Click untouched.
                OrderFileEntity orderFile = orderFiles.Where(u => u.fileType == fileType).FirstOrDefault();
                if (orderFile != null)
                {
                    string path = fileUrl + orderFile.filePath;
                    if (path.IndexOf("http") > -1)
                    {
                        try
                        {
                            pic.Image = Image.FromFile(Application.StartupPath + "\\Img\\loading.gif");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(ex.Message, ex);
                        }
                        pic.LoadAsync(path);
                        pic.LoadCompleted += new AsyncCompletedEventHandler(Pic_LoadCompleted);
                    }
                    else
                    {
                        pic.Load(path);
                    }
                    // Tag keeps the full URL or path so Pic_Click can pass it on when the box is
                    // clicked.
                    pic.Tag = path;
                    // Passing bAdd false leaves the existing Click subscriptions as they are, e.g.
                    // when the box already has Pic_Click attached.
                    if (bAdd)
                    {
                        pic.Click += new EventHandler(Pic_Click);
                    }
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "图片加载失败");
            }
        }
        /// <summary>
        /// 根据路径加载图片
        /// </summary>
        /// <param name="pic"></param>
        /// <param name="path"></param>
        /// <param name="fileUrl"></param>
        public static void LoadImg(PictureBox pic, string path, string fileUrl)
        {
            try
            {
                // A null or empty path leaves the box unchanged; otherwise fileUrl is prefixed
                // just as in the list overload, and Click is always wired.
                if (!string.IsNullOrEmpty(path))
                {
                    path = fileUrl + path;
                    if (path.IndexOf("http") > -1)
                    {
                        try
                        {
                            pic.Image = Image.FromFile(Application.StartupPath + "\\Img\\loading.gif");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(ex.Message, ex);
                        }
                        pic.LoadAsync(path);
                        pic.LoadCompleted += new AsyncCompletedEventHandler(Pic_LoadCompleted);
                    }
                    else
                    {
                        pic.Load(path);
                    }
                    pic.Tag = path;
                    pic.Click += new EventHandler(Pic_Click);
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "图片加载失败");
            }
        }
        /// <summary>
        /// Re-encodes the downloaded image as GIF and appends it in Base64, after a comma, to the
        /// label whose name LoadLabImg stored in Tag. For example, a label reading "1-a.jpg"
        /// becomes "1-a.jpg,&lt;Base64&gt;".
        /// </summary>
        static void PicLab_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                PictureBox pic = (PictureBox)sender;
                pic.Visible = true;
                Bitmap bitmap = (Bitmap)pic.Image;
                MemoryStream stream = new MemoryStream();
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Gif);
                byte[] data = new byte[stream.Length];
                stream.Position = 0;
                stream.Read(data, 0, (int)stream.Length);
                stream.Close();
                string sLab = Convert.ToBase64String(data);// 将byte[]数组转化为Base64编码
                // The lookup is by name among the PictureBox's sibling controls; if no such label
                // exists, the indexer yields null, the next line throws, and the catch shows a
                // warning.
                Label lab = (Label)pic.Parent.Controls[pic.Tag.ToString()];
                lab.Text = lab.Text + "," + sLab;

            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "图片加载失败");
            }
        }
        /// <summary>
        /// Sets lab to the matching file's type without its first character, a dash and the file
        /// name, e.g. fileType "A1" and fileName "x.png" give "1-x.png"; for remote paths
        /// PicLab_LoadCompleted later appends the image data.
        /// </summary>
        public static void LoadLabImg(PictureBox pic, Label lab, List<OrderFileEntity> orderFiles, string fileType, string fileUrl)
        {
            try
            {
                OrderFileEntity orderFile = orderFiles.Where(u => u.fileType == fileType).FirstOrDefault();
                if (orderFile != null)
                {
                    string path = fileUrl + orderFile.filePath;
                    lab.Text = orderFile.fileType.Substring(1) + "-" + orderFile.fileName;
                    if (path.IndexOf("http") > -1)
                    {
                        try
                        {
                            pic.Image = Image.FromFile(Application.StartupPath + "\\Img\\loading.gif");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(ex.Message, ex);
                        }
                        pic.LoadAsync(path);
                        // Removing before adding keeps at most one PicLab_LoadCompleted
                        // subscription, however often the box is reloaded.
                        pic.LoadCompleted -= new AsyncCompletedEventHandler(PicLab_LoadCompleted);
                        pic.LoadCompleted += new AsyncCompletedEventHandler(PicLab_LoadCompleted);
                    }
                    else
                    {
                        pic.Load(path);
                    }
                    // Tag holds the label's name rather than the path, because that is the key
                    // PicLab_LoadCompleted uses to find the label.
                    pic.Tag = lab.Name;
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "图片加载失败");
            }
        }
        static void Pic_Click(object sender, EventArgs e)
        {
            PictureBox pic = (PictureBox)sender;
            // Tag must hold the path written by the list or path-and-fileUrl LoadImg overloads;
            // that path is handed to DownLoadForm, which is shown modally.
            string path = pic.Tag.ToString();
            new DownLoadForm(path).ShowDialog();
        }
        public static void ReleasePictureBox(PictureBox pictureBox1)
        {
            if (null != pictureBox1.Image)
            {
                // The box is cleared before the image is disposed so the control never holds a
                // disposed image.
                Image image = pictureBox1.Image;
                pictureBox1.Image = null;
                image.Dispose();
            }
        }
        public static void ReleasePictureBox(PictureBox pictureBox1, Label lab)
        {
            // Also empties the label that LoadLabImg filled.
            lab.Text = "";
            if (null != pictureBox1.Image)
            {
                Image image = pictureBox1.Image;
                pictureBox1.Image = null;
                image.Dispose();
            }
        }
    }
    class Tool
    {

    }
}
