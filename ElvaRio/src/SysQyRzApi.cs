/*
 * Calls the company-verification review endpoints through HttpWebHelper and fills a WinForms grid
 * with the paged to-do list. Each endpoint method returns a RetEntity, and a caught exception or a
 * body that deserializes to null becomes code "500". GetDgvList runs GetList through
 * BackWorkHelper. When that finishes it clears and refills the grid, stores the response in the
 * grid's Tag and updates the optional pager panel. GetStatusName supplies the status column text.
 * SubmitReturnForm and SubmitPassForm post the filled entity to the reject or pass route.
 */
using MitaVo;
using SyreRen.Form;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ElvaRio
{
    /// <summary>
    /// Company verification review: paged to-do list, detail, and pass or reject submissions.
    /// </summary>
    public class SysQyRzApi
    {
        /// <summary>
        /// pageNum and pageSize are put into the query as they are, so the caller must set them to
        /// the page it wants before each call.
        /// </summary>
        public static RetEntity<List<SysQyRzSqEntity>> GetList(OrderParamEntity orderParam, string token)
        {
            RetEntity<List<SysQyRzSqEntity>> retEntity = new RetEntity<List<SysQyRzSqEntity>>();
            try
            {
                // orderParam.orderType is sent as "type". The status and date filters used by the
                // refund list are not sent here.
                string url = "/dev-api/system/sysqyrzsq/list/daish?type=" + orderParam.orderType + "&pageNum=" + orderParam.pageNum + "&pageSize=" + orderParam.pageSize;
                string retData = HttpWebHelper.GetReqData(url, "", "get", token);
                // An empty or "null" body deserializes to null, and this gives a "500" entity
                // whose msg is left unset.
                retEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<List<SysQyRzSqEntity>>>(retData) ?? new RetEntity<List<SysQyRzSqEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                // On an exception the entity made at the start is kept, so data stays at its
                // default and only code and msg carry the error.
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                // GetList and GetDetail both log under the tag "GetTopList".
                MyLogHelper.WriteLog("", ex.Message, "GetTopList");
            }

            return retEntity;
        }

        public static RetEntity<SysQyRzSqEntity> GetDetail(string id, string token)
        {
            RetEntity<SysQyRzSqEntity> retEntity = new RetEntity<SysQyRzSqEntity>();
            try
            {
                // The id is appended to the path without encoding, so an empty id requests the
                // bare "info/" path.
                string url = "/dev-api/system/sysqyrzsq/info/" + id;
                string retData = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<SysQyRzSqEntity>>(retData) ?? new RetEntity<SysQyRzSqEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetTopList");
            }

            return retEntity;
        }

        public static RetEntity<object> SubmitReturnForm(SysQyRzSqEntity entity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonData = JsonConvert.SerializeObject(entity);
                // "th" is the reject route and "tg" below is the pass route. Both post the whole
                // entity, so the review fields must be set on it before the call.
                string url = "/dev-api/system/sysqyrzsq/c/th";
                string retData = HttpWebHelper.GetReqData(url, jsonData, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                // The reject and pass submissions log through LogHelper with the exception object.
                // The two fetch methods log only the message through MyLogHelper.
                LogHelper.WriteLog(ex.Message, ex);
            }

            return retEntity;
        }

        public static RetEntity<object> SubmitPassForm(SysQyRzSqEntity entity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonData = JsonConvert.SerializeObject(entity);
                string url = "/dev-api/system/sysqyrzsq/c/tg";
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
        /// 将申请状态转换为名称
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static string GetStatusName(string status)
        {
            // Only statuses "0" to "2" are named here. Any other value shows blank, and null
            // throws.
            string result = "";
            switch (status.ToLower())
            {
                case "0":
                    result = "待审核";
                    break;
                case "1":
                    result = "审核通过";
                    break;
                case "2":
                    result = "审核不通过";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Controls are changed directly before the background work starts, so this must be called
        /// on the UI thread.
        /// </summary>
        public static void GetDgvList(DataGridView dgv, Label labLoading, OrderParamEntity orderParam, string token, Panel panFy = null)
        {
            try
            {
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                labLoading.Visible = true;
                // The rows are cleared both before the request and again on completion.
                dgv.Rows.Clear();
                RetEntity<List<SysQyRzSqEntity>> retEntity = new RetEntity<List<SysQyRzSqEntity>>();
                // The first delegate fetches the list. The completion and error delegates change
                // controls. retEntity is captured by all three and replaced by the first.
                BackWorkHelper.Run(() =>
                {
                    retEntity = GetList(orderParam, token);
                }, () =>
                {
                    labLoading.Visible = false;
                    dgv.Rows.Clear();
                    // The Tag is set before the code check, so it holds the response even when the
                    // request failed.
                    dgv.Tag = retEntity;
                    if (retEntity.code == "200")
                    {
                        // A "200" response whose data is null throws here, inside the completion
                        // delegate.
                        foreach (var item in retEntity.data)
                        {
                            DataGridViewRow row = new DataGridViewRow();
                            // The row keeps its whole entity, so the "审核" action can reach fields
                            // that have no column.
                            row.Tag = item;
                            row.Height = 50;
                            int index = dgv.Rows.Add(row);
                            // Cells 0 to 4 must match the grid's designer column order.
                            dgv.Rows[index].Cells[0].Value = item.qyName;
                            dgv.Rows[index].Cells[1].Value = item.qyNssbh;
                            dgv.Rows[index].Cells[2].Value = item.sqTime;
                            dgv.Rows[index].Cells[3].Value = GetStatusName(item.status);
                            // Every row gets the same "审核" action, whatever its status.
                            dgv.Rows[index].Cells[4].Value = "审核";
                        }

                        if (panFy != null)
                        {
                            // The same ceiling page count as the refund list: pageSize must be
                            // non-zero, and the pager panel must hold the four named controls.
                            int totalPage = (retEntity.total + orderParam.pageSize - 1) / orderParam.pageSize; ;
                            // With total 5 and pageSize 10, (5+9)/10 = 1, so the pager is hidden.
                            // Its labels then keep the values from an earlier page. A total of 0
                            // gives 0 pages and also hides it.
                            panFy.Visible = totalPage > 1;
                            if (totalPage > 1)
                            {
                                panFy.Controls["labTotal"].Text = retEntity.total.ToString();
                                panFy.Controls["labPage"].Text = orderParam.pageNum.ToString() + "/" + totalPage.ToString();
                                // On page 3 of 3, btnNext is disabled and btnPre stays enabled. On
                                // page 1, btnPre is disabled.
                                panFy.Controls["btnNext"].Enabled = (orderParam.pageNum < totalPage);
                                panFy.Controls["btnPre"].Enabled = (orderParam.pageNum > 1);
                            }
                        }
                    }
                    else
                    {
                        // The message can be null when the body deserialized to null, because only
                        // code is set then.
                        FormHelper.ShowWarning(retEntity.msg, "列表获取");
                    }
                }, ex =>
                {
                    // Each exit hides the loading label: completion, this error callback and the
                    // outer catch.
                    labLoading.Visible = false;
                    FormHelper.ShowWarning(ex.Message, "列表获取");
                });

            }
            catch (Exception ex)
            {
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "列表获取");
            }
        }
    }
}
