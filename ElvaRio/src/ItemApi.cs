/*
 * Fetches item and dictionary records over HTTP and binds them to WinForms combo boxes. The fetch
 * methods share one pattern: a relative url, HttpWebHelper.GetReqData with the token, Json.NET
 * into a RetEntity, and code "500" with the exception message on failure. Two of them wrap a
 * single-item reply into a one-element list so the list binder can show it. The binders accept
 * "200" or "505" as success, except the token overload of BindCb, which fetches the user's list
 * itself and accepts only "200". For long lists that overload hands filtering to Cb_TextUpdate,
 * which reads the full list back from the combo box Tag.
 */
using MitaVo;
using SyreRen.Form;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ElvaRio
{
    public static class ItemApi
    {
        public static RetEntity<IList<ItemEntity>> GetItemListByUserId(string token)
        {
            RetEntity<IList<ItemEntity>> retEntity = new RetEntity<IList<ItemEntity>>();
            try
            {
                string url = "/dev-api/jshr/item/c/user/list";
                string returnText = HttpWebHelper.GetReqData(url, "", "get", token);
                // The raw reply is logged before parsing, so the text is on record even if
                // deserialization then throws.
                MyLogHelper.WriteLog("", returnText, "GetItemListByUserId");
                retEntity = JsonConvert.DeserializeObject<RetEntity<IList<ItemEntity>>>(returnText) ?? new RetEntity<IList<ItemEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetItemListByUserId");
            }

            return retEntity;
        }

        public static RetEntity<ItemEntity> GetItemByID(string id, string token)
        {
            RetEntity<ItemEntity> retEntity = new RetEntity<ItemEntity>();
            try
            {
                // The id is interpolated into the path unescaped.
                string url = $"/dev-api/jshr/item/{id}";
                string returnText = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<ItemEntity>>(returnText) ?? new RetEntity<ItemEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetItemByID");
            }

            return retEntity;
        }

        public static RetEntity<IList<DicEntity>> GetDicProductList(string itemid, string token)
        {
            RetEntity<IList<DicEntity>> retEntity = new RetEntity<IList<DicEntity>>();
            try
            {
                string url = $"/dev-api/system/dict/data/product/list/{itemid}";
                string returnText = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<IList<DicEntity>>>(returnText) ?? new RetEntity<IList<DicEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetDicListByType");
            }

            return retEntity;
        }

        public static RetEntity<ItemEntity> GetItemBySerialNumber(string orgid, string serialNumber, string token)
        {
            RetEntity<ItemEntity> retEntity = new RetEntity<ItemEntity>();
            try
            {
                // This is the same endpoint GetItemListBySerialNumber calls; that method reshapes
                // the single-item reply into a list.
                string url = $"/dev-api/jshr/item/info/{serialNumber}";
                string returnText = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<ItemEntity>>(returnText) ?? new RetEntity<ItemEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetItemBySerialNumber");
            }

            return retEntity;
        }

        public static RetEntity<ItemEntity> GetZSItemBySerialNumber(string zhushouid, string serialNumber, string token)
        {
            RetEntity<ItemEntity> retEntity = new RetEntity<ItemEntity>();
            try
            {
                // The path places serialNumber before zhushouid, the reverse of the parameter
                // order.
                string url = $"/dev-api/jshr/item/info/zs/{serialNumber}/{zhushouid}";
                string returnText = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<ItemEntity>>(returnText) ?? new RetEntity<ItemEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetZSItemBySerialNumber");
            }

            return retEntity;
        }

        public static RetEntity<IList<ItemEntity>> GetZSItemListBySerialNumber(string zhushouid, string serialNumber, string token)
        {
            RetEntity<IList<ItemEntity>> ret = new RetEntity<IList<ItemEntity>>();
            try
            {
                string url = $"/dev-api/jshr/item/info/zs/{serialNumber}/{zhushouid}";
                string returnText = HttpWebHelper.GetReqData(url, "", "get", token);
                // This fetch has no null fallback. A null result throws on the next line and ends
                // up in the catch as code "500".
                RetEntity<ItemEntity> retEntity = JsonConvert.DeserializeObject<RetEntity<ItemEntity>>(returnText);
                ret.code = retEntity.code;
                ret.msg = retEntity.msg;
                // Only codes 200 and 505 get data. Any other code still copies code and msg, but
                // data stays null. For example, code "200" with one item gives a one-element list.
                if (retEntity.code == "200" || retEntity.code == "505")
                {
                    // Wrapping the single item lets BindListCb bind it. With one element,
                    // BindListCb inserts no placeholder, so the item is selected at once.
                    IList<ItemEntity> items = new List<ItemEntity>();
                    items.Add(retEntity.data);
                    ret.data = items;
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetZSItemListBySerialNumber");
            }

            return ret;
        }

        public static RetEntity<IList<ItemEntity>> GetItemListBySerialNumber(string orgid, string serialNumber, string token)
        {
            RetEntity<IList<ItemEntity>> ret = new RetEntity<IList<ItemEntity>>();
            try
            {
                string url = $"/dev-api/jshr/item/info/{serialNumber}";
                string returnText = HttpWebHelper.GetReqData(url, "", "get", token);
                // The raw reply is logged under the same tag used for errors, so both appear
                // together in the log.
                MyLogHelper.WriteLog("", returnText, "GetItemBySerialNumber");
                RetEntity<ItemEntity> retEntity = JsonConvert.DeserializeObject<RetEntity<ItemEntity>>(returnText);
                ret.code = retEntity.code;
                ret.msg = retEntity.msg;
                if (retEntity.code == "200" || retEntity.code == "505")
                {
                    IList<ItemEntity> items = new List<ItemEntity>();
                    items.Add(retEntity.data);
                    ret.data = items;
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetItemBySerialNumber");
            }

            return ret;
        }

        public static RetEntity<IList<ItemEntity>> GetOtherCAItem(string type, string name, string token)
        {
            RetEntity<IList<ItemEntity>> retEntity = new RetEntity<IList<ItemEntity>>();
            try
            {
                // Both type and name are interpolated into the path unescaped.
                string url = $"/dev-api/jshr/item/info/{type}/{name}";
                string returnText = HttpWebHelper.GetReqData(url, "", "get", token);
                MyLogHelper.WriteLog("", returnText, "GetOtherCAItem");
                retEntity = JsonConvert.DeserializeObject<RetEntity<IList<ItemEntity>>>(returnText) ?? new RetEntity<IList<ItemEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetOtherCAItem");
            }

            return retEntity;
        }

        /// <summary>
        /// Binds a single-item reply as a one-entry list, with id as the value and name as the
        /// display text. On any code other than 200 or 505 it shows the server's msg as a warning
        /// instead.
        /// </summary>
        public static void BindCb(ComboBox cb, RetEntity<ItemEntity> retEntity)
        {
            try
            {
                if (retEntity.code == "200" || retEntity.code == "505")
                {
                    IList<ItemEntity> items = new List<ItemEntity>();
                    items.Add(retEntity.data);
                    // DropDownList blocks free typing, so the user can only pick the bound entry.
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;
                    CbHelper.BindCb(cb, items, "id", "name");
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "项目获取");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "项目获取");
            }
        }

        public static void BindListCb(ComboBox cb, RetEntity<IList<ItemEntity>> retEntity)
        {
            try
            {
                if (retEntity.code == "200" || retEntity.code == "505")
                {
                    IList<ItemEntity> itemList = retEntity.data;
                    // A placeholder with an empty id is added only when there is a real choice to
                    // make; a single item is bound alone. For example, 3 items show as 4 entries
                    // with the placeholder first. The insert goes into retEntity.data itself, so
                    // the caller's list gains the placeholder too.
                    if (itemList.Count > 1)
                    {
                        itemList.Insert(0, new ItemEntity { id = "", name = "--请选择--" });
                    }
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;
                    CbHelper.BindCb(cb, itemList, "id", "name");
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "项目获取");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from null data, ends as a warning and does not
                // propagate to the form.
                FormHelper.ShowWarning(ex.Message, "项目获取");
            }
        }

        /// <summary>
        /// Fetches the current user's item list with the token and picks a binding style by list
        /// size.
        /// </summary>
        public static void BindCb(ComboBox cb, string token)
        {
            try
            {
                RetEntity<IList<ItemEntity>> retEntity = GetItemListByUserId(token);
                if (retEntity.code == "200")
                {
                    IList<ItemEntity> itemList = retEntity.data;
                    // Above 60 items, the box becomes editable and is filled with ListItem entries
                    // directly instead of through CbHelper, so typing can narrow it. For example,
                    // 61 items take this branch and 60 take the fixed list below. No placeholder
                    // is added in this branch.
                    if (itemList.Count > 60)
                    {
                        cb.DropDownStyle = ComboBoxStyle.DropDown; ;
                        foreach (var item in itemList)
                        {
                            ListItem listItem = new ListItem(item.id, item.name);
                            cb.Items.Add(listItem);
                        }
                        // The full list is kept in Tag because Cb_TextUpdate clears Items on every
                        // text change and rebuilds them from Tag. Tag must stay a List<ItemEntity>
                        // for the cast there to succeed.
                        cb.TextUpdate += Cb_TextUpdate;
                        cb.Tag = itemList;
                    }
                    else
                    {
                        
                        // Uses the same placeholder rule as BindListCb: inserted only for two or
                        // more items, and into the fetched list itself.
                        if (itemList.Count > 1)
                        {
                            itemList.Insert(0, new ItemEntity { id = "", name = "--请选择--" });
                        }
                        cb.DropDownStyle = ComboBoxStyle.DropDownList;
                        CbHelper.BindCb(cb, itemList, "id", "name");
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "项目获取");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "项目获取");
            }
        }

        /// <summary>
        /// Filters the editable box on each text change, keeping items whose name contains the
        /// typed text. string.Contains is ordinal, so the match is case-sensitive.
        /// </summary>
        private static void Cb_TextUpdate(object sender, EventArgs e)
        {
            ComboBox ComboBox_CB_TYPE = sender as ComboBox;
            string find = ComboBox_CB_TYPE.Text;
            List<ItemEntity> allListModel = (List<ItemEntity>)ComboBox_CB_TYPE.Tag;
            // Items are cleared before filtering. When nothing matches, the list stays empty and
            // the drop-down is not opened.
            ComboBox_CB_TYPE.Items.Clear();

            // For example, with names "Alpha" and "Beta" and typed text "ta", only "Beta" is
            // re-added. An empty text matches every item.
            var result = allListModel.Where(q => q.name.Contains(find));

            if (result.Count() > 0)
            {
                foreach (var item in result)
                {
                    ListItem listItem = new ListItem(item.id, item.name);
                    ComboBox_CB_TYPE.Items.Add(listItem);
                }

                // Moves the caret back to the end of the typed text so the next keystroke appends,
                // then opens the list to show the matches.
                ComboBox_CB_TYPE.SelectionStart = ComboBox_CB_TYPE.Text.Length;
                ComboBox_CB_TYPE.Cursor = Cursors.Default;
                ComboBox_CB_TYPE.DroppedDown = true;
            }
        }
    }
}
