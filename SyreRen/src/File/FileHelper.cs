/*
 * Static file-system and file-picker helpers for a Windows Forms client: version checks for update
 * decisions, log and folder cleanup, recursive copy, and an image-picking path. That path runs
 * SelectFile, checks the size and then copies or re-encodes the chosen image into a temp folder
 * under the startup path. The methods share no state. The cleanup and selection methods catch
 * their own exceptions and log, print or show them in a message box, while GetAllFileNames and
 * CopyFolderUsingDirectoryInfo let exceptions reach the caller.
 */
using MitaVo;
using SyreRen.Log;
using NPOI.HSSF.UserModel;
using NPOI.SS.Formula.Eval;
using NPOI.XSSF.UserModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SyreRen.File
{
    public static class FileHelper
    {
        /// <summary>
        /// 检查版本
        /// </summary>
        /// <param name="fileInfoEntity">读取配置信息</param>
        /// <returns></returns>
        public static bool CheckVersion(FileInfoEntity fileInfoEntity)
        {
            // Returns true only when the local file exists and is at least as new as the server
            // side. It compares file versions when Sversion is set, otherwise last write time when
            // Edate is set; with neither set, or on any parse or read error, it returns false so
            // the caller treats the file as needing an update.
            try
            {
                if (!System.IO.File.Exists(fileInfoEntity.FilePath))
                {
                    return false;
                }

                //自动升级的依据顺序为文件版本号、修改时间
                if (!string.IsNullOrEmpty(fileInfoEntity.Sversion))
                {
                    FileVersionInfo textfileVersion = FileVersionInfo.GetVersionInfo(fileInfoEntity.FilePath);
                    Version localversion = new Version(textfileVersion.FileVersion.Replace(", ", "."));
                    Version serversion = new Version(fileInfoEntity.Sversion);

                    // Version compares component by component, so 1.2.10 is newer than 1.2.9;
                    // equal versions count as up to date.
                    if (localversion < serversion)
                    {
                        return false;
                    }

                    return true;
                }
                else if (!string.IsNullOrEmpty(fileInfoEntity.Edate))
                {
                    if (System.IO.File.Exists(fileInfoEntity.FilePath))
                    {
                        FileInfo info = new FileInfo(fileInfoEntity.FilePath);

                        // Edate is parsed with the current culture's rules; a file written exactly
                        // at that moment counts as current.
                        if (info.LastWriteTime < DateTime.Parse(fileInfoEntity.Edate))
                        {
                            return false;
                        }
                    }

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns bare names, without the directory, of files directly in path that match the
        /// wildcard pattern; subfolders are not searched, and a missing directory throws to the
        /// caller.
        /// </summary>
        public static List<string> GetAllFileNames(string path, string pattern = "*")
        {
            List<FileInfo> list = new DirectoryInfo(path).GetFiles(pattern).ToList();

            return list.Select(x => x.Name).ToList();
        }

        /// <summary>
        /// 删除超过一个月的日志
        /// </summary>
        public static void DelLog()
        {
            try
            {
                // Log subfolders are expected to be named by month as yyyyMM.
                string path = LogHelper.LogPath;

                if (System.IO.Directory.Exists(path))
                {
                    var dirInfo = new DirectoryInfo(path);

                    var directorys = dirInfo.GetDirectories();

                    foreach (var child in directorys)
                    {
                        // A folder whose name is not an integer throws here, which ends the loop
                        // and leaves later folders unchecked; the error is only logged.
                        var fInt = int.Parse(child.Name);

                        // The cutoff is last month's yyyyMM, so last month's and this month's
                        // folders stay and older ones are deleted; comparing yyyyMM as integers
                        // keeps the months in order across a year change.
                        if (fInt < int.Parse(DateTime.Now.AddMonths(-1).ToString("yyyyMM")))
                        {
                            child.Delete(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DelLog=" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="path">文件夹路径</param>
        public static void DelDir(string path)
        {
            try
            {
                if (System.IO.Directory.Exists(path))
                {
                    var dirInfo = new DirectoryInfo(path);

                    // Recursive delete removes all contents; a missing path is a silent no-op, and
                    // failures such as a locked file are logged rather than thrown.
                    dirInfo.Delete(true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DelDir=" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 清除文件
        /// </summary>
        /// <param name="path"></param>
        public static void DelFile(string path)
        {
            try
            {
                // A missing file is a no-op; delete errors are logged rather than thrown.
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DelDir=" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 选择图片，拷贝到程序的temp目录下
        /// 然后供上传用
        /// </summary>
        /// <param name="title"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static string SelectImg(string title, int width)
        {
            // Stays empty when the dialog is cancelled, the file is over the size limit or the
            // extension contains "pdf"; otherwise it becomes the path of the copy in the temp
            // folder.
            string fileName = "";

            try
            {
                string filter = "图像文件 (*.bmp;*.ico;*.gif;*.jpeg;*.jpg;*.png)|*.bmp;*.ico;*.gif;*.jpeg;*.jpg;*.png";

                string result = SelectFile(title, filter);

                if (!string.IsNullOrEmpty(result))
                {
                    FileInfo fileInfo = new FileInfo(result);

                    // 1024 * 1000 = 1,024,000 bytes is the 1M limit; larger files are rejected
                    // before anything is copied.
                    if (fileInfo.Length > 1024 * 1000)
                    {
                        SyreRen.Form.FormHelper.ShowWarning("文件大小不可超过1M", "上传文件");
                        return "";
                    }

                    // The extension is taken from the last dot, dot included, e.g. ".png". A path
                    // with no dot makes LastIndexOf return -1 so that Substring throws, and the
                    // catch shows the error in a message box.
                    string exj = result.Substring(result.LastIndexOf('.'));

                    // IndexOf is case-sensitive, so ".PDF" does not match here and goes to the
                    // image branch.
                    if (exj.IndexOf("pdf") > -1)
                    {
                        if (fileInfo.Length > 1024 * 500)
                        {
                            SyreRen.Form.FormHelper.ShowWarning("文件大小不可超过500K", "上传文件");
                        }
                    }
                    else
                    {
                        // The source extension is kept because exj becomes ".jpg" for the output
                        // name, while the branch below must still know the source was a PNG;
                        // ".PNG" in upper case is not converted.
                        string originalEx = exj;
                        if (exj == ".png")
                        {
                            exj = ".jpg";
                        }

                        // A GUID with hyphens removed gives a unique 32-hex-character name, so
                        // repeated picks do not overwrite each other.
                        fileName = Application.StartupPath + @"\temp\" + Guid.NewGuid().ToString().Replace("-", "") + exj;

                        if (!System.IO.Directory.Exists(Application.StartupPath + @"\temp"))
                        {
                            Directory.CreateDirectory(Application.StartupPath + @"\temp");
                        }

                        //1024*1000=1M
                        //如果超过1M
                        if (fileInfo.Length > 1024 * 1000)
                        {
                            ImageHelper.MakeThumbnail(result, fileName, width, 0, "W");
                        }
                        else
                        {
                            if (originalEx == ".png")　　　　　 //将png转换为jpg
                            {
                                // The PNG is redrawn onto a same-size bitmap and saved as JPEG, so
                                // the file behind the ".jpg" name really holds JPEG data; JPEG
                                // keeps no alpha channel.
                                using (System.Drawing.Image postLoadImage = System.Drawing.Image.FromFile(result))
                                {
                                    System.Drawing.Image image2 = new System.Drawing.Bitmap(postLoadImage.Width, postLoadImage.Height);
                                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image2))
                                    {
                                        g.DrawImage(postLoadImage, new System.Drawing.Rectangle(0, 0, image2.Width, image2.Height));
                                    }
                                    image2.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                                }
                            }
                            else
                            {
                                // Other image types are copied byte for byte, overwriting any file
                                // with the same name.
                                fileInfo.CopyTo(fileName, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return fileName;
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="title"></param>
        /// <param name="filter"></param>
        public static string SelectFile(string title, string filter)
        {
            // Returns the chosen full path, or an empty string when the user cancels or the dialog
            // throws.
            string result = "";

            try
            {
                Hashtable data = new Hashtable();

                OpenFileDialog dialog = new OpenFileDialog();

                dialog.Title = "选择" + title;

                // A null or empty filter leaves the dialog's default filter in place.
                if (!string.IsNullOrEmpty(filter))
                {
                    dialog.Filter = filter;
                }

                if (DialogResult.OK == dialog.ShowDialog())
                {
                    result = dialog.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 删除文件夹下的文件
        /// </summary>
        /// <param name="srcPath">文件夹路径</param>
        public static void DelectDirectorys(string srcPath)
        {
            // Clears the contents of srcPath but keeps the folder itself, unlike DelDir.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                // The first failed delete ends the loop and items after it stay; the error goes
                // only to the console.
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        System.IO.File.Delete(i.FullName);      //删除指定文件
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("删除文件夹文件错误：" + e.Message);
            }
        }

        /// <summary>
        /// Recursively mirrors sourcePath into destinationPath. CreateDirectory does nothing if the
        /// folder already exists, files with the same name are overwritten, and destination files
        /// with no source counterpart are left in place. Exceptions reach the caller.
        /// </summary>
        public static void CopyFolderUsingDirectoryInfo(string sourcePath, string destinationPath)
        {
            DirectoryInfo sourceDirectory = new DirectoryInfo(sourcePath);
            DirectoryInfo destinationDirectory = Directory.CreateDirectory(destinationPath);

            //Copy all the files & Replaces any files with the same name
            foreach (FileInfo sourceFile in sourceDirectory.GetFiles())
                sourceFile.CopyTo(Path.Combine(destinationDirectory.FullName, sourceFile.Name), true);

            //Copy all the Sub Directories by Recursively calling the same Method
            foreach (DirectoryInfo subSourceDirectory in sourceDirectory.GetDirectories())
                CopyFolderUsingDirectoryInfo(subSourceDirectory.FullName, Path.Combine(destinationDirectory.FullName, subSourceDirectory.Name));
        }
    }
}
