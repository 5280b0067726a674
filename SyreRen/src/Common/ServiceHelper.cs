/*
 * Starts a named Windows service through ServiceController when it is stopped, logging any
 * failure, such as an unknown service name, instead of throwing.
 */
using SyreRen.Log;
using System;

namespace SyreRen.Common
{
    public static class ServiceHelper
    {
        /// <summary>
        /// 启动Service
        /// </summary>
        /// <param name="serviceName"></param>
        public static void ServiceStart(string serviceName)
        {
            try
            {
                using (System.ServiceProcess.ServiceController ctrl = new System.ServiceProcess.ServiceController(serviceName))
                {
                    // Only the Stopped state triggers Start, so paused or pending services are
                    // left alone. Start returns without waiting for the service to reach Running.
                    if (ctrl.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        ctrl.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ServiceStart=" + ex.Message, ex);
            }
        }

    }
}
