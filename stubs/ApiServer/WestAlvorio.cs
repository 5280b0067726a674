// Stand-ins for the West and Alvorio seal services (SyreRen.TalmeRio.WestHelper,
// SyreRen.Alvorio.AlvorioSealHelper, ElvaRio.OrderApi.GetSZcxk) and KingGrid's local service
// (SyreRen.KingGrid.KingGridWebApi). The local ones work on the soft token of this process
// (SOFTTOKEN_DIR); the key's seal files are the token's files/.
// - West's seal server (setting WestSealUrl): POST api/open/seals/generatePicture {picType, name,
//   size, color} -> {code 200, data: a round seal picture, PNG Base64}; generateSingleSeal
//   {sealName, modelPicture, keySn, cert} -> {code 200, data: [{sealData: the GB/T 38540 seal of the
//   certificate, fileName, id, modelType}]}
// - West's local signing client (setting WestClientUrl): POST {function, libname, devserial,
//   filename, filecontent, optid} -> {code "0" or "1", msg, data}: ES_GetVersion, ES_SetKeyInfo,
//   ES_GetDevSerial, ES_GetUserList, ES_ExportUserCert, ES_GetSealFileNameList, ES_DeleteFile, ES_WriteFile
// - Alvorio's local seal assistant (setting AlvorioAssistantUrl): GET -> {CAType, t}; POST an
//   AlvorioSealEntity, body.qrinfo.qrcodetype CAInit, IsFileExists, DeleteFile, WriteFile
//   (ext.SealFileName, ext.SealAsnData) -> the same with ext.res "1" (done, exists) or "0"
// - Alvorio's seal service on ApiUrl: POST 3td/xd/seals/apply AlvorioSealServiceEntity -> its
//   seallist, each with sealasn, the GB/T 38540 seal of signcert (store xdseal)
// - Alvorio's Suzhou registry (setting AlvorioSzUrl): GET .../getTbdwinfo?danweiname= -> {infocnt}:
//   the orders of that customer on the business server
// - KingGrid's local service (setting KingGridLocalUrl): form posts value=<json>; GetInterface
//   {usercode} -> {type, value: a caller}; MethodCall {MethodCall: {caller, function, params}} runs
//   the function in KingGrid's runner (native stand-in KGRunLibTool) -> its {"value": ...}
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.X509;
using static ApiServer.Program;
using static ApiServer.Store;

namespace ApiServer;
public static class WestAlvorio
{
    static string libname;
    static readonly HashSet<string> callers = new HashSet<string>();

    [DllImport("KGRunLibTool", CallingConvention = CallingConvention.Cdecl)]
    static extern int KG_RunFunction(byte[] progId, byte[] funcName, byte[] paramJson, byte[] res, ref int resLen);

    static string Token(string name)
    {
        string dir = Environment.GetEnvironmentVariable("SOFTTOKEN_DIR");
        if (E(dir) || !File.Exists(Path.Combine(dir, "serial.txt"))) throw new ApiError("500", "未检测到USB Key");
        Directory.CreateDirectory(Path.Combine(dir, "files"));
        return Path.Combine(dir, name);
    }

    static string Serial => File.ReadAllText(Token("serial.txt")).Trim();

    static JObject Json(Req r) => JObject.Parse(Encoding.UTF8.GetString(r.Raw));

    public static void Add()
    {
        Services["/api/open/seals/generatePicture"] = (r, p) => new JObject { ["code"] = "200", ["data"] = Picture(S(Json(r), "name"), S(Json(r), "size"), S(Json(r), "color")) }.ToString();
        Services["/api/open/seals/generateSingleSeal"] = (r, p) =>
        {
            JObject q = Json(r);
            string id = NewId(), pic = S(q, "modelPicture") ?? Picture(S(q, "sealName"), null, null);
            return new JObject { ["code"] = "200", ["data"] = new JArray(new JObject { ["id"] = id, ["fileName"] = S(q, "keySn") + "_" + id + ".seal", ["modelType"] = S(q, "modelType"),
                ["sealData"] = SytaVanSeal.GmSeal(id, S(q, "sealName"), S(q, "cert"), pic, "png") }) }.ToString();
        };
        Services["/westclient/es"] = (r, p) =>
        {
            JObject q = Json(r), ret = new JObject { ["code"] = "0", ["msg"] = "" };
            try { ret["data"] = Client(q); }
            catch (ApiError e) { ret["code"] = "1"; ret["msg"] = e.Message; }
            return ret.ToString();
        };
        Services["/alvorio/"] = (r, p) =>
        {
            if (r.Raw.Length == 0) return new JObject { ["CAType"] = File.ReadAllText(Token("provider.txt")).Trim(), ["t"] = DateTimeOffset.Now.ToUnixTimeSeconds().ToString() }.ToString();
            JObject q = Json(r);
            JObject ext = (JObject)q["body"]["qrinfo"]["ext"];
            string file = Token(Path.Combine("files", Path.GetFileName(S(ext, "SealFileName") ?? "")));
            switch (S((JObject)q["body"]["qrinfo"], "qrcodetype"))
            {
                case "CAInit": ext["res"] = Serial != "" ? "1" : "0"; break;
                case "IsFileExists": ext["res"] = File.Exists(file) ? "1" : "0"; break;
                case "DeleteFile": File.Delete(file); ext["res"] = "1"; break;
                case "WriteFile": File.WriteAllText(file, S(ext, "SealAsnData") ?? ""); ext["res"] = "1"; break;
                default: throw new ApiError("404", "不支持的操作");
            }
            return q.ToString();
        };
        R("POST", "3td/xd/seals/apply", r =>
        {
            JArray seals = r.Body["seallist"] as JArray;
            if (E(S(r.Body, "signcert")) || seals == null || seals.Count == 0) throw new ApiError("500", "证书与印章不能为空");
            foreach (JObject s in seals.Children<JObject>()) s["sealasn"] = SytaVanSeal.GmSeal(S(r.Body, "signcertsn") + S(s, "sealtype"), S(s, "sealname"), S(r.Body, "signcert"), S(s, "sealimg"), "png");
            Db.Add("xdseal", "id", r.Body);
            return seals;
        });
        Services["/AlvorioSuZhouWebService/rest/infoToWangzhanaction/getTbdwinfo"] = (r, p) =>
            new JObject { ["infocnt"] = Db["order"].Count(o => S(o, "cusname") == r.Q["danweiname"]) }.ToString();

        Services["/kinggrid/GetInterface"] = (r, p) =>
        {
            string caller = Guid.NewGuid().ToString("N");
            callers.Add(caller);
            return new JObject { ["type"] = "BSTR", ["value"] = caller }.ToString();
        };
        Services["/kinggrid/MethodCall"] = (r, p) =>
        {
            string text = Encoding.UTF8.GetString(r.Raw);
            JObject call = (JObject)JObject.Parse(text.StartsWith("value=") ? text.Substring(6) : text)["MethodCall"];
            if (!callers.Contains(S(call, "caller") ?? "")) throw new ApiError("401", "caller无效");
            byte[] res = new byte[1 << 20];
            int len = res.Length;
            byte[] Z(string s) => Encoding.UTF8.GetBytes(s + "\0");
            if (KG_RunFunction(Z("KG_WEBPUBREGISTE.KG_WebPubRegisteCtrl.1"), Z(S(call, "function")), Z(call["params"]?.ToString() ?? "[]"), res, ref len) != 0)
                throw new ApiError("500", "KG_RunFunction: " + S(call, "function"));
            return Encoding.UTF8.GetString(res, 0, len);
        };
    }

    static string Client(JObject q)
    {
        string function = S(q, "function");
        if (function == "ES_GetVersion") return "1.0.0.1";
        string files = Token("files");
        if (function.StartsWith("ES_") && !E(S(q, "devserial")) && S(q, "devserial") != Serial) throw new ApiError("500", "设备不存在：" + S(q, "devserial"));
        X509Certificate cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Token("sign_cert.pem")));
        string container = File.ReadAllText(Token("container.txt")).Trim();
        switch (function)
        {
            case "ES_SetKeyInfo":
                if (E(S(q, "libname"))) throw new ApiError("500", "密钥接口库不能为空");
                libname = S(q, "libname");
                return libname;
            case "ES_GetDevSerial": return Serial;
            case "ES_GetUserList": return new JArray(new JObject { ["optid"] = container, ["username"] = cert.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN).FirstOrDefault() }).ToString();
            case "ES_ExportUserCert":
                if (S(q, "optid") != container) throw new ApiError("500", "用户不存在：" + S(q, "optid"));
                return Convert.ToBase64String(cert.GetEncoded());
            case "ES_GetSealFileNameList": return string.Join(",", Directory.GetFiles(files).Select(Path.GetFileName).OrderBy(f => f));
            case "ES_DeleteFile":
                if (!File.Exists(Path.Combine(files, Path.GetFileName(S(q, "filename"))))) throw new ApiError("500", "文件不存在：" + S(q, "filename"));
                File.Delete(Path.Combine(files, Path.GetFileName(S(q, "filename"))));
                return "";
            case "ES_WriteFile":
                File.WriteAllText(Path.Combine(files, Path.GetFileName(S(q, "filename"))), S(q, "filecontent") ?? "");
                return "";
        }
        throw new ApiError("500", "不支持的函数：" + function);
    }

    /// <summary>A round seal with the name, PNG in Base64; size in pixels (default 151), color by name or #RRGGBB (default red).</summary>
    static string Picture(string name, string size, string color)
    {
        int px = int.TryParse(size, out int s) && s >= 60 && s <= 600 ? s : 151;
        Color c = E(color) ? Color.Red : color.StartsWith("#") ? ColorTranslator.FromHtml(color) : Color.FromName(color);
        using (Bitmap bitmap = new Bitmap(px, px))
        using (Graphics g = Graphics.FromImage(bitmap))
        using (MemoryStream ms = new MemoryStream())
        {
            g.Clear(Color.Transparent);
            g.DrawEllipse(new Pen(c, px / 30f), px / 30f, px / 30f, px - px / 15f, px - px / 15f);
            g.DrawString("★", new Font(FontFamily.GenericSansSerif, px / 4.2f), new SolidBrush(c), px * 0.3f, px * 0.29f);
            g.DrawString(name ?? "", new Font(FontFamily.GenericSansSerif, px / 17f), new SolidBrush(c), new RectangleF(px * 0.13f, px * 0.66f, px * 0.74f, px * 0.2f),
                new StringFormat { Alignment = StringAlignment.Center });
            bitmap.Save(ms, ImageFormat.Png);
            return Convert.ToBase64String(ms.ToArray());
        }
    }
}
