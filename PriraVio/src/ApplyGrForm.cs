/*
 * A borderless window hosts a local HTML page in a WebBrowser and exposes its public members to
 * that page's script through ObjectForScripting, so the page drives an application wizard by
 * calling them. Each Save method deserializes the page's JSON, validates it through Expand
 * helpers, copies accepted fields into the shared orderEntity and then calls page functions such
 * as activeStep to move on. Image paths chosen in ChooseImg collect in htFile and are read later
 * by the checks, by CreateOrder and by AddOrder. The constructor loads packages synchronously and
 * fetches item and payment-account data on an unawaited task. CreateOrder submits the order in the
 * background, then shows a QR code or a transfer step, and IsPay reports the payment state back to
 * the page.
 */
using MitaVo;
using SyreRen.Common;
using SyreRen.File;
using SyreRen.Form;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PriraVio.Ywbl
{
    [ComVisible(true)]
    public partial class ApplyGrForm : Form
    {
        /// <summary>
        /// Identifier passed to the constructor and used for the package list, the item and account
        /// lookups, and orderEntity.itemid.
        /// </summary>
        string itemid = "";
        public string AppTitle
        {
            get
            {
                return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
            }
        }
        /// <summary>
        /// JSON strings read by page script; ItemStr stays null and PaymentAccountListStr stays
        /// empty until the constructor's background task sets them.
        /// </summary>
        public string ItemStr { get; set; }
        public string UserStr { get; set; }
        public string PackageListStr { get; set; }
        /// <summary>
        /// Stays empty if the account request returns any code other than "200".
        /// </summary>
        public string PaymentAccountListStr { get; set; } = "";
        public string FileUrl
        {
            get
            {
                return Program.configEntity.FileUrl;
            }
        }
        /// <summary>
        /// Replaced in the constructor by the configured user, whose phone number later becomes the
        /// operator's telephone.
        /// </summary>
        UserEntity userEntity = new UserEntity();
        RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();
        /// <summary>
        /// Filled by the constructor's task; its data list is read by SaveCp, CreateOrder and
        /// GetTransferPay to choose and validate accounts.
        /// </summary>
        RetEntity<List<PaymentAccountEntity>> retPaymentAccountListEntity = new RetEntity<List<PaymentAccountEntity>>();
        RetEntity<TransferPayEntity> retTransferPayEntity = new RetEntity<TransferPayEntity>();
        /// <summary>
        /// Maps an upload code to its image path with forward slashes; a code holds one path, and a
        /// later pick for the same code replaces it.
        /// </summary>
        Hashtable htFile = new Hashtable();
        /// <summary>
        /// Collects fields across the wizard steps; after a successful AddOrder it is replaced by
        /// the server's copy, which supplies the orderid used by IsPay and ReQrCode.
        /// </summary>
        OrderEntity orderEntity = new OrderEntity();
        RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
        List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();
        RetEntity<SyreRen.BrabeNix.XS_API_SealInfo> retSealEntity = new RetEntity<SyreRen.BrabeNix.XS_API_SealInfo>();
        /// <summary>
        /// Set through the out parameter of GetOrderFile or by a failed AddOrder; a non-empty value
        /// makes the completion handlers show it instead of continuing.
        /// </summary>
        string msg_errorName = "";
        /// <summary>
        /// Runs GetPackageList on the calling thread before the form shows, while the item and
        /// account lookups run on a task that nothing waits for, so the page may start before those
        /// fields are set.
        /// </summary>
        public ApplyGrForm(StepEntity stepEntity, string id)
        {
            InitializeComponent();
            this.ShowInTaskbar = true;
            this.Text = "新办个人CA";
            userEntity = Program.configEntity.userEntity;
            UserStr = JsonConvert.SerializeObject(userEntity);
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + @"h5/applygr.html");
            webBrowser1.ObjectForScripting = this;
            itemid = id;
            // Default pay type until CreateOrder overwrites it with the page's choice.
            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;
            PackageListStr = Expand.GetPackageList(stepEntity.trafficType, stepEntity.cusType, itemid, "", Program.configEntity.Access_Token, "", "cfca", "", Program.configEntity.LineUseScope);
            new Task(() =>
            {
                retItemEntity = ElvaRio.ItemApi.GetItemByID(itemid, Program.configEntity.Access_Token);
                ItemStr = JsonConvert.SerializeObject(retItemEntity.data);
                retPaymentAccountListEntity = ElvaRio.PaymentAccountApi.GetPaymentAccountList(itemid,Program.configEntity.AppType, Program.configEntity.Access_Token);
                if (retPaymentAccountListEntity.code == "200")
                {
                    PaymentAccountListStr = JsonConvert.SerializeObject(retPaymentAccountListEntity.data);
                }
            }).Start();
        }
        /// <summary>
        /// On a cancelled pick (empty result), showImg still receives the empty string and htFile
        /// is left unchanged.
        /// </summary>
        public void ChooseImg(string code, string id, string title, int width)
        {
            string result = FileHelper.SelectImg(title, width);
            if (string.IsNullOrEmpty(result))
            {
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, result });
                return;
            }
            // Example: a picked path C:\img\a.jpg is stored and sent to the page as C:/img/a.jpg.
            result = result.Replace("\\", "/");
            if (!htFile.ContainsKey(code))
            {
                htFile.Add(code, result);
            }
            else
            {
                htFile[code] = result;
            }
            // Code "05" triggers card reading and "02" triggers licence reading. The page is
            // filled only when a name was read.
            if (code == "05")
            {
                string name, zjhm;
                Expand.GetCardInfo(result, out name, out zjhm);
                if (!string.IsNullOrEmpty(name))
                {
                    webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, zjhm });
                }
            }
            else if (code == "02")
            {
                string name, zjhm;
                Expand.GetYyzzInfo(result, out name, out zjhm);
                if (!string.IsNullOrEmpty(name))
                {
                    webBrowser1.Document.InvokeScript("showYyzzInfo", new object[] { name, zjhm });
                }
            }
            // Called after any recognised info is pushed, so the page shows the image in both
            // branches.
            webBrowser1.Document.InvokeScript("showImg", new object[] { id, result });
        }
        /// <summary>
        /// Checks the operator's name, card number and email against the uploads, then also uses
        /// that person as the customer, with id type "34_0" and the card number, before asking the
        /// page for packages.
        /// </summary>
        public void SaveJbr(string str)
        {
            OrderEntity oe = JsonConvert.DeserializeObject<OrderEntity>(str);
            var ue = new UserEntity();
            ue.CardID = oe.jbrCardNo;
            ue.Email = oe.jbrEmail;
            ue.UserName = oe.jbrName;
            bool isCheck = Expand.CheckTbr(ue, htFile);
            if (isCheck)
            {
                orderEntity.userid = Program.configEntity.UserID;
                orderEntity.createUserId = Program.configEntity.UserID;
                orderEntity.jbrCardNo = oe.jbrCardNo;
                orderEntity.jbrEmail = oe.jbrEmail;
                orderEntity.jbrName = oe.jbrName;
                orderEntity.jbrTelphone = this.userEntity.Phonenumber;
                orderEntity.cusname = oe.jbrName;
                orderEntity.cuszjlx = "34_0";
                orderEntity.cuszjhm = oe.jbrCardNo;
                webBrowser1.Document.InvokeScript("getPackageList");
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }
        /// <summary>
        /// Overwrites only the three customer fields that SaveJbr may have set, after CheckDw
        /// accepts them with the uploads.
        /// </summary>
        public void SaveDw(string str)
        {
            OrderEntity oe = JsonConvert.DeserializeObject<OrderEntity>(str);
            bool isCheck = Expand.CheckDw(oe, htFile);
            if (isCheck)
            {
                orderEntity.cusname = oe.cusname;
                orderEntity.cuszjlx = oe.cuszjlx;
                orderEntity.cuszjhm = oe.cuszjhm;
                webBrowser1.Document.InvokeScript("getPackageList");
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }
        /// <summary>
        /// Needs an upload under code "01" and one or two payment accounts before the package
        /// choice is accepted.
        /// </summary>
        public void SaveCp(string str)
        {
            OrderEntity oe = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (!htFile.ContainsKey("01"))
            {
                FormHelper.ShowWarning("请上传申请单！", "申请单");
                return;
            }
            if (retPaymentAccountListEntity.data.Count == 0 || retPaymentAccountListEntity.data.Count > 2)
            {
                FormHelper.ShowWarning("支付配置错误，请联系客服QQ：4000000000！", "支付配置");
                return;
            }
            orderEntity.itemid = itemid;
            // The page sends packageid as "id@year"; for "P1@2" the order gets packageid "P1" and
            // year "2".
            orderEntity.packageid = oe.packageid.Split('@')[0];
            orderEntity.num = oe.num;
            orderEntity.jine = oe.jine;
            orderEntity.year = oe.packageid.Split('@')[1];
            // Only a positive amount moves the page on to invoice entry; zero or less shows a
            // warning and keeps the step.
            if (decimal.Parse(orderEntity.jine) > 0)
            {
                webBrowser1.Document.InvokeScript("getFpInfo");
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
            else
            {
                FormHelper.ShowWarning("订单金额有误！", "订单金额");
            }
        }
        public void SaveFp(string str)
        {
            OrderEntity oe = JsonConvert.DeserializeObject<OrderEntity>(str);
            // Sender name and phone are forced to the operator's values before validation, so the
            // page cannot change them.
            oe.sendName = orderEntity.jbrName;
            oe.sendTel = orderEntity.jbrTelphone;
            if (Expand.CheckFp(oe) && Expand.CheckSend(oe))
            {
                orderEntity.needfp = oe.needfp;
                orderEntity.gmfMc = oe.gmfMc;
                orderEntity.gmfNssbh = oe.gmfNssbh;
                orderEntity.gmfDz = oe.gmfDz;
                orderEntity.gmfDh = oe.gmfDh;
                orderEntity.gmfYh = oe.gmfYh;
                orderEntity.gmfZh = oe.gmfZh;
                orderEntity.gmfDzyx = oe.gmfDzyx;
                orderEntity.sendLx = oe.sendLx;
                orderEntity.sendTel = oe.sendTel;
                orderEntity.sendName = oe.sendName;
                // The address is copied only for send type "1"; other types keep whatever address
                // orderEntity already held.
                if (orderEntity.sendLx == "1")
                {
                    orderEntity.sendAddres = oe.sendAddres;
                }
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
            else
            {
                webBrowser1.Document.InvokeScript("showdiv", new object[] { "divTj" });
            }
        }
        /// <summary>
        /// The page's chosen pay type must match the account list, and "09" also needs a voucher
        /// uploaded under code "31", before AddOrder runs on a background worker.
        /// </summary>
        public void CreateOrder(string paytype)
        {
            orderEntity.payType = paytype;
            // Requires an account whose "09" status matches the pay type's: paytype "01" needs at
            // least one account with type other than "09", and paytype "09" needs one with type
            // "09".
            if (!retPaymentAccountListEntity.data.Any(u => (u.accountType == "09") == (paytype == "09")))
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning("支付配置错误！", "支付配置");
                return;
            }
            if (paytype == "09" && !htFile.ContainsKey("31"))
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning("请上传转账凭证！", "转账凭证");
                return;
            }
            // The first action runs AddOrder off the UI thread, the second runs afterwards and
            // reads msg_errorName, and the third receives any exception.
            BackWorkHelper.Run(new Action(() =>
            {
                AddOrder();
            }), new Action(() =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                if (!string.IsNullOrEmpty(msg_errorName))
                {
                    FormHelper.ShowWarning(msg_errorName);
                    return;
                }
                else
                {
                    if (paytype == "01")
                    {
                        // Uses the first non-"09" account with the orderid that AddOrder received
                        // from the server to build the QR content.
                        var AccountId = retPaymentAccountListEntity.data.Where(u => u.accountType != "09").FirstOrDefault().id;
                        var str = Expand.CreateBarNew(AccountId,orderEntity.orderid, Program.configEntity.AppType);
                        if (!string.IsNullOrEmpty(str))
                        {
                            webBrowser1.Document.InvokeScript("showQrCode", new object[] { str });
                            webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                        }
                    }
                    else
                    {
                        // Registers the order against the transfer account, swaps step 7 for step
                        // 6 and passes the page a link built from FileUrl and the item's xwUrl.
                        var AccountId = retPaymentAccountListEntity.data.Where(u => u.accountType == "09").FirstOrDefault().id;
                        ElvaRio.OrderApi.CreateBarNew(AccountId,orderEntity.orderid, Program.configEntity.AppType, Program.configEntity.Access_Token);
                        webBrowser1.Document.InvokeScript("hideStep", new object[] { 7 });
                        webBrowser1.Document.InvokeScript("showStep", new object[] { 6 });
                        string htKfUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("showkf", new object[] { htKfUrl });
                    }
                }
            }), new Action<Exception>((ex) =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "生成订单");
            }));
        }
        /// <summary>
        /// Because GetOrderFile assigns msg_errorName through its out parameter on every call, an
        /// error from an earlier attempt does not carry over.
        /// </summary>
        void AddOrder()
        {
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, retSealEntity, out msg_errorName);
            if (!string.IsNullOrEmpty(msg_errorName))
            {
                return;
            }
            orderEntity.orderFiles = lisOrderFiles;
            // Stamps local time as yyyy-MM-dd HH:mm:ss and status "3" before posting the order.
            orderEntity.payTime= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            orderEntity.status = "3";
            retOrderEntity = ElvaRio.OrderApi.AddOrder(orderEntity, Program.configEntity.Access_Token);
            if (retOrderEntity.code != "200")
            {
                msg_errorName = "生成订单失败！-生成订单";
                return;
            }
            orderEntity = retOrderEntity.data;
        }
        /// <summary>
        /// Called by the page to check payment; only data "4" calls payBack, any other value with
        /// code "200" does nothing, and a failed request or exception warns and calls clearDingshi.
        /// </summary>
        public void IsPay()
        {
            try
            {
                RetEntity<object> ret = ElvaRio.OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (ret.code == "200")
                {
                    if (ret.data.ToString() == "4")
                    {
                        string htKfUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("payBack", new object[] { htKfUrl });
                    }
                }
                else
                {
                    FormHelper.ShowWarning(ret.msg, "支付");
                    webBrowser1.Document.InvokeScript("clearDingshi");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "支付");
                webBrowser1.Document.InvokeScript("clearDingshi");
            }
        }
        /// <summary>
        /// Rebuilds the QR with the older CreateBar, keyed by the item's payType rather than by a
        /// payment account id.
        /// </summary>
        public void ReQrCode()
        {
            string result = Expand.CreateBar(orderEntity.orderid, retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(result))
            {
                webBrowser1.Document.InvokeScript("showQrCode", new object[] { result });
            }
        }
        public void CloseForm()
        {
            this.Close();
        }
        /// <summary>
        /// Copies the bundled doc template into the path the user chooses, overwriting it, with the
        /// unit template for custype "01" and the personal one otherwise; cancelling does nothing
        /// and errors appear in a message box.
        /// </summary>
        public void DownSqd()
        {
            try
            {
                string sqdName = orderEntity.custype == "01" ? "业务申请单(单位).docx" : "业务申请单(个人).docx";
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.FileName = sqdName;
                sfd.Filter = "doc|*.*";
                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string AddressUrl = sfd.FileName;//获取要保存的路径
                string sqdDz = Application.StartupPath + @"\doc\" + sqdName;
                File.Copy(sqdDz, AddressUrl, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void OpenUrl(string url)
        {
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }
        /// <summary>
        /// Sets DialogResult to OK however the form is closed, so the caller sees OK even when the
        /// wizard was abandoned.
        /// </summary>
        private void ApplyGrForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Fetches transfer details for the whole account list in the background and, on code
        /// "200", passes them as JSON to showTransfer; msg_errorName here still holds any value
        /// left by the last AddOrder.
        /// </summary>
        public void GetTransferPay()
        {
            BackWorkHelper.Run(new Action(() =>
            {
                retTransferPayEntity = ElvaRio.PaymentAccountApi.GetTransferPayInfo(retPaymentAccountListEntity.data, Program.configEntity.Access_Token);
            }), new Action(() =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                if (retTransferPayEntity.code == "200")
                {
                    if (!string.IsNullOrEmpty(msg_errorName))
                    {
                        FormHelper.ShowWarning(msg_errorName);
                        return;
                    }
                    else
                    {
                        webBrowser1.Document.InvokeScript("showTransfer", new object[] { JsonConvert.SerializeObject(retTransferPayEntity.data) });
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retTransferPayEntity.msg, "对公信息");
                }
            }), new Action<Exception>((ex) =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "对公信息");
            }));
        }
    }
}
