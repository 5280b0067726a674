/*
 * Reads USB hardware information through WMI. GetAllUsbDevices lists Plug and Play entities whose
 * DeviceID starts with USB and extracts their vendor and product ids into CAEntity items. These
 * are returned inside a RetEntity with code "200", or with a message when none match or the query
 * fails. WhoUSBControllerDevice unpacks a WMI event whose TargetInstance is a
 * Win32_USBControllerDevice into its two endpoint ids.
 */
using System;
using System.Collections.Generic;

using System.Management;
using MitaVo;

namespace SyreRen.USB
{
    public class USBHelper
    {
        public static RetEntity<IList<CAEntity>> GetAllUsbDevices()
        {
            RetEntity<IList<CAEntity>> retEntity = new RetEntity<IList<CAEntity>> ();
            try
            {
                IList<CAEntity> appEntities = new List<CAEntity>();
                var mosUsbDevices = new ComStubs.Wmi.ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity where DeviceID LIKE 'USB%' ").Get();
                if (mosUsbDevices != null)
                {
                    foreach (var mo in mosUsbDevices)
                    {
                        var usbName = mo["PNPDeviceID"].ToString();
                        var deviceId = mo["PNPDeviceID"].ToString().ToLower();
                        // Only ids containing "usb", "vid_" and "pid_" are used, taking the four
                        // characters after each marker. For example, "USB\VID_1A2B&PID_3C4D\0001"
                        // gives vid "1A2B" and pid "3C4D". Fewer than four characters after a
                        // marker throws and lands in the catch, and a device listed several times
                        // adds several entries.
                        if (deviceId.IndexOf("usb") > -1 && deviceId.IndexOf("vid_") > -1 && deviceId.IndexOf("pid_") > -1)
                        {
                            var vidStart = deviceId.IndexOf("vid_");
                            var pidStart = deviceId.IndexOf("pid_");
                            string vidText = deviceId.Substring(vidStart + 4, 4);
                            string pidText = deviceId.Substring(pidStart + 4, 4);

                            CAEntity entity = new CAEntity();
                            entity.vid = vidText.ToUpper();
                            entity.pid = pidText.ToUpper();

                            appEntities.Add(entity);
                        }
                    }
                }
                // An empty list sets only msg and leaves code at the value RetEntity starts with.
                if (appEntities.Count > 0)
                {
                    retEntity.code = "200";
                    retEntity.data = appEntities;
                }
                else
                {
                    retEntity.msg = "未获取到USB设备";
                }
            }
            catch (Exception ex)
            {
                retEntity.code= "500";
                retEntity.msg = ex.Message;
                Log.LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        /// <summary>
        /// 获取发生变化的USB设备数据
        /// </summary>
        public static USBControllerDevice[] WhoUSBControllerDevice(EventArrivedEventArgs e)
        {
            var eventClass = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            if (eventClass != null && eventClass.ClassPath.ClassName == "Win32_USBControllerDevice")
            {
                // Antecedent and Dependent are WMI object paths ending in DeviceID="...". Quotes
                // are stripped and only the text between the first '=' and any next '=' is kept,
                // which gives the bare device id.
                var antecedent = (eventClass["Antecedent"] as string).Replace("\"", string.Empty).Split('=')[1];
                var dependent = (eventClass["Dependent"] as string).Replace("\"", string.Empty).Split('=')[1];

                return new USBControllerDevice[] { new USBControllerDevice() { Antecedent = antecedent, Dependent = dependent } };
            }
            // Events for any other class give null rather than an empty array.
            return null;
        }
    }
}
