using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace NordaLio
{
    /// <summary>
    /// 本机信息：硬盘序列号、MAC地址、CPU序列号、IP地址。Windows 从 WMI 读，其他系统从 /sys、/proc 读。
    /// </summary>
    public class SystemUtil
    {
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// 第一块硬盘的序列号
        /// </summary>
        public static string DiskSerialNumber()
        {
            if (IsWindows)
                return Wmi("Win32_PhysicalMedia", "SerialNumber");
            foreach (string dev in Directory.GetDirectories("/sys/block").OrderBy(d => d))
            {
                foreach (string file in new[] { "serial", "device/serial" })
                {
                    string path = Path.Combine(dev, file);
                    if (File.Exists(path) && File.ReadAllText(path).Trim() != "")
                        return File.ReadAllText(path).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// 第一块在用网卡的MAC地址，形如 00:1A:2B:3C:4D:5E
        /// </summary>
        public static string GetMacAddress()
        {
            NetworkInterface nic = UpInterfaces().FirstOrDefault(n => n.GetPhysicalAddress().GetAddressBytes().Length == 6);
            return nic == null ? "" : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// CPU序列号（Win32_Processor.ProcessorId：CPUID 1 的 EDX、EAX）
        /// </summary>
        public static string GetCpuSerialNumber()
        {
            if (IsWindows)
                return Wmi("Win32_Processor", "ProcessorId");
            string[] lines = File.ReadAllLines("/proc/cpuinfo");
            Func<string, string> value = key => lines.Where(l => l.Split(':')[0].Trim() == key)
                .Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
            if (value("Serial") != null)
                return value("Serial");
            int family = int.Parse(value("cpu family")), model = int.Parse(value("model")), stepping = int.Parse(value("stepping"));
            int eax = stepping | (model & 0xF) << 4 | Math.Min(family, 0xF) << 8 | (model >> 4) << 16 | Math.Max(family - 0xF, 0) << 20;
            string[] edxFlags = "fpu vme de pse tsc msr pae mce cx8 apic - sep mtrr pge mca cmov pat pse36 pn clflush - dts acpi mmx fxsr sse sse2 ss ht tm ia64 pbe".Split(' ');
            string[] flags = value("flags").Split(' ');
            uint edx = 0;
            for (int i = 0; i < 32; i++)
            {
                if (flags.Contains(edxFlags[i]))
                    edx |= 1u << i;
            }
            return edx.ToString("X8") + eax.ToString("X8");
        }

        /// <summary>
        /// 第一块在用网卡的IPv4地址
        /// </summary>
        public static string GetLocalIpAddress()
        {
            return UpInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()).FirstOrDefault() ?? "";
        }

        private static NetworkInterface[] UpInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
        }

        private static string Wmi(string wmiClass, string property)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    if (mo[property] != null)
                        return mo[property].ToString().Trim();
                }
            }
            return "";
        }
    }
}
