// Stand-in for the XS seal service that the XS seal control (stubs/ComStubs/XSSealProvideSDKLib.cs)
// calls at the setting XsSealUrl (.../xsexternalservice/tools/XS_API_AddNewBussiness.ashx): a form
// POST of action, appkeyid, keysn (the key in use), data, bz and sign (HMAC-SHA1 hex of action +
// keysn + data with the app's secret, store xsapp). Businesses (store xsbusiness) carry the fields of
// SyreRen.BrabeNix.XS_API_Business; texts are Base64 of GBK XML; a refusal answers "" (reason logged).
//   ApplyUniqueCode / ApplyBianGeng / ApplyYanQi  requestinfo -> a new business (type 1 / 2 / 3) of
//     the key with the seals of sealdata ("type-name,Base64|..."; a renewal keeps those of the key's
//     newest business of the project), valid validtime ("12月", "1年") from now, for a renewal from
//     the end of the old one -> <business>
//   SearchBuBan / SearchTuiBan  requestinfo projectname, customername (, keysn) -> <businesslist>
//   ApplyBuBan  <businesslist> with the business and its seals (each part may carry its XML declaration) -> the reissued business (type 8)
//     now of the key in use;  ApplyTuiBan -> the business withdrawn (istuiban 1)
//   WriteSealInfos  a business of this key (its XML or requestinfo/businessid) -> the business
// and the XS invoice service at the setting XsFpUrl (.../XS_API_Invoice.ashx): a JSON POST of the
// invoice request (MitaVo.YwFpEntity: fpqqlsh, businessid, gmf*, jshj) -> {status ("200" issued),
// msg, data {FPQQLSH, FP_DM, FP_HM, PDF_URL}}; the invoice PDF is kept under /files/xsfp/.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using static ApiServer.Program;
using static ApiServer.Store;

namespace ApiServer;
public static class XsSeal
{
    static readonly Encoding Gbk = Encoding.GetEncoding("gbk");
    static readonly string[] Fields = { "projectname", "businessid", "customername", "successtime", "bs_deadtime", "deadtime", "businesstype", "validtime", "fee",
        "customertype", "keysn", "typeofpeople", "contactor", "contactornum", "remark", "licensecode" };

    public static void Add()
    {
        Services["/xsexternalservice/tools/XS_API_AddNewBussiness.ashx"] = (r, path) =>
        {
            try { return Call(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(r.Raw))); }
            catch (ApiError e) { Log("xs: " + e.Message); return ""; }
        };
        Services["/xsexternalservice/tools/XS_API_Invoice.ashx"] = (r, path) => Invoice(r);
    }

    static string Call(NameValueCollection f)
    {
        string action = f["action"], keysn = f["keysn"] ?? "", data = f["data"] ?? "";
        JObject app = Db.Find("xsapp", "appkeyid", f["appkeyid"]);
        using (HMACSHA1 mac = new HMACSHA1(Encoding.UTF8.GetBytes(S(app, "appsecret") ?? "")))
            if (app == null || BitConverter.ToString(mac.ComputeHash(Encoding.UTF8.GetBytes(action + keysn + data))).Replace("-", "") != f["sign"])
                throw new ApiError("403", "应用认证失败");
        XElement x = XElement.Parse(Regex.Replace(Gbk.GetString(Convert.FromBase64String(data)), @"<\?xml[^>]*\?>", ""));
        string T(string name) => (string)x.Element(name) ?? "";
        switch (action)
        {
            case "ApplyUniqueCode": return Out(New(x, keysn, "1", null));
            case "ApplyBianGeng": return Out(New(x, keysn, "2", null));
            case "ApplyYanQi":
                JObject old = Db["xsbusiness"].Where(b => S(b, "keysn") == (T("keysn") == "" ? keysn : T("keysn")) && S(b, "projectname") == T("projectname") && S(b, "istuiban") != "1")
                    .OrderBy(b => S(b, "createTime")).LastOrDefault() ?? throw new ApiError("404", "该密钥没有此项目的签章：" + T("projectname"));
                return Out(New(x, keysn, "3", old));
            case "SearchBuBan":
            case "SearchTuiBan":
                var found = Db["xsbusiness"].Where(b => S(b, "projectname") == T("projectname") && S(b, "customername") == T("customername") && S(b, "istuiban") != "1"
                    && (action == "SearchBuBan" || S(b, "keysn") == T("keysn"))).ToList();
                return found.Count == 0 ? "" : Encode(new XElement("businesslist", found.Select(Xml)));
            case "ApplyBuBan":
            case "ApplyTuiBan":
                XElement req = x.Element("business");
                JObject bus = Db.Get("xsbusiness", "businessid", (string)req?.Element("businessid"), "办件");
                if (S(bus, "istuiban") == "1") throw new ApiError("500", "办件已退办");
                if (action == "ApplyTuiBan") bus["istuiban"] = "1";
                else
                {
                    if (E(keysn)) throw new ApiError("500", "未检测到密钥");
                    bus["Seals"] = new JArray(req.Element("Seals")?.Elements("Seal").Select(s => new JObject { ["SealName"] = (string)s.Element("SealName"),
                        ["SealType"] = (string)s.Element("SealType"), ["DeadTime"] = (string)s.Element("DeadTime") ?? S(bus, "deadtime"), ["SealData"] = (string)s.Element("SealData") }));
                    bus["businesstype"] = "8";
                    bus["keysn"] = keysn;
                }
                bus["remark"] = Gbk.GetString(Convert.FromBase64String(f["bz"] ?? ""));
                Db.Save("xsbusiness");
                return Out(bus);
            case "WriteSealInfos":
                JObject w = Db.Get("xsbusiness", "businessid", T("businessid"), "办件");
                if (S(w, "keysn") != keysn || S(w, "istuiban") == "1") throw new ApiError("403", "办件不可写入此密钥：" + keysn);
                return Out(w);
        }
        throw new ApiError("404", "不支持的操作：" + action);
    }

    static JObject New(XElement x, string keysn, string type, JObject old)
    {
        string T(string name) => (string)x.Element(name) ?? "";
        Match m = Regex.Match(T("validtime"), @"^(\d+)(年|月)$");
        if (!m.Success) throw new ApiError("500", "有效期无效：" + T("validtime"));
        keysn = T("keysn") == "" ? keysn : T("keysn");
        if (E(keysn) || E(T("projectname")) || E(T("customername"))) throw new ApiError("500", "密钥、项目与单位不能为空");
        DateTime from = old == null || DateTime.Parse(S(old, "deadtime")) < DateTime.Now ? DateTime.Now : DateTime.Parse(S(old, "deadtime"));
        string dead = from.AddMonths(int.Parse(m.Groups[1].Value) * (m.Groups[2].Value == "年" ? 12 : 1)).ToString("yyyy-MM-dd HH:mm:ss");
        JArray seals = old != null ? (JArray)old["Seals"].DeepClone() : new JArray(T("sealdata").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(s =>
            new JObject { ["SealName"] = s.Split(',')[0], ["SealType"] = s.Split('-')[0], ["SealData"] = s.Substring(s.IndexOf(',') + 1) }));
        if (seals.Count == 0) throw new ApiError("500", "没有印章数据");
        foreach (JObject s in seals) s["DeadTime"] = dead;
        return Db.Add("xsbusiness", "businessid", new JObject
        {
            ["projectname"] = T("projectname"), ["businessid"] = null, ["customername"] = T("customername"), ["successtime"] = Now(), ["bs_deadtime"] = dead,
            ["deadtime"] = dead, ["businesstype"] = type, ["validtime"] = T("validtime"), ["fee"] = T("receivables"), ["customertype"] = T("customerType"), ["keysn"] = keysn,
            ["typeofpeople"] = T("typesOfPersonnel"), ["contactor"] = T("contactor"), ["contactornum"] = T("contactorNum"), ["remark"] = T("remark"),
            ["licensecode"] = T("paperNum1"), ["Seals"] = seals, ["istuiban"] = "0"
        });
    }

    static XElement Xml(JObject b) => new XElement("business", Fields.Select(f => new XElement(f, S(b, f) ?? "")),
        new XElement("Seals", ((JArray)b["Seals"]).Select(s => new XElement("Seal", new[] { "SealName", "SealType", "DeadTime", "SealData" }.Select(f => new XElement(f, S((JObject)s, f)))))),
        new XElement("istuiban", S(b, "istuiban")));

    static string Encode(XElement x) => Convert.ToBase64String(Gbk.GetBytes(x.ToString(SaveOptions.DisableFormatting)));

    static string Out(JObject b) => Encode(Xml(b));

    static string Invoice(Req r)
    {
        JObject fp = JObject.Parse(Encoding.UTF8.GetString(r.Raw)), ret = new JObject { ["status"] = "200", ["msg"] = "开票成功" };
        try
        {
            string lsh = S(fp, "fpqqlsh");
            JObject bus = Db.Get("xsbusiness", "businessid", S(fp, "businessid") ?? S(fp, "result"), "办件");
            if (!decimal.TryParse(S(fp, "jshj"), out decimal amount) || amount <= 0) throw new ApiError("500", "开票金额无效：" + S(fp, "jshj"));
            if (E(lsh) || E(S(fp, "gmfMc")) || E(S(fp, "gmfNssbh"))) throw new ApiError("500", "请求流水号与购买方不能为空");
            JObject inv = Db.Find("xsfp", "FPQQLSH", lsh);
            if (inv == null)
            {
                inv = Db.Add("xsfp", "FPQQLSH", new JObject { ["FPQQLSH"] = lsh, ["FP_DM"] = DateTime.Now.ToString("yyyyMMdd") + "0320", ["FP_HM"] = (Db["xsfp"].Count() + 1).ToString("D8"),
                    ["PDF_URL"] = r.BaseUrl + "/files/xsfp/" + lsh + ".pdf", ["businessid"] = S(bus, "businessid"), ["JSHJ"] = amount.ToString("0.00") });
                Directory.CreateDirectory(Path.Combine(DataDir, "files", "xsfp"));
                Pdf(Path.Combine(DataDir, "files", "xsfp", lsh + ".pdf"), "Invoice code " + S(inv, "FP_DM"), "Invoice number " + S(inv, "FP_HM"),
                    "Buyer tax number " + S(fp, "gmfNssbh"), "Amount " + S(inv, "JSHJ"), "Business " + S(bus, "businessid"), "Issued " + Now());
            }
            ret["data"] = new JObject { ["FPQQLSH"] = lsh, ["FP_DM"] = inv["FP_DM"], ["FP_HM"] = inv["FP_HM"], ["PDF_URL"] = inv["PDF_URL"] };
        }
        catch (ApiError e)
        {
            ret["status"] = e.Code;
            ret["msg"] = e.Message;
        }
        return ret.ToString(Newtonsoft.Json.Formatting.None);
    }

    /// <summary>A one-page PDF with the lines (ASCII) in Helvetica.</summary>
    static void Pdf(string file, params string[] lines)
    {
        string text = "BT /F1 12 Tf 50 780 Td 18 TL " + string.Concat(lines.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") ' ")) + "ET";
        string[] objs = { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
            "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
        StringBuilder pdf = new StringBuilder("%PDF-1.4\n"), xref = new StringBuilder("xref\n0 " + (objs.Length + 1) + "\n0000000000 65535 f \n");
        for (int i = 0; i < objs.Length; i++)
        {
            xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
            pdf.Append(i + 1 + " 0 obj\n" + objs[i] + "\nendobj\n");
        }
        File.WriteAllText(file, pdf + xref.ToString() + "trailer\n<< /Size " + (objs.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + pdf.Length + "\n%%EOF\n", Encoding.ASCII);
    }
}
