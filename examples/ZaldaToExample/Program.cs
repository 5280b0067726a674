using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Newtonsoft.Json;

namespace ZaldaToExample
{
    /// <summary>
    /// Creates the two ActiveX classes as the page's object tags do and calls each job once; then
    /// starts the local web service and calls it as the page's script does.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            string src = Path.Combine(Path.GetTempPath(), "ZaldaToExample.txt");
            File.WriteAllText(src, "开标一览表 bid summary");

            var activeX = new ZaldaTo.CertActiveX();
            var collection = new ZaldaTo.CertificateCollectionX();
            // GetCertInfo lets the user pick among the key's certificates in the system's picker
            // (X509Certificate2UI), which Mono lacks, so it answers null here; GetSignCertInfo asks by usage.
            Show("GetCertInfo", collection.GetCertInfo() == null ? "null" : "picked");
            ZaldaTo.CertInfoModel info = collection.GetSignCertInfo();
            Show("GetSignCertInfo", info == null ? "null" : info.OrgName + " " + info.OrgCode + " " + info.CertType + " key " + info.DeviceSN + " until " + info.NotAfterSystemTime);
            Show("CertActiveX.PKCS1String", activeX.PKCS1String(Convert.ToBase64String(Encoding.UTF8.GetBytes("投标承诺"))));
            Show("ExtSealFile", collection.ExtSealFile(src, src + ".env"));
            string opened = collection.EnvOpen(Convert.ToBase64String(File.ReadAllBytes(src + ".env")));
            Show("EnvOpen", Encoding.UTF8.GetString(Convert.FromBase64String(opened)));

            // The service listens on the first of 9000-9009 that nothing listens on.
            var used = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(e => e.Port).ToList();
            int port = Enumerable.Range(9000, 10).First(p => !used.Contains(p));
            var server = new PelleTia.WebServer();
            string part = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { method = "SOF_GetSignCertInfo", param = (object)null })));
            using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
            {
                string reply = web.DownloadString("http://127.0.0.1:" + port + "/onecertx?part=" + Uri.EscapeDataString(part) + "&total=1&sort=0&callback=cb");
                Show("127.0.0.1:" + port + "/onecertx SOF_GetSignCertInfo", reply.Substring(0, Math.Min(reply.Length, 160)) + "...");
            }
            server.CloseServer();
        }

        private static void Show(string job, object result)
        {
            Console.WriteLine(job + ": " + result);
        }
    }
}
