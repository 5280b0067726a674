/*
 * Fetches product lists by package or by item, then helps pick products out of a result. The two
 * GET methods return a RetEntity, with code "500" on an exception or a null reply. BindXsProjectCb
 * shows such a result in a combo box. GetCAProduct and GetSealProduct return the first product
 * whose type code is in a fixed set. IsCAProduct tests a single type code against its own set.
 */
using MitaVo;
using SyreRen.Form;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ElvaRio
{
    public class ProductApi
    {
        /// <summary>
        /// 获取产品项目列表
        /// </summary>
        /// <param name="packageId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<IList<ProductEntity>> GetProductListByPackageId(string packageId, string token)
        {
            RetEntity<IList<ProductEntity>> ret = new RetEntity<IList<ProductEntity>>();
            try
            {
                // packageId becomes the last path segment. parms stays empty, so the URL is the
                // path alone.
                string url = "/dev-api/jshr/product/package/" + packageId;
                string parms = "";
                string retJson = HttpWebHelper.GetReqData(url + parms, "", "get", token);
                // The raw reply is logged before deserializing, so it is kept even if parsing
                // fails.
                MyLogHelper.WriteLog("", retJson, "GetProductList");
                ret = JsonConvert.DeserializeObject<RetEntity<IList<ProductEntity>>>(retJson) ?? new RetEntity<IList<ProductEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetProductList");
            }
            return ret;
        }
        /// <summary>
        /// 获取产品项目列表
        /// </summary>
        /// <param name="itemId">项目id</param>
        /// <param name="type">产品类型</param>
        /// <param name="token">token</param>
        /// <returns></returns>
        public static RetEntity<IList<ProductEntity>> GetProductList(string itemId, string type, string producttype, string packageType, string trafficType, string useScope, string token)
        {
            RetEntity<IList<ProductEntity>> ret = new RetEntity<IList<ProductEntity>>();
            try
            {
                string url = "/dev-api/jshr/product/user/item";
                // "type" and "producttype" are sent as separate keys, and the remaining filters
                // follow in this order, concatenated unencoded.
                string parms = "?itemId=" + itemId + "&type=" + type + "&producttype=" + producttype + "&packageType=" + packageType + "&trafficType=" + trafficType + "&useScope=" + useScope;
                string retJson = HttpWebHelper.GetReqData(url + parms, "", "get", token);
                MyLogHelper.WriteLog("", retJson, "GetProductList");
                ret = JsonConvert.DeserializeObject<RetEntity<IList<ProductEntity>>>(retJson) ?? new RetEntity<IList<ProductEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetProductList");
            }
            return ret;
        }

        /// <summary>
        /// 绑定项目下拉列表
        /// </summary>
        /// <param name="cb"></param>
        public static void BindXsProjectCb(ComboBox cb, RetEntity<IList<ProductEntity>> retEntity)
        {
            try
            {
                // "505" is accepted as well as "200"; both bind the list. Any other code shows the
                // message as a warning.
                if (retEntity.code == "200" || retEntity.code == "505")
                {
                    IList<ProductEntity> lis = new List<ProductEntity>();
                    foreach (ProductEntity p in retEntity.data)
                    {
                        // Keeps the text between the first and second '-'. For example, "A-B"
                        // gives "B" and "A-B-C" also gives "B". A name without '-' throws, as does
                        // null data in the foreach, which skips the binding and shows a warning.
                        lis.Add(new ProductEntity() { name = p.name.Split('-')[1] });
                    }
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;
                    // "name" is used for both arguments, since each new entity has only its name
                    // set.
                    CbHelper.BindCb(cb, lis, "name", "name");
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "项目获取");
                }
            }
            catch (Exception ex)
            { FormHelper.ShowWarning(ex.Message, "项目获取"); }
        }

        /// <summary>
        /// 获取ca绑定产品
        /// </summary>
        /// <param name="retProductListEntity"></param>
        /// <returns></returns>
        public static ProductEntity GetCAProduct(RetEntity<IList<ProductEntity>> retProductListEntity)
        {
            // Returns the first match in list order with type "01" or "11", or null if there is
            // none. With no try here, null data throws to the caller.
            return retProductListEntity.data.Where(u => u.type == "01" || u.type == "11").FirstOrDefault();
        }

        /// <summary>
        /// 获取印章绑定产品
        /// </summary>
        /// <param name="retProductListEntity"></param>
        /// <returns></returns>
        public static ProductEntity GetSealProduct(RetEntity<IList<ProductEntity>> retProductListEntity)
        {
            // Same selection as GetCAProduct, using type codes "02", "05" or "22".
            return retProductListEntity.data.Where(u => u.type == "02" || u.type == "05" || u.type == "22").FirstOrDefault();
        }
        public static bool IsCAProduct(string producttype)
        {
            // An exact comparison against "01", "07" or "11". Null or any other string gives
            // false.
            return producttype == "01" || producttype == "07" || producttype == "11";
        }
    }
}
