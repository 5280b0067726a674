/*
 * Wraps the order backend's HTTP endpoints and fills WinForms grids, panels and tables from their
 * results. Most endpoint wrappers follow the same steps. Each builds a relative path and, for POST
 * or PUT, a JSON body from an entity, then calls HttpWebHelper.GetReqData with the caller's token
 * and deserializes the reply into RetEntity<T>. Any exception becomes code "500" with the
 * exception message, so callers branch on code == "200" instead of catching. The grid and panel
 * methods sit on top: they show a loading label or hide a button, call a wrapper inside
 * BackWorkHelper.Run's work delegate, and write rows or restore controls in its completion or
 * error delegate. The code-to-label lookups and the DataTable builders turn backend codes into
 * display text for the grids and for export, and state moves only through parameters, control Tags
 * and the passed entities, some of which are changed in place.
 */
using SyreRen.Common;
using ElvaRio;
using System;
using System.Collections.Generic;
using System.Linq;
using SyreRen.Http;
using MitaVo;
using Newtonsoft.Json;
using SyreRen.File;
using System.Threading.Tasks;
using SyreRen.BrabeNix;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using SyreRen.Form;
using SyreRen.EncDec;
using SyreRen.Log;
using System.Drawing;

namespace ElvaRio
{
    /// <summary>
    /// Holds only static methods and no fields, so calls from different forms share nothing except
    /// what they pass in. Results that later handlers need are left on dgv.Tag, row.Tag or the
    /// entity objects the caller supplied.
    /// </summary>
    public class OrderApi
    {
        /// <summary>
        /// Maps a business-type code to its display label by exact text match, and several codes
        /// share one label: 22, 24 and 25 give the same text, as do 51 and 52, and 32 and 35. An
        /// unknown code such as "99" falls through to the default and returns an empty string,
        /// which the order grids and the export then show as a blank cell.
        /// </summary>
        public static string GetOrderTypeName(string type)
        {
            string ret = "";
            // Null is turned into "" so that ToLower below cannot throw; the other name lookups
            // lack this guard and throw on null.
            if (string.IsNullOrEmpty(type))
            {
                type = "";
            }
            // Lower-casing only affects letters, and every case label is made of digits, so the
            // leading zero matters. "01" matches the first case, but "1" matches nothing and
            // returns "".
            switch (type.ToLower())
            {
                case "01": ret = "新办"; break;
                case "12": ret = "副锁加章"; break;
                case "21": ret = "证书补办"; break;
                case "22": ret = "签章补办"; break;
                case "24": ret = "签章补办"; break;
                case "25": ret = "签章补办"; break;
                case "23": ret = "签章修复"; break;
                case "03": ret = "延期"; break;
                case "41": ret = "变更名称"; break;
                case "42": ret = "变更签章"; break;
                case "43": ret = "变更"; break;
                case "45": ret = "水利升级"; break;
                case "46": ret = "证书升级"; break;
                case "05": ret = "换锁"; break;
                case "51": ret = "变更换锁"; break;
                case "52": ret = "变更换锁"; break;
                case "53": ret = "延期换锁"; break;
                case "06": ret = "退办"; break;
                case "07": ret = "临时锁"; break;
                case "31": ret = "延期新办"; break;
                case "35": ret = "延期发章"; break;
                case "32": ret = "延期发章"; break;
                case "33": ret = "延期水利"; break;
                case "26": ret = "签章补发"; break;
                default:break;
            }
            return ret;
        }
        /// <summary>
        /// Only "01" and "02" have labels, and any other value, including "1" or "2" without the
        /// leading zero, returns "". ListToDt uses this for its customer-type column.
        /// </summary>
        public static string GetCusTypeName(string type)
        {
            string ret = "";
            switch (type.ToLower())
            {
                case "01": ret = "单位"; break;
                case "02": ret = "个人"; break;
                default: break;
            }
            return ret;
        }
        /// <summary>
        /// Maps certificate status codes "3", "4", "5", "6" and "9" to labels for column 5 of the
        /// certificate grids. Other codes, such as "7", give an empty cell. A null status throws a
        /// NullReferenceException at ToLower, which stops the grid loop that called it at that row.
        /// </summary>
        public static string GetCertStatusName(string type)
        {
            string ret = "";
            switch (type.ToLower())
            {
                case "3": ret = "未下载"; break;
                case "4": ret = "激活"; break;
                case "5": ret = "冻结"; break;
                case "6": ret = "吊销"; break;
                case "9": ret = "待吊销"; break;
                default: break;
            }
            return ret;
        }
        //02待支付 03支付待确认 04待审核通过  5审核通过 6审核不通过 7生产中 9待收货 10完成 11退款中 12退款通过 13部分退款通过 14退款不通过
        public static string GetStatusName(string status)
        {
            // Matching is exact on the text, so codes carry no leading zero here: "2" gives the
            // to-be-paid label, but "02" as written in the comment above returns "". Code "8" and
            // anything above "14" have no case and show blank in column 6 of the order grid.
            string ret = "";
            switch (status.ToLower())
            {
                case "2": ret = "待支付"; break;
                case "3": ret = "支付待确认"; break;
                case "4": ret = "待审核"; break;
                case "5": ret = "审核通过"; break;
                case "6": ret = "审核不通过"; break;
                case "7": ret = "生产中"; break;
                case "9": ret = "待收货"; break;
                case "10": ret = "完成"; break;
                case "11": ret = "退款中"; break;
                case "12": ret = "退款通过"; break;
                case "13": ret = "部分退款通过"; break;
                case "14": ret = "退款不通过"; break;
                default: break;
            }
            return ret;
        }
        #region 创建订单
        /// <summary>
        /// Creates an order by POSTing the serialized entity, and data comes back as the order the
        /// backend returns. payTime is rewritten on the passed object itself, so the caller's
        /// entity also carries the new time after the call, even when the request then fails.
        /// </summary>
        public static RetEntity<OrderEntity> AddOrder(OrderEntity orderEntity, string token)
        {
            RetEntity<OrderEntity> retEntity = new RetEntity<OrderEntity>();
            try
            {
                // A non-empty payTime is replaced with the local time now, so whatever value the
                // caller put there is never sent; an empty payTime stays empty.
                if (!string.IsNullOrEmpty(orderEntity.payTime))
                {
                    // The logged time and the assigned time come from two separate DateTime.Now
                    // reads. When a second boundary falls between them, the log line can be one
                    // second earlier than the value sent.
                    LogHelper.WriteLog("payTime=",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                // When deserialization yields null, a fresh result with code "500" and no msg
                // replaces it, so callers can read code without a null check. The same fallback
                // follows the request in most wrappers below.
                retEntity = JsonConvert.DeserializeObject<RetEntity<OrderEntity>>(jsonObj) ?? new RetEntity<OrderEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                // If the request or the parse throws, retEntity is still the empty instance
                // created above. data then stays at its default, and only code and msg describe
                // the failure; the exception itself goes to LogHelper.
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 审核通过
        /// <summary>
        /// Approves an order by POSTing the whole serialized entity to the review path. The reply
        /// is read as RetEntity&lt;object&gt;, so callers get code, msg and an untyped data whose
        /// shape the backend decides.
        /// </summary>
        public static RetEntity<object> ShOrder(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order/shenhe";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 更新订单状态
        /// <summary>
        /// Sends only orderid and status "7". The UpdateOrder result is discarded, so a backend
        /// rejection passes silently.
        /// </summary>
        public static void UpdateOrderStatus( string orderid, string token)
        {
            try
            {
                // A fresh entity is built so that only orderid and status are filled in. In
                // GetStatusName, "7" is the code shown with the in-production label.
                OrderEntity orderEntity = new OrderEntity();
                orderEntity.orderid = orderid;
                orderEntity.status = "7";
                UpdateOrder(orderEntity, token);
            }
            catch (Exception ex)
            {
                // UpdateOrder catches and reports its own exceptions through code, so only
                // failures while building the entity can reach this handler.
                LogHelper.WriteLog(ex.Message, ex);
            }
        }
        #endregion
        #region 审核付款信息
        /// <summary>
        /// Confirms payment details with a PUT of the full entity to the pay review path. Failures
        /// map to "500" with the exception message, as in the other wrappers.
        /// </summary>
        public static RetEntity<object> UpdateOrderPay(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order/pay/shenhe";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "put", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion

        #region 更新订单
        /// <summary>
        /// General order update: a PUT of the whole serialized entity to the order path.
        /// UpdateOrderStatus calls it with an entity that has only id and status set.
        /// UpdaetOrderYbsl and UpdaetOrderYbsl2 PUT to the same path with their own trimmed
        /// entities.
        /// </summary>
        public static RetEntity<object> UpdateOrder(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "put", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        /// <summary>
        /// The serial number goes straight into the path; the int result meaning is left to the
        /// backend.
        /// </summary>
        public static RetEntity<int> CheckSerialNo(string serialNo, string token)
        {
            RetEntity<int> retEntity = new RetEntity<int>();
            try
            {
                string jsonParam = "";
                // serialNo becomes the last path segment exactly as passed. An empty value sends a
                // path ending in "/yw/", and a null value behaves the same way in string
                // concatenation.
                string url = "/dev-api/jshr/order/check/yw/" + serialNo;
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<int>>(jsonObj) ?? new RetEntity<int> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion

        #region 更新订单套餐
        public static RetEntity<object> UpdateOrderPackage(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order/package";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "put", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 获取订单详情
        public static RetEntity<OrderEntity> GetOrderDetail(string orderId, string token)
        {
            RetEntity<OrderEntity> retEntity = new RetEntity<OrderEntity>();
            try
            {
                string url = "/dev-api/jshr/order/" + orderId;
                string jsonObj = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<OrderEntity>>(jsonObj) ?? new RetEntity<OrderEntity> { code = "500" };
                // data is assumed to be non-null when code is "200"; a null body throws and the
                // catch turns it into "500".
                if (retEntity.code == "200")
                {
                    //添加三方，转账没有支付账号的情况
                    if (string.IsNullOrEmpty(retEntity.data.payAccountName))
                    {
                        retEntity.data.payAccountName = DicApi.GetNameByDictValue("pelbevo_order_paytype", retEntity.data.payType, token);
                    }
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 获取支付账号列表
        public static RetEntity<List<PayAccountEntity>> GetPayAccountList(PayAccountEntity accountEntity, string token)
        {
            RetEntity<List<PayAccountEntity>> retEntity = new RetEntity<List<PayAccountEntity>>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(accountEntity);
                string url = "/dev-api/jshr/account/item/orderpay/list";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<PayAccountEntity>>>(jsonObj) ?? new RetEntity<List<PayAccountEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 获取Dzf订单列表
        /// <summary>
        /// Fills the to-be-paid order grid; the phone number is masked before display. Paging and
        /// Tag handling follow GetDgvList.
        /// </summary>
        public static void GetDzfDgvList(DataGridView dgv, Label labLoading, OrderParamEntity orderParam, string token, Panel panFy = null)
        {
            try
            {
                // The loading label is shown and the old rows removed before Run is called, so the
                // grid stays empty while the request is outstanding.
                labLoading.Visible = true;
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                dgv.Rows.Clear();
                RetEntity<List<OrderEntity>> ret = new RetEntity<List<OrderEntity>>();
                BackWorkHelper.Run(() =>
                {
                    // Only the list request runs in the work delegate, and every grid and label
                    // change waits for the completion delegate. GetList reports failures through
                    // code instead of throwing.
                    ret = OrderApi.GetList(orderParam, token);
                }, () =>
                {
                    labLoading.Visible = false;
                    // Set before the code check, so after a failed load the Tag holds the failed
                    // result and its msg, not the previous page.
                    dgv.Tag = ret;
                    if (ret.code == "200")
                    {
                        List<int> nameRow = new List<int>();
                        foreach (var item in ret.data)
                        {
                            DataGridViewRow row = new DataGridViewRow();
                            row.Tag = item;
                            row.Height = 50;
                            // Rows.Add returns the index of the new row, which the cell writes
                            // below use. The grid must have at least seven columns, or Cells[6]
                            // throws.
                            int rowIndex = dgv.Rows.Add(row);
                            dgv.Rows[rowIndex].Cells[0].Value = OrderApi.GetOrderTypeName(item.ordertype);
                            dgv.Rows[rowIndex].Cells[1].Value = item.jbrName;
                            // Column 2 passes the handler's phone through StringHelper.HideMobile
                            // instead of showing it as stored. The full value stays reachable
                            // through the OrderEntity kept on the row.
                            dgv.Rows[rowIndex].Cells[2].Value = StringHelper.HideMobile(item.jbrTelphone);
                            dgv.Rows[rowIndex].Cells[3].Value = item.itemName;
                            dgv.Rows[rowIndex].Cells[4].Value = item.cusname;
                            // The order-source code is turned into its label by one DicApi call
                            // per row inside the completion delegate, so a page of 20 orders means
                            // 20 dictionary lookups before the grid is complete.
                            dgv.Rows[rowIndex].Cells[5].Value = DicApi.GetNameByDictValue("pelbevo_order_come", item.orderCom, token);
                            dgv.Rows[rowIndex].Cells[6].Value = item.createTime;
                        }
                        if (panFy != null)
                        {
                            // With pageSize 20, exactly 20 orders give (20+19)/20 = 1 page, and
                            // the pager is hidden. 21 orders give (21+19)/20 = 2 pages, and it is
                            // shown.
                            int pages = (ret.total + orderParam.pageSize - 1) / orderParam.pageSize;
                            panFy.Visible = pages > 1;
                            if (pages > 1)
                            {
                                panFy.Controls["labTotal"].Text = ret.total.ToString();
                                panFy.Controls["labPage"].Text = orderParam.pageNum.ToString() + "/" + pages.ToString();
                                // Next is enabled only below the last page and Prev only above
                                // page 1. On page 2 of 2, Next is off and Prev is on; on page 1 of
                                // 3, the reverse.
                                panFy.Controls["btnNext"].Enabled = orderParam.pageNum < pages;
                                panFy.Controls["btnPre"].Enabled = orderParam.pageNum > 1;
                            }
                        }
                        // nameRow is never filled in this method, so this loop does nothing here;
                        // it is kept in step with GetDgvList.
                        if (orderParam.statusCode == "21")
                        {
                            foreach (int index in nameRow)
                            {
                                int i = index;                                
                                new Task(() =>
                                {
                                    string szCx = OrderApi.GetSZcxk(dgv.Rows[i].Cells[1].Value.ToString());
                                    dgv.Rows[i].Cells[5].Value = szCx;
                                }).Start();
                            }
                        }
                    }
                    else
                    {
                        // Any non-"200" result lands here, including the "500" that GetList
                        // produces for network or parse failures, and its msg is shown under the
                        // order-list title.
                        FormHelper.ShowWarning(ret.msg, "订单列表获取");
                    }
                }, (Exception ex) =>
                {
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "订单列表获取");
                });
            }
            catch (Exception ex)
            {
                // Handles exceptions raised while preparing the grid or starting Run, and hides
                // the loading label so it does not stay on screen.
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "订单列表获取");
            }

        }
        #endregion

        #region 获取订单列表
        /// <summary>
        /// Loads one page of orders into the grid in the background. The response is kept in
        /// dgv.Tag and each row's order in row.Tag for later handlers.
        /// </summary>
        public static void GetDgvList(DataGridView dgv, Label labLoading, OrderParamEntity orderParam, string token, Panel panFy = null)
        {
            try
            {
                // Wrapping is switched on so long customer and project names fit the 50-pixel rows
                // set below. The label appears and the grid is emptied before any request is made.
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                labLoading.Visible = true;
                dgv.Rows.Clear();
                RetEntity<List<OrderEntity>> ret = new RetEntity<List<OrderEntity>>();
                BackWorkHelper.Run(() =>
                {
                    // GetList catches its own exceptions and returns code "500", so most request
                    // failures reach the completion delegate as a warning, not the error delegate.
                    ret = OrderApi.GetList(orderParam, token);
                }, () =>
                {
                    labLoading.Visible = false;
                    // Rows are cleared again on completion, so rows added while the request was in
                    // flight do not pile up with the new page.
                    dgv.Rows.Clear();
                    // Set before the code check, so after a failure the Tag carries the failed
                    // result and its msg instead of the previous page's data and total.
                    dgv.Tag = ret;
                    if (ret.code == "200")
                    {
                        // nameRow collects the grid indexes of rows whose column 5 is replaced
                        // after the grid is filled. An index is added only in the branches below,
                        // and only for rows that pass the glxmName and status test.
                        List<int> nameRow = new List<int>();
                        foreach (var item in ret.data)
                        {
                            DataGridViewRow row = new DataGridViewRow();
                            row.Tag = item;
                            row.Height = 50;
                            int rowIndex = dgv.Rows.Add(row);
                            // Columns 0 to 6 are the same for every statusCode: type label,
                            // customer name, project name, tgrName, package alias name, amount and
                            // status label.
                            dgv.Rows[rowIndex].Cells[0].Value = OrderApi.GetOrderTypeName(item.ordertype);
                            dgv.Rows[rowIndex].Cells[1].Value = item.cusname;
                            dgv.Rows[rowIndex].Cells[2].Value = item.itemName;
                            dgv.Rows[rowIndex].Cells[3].Value = item.tgrName;
                            dgv.Rows[rowIndex].Cells[4].Value = item.packageAliasName;
                            dgv.Rows[rowIndex].Cells[5].Value = item.jine;
                            dgv.Rows[rowIndex].Cells[6].Value = OrderApi.GetStatusName(item.status);
                            // statusCode "21" uses the wide grid layout: send type, key medium and
                            // create time sit in columns 7-9 and the action text goes in 10. Other
                            // codes put a time in 7 and the action in 8.
                            if (orderParam.statusCode == "21")
                            {
                                // sendLx "2" is shown as pickup directly; other values go through
                                // the send-type dictionary.
                                dgv.Rows[rowIndex].Cells[7].Value = item.sendLx== "2"? "自取":DicApi.GetNameByDictValue("pelbevo_send_type", item.sendLx, token);
                                // hasTelCa true shows the mobile label; false shows the key-device
                                // label.
                                dgv.Rows[rowIndex].Cells[8].Value = item.hasTelCa ? "移动" : "UKey";
                                dgv.Rows[rowIndex].Cells[9].Value = item.createTime;
                                if (orderParam.statusCode == "21" || orderParam.statusCode == "2")
                                {
                                    dgv.Rows[rowIndex].Cells[10].Value = "办理";
                                    // The glxmName only decides whether the row is queued. The
                                    // later lookup itself is done with the customer name in column
                                    // 1, not with glxmName.
                                    if (!string.IsNullOrEmpty(item.glxmName)&&item.status== "4")
                                    {
                                        nameRow.Add(rowIndex);
                                    }
                                }
                                else if (orderParam.statusCode == "3")
                                {
                                    dgv.Rows[rowIndex].Cells[10].Value = "详情";
                                }
                            }
                            else
                            {
                                // timelx "2" shows the finish time in column 7; any other value
                                // shows the pay time.
                                if (orderParam.timelx == "2")
                                {
                                    dgv.Rows[rowIndex].Cells[7].Value = item.finishTime;
                                }
                                else
                                {
                                    dgv.Rows[rowIndex].Cells[7].Value = item.payTime;
                                }
                                if (orderParam.statusCode == "21" || orderParam.statusCode == "2")
                                {
                                    dgv.Rows[rowIndex].Cells[8].Value = "办理";
                                    if (!string.IsNullOrEmpty(item.glxmName) && item.status == "4")
                                    {
                                        nameRow.Add(rowIndex);
                                    }
                                }
                                else if (orderParam.statusCode == "3")
                                {
                                    dgv.Rows[rowIndex].Cells[8].Value = "详情";
                                }
                            }
                        }
                        // The pager panel is optional. Callers that pass none still get the rows,
                        // but no total or page controls are updated.
                        if (panFy != null)
                        {
                            // Ceiling division: 45 orders at pageSize 20 gives (45+19)/20 = 3
                            // pages. A pageSize of 0 throws. The pager stays hidden for a single
                            // page.
                            int pages = (ret.total + orderParam.pageSize - 1) / orderParam.pageSize;
                            panFy.Visible = pages > 1;
                            if (pages > 1)
                            {
                                // Controls are looked up by name in panFy, so the panel must
                                // contain labTotal, labPage, btnNext and btnPre, or the indexer
                                // returns null and setting Text throws. On page 3 of 3 the page
                                // label reads "3/3".
                                panFy.Controls["labTotal"].Text = ret.total.ToString();
                                panFy.Controls["labPage"].Text = orderParam.pageNum.ToString() + "/" + pages.ToString();
                                panFy.Controls["btnNext"].Enabled = orderParam.pageNum < pages;
                                panFy.Controls["btnPre"].Enabled = orderParam.pageNum > 1;
                            }
                        }

                        // These lookups run on thread-pool tasks and post their cell writes back
                        // to the grid's thread, and column 5 is overwritten after the grid is
                        // filled. Rows are queued only for status "4" orders that have a glxmName.
                        if (orderParam.statusCode == "21")
                        {
                            foreach (int index in nameRow)
                            {
                                int i = index;
                                // The row object and its name are read before the task starts, so
                                // the task body never reads grid cells. Only the BeginInvoke
                                // callback touches the grid.
                                DataGridViewRow dgvRow = dgv.Rows[i];
                                string rowName = dgvRow.Cells[1].Value.ToString();
                                // Each queued row gets its own task, so the lookups run side by
                                // side and may finish in any order. Each result is written only to
                                // the row it was started for.
                                new Task(() =>
                                {
                                    string szCx = OrderApi.GetSZcxk(rowName);
                                    dgv.BeginInvoke(new Action(() =>
                                    {
                                        // A later reload clears the grid, which detaches this row
                                        // object, so its DataGridView becomes null. The check then
                                        // drops the stale result instead of writing it into a row
                                        // of the new page.
                                        if (dgvRow.DataGridView == dgv)
                                        {
                                            dgvRow.Cells[5].Value = szCx;
                                        }
                                    }));
                                }).Start();
                            }
                        }
                    }
                    else
                    {
                        FormHelper.ShowWarning(ret.msg, "订单列表获取");
                    }
                }, (Exception ex) =>
                {
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "订单列表获取");
                });
            }
            catch (Exception ex)
            {
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "订单列表获取");
            }          

        }
        #endregion
        /// <summary>
        /// Returns "共N个" when the lookup reports N&gt;0 records for the unit name, and "未注册" when
        /// it reports zero.
        /// </summary>
        public static string GetSZcxk(string name)
        {
            // total starts at 0 and info at "", so an empty response, or an exception before info
            // is assigned, returns "". An exception after the request returns the raw response
            // text.
            int total = 0;
            string info = "";
            try
            {
                // The name is concatenated into the query string without encoding. Any failure,
                // including a missing "infocnt", is swallowed, and the raw response or an empty
                // string is returned.
                string url = ConfigHelper.GetConfigValue("AlvorioSzUrl") + "/AlvorioSuZhouWebService/rest/infoToWangzhanaction/getTbdwinfo?type=17&danweiname=" + name + "&first=0&pagesize=15";
                info = HttpWebHelper.GetReqData(url, "", "get", "");
                if (string.IsNullOrEmpty(info))
                {
                }
                else
                {
                    // The reply is read as a Hashtable, and only its top-level "infocnt" value is
                    // used. For infocnt "3" the text is 共3个; for "0" or any negative count it is
                    // 未注册.
                    Hashtable RetInfo = JsonConvert.DeserializeObject<Hashtable>(info);
                    total = int.Parse(RetInfo["infocnt"].ToString());
                    if (total > 0)
                    {
                        info = "共" + total.ToString() + "个";
                    }
                    else
                    {
                        info = "未注册";
                    }
                }
            }
            catch (Exception)
            {
            }
            return info;
        }
        #region 订单导出
        public static RetEntity<List<OrderEntity>> GetExcelList(OrderParamEntity orderParam, string token)
        {
            RetEntity<List<OrderEntity>> retEntity = new RetEntity<List<OrderEntity>>();
            try
            {
                // Export query: no pageNum or pageSize are sent.
                string url = "/dev-api/jshr/order/admin/list1?statusCode=" + orderParam.statusCode + "&itemid=" + orderParam.itemid +
                 "&cusname=" + orderParam.cusname + "&status=" + orderParam.status + "&stime=" + orderParam.stime +
                 "&etime=" + orderParam.etime + "&banliId=" + orderParam.banliId + "&timelx=" + orderParam.timelx + "&jbrTelphone=" + orderParam.jbrTelphone+ "&orderCom=" + orderParam.orderCom + "&ordertype=" + orderParam.orderType;
                // Uses the same filter fields as GetList but hits the list1 path, and the whole
                // filtered result comes back in one response.
                string jsonObj = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<OrderEntity>>>(jsonObj) ?? new RetEntity<List<OrderEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                // Logged through MyLogHelper with the message only, under the GetTopList tag, so
                // the stack trace is not recorded here.
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetTopList");
            }
            return retEntity;
        }
        #endregion
        #region 获取订单列表
        /// <summary>
        /// All filter values are appended raw; a null value becomes an empty parameter.
        /// </summary>
        public static RetEntity<List<OrderEntity>> GetList(OrderParamEntity orderParam, string token)
        {
            RetEntity<List<OrderEntity>> retEntity = new RetEntity<List<OrderEntity>>();
            try
            {
                // pageNum and pageSize are ints turned into text, and the ordertype parameter is
                // filled from orderType. For statusCode "21", page 1 and size 20, the query starts
                // "statusCode=21&pageNum=1&pageSize=20&itemid=" and is followed by the other
                // filters.
                string url = "/dev-api/jshr/order/admin/list?statusCode=" + orderParam.statusCode + "&pageNum=" + orderParam.pageNum.ToString() + "&pageSize=" + orderParam.pageSize.ToString() + "&itemid=" + orderParam.itemid +
                    "&cusname=" + orderParam.cusname + "&status=" + orderParam.status + "&stime=" + orderParam.stime +
                    "&etime=" + orderParam.etime + "&banliId=" + orderParam.banliId + "&timelx=" + orderParam.timelx + "&jbrTelphone=" + orderParam.jbrTelphone + "&orderCom=" + orderParam.orderCom + "&ordertype=" + orderParam.orderType;
                string jsonObj = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<OrderEntity>>>(jsonObj) ?? new RetEntity<List<OrderEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetTopList");
            }
            return retEntity;
        }
        public static RetEntity<List<OrderEntity>> GetList2(OrderParamEntity orderParam, string token)
        {
            RetEntity<List<OrderEntity>> retEntity = new RetEntity<List<OrderEntity>>();
            try
            {
                // Same as GetList plus key, serial, user-code and payment-id filters. Values are
                // concatenated without URL encoding, so names containing '&' or '#' change the
                // query.
                string url = "/dev-api/jshr/order/admin/list2?statusCode=" + orderParam.statusCode + "&pageNum=" + orderParam.pageNum.ToString() + "&pageSize=" + orderParam.pageSize.ToString() + "&itemid=" + orderParam.itemid +
                    "&cusname=" + orderParam.cusname + "&status=" + orderParam.status + "&stime=" + orderParam.stime +
                    "&etime=" + orderParam.etime + "&banliId=" + orderParam.banliId + "&timelx=" + orderParam.timelx + "&jbrTelphone=" + orderParam.jbrTelphone + "&orderCom=" + orderParam.orderCom + "&ordertype=" + orderParam.orderType
                    + "&keyno=" + orderParam.keyno + "&serialno=" + orderParam.serialno + "&userCode=" + orderParam.userCode + "&payId=" + orderParam.payId;
                string jsonObj = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<OrderEntity>>>(jsonObj) ?? new RetEntity<List<OrderEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetTopList");
            }
            return retEntity;
        }
        public static RetEntity<List<OrderEntity>> GetWebList(OrderParamEntity orderParam, string token)
        {
            RetEntity<List<OrderEntity>> retEntity = new RetEntity<List<OrderEntity>>();
            try
            {
                // Takes fewer filters than GetList: no status, time range, handler or phone.
                string url = "/dev-api/jshr/order/zs/list?statusCode=" + orderParam.statusCode + "&pageNum=" + orderParam.pageNum.ToString() + "&pageSize=" + orderParam.pageSize.ToString() + "&itemid=" + orderParam.itemid +
                    "&cusname=" + orderParam.cusname + "&orderCom=" + orderParam.orderCom + "&ordertype=" + orderParam.orderType;
                string jsonObj = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<OrderEntity>>>(jsonObj) ?? new RetEntity<List<OrderEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetTopList");
            }
            return retEntity;
        }
            #endregion

            #region 发章系统待补办列表
            /// <summary>
            /// Lists pending seal reissues from the seal system by project and customer name. The
            /// button stays hidden until the query finishes.
            /// </summary>
            public static void GetDgvSealList(DataGridView dgv, Label labLoading, Button btn, string projectname, string customername)
        {
            try
            {
                // Declared outside Run so that the work delegate can replace it and the completion
                // delegate can read the replacement.
                RetEntity<List<XS_API_Business>> retEntity = new RetEntity<List<XS_API_Business>>();
                labLoading.Visible = true;
                // The search button is made visible again in the completion delegate, the error
                // delegate and the catch block, so each exit path restores it.
                btn.Visible = false;
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                dgv.Rows.Clear();
                BackWorkHelper.Run(() =>
                {
                    // SearchBuBan receives the two names exactly as typed, so an empty project or
                    // customer name is passed on unchanged and its meaning is left to that helper.
                    retEntity = SealApplyHelper.SearchBuBan(projectname, customername);
                }, () =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    if (retEntity.code == "200")
                    {
                        foreach (var item in retEntity.data)
                        {
                            DataGridViewRow row = new DataGridViewRow();
                            row.Tag = item;
                            row.Height = 50;
                            int rowIndex = dgv.Rows.Add(row);
                            dgv.Rows[rowIndex].Cells[0].Value = item.customername;
                            dgv.Rows[rowIndex].Cells[1].Value = item.keysn;
                            dgv.Rows[rowIndex].Cells[2].Value = item.successtime;
                            dgv.Rows[rowIndex].Cells[3].Value = item.bs_deadtime;
                        }
                        // Removes the default highlight after the fill, so no row looks chosen
                        // until the user clicks one. Unlike the order grids, dgv.Tag is not
                        // touched here.
                        dgv.ClearSelection();
                    }
                    else
                    {
                        FormHelper.ShowWarning(retEntity.msg, "查询发章系统待补办记录");
                    }
                }, (Exception ex) =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "查询发章系统待补办记录");
                });
            }
            catch (Exception ex)
            {
                btn.Visible = true;
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "查询发章系统待补办记录");
            }
        }
        #endregion
        #region 获取单位证件号名
        /// <summary>
        /// Looks up a unit's identification number by company name, with the name placed in the
        /// path as given. GetDgvCFCAListSL takes data as the id number whenever code is "200".
        /// </summary>
        public static RetEntity<string> GetZjhm(string cusname, string token)
        {
            RetEntity<string> retEntity = new RetEntity<string>();
            try
            {
                string jsonParam = "";
                string url = "/dev-api/jshr/order/query/zjhm/" + cusname;
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<string>>(jsonObj) ?? new RetEntity<string> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 查询中金锁证书列表
        /// <summary>
        /// Fills the certificate grid in the background. The button is hidden while the query runs
        /// and shown again on every exit path, so a second search cannot start mid-query.
        /// </summary>
        public static void SearchDgvCFCAList(DataGridView dgv, Label labLoading, Button btn, CFCAParmEntity parmEntity, string token)
        {
            try
            {
                // retEntity ends up holding the final query result: the history2 result, or the
                // history1 result when history2 came back "200" with an empty list.
                RetEntity<List<CertCxEntity>> retEntity = new RetEntity<List<CertCxEntity>>();
                RetEntity<List<CertCxEntity>> retEntity2 = new RetEntity<List<CertCxEntity>>();
                labLoading.Visible = true;
                btn.Visible = false;
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                dgv.Rows.Clear();
                BackWorkHelper.Run(() =>
                {
                    // history2 is tried first; history1 runs only when history2 succeeds with an
                    // empty list. A failed history2 is shown as is, with no fallback.
                    retEntity = OrderApi.GetCFCAList(parmEntity, token, "history2");
                    // Worked cases: history2 with "200" and 0 items runs history1; "200" with 3
                    // items shows those 3; "500" shows history2's message. A "200" reply whose
                    // data is null throws at Count inside the work delegate.
                    if (retEntity.code == "200"&&retEntity.data.Count==0)
                    {
                        retEntity = OrderApi.GetCFCAList(parmEntity, token, "history1");
                    }
                }, () =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    if (retEntity.code == "200")
                    {
                        foreach (var item in retEntity.data)
                        {
                            DataGridViewRow row = new DataGridViewRow();
                            row.Tag = item;
                            row.Height = 50;
                            int rowIndex = dgv.Rows.Add(row);
                            // Columns 0 to 3 are no, serial number, user name and project name,
                            // taken from the CertCxEntity stored on the row.
                            dgv.Rows[rowIndex].Cells[0].Value = item.no;
                            dgv.Rows[rowIndex].Cells[1].Value = item.serialno;
                            dgv.Rows[rowIndex].Cells[2].Value = item.username;
                            dgv.Rows[rowIndex].Cells[3].Value = item.itemname;
                            // Card numbers longer than 9 characters are split with two spaces
                            // after the ninth character to ease reading, e.g. "123456789ABC" shows
                            // as "123456789  ABC".
                            if (!string.IsNullOrEmpty(item.cardno) && item.cardno.Length > 9)
                            {
                                dgv.Rows[rowIndex].Cells[4].Value = item.cardno.Substring(0, 9) + "  " + item.cardno.Substring(9);
                            }
                            else
                            {
                                dgv.Rows[rowIndex].Cells[4].Value = item.cardno;
                            }
                            // Column 5 shows the status label from GetCertStatusName, columns 6
                            // and 7 show nobeforedate and noafterdate as sent, and column 8 shows
                            // keyno. The grid therefore needs nine columns.
                            dgv.Rows[rowIndex].Cells[5].Value = OrderApi.GetCertStatusName(item.status);
                            dgv.Rows[rowIndex].Cells[6].Value = item.nobeforedate;
                            dgv.Rows[rowIndex].Cells[7].Value = item.noafterdate;
                            dgv.Rows[rowIndex].Cells[8].Value = item.keyno;
                        }
                        dgv.ClearSelection();
                    }
                    else
                    {
                        // A failing history1 that ran after an empty history2 also ends here, and
                        // its message is the one shown.
                        FormHelper.ShowWarning(retEntity.msg, "证书查询");
                    }
                }, (Exception ex) =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "证书查询");
                });
            }
            catch (Exception ex)
            {
                btn.Visible = true;
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "证书查询");
            }
        }
        #endregion
        #region 查询中金锁证书列表
        public static void SearchDgvCFCAList2(DataGridView dgv, Label labLoading, Button btn, CFCAParmEntity parmEntity, string token)
        {
            try
            {
                RetEntity<List<CertCxEntity>> retEntity = new RetEntity<List<CertCxEntity>>();
                RetEntity<List<CertCxEntity>> retEntity2 = new RetEntity<List<CertCxEntity>>();
                labLoading.Visible = true;
                btn.Visible = false;
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                dgv.Rows.Clear();
                BackWorkHelper.Run(() =>
                {
                    // Same history2-then-history1 fallback as SearchDgvCFCAList; this grid only
                    // has no key-number column.
                    retEntity = OrderApi.GetCFCAList(parmEntity, token, "history2");
                    if (retEntity.code == "200" && retEntity.data.Count == 0)
                    {
                        retEntity = OrderApi.GetCFCAList(parmEntity, token, "history1");
                    }
                }, () =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    if (retEntity.code == "200")
                    {
                        foreach (var item in retEntity.data)
                        {
                            DataGridViewRow row = new DataGridViewRow();
                            // Writes columns 0 to 7 only, so a grid with eight columns is enough
                            // here, while SearchDgvCFCAList needs a ninth for keyno.
                            row.Tag = item;
                            row.Height = 50;
                            int rowIndex = dgv.Rows.Add(row);
                            dgv.Rows[rowIndex].Cells[0].Value = item.no;
                            dgv.Rows[rowIndex].Cells[1].Value = item.serialno;
                            dgv.Rows[rowIndex].Cells[2].Value = item.username;
                            dgv.Rows[rowIndex].Cells[3].Value = item.itemname;
                            if (!string.IsNullOrEmpty(item.cardno) && item.cardno.Length > 9)
                            {
                                dgv.Rows[rowIndex].Cells[4].Value = item.cardno.Substring(0, 9) + "  " + item.cardno.Substring(9);
                            }
                            else
                            {
                                dgv.Rows[rowIndex].Cells[4].Value = item.cardno;
                            }
                            dgv.Rows[rowIndex].Cells[5].Value = OrderApi.GetCertStatusName(item.status);
                            dgv.Rows[rowIndex].Cells[6].Value = item.nobeforedate;
                            dgv.Rows[rowIndex].Cells[7].Value = item.noafterdate;
                        }
                        dgv.ClearSelection();
                    }
                    else
                    {
                        FormHelper.ShowWarning(retEntity.msg, "证书查询");
                    }
                }, (Exception ex) =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "证书查询");
                });
            }
            catch (Exception ex)
            {
                btn.Visible = true;
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "证书查询");
            }
        }
        #endregion
        #region 获取中金锁证书列表
        /// <summary>
        /// Plain certificate list: a single history1 query with no history2 attempt and no
        /// fallback, filling columns 0 to 7 in the same layout as SearchDgvCFCAList2.
        /// </summary>
        public static void GetDgvCFCAList(DataGridView dgv,Label labLoading,Button btn, CFCAParmEntity parmEntity, string token)
        {
            try
            {
                RetEntity<List<CertCxEntity>> retEntity = new RetEntity<List<CertCxEntity>>();
                labLoading.Visible = true;
                btn.Visible = false;
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                dgv.Rows.Clear();
                BackWorkHelper.Run(() =>
                {
                    retEntity = OrderApi.GetCFCAList(parmEntity, token, "history1");
                }, () =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    if (retEntity.code == "200")
                    {
                        foreach (var item in retEntity.data)
                        {
                            DataGridViewRow row = new DataGridViewRow();
                            row.Tag = item;
                            row.Height = 50;
                            int rowIndex = dgv.Rows.Add(row);
                            dgv.Rows[rowIndex].Cells[0].Value = item.no;
                            dgv.Rows[rowIndex].Cells[1].Value = item.serialno;
                            dgv.Rows[rowIndex].Cells[2].Value = item.username;
                            dgv.Rows[rowIndex].Cells[3].Value = item.itemname;
                            // A card number of 9 characters or fewer is shown unchanged. A
                            // 10-character one such as "ABCDEFGHIJ" becomes "ABCDEFGHI  J". A null
                            // or empty value goes straight into the cell.
                            if (!string.IsNullOrEmpty(item.cardno) && item.cardno.Length > 9)
                            {
                                dgv.Rows[rowIndex].Cells[4].Value = item.cardno.Substring(0, 9) + "  " + item.cardno.Substring(9);
                            }
                            else
                            {
                                dgv.Rows[rowIndex].Cells[4].Value = item.cardno;
                            }
                            dgv.Rows[rowIndex].Cells[5].Value = OrderApi.GetCertStatusName(item.status);
                            dgv.Rows[rowIndex].Cells[6].Value = item.nobeforedate;
                            dgv.Rows[rowIndex].Cells[7].Value = item.noafterdate;
                           
                        }
                        dgv.ClearSelection();
                    }
                    else
                    {
                        FormHelper.ShowWarning(retEntity.msg, "证书查询");
                    }
                }, (Exception ex) =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "证书查询");
                });
            }
            catch (Exception ex)
            {
                btn.Visible = true;
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "证书查询");
            }
                    
        }
        #endregion
        #region 获取中金锁证书列表水利专用
        /// <summary>
        /// Lists certificates for the water-project variant: a plain history1 query, then, when a
        /// subscriber name is given, a second query with the name tagged by id number, with both
        /// results merged.
        /// </summary>
        public static void GetDgvCFCAListSL(DataGridView dgv, Label labLoading, Button btn, CFCAParmEntity parmEntity, string token)
        {
            try
            {
                RetEntity<List<CertCxEntity>> retEntity = new RetEntity<List<CertCxEntity>>();
                RetEntity<List<CertCxEntity>> retEntity2 = new RetEntity<List<CertCxEntity>>();
                labLoading.Visible = true;
                btn.Visible = false;
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                dgv.Rows.Clear();
                BackWorkHelper.Run(() =>
                {
                    // The first query always runs with the caller's filters as given, and its
                    // result is kept even when the second step is skipped.
                    retEntity = OrderApi.GetCFCAList(parmEntity, token, "history1");
                    if (!string.IsNullOrEmpty(parmEntity.subscribername))
                    {
                        // When no id number was supplied, it is looked up by company name through
                        // GetZjhm; if that fails the second query is skipped and only the plain
                        // result is shown.
                        if (string.IsNullOrEmpty(parmEntity.identificationno))
                        {
                            RetEntity<string> retEntity3 = GetZjhm(parmEntity.subscribername, token);
                            if (retEntity3.code == "200")
                            {
                                // The id number is written into the caller's parmEntity, so it
                                // stays set after this call and the GetZjhm lookup is skipped on
                                // the next use of the same object.
                                parmEntity.identificationno = retEntity3.data;
                            }
                        }
                        if (!string.IsNullOrEmpty(parmEntity.identificationno))
                        {
                            // The second query appends "@<id number>@jssldzztb" to subscribername.
                            // This changes the caller's parmEntity, so a second call with the same
                            // object would append again.
                            parmEntity.subscribername += "@" + parmEntity.identificationno + "@jssldzztb";
                            retEntity2 = OrderApi.GetCFCAList(parmEntity, token, "history1");
                            // Code is forced to "200" so the merged list is shown even if the
                            // first query failed; it falls back to "500" only when both queries
                            // gave no data.
                            retEntity.code = "200";
                            // Merge examples: 3 rows from the first query and 2 from the second
                            // give 5 rows. A failed first query with null data and 2 second-query
                            // rows gives those 2 under code "200". Null from both gives "500",
                            // keeping the first query's msg.
                            if (retEntity.data!= null)
                            {                                
                                if (retEntity2.data != null)
                                {
                                    retEntity.data.AddRange(retEntity2.data);
                                }
                            }
                            else
                            {
                                retEntity.data = retEntity2.data;
                                if (retEntity.data==null)
                                {
                                    retEntity.code = "500";
                                }
                            }
                        }
                    }
                }, () =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    if (retEntity.code == "200")
                    {
                        // After a merge, data lists the first query's rows followed by the second
                        // query's rows, and the grid keeps that order.
                        foreach (var item in retEntity.data)
                        {
                            DataGridViewRow row = new DataGridViewRow();
                            row.Tag = item;
                            row.Height = 50;
                            int rowIndex = dgv.Rows.Add(row);
                            dgv.Rows[rowIndex].Cells[0].Value = item.no;
                            dgv.Rows[rowIndex].Cells[1].Value = item.serialno;
                            dgv.Rows[rowIndex].Cells[2].Value = item.username;
                            dgv.Rows[rowIndex].Cells[3].Value = item.itemname;
                            if (!string.IsNullOrEmpty(item.cardno) && item.cardno.Length > 9)
                            {
                                dgv.Rows[rowIndex].Cells[4].Value = item.cardno.Substring(0, 9) + "  " + item.cardno.Substring(9);
                            }
                            else
                            {
                                dgv.Rows[rowIndex].Cells[4].Value = item.cardno;
                            }
                            dgv.Rows[rowIndex].Cells[5].Value = OrderApi.GetCertStatusName(item.status);
                            dgv.Rows[rowIndex].Cells[6].Value = item.nobeforedate;
                            dgv.Rows[rowIndex].Cells[7].Value = item.noafterdate;
                        }
                        dgv.ClearSelection();
                    }
                    else
                    {
                        FormHelper.ShowWarning(retEntity.msg, "证书查询");
                    }
                }, (Exception ex) =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "证书查询");
                });
            }
            catch (Exception ex)
            {
                btn.Visible = true;
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "证书查询");
            }

        }
        #endregion
        #region 中金锁证书列表
        /// <summary>
        /// methodName is appended to the path as is; callers pass "history1" or "history2".
        /// </summary>
        public static RetEntity<List<CertCxEntity>> GetCFCAList(CFCAParmEntity parmEntity, string token,string methodName="history1")
        {
            RetEntity<List<CertCxEntity>> retEntity = new RetEntity<List<CertCxEntity>>();
            try
            {
                // POSTs the serialized filter entity to the chosen path. With the default
                // methodName the path ends in "/cfca/history1", and any other text is appended the
                // same way.
                string url = "/dev-api/jshr/cfcayw/cfca/"+ methodName;
                string jsonParam = JsonConvert.SerializeObject(parmEntity);
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<CertCxEntity>>>(jsonObj) ?? new RetEntity<List<CertCxEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 订单验收
        /// <summary>
        /// Records the acceptance quantity and moves the status forward by the rules below.
        /// UpdaetOrderYbsl2 sends the same fields but keeps the caller's status as given.
        /// </summary>
        public static RetEntity<object> UpdaetOrderYbsl(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Only orderid, status, ybsl and, when present, oldcspname go into the PUT body;
                // the rest of the passed order is not sent.
                OrderEntity order = new OrderEntity();
                // Worked cases: orderCom "01", status "9" and sendLx "1" go out as "7". The same
                // order with sendLx "2" goes out as "9". orderCom "02" with status "9" goes out as
                // "10", whatever sendLx is.
                order.orderid = orderEntity.orderid;
                order.status = orderEntity.status;
                order.ybsl = orderEntity.ybsl;
                // Source "02" orders at status "9" move straight to "10".
                if (orderEntity.orderCom=="02"&&orderEntity.status == "9")
                {
                    order.status = "10";
                }
                // Otherwise any order whose sendLx is not "2" is sent with status "7"; sendLx "2"
                // keeps the status as given.
                else if (orderEntity.sendLx!="2")
                {
                    order.status = "7";
                }
                // oldcspname is copied only when non-empty, so an empty or null value leaves the
                // trimmed entity's own default for that field.
                if (!string.IsNullOrEmpty(orderEntity.oldcspname))
                {
                    order.oldcspname = orderEntity.oldcspname;
                }
                string jsonParam = JsonConvert.SerializeObject(order);
                string url = "/dev-api/jshr/order";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "put", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg =  ex.Message;
                // The method name is prefixed to the logged message so that failures from the two
                // acceptance variants can be told apart in the log.
                LogHelper.WriteLog("UpdaetOrderYbsl="+ex.Message, ex);
            }
            return retEntity;
        }
        /// <summary>
        /// Sends the same trimmed entity as UpdaetOrderYbsl, with orderid, status, ybsl and an
        /// optional oldcspname, but passes the caller's status unchanged, so the caller decides the
        /// next state.
        /// </summary>
        public static RetEntity<object> UpdaetOrderYbsl2(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                OrderEntity order = new OrderEntity();
                order.orderid = orderEntity.orderid;
                order.status = orderEntity.status;
                order.ybsl = orderEntity.ybsl;
                if (!string.IsNullOrEmpty(orderEntity.oldcspname))
                {
                    order.oldcspname = orderEntity.oldcspname;
                }
                string jsonParam = JsonConvert.SerializeObject(order);
                string url = "/dev-api/jshr/order";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "put", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog("UpdaetOrderYbsl2=" + ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 换锁次数查询
        /// <summary>
        /// Returns code "200" only when the old key number has no earlier lock swap of this order
        /// type.
        /// </summary>
        public static RetEntity<string> GetHsNumByKeyNo(string ordertype, string oldkeyno, string token)
        {
            RetEntity<string> retEntity = new RetEntity<string>();
            try
            {
                string jsonParam = "";
                // Both values go into the query string as given. An empty oldkeyno sends
                // "oldkeyno=", and what that counts is left to the backend.
                string url = "/dev-api/jshr/order/num?ordertype=" + ordertype + "&oldkeyno=" + oldkeyno;
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<string>>(jsonObj) ?? new RetEntity<string> { code = "500" };
                if (retEntity.code == "200")
                {
                    // The backend returns the count as a string; any positive count is rewritten
                    // into a "500" failure so callers block a second lock swap. Non-numeric data
                    // throws and ends up as "500" with the parse message.
                    if (int.Parse( retEntity.data)>0)
                    {
                        // For example, data "0" keeps code "200" and the swap may go ahead, while
                        // data "2" becomes "500" with the already-swapped message. The count stays
                        // in data either way.
                        retEntity.code = "500";
                        retEntity.msg = "当前锁已经换过，不能重复更换！";
                    }
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion 
        #region 创建付款订单码
        /// <summary>
        /// Requests a payment code for the order; paytype defaults to "01".
        /// </summary>
        public static RetEntity<object> CreateBar(string orderid, string token, string paytype = "01")
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Only orderid and payType are set on the entity that is posted, and data comes
                // back untyped, in whatever shape the backend returns for the payment code.
                OrderEntity order = new OrderEntity();
                order.orderid = orderid;
                order.payType = paytype;
                string jsonParam = JsonConvert.SerializeObject(order);
                string url = "/dev-api/jshr/order/pay";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
                if (retEntity.code == "200")
                {
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 创建付款订单码2
        /// <summary>
        /// Variant that posts to the v2 pay path. The payment account id goes in paymentId and the
        /// app type in apptype, and no payType is set.
        /// </summary>
        public static RetEntity<object> CreateBarNew(string accountId, string orderid,string appType, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                OrderEntity order = new OrderEntity();
                order.orderid = orderid;
                order.paymentId = accountId;
                order.apptype = appType;
                string jsonParam = JsonConvert.SerializeObject(order);
                string url = "/dev-api/jshr/order/pay/v2";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
                if (retEntity.code == "200")
                {
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 查询订单是否支付
        /// <summary>
        /// Asks the backend for one order's status by id, with the id placed in the path. data is
        /// untyped, so callers interpret it themselves.
        /// </summary>
        public static RetEntity<object> IsPay(string orderid, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // The built order is not sent; the status request carries only the order id in the
                // path.
                OrderEntity order = new OrderEntity();
                order.orderid = orderid;
                order.payType = "01";
                string jsonParam = "";
                string url = "/dev-api/jshr/order/" + orderid + "/status";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 发票申请列表
        /// <summary>
        /// Lists invoice requests for one order and invoice type, both sent as query parameters. A
        /// null value becomes an empty parameter in the concatenation.
        /// </summary>
        public static RetEntity<List<YwFpEntity>> GetFpList(YwFpEntity entity, string token)
        {
            RetEntity<List<YwFpEntity>> retEntity = new RetEntity<List<YwFpEntity>>();
            try
            {
                string jsonParam = "";
                string url = "/dev-api/jshr/fpinfo/c/list?orderid=" + entity.orderid+ "&fpType="+ entity.fpType;
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "get", token);
                // There is no null fallback on this line, so a reply that deserializes to null
                // makes this method return null instead of a "500" result.
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<YwFpEntity>>>(jsonObj);               
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        /// <summary>
        /// Pages invoice records by customer name and gmfMc. string.Format writes a null string
        /// argument as empty text, so an unset filter is sent as an empty parameter.
        /// </summary>
        public static RetEntity<List<YwFpEntity>> GetUserFpList(OrderParamEntity paramEntity, string token)
        {
            RetEntity<List<YwFpEntity>> retEntity = new RetEntity<List<YwFpEntity>>();
            try
            {
                string jsonParam = "";
                // The total filter is sent as well as the paging values.
                string url = string.Format("/dev-api/jshr/fpinfo/c/userfplist?cusname={0}&gmfMc={1}&pageNum={2}&pageSize={3}&total={4}", paramEntity.cusname, paramEntity.gmfMc, paramEntity.pageNum, paramEntity.pageSize, paramEntity.total);
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<YwFpEntity>>>(jsonObj) ?? new RetEntity<List<YwFpEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        /// <summary>
        /// Fetches the business records of one order, with orderId as the only query parameter.
        /// </summary>
        public static RetEntity<List<YwEntity>> GetYwList(YwEntity entity, string token)
        {
            RetEntity<List<YwEntity>> retEntity = new RetEntity<List<YwEntity>>();
            try
            {
                string jsonParam = "";
                string url = "/dev-api/jshr/yw/c/list?orderId=" + entity.orderId ;
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<YwEntity>>>(jsonObj) ?? new RetEntity<List<YwEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region list-datatable
        /// <summary>
        /// Turns order records into a DataTable for export, one row per order. Cells are looked up
        /// by column name, so each name here must match the Columns.Add text exactly.
        /// </summary>
        public static DataTable ListToDt(List<OrderEntity> lis,string token)
        {
            // Columns are added by name only, which gives each the default string type. The names
            // are the Chinese headers that the export shows.
            DataTable dt = new DataTable();
            dt.Columns.Add("业务类型");
            dt.Columns.Add("用户类型");
            dt.Columns.Add("用户名称");
            dt.Columns.Add("证件号码");
            dt.Columns.Add("所属项目");
            dt.Columns.Add("签章名称");
            dt.Columns.Add("产品包");
            dt.Columns.Add("办理年限");
            dt.Columns.Add("赠送月份");
            dt.Columns.Add("办理数量");  
            dt.Columns.Add("CA锁金额"); 
            dt.Columns.Add("证书金额");
            dt.Columns.Add("签章金额");
            dt.Columns.Add("付款金额");
            dt.Columns.Add("退款金额");
            dt.Columns.Add("付款方式");
            dt.Columns.Add("订单来源");
            dt.Columns.Add("经办人");
            dt.Columns.Add("联系方式");
            dt.Columns.Add("邮箱");
            dt.Columns.Add("发票");
            dt.Columns.Add("办理时间");
            dt.Columns.Add("办理人");
            dt.Columns.Add("办理状态");
            dt.Columns.Add("快递单号");
            dt.Columns.Add("备注");
            // A null list throws here, before any row is built. An empty list returns a table with
            // the 26 headers and no rows.
            foreach (var item in lis)
            {
                DataRow dr = dt.NewRow();
                // Business-type and customer-type codes go through this class's label maps, so
                // unknown codes give blank cells rather than raw codes.
                dr["业务类型"] = GetOrderTypeName(item.ordertype);
                dr["用户类型"] = GetCusTypeName(item.custype);
                dr["用户名称"] = item.cusname;
                dr["证件号码"] = item.cuszjhm;
                dr["所属项目"] = item.itemName;
                dr["产品包"] = item.packageName;
                dr["办理年限"] = item.year;
                dr["赠送月份"] = item.freemonth;
                dr["办理数量"] = item.num;                
                dr["CA锁金额"] = item.suoSellJe;
                dr["证书金额"] = item.caSellJe;
                dr["签章金额"] = item.qzSellJe;
                dr["付款金额"] = item.jine;
                dr["退款金额"] = item.returnJine;
                // Every dictionary lookup in the loop is a separate call with the token, so export
                // time grows with row count times four.
                dr["付款方式"] = DicApi.GetNameByDictValue("pelbevo_order_paytype", item.payType, token);
                dr["订单来源"] = DicApi.GetNameByDictValue("pelbevo_order_come", item.orderCom, token);
                dr["经办人"] = item.jbrName;
                dr["联系方式"] = item.jbrTelphone;
                dr["邮箱"] = item.jbrEmail;
                dr["发票"] = DicApi.GetNameByDictValue("pelbevo_need_fp", item.needfp, token);
                // The handling-time column is filled from payTime, not from finishTime.
                dr["办理时间"] = item.payTime;
                dr["办理人"] = item.banli;
                dr["办理状态"] = DicApi.GetNameByDictValue("pelbevo_ddzt", item.status, token);
                dr["快递单号"] = item.sendNo;
                dr["备注"] = item.bz;
                // Set last, but the value lands in the column declared after 所属项目, because
                // DataTable columns keep their declaration order.
                dr["签章名称"] = item.qzName;

                dt.Rows.Add(dr);
            }
            return dt;
        }
        /// <summary>
        /// Turns refund records into a DataTable for export. Column names double as row keys below,
        /// so a renamed column has to be renamed in both places.
        /// </summary>
        public static DataTable ReturnListToDt(List<ReturnEntity> lis, string token)
        {
            // The refund-reason dictionary is fetched once before the loop, so each row lookup
            // runs in memory instead of calling the backend again.
            RetEntity<IList<DicEntity>> dicList = DicApi.GetDicListByType("pelbevo_tbyy", token);
            // Nine columns in display order. The loop below fills each one by name, so a misspelt
            // key throws an ArgumentException for that row.
            DataTable dt = new DataTable();
            dt.Columns.Add("业务类型");           
            dt.Columns.Add("用户名称");
            dt.Columns.Add("所属项目");
            dt.Columns.Add("退款数量");
            dt.Columns.Add("退款金额");
            dt.Columns.Add("退款原因");
            dt.Columns.Add("当前状态");
            dt.Columns.Add("操作时间");
            dt.Columns.Add("申请人");                    
            foreach (var item in lis)
            {
                DataRow dr = dt.NewRow();
                dr["业务类型"] = GetOrderTypeName(item.ordertype);
                dr["用户名称"] = item.cusname;
                dr["所属项目"] = item.itemName;
                dr["退款数量"] = item.num;
                dr["退款金额"] = item.money;
                // Throws if the reason value has no entry in the dictionary, or if the dictionary
                // call failed and data is null; one such row aborts the whole export.
                dr["退款原因"] = dicList.data.Where(u => u.DictValue == item.reason).FirstOrDefault().DictLabel;
                // Status labels come from ReturnApi.GetStatusName, not from this class's
                // GetStatusName.
                dr["当前状态"] = ReturnApi.GetStatusName(item.status)  ;
                dr["操作时间"] = item.createtime;
                dr["申请人"] = item.sqUser;
                dt.Rows.Add(dr);
            }
            return dt;
        }
        #endregion
        #region 获取登记表附件数据
        /// <summary>
        /// Builds a single string that carries the registration-form attachments of an order as
        /// base64 images. fileUrl is prefixed verbatim to each stored filePath.
        /// </summary>
        public static RetEntity<object> GetXsSealData(OrderEntity orderEntity,string fileUrl)
        {            
            // Makes no backend call: each image is read through ImageHelper from fileUrl joined to
            // the stored filePath, with no separator added between them.
            RetEntity<object> retEntity = new RetEntity<object>();
            string fileInfo = "";
            try
            {
                List<OrderFileEntity> orderFiles = orderEntity.orderFiles;
                // Unit customers send file types 11, 12 and 13; custype "02" swaps in 14 and 18. A
                // type with no matching file is silently skipped, so the result can be empty with
                // code "200".
                string[] fileTypelis = new string[] { "11", "12", "13" };
                if (orderEntity.custype == "02")
                {
                    fileTypelis = new string[] { "14","18" };
                }
                foreach (string fileType in fileTypelis)
                {
                    // Only the first file of each type is used, and later files with the same
                    // fileType are ignored.
                    OrderFileEntity file = orderFiles.Where(u => u.fileType == fileType).FirstOrDefault();
                    if (file!=null)
                    {
                        string img = ImageHelper.ImageToBase64(fileUrl + file.filePath);
                        // Each entry is "<fileType minus its first character>-<fileName>,<base64>"
                        // and entries are joined by '|'; for type "12" and name "a.jpg" the entry
                        // starts "2-a.jpg,". The trailing '|' is trimmed after the loop.
                        fileInfo += file.fileType.Substring(1) + "-"+file.fileName+"," + img+"|";
                    }
                }
                // Example: custype "01" with files of types 11 and 13 gives two entries, one
                // starting "1-" and one starting "3-", joined by a single '|'. Any custype other
                // than "02", including null, uses the 11, 12, 13 list.
                retEntity.code = "200";
                retEntity.data = fileInfo.Trim('|');
            }
            catch (Exception ex)
            {
                // On failure only msg is set and code keeps its default, which a caller comparing
                // with "200" treats as failure. A null orderFiles list also ends here.
                retEntity.msg = ex.Message;
            }
            return retEntity;
        }
        #endregion
        #region 是否存在未完成的新办订单
        /// <summary>
        /// Posts the serialized order to the unfinish path and reads an int from data. Failures
        /// become "500", as elsewhere.
        /// </summary>
        public static RetEntity<int> ExsitUnFinish(OrderEntity orderEntity, string token)
        {
            RetEntity<int> retEntity = new RetEntity<int>();
            try
            {
              
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order/unfinish";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<int>>(jsonObj) ?? new RetEntity<int> { code = "500" };
              
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion

        #region 查询证书是否存在换锁订单
        /// <summary>
        /// Checks for a lock-swap order on the old key number, which is sent as a path segment. The
        /// answer is a bool in data, so callers need code as well to tell a failed call apart.
        /// </summary>
        public static RetEntity<bool> ExsitHs(string oldkeyno, string token)
        {
            RetEntity<bool> retEntity = new RetEntity<bool>();
            try
            {
                string jsonParam = "";
                string url = "/dev-api/jshr/order/huansuo/" + oldkeyno;
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<bool>>(jsonObj) ?? new RetEntity<bool> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region  企业订单修改
        /// <summary>
        /// Toggles read-only and background colour together, so a field looks editable only when it
        /// can be edited. The controls are found by name, and a missing name is shown as a warning.
        /// </summary>
        public static void QyUpdateOrderDbr(Panel panel, bool enable)
        {
            try
            {
                ((TextBox)panel.Controls["txtDbrName"]).ReadOnly = !enable;
                ((TextBox)panel.Controls["txtDbrZjhm"]).ReadOnly = !enable;
                if (enable)
                {
                    ((TextBox)panel.Controls["txtDbrName"]).BackColor = Color.White;
                    ((TextBox)panel.Controls["txtDbrZjhm"]).BackColor = Color.White;
                }
                else
                {
                    ((TextBox)panel.Controls["txtDbrName"]).BackColor = Color.WhiteSmoke;
                    ((TextBox)panel.Controls["txtDbrZjhm"]).BackColor = Color.WhiteSmoke;
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "单位信息修改");
            }
        }
        /// <summary>
        /// Reads the name and id fields before the background call, so later edits to the textboxes
        /// do not affect the request. The edit button stays hidden until the result arrives.
        /// </summary>
        public static void UpdateOrderDbr(Panel panel, string orderid, string token)
        {
            try
            {                
                RetEntity<object> retObjEntity = new RetEntity<object>();
                OrderEntity orderEntity = new OrderEntity();
                orderEntity.orderid = orderid;
                orderEntity.cusname = ((TextBox)panel.Controls["txtDbrName"]).Text;
                orderEntity.cuszjhm= ((TextBox)panel.Controls["txtDbrZjhm"]).Text;
                // btnEditDw is hidden while the save runs so it cannot be pressed twice. On
                // success it stays hidden and btnEditDwQy appears; on failure or exception it
                // comes back.
                panel.Controls["btnEditDw"].Visible = false;
                BackWorkHelper.Run(() =>
                {
                    // Sent through UpdateDw with orderid, cusname and cuszjhm taken from the Dbr
                    // textboxes, so this flow writes the same order fields as the unit flow.
                    retObjEntity = OrderApi.UpdateDw(orderEntity, token);
                }, () =>
                {
                    if (retObjEntity.code == "200")
                    {
                        panel.Controls["btnEditDwQy"].Visible = true;
                        // Locks both fields again and greys them out only after a confirmed "200".
                        // A failed save leaves them editable for another try.
                        QyUpdateOrderDbr(panel, false);
                        FormHelper.ShowSuccess("修改成功-单位信息修改");
                    }
                    else
                    {
                        panel.Controls["btnEditDw"].Visible = true;
                        FormHelper.ShowWarning(retObjEntity.msg, "单位信息修改");
                    }
                }, (Exception ex) =>
                {
                    panel.Controls["btnEditDw"].Visible = true;
                    FormHelper.ShowWarning(ex.Message, "单位信息修改");
                });
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "单位信息修改");
            }
        }
        /// <summary>
        /// With edit_zjhm false, the id field keeps its Enabled state while its ReadOnly and colour
        /// still follow enable.
        /// </summary>
        public static void QyUpdateOrderDw(Panel panel, bool enable,bool edit_zjhm=true)
        {
            try
            {
                ((TextBox)panel.Controls["txtDwName"]).Enabled = enable;
                if (edit_zjhm)
                {
                    ((TextBox)panel.Controls["txtDwZjhm"]).Enabled = enable;
                }
               
                ((TextBox)panel.Controls["txtDwName"]).ReadOnly = !enable;
                ((TextBox)panel.Controls["txtDwZjhm"]).ReadOnly = !enable;
                if (enable)
                {
                    ((TextBox)panel.Controls["txtDwName"]).BackColor= Color.White;
                    ((TextBox)panel.Controls["txtDwZjhm"]).BackColor= Color.White;
                }
                else
                {
                    ((TextBox)panel.Controls["txtDwName"]).BackColor = Color.WhiteSmoke;
                    ((TextBox)panel.Controls["txtDwZjhm"]).BackColor = Color.WhiteSmoke;
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "单位信息修改");
            }
        }
        /// <summary>
        /// Same flow as UpdateOrderDbr over the unit fields; both send through UpdateDw.
        /// </summary>
        public static void UpdateOrderDw(Panel panel, string orderid, string token)
        {
            try
            {                
                RetEntity<object> retObjEntity = new RetEntity<object>();
                OrderEntity orderEntity = new OrderEntity();
                orderEntity.orderid = orderid;
                orderEntity.cusname = ((TextBox)panel.Controls["txtDwName"]).Text;
                orderEntity.cuszjhm= ((TextBox)panel.Controls["txtDwZjhm"]).Text;               
                panel.Controls["btnEditDw"].Visible = false;
                BackWorkHelper.Run(() =>
                {
                    retObjEntity = OrderApi.UpdateDw(orderEntity, token);
                }, () =>
                {
                    if (retObjEntity.code == "200")
                    {
                        panel.Controls["btnEditDwQy"].Visible = true;
                        // edit_zjhm is left at its default of true, so after a save both fields
                        // end up disabled as well as read-only.
                        QyUpdateOrderDw(panel, false);
                        FormHelper.ShowSuccess("修改成功-单位信息修改");
                    }
                    else
                    {
                        panel.Controls["btnEditDw"].Visible = true;
                        FormHelper.ShowWarning(retObjEntity.msg, "单位信息修改");
                    }
                }, (Exception ex) =>
                {
                    panel.Controls["btnEditDw"].Visible = true;
                    FormHelper.ShowWarning(ex.Message, "单位信息修改");
                });
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "单位信息修改");
            }
        }
        /// <summary>
        /// PUTs the serialized entity to the unit path. The two panel flows above fill only
        /// orderid, cusname and cuszjhm on it.
        /// </summary>
        public static RetEntity<object> UpdateDw(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
              
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order/dw";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "put", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
              
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 实名认证修改订单
        /// <summary>
        /// Posts the serialized order to the rzstatus update path, with the usual "500" mapping on
        /// failure.
        /// </summary>
        public static RetEntity<object> RzDw(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order/admin/update/order/rzstatus";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };

            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion

        #region  企业订单发票修改
        /// <summary>
        /// Invoice fields live in the nested panFpInfo panel, while the need-invoice checklist sits
        /// on the outer panel.
        /// </summary>
        public static void QyUpdateOrderFp(Panel panel, bool enable)
        {
            // The checklist is enabled or disabled, while the seven textboxes are toggled between
            // read-only and editable. A missing panFpInfo or textbox name throws and is shown as a
            // warning.
            try
            {
                ((CheckedListBox)panel.Controls["chkNeedFp"]).Enabled = enable;
                ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_nssbh"]).ReadOnly = !enable;
                ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_mc"]).ReadOnly = !enable;
                ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwdz"]).ReadOnly = !enable;
                ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwdh"]).ReadOnly = !enable;
                ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwyh"]).ReadOnly = !enable;
                ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwzh"]).ReadOnly = !enable;
                ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dzyx"]).ReadOnly = !enable;
                if (enable)
                {
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_nssbh"]).BackColor = Color.White;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_mc"]).BackColor = Color.White;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwdz"]).BackColor = Color.White;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwdh"]).BackColor = Color.White;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwyh"]).BackColor = Color.White;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwzh"]).BackColor = Color.White;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dzyx"]).BackColor = Color.White;
                }
                else
                {
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_nssbh"]).BackColor = Color.WhiteSmoke;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_mc"]).BackColor = Color.WhiteSmoke;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwdz"]).BackColor = Color.WhiteSmoke;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwdh"]).BackColor = Color.WhiteSmoke;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwyh"]).BackColor = Color.WhiteSmoke;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwzh"]).BackColor = Color.WhiteSmoke;
                    ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dzyx"]).BackColor = Color.WhiteSmoke;
                }

            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "发票信息修改");
            }
        }
        /// <summary>
        /// All fields are read on the UI thread before the background call, so the request matches
        /// what was on screen when Save was pressed.
        /// </summary>
        public static void UpdateOrderFp(Panel panel, string orderid, string token)
        {
            try
            {                
                RetEntity<object> retObjEntity = new RetEntity<object>();
                OrderEntity orderEntity = new OrderEntity();
                orderEntity.orderid = orderid;
                // needcafp is built from the checked items through DicApi.GetChkVal. The seven
                // buyer fields come from the nested panFpInfo panel.
                orderEntity.needcafp = DicApi.GetChkVal(((CheckedListBox)panel.Controls["chkNeedFp"]));
                orderEntity.gmfNssbh = ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_nssbh"]).Text;
                orderEntity.gmfMc= ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_mc"]).Text;
                orderEntity.gmfDz = ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwdz"]).Text;
                orderEntity.gmfDh = ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwdh"]).Text;
                orderEntity.gmfYh = ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwyh"]).Text;
                orderEntity.gmfZh = ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dwzh"]).Text;
                orderEntity.gmfDzyx = ((TextBox)panel.Controls["panFpInfo"].Controls["txtGmf_dzyx"]).Text;
                // btnEditFp is hidden while saving. Success shows btnEditFpQy and locks the fields
                // through QyUpdateOrderFp; failure or exception brings btnEditFp back.
                panel.Controls["btnEditFp"].Visible = false;
                BackWorkHelper.Run(() =>
                {
                    retObjEntity = OrderApi.UpdateFp(orderEntity, token);
                }, () =>
                {
                    if (retObjEntity.code == "200")
                    {
                        panel.Controls["btnEditFpQy"].Visible = true;
                        QyUpdateOrderFp(panel, false);
                        FormHelper.ShowSuccess("修改成功-发票信息修改");
                    }
                    else
                    {
                        panel.Controls["btnEditFp"].Visible = true;
                        FormHelper.ShowWarning(retObjEntity.msg, "发票信息修改");
                    }
                }, (Exception ex) =>
                {
                    panel.Controls["btnEditFp"].Visible = true;
                    FormHelper.ShowWarning(ex.Message, "发票信息修改");
                });
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "发票信息修改");
            }
        }
        #endregion
        #region 寄送信息修改
        /// <summary>
        /// Posts the serialized entity to the send-information update path. Unlike UpdateDw and
        /// UpdateFp, this call is a POST.
        /// </summary>
        public static RetEntity<object> UpdateSend(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order/update/send";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion

        #region 取消寄送
        public static RetEntity<object> QxSend(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Only orderid is used, as a path segment. The rest of the entity is ignored and
                // the POST body is empty.
                string url = "/dev-api/jshr/order/reset/send/"+orderEntity.orderid;
                string jsonObj = HttpWebHelper.GetReqData(url, "", "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        /// <summary>
        /// PUTs the invoice data. UpdateOrderFp fills orderid, needcafp and the seven gmf fields
        /// before calling this.
        /// </summary>
        public static RetEntity<object> UpdateFp(OrderEntity orderEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonParam = JsonConvert.SerializeObject(orderEntity);
                string url = "/dev-api/jshr/order/fp";
                string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "put", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #region 复核附件上传
        /// <summary>
        /// Picks an image and previews it first, then uploads. Choosing nothing returns before any
        /// UI change. The preview stays even if the upload fails.
        /// </summary>
        public static void UpdateOrderFj(PictureBox picBtn, PictureBox pictureBox, List<OrderFileEntity> orderFiles, string fileType, string token)
        {
            RetEntity<object> retObjEntity = new RetEntity<object>();
            string imgPath = FileHelper.SelectImg("", 884);
            if (string.IsNullOrEmpty(imgPath))
            {
                return;
            }
            PicHelper.LoadImg(pictureBox, imgPath);
            // picBtn stays hidden during the upload and is shown again in both the completion and
            // the error delegate.
            picBtn.Visible = false;
            BackWorkHelper.Run(() =>
            {
                // The first attachment with the given fileType is the one updated. It is the
                // caller's own list entry, so its filePath changes through UpdateFj.
                OrderFileEntity fileEntity = orderFiles.Where(u => u.fileType == fileType).FirstOrDefault();
                if (fileEntity!= null)
                {
                    retObjEntity = OrderApi.UpdateFj(imgPath, fileEntity, token);
                }
                else
                {
                    // A missing attachment of this type leaves code unset, so the completion step
                    // shows this message as a warning.
                    retObjEntity.msg = "未获取到附件信息！";
                }
            }, () =>
            {
                picBtn.Visible = true;
                if (retObjEntity.code == "200")
                {
                    FormHelper.ShowSuccess("修改成功-重新上传");
                }
                else
                {
                    FormHelper.ShowWarning(retObjEntity.msg, "重新上传");
                }
            }, (Exception ex) =>
            {
                picBtn.Visible = true;
                FormHelper.ShowWarning(ex.Message, "重新上传");
            });
        }
        /// <summary>
        /// Uploads the file first, then sends the new path in a PUT. The passed entity's filePath
        /// is changed even if the PUT then fails.
        /// </summary>
        public static RetEntity<object> UpdateFj(string imgPath, OrderFileEntity orderFileEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // The upload comes first, and the PUT runs only when it returns "200", so a failed
                // upload leaves the stored attachment record unchanged.
                RetEntity<FileEntity> retEntity0 = FileApi.UpLoad(imgPath, token);
                if (retEntity0.code == "200")
                {
                    orderFileEntity.filePath = retEntity0.data.FilePath;
                    // The whole attachment entity is sent with its new path, so its other fields
                    // go out as they are held in the caller's list.
                    string jsonParam = JsonConvert.SerializeObject(orderFileEntity);
                    string url = "/dev-api/jshr/order/fj";
                    string jsonObj = HttpWebHelper.GetReqData(url, jsonParam, "put", token);
                    retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
                }
                else
                {
                    // An upload failure copies only the message; code stays unset and is not
                    // "200".
                    retEntity.msg = retEntity0.msg;
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region  生产状态校验
        /// <summary>
        /// Returns false and warns on any non-"200" result, including network errors mapped to
        /// "500".
        /// </summary>
        public static bool CheckSc(string orderid, string token)
        {
            // Starts as true and turns false only on a result other than exactly "200". Any other
            // code, including a different success-like value, blocks the caller and shows msg.
            bool val = true;
            RetEntity<object> retEntity = CheckScRet(orderid, token);
            if (retEntity.code!="200")
            {
                val = false;
                FormHelper.ShowWarning(retEntity.msg, "操作员校验");
            }            
            return val;
        }
        /// <summary>
        /// Returns the production check's result without a warning box. CheckSc calls it and adds
        /// the warning for a code other than "200".
        /// </summary>
        public static RetEntity<object> CheckScRet(string orderid, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string url = "/dev-api/jshr/order/check/shenchan/" + orderid;
                string jsonObj = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
        #region 获取印章类型
        /// <summary>
        /// Looks up the seal type for a key number placed in the path as given. data is untyped.
        /// </summary>
        public static RetEntity<object> GetKeySealType(string keyno, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string url = "/dev-api/jshr/yw/query/seals/type/" + keyno;
                string jsonObj = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        /// <summary>
        /// Looks up a user code by phone number through the system user path, with the number
        /// placed in the path as given.
        /// </summary>
        public static RetEntity<object> GetKhjlUserCode(string tel, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string url = "/dev-api/system/user/khjl/info/usercode/" + tel;
                string jsonObj = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(jsonObj) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return retEntity;
        }
        #endregion
    }
}
