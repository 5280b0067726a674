using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace AlriRo
{
    internal class FileUtils
    {
        /// <summary>
        /// Writes every file into the zip at its top level under its own name, replacing an
        /// existing zip. False when any file can't be read or the zip can't be written.
        /// </summary>
        public static bool CompressFiles(List<string> lisFiles, string sZipFilePath)
        {
            try
            {
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(sZipFilePath)))
                {
                    foreach (string file in lisFiles)
                    {
                        ZipEntry entry = new ZipEntry(Path.GetFileName(file));
                        entry.DateTime = File.GetLastWriteTime(file);
                        zip.PutNextEntry(entry);
                        using (FileStream fs = File.OpenRead(file))
                        {
                            fs.CopyTo(zip);
                        }
                        zip.CloseEntry();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("CompressFiles:" + ex.Message);
                return false;
            }
        }
    }
}
