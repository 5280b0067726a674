/*
 * Drives a certificate reissue wizard whose pages live in an embedded HTML view. The page calls
 * the public methods through ObjectForScripting, and the form answers by invoking page functions
 * such as setKeyInfo, activeStep and showImg. The order being built is kept in the shared
 * orderEntity field, with uploaded images in htFile and server replies in the ret* fields. The
 * usual sequence is GetKeyInfo (read the key, or fall back to manual entry), then SaveKeyInfo or
 * GetKhjl, SaveJbr, GetPackageList and SaveCp. SaveCp submits the order on a background worker,
 * after which IsPay and ReQrCode use the order id returned by the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using MitaVo;
using ElvaRio;
using SyreRen.BrabeNix;
using SyreRen.Form;
using SyreRen.USB;
using SyreRen.Cert;
using SyreRen.File;
using SyreRen.Common;
using SyreRen.Log;

namespace PriraVio.Ywbl
{
    [ComVisible(true)]
    public partial class BBCertSqForm : Form
    {
        /// <summary>
        /// Supplies cusType and trafficType to the order. Several methods overwrite them:
        /// SetKeyInfo, SaveKeyInfo and GetKhjl set cusType, and GetPackageList can force
        /// trafficType to "43".
        /// </summary>
        private StepEntity stepEntity;
        private ProductEntity productCFCAEntity;
        private ProductEntity productXSEntity;
        /// <summary>
        /// JSON array of the codes passed in as listError. InstallFileList deserializes it and
        /// matches each entry against a plugin's test field.
        /// </summary>
        public string LisCodes { get; set; }
        public string TestCodes { get; set; }
        UserEntity userEntity = new UserEntity();
        RetEntity<CertificateModel> retCertEntity = new RetEntity<CertificateModel>();
        RetEntity<XS_API_SealInfo> retSealEntity = new RetEntity<XS_API_SealInfo>();
        RetEntity<string> retSealDeferEntity = new RetEntity<string>();
        RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();
        RetEntity<List<CFCAEntity>> retQueryCertEntity = new RetEntity<List<CFCAEntity>>();
        RetEntity<IList<PackageEntity>> retPackageListEntity = new RetEntity<IList<PackageEntity>>();
        bool isCert = true, isSeal = true;
        public string BgName { get; set; } = "-证书补发";
        RetEntity<List<ZhushouNewPlugEntity>> retNewPlugEntity = new RetEntity<List<ZhushouNewPlugEntity>>();
        List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();
        /// <summary>
        /// Maps an upload code to the chosen image path, written with forward slashes. Picking an
        /// image again for the same code replaces the path. SaveCp requires code "01", and the
        /// whole table is handed to Expand.CheckJbr and Expand.GetOrderFile.
        /// </summary>
        Hashtable htFile = new Hashtable();
        /// <summary>
        /// The order being accumulated across wizard steps. SetKeyInfo, SetKeyInfo2, SaveKeyInfo
        /// and GetKhjl replace it outright, and after a successful AddOrder it becomes the server's
        /// returned record, which carries the orderid.
        /// </summary>
        private OrderEntity orderEntity = new OrderEntity();
        /// <summary>
        /// Download and install cache for plugins. Files are named id(version) plus the extension
        /// of the download URL.
        /// </summary>
        string tmpDir = Application.StartupPath + "/chajian/";
        string itemid = "9", packageId = "2002";
        RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
        /// <summary>
        /// Written by AddOrder on the background worker and read by SaveCp's completion callback.
        /// Any non-empty value means the order was not created.
        /// </summary>
        string msg_errorName = "";
        RetEntity<string> retCsrEntity = new RetEntity<string>();
        RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();
        RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
        RetEntity<string> retInstallCertEntity = new RetEntity<string>();
        RetEntity<object> retObjCertEntity = new RetEntity<object>();
        RetEntity<object> retObjEntity = new RetEntity<object>();
        public string AppTitle
        {
            get
            {
                return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
            }
        }
        private string CFCAApplyName = "ApplyAndDownload";
        /// <summary>
        /// Public properties are readable by the page script through ObjectForScripting.
        /// PackageListStr is filled just before getPackageList is invoked, so that script can read
        /// it.
        /// </summary>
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
        /// userCode is filled by GetKhjl and copied into the order by AddOrder. It stays empty if
        /// that step never succeeds.
        /// </summary>
        private string serialNo = "", userCode = "";
        /// <summary>
        /// ObjectForScripting is set to this form, which is ComVisible, so the page can reach its
        /// public methods. The plugin list loaded here is later searched by InstallFile and
        /// DownFile.
        /// </summary>
        public BBCertSqForm(StepEntity _stepEntity, List<string> listError, List<string> lisTest)
        {
            InitializeComponent();
            stepEntity = _stepEntity;
            userEntity = Program.configEntity.userEntity;
            UserStr = JsonConvert.SerializeObject(userEntity);
            LisCodes = JsonConvert.SerializeObject(listError);
            TestCodes = JsonConvert.SerializeObject(lisTest);
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/bfcertsq.html");
            webBrowser1.ObjectForScripting = this;
            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;
            retNewPlugEntity = CacheApi.ZhushouNewPlugList();
            ShowInTaskbar = true;
            Text = "证书补发";
        }
        public void GetKeyInfo()
        {

            // The code is set to "200" locally, so the only condition that decides between the
            // read-from-key path and the manual-entry path is whether a matching certificate
            // exists.
            retCertEntity.code = "200";
            // Takes the first cached certificate whose UserAge equals the filter literal. When
            // none matches, SetKeyInfo2 runs instead.
            retCertEntity.data = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();
            if (retCertEntity.data != null)
            {
                // The first delegate runs the remote lookups and stores their results in fields.
                // The second delegate reads those fields to decide what the page shows, and the
                // third receives any exception.
                BackWorkHelper.Run(() =>
                {
                    if (retCertEntity.code == "200" && retCertEntity.data != null)
                    {
                        retQueryCertEntity = CFCAApi.QueryCert(new CFCAEntity() { SerialNo = retCertEntity.data.SerialNumber });
                        retItemEntity = ItemApi.GetZSItemBySerialNumber(Program.configEntity.APP_ID, retCertEntity.data.SerialNumber, Program.configEntity.Access_Token);
                        // Seal information is fetched only when the item lookup returns "200" or
                        // "505". The deferral seal lookup runs only if the seal fetch itself
                        // returned "200".
                        if (retItemEntity.code == "200" || retItemEntity.code == "505")
                        {
                            retSealEntity = SealApplyHelper.GetSealInfos();
                            if (retSealEntity.code == "200")
                            {
                                retSealDeferEntity = SealDeferHelper.GetSealInfos_JSGGZY();
                            }
                        }
                    }
                }, () =>
                {
                    if (retCertEntity.code != "200")
                    {
                        FormHelper.ShowWarning(retCertEntity.msg, "证书获取");
                        Close(); return;
                    }
                    else
                    {
                        if (retItemEntity.code == "200" || retItemEntity.code == "505")
                        {
                            // A "505" item result still ends the wizard: a warning is shown and
                            // the form closes before SetKeyInfo runs.
                            if (retItemEntity.code == "505")
                            {
                                FormHelper.ShowWarning((retItemEntity.msg + "，请联系客服QQ：4000123456!"), "项目获取");
                                Close(); return;
                            }
                            SetKeyInfo();
                        }
                        else
                        {
                            FormHelper.ShowWarning(retItemEntity.msg, "证书项目获取");
                            Close();
                        }
                    }
                }, (ex) =>
                {
                    FormHelper.ShowWarning(ex.Message, "锁内信息获取");
                    Close();
                });
            }
            else
            {
                SetKeyInfo2();
            }
        }
        /// <summary>
        /// Manual-entry path with no signing certificate. The item is taken from the cached item
        /// list with id "9", and the customer fields are blanked for the page to fill in.
        /// </summary>
        private void SetKeyInfo2()
        {
            retItemEntity.code = "200";
            retItemEntity.data = CacheApi.ZhushouItemCacheList().data.Where(u => u.id == "9").FirstOrDefault();
            OrderEntity entity = new OrderEntity();

            stepEntity.cusType = "";
            entity.custype = stepEntity.cusType;
            entity.cusname = "";
            entity.oldcusname = "";
            entity.cuszjhm = "";
            entity.oldcetno = "";
            entity.itemName = "";
            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data, entity);
            }
            // The old key number is resolved by fallback: the seal serial set by SetSeal, then the
            // two KeyHelper reads, then OneCertHelper. The first non-empty value wins.
            if (string.IsNullOrEmpty(entity.oldkeyno))
            {
                entity.oldkeyno = KeyHelper.GetKeyNoByOcxToChen().data;
            }
            if (string.IsNullOrEmpty(entity.oldkeyno))
            {
                entity.oldkeyno = KeyHelper.GetKeyNoByHD_GetDevID().data;
            }
            if (string.IsNullOrEmpty(entity.oldkeyno))
            {
                entity.oldkeyno = OneCertHelper.GetSMKeyNo(false);
            }
            orderEntity = entity;
            string str = JsonConvert.SerializeObject(entity);
            webBrowser1.Document.InvokeScript("setKeyInfo2", new object[] { str });
        }

        /// <summary>
        /// Checks cusname, cuszjhm and custype in that order and warns about the first missing one
        /// only. On success the whole entity from the page replaces orderEntity and the wizard
        /// advances one step.
        /// </summary>
        public void SaveKeyInfo(string str)
        {
            OrderEntity entity = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (string.IsNullOrEmpty(entity.cusname))
            {
                FormHelper.ShowWarning("请输入用户名称！", "检测");
            }
            else if (string.IsNullOrEmpty(entity.cuszjhm))
            {
                FormHelper.ShowWarning("请输入证件号码！", "检测");
            }
            else if (string.IsNullOrEmpty(entity.custype))
            {
                FormHelper.ShowWarning("请输入用户类型！", "检测");
            }
            else
            {
                orderEntity = entity;
                stepEntity.cusType = entity.custype;
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }

        /// <summary>
        /// Fills the order from the certificate and item found by GetKeyInfo. orderEntity and
        /// entity are the same object, so the oldkeyno fallbacks written through orderEntity appear
        /// in the JSON serialized from entity.
        /// </summary>
        private void SetKeyInfo()
        {
            OrderEntity entity = new OrderEntity();

            stepEntity.cusType = retCertEntity.data.CusType;
            entity.custype = stepEntity.cusType;
            entity.cusname = retCertEntity.data.CusName;
            entity.oldcusname = retCertEntity.data.CusName;
            entity.cuszjhm = retCertEntity.data.Zjhm;
            entity.olddate = retCertEntity.data.NotAfterSystemTime;
            entity.oldcetno = retCertEntity.data.SerialNumber;
            entity.itemName = retItemEntity.data.name;
            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data, entity);
            }
            orderEntity = entity;
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                // Fallback order for the key number: the seal serial from SetSeal, then the first
                // cached certificate's DeviceSN, then the two KeyHelper reads.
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
            string str = JsonConvert.SerializeObject(entity);
            webBrowser1.Document.InvokeScript("setKeyInfo", new object[] { str });
        }

        /// <summary>
        /// Rebuilds the shared lisOrderFiles from the seal table and attaches it to the entity. The
        /// project name and key serial are read from retSealEntity.data, and the seal date comes
        /// from the first row.
        /// </summary>
        private void SetSeal(XS_API_SealInfo xs_API_SealInfo, OrderEntity entity)
        {
            lisOrderFiles.Clear();
            //添加所有印章
            entity.oldprojectname = retSealEntity.data.projectname;
            entity.oldkeyno = retSealEntity.data.serial;
            if (xs_API_SealInfo != null && xs_API_SealInfo.sealinfo != null)
            {
                DataTable sealinfo = xs_API_SealInfo.sealinfo;
                if (sealinfo.Rows.Count > 0)
                {
                    entity.oldsealdate = sealinfo.Rows[0]["sealtime"].ToString();
                }
                foreach (DataRow dr in sealinfo.Rows)
                {
                    OrderFileEntity fileEntity = new OrderFileEntity();

                    // Each seal row becomes a file entry whose filePath holds the sealdata text.
                    // The sealname is split on '-', so a name such as "A-B" yields fileType "2A"
                    // and fileName "B"; the name must contain a '-' for index 1 to exist.
                    fileEntity.base64 = "1";
                    fileEntity.filePath = dr["sealdata"].ToString();
                    string sealnamestr = dr["sealname"].ToString();
                    fileEntity.fileType = "2" + sealnamestr.Split('-')[0];
                    fileEntity.fileName = sealnamestr.Split('-')[1];
                    lisOrderFiles.Add(fileEntity);
                }
            }
            entity.orderFiles = lisOrderFiles;
        }
        /// <summary>
        /// Lets the user pick an image for the upload slot code and reports it to the page element
        /// id. On cancel, showImg still runs with the empty result so the page can react.
        /// </summary>
        public void ChooseImg(string code, string id, string title, int width)
        {
            string outpath = FileHelper.SelectImg(title, width);
            if (!string.IsNullOrEmpty(outpath))
            {
                outpath = outpath.Replace("\\", "/");
                if (!htFile.ContainsKey(code))
                {
                    htFile.Add(code, outpath);
                }
                else
                {
                    htFile[code] = outpath;
                }
                // For code "05", card details are read from the image and shown only when a name
                // was found.
                if (code == "05")
                {
                    string name = "",
                                zjhm;
                    Expand.GetCardInfo(outpath, out name, out zjhm);
                    if (!string.IsNullOrEmpty(name))
                    {
                        webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, zjhm });
                    }
                }
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, outpath });
            }
            else
            {
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, outpath });
            }
        }

        /// <summary>
        /// Only the agent's card number, email and name come from the page. Expand.CheckJbr decides
        /// whether they, the logged-in user and the uploaded images are acceptable. When the check
        /// fails, the order is left unchanged and the step does not advance.
        /// </summary>
        public void SaveJbr(string str)
        {
            OrderEntity entity = JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity user = new UserEntity();

            user.CardID = entity.jbrCardNo;
            user.Email = entity.jbrEmail;
            user.UserName = entity.jbrName;
            if (Expand.CheckJbr(user, userEntity, htFile))
            {
                orderEntity.userid = Program.configEntity.UserID;
                orderEntity.createUserId = Program.configEntity.UserID;
                orderEntity.jbrCardNo = entity.jbrCardNo;
                orderEntity.jbrEmail = entity.jbrEmail;
                orderEntity.jbrName = entity.jbrName;
                orderEntity.jbrTelphone = userEntity.Phonenumber;
                // The document type code depends only on whether cusType is "01".
                orderEntity.cuszjlx = stepEntity.cusType == "01" ? "38_N" : "34_0";
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }
        /// <summary>
        /// Asks the server for the package matching this order and requires exactly one match. Zero
        /// or several matches warn the user and close the form.
        /// </summary>
        public void GetPackageList()
        {
            string imgSearch;
            string trustType = "";
            string projectname = orderEntity.oldprojectname;
            // For traffic type "42" the certificate is not read. Other types read
            // retCertEntity.data when present; it is null on the manual-entry path.
            if (Equals(stepEntity.trafficType, "42"))
            {
                // imgSearch is "02" for traffic type "42". Otherwise it is "01", widened to
                // "01,02" when an old seal project name is known, and trustType comes from the
                // certificate.
                imgSearch = "02";
            }
            else
            {
                imgSearch = "01";
                trustType = retCertEntity.data?.CertType ?? "";
                if (!string.IsNullOrEmpty(projectname))
                {
                    imgSearch = "01,02";
                }
            }
            // If the project name contains none of the comma-separated BGWords, it is replaced by
            // BGProject and trafficType becomes "43". For example, with BGWords "a,b", the name
            // "xa" is kept, while "xc" is replaced. The changed trafficType stays in stepEntity
            // and later becomes the order type in SaveCp.
            if (!string.IsNullOrEmpty(projectname))
            {
                bool ischeck = true;
                foreach (var word in Program.configEntity.BGWords.Split(','))
                {
                    if (projectname.IndexOf(word) > -1)
                    {
                        ischeck = false;
                        break;
                    }
                }
                if (ischeck)
                {
                    projectname = Program.configEntity.BGProject;
                    stepEntity.trafficType = "43";
                }
            }
            retPackageListEntity = PackageApi.GetPackageList(stepEntity.trafficType, stepEntity.cusType, retItemEntity.data.id, "1", Program.configEntity.Access_Token, imgSearch, trustType, projectname, "02");
            if (retPackageListEntity.code == "200")
            {
                if (retPackageListEntity.data.Count == 0)
                {
                    FormHelper.ShowWarning("未获取到对应的产品包，请联系客服QQ：4000123456！", "产品包获取");
                    Close();
                    return;
                }
                else if (retPackageListEntity.data.Count > 1)
                {
                    FormHelper.ShowWarning("获取到多个产品包，请联系客服QQ：4000123456！", "产品包获取");
                    Close();
                    return;
                }
                else
                {
                    PackageListStr = JsonConvert.SerializeObject(retPackageListEntity.data);
                    webBrowser1.Document.InvokeScript("getPackageList", new object[] { stepEntity.trafficType });
                    webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                }
            }
            else
            {
                FormHelper.ShowWarning(retPackageListEntity.msg, "产品包获取");
                Close(); return;
            }
        }
        public void CloseForm()
        {
            Close();
        }
        private void DeferForm_Shown(object sender, EventArgs e)
        {

        }

        public void InstallFileList()
        {
            List<string> lisTestName = JsonConvert.DeserializeObject<List<string>>(LisCodes);
            foreach (var id in lisTestName)
            {
                InstallFile(id);
            }
        }
        /// <summary>
        /// Locates the plugin whose test field equals id and looks for its cached installer. For
        /// example, id "7", version "1.2" and a download URL ending ".exe" give "7(1.2).exe". A
        /// file whose hash matches is installed silently; otherwise DownFile fetches it and calls
        /// back into this method.
        /// </summary>
        public void InstallFile(string id)
        {
            ZhushouNewPlugEntity newPlug = retNewPlugEntity.data.Where(u => u.test == id).FirstOrDefault();
            string ext = newPlug.downurl.Substring(newPlug.downurl.LastIndexOf("."));
            string file1 = tmpDir + newPlug.id + "(" + newPlug.version + ")" + ext;
            if (File.Exists(file1) && Expand.CheckFileHash(file1, newPlug.fileHash))
            {
                ProcessHelper.SilentInstall(file1, newPlug.command, true, false);
                webBrowser1.Document.InvokeScript("showNormalInfo", new object[] { id });
            }
            else
            {
                DownFile("", newPlug.id);
            }
        }

        /// <summary>
        /// The url argument is replaced by the plugin's own downurl. The file is written to a
        /// ".tmp" name first, such as "7(1.2).tmp.exe", and only a hash-verified copy is moved to
        /// the final name and installed. On a hash mismatch the temporary file is deleted, a
        /// warning is shown and no retry is made.
        /// </summary>
        public void DownFile(string url, string id)
        {
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            ZhushouNewPlugEntity zhushouPlugEntity = retNewPlugEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = zhushouPlugEntity.downurl;
            string ext = url.Substring(url.LastIndexOf("."));
            string tmpfile = tmpDir + zhushouPlugEntity.id + "(" + zhushouPlugEntity.version + ").tmp" + ext;
            string savefile = tmpDir + zhushouPlugEntity.id + "(" + zhushouPlugEntity.version + ")" + ext;
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (sender, e) =>
            {
            };
            client.DownloadFileCompleted += (sender, e) =>
            {
                if (Expand.CheckFileHash(tmpfile, zhushouPlugEntity.fileHash))
                {
                    System.IO.File.Copy(tmpfile, savefile, true);
                    System.IO.File.Delete(tmpfile);
                    InstallFile(zhushouPlugEntity.test);
                }
                else
                {
                    System.IO.File.Delete(tmpfile);
                    FormHelper.ShowWarning("驱动下载失败！", "驱动下载");
                }
            };
            client.DownloadFileAsync(new Uri(url), tmpfile);
        }
        /// <summary>
        /// Finishes the order fields and submits the order. Without an image under code "01", the
        /// user is warned and nothing is sent. The try block only covers the synchronous part;
        /// failures during submission reach the third delegate instead.
        /// </summary>
        public void SaveCp(string str)
        {
            try
            {
                OrderEntity entity = JsonConvert.DeserializeObject<OrderEntity>(str);
                if (!htFile.ContainsKey("01"))
                {
                    FormHelper.ShowWarning("请上传申请单！", "申请单");
                    return;
                }
                orderEntity.packageid = packageId;
                orderEntity.bz = entity.bz;
                orderEntity.num = "1";
                orderEntity.jine = "0";
                orderEntity.year = "1";
                // jine is set to "0" just above, so this comparison is false with these values and
                // the else branch builds and submits the order.
                if (decimal.Parse(orderEntity.jine) > 0)
                {
                    webBrowser1.Document.InvokeScript("getFpInfo", new object[] { orderEntity.custype });
                    webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                }
                else
                {
                    orderEntity.sendLx = entity.sendLx;
                    orderEntity.sendTel = entity.sendTel;
                    orderEntity.sendName = entity.sendName;
                    // The delivery address is copied only when the page's sendLx is "1"; sendLx
                    // itself is then set to "2" further down.
                    if (orderEntity.sendLx == "1")
                    {
                        orderEntity.sendAddres = entity.sendAddres;
                    }
                    orderEntity.ordertype = stepEntity.trafficType;
                    orderEntity.orderCom = stepEntity.orderSource;
                    orderEntity.payType = "01";
                    orderEntity.itemid = retItemEntity.data.id;
                    orderEntity.oldkeylength = "2048";
                    orderEntity.ishs = "2";
                    orderEntity.sendLx = "2";
                    orderEntity.needfp = "2";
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
                    orderEntity.status = "4";
                    if (string.IsNullOrEmpty(orderEntity.olddate))
                    {
                        orderEntity.olddate = null;
                    }
                    // AddOrder runs on the background worker. The completion callback either shows
                    // msg_errorName or sends the page the item's xwUrl joined to FileUrl.
                    BackWorkHelper.Run(AddOrder, () =>
                    {
                        if (!string.IsNullOrEmpty(msg_errorName))
                        {
                            FormHelper.ShowWarning(msg_errorName);
                        }
                        else
                        {
                            string kfurl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                            webBrowser1.Document.InvokeScript("showKfInfo", new object[] { kfurl });
                        }
                    }, (ex) =>
                    {
                        FormHelper.ShowWarning(ex.Message, "生成订单");
                    });
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                FormHelper.ShowWarning(ex.Message, "异常");
            }
        }

        /// <summary>
        /// Builds the file list first. Because msg_errorName is an out argument, it is overwritten
        /// on each call, and a non-empty value stops the order before the server is contacted. On
        /// success, orderEntity is replaced by the server's copy, which carries the orderid used by
        /// IsPay and ReQrCode.
        /// </summary>
        private void AddOrder()
        {
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, retSealEntity, out msg_errorName);
            if (!string.IsNullOrEmpty(msg_errorName))
            {
                return;
            }
            orderEntity.orderFiles = lisOrderFiles;
            orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            orderEntity.userCode = userCode;
            Expand.EditUser(userEntity, orderEntity);
            retOrderEntity = OrderApi.AddOrder(orderEntity, Program.configEntity.Access_Token);
            if (retOrderEntity.code != "200")
            {
                msg_errorName = "生成订单失败！-生成订单";
                return;
            }
            else
            {
                orderEntity = retOrderEntity.data;
            }
        }
        /// <summary>
        /// Checks the payment state of the created order. A data value of "4" sends payBack with
        /// the item's xwUrl joined to FileUrl. Any other value on a "200" reply does nothing, and
        /// errors also call the page's clearDingshi.
        /// </summary>
        public void IsPay()
        {
            try
            {
                RetEntity<object> retEntity = OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (retEntity.code == "200")
                {
                    if (retEntity.data.ToString() == "4")
                    {
                        string knowurl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("payBack", new object[] { knowurl });
                        return;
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
        /// Builds a code URL from the order id and the item's payType. Nothing is sent to the page
        /// when the result is empty.
        /// </summary>
        public void ReQrCode()
        {
            string url = Expand.CreateBar(orderEntity.orderid, retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(url))
            {
                webBrowser1.Document.InvokeScript("showQrCode", new object[] { url });
            }
        }

        private void ApplyCert()
        {

        }

        /// <summary>
        /// Copies a bundled application form template, chosen by whether custype is "01", from the
        /// startup doc folder to a path the user picks, overwriting any existing file. Cancelling
        /// the dialog copies nothing, and errors are shown in a message box.
        /// </summary>
        public void DownSqd()
        {
            try
            {
                string fileName = (orderEntity.custype == "01" ?
               "业务申请单(单位).docx" : "业务申请单(个人).docx");

                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.FileName = fileName;
                fileDialog.Filter = "doc|*.*";
                if (fileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string path = fileDialog.FileName;
                string path2 = Application.StartupPath + "\\doc\\" + fileName;
                File.Copy(path2, path, true);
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
        /// Every close, including the error closes in the wizard steps, leaves the form with
        /// DialogResult OK.
        /// </summary>
        private void BgSqForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Runs the same three checks as SaveKeyInfo and commits orderEntity and cusType before the
        /// lookup, so they are kept even if the lookup fails. The tel lookup runs on the background
        /// worker, and closeLayer is invoked on both success and error. Only a "200" reply stores
        /// userCode and advances the step.
        /// </summary>
        public void GetKhjl(string tel, string str)
        {
            OrderEntity entity = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (string.IsNullOrEmpty(entity.cusname))
            {
                FormHelper.ShowWarning("请输入用户名称！", "检测");
                return;
            }
            else if (string.IsNullOrEmpty(entity.cuszjhm))
            {
                FormHelper.ShowWarning("请输入证件号码！", "检测");
                return;
            }
            else if (string.IsNullOrEmpty(entity.custype))
            {
                FormHelper.ShowWarning("请输入用户类型！", "检测");
                return;
            }
            orderEntity = entity;
            stepEntity.cusType = entity.custype;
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
            }, (ex) =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "客户经理");
            });
        }
    }
}
