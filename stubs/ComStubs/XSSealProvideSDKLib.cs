// Stand-in for the XS seal control (XSSealProvideSDKLib, COM class XSSealOperatorClass) that
// SyreRen.BrabeNix.SealApplyHelper and SealDeferHelper drive. It works for the XS seal service at
// the address XS_API_SetServiceParams gives (the server stand-in, stubs/ApiServer/XsSeal.cs): one
// form POST per call with action, appkeyid, keysn (the serial of the key in use), data, bz and
// sign (HMAC-SHA1 hex of action + keysn + data with the app secret); the service answers the text
// the call returns, "" when it refuses. Texts are Base64 of GBK XML. The seals of a business go to
// the soft token's seals/ folder as XS_<seal type>.json in place of the XS seals there (see
// stubs/SoftToken/README.md); XS_API_GetSealInfo reads them back.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using ComStubs;
using Newtonsoft.Json.Linq;

namespace XSSealProvideSDKLib
{
    public class XSSealOperatorClass
    {
        static readonly Encoding Gbk = Encoding.GetEncoding("gbk");
        string url, appKeyId, appSecret;

        static string SealDir => Path.Combine(Environment.GetEnvironmentVariable("SOFTTOKEN_DIR") ?? "", "seals");

        public void XS_API_SetServiceParams(string url, string appKeyId, string appSecret)
        {
            this.url = url;
            this.appKeyId = appKeyId;
            this.appSecret = appSecret;
        }

        /// <summary>The key's serial, holder and project and its XS seals (sealname, sealdata, sealtime); type 1 the seal platform, 2 JSGGZY read the same seals.</summary>
        public string XS_API_GetSealInfo(int type)
        {
            JObject[] seals = Directory.Exists(SealDir) ? Directory.GetFiles(SealDir, "XS_*.json").OrderBy(f => f).Select(f => JObject.Parse(File.ReadAllText(f))).ToArray() : new JObject[0];
            XElement info = new XElement("sealinfos", new XElement("serial", SoftToken.Serial),
                new XElement("username", (string)seals.FirstOrDefault()?["username"] ?? ""),
                new XElement("projectname", (string)seals.FirstOrDefault()?["projectcode"]?.FirstOrDefault() ?? ""),
                seals.Select(s => new XElement("sealinfo", new XElement("sealname", (string)s["sealname"]), new XElement("sealdata", (string)s["sealpic"]),
                    new XElement("sealtime", (string)s["validend"]))));
            return Convert.ToBase64String(Gbk.GetBytes(info.ToString(SaveOptions.DisableFormatting)));
        }

        public string XS_API_ApplyUniqueCode(string applyData) => Call("ApplyUniqueCode", applyData);
        public string XS_API_ApplyBianGeng(string applyData) => Call("ApplyBianGeng", applyData);
        public string XS_API_ApplyYanQi(string applyData) => Call("ApplyYanQi", applyData);
        public string XS_API_SearchBuBan(string applyData) => Call("SearchBuBan", applyData);
        public string XS_API_SearchTuiBan(string applyData) => Call("SearchTuiBan", applyData);
        public bool XS_API_ApplyTuiBan(string applyData, string bz) => Call("ApplyTuiBan", applyData, bz) != "";

        /// <summary>A reissue puts the business's seals on the key again.</summary>
        public bool XS_API_ApplyBuBan(string applyData, string bz) => Write(Call("ApplyBuBan", applyData, bz));

        /// <summary>applyData names the business (its XML, or requestinfo/businessid); the service hands out its seals for this key.</summary>
        public bool XS_API_WriteSealInfos(string applyData) => Write(Call("WriteSealInfos", applyData));

        string Call(string action, string data, string bz = "")
        {
            using (WebClient web = new WebClient())
            using (HMACSHA1 mac = new HMACSHA1(Encoding.UTF8.GetBytes(appSecret ?? "")))
            {
                string sign = BitConverter.ToString(mac.ComputeHash(Encoding.UTF8.GetBytes(action + SoftToken.Serial + data))).Replace("-", "");
                byte[] reply = web.UploadValues(url, new NameValueCollection { { "action", action }, { "appkeyid", appKeyId }, { "keysn", SoftToken.Serial },
                    { "data", data ?? "" }, { "bz", bz ?? "" }, { "sign", sign } });
                return Encoding.UTF8.GetString(reply);
            }
        }

        bool Write(string business)
        {
            if (business == "" || SoftToken.Serial == "") return false;
            XElement b = XElement.Parse(Gbk.GetString(Convert.FromBase64String(business)));
            Directory.CreateDirectory(SealDir);
            foreach (string old in Directory.GetFiles(SealDir, "XS_*.json")) File.Delete(old);
            foreach (XElement seal in b.Element("Seals")?.Elements("Seal") ?? Enumerable.Empty<XElement>())
                File.WriteAllText(Path.Combine(SealDir, "XS_" + (string)seal.Element("SealType") + ".json"), new JObject
                {
                    ["sealtype"] = (string)seal.Element("SealType"), ["sealname"] = (string)seal.Element("SealName"), ["sealpic"] = (string)seal.Element("SealData"),
                    ["projectcode"] = new JArray((string)b.Element("projectname")), ["validend"] = (string)seal.Element("DeadTime"),
                    ["username"] = (string)b.Element("customername"), ["businessid"] = (string)b.Element("businessid"), ["keysn"] = (string)b.Element("keysn")
                }.ToString());
            return true;
        }
    }
}
