/*
 * Extracts the file entries of a ZIP archive into a target folder with SharpZipLib, reading
 * entries in order from a ZipInputStream and writing each to a path under targetPath. Directory
 * entries are not written themselves; folders are created as files need them. Returns true once
 * the whole archive has been read, and false after any exception, which is logged.
 */
using SyreRen.Log;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;

namespace SyreRen.File
{
    /// <summary>
    /// 压缩zip
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// 解压缩ZIP文件 
        /// </summary>
        /// <param name="sourceFile">源文件全路径:dir/demo.zip</param>
        /// <param name="targetPath">目标路径:dir</param>
        public static bool Decompress(string sourceFile, string targetPath)
        {
            bool result = false;

            try
            {
                ZipInputStream s = new ZipInputStream(System.IO.File.Open(sourceFile, FileMode.Open));
                // The trailing separator makes the prefix check reject sibling folders, e.g.
                // "dir2\a.txt" does not start with "dir\".
                string basePath = Path.GetFullPath(targetPath + "\\");
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {

                    if (theEntry.IsFile)
                    {
                        // Entry names come from the archive, so a name such as "..\x.txt" resolves
                        // outside targetPath and is skipped by the check below.
                        FileInfo fi = new FileInfo(string.Format(targetPath + "\\{0}", theEntry.Name));
                        if (!fi.FullName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        if (!fi.Directory.Exists) fi.Directory.Create();

                        FileStream fileWriter = fi.Create();
                        // The whole entry is moved through one buffer sized by the stream's
                        // Length.
                        byte[] data = new byte[s.Length];
                        s.Read(data, 0, data.Length);
                        fileWriter.Write(data, 0, data.Length);
                        fileWriter.Close();
                    }


                }
                s.Close();

                // Becomes true only after every entry has been read; an error midway leaves files
                // already written on disk and returns false.
                result = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Decompress=" + ex.Message, ex);
            }

            return result;
        }
    }
}
