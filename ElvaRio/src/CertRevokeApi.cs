/*
 * Calls the server's cert-revoke endpoints to submit a request, fetch one page of the list, or
 * post an action on one record, and fills a DataGridView from that list. Each call method returns
 * a RetEntity and turns exceptions into code "500". GetDgvList shows the loading label and passes
 * GetList to BackWorkHelper.Run with a render delegate and an error delegate. The render delegate
 * writes the rows, keeps the result on the grid and each entity on its row, and updates the pager
 * panel when one is given.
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
    public class CertRevokeApi
    {
        public static RetEntity<CertRevokeEntity> Add(CertRevokeEntity certRevokeEntity, string token)
        {
            RetEntity<CertRevokeEntity> ret = new RetEntity<CertRevokeEntity>();
            try
            {
                // The whole entity is serialized as the POST body, and the reply is parsed back
                // into the same entity type.
                string postData = JsonConvert.SerializeObject(certRevokeEntity);
                string url = "/dev-api/renbevex/certrevokesq/c/sq";
                string jsonStr = HttpWebHelper.GetReqData(url, postData, "post", token);
                ret = JsonConvert.DeserializeObject<RetEntity<CertRevokeEntity>>(jsonStr) ?? new RetEntity<CertRevokeEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }
            return ret;
        }

        public static RetEntity<List<CertRevokeEntity>> GetList(OrderParamEntity orderParam, string token)
        {

            RetEntity<List<CertRevokeEntity>> ret = new RetEntity<List<CertRevokeEntity>>();
            try
            {
                // statusCode is appended without encoding, while pageNum and pageSize go in
                // through ToString.
                string url = "/dev-api/renbevex/certrevokesq/c/list?" +
                    "status=" + orderParam.statusCode +
                    "&pageNum=" + orderParam.pageNum.ToString() +
                    "&pageSize=" + orderParam.pageSize.ToString();
                string jsonStr = HttpWebHelper.GetReqData(url, "", "get", token);
                ret = JsonConvert.DeserializeObject<RetEntity<List<CertRevokeEntity>>>(jsonStr) ?? new RetEntity<List<CertRevokeEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetList");
            }
            return ret;
        }

        /// <summary>
        /// 获取业务列表
        /// </summary>
        public static void GetDgvList(DataGridView dgv,
            Label labLoading,
            OrderParamEntity orderParam,
            string token,
            Panel panFy = null)
        {
            try
            {
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                labLoading.Visible = true;
                // Rows are cleared at once so that old data is gone while the loading label shows.
                dgv.Rows.Clear();

                var retEntity = new RetEntity<List<CertRevokeEntity>>();
                // The first delegate only fetches. The second reads the retEntity that the first
                // assigns, so it depends on running after the first finishes. The third receives
                // any exception.
                BackWorkHelper.Run(() =>
                {
                    retEntity = GetList(orderParam, token);
                },
                    () =>
                    {
                        labLoading.Visible = false;
                        // The grid is cleared again just before filling so it holds only this
                        // reply's rows.
                        dgv.Rows.Clear();
                        // dgv.Tag keeps the whole result and each row.Tag keeps its entity, so the
                        // record behind a row can be read back later from the grid.
                        dgv.Tag = retEntity;
                        if (retEntity.code == "200")
                        {

                            foreach (CertRevokeEntity c in retEntity.data)
                            {
                                DataGridViewRow row = new DataGridViewRow();
                                row.Tag = c;
                                row.Height = 50;
                                // Cells 1 to 4 are written and column 0 is not, so the grid needs
                                // at least five columns.
                                var ri = dgv.Rows.Add(row);
                                dgv.Rows[ri].Cells[1].Value = c.certName;
                                dgv.Rows[ri].Cells[2].Value = c.certZjhm;
                                dgv.Rows[ri].Cells[3].Value = c.certNo;
                                dgv.Rows[ri].Cells[4].Value = c.createTime;
                            }

                            if (panFy != null)
                            {
                                // This is ceiling division: a total of 21 with pageSize 10 gives
                                // (21 + 9) / 10 = 3 pages, and a total of 20 gives 2. A pageSize
                                // of 0 throws DivideByZeroException.
                                int pages = (retEntity.total + orderParam.pageSize - 1) / orderParam.pageSize;
                                panFy.Visible = pages > 1;
                                // The panel must contain controls named labTotal, labPage, btnNext
                                // and btnPre. A name that is not found yields null and then a
                                // NullReferenceException.
                                if (pages > 1)
                                {
                                    ((Label)panFy.Controls["labTotal"]).Text = retEntity.total.ToString();
                                    ((Label)panFy.Controls["labPage"]).Text = orderParam.pageNum.ToString() + "/" + pages.ToString();
                                    Button btnNext = (Button)panFy.Controls["btnNext"];
                                    // Next is enabled below the last page and Pre above the first;
                                    // for example, page 3 of 3 enables only Pre.
                                    btnNext.Enabled = orderParam.pageNum < pages;
                                    Button btnPre = (Button)panFy.Controls["btnPre"];
                                    btnPre.Enabled = orderParam.pageNum > 1;
                                }
                            }

                            dgv.ClearSelection();
                        }
                        else
                        {
                            FormHelper.ShowWarning(retEntity.msg, "订单列表获取");
                        }
                    },
                    (ex) =>
                    {
                        labLoading.Visible = false;
                        FormHelper.ShowWarning(ex.Message, "订单列表获取");
                    });

            }
            catch (Exception ex)
            {
                // Exceptions raised here hide the loading label and show a warning with the same
                // title the error delegate uses.
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "订单列表获取");
            }

        }


        public static RetEntity<object> ShCert(string v,string id,string token)
        {
            RetEntity<object> ret = new RetEntity<object>();
            try
            {
                // v and id are inserted into the path as given, so v chooses which action endpoint
                // receives the empty POST for record id.
                string url = "/dev-api//renbevex/certrevokesq/c/"+v +"/"+id;
                string jsonStr = HttpWebHelper.GetReqData(url, "", "post", token);
                ret = JsonConvert.DeserializeObject<RetEntity<object>>(jsonStr) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message,ex);
            }
            return ret;
        }

    }
}
