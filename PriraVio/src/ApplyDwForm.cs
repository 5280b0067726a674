/*
 * Hosts a local HTML page in a WebBrowser and exposes the form itself to that page's script, so
 * the page drives an order through calls to the public methods here. Each Save step parses JSON
 * from the page, validates it through Expand, copies the accepted fields into the shared
 * orderEntity and calls activeStep to move the page on. htFile collects chosen file paths by code,
 * and those files are checked and attached when the order is built. CreateOrder must come after
 * the Save steps; it builds the order in the background and then shows a QR code or the transfer
 * path, after which IsPay reads the payment status.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ElvaRio;
using MitaVo;
using SyreRen.Form;
using System.Runtime.InteropServices;
using SyreRen.File;

namespace PriraVio.Ywbl
{
    [ComVisible(true)]
    public partial class ApplyDwForm : Form
    {
        /// <summary>
        /// 支付账号
        /// </summary>
        public string PaymentAccountListStr { get; set; } = "";

        /// <summary>
        /// Item id passed to the constructor; used for the item, package and payment-account
        /// lookups and copied into the order in SaveCp.
        /// </summary>
        private string itemid;
        /// <summary>
        /// Replaced in the constructor by the logged-in user from Program.configEntity; supplies
        /// the agent phone and is passed to the Expand checks and to EditUser.
        /// </summary>
        UserEntity userEntity = new UserEntity();  //当前用户 

        RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();

        /// <summary>
        /// Payment accounts for the item; SaveCp, CreateOrder and GetTransferPay all read its data,
        /// so the background load in the constructor must have finished before the page reaches
        /// those steps.
        /// </summary>
        RetEntity<List<PaymentAccountEntity>> retPaymentAccountListEntity = new RetEntity<List<PaymentAccountEntity>>();

        public ApplyDwForm(MitaVo.StepEntity stepEntity, string id)
        {
            // InitializeComponent must run first so webBrowser1 exists before its Url and
            // ObjectForScripting are set below.
            InitializeComponent();

            // Overrides the designer values, so this form does show in the taskbar.
            this.ShowInTaskbar = true;
            this.Text = "新办单位CA";

            userEntity = Program.configEntity.userEntity;
            this.UserStr = Newtonsoft.Json.JsonConvert.SerializeObject(userEntity);

            this.webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/applydw.html");
            // Makes the public members of this ComVisible form callable from the page's script.
            this.webBrowser1.ObjectForScripting = this;
            itemid = id;

            // Default pay type; CreateOrder overwrites it with the type the page chooses.
            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;

            // Remote lookups run on a worker thread so the window opens at once. Until the task
            // ends, ItemStr and PackageListStr stay null and PaymentAccountListStr stays "", and
            // the last one keeps "" if the account call does not return code "200".
            new System.Threading.Tasks.Task(() =>
            {

                retItemEntity = ItemApi.GetItemByID(itemid, Program.configEntity.Access_Token);

                retPaymentAccountListEntity = PaymentAccountApi.GetPaymentAccountList(itemid, Program.configEntity.AppType, Program.configEntity.Access_Token);
                if (retPaymentAccountListEntity.code == "200")
                {
                    this.PaymentAccountListStr = Newtonsoft.Json.JsonConvert.SerializeObject(retPaymentAccountListEntity.data);
                }


                // Serialized whatever the item call returned, with no check of its code.
                this.ItemStr = Newtonsoft.Json.JsonConvert.SerializeObject(retItemEntity.data);
                this.PackageListStr = Expand.GetPackageList(stepEntity.trafficType, stepEntity.cusType, itemid, "", Program.configEntity.Access_Token, "", "cfca", "", Program.configEntity.LineUseScope);

            }).Start();


        }

        /// <summary>
        /// Page title, built as APP_TITLE followed directly by APP_NAME with no separator.
        /// </summary>
        public string AppTitle
        {
            get { return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME; }
        }

        public string ItemStr { get; set; }
        public string UserStr { get; set; }

        public string PackageListStr { get; set; }

        public string FileUrl
        {
            get
            {
                return Program.configEntity.FileUrl;
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        Hashtable htFile = new Hashtable();
        /// <summary>
        /// Called by the page to pick an image for an upload slot: code is the key in htFile, id is
        /// the page element that shows it.
        /// </summary>
        public void ChooseImg(string code, string id, string title, int width)
        {
            string file = SyreRen.File.FileHelper.SelectImg(title, width);
            // No file chosen: the page is still told, with an empty value, and htFile keeps any
            // earlier choice for this code.
            if (string.IsNullOrEmpty(file))
            {
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, file });
                return;
            }
            // Backslashes become forward slashes before storage and display, e.g. C:\a\b.jpg
            // becomes C:/a/b.jpg.
            file = file.Replace("\\", "/");


            // One path per code; choosing again for the same code replaces the earlier path.
            if (!htFile.ContainsKey(code))
            {
                htFile.Add(code, file);
            }
            else
            {
                htFile[code] = file;
            }
            // Name and number are read from the chosen image by Expand.GetCardInfo; the page gets
            // them only when a name comes back, and showImg still runs either way.
            if (code == "05")
            {//身份证
                string name, num;
                Expand.GetCardInfo(file, out name, out num);
                if (!string.IsNullOrEmpty(name))
                {
                    webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, num });
                }
                    
            }
            if (code == "02")
            {//营业执照
                string name, num;
                Expand.GetYyzzInfo(file, out name, out num);
                if (!string.IsNullOrEmpty(name))
                {
                    webBrowser1.Document.InvokeScript("showYyzzInfo", new object[] { name, num });
                }
            }
            webBrowser1.Document.InvokeScript("showImg", new object[] { id, file });
        }


        //保存经办人信息
        public void SaveJbr(string str)
        {
            // str is page JSON shaped like an OrderEntity; only the three agent fields are used
            // here.
            var newentity = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity jbrEntity = new UserEntity();
            jbrEntity.CardID = newentity.jbrCardNo;
            jbrEntity.Email = newentity.jbrEmail;
            jbrEntity.UserName = newentity.jbrName;
            // CheckJbr compares the entered agent with the logged-in user and the chosen files; on
            // failure nothing is copied and the page stays on its step.
            if (Expand.CheckJbr(jbrEntity, userEntity, htFile))
            {
                orderEntity.userid = Program.configEntity.UserID;
                orderEntity.createUserId = Program.configEntity.UserID;

                //订单经办人信息
                orderEntity.jbrCardNo = newentity.jbrCardNo;
                orderEntity.jbrEmail = newentity.jbrEmail;
                orderEntity.jbrName = newentity.jbrName;
                // The phone comes from the logged-in user, not from the page.
                orderEntity.jbrTelphone = userEntity.Phonenumber;
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }

        }
        //保存企业信息
        public void SaveDw(string str)
        {
            var newentity = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderEntity>(str);

            // On success the page is asked to load packages before it advances, so the next step
            // has its list.
            if (Expand.CheckDw(newentity,htFile))
            {
                //订单企业信息
                orderEntity.cusname = newentity.cusname;

                orderEntity.cuszjlx = newentity.cuszjlx;
                orderEntity.cuszjhm = newentity.cuszjhm;

                
                webBrowser1.Document.InvokeScript("getPackageList", new object[] { });
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }

        }

        //保存产品信息
        public void SaveCp(string str)
        {
            var newentity = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderEntity>(str);

            // The file under code "01" must be chosen before the product step is accepted.
            if (!htFile.ContainsKey("01"))
            {
                FormHelper.ShowWarning("请上传申请单！", "申请单");
                return;
            }
            // Only one or two payment accounts pass; zero or three and more stop here.
            if (retPaymentAccountListEntity.data.Count==0|| retPaymentAccountListEntity.data.Count>2)
            {
                FormHelper.ShowWarning("支付配置错误，请联系客服QQ：4000000000！", "支付配置");
                return;
            }

            orderEntity.itemid = itemid;
            // packageid arrives as "id@year", e.g. "P100@3" gives packageid "P100" and year "3".
            // Without an '@', index [1] throws after packageid and the two fields below it have
            // already been written.
            orderEntity.packageid = newentity.packageid.Split('@')[0];
            orderEntity.num = newentity.num;
            orderEntity.jine = newentity.jine;
            orderEntity.year = newentity.packageid.Split('@')[1];
            // jine must parse as a decimal above zero; "0" or "-5" shows the amount warning, and a
            // non-numeric value throws FormatException.
            if (decimal.Parse(orderEntity.jine) > 0)
            {
                webBrowser1.Document.InvokeScript("getFpInfo", new object[] { });
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
            else {
                FormHelper.ShowWarning("订单金额有误！", "订单金额");
                return;
            }
        }

        //保存发票信息
        public void SaveFp(string str)
        {
            var newentity = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderEntity>(str);
            // Recipient name and phone are forced to the agent's before validation, so CheckSend
            // always sees the agent's values.
            newentity.sendName = orderEntity.jbrName;
            newentity.sendTel = orderEntity.jbrTelphone;
            if (Expand.CheckFp(newentity) && Expand.CheckSend(newentity))
            {
                orderEntity.needfp = newentity.needfp;
                orderEntity.gmfMc = newentity.gmfMc;
                orderEntity.gmfNssbh = newentity.gmfNssbh;
                orderEntity.gmfDz = newentity.gmfDz;
                orderEntity.gmfDh = newentity.gmfDh;
                orderEntity.gmfYh = newentity.gmfYh;
                orderEntity.gmfZh = newentity.gmfZh;
                orderEntity.gmfDzyx = newentity.gmfDzyx;
                //配送信息
                orderEntity.sendLx = newentity.sendLx;
                orderEntity.sendTel = newentity.sendTel;
                orderEntity.sendName = newentity.sendName;

                // The address is copied only for sendLx "1"; any other value leaves the earlier
                // sendAddres on the order.
                if (orderEntity.sendLx == "1")//如果是邮寄
                {
                    orderEntity.sendAddres = newentity.sendAddres;
                }



                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
            else
            {
                // Failed invoice or delivery checks show the divTj block on the page instead of
                // advancing.
                webBrowser1.Document.InvokeScript("showdiv", new object[] { "divTj" });
                return;
            }
        }


        public void CreateOrder(string paytype)
        {
            orderEntity.payType = paytype;
            // Needs an account whose "09" status matches the pay type: pay type "09" needs an
            // account of type "09", any other pay type needs an account of another type. E.g. only
            // a "01" account with pay type "09" fails.
            if (!retPaymentAccountListEntity.data.Any(u => (u.accountType == "09") == (paytype == "09")))
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning("支付配置错误！", "支付配置");
                return;
            }
            // Pay type "09" also needs the file under code "31", which the warning names as the
            // transfer voucher.
            if (paytype=="09")
            {
                if (!htFile.ContainsKey("31"))
                {
                    webBrowser1.Document.InvokeScript("closeLayer");
                    FormHelper.ShowWarning("请上传转账凭证！", "转账凭证");
                    return;
                }
            }

            // AddOrder runs in the background; the second callback runs after it and reads
            // msg_errorName set by AddOrder, the third runs if it throws.
            BackWorkHelper.Run(() => { AddOrder(); }, () =>
            {

                //关闭正在生成窗口
                webBrowser1.Document.InvokeScript("closeLayer");
                if (!string.IsNullOrEmpty(msg_errorName))
                {                  
                    FormHelper.ShowWarning(msg_errorName);
                }
                else
                {
                    if (paytype=="01")
                    {
                        //展示二维码
                        string payAccountId = retPaymentAccountListEntity.data.Where(u => u.accountType != "09").FirstOrDefault().id;
                        string barurl = Expand.CreateBarNew(payAccountId, orderEntity.orderid, Program.configEntity.AppType);
                        if (!string.IsNullOrEmpty(barurl))
                        {
                            this.webBrowser1.Document.InvokeScript("showQrCode", new object[] { barurl });
                            this.webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                        }
                    }
                    else
                    {
                        // Any pay type other than "01" takes this path, using the first account of
                        // type "09" and switching the page steps; the CreateBarNew result is not
                        // used.
                        string payAccountId = retPaymentAccountListEntity.data.Where(u => u.accountType == "09").FirstOrDefault().id;
                        OrderApi.CreateBarNew(payAccountId, orderEntity.orderid, Program.configEntity.AppType, Program.configEntity.Access_Token);
                        this.webBrowser1.Document.InvokeScript("hideStep", new object[] { 8 });
                        this.webBrowser1.Document.InvokeScript("showStep", new object[] { 7 });
                        string xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        this.webBrowser1.Document.InvokeScript("showkf", new object[] { xwUrl });
                    }
                  
                }

            }, (ex) =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "生成订单");
            });
        }


        /// <summary>
        /// 异步生成订单
        /// </summary>
        string msg_errorName = "";
       
        /// <summary>
        /// Shared order that every Save step fills in; AddOrder replaces it with the server's copy.
        /// </summary>
        OrderEntity orderEntity = new OrderEntity();

        RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();

        List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();

        RetEntity<SyreRen.BrabeNix.XS_API_SealInfo> retSealEntity = new RetEntity<SyreRen.BrabeNix.XS_API_SealInfo>();
      
        /// <summary>
        /// Runs on the background thread started by CreateOrder.
        /// </summary>
        private void AddOrder()
        {

            // GetOrderFile turns the chosen files into order files and sets msg_errorName through
            // its out parameter on every run, so a message from an earlier attempt does not carry
            // over.
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, retSealEntity, null, out msg_errorName);

            if (!string.IsNullOrEmpty(msg_errorName))
            {
                return;
            }
            orderEntity.orderFiles = lisOrderFiles;
            // Stamps local time as yyyy-MM-dd HH:mm:ss and sets status "3" before saving.
            orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            orderEntity.status = "3";

            Expand.EditUser(userEntity, orderEntity);
            retOrderEntity = OrderApi.AddOrder(orderEntity, Program.configEntity.Access_Token);
            if (retOrderEntity.code != "200")
            {
                msg_errorName = "生成订单失败！-生成订单";
                return;
            }
            else
            {
                // The server copy replaces the local order, which is where the orderid used by
                // CreateOrder, IsPay and ReQrCode comes from.
                orderEntity = retOrderEntity.data;
            }

        }

 



        /// <summary>
        /// Called by the page to check whether the order is paid; only data "4" sends payBack, and
        /// any other status does nothing, so the page can call again.
        /// </summary>
        public void IsPay()
        {
            try
            {
                var result = OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (result.code == "200")
                {
                    if (result.data.ToString() == "4")
                    {
                        string xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        this.webBrowser1.Document.InvokeScript("payBack", new object[] { xwUrl });
                    }                    
                }
                else
                {
                    // A non-"200" reply or any exception shows a warning and calls clearDingshi on
                    // the page.
                    FormHelper.ShowWarning(result.msg, "支付");
                    this.webBrowser1.Document.InvokeScript("clearDingshi", new object[] { });
                }
                
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "支付");
                this.webBrowser1.Document.InvokeScript("clearDingshi", new object[] { });
            }

        }

        public void ReQrCode()
        {
            // Builds the code with Expand.CreateBar and the item's payType, not with CreateBarNew
            // and the payment account used in CreateOrder, and does not change the page step.
            string barurl = Expand.CreateBar(orderEntity.orderid, retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(barurl))
            {
                this.webBrowser1.Document.InvokeScript("showQrCode", new object[] { barurl });
            }
        }

        public void CloseForm()
        {
            this.Close();
        }

        public void DownSqd()
        {
            try
            {
                // Custype "01" selects the 单位 template, any other value the 个人 one; the file is
                // copied from the doc folder under the startup path.
                string sDestFile = orderEntity.custype == "01" ? "业务申请单(单位).docx" : "业务申请单(个人).docx";

                SaveFileDialog dsave = new System.Windows.Forms.SaveFileDialog();
                //设置文件类型
                dsave.FileName = sDestFile;
                dsave.Filter = "doc|*.*";

                //点了保存按钮进入
                if (dsave.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string newPath = dsave.FileName;

                //获得文件路径
                string localPath = System.Windows.Forms.Application.StartupPath + "\\doc\\" + sDestFile;
                // Overwrites an existing file at the chosen path; a missing template or a copy
                // failure is shown in a message box.
                System.IO.File.Copy(localPath, newPath,true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void OpenUrl(string url)
        {
            SyreRen.Common.BrowserHelper.OpenDefaultBrowserUrl(url);
        }



        /// <summary>
        /// Every close sets DialogResult to OK, so a ShowDialog caller gets OK however the form was
        /// closed.
        /// </summary>
        private void ApplyDwForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }



       
        
        /// <summary>
        /// 获取对公转账
        /// </summary>
        RetEntity<TransferPayEntity> retTransferPayEntity = new RetEntity<TransferPayEntity>();
        /// <summary>
        /// Fetches transfer details for the loaded payment accounts in the background and passes
        /// them to the page as JSON.
        /// </summary>
        public void GetTransferPay()
        {
           
            BackWorkHelper.Run(() => {
                retTransferPayEntity = ElvaRio.PaymentAccountApi.GetTransferPayInfo(retPaymentAccountListEntity.data, Program.configEntity.Access_Token);
            }, () => {
                //关闭正在生成窗口
                webBrowser1.Document.InvokeScript("closeLayer");
                if (retTransferPayEntity.code == "200")
                {
                    // msg_errorName is shared with AddOrder, so a message left by the last order
                    // attempt is shown here in place of the transfer data.
                    if (!string.IsNullOrEmpty(msg_errorName))
                    {
                        FormHelper.ShowWarning(msg_errorName);
                    }
                    else
                    {
                        webBrowser1.Document.InvokeScript("showTransfer", new object[] { Newtonsoft.Json.JsonConvert.SerializeObject(retTransferPayEntity.data) });
                    }
                }
                else {
                    FormHelper.ShowWarning(retTransferPayEntity.msg,"对公信息");
                }

            }, (ex) =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "对公信息");
            });
        }

    }
}
