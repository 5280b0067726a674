/*
 * Loads one order by its id, checks that the connected key matches the order's old key number,
 * finds the order's certificate and seal products, shows seal images and then hosts a local HTML
 * page in the browser control with the form itself as the page's scripting object. The page drives
 * the rest by calling public members: BanLi either runs RenewCert, which makes a PKCS#10 request,
 * downloads and installs the certificate and then updates the business record and the order, or
 * runs Tui, which sends the order back with a remark. Each operation passes three delegates to
 * BackWorkHelper.Run: one makes the API calls and stores their RetEntity results in fields, one
 * reads those fields afterwards, and one handles an exception. GetOrderDetail must finish before
 * RenewCert can run, since it fills orderEntity, productCFCAEntity and serialNo.
 */
using ElvaRio;
using MitaVo;
using SyreRen;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SyreRen.Cert;
using SyreRen.CFCA;
using SyreRen.USB;
using SyreRen.Common;
using SyreRen.Form;

namespace PriraVio.Ywbl
{
    [ComVisible(true)]
    public partial class BBCertForm : Form
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        string orderid;

        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsShow { get; set; } = false;

        /// <summary>
        /// 订单结果
        /// </summary>
        RetEntity<MitaVo.OrderEntity> retOrderEntity = new RetEntity<MitaVo.OrderEntity>();

        /// <summary>
        /// 产品列表结果
        /// </summary>
        RetEntity<IList<MitaVo.ProductEntity>> retProductListEntity = new RetEntity<IList<MitaVo.ProductEntity>>();

        /// <summary>
        /// 证书产品实体
        /// </summary>
        private MitaVo.ProductEntity productCFCAEntity;

        /// <summary>
        /// 印章产品实体
        /// </summary>
        private MitaVo.ProductEntity productXSEntity;

        /// <summary>
        /// 订单实体
        /// </summary>
        MitaVo.OrderEntity orderEntity;

        /// <summary>
        /// 最新业务结果
        /// </summary>
        RetEntity<YwEntity> retNewestYwEntity = new RetEntity<YwEntity>();

        /// <summary>
        /// 业务列表结果
        /// </summary>
        RetEntity<List<YwEntity>> retYwListEntity = new RetEntity<List<YwEntity>>();

        /// <summary>
        /// 显示标题
        /// </summary>
        public string AppTitle
        {
            // Joins APP_TITLE and APP_NAME with no separator; it is public, so script in the
            // hosted page can read it through ObjectForScripting.
            get
            {
                return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
            }
        }

        /// <summary>
        /// 签章上传地址
        /// </summary>
        public string FileUrl
        {
            // Public for the same reason as AppTitle, so page script can get the upload address.
            get
            {
                return Program.configEntity.FileUrl;
            }
        }

        /// <summary>
        /// 是否本公司证书
        /// </summary>
        public bool IsBgCert { get; set; } = true;

        /// <summary>
        /// 申请名称
        /// </summary>
        private string CFCAApplyName = "RenewAndDownload";

        /// <summary>
        /// 证书序列号
        /// </summary>
        private string serialNo = "";

        /// <summary>
        /// p10获取结果
        /// </summary>
        RetEntity<string> retCsrEntity = new RetEntity<string>();

        /// <summary>
        /// 证书申请结果
        /// </summary>
        RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();

        /// <summary>
        /// 证书写入结果
        /// </summary>
        RetEntity<string> retInstallCertEntity = new RetEntity<string>();

        /// <summary>
        /// API交互返回
        /// </summary>
        RetEntity<object> retObjCertEntity = new RetEntity<object>();


        /// <summary>
        /// API交互返回
        /// </summary>
        RetEntity<object> retObjEntity = new RetEntity<object>();

        /// <summary>
        /// 订单字符串
        /// </summary>
        public string OrderStr { get; set; }

        /// <summary>
        /// Both panels are docked Fill, so bringing panel1 forward shows the browser and hides the
        /// seal panel behind it.
        /// </summary>
        public BBCertForm(string _orderid)
        {
            // Must run first because the label and picture fields are null until it creates them.
            InitializeComponent();
            orderid = _orderid;
            // Clears the designer captions so a label shows text only if something sets it later.
            labSeal101.Text = labSeal102.Text = labSeal103.Text = "";

            // 第一个tab
            panel1.BringToFront();
            // Reads the orderid field set just above, so that assignment must come first.
            GetOrderDetail();

            //窗体竟然不在任务栏显示
            ShowInTaskbar = true;
            // Replaces the designer caption "BBCertForm".
            this.Text = "证书补发";
        }

        /// <summary>
        /// 关闭窗体用
        /// </summary>
        public void CloseForm()
        {
            // Public so the hosted page can close the form from script.
            this.Close();
        }

        /// <summary>
        /// 获取订单详情
        /// </summary>
        public void GetOrderDetail()
        {
            BackWorkHelper.Run(() =>
            {
                // Throughout this form a code of "200" counts as success; any other code is
                // handled as a failure.
                retOrderEntity = OrderApi.GetOrderDetail(orderid, Program.configEntity.Access_Token);
                if (retOrderEntity.code == "200")
                {
                    orderEntity = retOrderEntity.data;

                    // 获取最新业务列表
                    YwEntity search_ywEntity = new YwEntity();
                    // Uses the order id from the returned order rather than the orderid field for
                    // the follow-up queries.
                    search_ywEntity.orderId = orderEntity.orderid;
                    retYwListEntity = OrderApi.GetYwList(search_ywEntity, Program.configEntity.Access_Token);

                    retProductListEntity = ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);

                    retNewestYwEntity = YwApi.GetNewestYw(orderEntity.orderid, Program.configEntity.Access_Token);
                }
            }, () =>
            {
                // The other three results are read only when the order call succeeded, because
                // otherwise they were never fetched and still hold their initial empty RetEntity
                // objects.
                if (retOrderEntity.code == "200")
                {
                    orderEntity = retOrderEntity.data;

                    // Only a code of exactly "500" aborts here; any other non-200 code from these
                    // two calls lets loading continue.
                    if (retNewestYwEntity.code == "500")
                    {
                        FormHelper.ShowWarning(retNewestYwEntity.msg, "订单最新业务详情获取");
                        Close();
                        return;
                    }

                    if (retYwListEntity.code == "500")
                    {
                        FormHelper.ShowWarning(retYwListEntity.msg, "订单业务获取");
                        Close();
                        return;
                    }

                    // 获取锁号
                    string keyno = KeyHelper.GetKeyNoByOcxToChen().data;
                    // Tries three key number sources in turn, GetKeyNoByOcxToChen, then
                    // GetKeyNoByHD_GetDevID, then GetSMKeyNo(false); the first non-empty value
                    // wins and the form closes if all three are empty.
                    if (string.IsNullOrEmpty(keyno))
                    {
                        keyno = KeyHelper.GetKeyNoByHD_GetDevID().data;
                        if (string.IsNullOrEmpty(keyno))
                        {
                            keyno = OneCertHelper.GetSMKeyNo(false);
                            if (string.IsNullOrEmpty(keyno))
                            {
                                FormHelper.ShowWarning("锁号获取失败！", "锁号获取");
                                Close();
                                return;
                            }
                        }
                    }

                    // Plain string comparison, so it is case-sensitive and exact; any difference
                    // from oldkeyno closes the form.
                    if (keyno != orderEntity.oldkeyno)
                    {
                        FormHelper.ShowWarning("当前锁号和申请的锁号不一致！", "锁号获取");
                        Close();
                        return;
                    }

                    // Kept for RenewCert, which sends it as the serial number on the renew path.
                    serialNo = orderEntity.oldcetno;

                    // oldkeylength must parse as an integer; 1024 selects "ApplyAndDownload", any
                    // other value keeps "RenewAndDownload", and RenewCert reassigns the name again
                    // from oldcspname before it sends a request.
                    if (int.Parse(orderEntity.oldkeylength) == 1024)
                    {
                        CFCAApplyName = "ApplyAndDownload";
                    }

                    if (retProductListEntity.code == "200")
                    {
                        // FirstOrDefault gives null when no product of that type exists; SetDetail
                        // tests the "02" product and BanLi tests the "01" product before using
                        // them.
                        productCFCAEntity = retProductListEntity.data.Where(u => u.type == "01").FirstOrDefault();
                        productXSEntity = retProductListEntity.data.Where(u => u.type == "02").FirstOrDefault();
                        SetDetail();
                    }
                    else
                    {
                        // Without the product list neither product is known, so the form closes
                        // instead of showing the page.
                        FormHelper.ShowWarning(retProductListEntity.msg, "订单产品列表获取失败");
                        Close();
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retOrderEntity.msg, "订单详情获取");
                    Close();
                }
            }, (Exception ex) =>
            {
                FormHelper.ShowWarning(ex.Message, "订单详情获取");
                Close();
            });
        }

        /// <summary>
        /// 设置订单详情
        /// </summary>
        private void SetDetail()
        {

            // Seal images load only when a type "02" product exists; custype "01" fills three
            // boxes with file types "11", "12" and "13", any other value fills two with "14" and
            // "18" and leaves picSeal103 empty.
            if (null != productXSEntity)
            {
                if (orderEntity.custype == "01")
                {
                    // 企业公章
                    PicHelper.LoadLabImg(picSeal101, labSeal101, orderEntity.orderFiles, "11", Program.configEntity.FileUrl);
                    // 企业法人印鉴
                    PicHelper.LoadLabImg(picSeal102, labSeal102, orderEntity.orderFiles, "12", Program.configEntity.FileUrl);
                    // 法人签名印鉴
                    PicHelper.LoadLabImg(picSeal103, labSeal103, orderEntity.orderFiles, "13", Program.configEntity.FileUrl);
                }
                else
                {
                    // 个人签名
                    PicHelper.LoadLabImg(picSeal101, labSeal101, orderEntity.orderFiles, "14", Program.configEntity.FileUrl);
                    // 个人印鉴
                    PicHelper.LoadLabImg(picSeal102, labSeal102, orderEntity.orderFiles, "18", Program.configEntity.FileUrl);
                }
            }

            // Set before navigation so the page can read the order JSON through the scripting
            // object once it loads.
            OrderStr = JsonConvert.SerializeObject(orderEntity);
            // The page path is built from the application base directory, so the h5 folder must
            // sit next to the executable.
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/jlbl.html");
            // Needs the class's ComVisible attribute; it lets page script call BanLi, OpenUrl and
            // CloseForm and read the public properties.
            webBrowser1.ObjectForScripting = this;
        }

        /// <summary>
        /// 重新签发证书
        /// </summary>
        private void RenewCert()
        {
            // The apply path below needs olddate for NotAfter, so a missing date stops here before
            // any background work starts.
            if (orderEntity.oldcspname == "1" && string.IsNullOrEmpty(orderEntity.olddate))
            {
                FormHelper.ShowWarning("未获取到证书的截至日期！","补发");
                return;
            }

            BackWorkHelper.Run(() =>
            {
                // p10获取
                CryptoAgentHelper cryptoAgentHelper = new CryptoAgentHelper();
                cryptoAgentHelper.cspName = Program.configEntity.lisCsp[0];

                // A case-insensitive search for "sm2" in the product name chooses SM2 with 256-bit
                // keys; for example "XX SM2 Cert" lowers to contain "sm2". Otherwise only the
                // length is set to 2048 and keyAlg keeps the helper's default.
                if (productCFCAEntity.name.ToLower().IndexOf("sm2")>-1)
                {
                    cryptoAgentHelper.keyAlg = "SM2";
                    cryptoAgentHelper.keyLength = 256;
                }
                else
                {
                    cryptoAgentHelper.keyLength = 2048;
                }
                
                // On success data carries the CSR that is sent as fCert.Csr.
                retCsrEntity = cryptoAgentHelper.PKCS10Requisition();
                if (retCsrEntity.code == "200")
                {
                    CFCAEntity fCert = new CFCAEntity();
                    fCert.KeyLength = cryptoAgentHelper.keyLength;
                    fCert.Csr = retCsrEntity.data;
                    // oldcspname "1" takes the apply path with full subscriber identity and an end
                    // date; any other value takes the renew path, which sends only the old serial
                    // number.
                    if (orderEntity.oldcspname=="1")
                    {
                        fCert.NotAfter = DateTime.Parse(orderEntity.olddate).ToString("yyyy-MM-dd");
                        fCert.TemplateId = productCFCAEntity.remark;
                        
                        // For itemid "60" the name joins three parts with "@": name "A" and number
                        // "123" give "A@123@jssldzztb".
                        if (orderEntity.itemid == "60")
                        {
                            // 省市两个电放投标证书
                            fCert.SubscriberName = orderEntity.cusname + "@" + orderEntity.cuszjhm + "@jssldzztb";
                        }
                        else
                        {
                            fCert.SubscriberName = orderEntity.cusname;
                        }
                        
                        // Takes the part after the first '_', so "X_Y" gives "Y"; a value with no
                        // '_' makes index 1 throw.
                        fCert.IdentificationType = orderEntity.cuszjlx.Split('_')[1];
                        fCert.IdentificationNo = orderEntity.cuszjhm;
                        fCert.Email = orderEntity.jbrEmail;
                        CFCAApplyName = "ApplyAndDownload";
                    }
                    else
                    {
                        CFCAApplyName = "RenewAndDownload";
                        fCert.SerialNo = serialNo;
                    }

                    fCert.ApplyName = CFCAApplyName;
                    // One 32-character id without dashes is shared by the download call and the
                    // later UpdaetYw, so both refer to the same business record.
                    string ywid = Guid.NewGuid().ToString().Replace("-", "");
                    // 证书下载
                    retApplyCertEntity = CFCAApi.DownloadCert(fCert, orderEntity.orderid, productCFCAEntity.id, ywid, Program.configEntity.Access_Token);
                    if (retApplyCertEntity.code == "200")
                    {
                        // 下载证书后 直接更新订单状态
                        OrderApi.UpdateOrderStatus(orderid, Program.configEntity.Access_Token);

                        // Replaces the old serial with the new certificate's, so a later renew
                        // from this form uses the new one.
                        serialNo = retApplyCertEntity.data.SerialNo;

                        // 证书写入
                        retInstallCertEntity = cryptoAgentHelper.InstallCert(retApplyCertEntity.data);

                        YwEntity ywEntity = new YwEntity();
                        ywEntity.ywid = ywid;
                        ywEntity.orderId = orderEntity.orderid;
                        ywEntity.ywType = "01";
                        ywEntity.keyno = orderEntity.oldkeyno;
                        ywEntity.ywlx = orderEntity.ordertype;

                        // The business record is updated either way: status "1" on a successful
                        // install, or "8" with the install message stored in bz.
                        if (retInstallCertEntity.code == "200")
                        {
                            ywEntity.status = "1";
                        }
                        else
                        {
                            ywEntity.status = "8";
                            ywEntity.bz = retInstallCertEntity.msg;
                        }
                        retObjCertEntity = YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);

                        // Container cleanup and the order count update happen only when both the
                        // install and the business update succeeded.
                        if (retInstallCertEntity.code == "200" && retObjCertEntity.code == "200")
                        {
                            // 删除容器 最后一个申请的
                            KeyContainersHelper.DelOldContainer2(Program.configEntity.lisCert, cryptoAgentHelper.cspName);
                            orderEntity.ybsl = "1";
                            // ybsl is set to "1" first, so the status is "10" only when num is the
                            // string "1"; num "2" gives "7", and so does "01" because the
                            // comparison is by string.
                            orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                            // Recomputed from the old key length, so a second RenewCert in this
                            // form takes the apply path only for 1024-bit keys.
                            orderEntity.oldcspname = int.Parse(orderEntity.oldkeylength) == 1024?"1":"";
                            // Overwrites the business update result, so the completion check then
                            // reflects this order update.
                            retObjCertEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                        }

                    }
                }
            }, () =>
            {
                // Checks the steps in pipeline order and reports only the first failed one, so a
                // failed CSR hides any older results of later steps.
                if (retCsrEntity.code != "200")
                {                    
                    FormHelper.ShowWarning(retCsrEntity.msg, "p10生成");
                    Close();
                }
                else if (retApplyCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retApplyCertEntity.msg, "证书申请");
                    Close();
                }
                else if (retInstallCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retInstallCertEntity.msg, "证书写入");
                    // Restores the renew name before closing, as the success branch below also
                    // does.
                    CFCAApplyName = "RenewAndDownload";
                    Close();
                }
                else
                {
                    // 最后一次状态调整
                    CFCAApplyName = "RenewAndDownload";
                    if (retObjCertEntity.code != "200")
                    {                        
                        FormHelper.ShowWarning("证书业务更新状态失败：" + retObjCertEntity.msg, "证书业务更新");
                        Close();
                    }
                    else
                    {
                        // Calls the page's showSuccess function; on success the form stays open.
                        webBrowser1.Document.InvokeScript("showSuccess");
                    }
                }
            }, (Exception ex) =>
            {                
                // Any exception from the background steps closes the form after the warning.
                FormHelper.ShowWarning(ex.Message, "补发");
                Close();
            });
        }

        /// <summary>
        /// 业务办理
        /// </summary>
        /// <param name="qr"></param>
        /// <param name="bz"></param>
        public void BanLi(string qr, string bz)
        {
            // Only "1" starts renewal, and only if a type "01" product was found; with no such
            // product the call silently does nothing. Any other value is a return and needs a
            // remark.
            if(qr=="1")
            {                
                if(null!=productCFCAEntity)
                {
                    RenewCert();
                }
            }
            else
            {
                if(string.IsNullOrEmpty(bz))
                {
                    FormHelper.ShowWarning("请填写错误说明","退回");
                    return;
                }
                
                Tui(bz);
            }
        }

        /// <summary>
        /// Builds a fresh OrderEntity with just the id, status "4" and the remark; the local
        /// variable shadows the field, so this.orderEntity is used for the id.
        /// </summary>
        private void Tui(string bz)
        {
            OrderEntity orderEntity = new OrderEntity();
            orderEntity.orderid = this.orderEntity.orderid;
            orderEntity.status = "4";
            orderEntity.bz = bz;

            BackWorkHelper.Run(() =>
            {
                retObjEntity = OrderApi.UpdateOrder(orderEntity, Program.configEntity.Access_Token);
            }, () =>
            {
                // The form closes after either outcome, so a failed return cannot be retried from
                // this window.
                if (retObjEntity.code == "200")
                {
                    FormHelper.ShowSuccess("退回成功-退回");
                    Close();
                }
                else
                {
                    FormHelper.ShowWarning(retObjEntity.msg, "退回");
                    Close();
                }
            }, (Exception ex) =>
            {
                FormHelper.ShowWarning(ex.Message, "退回");
                Close();
            });
        }

        /// <summary>
        /// 打开指定url
        /// </summary>
        /// <param name="url"></param>
        public void OpenUrl(string url)
        {
            // Public so links in the hosted page open in the system's default browser.
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }

        private void BBCertForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Set on every close, including the error paths, so a caller using ShowDialog always
            // gets OK.
            DialogResult = DialogResult.OK;
        }
    }
}
