// Stand-in for the business server: the route table. Each answer is computed from the stores
// (see Program.cs) and what the call sent; field names are those of the MitaVo entities.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static ApiServer.Program;
using static ApiServer.Store;

namespace ApiServer;
public static class Routes
{
    static readonly Random rnd = new Random();
    static readonly string[] paid = { "4", "5", "7", "9", "10" };

    static string Uid(Req r) => S(r.User, "UserId");

    static JArray Arr(IEnumerable<JObject> rows) => new JArray(rows);

    static JObject Obj(params object[] kv)
    {
        JObject o = new JObject();
        for (int i = 0; i < kv.Length; i += 2) o[(string)kv[i]] = kv[i + 1] == null ? null : JToken.FromObject(kv[i + 1]);
        return o;
    }

    /// <summary>
    /// Keeps the rows whose fields match the call's values. spec: "key" (equal), "key~" (contains),
    /// "key=field" (value of key compared with field); empty values are not filters. stime/etime
    /// bound timeField (timelx 2: payTime, 3: finishTime).
    /// </summary>
    static IEnumerable<JObject> Filter(IEnumerable<JObject> rows, Req r, string spec, string timeField = "createTime")
    {
        foreach (string f in spec.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            bool like = f.EndsWith("~");
            string[] kf = f.TrimEnd('~').Split('=');
            string v = r.V(kf[0]), field = kf[kf.Length - 1];
            if (!E(v)) rows = rows.Where(o => like ? (S(o, field) ?? "").Contains(v) : S(o, field) == v);
        }
        timeField = r.V("timelx") == "2" ? "payTime" : r.V("timelx") == "3" ? "finishTime" : timeField;
        string st = r.Q["stime"], et = r.Q["etime"];
        if (!E(st)) rows = rows.Where(o => string.CompareOrdinal(S(o, timeField) ?? "", st) >= 0);
        if (!E(et)) rows = rows.Where(o => string.CompareOrdinal(S(o, timeField) ?? "", et.Length == 10 ? et + " 23:59:59" : et) <= 0);
        return rows;
    }

    /// <summary>Newest first; the page pageNum (from 1) of pageSize rows when pageSize is given.</summary>
    static Page Paged(IEnumerable<JObject> rows, Req r, string timeField = "createTime")
    {
        List<JObject> all = rows.OrderByDescending(o => S(o, timeField) ?? "").ToList();
        int num, size;
        int.TryParse(r.Q["pageNum"], out num);
        if (int.TryParse(r.Q["pageSize"], out size) && size > 0) all = all.Skip(Math.Max(num - 1, 0) * size).Take(size).ToList();
        return new Page { List = Arr(all), Total = rows.Count() };
    }

    static JObject Clean(JObject user)
    {
        JObject u = (JObject)user.DeepClone();
        u.Remove("Password");
        return u;
    }

    static JObject Body(Req r, string key)
    {
        if (E(S(r.Body, key))) throw new ApiError("500", key + "不能为空");
        return r.Body;
    }

    // SMS codes and tokens
    static object SendSms(Req r, string type)
    {
        string tel = r.P["tel"];
        if (type != "login" && Db.Find("user", "Phonenumber", tel) == null) throw new ApiError("500", "该手机号未注册");
        string code = rnd.Next(100000, 1000000).ToString();
        Db.Add("sms", "id", Obj("tel", tel, "code", code, "type", type, "expireTime", Now(10)));
        Log("SMS to " + tel + " (" + type + "): " + code);
        return null;
    }

    /// <summary>Uses up the newest unexpired code sent to tel; fails when code is not it.</summary>
    static void CheckSms(string tel, string code)
    {
        JObject s = Db["sms"].LastOrDefault(o => S(o, "tel") == tel && S(o, "used") == null && string.CompareOrdinal(S(o, "expireTime"), Now()) > 0);
        if (s == null || E(code) || S(s, "code") != code) throw new ApiError("500", "验证码错误或已过期");
        s["used"] = Now();
        Db.Save("sms");
    }

    static object Login(JObject user)
    {
        string token = Guid.NewGuid().ToString("N");
        Db.Add("token", "token", Obj("token", token, "UserId", S(user, "UserId"), "expireTime", Now(720)));
        user["LoginDate"] = Now();
        Db.Save("user");
        return Obj("access_token", token, "expires_in", "720");
    }

    // helpers over orders, items, business records
    static JObject Order(string id) => Db.Get("order", "orderid", id, "订单");

    static JObject ItemOfSerial(string serial)
    {
        JObject cert = Db["cfcacert"].FirstOrDefault(c => Ca.Same(S(c, "SerialNo"), serial));
        JObject item = cert == null ? null : Db.Find("item", "id", S(cert, "itemid"));
        if (item == null) throw new ApiError("505", "未查询到证书" + serial + "对应的项目");
        return item;
    }

    /// <summary>The order as stored, with the names of its item, package and payment account.</summary>
    static JObject OrderView(JObject o)
    {
        JObject v = (JObject)o.DeepClone();
        v["itemName"] = S(Db.Find("item", "id", S(o, "itemid")), "name") ?? S(o, "itemName");
        v["packageName"] = S(Db.Find("package", "id", S(o, "packageid")), "name") ?? S(o, "packageName");
        JObject acc = Db.Find("paymentaccount", "id", S(o, "paymentAccountId") ?? S(o, "paymentId"));
        if (acc != null) v["payAccountName"] = S(acc, "name");
        return v;
    }

    static JObject Newest(IEnumerable<JObject> rows) => rows.OrderByDescending(o => S(o, "createTime")).FirstOrDefault();

    static object Pay(Req r, string accountField)
    {
        JObject o = Order(Body(r, "orderid")["orderid"].ToString());
        if (paid.Contains(S(o, "status"))) throw new ApiError("500", "订单已支付");
        string account = S(r.Body, accountField);
        if (accountField == "paymentId") Db.Get("paymentaccount", "id", account, "支付账户");
        JObject pay = Db.Add("pay", "id", Obj("orderid", S(o, "orderid"), "payType", S(r.Body, "payType"), "paymentId", account,
            "apptype", S(r.Body, "apptype"), "jine", S(o, "jine"), "status", "0"));
        // The text the client shows as a QR code: the address that confirms this payment.
        return r.BaseUrl + "/dev-api/jshr/order/pay/confirm/" + S(pay, "id");
    }

    /// <summary>The seal cut: near-white pixels become transparent and the image is cropped to the rest.</summary>
    static byte[] Cut(byte[] image)
    {
        using (Bitmap src = new Bitmap(new MemoryStream(image)))
        using (Bitmap dst = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb))
        {
            int x0 = src.Width, y0 = src.Height, x1 = -1, y1 = -1;
            for (int y = 0; y < src.Height; y++)
                for (int x = 0; x < src.Width; x++)
                {
                    Color c = src.GetPixel(x, y);
                    if (c.A < 32 || c.R + c.G + c.B > 690) continue;
                    dst.SetPixel(x, y, c);
                    x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                }
            if (x1 < 0) throw new ApiError("500", "图片中没有印章内容");
            using (Bitmap cut = dst.Clone(new Rectangle(x0, y0, x1 - x0 + 1, y1 - y0 + 1), PixelFormat.Format32bppArgb))
            {
                MemoryStream ms = new MemoryStream();
                cut.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }

    /// <summary>The part named "file" of a multipart/form-data body: its file name and bytes.</summary>
    static Tuple<string, byte[]> FilePart(Req r)
    {
        Encoding latin1 = Encoding.GetEncoding(28591);
        Match b = Regex.Match(r.Headers["Content-Type"] ?? "", "boundary=\"?([^\";]+)");
        if (!b.Success) throw new ApiError("500", "请以multipart/form-data上传文件");
        foreach (string part in latin1.GetString(r.Raw).Split(new[] { "--" + b.Groups[1].Value }, StringSplitOptions.None))
        {
            int h = part.IndexOf("\r\n\r\n");
            if (h < 0 || !Regex.IsMatch(part.Substring(0, h), "name=\"?file\"?[;\r]")) continue;
            string name = Regex.Match(part.Substring(0, h), "filename=\"([^\"]*)\"").Groups[1].Value;
            string data = part.Substring(h + 4, part.Length - h - 4 - (part.EndsWith("\r\n") ? 2 : 0));
            return Tuple.Create(Encoding.UTF8.GetString(latin1.GetBytes(Path.GetFileName(name))), latin1.GetBytes(data));
        }
        throw new ApiError("500", "没有名为file的上传文件");
    }

    /// <summary>Keeps bytes under dataDir/files/yyyyMMdd/ and records them; FilePath is read under FileUrl.</summary>
    static JObject SaveFile(string name, byte[] data, string orderId)
    {
        string id = NewId(), ext = Path.GetExtension(name), rel = "/files/" + DateTime.Now.ToString("yyyyMMdd") + "/" + id + ext;
        Directory.CreateDirectory(Path.Combine(DataDir, "files", DateTime.Now.ToString("yyyyMMdd")));
        File.WriteAllBytes(Path.Combine(DataDir, rel.TrimStart('/')), data);
        return Db.Add("file", "Id", Obj("Id", id, "OrderId", orderId, "FileName", name, "FilePath", rel, "FileType", ext.TrimStart('.')));
    }

    public static void Add()
    {
        // auth, SMS, users, addresses
        R("POST", "auth/{type}/tellogin", r =>
        {
            JObject u = Db.Find("user", "Phonenumber", r.V("telphone"));
            if (u == null || S(u, "Password") != r.V("password")) throw new ApiError("500", "手机号或密码错误");
            return Login(u);
        }, true);
        R("POST", "auth/{type}/telcodelogin", r =>
        {
            CheckSms(r.V("telphone"), r.V("code"));
            return Login(Db.Get("user", "Phonenumber", r.V("telphone"), "用户"));
        }, true);
        R("GET", "system/user/sendMsg/{tel}", r => SendSms(r, "login"), true);
        R("GET", "system/user/reset/tel/{tel}", r => SendSms(r, "reset"), true);
        R("GET", "system/user/c/sendMsg/{tel}", r => SendSms(r, "jbr"));
        R("POST", "system/user/c/telphone/code", r => { CheckSms(r.V("phoneNumbers"), r.V("code")); return null; });
        R("GET", "system/user/tel/{tel}", r => Clean(Db.Get("user", "Phonenumber", r.P["tel"], "用户")));
        R("GET", "system/user/usercode/info/{code}", r => Clean(Db.Get("user", "userCode", r.P["code"], "用户")));
        R("GET", "system/user/usercode/list", r => Arr(Db["user"].Where(u => !E(S(u, "userCode"))).Select(Clean)));
        R("GET", "system/user/item", r => Arr(Filter(Db["user"], r, "itemId").Select(Clean)));
        R("GET", "system/user/userlist1", r =>
        {
            Page p = Paged(Filter(Db["user"], r, "userName~,itemId"), r);
            // The back-office columns: item name, last login, last order, orders and paid orders.
            p.List = Arr(p.List.Children<JObject>().Select(Clean).Select(u => { var os = Db.By("order", "userid", S(u, "UserId")).ToList(); u.Merge(Obj("itemName", S(Db.Find("item", "id", S(u, "itemId")), "name"),
                "loginTime", S(u, "LoginDate"), "orderTime", S(Newest(os), "createTime"), "orderNum", os.Count.ToString(), "payNum", os.Count(o => paid.Contains(S(o, "status"))).ToString())); return u; }));
            return p;
        });
        R("POST|PUT", "system/user/c/user", r => Clean(Db.Upsert("user", "UserId", r.Body, "用户")));
        R("POST", "system/user/c/send/info", r => { r.Body["UserId"] = Uid(r); Db.Merge("user", "UserId", r.Body, "用户"); return null; });
        R("POST|PUT", "system/user/w/info", r => { r.Body["UserId"] = Uid(r); Db.Merge("user", "UserId", r.Body, "用户"); return null; });
        R("PUT", "system/user/w/resetpsw", r =>
        {
            CheckSms(r.V("phonenumber"), r.V("code"));
            Db.Get("user", "Phonenumber", r.V("phonenumber"), "用户")["Password"] = Body(r, "password")["password"];
            Db.Save("user");
            return null;
        });
        R("POST|PUT", "system/user/resetPwd", r =>
        {
            JObject u = Db.Get("user", "UserId", S(r.Body, "UserId") ?? Uid(r), "用户");
            u["Password"] = Body(r, "Password")["Password"];
            Db.Save("user");
            return null;
        });
        R("GET", "system/user/khjl/info/usercode/{tel}", r => S(Db.Get("user", "Phonenumber", r.P["tel"], "客户经理"), "userCode"));
        R("GET", "jshr/address/mr", r =>
        {
            var mine = Db.By("address", "userId", Uid(r)).ToList();
            return mine.FirstOrDefault(a => S(a, "mr") == "1") ?? mine.LastOrDefault();
        });
        R("POST|PUT", "jshr/address", r =>
        {
            r.Body["userId"] = Uid(r);
            if (S(r.Body, "mr") == "1")
                foreach (JObject a in Db.By("address", "userId", Uid(r))) a["mr"] = "0";
            return Db.Upsert("address", "id", r.Body, "地址");
        });

        // dictionaries, items, packages, products, payment accounts
        R("GET", "system/dict/data/type/{type}", r => Arr(Db.By("dict", "DictType", r.P["type"]).OrderBy(d => int.Parse(S(d, "DictSort") ?? "0"))), true);
        R("GET", "system/dict/data/product/list/{itemid}", r => Arr(Db["product"].Where(p => S(p, "itemId") == r.P["itemid"])
            .Select(p => Obj("DictLabel", S(p, "name"), "DictValue", S(p, "id"), "DictType", "product", "Status", S(p, "status")))));
        R("GET", "jshr/item/c/user/list", r =>
        {
            string[] mine = (S(r.User, "itemId") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return Arr(Db["item"].Where(i => mine.Length == 0 || mine.Contains(S(i, "id"))));
        });
        R("GET", "jshr/item/info/zs/{serial}/{zhushouid}", r => ItemOfSerial(r.P["serial"]));
        R("GET", "jshr/item/info/{serial}", r => ItemOfSerial(r.P["serial"]));
        R("GET", "jshr/item/info/{type}/{name}", r => Arr(Db["item"].Where(i => S(i, "itemType") == r.P["type"] && (S(i, "name") ?? "").Contains(r.P["name"]))));
        R("GET", "jshr/item/zhushou/{zhushouId}", r => Arr(Db.By("item", "zhushouId", r.P["zhushouId"])), true);
        R("GET", "jshr/item/{id}", r => Db.Get("item", "id", r.P["id"], "项目"));
        Func<Req, object> packages = r => Arr(Filter(Db["package"], r, "trafficType,packageType,itemId,year,useScope").Where(p =>
        {
            var prods = Db.By("product", "packageId", S(p, "id")).ToList();
            // haveCa: whether the package sells a certificate; a seal package carries a free one for the key it is written to.
            Func<string, Func<JObject, bool>, bool> has = (key, sells) => E(r.Q[key]) || prods.Any(sells) == (r.Q[key] == "1");
            Func<string, bool> named = key => E(r.Q[key]) || prods.Any(x => (S(x, "name") ?? "").Contains(r.Q[key]));
            return has("haveCa", x => S(x, "producttype") == "CA" && decimal.Parse(S(x, "price") ?? "0") > 0) && has("havaSeals", x => S(x, "producttype") == "NON_CA")
                && named("certName") && named("sealName");
        }).OrderBy(p => int.Parse(S(p, "sort") ?? "0")));
        R("GET", "jshr/package/c/list/item", packages);
        R("GET", "jshr/package/c/list/item/s", packages);
        R("GET", "jshr/package/c/list/item/new", packages);
        R("GET", "jshr/packagfp/c/list", r => Arr(Filter(Db["packagefp"], r, "productPackageId,type")));
        R("GET", "jshr/product/package/{packageId}", r => Arr(Db.By("product", "packageId", r.P["packageId"])));
        R("GET", "jshr/product/user/item", r => Arr(Filter(Db["product"], r, "itemId,type,producttype,packageType,trafficType,useScope")));
        R("GET", "jshr/paymentaccount/list/item/apptype", r => Arr(Filter(Db["paymentaccount"], r, "itemId").Where(a =>
            E(r.Q["appTypes"]) || r.Q["appTypes"].Split(',').Intersect((S(a, "appTypes") ?? "").Split(',')).Any())));
        R("GET", "jshr/paymentaccount/account/transfer/info/{accountId}", r =>
        {
            JObject a = Db.Get("paymentaccount", "id", r.P["accountId"], "支付账户");
            return Obj("accountName", S(a, "accountName"), "accountNumber", S(a, "accountNumber"), "bank", S(a, "bank"));
        });
        R("POST", "jshr/account/item/orderpay/list", r => Arr(Filter(Db["paymentaccount"], r, "itemId,accountType").Select(a =>
            Obj("payType", S(a, "payType"), "accountName", S(a, "name"), "accountId", S(a, "id"), "itemId", S(a, "itemId"), "accountType", S(a, "accountType")))));

        // orders and payment
        R("POST", "jshr/order", r =>
        {
            JObject o = r.Body;
            o.Remove("orderid");
            o["userid"] = S(o, "userid") ?? Uid(r);
            o["userCode"] = S(o, "userCode") ?? S(r.User, "userCode");
            o["status"] = S(o, "status") ?? "2";
            // What the server derives for a new order: no free months, the item's certificate extension, the personnel type by customer type.
            o["freemonth"] = S(o, "freemonth") ?? "0";
            o["itemExt"] = S(o, "itemExt") ?? S(Db.Find("item", "id", S(o, "itemid")), "ext");
            o["rylx"] = S(o, "rylx") ?? (S(o, "custype") == "02" ? "99_53" : "1_22");
            // A file sent without a name is named by its type: a new seal's picture names the seal written from it.
            foreach (JObject f in (o["orderFiles"] as JArray ?? new JArray()).Children<JObject>().Where(f => S(f, "fileName") == null))
                f["fileName"] = S(Db.By("dict", "DictType", "henrytech_orderfile_type").FirstOrDefault(d => S(d, "DictValue") == S(f, "fileType")), "DictLabel");
            return OrderView(Db.Add("order", "orderid", o));
        });
        R("PUT", "jshr/order", r => { Db.Merge("order", "orderid", Body(r, "orderid"), "订单"); return null; });
        foreach (string p in new[] { "POST jshr/order/shenhe", "PUT jshr/order/pay/shenhe", "PUT jshr/order/package", "PUT jshr/order/dw", "PUT jshr/order/fp",
            "POST jshr/order/update/send", "POST jshr/order/admin/update/order/rzstatus" })
            R(p.Split(' ')[0], p.Split(' ')[1], r => { Db.Merge("order", "orderid", Body(r, "orderid"), "订单"); return null; });
        R("PUT", "jshr/order/fj", r =>
        {
            JObject o = Order(Body(r, "orderId")["orderId"].ToString());
            JArray files = o["orderFiles"] as JArray ?? new JArray();
            JObject f = files.Children<JObject>().FirstOrDefault(x => S(x, "id") != null && S(x, "id") == S(r.Body, "id") || S(x, "fileType") == S(r.Body, "fileType"));
            if (f == null) files.Add(r.Body); else f["filePath"] = r.Body["filePath"];
            o["orderFiles"] = files;
            Db.Save("order");
            return null;
        });
        R("POST", "jshr/order/reset/send/{orderid}", r =>
        {
            JObject o = Order(r.P["orderid"]);
            foreach (string f in new[] { "sendNo", "sendName", "sendCode", "sendTel", "sendAddres" }) o.Remove(f);
            Db.Save("order");
            return null;
        });
        R("POST", "jshr/order/admin/{orderid}", r => { Db.Remove("order", Order(r.P["orderid"])); return null; });
        R("POST", "jshr/order/unfinish", r => Filter(Db["order"], r, "cuszjhm,itemid,ordertype,oldkeyno")
            .Count(o => S(o, "orderid") != S(r.Body, "orderid") && S(o, "status") != "10" && S(o, "status") != "12"));
        R("GET", "jshr/order/check/yw/{serialNo}", r => Db["yw"].Count(y => S(y, "serialno") == r.P["serialNo"] && S(y, "status") != "1"));
        R("GET", "jshr/order/num", r => Filter(Db["order"], r, "ordertype,oldkeyno").Count(o => paid.Contains(S(o, "status"))).ToString());
        R("GET", "jshr/order/huansuo/{oldkeyno}", r => Db["order"].Any(o => S(o, "oldkeyno") == r.P["oldkeyno"] && new[] { "05", "51", "52", "53" }.Contains(S(o, "ordertype")) && paid.Contains(S(o, "status"))));
        R("GET", "jshr/order/query/zjhm/{cusname}", r => S(Newest(Db.By("order", "cusname", r.P["cusname"])), "cuszjhm"));
        R("GET", "jshr/order/check/shenchan/{orderid}", r =>
        {
            string st = S(Order(r.P["orderid"]), "status");
            if (st != "4" && st != "5" && st != "7") throw new ApiError("500", "订单状态为" + st + "，不能办理");
            return st;
        });
        const string orderFilter = "statusCode=status,itemid,cusname~,status,banliId,jbrTelphone,orderCom,ordertype";
        R("GET", "jshr/order/admin/list", r => Paged(Filter(Db["order"], r, orderFilter), r));
        R("GET", "jshr/order/admin/list1", r => Arr(Filter(Db["order"], r, orderFilter)));
        R("GET", "jshr/order/admin/list2", r => Arr(Filter(Db["order"], r, orderFilter + ",keyno=oldkeyno,serialno=oldcetno,userCode,payId=paymentId")));
        R("GET", "jshr/order/zs/list", r => Paged(Filter(Db["order"], r, orderFilter).Where(o => S(o, "userid") == Uid(r)), r));
        R("POST", "jshr/order/pay", r => Pay(r, "payType"));
        R("POST", "jshr/order/pay/v2", r => Pay(r, "paymentId"));
        // Confirms a payment (the payment provider's notice; the tests call it): the order becomes "4".
        R("POST", "jshr/order/pay/confirm/{payId}", r =>
        {
            JObject pay = Db.Get("pay", "id", r.P["payId"], "支付");
            JObject o = Order(S(pay, "orderid"));
            pay["status"] = "1";
            o["status"] = "4";
            o["payTime"] = Now();
            if (S(pay, "paymentId") != null) o["paymentAccountId"] = pay["paymentId"];
            Db.Save("pay");
            Db.Save("order");
            return "4";
        }, true);
        R("GET", "jshr/order/{orderid}/status", r => S(Order(r.P["orderid"]), "status"));
        R("GET", "jshr/order/{orderid}", r => OrderView(Order(r.P["orderid"])));

        // business records, certificate records
        R("POST", "jshr/yw/order", r => Db.Add("yw", "ywid", r.Body));
        R("POST", "jshr/yw/status", r => { r.Body["updateTime"] = Now(); return Db.Upsert("yw", "ywid", r.Body, "业务"); });
        R("GET", "jshr/yw/new/{orderid}", r => Newest(Db.By("yw", "orderId", r.P["orderid"])));
        R("GET", "jshr/yw/qz/key/{keyno}", r => Newest(Db.By("yw", "keyno", r.P["keyno"])));
        R("GET", "jshr/yw/c/list", r => Arr(Filter(Db["yw"], r, "orderId")));
        R("GET", "jshr/yw/query/seals/type/{keyno}", r => S(Newest(Db.By("yw", "keyno", r.P["keyno"]).Where(y => new[] { "02", "05", "22" }.Contains(S(y, "ywType"))))
            ?? throw new ApiError("404", "未查询到签章记录"), "ywType"));
        R("GET", "jshr/xsyw/new/{orderid}/{ywlx}", r =>
        {
            JObject o = Order(r.P["orderid"]);
            JObject y = Newest(Db.By("yw", "orderId", r.P["orderid"]).Where(x => S(x, "ywlx") == r.P["ywlx"]));
            if (y == null) throw new ApiError("404", "订单没有此类业务");
            return Obj("ywid", S(y, "ywid"), "ywlx", S(y, "ywlx"), "businessid", S(y, "ywid"), "state", S(y, "status"), "keysn", S(y, "keyno"), "intime", S(y, "createTime"),
                "needfp", S(o, "needfp"), "email", S(o, "jbrEmail"), "projectname", S(OrderView(o), "itemName"), "customername", S(o, "cusname"), "receivables", S(o, "jine"),
                "contactor", S(o, "jbrName"), "contactorNum", S(o, "jbrTelphone"), "paytype", S(o, "payType"), "bz", S(y, "bz"));
        });
        // Refund steps on one business record: revoke its certificates, its key management, its added seals, its vendor seal.
        foreach (string step in new[] { "ca", "jg", "jsseals" })
            R("GET", "jshr/yw/" + step + "/{ywid}", r => TbStep(r.P["ywid"], step));
        R("POST", "jshr/yw/xs", r => TbStep(S(Body(r, "ywid"), "ywid"), "xs"));
        R("POST", "jshr/cfcayw/cfca/{history}", r => Arr(Filter(Db["cfcacert"], r,
            "keyno,serialno,subscribername~,identificationno,certstatus,certtype,keyalg").Select(c => Obj("no", S(c, "SerialNo"), "serialno", S(c, "SerialNo"),
            "username", S(c, "SubscriberName"), "itemid", S(c, "itemid"), "itemname", S(Db.Find("item", "id", S(c, "itemid")), "name"), "cardno", S(c, "IdentificationNo"),
            "status", S(c, "CertStatus"), "noafterdate", S(c, "NotAfter"), "nobeforedate", S(c, "NotBefore"), "cardtype", S(c, "IdentificationType"),
            "keyalg", S(c, "KeyAlg"), "keylength", S(c, "KeyLength"), "certtype", S(c, "CertType"), "keyno", S(c, "KeyNo")))));
        Ca.Add();
        QrApp.Add();
        XsSeal.Add();
        SytaVanSeal.Add();
        WestAlvorio.Add();
        R("POST", "renbevex/certrevokesq/c/sq", r =>
        {
            r.Body["status"] = "01";
            r.Body["sqUserid"] = Uid(r);
            r.Body["sqUsername"] = S(r.User, "UserName");
            return Db.Add("certrevoke", "id", r.Body);
        });
        R("GET", "renbevex/certrevokesq/c/list", r => Paged(Filter(Db["certrevoke"], r, "status"), r));
        R("POST", "renbevex/certrevokesq/c/{v}/{id}", r =>
        {
            JObject q = Db.Get("certrevoke", "id", r.P["id"], "吊销申请");
            bool pass = r.P["v"] == "tg" || r.P["v"] == "02";
            q["status"] = pass ? "02" : "03";
            q["shUserid"] = Uid(r);
            q["shUsername"] = S(r.User, "UserName");
            q["shTime"] = Now();
            JObject c = Db.Find("cfcacert", "SerialNo", S(q, "certNo"));
            if (pass && c != null) c["CertStatus"] = "6";
            Db.Save("certrevoke");
            Db.Save("cfcacert");
            return null;
        });
        R("GET", "renbevex/zhushouCa/query", r => Arr(Filter(Db["ca"], r, "zhushouId,trafficType")));
        R("GET", "jshr/zhushouCa/query", r => Arr(Filter(Db["ca"], r, "zhushouId")), true);

        // invoices, refunds, company verification, temporary keys
        R("GET", "jshr/substancefp/substance/{substanceId}", r => Db.Find("substancefp", "substanceId", r.P["substanceId"]));
        R("POST|PUT", "jshr/substancefp", r => Db.Upsert("substancefp", "id", r.Body, "发票信息"));
        R("POST|PUT", "jshr/fpinfo", r => { if (S(r.Body, "fpstate") == null && S(r.Body, "id") == null) r.Body["fpstate"] = "1"; return Db.Upsert("fpinfo", "id", r.Body, "发票"); });
        R("POST", "jshr/fpinfo/hc/{id}", r => FpState(r.P["id"], "7"));
        R("POST", "jshr/fpinfo/lphc", r => FpState(S(Body(r, "id"), "id"), "7"));
        R("POST", "jshr/fpinfo/lphcck", r => FpState(S(Body(r, "id"), "id"), "9"));
        R("POST", "jshr/fpinfo/kp/{id}", r => FpState(r.P["id"], "9"));
        R("POST", "jshr/fp", r => Db.Add("returnfp", "id", r.Body));
        R("POST", "jshr/order/add/fp/{orderid}", r => AddFp(Order(r.P["orderid"])));
        R("POST", "jshr/order/add/fp/new/{orderid}", r => { r.Body["orderid"] = r.P["orderid"]; return AddFp(Db.Merge("order", "orderid", r.Body, "订单")); });
        R("GET", "jshr/fpinfo/c/list", r => Arr(Filter(Db["fpinfo"], r, "orderid,fpType")));
        R("GET", "jshr/fpinfo/c/userfplist", r => Paged(Filter(Db["fpinfo"], r, "gmfMc~").Where(f =>
            E(r.Q["cusname"]) || (S(Db.Find("order", "orderid", S(f, "orderid")), "cusname") ?? "").Contains(r.Q["cusname"])), r, "intime"));
        R("POST", "jshr/orderreturn/order", r =>
        {
            bool isNew = S(r.Body, "id") == null;
            if (isNew) { r.Body["status"] = S(r.Body, "status") ?? "10"; r.Body["userId"] = Uid(r); r.Body["createtime"] = Now(); }
            // A new refund carries the order of its business records, as the lists show and filter it.
            JObject o = isNew ? Db.Find("order", "orderid", S(Db.Find("yw", "ywid", (S(r.Body, "orderYwId") ?? "").Split(',')[0]), "orderId")) : null;
            if (o != null) r.Body.Merge(Obj("cusname", S(o, "cusname"), "itemid", S(o, "itemid"), "itemName", S(OrderView(o), "itemName"), "ordertype", S(o, "ordertype"),
                "num", S(r.Body, "num") ?? S(r.Body, "orderYwId").Split(',').Length.ToString(), "sqUser", S(r.User, "UserName")));
            JObject ret = Db.Upsert("orderreturn", "id", r.Body, "退款申请");
            Db.Add("returnlog", "id", Obj("returnId", S(ret, "id"), "status", S(ret, "status"), "userId", Uid(r), "userName", S(r.User, "UserName"),
                "remark", isNew ? S(ret, "reason") : S(r.Body, "remark") ?? S(r.Body, "reason"), "createtime", Now()));
            return ret;
        });
        R("GET", "jshr/orderreturn/c/list", r => Paged(Filter(Db["orderreturn"], r, "status,itemid,cusname~,ordertype", "createtime"), r, "createtime"));
        R("GET", "jshr/orderreturn/c/{id}", r =>
        {
            JObject ret = (JObject)Db.Get("orderreturn", "id", r.P["id"], "退款申请").DeepClone();
            string[] yws = (S(ret, "orderYwId") ?? "").Split(',');
            ret["ywList"] = Arr(Db["yw"].Where(y => yws.Contains(S(y, "ywid"))));
            return ret;
        });
        R("GET", "jshr/returnlog/c/list", r => Arr(Filter(Db["returnlog"], r, "returnId").OrderBy(l => S(l, "createtime"))));
        R("GET", "system/sysqyrzsq/list/daish", r => Paged(Filter(Db["sysqyrzsq"], r, "type").Where(q => S(q, "status") == "10"), r, "sqTime"));
        R("GET", "system/sysqyrzsq/info/{id}", r => Db.Get("sysqyrzsq", "id", r.P["id"], "认证申请"));
        R("POST", "system/sysqyrzsq/c/th", r => QyRz(r, "20"));
        R("POST", "system/sysqyrzsq/c/tg", r => QyRz(r, "15"));
        R("GET", "jshr/userukey/check/{keyno}", r => Db["tmpyw"].Count(t => S(t, "keyNo") == r.P["keyno"] && S(t, "recycleStatus") != "1").ToString());
        R("POST", "jshr/ywwtempukey", r => { r.Body["handleUserId"] = S(r.Body, "handleUserId") ?? Uid(r); return Db.Add("tmpyw", "id", r.Body); });
        R("POST", "jshr/ywwtempukey/c/list", r => Arr(Filter(Db["tmpyw"], r, "orderid,keyNo,userId,userName~,handleUserId,recycleStatus,revokeStatus,refundStatue")));
        R("POST", "jshr/ywwtempukey/update/tempUkey", r => Db.Merge("tmpyw", "id", Body(r, "id"), "临时锁"));
        R("GET", "jshr/ywwtempukey/file/list/{id}", r =>
        {
            JObject o = Order(S(Db.Get("tmpyw", "id", r.P["id"], "临时锁"), "orderid"));
            return Arr((o["orderFiles"] as JArray ?? new JArray()).Children<JObject>().Select(f => Obj("id", S(f, "id"), "fileName", S(f, "fileName"), "filePath", S(f, "filePath"))));
        });

        // the assistant's configuration
        R("GET", "jshr/zhushouVersion/zhushou/{id}", r => Db.By("zhushouVersion", "zhushouId", r.P["id"]).OrderByDescending(v => int.Parse(S(v, "versionIn") ?? "0")).FirstOrDefault(), true);
        R("GET", "jshr/zhushouVersion/z/list", r => Arr(Filter(Db["zhushouVersion"], r, "zhushouId")
            .Where(v => int.Parse(S(v, "versionIn") ?? "0") > int.Parse(r.Q["versionIn"] ?? "0")).OrderBy(v => int.Parse(S(v, "versionIn")))), true);
        R("GET", "jshr/zhushouPlug/c/list", r => Arr(Filter(Db["zhushouPlug"], r, "zhushouId")), true);
        R("GET", "jshr/zhushouType/c/list", r => Arr(Filter(Db["zhushouType"], r, "zhushouId")), true);
        R("GET", "jshr/zcb/zhushou/{id}", r => Arr(Db["zcb"].Where(z => (S(z, "zhushouIds") ?? "").Split(',').Contains(r.P["id"]))), true);
        R("GET", "jshr/bh/zs/list", r => Arr(Db["bh"]), true);
        R("GET", "jshr/jc/zs/list", r => Arr(Db["jc"]), true);
        R("GET", "jshr/zhushouUrl/c/list", r => Arr(Filter(Db["zhushouUrl"], r, "zhushouId")), true);
        R("GET", "jshr/helpbook/c/list", r => Arr(Db["helpbook"]), true);
        R("GET", "jshr/zhushouNewplug/c/listAll", r => Arr(Filter(Db["zhushouNewplug"], r, "zhushouid").Select(p =>
        {
            JObject v = (JObject)p.DeepClone();
            if ((S(v, "downurl") ?? "").StartsWith("/")) v["downurl"] = r.BaseUrl + S(v, "downurl");
            return v;
        })), true);
        R("POST", "jshr/zslog/info", r => Db.Add("zslog", "id", r.Body));

        // files, seal cut, OCR
        R("POST", "file/upload1", r => { var f = FilePart(r); return SaveFile(f.Item1, f.Item2, r.Q["orderId"]); });
        R("POST", "file/image/cut", r =>
        {
            byte[] png = Cut(FilePart(r).Item2);
            JObject f = SaveFile("seal" + r.Q["qztype"] + ".png", png, null);
            return Obj("name", S(f, "FileName"), "url", S(f, "FilePath"), "base64", Convert.ToBase64String(png));
        });
        R("POST", "3td/baiduapi/{kind}", r => { throw new ApiError("501", "本服务不提供证照识别，请手工填写"); });
    }

    static object TbStep(string ywid, string step)
    {
        JObject y = Db.Get("yw", "ywid", ywid, "业务");
        if (step == "ca")
            foreach (JObject c in Db.By("cfcacert", "ywid", ywid)) c["CertStatus"] = "6";
        y["tb" + step] = Now();
        Db.Save("cfcacert");
        Db.Save("yw");
        return null;
    }

    static object FpState(string id, string state)
    {
        JObject f = Db.Get("fpinfo", "id", id, "发票");
        f["fpstate"] = state;
        if (state == "9") { f["fptime"] = Now(); f["fpHm"] = rnd.Next(10000000, 100000000).ToString(); f["fpDm"] = DateTime.Now.ToString("yyyyMMdd") + "0000"; }
        Db.Save("fpinfo");
        return f;
    }

    static object AddFp(JObject o)
    {
        return Db.Add("fpinfo", "id", Obj("orderid", S(o, "orderid"), "itemId", S(o, "itemid"), "productPackageId", S(o, "packageid"), "gmfNssbh", S(o, "gmfNssbh"),
            "gmfMc", S(o, "gmfMc"), "gmfDzdh", S(o, "gmfDzdh"), "gmfYhzh", S(o, "gmfYhzh"), "gmfSjh", S(o, "gmfSjh"), "gmfDzyx", S(o, "gmfDzyx"),
            "jshj", S(o, "jine"), "needfp", S(o, "needfp"), "fpstate", "1", "ywstate", "1", "intime", Now()));
    }

    static object QyRz(Req r, string status)
    {
        JObject q = Db.Merge("sysqyrzsq", "id", Body(r, "id"), "认证申请");
        q["status"] = status;
        q["shTime"] = Now();
        q["shry"] = S(r.User, "UserName");
        Db.Save("sysqyrzsq");
        return null;
    }
}
