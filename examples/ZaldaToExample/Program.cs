using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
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
            // GetSignCertInfo asks by usage; GetCertInfo lets the user pick among the key's certificates
            // in the certificate picker, where a timer plays the user and picks the signing certificate.
            ZaldaTo.CertInfoModel info = collection.GetSignCertInfo();
            Show("GetSignCertInfo", info == null ? "null" : info.OrgName + " " + info.OrgCode + " " + info.CertType + " key " + info.DeviceSN + " until " + info.NotAfterSystemTime);
            using (Timer user = new Timer { Interval = 300 })
            {
                user.Tick += (s, e) => Pick(info.SerialNumber);
                user.Start();
                ZaldaTo.CertInfoModel picked = collection.GetCertInfo();
                Show("GetCertInfo", picked == null ? "null" : picked.OrgName + " serial " + picked.SerialNumber + " (" + picked.Subject + ")");
            }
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

        /// <summary>Selects the row of the certificate with serial in the open picker and clicks OK.</summary>
        private static void Pick(string serial)
        {
            foreach (Form picker in Application.OpenForms.Cast<Form>().Where(f => f.Text == "选择证书").ToList())
            {
                ListView list = picker.Controls.OfType<ListView>().First();
                foreach (ListViewItem row in list.Items) row.Selected = row.SubItems[2].Text == serial;
                ((Button)picker.AcceptButton).PerformClick();
            }
        }

        private static void Show(string job, object result)
        {
            Console.WriteLine(job + ": " + result);
        }
    }
}
