// Stand-in for the business server that the client part 007 (ElvaRio) calls: a small HTTP/1.1
// server on 127.0.0.1:<port> that keeps one JSON store per resource (seeded from seed/) and answers
// every call with HTTP 200 and {code, msg, data, total}; the outside services it also plays answer in
// their own shape (Services, by path prefix). Usage: mono ApiServer.exe <port> [dataDir]
// (TcpListener, not HttpListener: Mono's HttpListener answers 411 to the bodiless POSTs that Mono's
// HttpWebRequest sends for the client's empty-body calls.)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace ApiServer;
/// <summary>A reply with a code other than "200".</summary>
public class ApiError : Exception
{
    public string Code;
    public ApiError(string code, string msg) : base(msg) { Code = code; }
}

/// <summary>A list page: the rows asked for and the count of all matching rows.</summary>
public class Page
{
    public JArray List;
    public int Total;
}

/// <summary>One call: path values, query, JSON body and the user of the token.</summary>
public class Req
{
    public NameValueCollection Headers = new NameValueCollection();
    public byte[] Raw;
    public string BaseUrl;
    public Dictionary<string, string> P = new Dictionary<string, string>();
    public NameValueCollection Q;
    public JObject Body = new JObject();
    public JObject User;

    /// <summary>Path value, else query value, else body field (names ignore case).</summary>
    public string V(string k)
    {
        string v;
        if (P.TryGetValue(k, out v)) return v;
        return Q[k] ?? Store.S(Body, k);
    }
}

/// <summary>One JSON array per resource, in dataDir/name.json; first read from seed/name.json.</summary>
public class Store
{
    readonly string dir, seed;
    readonly Dictionary<string, JArray> sets = new Dictionary<string, JArray>();
    static int seq;

    public Store(string dir, string seed) { this.dir = dir; this.seed = seed; }

    public static string S(JObject o, string k)
    {
        JToken t = o?.GetValue(k, StringComparison.OrdinalIgnoreCase);
        return t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.Object || t.Type == JTokenType.Array ? t.ToString() : (string)t;
    }

    public static string Now(int minutes = 0) => DateTime.Now.AddMinutes(minutes).ToString("yyyy-MM-dd HH:mm:ss");

    public static bool E(string s) => string.IsNullOrEmpty(s);

    public static string NewId() => DateTime.Now.ToString("yyyyMMddHHmmss") + (++seq).ToString("D4");

    public IEnumerable<JObject> this[string name]
    {
        get => All(name).Children<JObject>();
    }

    JArray All(string name)
    {
        JArray a;
        if (!sets.TryGetValue(name, out a))
        {
            string f = Path.Combine(dir, name + ".json"), s = Path.Combine(seed, name + ".json");
            a = File.Exists(f) ? JArray.Parse(File.ReadAllText(f)) : File.Exists(s) ? JArray.Parse(File.ReadAllText(s)) : new JArray();
            sets[name] = a;
        }
        return a;
    }

    public void Save(string name) { File.WriteAllText(Path.Combine(dir, name + ".json"), All(name).ToString()); }

    public IEnumerable<JObject> By(string name, string key, string val) => this[name].Where(o => S(o, key) == val);

    public JObject Find(string name, string key, string val)
    {
        return E(val) ? null : this[name].FirstOrDefault(o => S(o, key) == val);
    }

    public JObject Get(string name, string key, string val, string what)
    {
        JObject o = Find(name, key, val);
        if (o == null) throw new ApiError("404", what + "不存在：" + val);
        return o;
    }

    public JObject Add(string name, string key, JObject o)
    {
        if (E(S(o, key))) o[key] = NewId();
        if (S(o, "createTime") == null) o["createTime"] = Now();
        All(name).Add(o);
        Save(name);
        return o;
    }

    /// <summary>Copies the non-null fields of o onto the stored record with the same key.</summary>
    public JObject Merge(string name, string key, JObject o, string what)
    {
        JObject old = Get(name, key, S(o, key), what);
        foreach (JProperty p in o.Properties().Where(p => p.Value.Type != JTokenType.Null).ToList())
        {
            JProperty had = old.Properties().FirstOrDefault(q => string.Equals(q.Name, p.Name, StringComparison.OrdinalIgnoreCase));
            old[had?.Name ?? p.Name] = p.Value;
        }
        Save(name);
        return old;
    }

    public JObject Upsert(string name, string key, JObject o, string what)
    {
        return Find(name, key, S(o, key)) != null ? Merge(name, key, o, what) : Add(name, key, o);
    }

    public void Remove(string name, JObject o) { o.Remove(); Save(name); }
}

public static class Program
{
    public static Store Db;
    public static string Dir, DataDir;
    static readonly List<Tuple<string, string[], bool, Func<Req, object>>> routes = new List<Tuple<string, string[], bool, Func<Req, object>>>();
    /// <summary>Services answering in their own shape, by path prefix: the reply text to a call.</summary>
    public static readonly Dictionary<string, Func<Req, string, string>> Services = new Dictionary<string, Func<Req, string, string>>();

    /// <summary>Adds a route: methods like "GET" or "POST|PUT", path with {name} parts after /dev-api.</summary>
    public static void R(string methods, string path, Func<Req, object> h, bool anonymous = false)
    {
        routes.Add(Tuple.Create(methods, path.Split('/'), anonymous, h));
    }

    public static void Log(string s)
    {
        s = DateTime.Now.ToString("HH:mm:ss ") + s;
        lock (routes)
        {
            Console.WriteLine(s);
            File.AppendAllText(Path.Combine(DataDir, "server.log"), s + Environment.NewLine);
        }
    }

    public static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: ApiServer.exe <port> [dataDir]"); return 2; }
        Dir = AppDomain.CurrentDomain.BaseDirectory;
        DataDir = args.Length > 1 ? args[1] : Path.Combine(Dir, "data");
        Directory.CreateDirectory(DataDir);
        Db = new Store(DataDir, Path.Combine(Dir, "seed"));
        Routes.Add();
        KingGridLicence.Add();
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Log("listening on http://127.0.0.1:" + args[0] + "/, data in " + DataDir);
        while (true)
        {
            TcpClient c = listener.AcceptTcpClient();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { using (c) Serve(c.GetStream()); }
                catch (Exception e) { Log(e.ToString()); }
            });
        }
    }

    /// <summary>Reads one request (Content-Length or chunked body), answers it and closes the connection.</summary>
    static void Serve(NetworkStream ns)
    {
        ns.ReadTimeout = 30000;
        MemoryStream head = new MemoryStream();
        while (head.Length < 4 || Encoding.ASCII.GetString(head.GetBuffer(), (int)head.Length - 4, 4) != "\r\n\r\n")
        {
            int ch = ns.ReadByte();
            if (ch < 0) return;
            head.WriteByte((byte)ch);
        }
        string[] lines = Encoding.UTF8.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        string[] first = lines[0].Split(' ');
        Req r = new Req();
        foreach (string l in lines.Skip(1)) r.Headers.Add(l.Substring(0, l.IndexOf(':')).Trim(), l.Substring(l.IndexOf(':') + 1).Trim());
        if ((r.Headers["Expect"] ?? "").ToLowerInvariant() == "100-continue") Write(ns, "HTTP/1.1 100 Continue\r\n\r\n", null);
        MemoryStream body = new MemoryStream();
        if ((r.Headers["Transfer-Encoding"] ?? "").ToLowerInvariant().Contains("chunked"))
            for (int n; (n = Convert.ToInt32(ReadLine(ns).Split(';')[0], 16)) > 0; ReadLine(ns)) Copy(ns, body, n);
        else Copy(ns, body, int.Parse(r.Headers["Content-Length"] ?? "0"));
        r.Raw = body.ToArray();
        string target = first[1], query = target.Contains("?") ? target.Substring(target.IndexOf('?')) : "";
        r.Q = HttpUtility.ParseQueryString(query, Encoding.UTF8);
        r.BaseUrl = "http://" + r.Headers["Host"];
        string path = Regex.Replace(target.Substring(0, target.Length - query.Length), "/{2,}", "/");
        string method = first[0].ToUpperInvariant();
        if (method == "GET" && path.StartsWith("/files/"))
        {
            SendFile(ns, Uri.UnescapeDataString(path));
            return;
        }
        if (path.StartsWith("/cloudseal")) { Send(ns, 200, "application/json;charset=utf-8", CloudSeal.Answer(r, path)); return; }
        string service = Services.Keys.FirstOrDefault(k => path.StartsWith(k, StringComparison.OrdinalIgnoreCase));
        if (service != null)
        {
            string text = null;
            try { lock (routes) text = Services[service](r, path); }
            catch (Exception e) { Log(e is ApiError ? e.Message : e.ToString()); }
            Log(method + " " + path + " -> " + (text == null ? "500" : "200"));
            Send(ns, text == null ? 500 : 200, "application/json;charset=utf-8", Encoding.UTF8.GetBytes(text ?? "error"));
            return;
        }
        JObject ret;
        lock (routes) ret = Handle(r, method, path.StartsWith("/dev-api/") ? path.Substring(8) : path);
        Log(method + " " + path + query + " -> " + ret["code"]);
        Send(ns, 200, "application/json;charset=utf-8", Encoding.UTF8.GetBytes(ret.ToString(Newtonsoft.Json.Formatting.None)));
    }

    static string ReadLine(Stream s)
    {
        StringBuilder sb = new StringBuilder();
        for (int ch; (ch = s.ReadByte()) >= 0 && ch != '\n';) if (ch != '\r') sb.Append((char)ch);
        return sb.ToString();
    }

    static void Copy(Stream from, Stream to, int n)
    {
        byte[] buf = new byte[8192];
        for (int got; n > 0 && (got = from.Read(buf, 0, Math.Min(n, buf.Length))) > 0; n -= got) to.Write(buf, 0, got);
    }

    static JObject Handle(Req r, string method, string path)
    {
        JObject ret = new JObject();
        try
        {
            string text = Encoding.UTF8.GetString(r.Raw).Trim();
            if (text.StartsWith("{")) r.Body = JObject.Parse(text);
            string[] seg = path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var route = routes.FirstOrDefault(t => t.Item1.Split('|').Contains(method) && Match(t.Item2, seg, r.P));
            if (route == null) throw new ApiError("404", "接口不存在：" + method + " " + path);
            if (!route.Item3) r.User = Auth(r.Headers["Authorization"]);
            object data = route.Item4(r);
            ret["code"] = "200";
            ret["msg"] = "操作成功";
            Page page = data as Page;
            ret["data"] = page != null ? page.List : data == null ? null : JToken.FromObject(data);
            ret["total"] = page != null ? page.Total : data is JArray ? ((JArray)data).Count : 0;
        }
        catch (ApiError e)
        {
            ret["code"] = e.Code;
            ret["msg"] = e.Message;
        }
        catch (Exception e)
        {
            Log(e.ToString());
            ret["code"] = "500";
            ret["msg"] = e.Message;
        }
        return ret;
    }

    static bool Match(string[] pattern, string[] seg, Dictionary<string, string> p)
    {
        p.Clear();
        if (pattern.Length != seg.Length) return false;
        for (int i = 0; i < seg.Length; i++)
        {
            if (pattern[i].StartsWith("{")) p[pattern[i].Trim('{', '}')] = seg[i];
            else if (!string.Equals(pattern[i], seg[i], StringComparison.OrdinalIgnoreCase)) return false;
        }
        return true;
    }

    static JObject Auth(string header)
    {
        string token = header != null && header.StartsWith("Bearer ") ? header.Substring(7).Trim() : "";
        JObject t = Db.Find("token", "token", token);
        if (t == null || string.CompareOrdinal(Store.S(t, "expireTime"), Store.Now()) < 0)
            throw new ApiError("401", "登录状态已过期，请重新登录");
        return Db.Get("user", "UserId", Store.S(t, "UserId"), "用户");
    }

    /// <summary>Stored files: uploads in dataDir/files, seeded files in seed/files.</summary>
    static void SendFile(Stream ns, string path)
    {
        string f = Path.Combine(DataDir, path.TrimStart('/')), s = Path.Combine(Dir, "seed", path.TrimStart('/'));
        f = File.Exists(f) ? f : s;
        if (path.Contains("..") || !File.Exists(f)) Send(ns, 404, "text/plain", Encoding.ASCII.GetBytes("Not Found"));
        else Send(ns, 200, MimeMapping.GetMimeMapping(f), File.ReadAllBytes(f));
    }

    static void Send(Stream ns, int status, string type, byte[] b)
    {
        Write(ns, "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 500 ? " Internal Server Error" : " Not Found") + "\r\nContent-Type: " + type + "\r\nContent-Length: " + b.Length + "\r\nConnection: close\r\n\r\n", b);
    }

    static void Write(Stream ns, string head, byte[] b)
    {
        byte[] h = Encoding.ASCII.GetBytes(head);
        ns.Write(h, 0, h.Length);
        if (b != null) ns.Write(b, 0, b.Length);
        ns.Flush();
    }
}
