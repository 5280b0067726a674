using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace AlriRo
{
    /// <summary>
    /// Matches the keys listed in the key settings file (torneza.json: a list of InfoKeyModel)
    /// against the USB devices present, by VID and PID.
    /// </summary>
    internal class USBHelper
    {
        /// <summary>
        /// The first listed key whose VID/PID is plugged in, or null.
        /// </summary>
        public static InfoKeyModel GetKeyEntity(string cfgPath)
        {
            var devices = GetUsbDevices();
            return ReadKeys(cfgPath).FirstOrDefault(k => devices.Any(d => IsKey(k, d)));
        }

        /// <summary>
        /// How many plugged-in devices are listed keys.
        /// </summary>
        public static int GetKeyNum(string cfgPath)
        {
            var keys = ReadKeys(cfgPath);
            return GetUsbDevices().Count(d => keys.Any(k => IsKey(k, d)));
        }

        private static List<InfoKeyModel> ReadKeys(string cfgPath)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Deserialize<List<InfoKeyModel>>(File.ReadAllText(cfgPath)) ?? new List<InfoKeyModel>();
        }

        private static IList<MitaVo.CAEntity> GetUsbDevices()
        {
            var ret = SyreRen.USB.USBHelper.GetAllUsbDevices();
            return ret.code == "200" ? ret.data : new List<MitaVo.CAEntity>();
        }

        private static bool IsKey(InfoKeyModel key, MitaVo.CAEntity device)
        {
            return string.Equals(key.vid, device.vid, StringComparison.OrdinalIgnoreCase)
                && string.Equals(key.pid, device.pid, StringComparison.OrdinalIgnoreCase);
        }
    }
}
