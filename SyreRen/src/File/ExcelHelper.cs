/*
 * Exports a DataTable to an Excel workbook the user picks through a save dialog. It writes one
 * header row of column names, then one sheet row per table row. The chosen file extension selects
 * the .xlsx or .xls format. Columns whose name contains the marker text are written as numbers,
 * and all others as text. The workbook is built in memory and written to disk in one step, and the
 * user is then offered to open it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Data.OleDb;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Diagnostics;
using NPOI.XSSF.UserModel;

namespace SyreRen.File
{
    public static class ExcelHelper
    {
        #region  导入导出到Excel

        #region 导出
        /// <summary>
        /// FileName is both the name suggested in the dialog and the sheet name, and an empty value
        /// falls back to a sheet called Sheet1; nothing happens if the dialog is cancelled.
        /// </summary>
        public static void ExportDataToExcel(System.Data.DataTable TableName,
            string FileName)
        {
            SaveFileDialog sfdlg = new SaveFileDialog();
            sfdlg.Title = "导出Excel文件";
            sfdlg.Filter = "Excel 工作簿(*.xlsx)|*.xlsx|Excel 97-2003 工作簿(*.xls)|*.xls";
            sfdlg.FilterIndex = 1;
            sfdlg.AddExtension = true;
            sfdlg.RestoreDirectory = true;
            sfdlg.FileName = FileName;
            if (sfdlg.ShowDialog() == DialogResult.OK)
            {
                string name = sfdlg.FileName.ToString();

                int Maxsheet;//保存最大行数
                int realh = 0;//保存导出进度
                int realpro = 0;//导出的progressbar进度
                Maxsheet = TableName.Rows.Count;//最大行数

                IWorkbook wk = null; //新建IWorkbook对象

               
                // Only .xlsx and .xls are recognised, case-insensitively; any other extension the
                // user types returns without writing a file.
                string extension = System.IO.Path.GetExtension(name).ToLower();
                if (extension == ".xlsx")
                {
                    wk = new XSSFWorkbook();
                }
                else if (extension == ".xls")
                {
                    wk = new HSSFWorkbook();
                }
                else {
                    wk = null;
                }
                if (wk == null)
                {
                    return;
                }
                ISheet sheet = string.IsNullOrEmpty(FileName) ? wk.CreateSheet("Sheet1") : wk.CreateSheet(FileName);  // 创建工作表
                //创建一个计时器，计算导出所需要的时间
                Stopwatch sw = new Stopwatch();
                sw.Start();
                try
                {

                    IRow rowH = sheet.CreateRow(0);
                    //以下为excel的columns标题    
                    for (int j = 0; j < TableName.Columns.Count; ++j)
                    {

                        ICell cell = rowH.CreateCell(j);

                        cell.SetCellValue(TableName.Columns[j].ColumnName);

                    }

                    // Table row i goes to sheet row i + 1 because row 0 holds the headers, so a
                    // 3-row table fills sheet rows 0 to 3.
                    for (int i = 0; i < TableName.Rows.Count; ++i)//行
                    {
                        IRow row = sheet.CreateRow(i + 1);
                        //以下为excel的数据保存
                        for (int j = 0; j < TableName.Columns.Count; ++j)//列
                        {

                            ICell cell = row.CreateCell(j);
                            if (TableName.Columns[j].ColumnName.IndexOf("金额") > -1)
                            {
                                // Non-empty cells in these columns go through double.Parse; text
                                // that does not parse throws into the catch below, and the file is
                                // then never written.
                                if (!string.IsNullOrEmpty(TableName.Rows[i][j].ToString()))
                                {
                                    cell.SetCellValue(double.Parse(TableName.Rows[i][j].ToString()));
                                }
                                else
                                {
                                    cell.SetCellValue(TableName.Rows[i][j].ToString());
                                }
                            }
                            else { 
                                cell.SetCellValue(TableName.Rows[i][j].ToString()); 
                            }
                        }
                        realh++;
                        // Integer percentage of rows done, e.g. 100 * 1 / 3 = 33 after the first
                        // of three rows; the loop body only runs when Maxsheet is at least 1, so
                        // the division never sees zero.
                        realpro = (100 * realh / Maxsheet);
                        // Pumps pending window messages so the form keeps repainting while a long
                        // export runs on the UI thread.
                        Application.DoEvents();
                    }
                    Application.DoEvents();
                    //将创建好的Workbook写入文件流
                    MemoryStream ms = new MemoryStream();
                    // The whole workbook is serialised to memory first, and FileMode.Create then
                    // replaces any existing file with those bytes.
                    wk.Write(ms);
                    var data = ms.ToArray();
                    using (FileStream fs = new FileStream(name, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(data, 0, data.Length);
                        fs.Flush();
                        fs.Close();

                    }
                    Application.DoEvents();
                    sw.Reset();
                    sw.Stop();

                    if (MessageBox.Show("导出成功，是否立即打开？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        Process.Start(name);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building or saving the workbook is reported only by its
                    // message.
                    MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                finally
                {
                    sw.Reset();
                    sw.Stop();
                }   
            }
        }

        #endregion

        #endregion

   
    }
}
