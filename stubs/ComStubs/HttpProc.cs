// Stand-in for HttpProc.WebClient (an HTTP helper library not served): posts one file as
// multipart/form-data (part "file"), the "a=1&b=2" fields of param as parts before it.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace HttpProc
{
    public class WebClient
    {
        public WebHeaderCollection RequestHeaders { get; } = new WebHeaderCollection();

        public string UploadFile(string url, string param, string fileName)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
            foreach (string pair in (param ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + kv[0] + "\"\r\n\r\n" + (kv.Length > 1 ? kv[1] : "") + "\r\n");
            }
            write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(fileName) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] file = File.ReadAllBytes(fileName);
            body.Write(file, 0, file.Length);
            write("\r\n--" + boundary + "--\r\n");
            System.Net.WebClient client = new System.Net.WebClient();
            client.Headers.Add(RequestHeaders);
            client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
            return Encoding.UTF8.GetString(client.UploadData(url, "POST", body.ToArray()));
        }
    }
}
