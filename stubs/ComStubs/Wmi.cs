// Stand-in for the WMI query of the USB devices present (System.Management, which Mono does not
// implement): the Win32_PnPEntity rows whose DeviceID is like 'USB%', as PNPDeviceID values
// "USB\VID_xxxx&PID_xxxx\<instance>", for the devices Linux lists in /sys/bus/usb/devices and for
// the soft token (ComStubs.SoftToken) while it is there, under the ID in its usb.txt.
using System;
using System.Collections.Generic;
using System.IO;

namespace ComStubs.Wmi
{
    public class ManagementObjectSearcher
    {
        private const string UsbDevices = "SELECT * FROM Win32_PnPEntity where DeviceID LIKE 'USB%'";
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public List<Dictionary<string, object>> Get()
        {
            if (query.Trim() != UsbDevices) throw new NotSupportedException(query);
            var devices = new List<Dictionary<string, object>>();
            const string sys = "/sys/bus/usb/devices";
            foreach (string dir in Directory.Exists(sys) ? Directory.GetDirectories(sys) : new string[0])
            {
                string vid = Read(dir, "idVendor"), pid = Read(dir, "idProduct"), serial = Read(dir, "serial");
                if (vid != "" && pid != "") devices.Add(Device("VID_" + vid + "&PID_" + pid, serial != "" ? serial : Path.GetFileName(dir)));
            }
            if (SoftToken.Serial != "" && SoftToken.Text("usb.txt") != "") devices.Add(Device(SoftToken.Text("usb.txt"), SoftToken.Serial));
            return devices;
        }

        private static string Read(string dir, string name) => File.Exists(Path.Combine(dir, name)) ? File.ReadAllText(Path.Combine(dir, name)).Trim().ToUpper() : "";

        private static Dictionary<string, object> Device(string id, string instance) => new Dictionary<string, object> { { "PNPDeviceID", "USB\\" + id + "\\" + instance } };
    }
}
