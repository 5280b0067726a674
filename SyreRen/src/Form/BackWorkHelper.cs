/*
 * Runs one action on a background thread and then reports the outcome through callbacks. Run wires
 * a BackgroundWorker so that doWork runs on a pool thread. Any exception it throws is held in two
 * captured locals. The completion handler then either calls workCompleted, or logs the error and
 * passes it to errorAction.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SyreRen.Log;

namespace SyreRen.Form
{
    /// <summary>
    /// 异步操作帮助类
    /// </summary>
    public static class BackWorkHelper
    {
        public static void Run(Action doWork, Action workCompleted, Action<Exception> errorAction)
        {
            // Written in DoWork and read in RunWorkerCompleted, which fires only after DoWork has
            // returned, so both values are set before they are read.
            bool isDoWorkError = false;
            Exception doWorkException = null;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs e) =>
            {
                try
                {
                    if (null != doWork)
                        doWork.Invoke();
                }
                catch (Exception err)
                {
                    isDoWorkError = true;
                    doWorkException = err;
                }
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs e) =>
            {
                // Exceptions from workCompleted also go to errorAction. When errorAction is null,
                // errors from either stage are neither logged nor reported.
                if (!isDoWorkError)
                {
                    try
                    {
                        if (null != workCompleted)
                            workCompleted.Invoke();

                    }
                    catch (Exception err)
                    {
                        if (null != errorAction)
                        {
                            LogHelper.WriteLog(err.Message, err);
                            errorAction.Invoke(err);
                        }
                    }
                }
                else
                {
                    if (null != errorAction)
                    {
                        LogHelper.WriteLog(doWorkException.Message, doWorkException);

                        errorAction.Invoke(doWorkException);
                    }
                }
            });
            // Returns at once. RunWorkerCompleted is raised on the synchronization context
            // captured here, so a call made from a WinForms UI thread gets its callbacks on that
            // thread.
            worker.RunWorkerAsync();
        }
    }
}
