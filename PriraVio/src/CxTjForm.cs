/*
 * Loads an order and its package's product list in the background, then opens the local page
 * h5/cxtj.html in the embedded browser with this form as its scripting object, so the page can
 * read the order JSON and call back into the form. The page calls ChooseImg to attach images under
 * an upload code and Tj to resubmit. Tj checks the required uploads and names, then uploads the
 * files and sends the order update in the background. BtnFlag is set when a submission starts and
 * cleared by ShowBtn whenever that submission stops without success.
 */
using MitaVo;
using SyreRen.File;
using SyreRen.Form;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PriraVio.Ywbl
{
    [ComVisible(true)]
    public partial class CxTjForm : Form
    {
        string orderid;
        /// <summary>
        /// 按钮
        /// </summary>
        public bool BtnFlag { get; set; } = false;
        OrderEntity orderEntity;
        ProductEntity productCFCAEntity;
        public bool CertFlag { get; set; } = false;
        /// <summary>
        /// Maps an upload code such as "01" or "02" to the chosen file path, holding one file per
        /// code; Tj reads it to check the required uploads and to build the order files.
        /// </summary>
        Hashtable htFile = new Hashtable();
        public CxTjForm(string _orderid)
        {
            InitializeComponent();
            orderid = _orderid;
            GetOrderDetail();
            // Overrides the designer setting, which hides the form from the taskbar.
            this.ShowInTaskbar = true;
            this.Text = "重新提交";
        }
        /// <summary>
        /// 应用标题
        /// </summary>
        public string AppTitle
        {
            get
            {
                return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
            }
        }

        /// <summary>
        /// H5附件路径
        /// </summary>
        public string FileUrl
        {
            get
            {
                return Program.configEntity.FileUrl;
            }
        }
        /// <summary>
        /// Written by the background delegate in GetOrderDetail and read by its completion
        /// delegate.
        /// </summary>
        RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();

        /// <summary>
        /// If the order request fails, no product list is fetched and this keeps its initial value;
        /// the completion delegate checks the order code first so it is not read then.
        /// </summary>
        RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();

        /// <summary>
        /// 订单字符串
        /// </summary>
        public string OrderStr { get; set; }
        /// <summary>
        /// Clears BtnFlag, which Tj sets at the start of each submission; every failing path in Tj
        /// calls this.
        /// </summary>
        public void ShowBtn()
        {
            BtnFlag = false;
        }
        public void GetOrderDetail()
        {
            BackWorkHelper.Run(() =>
            {
                retOrderEntity = ElvaRio.OrderApi.GetOrderDetail(orderid, Program.configEntity.Access_Token);
                if (retOrderEntity.code == "200")
                {
                    orderEntity = retOrderEntity.data;
                    // The product list is requested only after the order succeeds, because it
                    // needs the order's packageid.
                    retProductListEntity = ElvaRio.ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
                }

            }, () =>
            {
                if (retOrderEntity.code == "200")
                {
                    if (retProductListEntity.code == "200")
                    {
                        // A product of type "01" in the package sets CertFlag, which makes Tj also
                        // require file "02" and a confirmed new name.
                        productCFCAEntity = retProductListEntity.data.Where(u => u.type == "01").FirstOrDefault();
                        if (productCFCAEntity != null)
                        {
                            CertFlag = true;
                        }
                        OrderStr = JsonConvert.SerializeObject(orderEntity);
                        // Turns JSON null literals into empty strings, e.g. {"cusname":null}
                        // becomes {"cusname":""}.
                        OrderStr = OrderStr.Replace("null", "\"\"");
                        webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/cxtj.html");
                        // ComVisible on the class lets the page reach this form's public members
                        // through the scripting object.
                        webBrowser1.ObjectForScripting = this;
                    }
                    else
                    {
                        FormHelper.ShowWarning(retProductListEntity.msg, "订单产品列表获取失败");
                        Close();
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retOrderEntity.msg, "订单详情获取");
                    Close();
                }

            }, (ex) =>
            {
                // Any exception while loading closes the form after the warning, like a failed
                // response.
                FormHelper.ShowWarning(ex.Message, "订单详情获取");
                Close();
            });
        }
        public void ChooseImg(string code, string id, string title, int width)
        {
            var filename = FileHelper.SelectImg(title, width);
            // When no file is returned, the stored files and the page stay unchanged.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            // For example C:\img\a.png becomes C:/img/a.png before it is stored and shown.
            filename = filename.Replace("\\", "/");
            // Choosing again for the same code replaces the earlier file.
            if (!htFile.ContainsKey(code))
            {
                htFile.Add(code, filename);
            }
            else
            {
                htFile[code] = filename;
            }
            webBrowser1.Document.InvokeScript("showImg", new object[] { id, filename });
        }

        public void CloseForm()
        {
            this.Close();
        }

        /// <summary>
        /// Called from the page with the edited order as JSON and the new name entered twice; a
        /// JSON parse failure lands in the catch below.
        /// </summary>
        public void Tj(string str, string cusname2, string cusname3)
        {
            try
            {
                this.BtnFlag = true;
                var cx = JsonConvert.DeserializeObject<OrderEntity>(str);
                // Carries only the fields being resubmitted, separate from the loaded orderEntity.
                OrderEntity orderEntity2 = new OrderEntity();
                if (!htFile.ContainsKey("01"))
                {
                    FormHelper.ShowWarning("请上传申请单！", "申请单");
                    ShowBtn();
                    return;
                }
                if (CertFlag)
                {
                    if (!htFile.ContainsKey("02"))
                    {
                        FormHelper.ShowWarning("请上传新营业执照！", "新营业执照");
                        ShowBtn();
                        return;
                    }
                    // Both entries must be non-empty and equal after trimming; the untrimmed first
                    // entry is what gets sent.
                    if (string.IsNullOrEmpty(cusname2) || string.IsNullOrEmpty(cusname3))
                    {
                        FormHelper.ShowWarning("新名称不能为空！", "新名称");
                        ShowBtn();
                        return;
                    }
                    else if (cusname2.Trim() != cusname3.Trim())
                    {
                        FormHelper.ShowWarning("两次新名称不一致！", "新名称");
                        ShowBtn();
                        return;
                    }
                    else
                    {
                        orderEntity2.cusname = cusname2;
                    }
                }
                // When this check fails, only the button flag is reset and nothing is sent.
                if (Expand.CheckFp(cx))
                {
                    RetEntity<object> retEntity2 = new RetEntity<object>();
                    orderEntity2.orderid = orderid;
                    orderEntity2.needcafp = cx.needfp;
                    orderEntity2.gmfMc = cx.gmfMc;
                    orderEntity2.gmfNssbh = cx.gmfNssbh;
                    orderEntity2.gmfDz = cx.gmfDz;
                    orderEntity2.gmfDh = cx.gmfDh;
                    orderEntity2.gmfYh = cx.gmfYh;
                    orderEntity2.gmfZh = cx.gmfZh;
                    orderEntity2.gmfDzyx = cx.gmfDzyx;
                    orderEntity2.status = "4";
                    var msg_errorName = "";
                    List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();
                    BackWorkHelper.Run(() =>
                    {
                        // A non-empty msg_errorName from building the file list skips the update
                        // request entirely.
                        lisOrderFiles = Expand.GetOrderFile(htFile, out msg_errorName);
                        if (!string.IsNullOrEmpty(msg_errorName))
                        {
                            return;
                        }
                        orderEntity2.orderFiles = lisOrderFiles;
                        retEntity2 = ElvaRio.OrderApi.UpdateOrder(orderEntity2, Program.configEntity.Access_Token);
                    }, () =>
                    {
                        // A file error closes the form, unlike a failed update, which keeps it
                        // open for another try.
                        if (!string.IsNullOrEmpty(msg_errorName))
                        {
                            FormHelper.ShowWarning(msg_errorName, "重新提交");
                            Close();
                            return;
                        }

                        if (retEntity2.code == "200")
                        {
                            FormHelper.ShowSuccess("提交成功-重新提交");
                            // Success returns OK to the caller and leaves BtnFlag set, since the
                            // form closes.
                            DialogResult = DialogResult.OK;
                            Close();
                        }
                        else
                        {
                            FormHelper.ShowWarning(retEntity2.msg, "重新提交");
                            ShowBtn();
                        }
                    }, (ex) =>
                    {
                        FormHelper.ShowWarning(ex.Message, "重新提交");
                        ShowBtn();
                    });
                }
                else
                {
                    ShowBtn();
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "重新提交");
                ShowBtn();
            }

        }
    }
}
