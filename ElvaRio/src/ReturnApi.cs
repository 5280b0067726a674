/*
 * Wraps the server endpoints for return (退办) and refund requests and fills WinForms grids with
 * their results. Each request method builds a path under /dev-api/jshr and calls
 * HttpWebHelper.GetReqData with the path, a JSON or empty body, the HTTP verb and the caller's
 * token. The reply is deserialized into a RetEntity, and any exception becomes code "500" carrying
 * the exception message; callers treat "200" as success. The grid methods either take a list
 * already loaded or run a list request through BackWorkHelper.Run, then add one 50-pixel-high row
 * per item with the item kept in row.Tag. The class has no fields, so calls share nothing beyond
 * what the grids themselves hold.
 */
using MitaVo;
using SyreRen.Form;
using SyreRen.Http;
using SyreRen.Log;
using SyreRen.BrabeNix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ElvaRio
{
    public class ReturnApi
    {

        /// <summary>
        /// 将申请状态转换为名称
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static string GetStatusName(string status)
        {
            // Any status other than "0" to "7" keeps this empty string, so an unknown code shows
            // as a blank cell.
            string result = "";
            // status must not be null, because ToLower is called on it; for these digit codes
            // lowering changes nothing. Example: "0" gives 待审核 (pending review), "6" gives 完成
            // (completed) and "7" gives 退款失败 (refund failed).
            switch (status.ToLower())
            {
                case "0":
                    result = "待审核";
                    break;
                case "1":
                    result = "业务审核通过";
                    break;
                case "2":
                    result = "业务审核不通过";
                    break;
                case "3":
                    result = "财务审核通过";
                    break;
                case "4":
                    result = "财务审核不通过";
                    break;
                case "5":
                    result = "退款中";
                    break;
                case "6":
                    result = "完成";
                    break;
                case "7":
                    result = "退款失败";
                    break;
            }
            return result;
        }

        /// <summary>
        /// 提交申请退办款
        /// </summary>
        /// <param name="returnEntity"></param>
        /// <returns></returns>
        public static RetEntity<object> ApplyReturn(ReturnEntity returnEntity, string token)
        {
            // Created before the try so the catch block has an entity to mark with "500" even when
            // serialization or the request throws before any reply is parsed.
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonData = JsonConvert.SerializeObject(returnEntity);
                // Relative path with a POST of the serialized entity; TbSh uses the same path,
                // verb and body.
                string url = "/dev-api/jshr/orderreturn/order";
                string retData = HttpWebHelper.GetReqData(url, jsonData, "post", token);
                // If the body is empty, DeserializeObject returns null without throwing, and
                // callers get a "500" entity.
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                // On failure the caller gets code "500" and the exception text in msg instead of
                // an exception, and the error is logged with LogHelper.
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return retEntity;
        }

        /// <summary>
        /// Loads one page of return requests matching orderParam; GetDgvList reads the returned
        /// data list and total.
        /// </summary>
        public static RetEntity<List<ReturnEntity>> GetList(OrderParamEntity orderParam, string token)
        {
            RetEntity<List<ReturnEntity>> retEntity = new RetEntity<List<ReturnEntity>>();
            try
            {
                // Values are concatenated as they are, so a null field yields an empty parameter
                // such as "cusname="; timelx is always sent as 1. Example: statusCode "0", pageNum
                // 1, pageSize 10 start the query as "?status=0&pageNum=1&pageSize=10".
                string par = "?status=" + orderParam.statusCode + "&pageNum=" + orderParam.pageNum + "&pageSize=" + orderParam.pageSize + "&itemid=" + orderParam.itemid + "&cusname=" + orderParam.cusname + "&stime=" + orderParam.stime + "&etime=" + orderParam.etime + "&timelx=1";
                string url = "/dev-api/jshr/orderreturn/c/list";
                // GET with an empty body, so the filters travel only in the query string.
                string retData = HttpWebHelper.GetReqData(url + par, "", "get", token); ;
                retEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<List<ReturnEntity>>>(retData) ?? new RetEntity<List<ReturnEntity>> { code = "500" };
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
        /// 详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static RetEntity<ReturnEntity> GetReturnDetail(string id, string token)
        {
            RetEntity<ReturnEntity> retEntity = new RetEntity<ReturnEntity>();
            try
            {
                // The id is the last path segment and is inserted without any change.
                string url = "/dev-api/jshr/orderreturn/c/" + id;
                string retData = HttpWebHelper.GetReqData(url, "", "get", token); ;
                retEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<ReturnEntity>>(retData) ?? new RetEntity<ReturnEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                // Unlike the other request methods here, this one logs through MyLogHelper,
                // passing the method name as the last argument.
                MyLogHelper.WriteLog("", ex.Message, "GetReturnDetail");
            }

            return retEntity;
        }

        #region UI操作

        /// <summary>
        /// 列表显示
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="orderParam"></param>
        public static void GetDgvList(DataGridView dgv, Label labLoading, OrderParamEntity orderParam, string token, Panel panFy = null)
        {
            // Shows labLoading, then passes BackWorkHelper.Run three delegates: the first fetches
            // the page, the second rebuilds the grid, the third reports an exception. labLoading
            // is hidden again on each of these paths and in the outer catch.
            try
            {
                labLoading.Visible = true;
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                // This captured local carries the result from the fetch delegate to the display
                // delegate.
                RetEntity<List<ReturnEntity>> retEntity = new RetEntity<List<ReturnEntity>>();
                BackWorkHelper.Run(() =>
                {
                    retEntity = GetList(orderParam, token);
                }, () =>
                {
                    labLoading.Visible = false;
                    // Rows are cleared only in the display delegate, so the previous page stays
                    // visible while the request runs. dgv.Tag keeps the whole response, including
                    // total.
                    dgv.Rows.Clear();
                    dgv.Tag = retEntity;

                    if (retEntity.code == "200")
                    {
                        // Column order is fixed: order type name, customer, item, quantity,
                        // amount, status name, creation time, applicant, then action text, so the
                        // grid needs at least nine columns.
                        foreach (var item in retEntity.data)
                        {
                            DataGridViewRow row = new DataGridViewRow();
                            // The row keeps its ReturnEntity in Tag, so the source item can be
                            // read back from the row.
                            row.Tag = item;
                            row.Height = 50;
                            int index = dgv.Rows.Add(row);
                            dgv.Rows[index].Cells[0].Value = OrderApi.GetOrderTypeName(item.ordertype);
                            dgv.Rows[index].Cells[1].Value = item.cusname;
                            dgv.Rows[index].Cells[2].Value = item.itemName;
                            dgv.Rows[index].Cells[3].Value = item.num;
                            dgv.Rows[index].Cells[4].Value = item.money;
                            dgv.Rows[index].Cells[5].Value = GetStatusName(item.status);
                            dgv.Rows[index].Cells[6].Value = item.createtime;
                            dgv.Rows[index].Cells[7].Value = item.sqUser;

                            // With no status filter the action column reads 详情 (details); with any
                            // filter it reads 办理 (handle).
                            if (string.IsNullOrEmpty(orderParam.statusCode))
                            {
                                dgv.Rows[index].Cells[8].Value = "详情";
                            }
                            else
                            {
                                dgv.Rows[index].Cells[8].Value = "办理";
                            }
                        }

                        // Paging controls are touched only when a panel is passed, and only after
                        // a successful reply.
                        if (panFy != null)
                        {
                            // Ceiling division: total 25 with pageSize 10 gives (25 + 9) / 10 = 3
                            // pages, and total 20 gives 29 / 10 = 2. pageSize must be above zero,
                            // or the division throws.
                            int totalPage = (retEntity.total + orderParam.pageSize - 1) / orderParam.pageSize;
                            // With one page or none the panel is hidden, and its labels and
                            // buttons are left as they were.
                            panFy.Visible = totalPage > 1;
                            if (totalPage > 1)
                            {
                                // The panel must have direct child controls named labTotal,
                                // labPage, btnNext and btnPre. For a missing name the string
                                // indexer returns null, and setting Text or Enabled then throws.
                                panFy.Controls["labTotal"].Text = retEntity.total.ToString();
                                panFy.Controls["labPage"].Text = orderParam.pageNum.ToString() + "/" + totalPage.ToString();
                                // Example: page 3 of 3 disables btnNext and enables btnPre; page 1
                                // of 3 does the reverse.
                                panFy.Controls["btnNext"].Enabled = (orderParam.pageNum < totalPage);
                                panFy.Controls["btnPre"].Enabled = (orderParam.pageNum > 1);
                            }
                        }
                    }
                    else
                    {
                        // Any non-200 reply, including the "500" entity built by GetList, is shown
                        // as a warning with its msg.
                        FormHelper.ShowWarning(retEntity.msg, "待办列表获取");
                    }
                }, ex =>
                {
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "待办列表获取");
                });

            }
            catch (Exception ex)
            {
                // Reached only for exceptions thrown before or by the Run call itself.
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "待办列表获取");
            }
        }

        /// <summary>
        /// 列表显示
        /// </summary>
        /// <param name="dgvYw"></param>
        /// <param name="ywList"></param>
        public static void GetDgvYwList(DataGridView dgvYw, List<YwEntity> ywList, bool isTb = true)
        {
            try
            {
                // Fills the grid synchronously from a list already loaded. A null list leaves the
                // grid cleared, and ClearSelection is not called in that case.
                dgvYw.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                dgvYw.Rows.Clear();

                if (ywList != null)
                {
                    foreach (var item in ywList)
                    {
                        DataGridViewRow row = new DataGridViewRow();
                        row.Tag = item;
                        row.Height = 50;
                        int index = dgvYw.Rows.Add(row);
                        // The first column text comes from YwApi.GetYwName, which takes both
                        // ywType and ywlx.
                        dgvYw.Rows[index].Cells[0].Value = YwApi.GetYwName(item.ywType,item.ywlx);
                        dgvYw.Rows[index].Cells[1].Value = item.productname;
                        dgvYw.Rows[index].Cells[2].Value = item.keyno;
                        dgvYw.Rows[index].Cells[3].Value = item.updateTime;

                        // When isTb is false, columns 4 and 5 are not written, so a grid with only
                        // four columns can use this method.
                        if (isTb)
                        {
                            // Status "1" shows 退办 as the action text, and other values leave the
                            // cell blank. Column 5 holds ywid.
                            dgvYw.Rows[index].Cells[4].Value = item.status == "1" ? "退办" : "";
                            dgvYw.Rows[index].Cells[5].Value = item.ywid;
                        }

                    }

                    // After the rows are added, no row is left selected.
                    dgvYw.ClearSelection();
                }

            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "列表获取");
            }
        }

        /// <summary>
        /// 发票列表显示
        /// </summary>
        /// <param name="dgvFp"></param>
        /// <param name="fpList"></param>
        public static void GetDgvFpList(DataGridView dgvFp, List<YwFpEntity> fpList)
        {
            try
            {
                // Unlike GetDgvYwList, this method does not set a wrap mode. A null list leaves
                // the grid cleared with nothing added.
                dgvFp.Rows.Clear();

                if (fpList != null)
                {
                    foreach (var item in fpList)
                    {
                        DataGridViewRow row = new DataGridViewRow();
                        row.Tag = item;
                        row.Height = 50;
                        int index = dgvFp.Rows.Add(row);
                        dgvFp.Rows[index].Cells[0].Value = item.gmfMc;
                        dgvFp.Rows[index].Cells[1].Value = item.gmfNssbh;
                        dgvFp.Rows[index].Cells[2].Value = item.jshj;
                        // fpType "01" marks the row 红冲 (red-letter reversal); any other value
                        // leaves the cell blank.
                        dgvFp.Rows[index].Cells[3].Value = item.fpType == "01" ? "红冲" : "";
                    }

                    dgvFp.ClearSelection();
                }

            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "列表获取");
            }
        }

        public static void GetDgvSealTBList(DataGridView dgv, Label labLoading, Button btn, XS_API_Search xS_API_Search, string keysn)
        {
            try
            {
                // The grid is cleared and btn is hidden before the search starts. btn is shown
                // again on success, on a failed reply, on an exception and in the outer catch, so
                // it stays hidden only while the search runs.
                RetEntity<List<XS_API_Business>> retEntity = new RetEntity<List<XS_API_Business>>();
                labLoading.Visible = true;
                btn.Visible = false;
                dgv.Rows.Clear();

                BackWorkHelper.Run(() =>
                {
                    // Searches by the project name and customer name from xS_API_Search together
                    // with the key serial keysn.
                    retEntity = SealApplyHelper.SearchTuiBan(xS_API_Search.projectname, xS_API_Search.customername, keysn);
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
                            int index = dgv.Rows.Add(row);
                            dgv.Rows[index].Cells[0].Value = item.customername;
                            dgv.Rows[index].Cells[1].Value = item.keysn;
                            dgv.Rows[index].Cells[2].Value = item.successtime;
                            dgv.Rows[index].Cells[3].Value = item.deadtime;
                            // businesstype must be a numeric string, because int.Parse throws on
                            // anything else. A number with no matching BusinessType member prints
                            // as the number itself.
                            BusinessType businessType = (BusinessType)int.Parse(item.businesstype);
                            dgv.Rows[index].Cells[4].Value = businessType.ToString();
                            // istuiban "1" shows 支持 (supported) and puts 退办 in the action column;
                            // any other value shows 不支持 and leaves the action blank.
                            dgv.Rows[index].Cells[5].Value = item.istuiban == "1" ? "支持" : "不支持";
                            dgv.Rows[index].Cells[6].Value = item.istuiban == "1" ? "退办" : "";
                        }
                        dgv.ClearSelection();
                    }
                    else
                    {
                        FormHelper.ShowWarning(retEntity.msg, "查询发章系统待退办记录");
                    }
                }, ex =>
                {
                    btn.Visible = true;
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "查询发章系统待退办记录");
                });

            }
            catch (Exception ex)
            {
                btn.Visible = true;
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "查询发章系统待退办记录");
            }
        }

        /// <summary>
        /// 退办CA
        /// </summary>
        /// <param name="ywEntity"></param>
        /// <returns></returns>
        public static RetEntity<object> TbCFCA(YwEntity ywEntity, string token)
        {
            RetEntity<object> ret = new RetEntity<object>();

            try
            {
                // TbCFCA, TbKG and TbJsSeal differ only in the path segment (ca, jg, jsseals) that
                // comes before ywid. Each sends a GET with this empty body.
                string jsonData = "";
                string url = "/dev-api/jshr/yw/ca/" + ywEntity.ywid;
                string retData = HttpWebHelper.GetReqData(url, jsonData, "get", token);
                ret = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };

            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return ret;
        }

        /// <summary>
        /// 退办key管理
        /// </summary>
        /// <param name="ywEntity"></param>
        /// <returns></returns>
        public static RetEntity<object> TbKG(YwEntity ywEntity, string token)
        {
            RetEntity<object> ret = new RetEntity<object>();

            try
            {
                string jsonData = "";
                string url = "/dev-api/jshr/yw/jg/" + ywEntity.ywid;
                string retData = HttpWebHelper.GetReqData(url, jsonData, "get", token);
                ret = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };

            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return ret;
        }

        /// <summary>
        /// 退办曾加印章
        /// </summary>
        /// <param name="ywEntity"></param>
        /// <returns></returns>
        public static RetEntity<object> TbJsSeal(YwEntity ywEntity, string token)
        {
            RetEntity<object> ret = new RetEntity<object>();

            try
            {
                string jsonData = "";
                string url = "/dev-api/jshr/yw/jsseals/" + ywEntity.ywid;
                string retData = HttpWebHelper.GetReqData(url, jsonData, "get", token);
                ret = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };

            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return ret;
        }

        /// <summary>
        /// 退办系统印章
        /// </summary>
        /// <param name="ywEntity"></param>
        /// <returns></returns>
        public static RetEntity<object> TbXsSeal(YwEntity ywEntity, string token)
        {
            RetEntity<object> ret = new RetEntity<object>();

            try
            {
                // Unlike the other Tb methods, this one posts the whole YwEntity as JSON and does
                // not put ywid in the path.
                string jsonData = JsonConvert.SerializeObject(ywEntity);
                string url = "/dev-api/jshr/yw/xs";
                string retData = HttpWebHelper.GetReqData(url, jsonData, "post", token);
                ret = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };

            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return ret;
        }

        /// <summary>
        /// 退办提交申请
        /// </summary>
        /// <param name="returnEntity"></param>
        /// <returns></returns>
        public static RetEntity<object> TbSh(ReturnEntity returnEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Same path, verb and body as ApplyReturn, so both methods submit a return request
                // in the same way.
                string jsonData = JsonConvert.SerializeObject(returnEntity);
                string url = "/dev-api/jshr/orderreturn/order";
                string retData = HttpWebHelper.GetReqData(url, jsonData, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };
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
        /// 办理日志
        /// </summary>
        /// <param name="returnId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<List<ReturnLogEntity>> GetLogList(string returnId, string token)
        {
            RetEntity<List<ReturnLogEntity>> retEntity = new RetEntity<List<ReturnLogEntity>>();
            try
            {
                // returnId is appended as it is, so a null id sends "returnId=" with no value.
                string par = "?returnId=" + returnId;
                string url = "/dev-api/jshr/returnlog/c/list";
                string retData = HttpWebHelper.GetReqData(url + par, "", "get", token); ;
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<ReturnLogEntity>>>(retData) ?? new RetEntity<List<ReturnLogEntity>> { code = "500" };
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
