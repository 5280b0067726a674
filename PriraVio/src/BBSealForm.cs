/*
 * Loads one order and shows it in a borderless window that hosts a local HTML page. The
 * constructor starts GetOrderDetail, which fetches the order, its business records, its package
 * products and its newest business record. It then checks them against the signing certificate in
 * the configuration and either closes the form or loads seal images and opens the page. The page
 * reaches the form through ObjectForScripting: it reads OrderStr, AppTitle and FileUrl, and it
 * calls BanLi, CloseForm and OpenUrl. Remote results sit in RetEntity fields, so each
 * BackWorkHelper.Run completion delegate reads what its work delegate stored, and hidden labels
 * hold the seal data that the seal paths join with '|'.
 */
using ElvaRio;
using PriraVio.Properties;
using MitaVo;
using SyreRen.Form;
using SyreRen.KingGrid;
using SyreRen.BrabeNix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SyreRen.Common;
using AlriRo;
using SyreRen;
using System.Data;

namespace PriraVio.Ywbl
{
    /// <summary>
    /// WebBrowser.ObjectForScripting requires a COM-visible class, so assigning this form in
    /// SetDetail would throw without this attribute.
    /// </summary>
    [ComVisible(true)]
    public class BBSealForm : Form
    {
        private string orderid;
        private ProductEntity productCFCAEntity;
        private ProductEntity productXSEntity;
        private OrderEntity orderEntity;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label labSeal103;
        private System.Windows.Forms.Label labSeal102;
        private System.Windows.Forms.Label labSeal101;
        private System.Windows.Forms.PictureBox picSeal103;
        private System.Windows.Forms.PictureBox picSeal102;
        private System.Windows.Forms.PictureBox picSeal101;
        public bool IsShow { get; set; } = true;
        /// <summary>
        /// These result fields carry data from the work delegates to the completion delegates of
        /// BackWorkHelper.Run; until a call replaces them they hold empty RetEntity instances.
        /// </summary>
        private RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
        private RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();
        private RetEntity<YwEntity> retNewestYwEntity = new RetEntity<YwEntity>();
        private RetEntity<List<YwEntity>> retYwListEntity = new RetEntity<List<YwEntity>>();
        private RetEntity<object> retObjEntity = new RetEntity<object>();
        /// <summary>
        /// Passed to SealExpand in BanLi; BuBanXsSeal sets it to the same value again.
        /// </summary>
        private string XsApplyName = "BuBan";
        private RetEntity<XS_API_Business> retXs_API_Business = new RetEntity<XS_API_Business>();
        /// <summary>
        /// Filled by reference from KingGridRegister.VerifyRegistered in BuBanKGSeal.
        /// </summary>
        private string KGType = "";
        public bool IsBgCert { get; set; } = false;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// InitializeComponent must run first because the labels and panels used below are created
        /// there; ShowInTaskbar and Text then override the designer's values.
        /// </summary>
        public BBSealForm(string _orderid)
        {
            InitializeComponent();
            orderid = _orderid;
            // The label texts are read later as seal data, so the designer captions are cleared; a
            // slot that no image fills stays empty and the join steps skip it.
            labSeal101.Text = labSeal102.Text = labSeal103.Text = "";
            // Both panels fill the client area and panel2 was added first, which puts it in front;
            // this puts the browser panel on top, and the seal pictures stay behind it.
            panel1.BringToFront();
            GetOrderDetail();
            this.ShowInTaskbar = true;
            this.Text = "签章补发";
        }

        public void CloseForm()
        {
            this.Close();
        }

        public string AppTitle
        {
            get
            {
                return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
            }
        }

        public string FileUrl
        {
            get
            {
                return Program.configEntity.FileUrl;
            }
        }

        /// <summary>
        /// Holds the order serialized as JSON by SetDetail for the page to read; it is null until
        /// then.
        /// </summary>
        public string OrderStr { get; set; }
        /// <summary>
        /// Does the fetching in the work delegate and all validation in the completion delegate.
        /// Every failing check shows a warning and closes the form, and SetDetail runs only when
        /// every check passes.
        /// </summary>
        public void GetOrderDetail()
        {
            BackWorkHelper.Run(() =>
            {
                retOrderEntity = OrderApi.GetOrderDetail(orderid, Program.configEntity.Access_Token);
                // When the order call fails, the other three calls are skipped and their fields
                // keep their initial empty results.
                if (retOrderEntity.code == "200")
                {
                    orderEntity = retOrderEntity.data;
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.orderId = orderEntity.orderid;
                    retYwListEntity = OrderApi.GetYwList(ywEntity, Program.configEntity.Access_Token);
                    retProductListEntity = ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
                    retNewestYwEntity = YwApi.GetNewestYw(orderEntity.orderid, Program.configEntity.Access_Token);
                }
            }, () =>
            {
                if (retOrderEntity.code == "200")
                {
                    orderEntity = retOrderEntity.data;
                    // Only code "500" stops here; any other non-200 code on these two results
                    // passes through.
                    if (retNewestYwEntity.code == "500")
                    {
                        FormHelper.ShowWarning(retNewestYwEntity.msg, "订单最新业务详情获取");
                        this.Close();
                        return;
                    }
                    if (retYwListEntity.code == "500")
                    {
                        FormHelper.ShowWarning(retYwListEntity.msg, "订单业务获取");
                        this.Close();
                        return;
                    }
                    // Takes the first configured certificate whose UserAge is "签名"; the later
                    // checks need its SerialNumber.
                    CertificateModel certificate = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();
                    if (certificate == null)
                    {
                        FormHelper.ShowWarning("未获取到CA锁证书！", "证书获取");
                        this.Close();
                        return;
                    }
                    // The certificate is accepted when it matches the order's oldcetno, or failing
                    // that when any business record has the same serialno; for example, oldcetno
                    // "A", a serial of "B" and one record with serialno "B" passes.
                    if (orderEntity.oldcetno != certificate.SerialNumber)
                    {
                        if (retYwListEntity.data.Where(u => u.serialno == certificate.SerialNumber).Count() == 0)
                        {
                            FormHelper.ShowWarning("CA锁内证书和业务证书不匹配！", "证书获取");
                            this.Close();
                            return;
                        }
                    }
                    if (retProductListEntity.code == "200")
                    {
                        // SetDetail loads seal images only when a seal product is found, while the
                        // page is opened either way.
                        productCFCAEntity = ProductApi.GetCAProduct(retProductListEntity);
                        productXSEntity = ProductApi.GetSealProduct(retProductListEntity);
                        SetDetail();
                    }
                    else
                    {
                        FormHelper.ShowWarning(retProductListEntity.msg, "订单产品列表获取失败");
                        this.Close();
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retOrderEntity.msg, "订单详情获取");
                    this.Close();
                }
            }, ex =>
            {
                FormHelper.ShowWarning(ex.Message, "订单详情获取");
                this.Close();
            });
        }
        /// <summary>
        /// Fills the hidden seal slots from the order's files, then serializes the order and points
        /// the browser at h5/jlbl.html under the application base directory.
        /// </summary>
        private void SetDetail()
        {
            if (productXSEntity != null)
            {
                // custype "01" fills three slots from file types "11", "12" and "13"; any other
                // value fills two slots from "14" and "18", leaving slot 103 empty.
                if (orderEntity.custype == "01")
                {
                    PicHelper.LoadLabImg(picSeal101, labSeal101, orderEntity.orderFiles, "11", Program.configEntity.FileUrl);
                    PicHelper.LoadLabImg(picSeal102, labSeal102, orderEntity.orderFiles, "12", Program.configEntity.FileUrl);
                    PicHelper.LoadLabImg(picSeal103, labSeal103, orderEntity.orderFiles, "13", Program.configEntity.FileUrl);
                }
                else
                {
                    PicHelper.LoadLabImg(picSeal101, labSeal101, orderEntity.orderFiles, "14", Program.configEntity.FileUrl);
                    PicHelper.LoadLabImg(picSeal102, labSeal102, orderEntity.orderFiles, "18", Program.configEntity.FileUrl);
                }
            }
            OrderStr = JsonConvert.SerializeObject(orderEntity);
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/jlbl.html");
            // Exposes this form's public members to script on the loaded page.
            webBrowser1.ObjectForScripting = this;
        }
        /// <summary>
        /// Each step runs only when the one before it returned "200". retObjEntity ends up holding
        /// the last result or a "500" with a message, so callers read the outcome there.
        /// </summary>
        private void BuBanXsSeal()
        {
            retObjEntity = new RetEntity<object>();
            RetEntity<List<XS_API_Business>> result = new RetEntity<List<XS_API_Business>>();
            // Split('-')[1] takes the text between the first and second '-': a name "X-Y-Z"
            // searches with "Y", and a name with no '-' throws IndexOutOfRangeException.
            result = SealApplyHelper.SearchBuBan(productXSEntity.name.Split('-')[1], orderEntity.cusname);
            if (result.code == "200")
            {
                XsSealEntity xsSealEntity = new XsSealEntity();
                var data=result.data;
                // A record matches on keysn and on both dates after parsing, so differing date
                // formats can still compare equal; an unparsable date throws FormatException.
                List<XS_API_Business> xS_API_Business = data.Where(u => u.keysn == orderEntity.frlxfs && DateTime.Parse(u.successtime) == DateTime.Parse(orderEntity.oldsealsdate) && DateTime.Parse(u.bs_deadtime) == DateTime.Parse(orderEntity.oldsealdate)).ToList();
                // Only exactly one match goes on; zero matches and several matches each end with
                // code "500".
                if (xS_API_Business.Count == 0)
                {
                    retObjEntity.code = "500";
                    retObjEntity.msg = "没查询到相关记录";
                }
                else if (xS_API_Business.Count == 1)
                {
                    retXs_API_Business.code = "200";
                    retXs_API_Business.data = xS_API_Business[0];
                    // Each non-empty slot, in the order 101, 102, 103, is folded into Seals, and
                    // every call receives the result of the one before.
                    if (!string.IsNullOrEmpty(labSeal101.Text))
                    {
                        retXs_API_Business.data.Seals = SealApplyHelper.SetSealData(labSeal101.Text, retXs_API_Business.data.bs_deadtime, retXs_API_Business.data.Seals);
                    }
                    if (!string.IsNullOrEmpty(labSeal102.Text))
                    {
                        retXs_API_Business.data.Seals = SealApplyHelper.SetSealData(labSeal102.Text, retXs_API_Business.data.bs_deadtime, retXs_API_Business.data.Seals);
                    }
                    if (!string.IsNullOrEmpty(labSeal103.Text))
                    {
                        retXs_API_Business.data.Seals = SealApplyHelper.SetSealData(labSeal103.Text, retXs_API_Business.data.bs_deadtime, retXs_API_Business.data.Seals);
                    }
                    YwEntity yw = new YwEntity();
                    // A GUID with its dashes removed gives a 32-character hex id.
                    yw.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    yw.xsXml = SealApplyHelper.GetBubanString(retXs_API_Business.data);
                    yw.orderId = orderEntity.orderid;
                    yw.ywType = "02";
                    yw.bz = "签章补发";
                    yw.keyno = orderEntity.oldkeyno;
                    yw.productId = productXSEntity.id;
                    yw.ywlx = "22";
                    // The business record is added before SealApplyHelper.BuBan runs, so if BuBan
                    // fails the record stays without status "1" and its failure becomes the
                    // result.
                    retObjEntity = YwApi.AddXsYw(yw, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        retObjEntity = SealApplyHelper.BuBan(retXs_API_Business.data, "签章补发");
                        if (retObjEntity.code == "200")
                        {
                            yw.status = "1";
                            this.XsApplyName = "BuBan";
                            if (string.IsNullOrEmpty(xsSealEntity.businessid))
                            {
                                // Receivables come from the newest business record of this ywlx;
                                // failing that, they come from the first package fee entry of type
                                // "02", if there is one.
                                RetEntity<XsSealEntity> ret = YwApi.GetXsNewestYw(orderEntity.orderid, yw.ywlx, Program.configEntity.Access_Token);
                                if (ret.code == "200")
                                {
                                    xsSealEntity.businessid = ret.data.businessid;
                                    xsSealEntity.receivables = ret.data.receivables;
                                }
                                else
                                {
                                    xsSealEntity.businessid = retXs_API_Business.data.businessid;
                                    RetEntity<IList<PackageFpEntity>> ret1 = new RetEntity<IList<PackageFpEntity>>();
                                    ret1 = PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
                                    if (ret1.code == "200" && ret1.data != null && ret1.data.Count > 0)
                                    {
                                        xsSealEntity.receivables = ret1.data[0].money;
                                    }
                                }
                            }
                            retObjEntity = YwApi.UpdaetYw(yw, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                RetEntity<IList<PackageFpEntity>> ret52 = new RetEntity<IList<PackageFpEntity>>();
                                ret52 = PackageApi.GetPackageFpList(orderEntity.packageid, "01", Program.configEntity.Access_Token);
                                // A CA fee record is added only when the package has type "01" fee
                                // entries, and the result of that call is not checked.
                                if (ret52.code == "200" && ret52.data != null && ret52.data.Count > 0)
                                {
                                    YwCAFpEntity ywModel = new YwCAFpEntity();
                                    ywModel.ywid = yw.ywid;
                                    ywModel.orderId = orderEntity.orderid;
                                    YwApi.AddYwCAFp(ywModel, Program.configEntity.Access_Token);
                                }
                                orderEntity.ybsl = "1";
                                // num and ybsl are compared as strings: num "1" gives status "10",
                                // while num "2" or "01" gives "7".
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                        }
                    }
                }
                else
                {
                    retObjEntity.code = "500";
                    retObjEntity.msg = "匹配到多条记录";
                }
            }
            else
            {
                retObjEntity.code = "500";
                retObjEntity.msg = result.msg;
            }
        }
        /// <summary>
        /// Follows the same pattern as BuBanXsSeal, with each KingGrid call gated on "200" and the
        /// last result left in retObjEntity.
        /// </summary>
        private void BuBanKGSeal(string SubjectCN)
        {
            retObjEntity = new RetEntity<object>();
            retObjEntity = new RetEntity<object>();
            // These early returns set only msg and leave code at the new RetEntity's default.
            if (string.IsNullOrEmpty(SubjectCN))
            {
                retObjEntity.msg = "SubjectCN获取失败！";
                return;
            }
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                retObjEntity.msg = "锁号获取失败！";
                return;
            }
            if (string.IsNullOrEmpty(orderEntity.freemonth))
            {
                // This changes the shared orderEntity, so any later use of it sees "0".
                orderEntity.freemonth = "0";
            }
            KingGridVerifyParam kingGridVerifyParam = new KingGridVerifyParam();
            kingGridVerifyParam.KeySN = orderEntity.oldkeyno;
            var ret22 = KingGridRegister.VerifyRegistered(kingGridVerifyParam, ref KGType);
            if (ret22.code == "200")
            {
                var licInfo = "";
                // The license info from the verify result is used only for ordertype "24"; for
                // every other type an empty string is written.
                if(orderEntity.ordertype == "24")
                {
                    licInfo = ret22.data.data;
                    
                }
                retObjEntity = KingGridWebApi.GetCaller();
                if (retObjEntity.code == "200")
                {
                    // The caller value returned by GetCaller is used as the handle for every later
                    // KingGrid call.
                    var param = new KGParamModel<string> { value = retObjEntity.data.ToString() };
                    retObjEntity = KingGridWebApi.KGWriteLicensed(param.value, licInfo);
                    if (retObjEntity.code == "200")
                    {
                        retObjEntity = KingGridWebApi.KGGetKeyInfo(param.value);
                        // The existing seal is deleted only when the key info reports result true;
                        // when the info call returns "200" with result false, retObjEntity stays
                        // "200" and the add still runs.
                        if (retObjEntity.code == "200" && ((KGKeyInfoModel)retObjEntity.data).result)
                        {
                            retObjEntity = KingGridWebApi.KGDelOrdinarySeal(param.value, kingGridVerifyParam.KeySN);
                        }
                        if (retObjEntity.code == "200")
                        {
                            var sealdata = "";
                            if (!string.IsNullOrEmpty(labSeal101.Text))
                            {
                                sealdata += labSeal101.Text + "|";
                            }
                            if (!string.IsNullOrEmpty(labSeal102.Text))
                            {
                                sealdata += labSeal102.Text + "|";
                            }
                            if (!string.IsNullOrEmpty(labSeal103.Text))
                            {
                                sealdata += labSeal103.Text + "|";
                            }
                            // Slots "a", "" and "c" give "a|c|" before the trim and "a|c" after
                            // it.
                            sealdata = sealdata.Trim('|');
                            retObjEntity = KingGridWebApi.KGAddOrdinarySeal(param.value, sealdata, SubjectCN);
                            if (retObjEntity.code == "200")
                            {
                                YwEntity yw = new YwEntity();
                                yw.ywid = Guid.NewGuid().ToString().Replace("-", "");
                                yw.xsXml = "";
                                yw.orderId = orderEntity.orderid;
                                yw.ywType = productXSEntity.type;
                                yw.keyno = kingGridVerifyParam.KeySN;
                                yw.productId = productXSEntity.id;
                                yw.ywlx = "01";
                                yw.status = "1";
                                KGYwEntity kgYw = new KGYwEntity();
                                yw.ywkg = kgYw;
                                retObjEntity = YwApi.AddXsYw(yw, Program.configEntity.Access_Token);
                                if (retObjEntity.code == "200")
                                {
                                    orderEntity.ybsl = "1";
                                    orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                    // Sets the same ybsl and status as the other path before
                                    // updating the order.
                                    retObjEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                retObjEntity.msg = ret22.msg;
            }
        }
        /// <summary>
        /// Called from the page script. qr "1" runs the seal work in the background, and any other
        /// value returns the order, which needs a non-empty note bz.
        /// </summary>
        public void BanLi(string qr, string bz)
        {
            if (qr == "1")
            {
                // Runs on the calling thread before the background work, and its result is not
                // examined.
                OrderApi.UpdateOrderStatus(orderid, Program.configEntity.Access_Token);
                string sealdata = "";
                if (!string.IsNullOrEmpty(labSeal101.Text))
                {
                    sealdata += labSeal101.Text + "|";
                }
                if (!string.IsNullOrEmpty(labSeal102.Text))
                {
                    sealdata += labSeal102.Text + "|";
                }
                if (!string.IsNullOrEmpty(labSeal103.Text))
                {
                    sealdata += labSeal103.Text + "|";
                }
                sealdata = sealdata.Trim('|');
                BackWorkHelper.Run(() =>
                {
                    SealExpand expand = new SealExpand();
                    expand.XsApplyName = XsApplyName;
                    // SealExpand.BlSeal does the seal work with the joined slot data and the
                    // stored XsApplyName.
                    retObjEntity = expand.BlSeal(productXSEntity, orderEntity, sealdata.TrimEnd('|'));
                }, () =>
                {
                    // The form closes after a warning or a success message, so one call to BanLi
                    // ends the window.
                    if (retObjEntity.code != "200")
                    {
                        FormHelper.ShowWarning("签章补发失败：" + retObjEntity.msg, "签章补发");
                        this.Close();
                        return;
                    }
                    FormHelper.ShowSuccess("补发成功-补发");
                    this.Close();
                }, ex =>
                {
                    FormHelper.ShowWarning(ex.Message, "补发");
                    this.Close();
                });
            }
            else
            {
                if (string.IsNullOrEmpty(bz))
                {
                    FormHelper.ShowWarning("请填写错误说明", "退回");
                }
                else
                {
                    Tui(bz);
                }
            }
        }
        /// <summary>
        /// Sends a minimal order update holding only orderid, status "4" and the note; the form
        /// closes whether the update succeeds or fails.
        /// </summary>
        private void Tui(string bz)
        {
            OrderEntity entity = new OrderEntity();
            entity.orderid = orderEntity.orderid;
            entity.status = "4";
            entity.bz = bz;
            BackWorkHelper.Run(() =>
            {
                retObjEntity = OrderApi.UpdateOrder(entity, Program.configEntity.Access_Token);
            }, () =>
            {
                if (retObjEntity.code == "200")
                {
                    FormHelper.ShowSuccess("退回成功-退回");
                    this.Close();
                }
                else
                {
                    FormHelper.ShowWarning(retObjEntity.msg, "退回");
                    this.Close();
                }
            }, ex =>
            {
                FormHelper.ShowWarning(ex.Message, "退回");
                this.Close();
            });
        }
        /// <summary>
        /// Exposed to the page so that links open in the system's default browser rather than
        /// inside the form.
        /// </summary>
        public void OpenUrl(string url)
        {
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }
        /// <summary>
        /// Sets OK on every close, so a caller using ShowDialog gets OK after success, failure or a
        /// failed check alike.
        /// </summary>
        private void BBSealForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Disposes the designer container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a borderless 900×600 window with the browser panel and a panel of
        /// three 180×180 pictures and three hidden labels, both docked to fill. The labels'
        /// designer captions are cleared by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BBSealForm));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.labSeal103 = new System.Windows.Forms.Label();
            this.labSeal102 = new System.Windows.Forms.Label();
            this.labSeal101 = new System.Windows.Forms.Label();
            this.picSeal103 = new System.Windows.Forms.PictureBox();
            this.picSeal102 = new System.Windows.Forms.PictureBox();
            this.picSeal101 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal103)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal102)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal101)).BeginInit();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new System.Drawing.Size(900, 600);
            this.webBrowser1.TabIndex = 8;
            this.webBrowser1.Url = new System.Uri("", System.UriKind.Relative);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.webBrowser1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(900, 600);
            this.panel1.TabIndex = 9;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.labSeal103);
            this.panel2.Controls.Add(this.labSeal102);
            this.panel2.Controls.Add(this.labSeal101);
            this.panel2.Controls.Add(this.picSeal103);
            this.panel2.Controls.Add(this.picSeal102);
            this.panel2.Controls.Add(this.picSeal101);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(900, 600);
            this.panel2.TabIndex = 10;
            // 
            // labSeal103
            // 
            this.labSeal103.AutoSize = true;
            this.labSeal103.Location = new System.Drawing.Point(65, 322);
            this.labSeal103.Name = "labSeal103";
            this.labSeal103.Size = new System.Drawing.Size(89, 12);
            this.labSeal103.TabIndex = 163;
            this.labSeal103.Text = "法定代表人签名";
            this.labSeal103.Visible = false;
            // 
            // labSeal102
            // 
            this.labSeal102.AutoSize = true;
            this.labSeal102.Location = new System.Drawing.Point(65, 282);
            this.labSeal102.Name = "labSeal102";
            this.labSeal102.Size = new System.Drawing.Size(89, 12);
            this.labSeal102.TabIndex = 162;
            this.labSeal102.Text = "法定代表人印鉴";
            this.labSeal102.Visible = false;
            // 
            // labSeal101
            // 
            this.labSeal101.AutoSize = true;
            this.labSeal101.Location = new System.Drawing.Point(65, 247);
            this.labSeal101.Name = "labSeal101";
            this.labSeal101.Size = new System.Drawing.Size(89, 12);
            this.labSeal101.TabIndex = 161;
            this.labSeal101.Text = "法定代表人公章";
            this.labSeal101.Visible = false;
            // 
            // picSeal103
            // 
            this.picSeal103.Location = new System.Drawing.Point(656, 209);
            this.picSeal103.Name = "picSeal103";
            this.picSeal103.Size = new System.Drawing.Size(180, 180);
            this.picSeal103.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picSeal103.TabIndex = 160;
            this.picSeal103.TabStop = false;
            // 
            // picSeal102
            // 
            this.picSeal102.Location = new System.Drawing.Point(448, 211);
            this.picSeal102.Name = "picSeal102";
            this.picSeal102.Size = new System.Drawing.Size(180, 180);
            this.picSeal102.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picSeal102.TabIndex = 159;
            this.picSeal102.TabStop = false;
            // 
            // picSeal101
            // 
            this.picSeal101.Location = new System.Drawing.Point(240, 209);
            this.picSeal101.Name = "picSeal101";
            this.picSeal101.Size = new System.Drawing.Size(180, 180);
            this.picSeal101.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picSeal101.TabIndex = 158;
            this.picSeal101.TabStop = false;
            // 
            // BBSealForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BBSealForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BBSealForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BBSealForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal103)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal102)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal101)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
