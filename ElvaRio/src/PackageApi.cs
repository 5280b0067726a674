/*
 * Queries package and PackageFpEntity lists from the server and fills WinForms combo boxes with
 * the results. Each fetch method concatenates its arguments into a query string, sends a GET with
 * the token and returns a RetEntity, with code "500" on an exception or a null reply. Each of the
 * three BindCb overloads clears the box, requires itemId and year, and calls one fetch method. On
 * code "200" it adds a placeholder row and binds; otherwise it shows a warning. GetSealName stands
 * apart and cuts a seal name out of a package name string.
 */
using MitaVo;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SyreRen.Http;
using SyreRen.Form;

namespace ElvaRio
{
    public static class PackageApi
    {
        /// <summary>
        /// 获取时间范围内的套餐
        /// </summary>
        /// <param name="trafficType"></param>
        /// <param name="packageType"></param>
        /// <param name="itemId"></param>
        /// <param name="year"></param>
        /// <param name="token"></param>
        /// <param name="productType"></param>
        /// <param name="certName"></param>
        /// <param name="sealName"></param>
        /// <returns></returns>
        public static RetEntity<IList<PackageEntity>> GetPackageLikeList(string trafficType, string packageType, string itemId, string year, string token, string productType = "", string certName = "", string sealName = "", string useScope = "03")
        {
            // Callers such as BindCb treat only code "200" as success, so the "500" paths below
            // surface as warnings there.
            RetEntity<IList<PackageEntity>> ret = new RetEntity<IList<PackageEntity>>();
            try
            {
                string url = "/dev-api/jshr/package/c/list/item";
                // Every value is concatenated as given, in this fixed order, and empty defaults
                // still send their keys. For example, the defaults end the string with
                // "&productType=&certName=&sealName=&useScope=03".
                string parms = "?trafficType=" + trafficType + "&packageType=" + packageType + "&itemId=" + itemId + "&year=" + year + "&productType=" + productType + "&certName=" + certName + "&sealName=" + sealName + "&useScope=" + useScope;
                string retJson = HttpWebHelper.GetReqData(url + parms, "", "get", token);
                // The raw reply is logged before deserializing, so it is recorded even when the
                // JSON cannot be parsed.
                MyLogHelper.WriteLog("", retJson, "GetPackageList");
                // On success the whole object is replaced by the deserialized response. If
                // deserialization returns null, the result has code "500".
                ret = JsonConvert.DeserializeObject<RetEntity<IList<PackageEntity>>>(retJson) ?? new RetEntity<IList<PackageEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetPackageList");
            }

            return ret;
        }

        /// <summary>
        /// 获取套餐列表
        /// </summary>
        /// <param name="trafficType"></param>
        /// <param name="packageType"></param>
        /// <param name="itemId"></param>
        /// <param name="year"></param>
        /// <param name="token"></param>
        /// <param name="productType"></param>
        /// <param name="certName"></param>
        /// <param name="sealName"></param>
        /// <returns></returns>
        public static RetEntity<IList<PackageEntity>> GetPackageList(string trafficType, string packageType, string itemId, string year, string token, string productType, string certName, string sealName, string useScope = "03")
        {
            RetEntity<IList<PackageEntity>> ret = new RetEntity<IList<PackageEntity>>();
            try
            {
                // This differs from GetPackageLikeList by the "/s" endpoint and the sealName
                // override below. Here productType, certName and sealName have no defaults.
                string url = "/dev-api/jshr/package/c/list/item/s";
                // This is a substring test: any productType containing "05" anywhere replaces the
                // caller's sealName with a fixed name. A null productType throws here, and the
                // result becomes code "500".
                if (productType.Contains("05"))
                {
                    sealName = "江苏省公共资源交易中心";
                }
                string parms = "?trafficType=" + trafficType + "&packageType=" + packageType + "&itemId=" + itemId + "&year=" + year + "&productType=" + productType + "&certName=" + certName + "&sealName=" + sealName + "&useScope=" + useScope;
                string retJson = HttpWebHelper.GetReqData(url + parms, "", "get", token);
                ret = JsonConvert.DeserializeObject<RetEntity<IList<PackageEntity>>>(retJson) ?? new RetEntity<IList<PackageEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetPackageList");
            }
            return ret;
        }

        public static RetEntity<IList<PackageEntity>> GetPackageList(string trafficType, string packageType, string itemId, string year, string token, bool haveCa, bool havaSeals, string useScope = "03")
        {
            RetEntity<IList<PackageEntity>> ret = new RetEntity<IList<PackageEntity>>();
            try
            {
                string url = "/dev-api/jshr/package/c/list/item/new";
                // The flags go out as "1" for true and "2" for false. For example, haveCa true and
                // havaSeals false give "&haveCa=1&havaSeals=2" on the "/new" endpoint.
                string haveCAs = haveCa ? "1" : "2";
                string havaSealss = havaSeals ? "1" : "2";
                string parms = "?trafficType=" + trafficType + "&packageType=" + packageType + "&itemId=" + itemId + "&year=" + year + "&haveCa=" + haveCAs + "&havaSeals=" + havaSealss + "&useScope=" + useScope;
                string retJson = HttpWebHelper.GetReqData(url + parms, "", "get", token);
                ret = JsonConvert.DeserializeObject<RetEntity<IList<PackageEntity>>>(retJson) ?? new RetEntity<IList<PackageEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetPackageList");
            }

            return ret;
        }

        public static RetEntity<IList<PackageFpEntity>> GetPackageFpList(string productPackageId, string type, string token)
        {
            RetEntity<IList<PackageFpEntity>> ret = new RetEntity<IList<PackageFpEntity>>();
            try
            {
                string url = "/dev-api/jshr/packagfp/c/list";
                string parms = "?productPackageId=" + productPackageId + "&type=" + type;
                string retJson = HttpWebHelper.GetReqData(url + parms, "", "get", token);
                // As in GetPackageLikeList, the raw reply is logged before deserializing so it
                // survives a parse failure.
                MyLogHelper.WriteLog("", retJson, "GetPackageFpList");
                ret = JsonConvert.DeserializeObject<RetEntity<IList<PackageFpEntity>>>(retJson) ?? new RetEntity<IList<PackageFpEntity>> { code = "500" };

            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetPackageFpList");
            }

            return ret;
        }


        public static void BindCb(ComboBox cb, string trafficType, string packageType, string itemId, string year, string token, string productType="", string certName="")
        {
            try
            {
                // The data source is cleared first because WinForms refuses Items.Clear while a
                // DataSource is bound. The box is emptied even when the checks below stop the
                // method.
                cb.DataSource = null;
                cb.Items.Clear();
                // Both itemId and year are required. The warning returns before any request is
                // sent.
                if (string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(year))
                {
                    FormHelper.ShowWarning("项目和年限不能为空", "产品获取");
                    return;
                }
                // sealName is passed as "", so this overload always queries the "/list/item"
                // endpoint with an empty seal name.
                RetEntity<IList<PackageEntity>> retPackageListEntity = GetPackageLikeList(trafficType, packageType, itemId,year,token, productType, certName, "");
                // Only "200" counts as success. Any other code, including "500" from the fetch,
                // shows the server or exception message.
                if (retPackageListEntity.code == "200")
                {
                    IList<PackageEntity> lis = retPackageListEntity.data;

                    //加一行默认选择
                    PackageEntity packageEntity = new PackageEntity();
                    packageEntity.id = "";
                    packageEntity.alias = "--请选择--";
                    // The row is inserted at index 0 with id "", so the box opens on a prompt and
                    // an empty value means no package is chosen. The insert goes into the list
                    // taken from the reply.
                    lis.Insert(0, packageEntity);
                    // DropDownList stops free typing, so the selection is always one of the bound
                    // rows.
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;

                    CbHelper.BindCb(cb, lis, "id", "alias");
                }
                else
                {
                    FormHelper.ShowWarning(retPackageListEntity.msg, "产品获取");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "产品获取");
            }
        }

        public static void BindCb(ComboBox cb, string trafficType, string packageType, string itemId, string year, string token, string productType, string certName, string sealName)
        {
            try
            {
                cb.DataSource = null;
                cb.Items.Clear();
                if (string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(year))
                {
                    FormHelper.ShowWarning("项目和年限不能为空", "产品获取");
                    return;
                }
                // Goes through the "/s" endpoint with useScope fixed to "03", so a productType
                // containing "05" overrides sealName here too.
                RetEntity<IList<PackageEntity>> retPackageListEntity = GetPackageList(trafficType, packageType, itemId, year, token, productType, certName, sealName, "03");
                if (retPackageListEntity.code == "200")
                {
                    IList<PackageEntity> lis = retPackageListEntity.data;

                    //加一行默认选择
                    PackageEntity packageEntity = new PackageEntity();
                    packageEntity.id = "";
                    packageEntity.alias = "--请选择--";
                    lis.Insert(0, packageEntity);
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;

                    CbHelper.BindCb(cb, lis, "id", "alias");
                }
                else
                {
                    FormHelper.ShowWarning(retPackageListEntity.msg, "产品获取");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "产品获取");
            }
        }

        public static void BindCb(ComboBox cb, string trafficType, string packageType, string itemId, string year, string token, string productType, string certName,String sealName, decimal je)

        {
            try
            {
                cb.DataSource = null;
                cb.Items.Clear();
                if (string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(year))
                {
                    FormHelper.ShowWarning("项目和年限不能为空", "产品获取");
                    return;
                }
                RetEntity<IList<PackageEntity>> retPackageListEntity = GetPackageList(trafficType, packageType, itemId, year, token, productType, certName, sealName, "03");
                if (retPackageListEntity.code == "200")
                {
                    // Keeps only packages whose parsed price equals je by decimal value. For
                    // example, je 300 matches the price "300.00" because decimal equality ignores
                    // trailing zeros. A price that decimal.Parse rejects throws, and the catch
                    // shows a warning. ToList builds a new list, so the placeholder insert below
                    // does not touch the reply's own list.
                    IList<PackageEntity> lis =
                        retPackageListEntity.data.Where(u => decimal.Parse(u.price) == je).ToList();

                    //加一行默认选择
                    PackageEntity packageEntity = new PackageEntity();
                    packageEntity.id = "";
                    packageEntity.alias = "--请选择--";
                    // If no price matched, the box ends up holding only this prompt row.
                    lis.Insert(0, packageEntity);
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;

                    CbHelper.BindCb(cb, lis, "id", "alias");
                }
                else
                {
                    FormHelper.ShowWarning(retPackageListEntity.msg, "产品获取");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "产品获取");
            }
        }

        public static string GetSealName(string packageName)
        {
            try
            {
                // Example: "A-B【x】" splits on '-' into "A" and "B【x】", and the part before '【' is
                // trimmed to "B". Names with no hyphen or more than one hyphen fall through to "".
                string[] strs = packageName.Split('-');
                if (strs.Length == 2)
                {
                    // If '【' is absent, Split returns the whole second part, which is then
                    // trimmed.
                    return (strs[1].Split('【'))[0].Trim();
                }
            }
            catch (Exception ex)
            { MyLogHelper.WriteLog("", packageName + "：" + ex.Message, "GetSealName"); }
            // Reached when the name does not split into exactly two parts, or after a null name
            // throws in Split and is logged with the name.
            return "";
        }
    }
}
