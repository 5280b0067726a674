/*
 * Hosts the local page h5/defer.html in a WebBrowser and exposes the form to that page's script,
 * so the page drives a multi-step renewal by calling the public methods. GetKeyInfo reads the
 * signing certificate and seal information from the key, and SetKeyInfo passes it to the page.
 * SaveJbr leads to GetPackageList, followed by SaveCp, SaveFp, CreateOrder (which runs AddOrder)
 * and IsPay, and DeferCert then renews the certificate and any seal product. Every step reads and
 * writes shared fields, chiefly orderEntity, htFile and the RetEntity results, so each step
 * assumes the earlier ones have filled them. Results return to the page through InvokeScript calls
 * to named script functions. The same page can also trigger downloading and silent installing of
 * plugins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;
using MitaVo;
using ElvaRio;
using SyreRen.Common;
using SyreRen.File;
using LogHelper = SyreRen.Log.LogHelper;
using SyreRen.USB;
using SyreRen.CFCA;
using System.Diagnostics;
using SyreRen.BrabeNix;
using SyreRen.EncDec;
using AlriRo;
using SyreRen.KingGrid;
using SyreRen.Form;
using SyreRen.SytaVan;
using SyreRen.Cert;

namespace PriraVio.Ywbl
{
    [ComVisible(true)]
    public partial class DeferForm : Form
    {
        /// <summary>
        /// Supplies cusType, trafficType and orderSource; SetKeyInfo overwrites cusType with the
        /// certificate's customer type, so later package and order steps use the certificate's
        /// value.
        /// </summary>
        StepEntity stepEntity;
        /// <summary>
        /// Both product fields are filled by DeferCert from the paid package's product list; a null
        /// productXSEntity means the package has no seal product, and the seal branches are then
        /// skipped.
        /// </summary>
        ProductEntity productCFCAEntity;
        ProductEntity productXSEntity;
        /// <summary>
        /// The fresh instance is replaced in the constructor by the user held in
        /// Program.configEntity, so every later read sees that shared user object.
        /// </summary>
        UserEntity userEntity = new UserEntity();
        /// <summary>
        /// Set by GetSealModel and returned as that method's data, so ApplyXsSeal's later edits to
        /// model change the same object that is sent to SealApplyHelper.Apply.
        /// </summary>
        XsSealEntity model;

        /// <summary>
        /// listError is stored as JSON in LisCodes, which InstallFileList reads back later; lisTest
        /// becomes TestCodes, which is only written to the log.
        /// </summary>
        public DeferForm(StepEntity _stepEntity, List<string> listError, List<string> lisTest)
        {
            // Must run before any use of webBrowser1, because the designer code creates the
            // control.
            InitializeComponent();
            stepEntity = _stepEntity;
            userEntity = Program.configEntity.userEntity;
            UserStr = JsonConvert.SerializeObject(userEntity);
            LisCodes = JsonConvert.SerializeObject(listError);
            TestCodes = JsonConvert.SerializeObject(lisTest);

            // Points the browser at a page under the application base directory; the page loads
            // asynchronously and calls back into the public members below.
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/defer.html");//指定啥页面
            // Together with ComVisible(true) on the class, this lets page script call the public
            // methods and properties of this form through window.external.
            webBrowser1.ObjectForScripting = this;
            // These preset values last only until SetKeyInfo replaces orderEntity with a new
            // entity; SaveFp sets ordertype, orderCom and payType again later.
            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;

            // Cached plugin list; InstallFile matches an entry by its test field and DownFile
            // matches one by its id field.
            retNewPlugEntity = CacheApi.ZhushouNewPlugList();
            // Overrides the designer's ShowInTaskbar = false, so the form does appear in the
            // taskbar.
            this.ShowInTaskbar = true;
            this.Text = "延期";
        }

        /// <summary>
        /// Holds the signing certificate picked by GetKeyInfo; SetKeyInfo, SaveJbr and
        /// GetPackageList all dereference its data and assume a certificate was found.
        /// </summary>
        private RetEntity<CertificateModel> retCertEntity = new RetEntity<CertificateModel>();
        /// <summary>
        /// SetKeyInfo chooses SetSeal when this result has code "200" and SetKGSeal otherwise;
        /// GetSealModel and Expand.GetOrderFile also read it.
        /// </summary>
        private RetEntity<SyreRen.BrabeNix.XS_API_SealInfo> retSealEntity = new RetEntity<SyreRen.BrabeNix.XS_API_SealInfo>();
        private RetEntity<string> retSealDeferEntity = new RetEntity<string>();
        private RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();
        /// <summary>
        /// SaveFp reads KeyLength from the first record, and DeferCert parses that value as the key
        /// length for non-SM2 products.
        /// </summary>
        private RetEntity<List<CFCAEntity>> retQueryCertEntity = new RetEntity<List<CFCAEntity>>();
        private RetEntity<IList<PackageEntity>> retPackageListEntity = new RetEntity<IList<PackageEntity>>();
        /// <summary>
        /// JSON of the item's payment accounts, read by the page; it stays an empty string when the
        /// account query fails.
        /// </summary>
        public string PaymentAccountListStr { get; set; } = "";
        /// <summary>
        /// isCert becomes false when the certificate expires more than three months from now;
        /// isSeal becomes false when the user confirms the key has no seal, which limits
        /// GetPackageList to type "01".
        /// </summary>
        bool isCert = true;
        bool isSeal = true;
        RetEntity<List<ZhushouNewPlugEntity>> retNewPlugEntity = new RetEntity<List<ZhushouNewPlugEntity>>();

        public string LisCodes { get; set; }
        public string TestCodes { get; set; }
        /// <summary>
        /// Filled through ref by KingGridRegister.VerifyRegistered; an empty KGType together with
        /// an empty or null sealList is treated as "no seal found on the key".
        /// </summary>
        string KGType = "";
        /// <summary>
        /// Seal list read from the key by the TORNEZA helper; it is set to null when registration
        /// verification fails, and DeferCert, SetKGSeal and the SytaVan methods iterate it.
        /// </summary>
        SealListModel sealList = new SealListModel();
        RetEntity<KingGridVerifyRes> retKgVerifyRes = new RetEntity<KingGridVerifyRes>();
        /// <summary>
        /// The dllPath of this helper decides the provider product types in GetPackageList and the
        /// product comparison in DeferCert.
        /// </summary>
        SealToolHelper sealToolHelper = new SealToolHelper("");
        /// <summary>
        /// SaveCp requires one or two accounts, and CreateOrder picks an account by whether its
        /// accountType is "09".
        /// </summary>
        RetEntity<List<PaymentAccountEntity>> retPaymentAccountListEntity = new RetEntity<List<PaymentAccountEntity>>();
        RetEntity<TransferPayEntity> retTransferPayEntity = new RetEntity<TransferPayEntity>();
        /// <summary>
        /// Called from the page. The first delegate gathers the certificate, item, payment accounts
        /// and seal data into fields, and the second reads those fields to decide what to show or
        /// whether to close; any exception logs, warns and closes the form.
        /// </summary>
        public void GetKeyInfo()
        {
            BackWorkHelper.Run(() =>
            {
                // The code is forced to "200" before the lookup, so success depends only on the
                // search; if no certificate has UserAge "签名", data is null, the next SerialNumber
                // access throws, and the exception delegate closes the form.
                retCertEntity.code = "200";
                //首先从所有锁中找一个签名锁
                retCertEntity.data = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();//获取签名数字证书，暂时默认第一个
                if (retCertEntity.code == "200")
                {
                    // Queries the remote certificate record by serial number; SaveFp later takes
                    // KeyLength from its first entry.
                    retQueryCertEntity = CFCAApi.QueryCert(new CFCAEntity() { SerialNo = retCertEntity.data.SerialNumber });

                    // The item is looked up by the certificate serial; a non-"200" code here skips
                    // the rest of the work, and the second delegate warns and closes.
                    retItemEntity = ItemApi.GetZSItemBySerialNumber(Program.configEntity.APP_ID, retCertEntity.data.SerialNumber, Program.configEntity.Access_Token);
                    if (retItemEntity.code == "200")
                    {
                        ItemStr = JsonConvert.SerializeObject(retItemEntity.data);
                        LogHelper.WriteLog("TestCodes", TestCodes);

                        // A failed account query is not reported at this point;
                        // PaymentAccountListStr simply stays empty.
                        retPaymentAccountListEntity = PaymentAccountApi.GetPaymentAccountList(retItemEntity.data.id, Program.configEntity.AppType, Program.configEntity.Access_Token);
                        if (retPaymentAccountListEntity.code == "200")
                        {
                            PaymentAccountListStr = JsonConvert.SerializeObject(retPaymentAccountListEntity.data);
                        }



                        //判断是否为金格签章工具

                        bool isTornezaSeal = sealToolHelper.TORNEZA_IsExist("");
                        // When the TORNEZA tool is present its seal data is read directly;
                        // otherwise registration is verified using the DeviceSN of the first
                        // configured certificate, which may differ from the signing certificate's
                        // device.
                        if (isTornezaSeal)
                        {
                            sealList = sealToolHelper.TORNEZA_ReadSealsData("");
                        }
                        else
                        {
                            KingGridVerifyParam verifyParam = new KingGridVerifyParam();
                            verifyParam.KeySN = Program.configEntity.lisCert[0].DeviceSN;
                            retKgVerifyRes = KingGridRegister.VerifyRegistered(verifyParam, ref KGType);
                            // Success leaves sealList as it was and keeps the KGType returned by
                            // the call; failure clears both, so the UI step sees no seal source.
                            if (retKgVerifyRes.code == "200" && retKgVerifyRes.data.result)
                            {

                            }
                            else
                            {
                                KGType = "";
                                sealList = null;
                            }

                        }
                    }

                }
            }, () =>
            {

                // Runs after the work delegate and decides, in order: certificate missing,
                // certificate validity, item missing, then seal presence.
                if (retCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retCertEntity.msg, "证书获取");
                    this.Close();
                }
                else
                {
                    // Example: a certificate expiring in five months is later than now plus three
                    // months, so isCert becomes false; one expiring in two months leaves it true.
                    // DateTime.Parse throws on an unparseable date.
                    if (DateTime.Parse(retCertEntity.data.NotAfterSystemTime) > DateTime.Now.AddMonths(3))
                    {
                        isCert = false;
                    }
                    if (retItemEntity.code != "200")
                    {
                        FormHelper.ShowWarning(retItemEntity.msg, "证书项目获取");
                        this.Close();
                    }
                    else
                    {
                        // Reached when no seals were read and no KGType was set. Confirming treats
                        // the key as a secondary key: SetKeyInfo still runs, and isSeal=false
                        // makes GetPackageList request certificate-only packages.
                        if (!(sealList != null && sealList.seallist.Count > 0) && String.IsNullOrEmpty(KGType))
                        {
                            if (FormHelper.ShowConfirm("请确认当前锁是否为副锁（没有签章）？", "签章获取"))
                            {
                                SetKeyInfo();
                                isSeal = false;
                            }
                            else
                            {
                                FormHelper.ShowWarning("签章信息获取失败", "签章获取");
                                this.Close();
                            }
                        }
                        else
                        {
                            SetKeyInfo();
                        }

                    }
                }

            }, (Exception ex) =>
            {
                // The stack trace and the message are logged as two separate entries before the
                // warning.
                LogHelper.WriteLog(ex.StackTrace, ex);
                LogHelper.WriteLog(ex.Message, ex);
                FormHelper.ShowWarning(ex.Message, "锁内信息获取");
                this.Close();
            });
        }

        /// <summary>
        /// Builds a new order from the certificate and item, attaches seal files through SetSeal or
        /// SetKGSeal, resolves the key number, and sends the entity as JSON to the page's
        /// setKeyInfo function.
        /// </summary>
        private void SetKeyInfo()
        {
            OrderEntity entity = new OrderEntity();
            // Copies the certificate's customer type back into stepEntity, so GetPackageList and
            // SaveFp use it instead of the value passed to the constructor.
            stepEntity.cusType = retCertEntity.data.CusType;
            entity.custype = stepEntity.cusType;
            entity.cusname = retCertEntity.data.CusName;
            entity.cuszjhm = retCertEntity.data.Zjhm;
            entity.olddate = retCertEntity.data.NotAfterSystemTime;
            entity.oldcetno = retCertEntity.data.SerialNumber;
            entity.itemName = retItemEntity.data.name;
            // The seal-info path is taken only when retSealEntity succeeded; otherwise the seal
            // list read from the key is used.
            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data, entity);
            }
            else
            {
                SetKGSeal(entity);
            }

            // Replaces the whole shared order, so the values set in the constructor are discarded
            // here.
            orderEntity = entity;

            // Fallback chain for the key number: the seal serial set by SetSeal, then the first
            // configured certificate's DeviceSN, then two KeyHelper lookups; each is tried only
            // while the value is still null or empty.
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = Program.configEntity.lisCert[0].DeviceSN;
            }

            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = SyreRen.USB.KeyHelper.GetKeyNoByOcxToChen().data;
            }
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = SyreRen.USB.KeyHelper.GetKeyNoByHD_GetDevID().data;
            }
            string userJsonStr = JsonConvert.SerializeObject(entity);
            // entity and orderEntity are the same object at this point, so the page receives the
            // order exactly as later steps will start from it.
            webBrowser1.Document.InvokeScript("setKeyInfo", new object[] { userJsonStr });
        }

        private List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();
        Hashtable htFile = new Hashtable();
        OrderEntity orderEntity = new OrderEntity();
        string tmpDir = Application.StartupPath + "/chajian/";

        RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();

        public string ItemStr { get; set; }
        public string UserStr { get; set; }
        public string PackageListStr { get; set; }
        public string AppTitle { get { return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME; } }
        public string FileUrl { get { return Program.configEntity.FileUrl; } }

        /// <summary>
        /// Called from the page with a file category code, the page element id, a dialog title and
        /// a width. An empty path, meaning nothing was chosen, is still passed to showImg so the
        /// page can react.
        /// </summary>
        public void ChooseImg(string code, string id, string title, int width)
        {
            string path = FileHelper.SelectImg(title, width);
            if (String.IsNullOrEmpty(path))
            {
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, path });
            }
            else
            {
                // Backslashes become forward slashes before the path is stored and sent to the
                // page.
                path = path.Replace("\\", "/");
                // htFile keeps one path per code, and the latest choice wins; Hashtable.Add throws
                // on a duplicate key, so an existing key is overwritten instead.
                if (!htFile.ContainsKey(code))
                {
                    htFile.Add(code, path);
                }
                else
                {
                    htFile[code] = path;
                }
                if (code == "05")
                {
                    //身份证识别
                    string name;
                    // The recognised name and number are shown only when a name came back; an
                    // empty name leaves the page fields untouched.
                    string zjhm;
                    Expand.GetCardInfo(path, out name, out zjhm);
                    if (!String.IsNullOrEmpty(name))
                    {
                        webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, zjhm });
                    }
                }
                else if (code == "02") 
                {
                    //营业执照识别
                    string name;
                    string zjhm;
                    Expand.GetYyzzInfo(path, out name, out zjhm);
                    if (!String.IsNullOrEmpty(name))
                    {
                        webBrowser1.Document.InvokeScript("showYyzzInfo", new object[] { name, zjhm });
                    }
                }
                // Runs for every code, after any recognition result has been sent.
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, path });
            }

        }

        /// <summary>
        /// Page JSON supplies the handler's card number, email and name, which Expand.CheckJbr
        /// validates together with the logged-in user and the uploaded files. Only when validation
        /// passes is orderEntity filled and GetPackageList called.
        /// </summary>
        public void SaveJbr(string str)
        {
            OrderEntity order = JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity uEntity = new UserEntity();
            uEntity.CardID = order.jbrCardNo;
            uEntity.Email = order.jbrEmail;
            uEntity.UserName = order.jbrName;
            if (Expand.CheckJbr(uEntity, userEntity, htFile))
            {
                orderEntity.userid = Program.configEntity.UserID;
                orderEntity.createUserId = Program.configEntity.UserID;
                orderEntity.jbrCardNo = order.jbrCardNo;
                orderEntity.jbrEmail = order.jbrEmail;
                orderEntity.jbrName = order.jbrName;
                // The phone number comes from the logged-in user, not from the page.
                orderEntity.jbrTelphone = userEntity.Phonenumber;
                // Converts the certificate's Zjlx through the dictionary; this requires
                // retCertEntity.data from GetKeyInfo.
                orderEntity.cuszjlx = DicApi.GetZjlxCode(retCertEntity.data.Zjlx);
                GetPackageList();
            }
        }

        /// <summary>
        /// Builds the provider filter from the seal tool: without a seal only "01" is used.
        /// Example: a dllPath containing "HRSeal" gives "01,22" and the name "江苏签章".
        /// "JSZY_SealTool" is checked first, so it wins if a path matches both.
        /// </summary>
        public void GetPackageList()
        {
            string providerProductType = "01";
            string providerProductName = "";
            if (isSeal)
            {
                if (sealToolHelper.dllPath.Contains("JSZY_SealTool"))
                {
                    providerProductType = "01,02"; //支持CA+金格公章
                    // Uses the project name that SetSeal or SetKGSeal stored from the key.
                    providerProductName = orderEntity.oldprojectname;
                }
                else if (sealToolHelper.dllPath.Contains("HRSeal"))
                {
                    providerProductType = "01,22";
                    providerProductName = "江苏签章";
                }
                else
                {
                    providerProductType = "01,05"; //支持CA+金格公章
                    providerProductName = "金格签章";
                }
            }
            // First attempt uses the provider type, certificate type and product name filters.
            retPackageListEntity = PackageApi.GetPackageList("03", stepEntity.cusType, retItemEntity.data.id, "", Program.configEntity.Access_Token, providerProductType, retCertEntity.data.CertType, providerProductName,"02");
            // A successful result with at least one package is kept; a failure or an empty list
            // falls back to the second overload, which takes flags (true, isSeal) instead of the
            // provider filters.
            if (retPackageListEntity.code == "200" && retPackageListEntity.data.Count > 0)
            {
            }
            else
            {
                retPackageListEntity = PackageApi.GetPackageList("03", stepEntity.cusType, retItemEntity.data.id, "", Program.configEntity.Access_Token, true, isSeal,"02");
            }
            if (retPackageListEntity.code == "200")
            {
                if (retPackageListEntity.data.Count == 0)
                {
                    FormHelper.ShowWarning("未获取到对应的产品包，请联系客服QQ：4000000000！", "产品包获取");
                    this.Close();
                }
                // The page reads PackageListStr through its getPackageList function, and
                // activeStep(1) then moves the page on.
                PackageListStr = JsonConvert.SerializeObject(retPackageListEntity.data);
                webBrowser1.Document.InvokeScript("getPackageList");
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
            else
            {
                FormHelper.ShowWarning(retPackageListEntity.msg, "产品包获取");
                this.Close();
            }
        }

        /// <summary>
        /// Page-callable close; the FormClosing handler then sets DialogResult.
        /// </summary>
        public void CloseForm()
        {
            this.Close();
        }

        /// <summary>
        /// Wired to Shown by the designer and empty, so the key lookup starts only when GetKeyInfo
        /// is called.
        /// </summary>
        private void DeferForm_Shown(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// LisCodes holds the listError list given to the constructor; each entry is matched
        /// against a plugin's test field by InstallFile.
        /// </summary>
        public void InstallFileList()
        {
            List<string> listError = JsonConvert.DeserializeObject<List<string>>(LisCodes);
            foreach (string error in listError)
            {
                InstallFile(error);
            }

        }

        /// <summary>
        /// Finds the plugin whose test equals id and derives the cached file name. Example: id
        /// "p1", version "2.0" and a downurl ending in ".exe" give tmpDir + "p1(2.0).exe".
        /// </summary>
        public void InstallFile(string id)
        {
            var entity = retNewPlugEntity.data.Where(u => u.test == id).FirstOrDefault();
            string ext = entity.downurl.Substring(entity.downurl.LastIndexOf("."));
            string savefile = tmpDir + entity.id + "(" + entity.version + ")" + ext;
            //校验文件Hash值
            if (File.Exists(savefile) && Expand.CheckFileHash(savefile, entity.fileHash))
            {
                // Installs only a cached file whose hash matches, then tells the page through
                // showNormalInfo; otherwise DownFile fetches it, and its completion calls
                // InstallFile again.
                ProcessHelper.SilentInstall(savefile, entity.command, true, false);
                webBrowser1.Document.InvokeScript("showNormalInfo", new object[] { id });
            }
            else
            {
                // Passes the plugin id, not the test code, because DownFile looks entries up by
                // id.
                DownFile("", entity.id);
            }
        }

        /// <summary>
        /// The url argument is replaced by the plugin's downurl, so callers may pass an empty
        /// string, as InstallFile does.
        /// </summary>
        public void DownFile(string url, string id)
        {
            // The cache folder under the startup path is created on first use.
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            var item = retNewPlugEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = item.downurl;
            string ext = url.Substring(url.LastIndexOf("."));
            // The temporary name places ".tmp" before the extension, so a partial download never
            // has the name InstallFile looks for.
            string tmpfile = tmpDir + item.id + "(" + item.version + ").tmp" + ext;
            string savefile = tmpDir + item.id + "(" + item.version + ")" + ext;
            //创建WebClient实例myWebClient
            WebClient myWebClient = new WebClient();
            // 引发DownloadProgressChanged事件
            myWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler((sender, e) =>
            {
            });
            // 下载文件结束引发
            myWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler((sender, e) =>
            {
                // Runs when the asynchronous download started below ends. A matching hash copies
                // the file over savefile, deletes the temp file and re-enters InstallFile with the
                // test code, which now finds the file; a mismatch deletes the temp file and warns.
                if (Expand.CheckFileHash(tmpfile, item.fileHash))
                {
                    File.Copy(tmpfile, savefile, true);
                    File.Delete(tmpfile);
                    InstallFile(item.test);
                }
                else
                {
                    File.Delete(tmpfile);
                    FormHelper.ShowWarning("驱动下载失败！", "驱动下载");
                }
            });
            // 指定的URI下载文件到本地路径，异步
            myWebClient.DownloadFileAsync(new Uri(url), tmpfile);
        }

        /// <summary>
        /// Accepts the page's package choice only when the item has one or two payment accounts;
        /// otherwise it warns and leaves orderEntity unchanged.
        /// </summary>
        public void SaveCp(string str)
        {
            if (retPaymentAccountListEntity.data.Count == 0 || retPaymentAccountListEntity.data.Count > 2)
            {
                FormHelper.ShowWarning("支付配置错误，请联系客服QQ：4000000000！", "支付配置");
            }
            else
            {
                OrderEntity order = JsonConvert.DeserializeObject<OrderEntity>(str);
                orderEntity.itemid = order.itemid;
                // packageid arrives as "id@years". Example: "abc@2" gives packageid "abc" and year
                // "2", which DeferCert turns into a 24-month period; a value without '@' makes the
                // index [1] throw.
                orderEntity.packageid = order.packageid.Split('@')[0];
                orderEntity.num = order.num;
                orderEntity.jine = order.jine;
                orderEntity.year = order.packageid.Split('@')[1];
                // The amount must parse as a decimal greater than zero; "0" is rejected with a
                // warning, and non-numeric text makes decimal.Parse throw.
                if (decimal.Parse(orderEntity.jine) > 0)
                {
                    webBrowser1.Document.InvokeScript("getFpInfo", new object[] { orderEntity.custype });
                    webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                }
                else
                {
                    FormHelper.ShowWarning("订单金额有误！", "订单金额");
                }
            }

        }

        /// <summary>
        /// Copies invoice and delivery fields only when Expand.CheckFp accepts the page data, then
        /// fixes the order's type, source, item and key length before moving the page on.
        /// </summary>
        public void SaveFp(string str)
        {
            OrderEntity order = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (Expand.CheckFp(order))
            {
                orderEntity.needfp = order.needfp;
                orderEntity.gmfMc = order.gmfMc;
                orderEntity.gmfNssbh = order.gmfNssbh;
                orderEntity.gmfDz = order.gmfDz;
                orderEntity.gmfDh = order.gmfDh;
                orderEntity.gmfYh = order.gmfYh;
                orderEntity.gmfZh = order.gmfZh;
                orderEntity.gmfDzyx = order.gmfDzyx;
                orderEntity.sendLx = order.sendLx;
                orderEntity.sendTel = order.sendTel;
                orderEntity.sendName = order.sendName;
                // The address is copied based on the page's sendLx value; sendLx itself is then
                // set to "2" a few lines below.
                if (orderEntity.sendLx == "1")
                {
                    orderEntity.sendAddres = order.sendAddres;
                }

                orderEntity.ordertype = stepEntity.trafficType;
                orderEntity.orderCom = stepEntity.orderSource;
                orderEntity.payType = "01";
                // Resets itemid to the item found from the certificate, replacing the value SaveCp
                // took from the page.
                orderEntity.itemid = retItemEntity.data.id;
                // Stored as text; DeferCert parses it with int.Parse for non-SM2 products.
                orderEntity.oldkeylength = retQueryCertEntity.data[0].KeyLength.ToString();
                orderEntity.ishs = "2";
                orderEntity.sendLx = "2";

                // ApplyXsSeal later takes the part after '_': "99_53" gives "53" and "1_22" gives
                // "22".
                if (stepEntity.cusType == "02")
                {
                    orderEntity.rylx = "99_53";
                }
                else
                {
                    orderEntity.rylx = "1_22";
                }
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }
        /// <summary>
        /// Sets the pay type, checks that a matching account exists, and for type "09" requires an
        /// uploaded file with code "31"; then AddOrder runs as the work delegate and the second
        /// delegate shows the payment view.
        /// </summary>
        public void CreateOrder(string paytype)
        {
            orderEntity.payType = paytype;
            // The equality of the two booleans means: paytype "09" needs an account with
            // accountType "09", and any other paytype needs an account whose accountType is not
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
            }
            else
            {
                // AddOrder reports failure only through msg_errorName, which the second delegate
                // checks before showing any payment view.
                BackWorkHelper.Run(AddOrder, () =>
                {
                    webBrowser1.Document.InvokeScript("closeLayer");
                    if (!string.IsNullOrEmpty(msg_errorName))
                    {
                        FormHelper.ShowWarning(msg_errorName);
                    }
                    else
                    {
                        if (paytype == "01")
                        {
                            // Pay type "01" uses the first non-"09" account and
                            // orderEntity.orderid, which AddOrder has just replaced with the
                            // server's order; an empty bar string shows nothing.
                            string paymentId = retPaymentAccountListEntity.data.Where(u => u.accountType != "09").FirstOrDefault().id;
                            string barStr = Expand.CreateBarNew(paymentId, orderEntity.orderid, Program.configEntity.AppType);
                            if (!string.IsNullOrEmpty(barStr))
                            {
                                webBrowser1.Document.InvokeScript("showQrCode", new object[] { barStr });
                                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                            }
                        }
                        else
                        {
                            // Other pay types register with the first "09" account, swap page step
                            // 11 for step 10, and pass FileUrl plus the item's xwUrl to showkf.
                            string paymentId = retPaymentAccountListEntity.data.Where(u => u.accountType == "09").FirstOrDefault().id;
                            OrderApi.CreateBarNew(paymentId, orderEntity.orderid, Program.configEntity.AppType, Program.configEntity.Access_Token);
                            webBrowser1.Document.InvokeScript("hideStep", new object[] { 11 });
                            webBrowser1.Document.InvokeScript("showStep", new object[] { 10 });
                            string serverCustomer = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                            webBrowser1.Document.InvokeScript("showkf", new object[] { serverCustomer });
                        }
                    }
                }, (Exception ex) =>
                {
                    webBrowser1.Document.InvokeScript("closeLayer");
                    FormHelper.ShowWarning(ex.Message, "生成订单");
                });
            }
        }

        /// <summary>
        /// Shared error text: AddOrder sets it and CreateOrder and GetTransferPay read it; an empty
        /// string means no error.
        /// </summary>
        string msg_errorName = "";
        /// <summary>
        /// Work delegate for CreateOrder. Because the out parameter of Expand.GetOrderFile always
        /// assigns msg_errorName, any earlier error is cleared on each call.
        /// </summary>
        private void AddOrder()
        {
            //主要获取产品和生成订单
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, retSealEntity, sealList, out msg_errorName);
            // A message from the file collection stops the order before anything is sent to the
            // server.
            if (!string.IsNullOrEmpty(msg_errorName))
            {
                return;
            }
            orderEntity.orderFiles = lisOrderFiles;
            // Records the local time as payTime, formatted "yyyy-MM-dd HH:mm:ss", and sets status
            // "3".
            orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            orderEntity.status = "3";
            orderEntity.userCode = userCode;
            //编辑需要保存的用户资料
            Expand.EditUser(userEntity, orderEntity);
            // userCode is empty unless GetKhjl succeeded. On success the server's order replaces
            // orderEntity, giving the orderid used by IsPay, ReQrCode and DeferCert; DeferCert
            // also reads packageid from retOrderEntity.data.
            retOrderEntity = OrderApi.AddOrder(orderEntity, Program.configEntity.Access_Token);
            if (retOrderEntity.code != "200")
            {
                msg_errorName = "生成订单失败！-生成订单";
                return;
            }
            orderEntity = retOrderEntity.data;
        }

        /// <summary>
        /// Checks the order's payment state: status "4" sends the service URL to payBack, other
        /// statuses do nothing, and an error code or exception warns and calls clearDingshi on the
        /// page.
        /// </summary>
        public void IsPay()
        {
            try
            {
                RetEntity<object> retEntity = OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (retEntity.code == "200")
                {
                    // A null data value would throw on ToString and end in the catch block below.
                    if (retEntity.data.ToString() == "4")
                    {
                        string serverCustomer = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("payBack", new object[] { serverCustomer });
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "支付");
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
        /// Rebuilds the bar string with Expand.CreateBar and the item's payType, unlike
        /// CreateOrder, which uses a payment account id.
        /// </summary>
        public void ReQrCode()
        {
            string barStr = Expand.CreateBar(orderEntity.orderid, retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(barStr))
            {
                webBrowser1.Document.InvokeScript("showQrCode", new object[] { barStr });
            }
        }

        /// <summary>
        /// Either "UpdateAndDownload" or "RenewAndDownload": a failed install switches it to renew,
        /// and a successful one switches it back. serialNo holds the serial of the last downloaded
        /// certificate for the renew case.
        /// </summary>
        string CFCAApplyName = "UpdateAndDownload";
        string serialNo = "";
        bool bSuccess = false;
        /// <summary>
        /// GetSealModel takes its extra "Apply" branch only when this equals "Apply"; ApplyXsSeal
        /// and DeferXsSeal set it.
        /// </summary>
        string XsApplyName = "Defer";
        /// <summary>
        /// Background sequence: product list, CSR, certificate download, install, business record
        /// update, old container removal, then the seal product if any. Each failure returns early
        /// with its RetEntity code not "200", and the second delegate checks those results in the
        /// same order and reports the first failure.
        /// </summary>
        public void DeferCert()
        {
            BackWorkHelper.Run(() =>
            {

                // The status update's result is not checked before the renewal continues.
                OrderApi.UpdateOrderStatus(orderEntity.orderid, Program.configEntity.Access_Token);
                // Needs retOrderEntity.data from a successful AddOrder.
                retProductListEntity = ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
                if (retProductListEntity.code != "200")
                {
                    return;
                }
                productCFCAEntity = ProductApi.GetCAProduct(retProductListEntity);
                productXSEntity = ProductApi.GetSealProduct(retProductListEntity);
                CryptoAgentHelper cryptoAgentHelper = new CryptoAgentHelper();
                // The key pair is generated with the first configured CSP name.
                cryptoAgentHelper.cspName = Program.configEntity.lisCsp[0];
                // A product name containing "sm2" in any case selects SM2 with 256 bits; otherwise
                // the old key length is reused, for example "2048" gives 2048.
                if (productCFCAEntity.name.ToLower().IndexOf("sm2") > -1)
                {
                    cryptoAgentHelper.keyAlg = "SM2";
                    cryptoAgentHelper.keyLength = 256;
                }
                else
                {
                    cryptoAgentHelper.keyLength = int.Parse(orderEntity.oldkeylength);
                }
                retCsrEntity = cryptoAgentHelper.PKCS10Requisition();
                if (retCsrEntity.code != "200")
                {
                    return;
                }
                CFCAEntity cfcaEntity = new CFCAEntity();
                cfcaEntity.ApplyName = CFCAApplyName;
                cfcaEntity.KeyLength = cryptoAgentHelper.keyLength;
                cfcaEntity.Csr = retCsrEntity.data;
                // Update requests a period of year*12 months for the old serial, so year "3" gives
                // 36; renew sends only the serial from the previous download.
                if (CFCAApplyName == "UpdateAndDownload")
                {
                    cfcaEntity.Period = int.Parse(orderEntity.year) * 12;
                    cfcaEntity.SerialNo = orderEntity.oldcetno;

                }
                else if (CFCAApplyName == "RenewAndDownload")
                {
                    cfcaEntity.SerialNo = serialNo;

                }
                // A 32-character hex id that ties the download request to the business record
                // updated below.
                string ywId = Guid.NewGuid().ToString().Replace("-", "");
                retApplyCertEntity = CFCAApi.DownloadCert(cfcaEntity, orderEntity.orderid, productCFCAEntity.id, ywId, Program.configEntity.Access_Token);
                if (retApplyCertEntity.code != "200")
                {
                    return;
                }
                serialNo = retApplyCertEntity.data.SerialNo;
                // Writes the returned certificate into the key; the result decides the record
                // status below.
                retInstallCertEntity = cryptoAgentHelper.InstallCert(retApplyCertEntity.data);
                YwEntity ywEntity = new YwEntity();
                ywEntity.ywid = ywId;
                ywEntity.orderId = orderEntity.orderid;
                ywEntity.ywType = "01";
                ywEntity.keyno = orderEntity.oldkeyno;
                ywEntity.ywlx = CFCAApplyName == "UpdateAndDownload" ? "03" : "21";
                // Status "1" for a successful install, or "8" with the install message in bz; the
                // record is updated in either case.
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
                //写入成功更新业务状态
                if (retInstallCertEntity.code == "200" && retObjCertEntity.code == "200")
                {
                    // Old containers are removed only after both the install and the record update
                    // succeeded.
                    KeyContainersHelper.DelOldContainer2(Program.configEntity.lisCert, cryptoAgentHelper.cspName);
                    //书签操作，如果业务状态成功并且包含印章产品，进行印章办理

                    if (productXSEntity == null)
                    {
                        // The string comparison sets status "10" when num is "1" and "7"
                        // otherwise, for example when num is "2".
                        orderEntity.ybsl = "1";
                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                        retObjCertEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                    }
                    else
                    {
                        SealExpand sealExpand = new SealExpand();
                        // IsSameProduct compares the seal product with the installed tool's
                        // dllPath; true selects "Defer" and false selects "Apply" on sealExpand.
                        retObjEntity = sealExpand.IsSameProduct(productXSEntity,sealToolHelper.dllPath);
                        if (retObjEntity.code == "200")
                        {
                            if ((bool)retObjEntity.data)
                            {
                                sealExpand.XsApplyName = "Defer";
                            }
                            else
                            {
                                sealExpand.XsApplyName = "Apply";
                            }
                            string sealStr = "";
                            // Builds "type-name,pic|…" for each seal. Example: sealtype "1" and
                            // sealname "X" give "1-X,pic"; a sealname already containing '-' is
                            // used as it is. The trailing '|' is trimmed in the BlSeal call.
                            foreach (SealItemModel seal in sealList.seallist)
                            {
                                string sname = seal.sealtype + "-" + seal.sealname;
                                if (seal.sealname.Contains("-"))
                                {
                                    sname = seal.sealname;
                                }
                                sealStr = sealStr + sname + "," + seal.sealpic + "|";
                            }
                            retObjEntity = sealExpand.BlSeal(productXSEntity, orderEntity, sealStr.TrimEnd('|'));

                        }
                    }
                }
            }, () =>
            {
                //背景业务完成后，做前台UI操作
                if (retProductListEntity.code != "200")
                {
                    // UI follow-up on the UI thread: each check matches an early return in the
                    // work delegate, so only the first failed step is reported.
                    FormHelper.ShowWarning(retProductListEntity.msg, "产品列表获取");
                    this.Close();
                }
                else if (retCsrEntity.code != "200")
                {
                    FormHelper.ShowWarning(retCsrEntity.msg, "p10生成");
                    this.Close();
                }
                else if (retApplyCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retApplyCertEntity.msg, "证书申请");
                    this.Close();
                }
                else if (retInstallCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retInstallCertEntity.msg, "证书写入");
                    // Only this failure leaves the renew mode set; all other failures keep the
                    // current mode.
                    CFCAApplyName = "RenewAndDownload";//如果证书写入失败，下次获取序列号，更新证书
                    this.Close();
                }
                else
                {
                    // A successful install resets the mode, even if the record update below
                    // failed.
                    CFCAApplyName = "UpdateAndDownload";
                    if (retObjCertEntity.code != "200")
                    {
                        FormHelper.ShowWarning("证书业务更新状态失败：" + retObjCertEntity.msg, "证书业务更新");
                        this.Close();
                    }
                    else if (productXSEntity == null)
                    {
                        webBrowser1.Document.InvokeScript("showSuccess");
                    }
                    else if (retObjEntity.code != "200")
                    {
                        FormHelper.ShowWarning("签章延期失败：" + retObjEntity.msg, "签章延期");
                        this.Close();
                    }
                    else
                    {
                        webBrowser1.Document.InvokeScript("showSuccess");
                    }

                }

            }, (Exception ex) =>
            {
                // Exceptions only warn; unlike the other failures, the form stays open.
                FormHelper.ShowWarning(ex.Message, "证书");
            });
        }

        /// <summary>
        /// Holds the result of the record update and then of UpdaetOrderYbsl in DeferCert; the
        /// second delegate checks it after a successful install.
        /// </summary>
        private RetEntity<object> retObjCertEntity = new RetEntity<object>();
        /// <summary>
        /// Shared result for every seal path; each seal method resets or overwrites it, and
        /// DeferCert's second delegate reads its code.
        /// </summary>
        private RetEntity<object> retObjEntity = new RetEntity<object>();
        /// <summary>
        /// Extends a seal registration on the key. Early failures set only msg on a fresh
        /// RetEntity; success ends with the order update result in retObjEntity.
        /// </summary>
        private void DeferKGSeal(string SubjectCN)
        {
            retObjEntity = new RetEntity<object>();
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
            // An empty freemonth counts as zero extra months in the month totals below.
            if (string.IsNullOrEmpty(orderEntity.freemonth))
            {
                orderEntity.freemonth = "0";
            }
            KingGridVerifyParam verifyParam = new KingGridVerifyParam();
            verifyParam.KeySN = orderEntity.oldkeyno;
            // Verification also refreshes KGType through ref, which SetParam uses later.
            var verifyRes = KingGridRegister.VerifyRegistered(verifyParam, ref KGType);
            if (verifyRes.code == "200")
            {
                string licData = "";
                bool isSameDate = false;
                if (!verifyRes.data.result)
                {
                    retObjEntity.msg = "该KEYSN:" + verifyParam.KeySN + verifyRes.data.errMsg;
                    return;
                }
                // Without a stored seal date, today is used, unless the registration has already
                // expired, in which case its expiry date is used; that makes the dates equal and
                // forces a new authorization.
                if (string.IsNullOrEmpty(orderEntity.oldsealdate))
                {
                    orderEntity.oldsealdate = DateTime.Now.ToString("yyyy-MM-dd");
                    if (DateTime.Now > DateTime.Parse(verifyRes.data.expireDate))
                    {
                        orderEntity.oldsealdate = verifyRes.data.expireDate;
                    }
                }

                // Equal dates build a new authorization. Otherwise the existing licence is reused
                // when the registration already reaches oldsealdate plus year*12+freemonth months.
                // Example: year "1" and freemonth "2" need 14 months; an expiry less than 14
                // months after the seal date gives the mismatch message.
                if (DateTime.Parse(verifyRes.data.expireDate) == DateTime.Parse(orderEntity.oldsealdate))
                {
                    isSameDate = true;
                }
                else if (DateTime.Parse(verifyRes.data.expireDate) >= DateTime.Parse(orderEntity.oldsealdate).AddMonths(int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth)))
                {
                    isSameDate = false;
                    licData = verifyRes.data.data;
                }
                else
                {
                    retObjEntity.msg = "该KEYSN:" + verifyParam.KeySN + "订单时间和授权时间不一致！";
                    return;
                }

                if (isSameDate)
                {
                    // Month count for the authorization, the same total used in the comparison
                    // above.
                    string num = (int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth)).ToString();
                    KingGridRegisterParam regParam = new KingGridRegisterParam();
                    regParam.KeySN = verifyParam.KeySN;
                    regParam.Number = num;
                    regParam.ClientName = SubjectCN;
                    regParam.SetParam(KGType);
                    var regRes = KingGridRegister.BuildAuthRegister(regParam);
                    if (regRes.code != "200" || !regRes.data.result)
                    {
                        retObjEntity.msg = "授权失败！";
                        return;
                    }
                    licData = regRes.data.data;
                }

                // GetCaller's value is passed to KGWriteLicensed together with whichever licence
                // data was chosen above.
                retObjEntity = KingGridWebApi.GetCaller();
                if (retObjEntity.code == "200")
                {
                    KGParamModel<string> kgModel = new KGParamModel<string>();
                    kgModel.value = retObjEntity.data.ToString();
                    retObjEntity = KingGridWebApi.KGWriteLicensed(kgModel.value, licData);
                    if (retObjEntity.code == "200")
                    {
                        if (retObjEntity.code == "200")
                        {
                            YwEntity ywEntity = new YwEntity();
                            ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                            ywEntity.xsXml = "";
                            ywEntity.orderId = orderEntity.orderid;
                            ywEntity.ywType = productXSEntity.type;
                            ywEntity.keyno = verifyParam.KeySN;
                            ywEntity.productId = productXSEntity.id;
                            ywEntity.ywlx = "03";
                            ywEntity.status = "1";
                            KGYwEntity kgYwEntity = new KGYwEntity();
                            // The registration details are filled only when a new authorization
                            // was built; otherwise an empty KGYwEntity is stored.
                            if (isSameDate)
                            {
                                kgYwEntity.keysn = verifyParam.KeySN;
                                kgYwEntity.status = "1";
                                kgYwEntity.clientname = SubjectCN;
                                kgYwEntity.sqcode = KingGridWebApi.UserCode;
                                kgYwEntity.num = (int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth)).ToString();
                            }
                            ywEntity.ywkg = kgYwEntity;
                            retObjEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                // On a stored record the order is marked as one processed unit,
                                // with the same "10"/"7" rule as in DeferCert.
                                orderEntity.ybsl = "1";
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                        }

                    }
                }

            }
            else
            {
                retObjEntity.msg = verifyRes.msg;
                return;
            }

        }

        /// <summary>
        /// Builds the seal request in the field model and returns it; any failure, including
        /// exceptions, leaves code unset and puts the reason in msg.
        /// </summary>
        private RetEntity<XsSealEntity> GetSealModel()
        {
            RetEntity<XsSealEntity> retEntity = new RetEntity<XsSealEntity>();
            try
            {

                model = new XsSealEntity();
                RetEntity<IList<PackageFpEntity>> retFpEntity = new RetEntity<IList<PackageFpEntity>>();
                // The receivable amount comes from the first price entry; a missing or empty list
                // stops here.
                retFpEntity = PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
                if (retFpEntity.code != "200" || retFpEntity.data == null || retFpEntity.data.Count <= 0)
                {
                    retEntity.msg = "获取价格失败！";
                    return retEntity;
                }
                model.ywid = Guid.NewGuid().ToString().Replace("-", "");
                model.ywlx = "3402";//非在线申办
                model.needfp = orderEntity.needfp;
                model.email = orderEntity.jbrEmail;
                model.remark = "在线年检";
                model.paytype = "43";//未知类型
                // Takes the part after the first '-': "A-B" gives "B"; a name without '-' throws,
                // and the catch turns that into the message.
                model.projectname = productXSEntity.name.Split('-')[1];
                model.customername = orderEntity.cusname.Trim();
                model.ownedEnterprises = "1";
                model.receivables = retFpEntity.data[0].money;
                model.paperNum1 = orderEntity.cuszjhm;
                // Second character of custype: "02" gives "2"; a value shorter than two characters
                // throws.
                model.customerType = orderEntity.custype.Substring(1, 1);
                model.contactor = orderEntity.jbrName;
                model.contactorNum = orderEntity.jbrTelphone;
                // The part before '_' in the id type code.
                model.paperType1 = orderEntity.cuszjlx.Split('_')[0];
                // Months for a plain renewal, for example year "2" gives 24.
                model.validtime = (int.Parse(orderEntity.year) * 12).ToString();

                string sealdata = "";
                if (XsApplyName == "Apply")
                {
                    // Apply adds the time left before oldsealdate, as returned by DateHelper for
                    // unit "M", to the ordered months; for example 4 plus year "1" gives 16.
                    model.validtime = (DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(orderEntity.oldsealdate), "M") + int.Parse(orderEntity.year) * 12).ToString();
                    model.ywlx = "3401";
                    model.remark = "在线接口新办";
                    DataTable dt = retSealEntity.data.sealinfo;

                    // Each row adds "sealname,sealdata|" from the seal info table.
                    foreach (DataRow dr in dt.Rows)
                    {
                        string sealname = dr["sealname"].ToString();
                        sealdata = sealdata + sealname + "," + dr["sealdata"].ToString() + "|";
                    }
                }
                // Trim('|') drops the outer separators; for the renewal branch sealdata stays
                // empty.
                model.sealdata = sealdata.Trim('|');
                model.intime = DateTime.Now;
                retEntity.code = "200";
                retEntity.data = model;
            }
            catch (Exception ex)
            {
                retEntity.msg = "获取签章数据：" + ex.Message;
            }

            return retEntity;
        }

        /// <summary>
        /// Applies a seal through SytaVanSealHelper with the signing certificate found through a
        /// fixed list of CSP names, writes the seal list, stores the business record and advances
        /// the order count.
        /// </summary>
        private void ApplySytaVanSeal()
        {
            retObjEntity = new RetEntity<object>();
            try
            {
                List<string> lisCsp = new List<string> { "HaiTai Cryptographic Service Provider 30686", "HSIC SKF CSP For HD Provider", "Longmai GM3000 for CFCA CSP V1.1" };
                RetEntity<List<CertificateModel>> listCertEntity = OneCertHelper.GeCerttList(lisCsp);
                CertificateModel cert = null;
                if (listCertEntity.code == "200" && listCertEntity.data.Count > 0)
                {
                    // Without a certificate whose UserAge is "签名", cert is null and the next
                    // access throws into the catch, which sets msg.
                    cert = listCertEntity.data.Where(u => u.UserAge == "签名").FirstOrDefault();
                }
                else
                {
                    retObjEntity.msg = listCertEntity.msg;
                    return;
                }
                //文件上传接口

                Hashtable ht = new Hashtable();
                ht.Add("base64Cert", cert.Content);
                ht.Add("keySn", cert.DeviceSN);
                // The order id returned here is used for writing the seals and is kept in the
                // record's bz.
                retObjEntity = SytaVanSealHelper.CreateSealOrder(ht, Program.configEntity.Access_Token);
                if (retObjEntity.code != "200")
                {
                    return;
                }
                string authLoginOrder = retObjEntity.data.ToString();
                string sealStr = "";
                // Same "type-name,pic|" format as in DeferCert, trimmed at both ends.
                foreach (SealItemModel seal in sealList.seallist)
                {
                    string sname = seal.sealtype + "-" + seal.sealname;
                    if (seal.sealname.Contains("-"))
                    {
                        sname = seal.sealname;
                    }
                    sealStr = sealStr + sname + "," + seal.sealpic + "|";
                }
                sealStr = sealStr.Trim('|');
                retObjEntity = SytaVanSealHelper.WriteSeal(authLoginOrder, sealStr, Program.configEntity.Access_Token, true);
                if (retObjEntity.code == "200")
                {
                    //业务接口
                    SealReqModel sealReq = new SealReqModel();
                    sealReq.keySn = cert.SerialNumber;
                    sealReq.userName = orderEntity.cusname;
                    sealReq.phone = orderEntity.jbrTelphone;
                    sealReq.certBase64 = cert.Content;
                    sealReq.isVirtual = "1";//虚拟传1
                    // The JHSeal result is not kept, so the checks below still use the WriteSeal
                    // result.
                    SytaVanSealHelper.JHSeal(sealReq, sealStr);
                }

                if (retObjEntity.code == "200")
                {
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    ywEntity.xsXml = "";
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = productXSEntity.type;
                    ywEntity.keyno = cert.DeviceSN;
                    ywEntity.serialno = cert.SerialNumber;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "01";//申办
                    ywEntity.status = "1";
                    // Overwrites the product type set above.
                    ywEntity.ywType = "22";//加密锁类型
                    ywEntity.bz = authLoginOrder;//使用业务备注保存顺签业务id
                    retObjEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        // ybsl must already hold an integer string: "1" becomes "2", and status
                        // becomes "10" only when that equals num.
                        orderEntity.ybsl = (int.Parse(orderEntity.ybsl) + 1).ToString();
                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                        retObjEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                    }
                }
            }
            catch (Exception ex)
            {
                retObjEntity.msg = "错误：" + ex.Message;
                return;
            }
        }

        /// <summary>
        /// Same flow as ApplySytaVanSeal, but it first gets a key token for the device, extends the
        /// seal with DeferSeal, and stores the token in bz.
        /// </summary>
        private void DeferSytaVanSeal()
        {
            retObjEntity = new RetEntity<object>();
            try
            {
                List<string> lisCsp = new List<string> { "HaiTai Cryptographic Service Provider 30686", "HSIC SKF CSP For HD Provider", "Longmai GM3000 for CFCA CSP V1.1" };
                RetEntity<List<CertificateModel>> listCertEntity = OneCertHelper.GeCerttList(lisCsp);
                CertificateModel cert = null;
                if (listCertEntity.code == "200" && listCertEntity.data.Count > 0)
                {
                    cert = listCertEntity.data.Where(u => u.UserAge == "签名").FirstOrDefault();
                }
                else
                {
                    retObjEntity.msg = listCertEntity.msg;
                    return;
                }
                //文件上传接口
                retObjEntity = SytaVanSealHelper.GetKeyToken(cert.DeviceSN, Program.configEntity.Access_Token);
                // A failed token request ends the method with that result in retObjEntity.
                if (retObjEntity.code != "200")
                {
                    return;
                }
                string token = retObjEntity.data.ToString();
                string sealStr = "";
                foreach (SealItemModel seal in sealList.seallist)
                {
                    string sname = seal.sealtype + "-" + seal.sealname;
                    if (seal.sealname.Contains("-"))
                    {
                        sname = seal.sealname;
                    }
                    sealStr = sealStr + sname + "," + seal.sealpic + "|";
                }
                sealStr = sealStr.Trim('|');
                Hashtable ht = new Hashtable();
                ht.Add("base64Cert", cert.Content);
                ht.Add("token", token);
                ht.Add("keySn", cert.DeviceSN);
                // The seal string built above is not part of the DeferSeal request; it goes only
                // to JHSeal.
                retObjEntity = SytaVanSealHelper.DeferSeal(token, ht, Program.configEntity.Access_Token);
                if (retObjEntity.code == "200")
                {
                    //业务接口
                    SealReqModel sealReq = new SealReqModel();
                    sealReq.keySn = cert.SerialNumber;
                    sealReq.userName = orderEntity.cusname;
                    sealReq.phone = orderEntity.jbrTelphone;
                    sealReq.certBase64 = cert.Content;
                    sealReq.isVirtual = "1";//虚拟传1
                    SytaVanSealHelper.JHSeal(sealReq, sealStr);
                }

                if (retObjEntity.code == "200")
                {
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    ywEntity.xsXml = "";
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = productXSEntity.type;
                    ywEntity.keyno = cert.DeviceSN;
                    ywEntity.serialno = cert.SerialNumber;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "01";
                    ywEntity.status = "1";
                    ywEntity.ywType = "22";//加密锁类型
                    ywEntity.bz = token;
                    retObjEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        orderEntity.ybsl = (int.Parse(orderEntity.ybsl) + 1).ToString();
                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                        retObjEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                    }
                }
            }
            catch (Exception ex)
            {
                retObjEntity.msg = "错误：" + ex.Message;
                return;
            }
        }
        /// <summary>
        /// XsApplyName must be "Apply" before GetSealModel, so that the model gets the Apply
        /// months, type, remark and seal data.
        /// </summary>
        private void ApplyXsSeal()
        {
            XsApplyName = "Apply";
            RetEntity<XsSealEntity> sealRetEntity = GetSealModel();
            // Runs before the success check; when GetSealModel failed early, model may be only
            // partly filled.
            model.projectname = productXSEntity.name.Split('-')[1];
            model.typesOfPersonnel = orderEntity.rylx.Split('_')[1];
            if (sealRetEntity.code == "200")
            {
                retObjEntity = SealApplyHelper.Apply(sealRetEntity.data);
                if (retObjEntity.code == "200")
                {
                    // The response is Base64 text of GBK-encoded XML; the business id and the key
                    // SN are read from business/businessid and business/keysn.
                    string xmlData = Base64Helper.DecodeBase64("gbk", retObjEntity.data.ToString());
                    string businessid = SyreRen.Xml.XmlHelper.GetXmlNodeText(xmlData, "business/businessid");
                    model.businessid = businessid;
                    model.keysn = SyreRen.Xml.XmlHelper.GetXmlNodeText(xmlData, "business/keysn");
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = sealRetEntity.data.ywid;
                    ywEntity.xsXml = retObjEntity.data.ToString();
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = "02";
                    ywEntity.keyno = model.keysn;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "01";
                    // The record is stored with the raw response before the seal is written to the
                    // key.
                    retObjEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        retObjEntity = SealApplyHelper.Write(ywEntity.xsXml);
                        // Cleared after the write, so the later UpdaetYw does not send the XML
                        // again.
                        ywEntity.xsXml = "";
                        if (retObjEntity.code == "200")
                        {
                            ywEntity.status = "1";
                            // An invoice is attached only when the receivable amount is above
                            // zero.
                            if (decimal.Parse(sealRetEntity.data.receivables) > 0)
                            {
                                YwFpEntity fpEntity = new YwFpEntity();
                                fpEntity.businessid = businessid;
                                fpEntity.orderid = orderEntity.orderid;
                                fpEntity.ywId = ywEntity.ywid;
                                fpEntity.itemId = orderEntity.itemid;
                                fpEntity.productPackageId = orderEntity.packageid;
                                fpEntity.productPackagePriceId = productXSEntity.id;
                                //开票认证
                                if (orderEntity.needfp == "1")
                                {
                                    // With needfp "1" the buyer's invoice details are used;
                                    // otherwise the customer's name and id number stand in, and
                                    // the email falls back to a fixed default.
                                    fpEntity.gmfNssbh = orderEntity.gmfNssbh;
                                    fpEntity.gmfMc = orderEntity.gmfMc;
                                    fpEntity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                    fpEntity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                    fpEntity.gmfDzyx = orderEntity.gmfDzyx;
                                }
                                else
                                {
                                    fpEntity.gmfNssbh = orderEntity.cuszjhm;
                                    fpEntity.gmfMc = orderEntity.cusname;
                                    fpEntity.gmfDzdh = "";
                                    fpEntity.gmfYhzh = "";
                                    fpEntity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                                }
                                fpEntity.fpstate = "0";
                                fpEntity.ywstate = "4";

                                fpEntity.needfp = orderEntity.needfp;

                                fpEntity.fpType = "01";
                                fpEntity.jshj = sealRetEntity.data.receivables;
                                fpEntity.fpqqlsh = "XS" + ywEntity.ywid;
                                fpEntity.result = businessid;
                                // InvoiceFp receives the entity by ref and may change it before it
                                // is attached to the record.
                                SealApplyHelper.InvoiceFp(ref fpEntity);
                                ywEntity.fpinfo = fpEntity;
                            }
                            // The order is advanced only after the record update succeeds.
                            retObjEntity = YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                orderEntity.ybsl = "1";
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }

                        }
                    }
                }
            }
            else
            {
                retObjEntity.code = sealRetEntity.code;
                retObjEntity.msg = sealRetEntity.msg;
            }
        }

        /// <summary>
        /// Renewal counterpart of ApplyXsSeal, using whatever XsApplyName currently holds. Unlike
        /// the apply path, it always attaches an invoice, even at zero amount.
        /// </summary>
        private void DeferXsSeal()
        {
            RetEntity<XsSealEntity> retEntity = GetSealModel();
            if (retEntity.code == "200")
            {
                // A failed renewal call leaves its result in retObjEntity, and nothing further is
                // stored.
                retObjEntity = SealDeferHelper.Defer(retEntity.data);
                if (retObjEntity.code == "200")
                {
                    string xmlData = Base64Helper.DecodeBase64("gbk", retObjEntity.data.ToString());
                    string businessid = SyreRen.Xml.XmlHelper.GetXmlNodeText(xmlData, "business/businessid");
                    model.businessid = businessid;
                    model.keysn = SyreRen.Xml.XmlHelper.GetXmlNodeText(xmlData, "business/keysn");
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = retEntity.data.ywid;
                    ywEntity.xsXml = retObjEntity.data.ToString();
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = "02";
                    ywEntity.keyno = model.keysn;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "03";
                    retObjEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        // The renewal is written to the key by business id rather than by the
                        // stored XML.
                        retObjEntity = SealDeferHelper.Write(businessid);
                        ywEntity.xsXml = "";
                        if (retObjEntity.code == "200")
                        {
                            ywEntity.status = "1";
                            // Keeps later GetSealModel calls on the renewal branch.
                            XsApplyName = "Defer";
                            YwFpEntity fpEntity = new YwFpEntity();
                            fpEntity.businessid = businessid;
                            fpEntity.orderid = orderEntity.orderid;
                            fpEntity.ywId = ywEntity.ywid;
                            fpEntity.itemId = orderEntity.itemid;
                            fpEntity.productPackageId = orderEntity.packageid;
                            fpEntity.productPackagePriceId = productXSEntity.id;
                            if (orderEntity.needfp == "1")
                            {
                                fpEntity.gmfNssbh = orderEntity.gmfNssbh;
                                fpEntity.gmfMc = orderEntity.gmfMc;
                                fpEntity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                fpEntity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                fpEntity.gmfDzyx = orderEntity.gmfDzyx;
                            }
                            else
                            {
                                fpEntity.gmfNssbh = orderEntity.cuszjhm;
                                fpEntity.gmfMc = orderEntity.cusname;
                                fpEntity.gmfDzdh = "";
                                fpEntity.gmfYhzh = "";
                                fpEntity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                            }
                            fpEntity.fpstate = "0";
                            fpEntity.ywstate = "4";

                            fpEntity.needfp = orderEntity.needfp;

                            fpEntity.fpType = "01";
                            // The invoice total is the receivable amount taken from the first
                            // price entry in GetSealModel.
                            fpEntity.jshj = retEntity.data.receivables;
                            fpEntity.fpqqlsh = "XS" + ywEntity.ywid;
                            fpEntity.result = businessid;
                            SealDeferHelper.InvoiceFp(ref fpEntity);
                            ywEntity.fpinfo = fpEntity;
                            retObjEntity = YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                orderEntity.ybsl = "1";
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                        }
                    }
                }
            }
            else
            {
                retObjEntity.code = retEntity.code;
                retObjEntity.msg = retEntity.msg;
            }
        }

        /// <summary>
        /// Copies the application form template from the doc folder to a path the user picks; the
        /// template is the "单位" form for custype "01" and the "个人" form otherwise. Any exception is
        /// shown in a message box.
        /// </summary>
        public void DownSqd()
        {
            try
            {
                string docName = "";
                if (orderEntity.custype == "01")
                {
                    docName = "业务申请单(单位).docx";
                }
                else
                {
                    docName = "业务申请单(个人).docx";
                }
                // The suggested file name is the template name, and the filter accepts any file.
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = docName;
                saveFileDialog.Filter = "doc|*.*";
                saveFileDialog.ShowDialog();
                string filename = saveFileDialog.FileName;
                // The source path is built from the application's startup directory.
                string sourceDocName = Application.StartupPath + "\\doc\\" + docName;
                File.Copy(sourceDocName, filename, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Lets the page open a link in the default browser through BrowserHelper.
        /// </summary>
        public void OpenUrl(string url)
        {
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }

        /// <summary>
        /// Every close, including the ones on error paths, sets DialogResult to OK.
        /// </summary>
        private void DeferForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A caller that shows this form as a dialog therefore cannot tell success from failure
            // by this result alone.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Fetches transfer details for the payment accounts in the background; the second delegate
        /// closes the page layer and then shows the details or a warning.
        /// </summary>
        public void GetTransferPay()
        {
            BackWorkHelper.Run(() =>
            {
                retTransferPayEntity = PaymentAccountApi.GetTransferPayInfo(retPaymentAccountListEntity.data,Program.configEntity.Access_Token);
            }, () =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                if (retTransferPayEntity.code == "200")
                {
                    // Reuses AddOrder's error text, so a failed order blocks showing the transfer
                    // details.
                    if (!string.IsNullOrEmpty(msg_errorName))
                    {
                        FormHelper.ShowWarning(msg_errorName);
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
            }, (Exception ex) =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "对公信息");
            });
        }

        /// <summary>
        /// Results of DeferCert's CSR, product list, download and install steps, kept as fields so
        /// the second delegate can check them.
        /// </summary>
        RetEntity<string> retCsrEntity = new RetEntity<string>();
        RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();
        RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
        RetEntity<string> retInstallCertEntity = new RetEntity<string>();

        /// <summary>
        /// Client manager code from GetKhjl; AddOrder copies it into the order and sends an empty
        /// string if it was never set.
        /// </summary>
        string userCode = "";
        /// <summary>
        /// Looks up the client manager code for the phone number the page supplies; the local
        /// result is captured by both delegates, and success moves the page on a step.
        /// </summary>
        public void GetKhjl(string tel)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            BackWorkHelper.Run(() =>
            {
                retEntity = OrderApi.GetKhjlUserCode(tel, Program.configEntity.Access_Token);
            }, () =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                if (retEntity.code == "200")
                {
                    userCode = retEntity.data.ToString();
                    webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "客户经理");
                }
             }, (Exception ex) =>
             {
                 webBrowser1.Document.InvokeScript("closeLayer");
                 FormHelper.ShowWarning(ex.Message, "客户经理");
             });

        }

        /// <summary>
        /// Turns the seals read from the key into order files and records the first seal's project
        /// and expiry. Without seals it only clears the shared file list.
        /// </summary>
        private void SetKGSeal(OrderEntity entity)
        {
            //先做最简单的金格签章工具逻辑
            lisOrderFiles.Clear();
            // lisOrderFiles is shared with AddOrder and SetSeal; clearing it also empties any
            // order that still refers to this same list.
            if (sealList != null && sealList.seallist.Count > 0)
            {
                // The project name and the seal date come from the first seal only.
                entity.oldprojectname = sealList.seallist[0].projectcode[0];
                entity.oldsealdate = sealList.seallist[0].validend;
                // Dictionary of order file types, fetched once and logged; each seal's file type
                // is looked up in it.
                List<DicEntity> lisDic1 = DicApi.GetDicListByType("pelbevo_orderfile_type", Program.configEntity.Access_Token).data.ToList();
                LogHelper.WriteLog("lisDic", JsonConvert.SerializeObject(lisDic1));
                foreach (SealItemModel sealEntity in sealList.seallist)
                {
                    MitaVo.OrderFileEntity orderFileEntity = new MitaVo.OrderFileEntity();
                    orderFileEntity.base64 = "1";
                    orderFileEntity.filePath = sealEntity.sealpic;
                    string sealname = sealEntity.sealname;
                    //去掉类型名称
                    if (sealname.Contains("-"))
                    {
                        // Keeps the part after the first '-': "1-X" gives "X".
                        sealname = sealname.Split('-')[1];
                    }
                    LogHelper.WriteLog("sealname", sealname);
                    // Takes the first dictionary entry whose label contains the name and whose
                    // value starts with "2"; First() throws InvalidOperationException when no
                    // entry matches.
                    string dictValue = lisDic1.Where(u => u.DictLabel.Contains(sealname) && u.DictValue.StartsWith("2")).First().DictValue;
                    orderFileEntity.fileType = dictValue;
                    orderFileEntity.fileName = sealname;
                    lisOrderFiles.Add(orderFileEntity);
                }
                entity.orderFiles = lisOrderFiles;
            }
        }

        /// <summary>
        /// Fills the order files from the seal info table. The project name and key number are read
        /// from retSealEntity.data, which SetKeyInfo also passes in as xs_API_SealInfo.
        /// </summary>
        private void SetSeal(XS_API_SealInfo xs_API_SealInfo, OrderEntity entity)
        {

            // Reuses the shared list, so earlier contents from SetKGSeal are removed.
            lisOrderFiles.Clear();

            entity.oldprojectname = retSealEntity.data.projectname;
            entity.oldkeyno = retSealEntity.data.serial;

            if (xs_API_SealInfo != null && xs_API_SealInfo.sealinfo != null)

            {
                //获取过期时间,
                DataTable dt = xs_API_SealInfo.sealinfo;
                // The seal date comes from the first row's sealtime.
                if (dt.Rows.Count > 0)
                {
                    entity.oldsealdate = dt.Rows[0]["sealtime"].ToString();
                }
                foreach (DataRow dr in dt.Rows)
                {
                    MitaVo.OrderFileEntity orderFileEntity = new MitaVo.OrderFileEntity();
                    orderFileEntity.base64 = "1";
                    orderFileEntity.filePath = dr["sealdata"].ToString();
                    string filetypename = dr["sealname"].ToString();
                    // Each sealname "type-name" maps to fileType "2"+type and fileName name.
                    // Example: "3-X" gives "23" and "X"; a name without '-' throws.
                    orderFileEntity.fileType = "2" + filetypename.Split('-')[0];
                    orderFileEntity.fileName = filetypename.Split('-')[1];
                    lisOrderFiles.Add(orderFileEntity);
                }

            }

            // Set even when there were no rows, so the order then gets an empty list.
            entity.orderFiles = lisOrderFiles;
        }
    }
}
