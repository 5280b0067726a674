using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs the business server's stand-in (stubs/ApiServer) under mono on the port of ApiUrl with a fresh
    /// data folder for the tests of the "ApiServer" collection, and stops it after them.
    /// </summary>
    public class ApiServerFixture : IDisposable
    {
        readonly Process server;
        public string Url { get; }
        public string DataDir { get; }

        public ApiServerFixture()
        {
            Url = SyreRen.Common.ConfigHelper.GetConfigValue("ApiUrl");
            int port = new Uri(Url).Port;
            DataDir = Path.Combine(Path.GetTempPath(), "apiserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string exe = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "stubs", "ApiServer", "bin", Path.GetFileName(bin), "ApiServer.exe"));
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + DataDir + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            server.OutputDataReceived += (s, e) => { };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            for (int i = 0; !Answers(); i++)
            {
                if (i == 100 || server.HasExited)
                {
                    Dispose();
                    throw new InvalidOperationException("The stand-in did not start: mono " + exe + " " + port);
                }
                System.Threading.Thread.Sleep(200);
            }
        }

        bool Answers()
        {
            try
            {
                using (WebClient web = new WebClient())
                    return web.DownloadString(Url + "/dev-api/system/dict/data/type/pelbevo_need_fp").Contains("\"code\":\"200\"");
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>The last SMS code the stand-in sent to tel (it writes them to its log).</summary>
        public string SmsCode(string tel)
        {
            return Regex.Matches(File.ReadAllText(Path.Combine(DataDir, "server.log")), "SMS to " + tel + " \\(\\w+\\): (\\d+)")
                .Cast<Match>().Select(m => m.Groups[1].Value).LastOrDefault();
        }

        /// <summary>Confirms the payment behind the text order/pay or pay/v2 returned (the payment provider's notice).</summary>
        public string ConfirmPayment(string payText)
        {
            using (WebClient web = new WebClient())
                return web.UploadString(payText, "POST", "");
        }

        public void Dispose()
        {
            if (!server.HasExited) server.Kill();
            server.WaitForExit();
            Directory.Delete(DataDir, true);
        }
    }

    [CollectionDefinition("ApiServer")]
    public class ApiServerCollection : ICollectionFixture<ApiServerFixture> { }
}
