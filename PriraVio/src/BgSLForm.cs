/*
 * Hosts a local HTML page in a WebBrowser, exposes this form's public members to the page's
 * scripts, and drives a change of the key's signing certificate. Data moves from the cached
 * signing certificate through a status query, an item lookup and a package lookup to the page,
 * then from the page's operator details into a server order, and last into a key-pair request,
 * certificate download, install and status updates. Each later step reads the ret* fields filled
 * by earlier ones, so the page must call them in that order. Plug-in installers are downloaded,
 * hash-checked and run silently. Most failures show a warning and close the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElvaRio;
using MitaVo;
using SyreRen.CFCA;
using SyreRen.Common;
using SyreRen.File;
using SyreRen.Form;
using SyreRen.BrabeNix;
using SyreRen.USB;
using Newtonsoft.Json;

namespace PriraVio.Ywbl
{
    /// <summary>
    /// The form is set as the WebBrowser's ObjectForScripting, and WinForms only accepts a
    /// COM-visible object there, so removing this attribute breaks every call the page makes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BgSLForm : Form
    {
        /// <summary>
        /// Supplies cusType, trafficType and orderSource; SetKeyInfo overwrites cusType with the
        /// certificate's own customer type.
        /// </summary>
        private StepEntity stepEntity;
        /// <summary>
        /// 错误列表
        /// </summary>
        public string LisCodes { get; set; }
        /// <summary>
        /// Replaced in the constructor by the configured user; read by CheckJbr, GetOrderFile,
        /// EditUser and for the operator's phone number.
        /// </summary>
        private UserEntity userEntity = new UserEntity();
        /// <summary>
        /// Holds the cached certificate whose UserAge is "签名"; SetKeyInfo, GetPackageList and
        /// SaveJbr all read its data.
        /// </summary>
        private RetEntity<CertificateModel> retCertEntity = new RetEntity<CertificateModel>();
        private RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();
        private RetEntity<List<CFCAEntity>> retQueryCertEntity = new RetEntity<List<CFCAEntity>>();
        private RetEntity<IList<PackageEntity>> retPackageListEntity = new RetEntity<IList<PackageEntity>>();
        /// <summary>
        /// Cleared by GetKeyInfo when the certificate expires more than three months from now.
        /// </summary>
        private bool isCert = true;
        /// <summary>
        /// Cleared by GetKeyInfo once the item lookup succeeds and the key info has been sent to
        /// the page.
        /// </summary>
        private bool isSeal = true;
        /// <summary>
        /// Loaded once in the constructor; InstallFile matches entries by their test field,
        /// DownFile by their id.
        /// </summary>
        private RetEntity<List<ZhushouNewPlugEntity>> retNewPlugEntity = new RetEntity<List<ZhushouNewPlugEntity>>();
        private List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();
        /// <summary>
        /// Maps a file type code to the forward-slash path of the image last chosen for it, one
        /// entry per code; passed to CheckJbr and GetOrderFile.
        /// </summary>
        private Hashtable htFile = new Hashtable();
        /// <summary>
        /// Replaced whole by SetKeyInfo, filled in by SaveJbr, then replaced by the server's copy
        /// in AddOrder so that it carries the order id.
        /// </summary>
        private OrderEntity orderEntity = new OrderEntity();
        /// <summary>
        /// Download cache for plug-in installers; finished files are named id(version)ext inside
        /// it.
        /// </summary>
        private string tmpDir = System.Windows.Forms.Application.StartupPath + "/chajian/";
        private RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
        /// <summary>
        /// Error channel from AddOrder to its completion callback; an empty value means the order
        /// was created. GetOrderFile's out parameter reassigns it at the start of every AddOrder.
        /// </summary>
        private string msg_errorName = "";
        private RetEntity<string> retCsrEntity = new RetEntity<string>();
        private RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();
        /// <summary>
        /// The package product whose type is "01"; its name picks the key algorithm and its id and
        /// remark go into the certificate request.
        /// </summary>
        private ProductEntity productCFCAEntity;
        private ProductEntity productXSEntity;
        private RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
        private RetEntity<string> retInstallCertEntity = new RetEntity<string>();
        private RetEntity<object> retObjCertEntity = new RetEntity<object>();
        private RetEntity<object> retObjEntity = new RetEntity<object>();
        /// <summary>
        /// Chooses which request fields ModifyCert fills. A value that matches neither branch
        /// leaves only ApplyName, KeyLength and Csr set.
        /// </summary>
        private string CFCAApplyName = "ModifyAndDownload";
        /// <summary>
        /// Starts as the serial of the first queried certificate and is replaced by the new
        /// certificate's serial after a download.
        /// </summary>
        private string serialNo = "";
        /// <summary>
        /// listError holds the plug-in codes that InstallFileList later installs.
        /// </summary>
        public BgSLForm(StepEntity _stepEntity, List<string> listError)
        {
            InitializeComponent();
            this.stepEntity = _stepEntity;
            userEntity = Program.configEntity.userEntity;
            // Serialized so the page can read the user through the UserStr property.
            this.UserStr = Newtonsoft.Json.JsonConvert.SerializeObject(userEntity);
            this.LisCodes = Newtonsoft.Json.JsonConvert.SerializeObject(listError);
            webBrowser1.Url = new System.Uri(System.AppDomain.CurrentDomain.BaseDirectory + "h5/bgsqsl.html");
            // From here on, the page's scripts can call any public member of this form.
            webBrowser1.ObjectForScripting = this;
            // SetKeyInfo replaces orderEntity with a new object, so these four values are dropped;
            // SaveJbr sets the order type, source and pay type again.
            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;
            // Fetched synchronously while the form is built; both install methods depend on it
            // being loaded.
            retNewPlugEntity = CacheApi.ZhushouNewPlugList();
            // Overrides the ShowInTaskbar value of false that InitializeComponent set.
            this.ShowInTaskbar = true;
            this.Text = "水利升级";
        }
        /// <summary>
        /// 获证书信息
        /// </summary>
        public void GetKeyInfo()
        {
            // The first delegate does the lookups, the second handles the outcome and the third
            // handles any exception; every failure path closes the form.
            BackWorkHelper.Run((() =>
            {
                // The code is set to "200" before the lookup, so the two queries below always run.
                retCertEntity.code = "200";
                retCertEntity.data = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();
                if (retCertEntity.code == "200")
                {
                    // Asks for the certificate's current status by serial number; only the first
                    // returned entry is examined later.
                    retQueryCertEntity = CFCAApi.QueryCert(new CFCAEntity() { SerialNo = retCertEntity.data.SerialNumber });
                    retItemEntity = ItemApi.GetZSItemBySerialNumber(Program.configEntity.APP_ID, retCertEntity.data.SerialNumber, Program.configEntity.Access_Token);
                }
            }), () =>
            {
                if (retCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retCertEntity.msg, "证书获取");
                    Close();
                }
                else
                {
                    // Continues only when the first entry's status is "4"; a successful query with
                    // any other status is reported as revoked.
                    if (retQueryCertEntity.code == "200" && retQueryCertEntity.data[0].CertStatus == "4")
                    {
                        // Example: with a certificate that expires five months from now, the
                        // expiry is later than now plus three months, so isCert is cleared.
                        if (DateTime.Parse(retCertEntity.data.NotAfterSystemTime) > DateTime.Now.AddMonths(3))
                        {
                            //可主动更换
                            isCert = false;
                        }
                        // Code "505" from the item lookup gets its own message with a support
                        // contact and closes the form; only "200" goes on to SetKeyInfo.
                        if (retItemEntity.code == "200" || retItemEntity.code == "505")
                        {
                            if (retItemEntity.code == "505")
                            {
                                FormHelper.ShowWarning(retItemEntity.msg + "，请联系客服QQ：4000000000!", "项目获取");
                                Close();
                                return;
                            }
                            SetKeyInfo();
                            isSeal = false;
                        }
                        else
                        {
                            FormHelper.ShowWarning(retItemEntity.msg, "证书项目获取");
                            Close();
                        }
                    }
                    else if (retQueryCertEntity.code != "200")
                    {
                        FormHelper.ShowWarning(retQueryCertEntity.msg, "证书查询");
                        Close();
                    }
                    else
                    {
                        FormHelper.ShowWarning("当前证书已吊销！", "检测");
                        Close();
                    }
                }
            }, (ex) =>
            {
                FormHelper.ShowWarning(ex.Message, "锁内信息获取");
                Close();
            });

        }
        /// <summary>
        /// Builds a new order from the certificate and its item and makes it the form's order. It
        /// resolves the old key number, checks the package, and only then sends the info to the
        /// page.
        /// </summary>
        private void SetKeyInfo()
        {
            OrderEntity keyInfo = new OrderEntity();
            //客户类型
            stepEntity.cusType = retCertEntity.data.CusType;
            keyInfo.custype = stepEntity.cusType;
            keyInfo.cusname = retCertEntity.data.CusName;
            keyInfo.oldcusname = retCertEntity.data.CusName;
            keyInfo.cuszjhm = retCertEntity.data.Zjhm;
            keyInfo.olddate = retCertEntity.data.NotAfterSystemTime;
            keyInfo.oldcetno = retCertEntity.data.SerialNumber;
            keyInfo.itemName = retItemEntity.data.name;
            // keyInfo and orderEntity are the same object from here on, so the JSON sent below
            // includes the key number found next.
            orderEntity = keyInfo;
            // Each fallback runs only when the one before left the key number empty: the first
            // cached certificate's DeviceSN first, then two KeyHelper readers.
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = Program.configEntity.lisCert[0].DeviceSN;
            }
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = KeyHelper.GetKeyNoByOcxToChen().data;
            }
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = KeyHelper.GetKeyNoByHD_GetDevID().data;
            }
            // Runs before the page is updated; it may warn and close the form when there is not
            // exactly one package.
            GetPackageList();
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(keyInfo);
            webBrowser1.Document.InvokeScript("setKeyInfo", new object[] { json });
        }
        /// <summary>
        /// app 标题
        /// </summary>
        public string AppTitle
        {
            // Read by the page; it joins the configured title and app name with no separator.
            get { return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME; }
        }
        /// <summary>
        /// 证书项目信息
        /// </summary>
        public string ItemStr { get; set; }
        /// <summary>
        /// 用户信息
        /// </summary>
        public string UserStr { get; set; }
        /// <summary>
        /// 产品包
        /// </summary>
        public string PackageListStr { get; set; }
        /// <summary>
        /// Read by the page as the base address for file links.
        /// </summary>
        public string FileUrl
        {
            get { return Program.configEntity.FileUrl; }
        }
        /// <summary>
        /// 选择图片
        /// </summary>
        /// <param name="code">文件类型</param>
        /// <param name="id">图片展示</param>
        /// <param name="title">标题</param>
        /// <param name="width">宽度限制</param>
        public void ChooseImg(String code, String id, String title, int width)
        {
            // An empty path means nothing was chosen. The page is still called with it, so the
            // image slot for id is reset.
            string filePath = FileHelper.SelectImg(title, width);
            if (string.IsNullOrEmpty(filePath))
            {
                //重置数据
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, filePath });
            }
            else
            {
                // Backslashes are turned into forward slashes before the path is stored and sent
                // to the page.
                filePath = filePath.Replace("\\", "/");
                // A second choice for the same code replaces the first, so each code keeps one
                // file.
                if (!htFile.ContainsKey(code))
                {
                    htFile.Add(code, filePath);
                }
                else
                {
                    htFile[code] = filePath;
                }
                // Only code "05" images are read for a name and an id number, and they are shown
                // only when a name is found.
                if (code == "05")
                {
                    string name, zjhm;
                    Expand.GetCardInfo(filePath, out name, out zjhm);
                    if (!string.IsNullOrEmpty(name))
                    {
                        webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, zjhm });
                    }
                }
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, filePath });
            }
        }
        /// <summary>
        /// 保存经办人信息
        /// </summary>
        public void SaveJbr(String str)
        {
            // The page sends the operator's fields as JSON in the shape of OrderEntity; only the
            // card number, email, name and item id are used.
            OrderEntity jbrEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity newUser = new UserEntity();
            newUser.CardID = jbrEntity.jbrCardNo;
            newUser.Email = jbrEntity.jbrEmail;
            newUser.UserName = jbrEntity.jbrName;
            // Nothing further happens unless Expand.CheckJbr accepts the operator together with
            // the chosen files.
            if (Expand.CheckJbr(newUser, userEntity, htFile))
            {
                webBrowser1.Document.InvokeScript("showLoading");
                orderEntity.userid = Program.configEntity.UserID;
                orderEntity.createUserId = Program.configEntity.UserID;
                orderEntity.jbrCardNo = jbrEntity.jbrCardNo;
                orderEntity.jbrEmail = jbrEntity.jbrEmail;
                orderEntity.jbrName = jbrEntity.jbrName;
                orderEntity.jbrTelphone = userEntity.Phonenumber;
                orderEntity.cuszjlx = DicApi.GetZjlxCode(retCertEntity.data.Zjlx);
                orderEntity.itemid = jbrEntity.itemid;
                // GetPackageList has already closed the form unless there is exactly one package,
                // so entry 0 is that package.
                orderEntity.packageid = retPackageListEntity.data[0].id;
                orderEntity.num = "1";
                orderEntity.jine = retPackageListEntity.data[0].price;
                orderEntity.year = retPackageListEntity.data[0].year;
                orderEntity.needfp = "2";
                orderEntity.ordertype = stepEntity.trafficType;
                orderEntity.orderCom = stepEntity.orderSource;
                //订单支付方式
                orderEntity.payType = "01";
                // Replaces the item id taken from the page with the id of the certificate's own
                // item.
                orderEntity.itemid = retItemEntity.data.id;
                orderEntity.ishs = "2";
                orderEntity.sendLx = "2";

                //人员类型
                if (stepEntity.cusType == "02")
                {
                    orderEntity.rylx = "99_53";
                }
                else
                {
                    orderEntity.rylx = "1_22";
                }
                orderEntity.freemonth = "0";
                orderEntity.itemExt = retItemEntity.data.ext;
                orderEntity.status = "3";
                // The order is created by AddOrder in the first delegate. The certificate change
                // starts only when AddOrder left msg_errorName empty.
                BackWorkHelper.Run(AddOrder, () =>
                {
                    if (!string.IsNullOrEmpty(msg_errorName))
                    {
                        FormHelper.ShowWarning(msg_errorName);
                    }
                    else
                    {
                        ModifyCert();
                    }
                }, (ex) =>
                {
                    FormHelper.ShowWarning(ex.Message, "生成订单");
                });
            }
        }
        /// <summary>
        /// 获取产品包
        /// </summary>
        private void GetPackageList()
        {
            string city;
            string certType = "";
            // Traffic type "42" uses city "02" and an empty certificate type; every other type
            // uses city "01" and the certificate's CertType.
            if (stepEntity.trafficType == "42")
            {
                city = "02";
            }
            else
            {
                city = "01";
                certType = retCertEntity.data.CertType;
            }
            string region = "";
            retPackageListEntity = PackageApi.GetPackageList(stepEntity.trafficType, stepEntity.cusType, retItemEntity.data.id, "1", Program.configEntity.Access_Token, city, certType, region, "02");
            // Exactly one package is required; zero, several, or a failed call each show a warning
            // and close the form.
            if (retPackageListEntity.code == "200")
            {
                if (retPackageListEntity.data.Count == 0)
                {
                    FormHelper.ShowWarning("未获取到对应的产品包，请联系客服QQ：4000000000！", "产品包获取");
                    Close();
                }
                else if (retPackageListEntity.data.Count > 1)
                {
                    FormHelper.ShowWarning("获取到多个产品包，请联系客服QQ：4000000000！", "产品包获取");
                    Close();
                }
            }
            else
            {
                FormHelper.ShowWarning(retPackageListEntity.msg, "产品包获取");
                Close();
            }
        }

        /// <summary>
        /// Lets the page close the form.
        /// </summary>
        public void CloseForm()
        {
            Close();
        }
        /// <summary>
        /// 安装所有文件
        /// </summary>
        public void InstallFileList()
        {
            // LisCodes is the JSON of the constructor's listError; each code is matched against a
            // plug-in's test field.
            List<string> lisCode = JsonConvert.DeserializeObject<List<string>>(LisCodes);
            foreach (var code in lisCode)
            {
                InstallFile(code);
            }
        }
        /// <summary>
        /// 安装文件
        /// </summary>
        public void InstallFile(string id)
        {
            // Looks the plug-in up by its test field, while DownFile looks it up by id.
            ZhushouNewPlugEntity newPlugEntity = retNewPlugEntity.data.Where(u => u.test == id).FirstOrDefault();
            // Takes the extension from the last dot of the download address, e.g. ".../setup.exe"
            // gives ".exe".
            string ext = newPlugEntity.downurl.Substring(newPlugEntity.downurl.LastIndexOf("."));
            // Example: id "7", version "1.2" and ".exe" give tmpDir + "7(1.2).exe".
            string fileUrl = tmpDir + newPlugEntity.id + "(" + newPlugEntity.version + ")" + ext;
            // Installs only a cached file whose hash matches. Otherwise it downloads, and the
            // download's completion calls InstallFile again with the same test value.
            if (System.IO.File.Exists(fileUrl) && Expand.CheckFileHash(fileUrl, newPlugEntity.fileHash))
            {
                SyreRen.Common.ProcessHelper.SilentInstall(fileUrl, newPlugEntity.command, true, false);
                webBrowser1.Document.InvokeScript("showNormalInfo", new object[] { id });
            }
            else
            {
                // The address argument is passed empty because DownFile reads the plug-in's
                // downurl itself.
                DownFile("", newPlugEntity.id);
            }
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url">下载地址</param>
        /// <param name="id">插件编号</param>
        public void DownFile(string url, string id)
        {
            // Creates the cache folder on first use so the download has somewhere to write.
            if (!System.IO.Directory.Exists(tmpDir))
            {
                System.IO.Directory.CreateDirectory(tmpDir);
            }
            ZhushouNewPlugEntity newPlugEntity = retNewPlugEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = newPlugEntity.downurl;
            string ext = url.Substring(url.LastIndexOf("."));
            // Downloads to a name such as "7(1.2).tmp.exe", so a partial download never takes the
            // final name that InstallFile checks.
            string tmpfile = tmpDir + newPlugEntity.id + "(" + newPlugEntity.version + ").tmp" + ext;
            string savefile = tmpDir + newPlugEntity.id + "(" + newPlugEntity.version + ")" + ext;
            System.Net.WebClient wc = new System.Net.WebClient();
            // The progress handler is empty; only the completion handler acts.
            wc.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler((sender, e) =>
            {
            });
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler((sender, e) =>
            {
                // Only a temp file with the expected hash is copied over the final name and then
                // removed. A file that fails the check is deleted and a warning is shown.
                if (Expand.CheckFileHash(tmpfile, newPlugEntity.fileHash))
                {
                    System.IO.File.Copy(tmpfile, savefile, true);
                    System.IO.File.Delete(tmpfile);
                    // The file now exists under the final name, so this call takes the install
                    // branch.
                    InstallFile(newPlugEntity.test);
                }
                else
                {
                    System.IO.File.Delete(tmpfile);
                    FormHelper.ShowWarning("驱动下载失败！", "驱动下载");
                }
            });
            // Returns at once; the install happens later in the completion handler.
            wc.DownloadFileAsync(new Uri(url), tmpfile);
        }
        /// <summary>
        /// 创建订单
        /// </summary>
        private void AddOrder()
        {
            // Builds the order's file list from the chosen images. A non-empty error message stops
            // the method before anything is sent.
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, new RetEntity<XS_API_SealInfo>(), out msg_errorName);
            if (!string.IsNullOrEmpty(msg_errorName))
            {
                return;
            }
            orderEntity.orderFiles = lisOrderFiles;
            // Records the pay time locally in 24-hour "yyyy-MM-dd HH:mm:ss" form.
            orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Expand.EditUser(userEntity, orderEntity);
            retOrderEntity = OrderApi.AddOrder(orderEntity, Program.configEntity.Access_Token);
            if (retOrderEntity.code != "200")
            {
                msg_errorName = "生成订单失败！-生成订单";
            }
            else
            {
                // The server's copy carries the order id that IsPay, ReQrCode and ModifyCert use.
                orderEntity = retOrderEntity.data;
            }
        }
        /// <summary>
        /// 是否支付
        /// </summary>
        public void IsPay()
        {
            // Called by the page. A paid status of "4" sends the item's download link to payBack.
            // Other successful replies change nothing, while a failed reply or an exception shows
            // a warning and calls clearDingshi.
            try
            {
                RetEntity<object> retPayEntity = OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (retPayEntity.code == "200")
                {
                    if (retPayEntity.data.ToString() == "4")
                    {
                        string downloadUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("payBack", new object[] { downloadUrl });
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retPayEntity.msg, "支付");
                    webBrowser1.Document.InvokeScript("clearDingshi");
                }
            }
            catch (Exception exc)
            {
                FormHelper.ShowWarning(exc.Message, "支付");
                webBrowser1.Document.InvokeScript("clearDingshi");
            }
        }
        /// <summary>
        /// 重新获取二维码
        /// </summary>
        public void ReQrCode()
        {
            // Builds the payment code from the order id and the item's pay type; an empty result
            // leaves the page as it is.
            string url = Expand.CreateBar(orderEntity.orderid, retItemEntity.data.payType);
            if (!String.IsNullOrEmpty(url))
            {
                webBrowser1.Document.InvokeScript("showQrCode", new object[] { url });
            }
        }
        /// <summary>
        /// 变更
        /// </summary>
        private void ModifyCert()
        {
            // Takes the serial of the first queried certificate, the same entry GetKeyInfo
            // checked.
            serialNo = retQueryCertEntity.data[0].SerialNo;
            BackWorkHelper.Run(() =>
            {
                // Uses the package id from the server's order that AddOrder stored.
                retProductListEntity = ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
                productCFCAEntity = retProductListEntity.data.Where(u => u.type == "01").FirstOrDefault();
                CryptoAgentHelper cryptoAgentHelper = new CryptoAgentHelper();
                // Generates the key in the first configured CSP; DelOldContainer2 later works on
                // that same CSP.
                cryptoAgentHelper.cspName = Program.configEntity.lisCsp[0];
                // A product name containing "sm2", in any case, selects SM2 with 256 bits; any
                // other name keeps the default algorithm with 2048 bits.
                if (productCFCAEntity.name.ToLower().IndexOf("sm2") > -1)
                {
                    cryptoAgentHelper.keyAlg = "SM2";
                    cryptoAgentHelper.keyLength = 256;
                }
                else
                {
                    cryptoAgentHelper.keyLength = 2048;
                }
                // Makes the PKCS#10 request; the CSR text goes into the request sent to the
                // server.
                retCsrEntity = cryptoAgentHelper.PKCS10Requisition();
                if (retCsrEntity.code == "200")
                {
                    CFCAEntity cfcaApply = new CFCAEntity();
                    cfcaApply.ApplyName = CFCAApplyName;
                    cfcaApply.KeyLength = cryptoAgentHelper.keyLength;
                    cfcaApply.Csr = retCsrEntity.data;
                    if (CFCAApplyName == "ModifyAndDownload")
                    {
                        cfcaApply.SerialNo = serialNo;
                        // Example: name "A" and number "123" give "A@123@jssldzztb".
                        cfcaApply.SubscriberName = orderEntity.cusname + "@" + orderEntity.cuszjhm + "@jssldzztb";
                        cfcaApply.IdentificationNo = orderEntity.cuszjhm;
                        // Puts the part of rylx before "_" in place of "@yhlx", e.g. "1_22" gives
                        // "1".
                        cfcaApply.ExtensionInfo = orderEntity.itemExt.Replace("@yhlx", orderEntity.rylx.Split('_')[0]);
                    }
                    else if (CFCAApplyName == "ApplyAndDownload")
                    {
                        cfcaApply.NotAfter = DateTime.Parse(orderEntity.olddate).ToString("yyyy-MM-dd");
                        cfcaApply.TemplateId = productCFCAEntity.remark;
                        cfcaApply.SubscriberName = orderEntity.cusname + "@" + orderEntity.cuszjhm + "@jssldzztb";
                        // Takes the part of the document type code after the first "_", so the
                        // code must contain one.
                        cfcaApply.IdentificationType = orderEntity.cuszjlx.Split('_')[1];
                        cfcaApply.IdentificationNo = orderEntity.cuszjhm;
                        cfcaApply.Email = orderEntity.jbrEmail;
                        cfcaApply.ExtensionInfo = orderEntity.itemExt.Replace("@yhlx", orderEntity.rylx.Split('_')[0]);
                    }
                    // A GUID with its dashes removed, 32 hex characters, ties the download to the
                    // business record updated below.
                    string ywid = Guid.NewGuid().ToString().Replace("-", "");
                    retApplyCertEntity = CFCAApi.DownloadCert(cfcaApply, orderEntity.orderid, productCFCAEntity.id, ywid, Program.configEntity.Access_Token);
                    if (retApplyCertEntity.code == "200")
                    {
                        // Keeps the new certificate's serial from this point on.
                        serialNo = retApplyCertEntity.data.SerialNo;
                        retInstallCertEntity = cryptoAgentHelper.InstallCert(retApplyCertEntity.data);
                        YwEntity zsYw = new YwEntity();
                        zsYw.ywid = ywid;
                        zsYw.orderId = orderEntity.orderid;
                        zsYw.ywType = "01";
                        zsYw.keyno = orderEntity.oldkeyno;
                        zsYw.ywlx = orderEntity.ordertype;
                        // The business record is updated either way: status "1" after a good
                        // install, or "8" with the install message.
                        if (retInstallCertEntity.code == "200")
                        {
                            zsYw.status = "1";
                        }
                        else
                        {
                            zsYw.status = "8";
                            zsYw.bz = retInstallCertEntity.msg;
                        }
                        retObjCertEntity = YwApi.UpdaetYw(zsYw, Program.configEntity.Access_Token);
                        // Old containers are removed and the order is updated only when both the
                        // install and the record update succeeded.
                        if (retInstallCertEntity.code == "200" && retObjCertEntity.code == "200")
                        {
                            KeyContainersHelper.DelOldContainer2(Program.configEntity.lisCert, cryptoAgentHelper.cspName);
                            orderEntity.ybsl = "1";
                            // SaveJbr set num to "1", so with ybsl "1" the status becomes "10"; a
                            // differing num would give "7".
                            orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                            // Overwrites the record update result, so the completion check below
                            // sees the order update result instead.
                            retObjCertEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                        }
                    }
                }
            }, () =>
            {
                // Stages are checked in their run order, so the first stage that failed is the one
                // reported.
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
                    // The apply name is switched to "RenewAndDownload" before the form closes.
                    CFCAApplyName = "RenewAndDownload";
                    //订单已支付
                    Close();
                }
                else
                {
                    // A successful install restores the default apply name.
                    CFCAApplyName = "ModifyAndDownload";
                    if (retObjCertEntity.code != "200")
                    {
                        FormHelper.ShowWarning("证书业务更新状态失败："+ retObjCertEntity.msg, "证书业务更新");
                        Close();
                    }
                    else
                    {
                        // On full success the page gets the item's download link.
                        string downloadUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("showKfInfo", new object[] { downloadUrl });
                    }
                }
            }, (ex) =>
            {
                FormHelper.ShowWarning(ex.Message, "变更");
                Close();
            });
        }

        /// <summary>
        /// Lets the page open a link in the system's default browser instead of the embedded
        /// control.
        /// </summary>
        public void OpenUrl(String url)
        {
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }

        /// <summary>
        /// Every close, including the error paths, reports DialogResult.OK to the caller.
        /// </summary>
        private void SealApplyForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// Disposes the designer container when disposing is true, then lets the base form clean
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BgSLForm));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // webBrowser1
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
            // BgSLForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BgSLForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SealApplyForm_FormClosing);
            this.Text = "BgSLForm";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The embedded browser: the page talks to this form through it, and this form calls the
        /// page with Document.InvokeScript.
        /// </summary>
        private System.Windows.Forms.WebBrowser webBrowser1;
        /// <summary>
        /// Designer container that Dispose releases; it stays null unless components are added to
        /// it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
