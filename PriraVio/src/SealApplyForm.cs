/*
 * Hosts an embedded HTML page in a borderless form and passes itself to the page as
 * ObjectForScripting, so the page's script drives an order flow by calling the public members, and
 * the form answers by invoking page functions such as setKeyInfo, activeStep and showQrCode.
 * GetKeyInfo reads the signing certificate from config and, in the background, fetches the
 * certificate query, item, payment accounts and seals on the key, then fills a fresh order from
 * them. The page then calls SaveJbr (which runs GetPackageList), SaveCp or SaveFp, and
 * CreateOrder, and each one adds to the shared orderEntity; AddOrder posts it and replaces it with
 * the server's copy. DeferCert then builds a CSR, downloads and installs a certificate, and
 * records the business step. Most fields keep the last result of one API call, and later steps
 * read them without checking again, so the page must call these methods in this order.
 */
using ElvaRio;
using AlriRo;
using MitaVo;
using SyreRen.Form;
using SyreRen.CFCA;
using SyreRen.Common;
using SyreRen.File;
using SyreRen.Log;
using SyreRen.BrabeNix;
using SyreRen.USB;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace PriraVio.Ywbl
{
    /// <summary>
    /// 签章申请
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class SealApplyForm : Form
    {
        /// <summary>
        /// 步骤类型
        /// </summary>
        private StepEntity stepEntity;
        /// <summary>
        /// JSON array of the listError strings given to the constructor; InstallFileList reads it
        /// back and installs each plugin whose test field matches an entry.
        /// </summary>
        public string LisCodes { get; set; }

        /// <summary>
        /// 用户信息
        /// </summary>
        private UserEntity userEntity = new UserEntity();

        /// <summary>
        /// 证书
        /// </summary>
        private RetEntity<CertificateModel> retCertEntity = new RetEntity<CertificateModel>();

        /// <summary>
        /// 签章信息-新线接口
        /// </summary>
        private RetEntity<XS_API_SealInfo> retSealEntity = new RetEntity<XS_API_SealInfo>();
        /// <summary>
        /// 签章信息-新线接口
        /// </summary>
        private RetEntity<string> retSealDeferEntity = new RetEntity<string>();


        /// <summary>
        /// 子项目信息
        /// </summary>
        private RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();

        /// <summary>
        /// 网证通证书串号查询
        /// </summary>
        private RetEntity<List<CFCAEntity>> retQueryCertEntity = new RetEntity<List<CFCAEntity>>();

        /// <summary>
        /// 产品包集合
        /// </summary>
        private RetEntity<IList<PackageEntity>> retPackageListEntity = new RetEntity<IList<PackageEntity>>();

        /// <summary>
        /// 产品集合
        /// </summary>
        private RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();

        /// <summary>
        /// 产品CFCA
        /// </summary>
        private ProductEntity productCFCAEntity;

        /// <summary>
        /// 产品Xs
        /// </summary>
        private ProductEntity productXSEntity;

        /// <summary>
        /// Holds the seal entity that GetSealModel builds; it is replaced on each call.
        /// </summary>
        private XsSealEntity model;

        /// <summary>
        /// GetKeyInfo sets isCert to false once the certificate's expiry is more than three months
        /// away.
        /// </summary>
        private bool isCert = true;
        /// <summary>
        /// GetKeyInfo sets isSeal to false after SetKeyInfo has sent the key information to the
        /// page.
        /// </summary>
        private bool isSeal = true;

        /// <summary>
        /// Loaded once in the constructor; InstallFile looks entries up by test and DownFile by id,
        /// and both use downurl, version and fileHash to build and check the local file.
        /// </summary>
        private RetEntity<List<ZhushouNewPlugEntity>> retNewPlugEntity = new RetEntity<List<ZhushouNewPlugEntity>>();

        /// <summary>
        /// 印章
        /// </summary>
        SealListModel sealList = new SealListModel();

        /// <summary>
        /// GetKeyInfo uses this helper to check whether seal data exists on the key and, if it
        /// does, to read it into sealList.
        /// </summary>
        private SealToolHelper sealToolHelper = new SealToolHelper("");


        /// <summary>
        /// 支付账户
        /// </summary>
        public string PaymentAccountListStr { get; set; } = "";
        /// <summary>
        /// Filled in GetKeyInfo for the item. SaveCp accepts only one or two accounts. CreateOrder
        /// and GetTransferPay pick an account by whether accountType is "09".
        /// </summary>
        private RetEntity<List<PaymentAccountEntity>> retPaymentAccountListEntity = new RetEntity<List<PaymentAccountEntity>>();
        private RetEntity<TransferPayEntity> retTransferPayEntity = new RetEntity<TransferPayEntity>();

        /// <summary>
        /// Rebuilt by SetSeal or SetKGSeal from the seals already present, then replaced in
        /// AddOrder by the list that Expand.GetOrderFile builds from htFile.
        /// </summary>
        private List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();
        /// <summary>
        /// Maps an upload code to the forward-slash path of the image the user chose, and a second
        /// pick for the same code overwrites the first. SaveCp needs code "01", a "09" payment
        /// needs code "31", and the whole table goes to CheckJbr and GetOrderFile.
        /// </summary>
        private Hashtable htFile = new Hashtable();
        private OrderEntity orderEntity = new OrderEntity();
        /// <summary>
        /// Plugin downloads are saved here as id(version)ext, which is the name InstallFile checks
        /// for.
        /// </summary>
        private string tmpDir = Application.StartupPath + "/chajian/";
        private RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
        private RetEntity<string> retCsrEntity = new RetEntity<string>();
        private RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
        private RetEntity<string> retInstallCertEntity = new RetEntity<string>();
        private RetEntity<object> retObjCertEntity = new RetEntity<object>();
        private RetEntity<object> retObjEntity = new RetEntity<object>();
        /// <summary>
        /// ApplyCert sends this to the certificate API. After an install failure it is switched to
        /// "RenewAndDownload", so that a later attempt requests by serialNo; after a successful
        /// install it goes back to "ApplyAndDownload".
        /// </summary>
        private string CFCAApplyName = "ApplyAndDownload";
        /// <summary>
        /// Serial number of the most recently downloaded certificate; a renew request sends it.
        /// </summary>
        private string serialNo = "";
        private bool bSuccess = false;
        /// <summary>
        /// GetSealModel takes its new-application branch only when this equals "Apply"; with
        /// "Defer" it builds a renewal model with empty seal data.
        /// </summary>
        private string XsApplyName = "Defer";

        /// <summary>
        /// listError is stored as JSON for the page. The page URL is an absolute path under the
        /// application base directory, and ObjectForScripting must be this form so the page's
        /// script can call the public methods.
        /// </summary>
        public SealApplyForm(StepEntity _stepEntity, List<string> listError)
        {
            InitializeComponent();


            stepEntity = _stepEntity;
            userEntity = Program.configEntity.userEntity;
            UserStr = JsonConvert.SerializeObject(userEntity);
            LisCodes = JsonConvert.SerializeObject(listError);
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/bgsq2.html");
            webBrowser1.ObjectForScripting = this;

            // These defaults last only until SetKeyInfo replaces orderEntity with a new entity;
            // SaveCp, SaveFp and CreateOrder then set payType, ordertype and orderCom again.
            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;
            // The plugin list is loaded synchronously while the form is built, so InstallFile and
            // DownFile can look entries up straight away.
            retNewPlugEntity = CacheApi.ZhushouNewPlugList();
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        public void GetKeyInfo()
        {
            // Three lambdas are passed: the work that calls the APIs and stores results in fields,
            // a completion step that reads those fields to update the page, and an exception
            // handler that warns and closes the form.
            BackWorkHelper.Run
            (() =>
            {

                // The code is set to "200" by hand, so the check below always passes. If no
                // certificate has UserAge "签名", data is null and the SerialNumber access throws,
                // which sends control to the exception handler.
                retCertEntity.code = "200";
                retCertEntity.data = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();
                if (retCertEntity.code == "200")
                {
                    retQueryCertEntity = CFCAApi.QueryCert(new CFCAEntity() { SerialNo = retCertEntity.data.SerialNumber });//获取调取串号网证通串号
                    // The item is found from the certificate's serial number. Everything below,
                    // including payment accounts and seal reading, happens only when this call
                    // returns 200.
                    retItemEntity = ItemApi.GetZSItemBySerialNumber(Program.configEntity.APP_ID, retCertEntity.data.SerialNumber, Program.configEntity.Access_Token);
                    if (retItemEntity.code == "200")
                    {
                        ItemStr = JsonConvert.SerializeObject(retItemEntity.data);
                        retPaymentAccountListEntity = PaymentAccountApi.GetPaymentAccountList(retItemEntity.data.id, Program.configEntity.AppType, Program.configEntity.Access_Token);
                        if (retPaymentAccountListEntity.code == "200")
                        {
                            PaymentAccountListStr = JsonConvert.SerializeObject(retPaymentAccountListEntity.data);
                        }


                        // sealList is null when no seal data exists on the key. The completion
                        // step and SetKGSeal both check for null before reading it.
                        bool isExist = sealToolHelper.TORNEZA_IsExist("");
                        if (isExist)
                        {
                            sealList = sealToolHelper.TORNEZA_ReadSealsData("");//获取印章
                        }
                        else
                        {
                            sealList = null;
                        }
                    }
                }
            },
            () =>
            {
                if (retCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retCertEntity.msg, "证书获取");
                    Close();
                }
                else
                {
                    // For example, a certificate that expires in four months clears isCert, and
                    // one that expires in two months leaves it true.
                    if (DateTime.Parse(retCertEntity.data.NotAfterSystemTime) > DateTime.Now.AddMonths(3))
                    {
                        isCert = false;
                    }

                    // The item JSON is serialized again here, after the background work, for the
                    // page to read.
                    if (retItemEntity.code == "200")
                    {
                        ItemStr = JsonConvert.SerializeObject(retItemEntity.data);
                        if (retItemEntity.code == "505")
                        {
                            FormHelper.ShowWarning(retItemEntity.msg + "，请联系客服QQ：4000000000!", "项目获取");
                            Close();
                            return;
                        }

                        // If seals are already stored on the key, the user must confirm before
                        // SetKeyInfo continues; declining closes the form. With no seals,
                        // SetKeyInfo runs directly.
                        if (sealList != null && sealList.seallist.Count > 0) //老锁证书开启，需要另外的流程
                        {
                            if (FormHelper.ShowConfirm("当前锁是主锁（包含签章信息），请确认是否删除锁内的章，继续加章?", "签章获取"))
                            {
                                SetKeyInfo();//删除锁内的章，开启证书
                                isSeal = false;
                            }
                            else
                            {
                                Close();
                            }
                        }
                        else
                        {
                            SetKeyInfo();//开启证书
                            isSeal = false;
                        }
                    }
                    else
                    {
                        FormHelper.ShowWarning(retItemEntity.msg, "证书项目获取");
                        Close();
                    }
                }
            },
            ex =>
            {
                FormHelper.ShowWarning(ex.Message, "锁内信息获取");
                Close();
            }
            );
        }

        /// <summary>
        /// Builds a new order from the certificate and item, adds the existing seals as order
        /// files, makes it the shared orderEntity, resolves the old key number, and sends the order
        /// JSON to the page's setKeyInfo. It must run after GetKeyInfo has filled retCertEntity and
        /// retItemEntity.
        /// </summary>
        private void SetKeyInfo()
        {
            OrderEntity entity = new OrderEntity();
            // The customer type from the certificate overwrites stepEntity.cusType, which
            // GetPackageList, SaveCp and SaveFp read later.
            stepEntity.cusType = retCertEntity.data.CusType;
            entity.custype = stepEntity.cusType;
            entity.cusname = retCertEntity.data.CusName;
            entity.oldcusname = retCertEntity.data.CusName;
            entity.cuszjhm = retCertEntity.data.Zjhm;
            entity.olddate = retCertEntity.data.NotAfterSystemTime;
            entity.oldcetno = retCertEntity.data.SerialNumber;
            entity.itemName = retItemEntity.data.name;
            // When retSealEntity holds a 200 result, the seals come from its table; otherwise they
            // come from the seals read off the key.
            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data, entity);
            }
            else
            {
                SetKGSeal(entity);
            }


            orderEntity = entity;

            // Fallback chain for the old key number: first the DeviceSN of the first configured
            // certificate, then two key readers. Each source is tried only if the one before left
            // the value empty.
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

            string orderStr = JsonConvert.SerializeObject(entity);
            webBrowser1.Document.InvokeScript("setKeyInfo", new object[] { orderStr });
        }

        /// <summary>
        /// Turns each seal read from the key into an order file: base64 is "1", filePath holds the
        /// seal picture, and the dictionary entry gives the file type. The old project name and
        /// seal date come from the first seal.
        /// </summary>
        private void SetKGSeal(OrderEntity entity)
        {
            lisOrderFiles.Clear();
            if (sealList != null && sealList.seallist.Count > 0)
            {
                entity.oldprojectname = sealList.seallist[0].projectcode[0];
                entity.oldsealdate = sealList.seallist[0].validend;
                // The order-file dictionary is fetched and logged each time this runs. Its values
                // that start with "2" are the seal file types.
                var lisDic = DicApi.GetDicListByType("pelbevo_orderfile_type", Program.configEntity.Access_Token).data.ToList();
                SyreRen.Log.LogHelper.WriteLog("lisDic", JsonConvert.SerializeObject(lisDic));
                foreach (var item in sealList.seallist)
                {
                    OrderFileEntity file = new OrderFileEntity();
                    file.base64 = "1";
                    file.filePath = item.sealpic;
                    string sealname = item.sealname;
                    if (sealname.Contains("-"))
                    {
                        // Only the part after the first dash is kept, so a seal named "x-y-z"
                        // becomes "y".
                        sealname = sealname.Split('-')[1];
                    }
                    SyreRen.Log.LogHelper.WriteLog("sealname", sealname);
                    // First() throws when no dictionary label contains the seal name, which stops
                    // SetKeyInfo and goes to GetKeyInfo's exception handler.
                    var fileType = lisDic.Where(u => u.DictLabel.Contains(sealname) && u.DictValue.StartsWith("2")).First().DictValue;
                    file.fileType = fileType;
                    file.fileName = sealname;
                    lisOrderFiles.Add(file);
                }
                entity.orderFiles = lisOrderFiles;
            }
        }

        /// <summary>
        /// Builds order files from the rows of a seal table. The project name and key number are
        /// read from retSealEntity.data, which is the same object SetKeyInfo passes in.
        /// </summary>
        private void SetSeal(XS_API_SealInfo xs_API_SealInfo, OrderEntity entity)
        {
            lisOrderFiles.Clear();
            entity.oldprojectname = retSealEntity.data.projectname;
            entity.oldkeyno = retSealEntity.data.serial;
            if (xs_API_SealInfo != null && xs_API_SealInfo.sealinfo != null)
            {
                DataTable dt = xs_API_SealInfo.sealinfo;
                if (dt.Rows.Count > 0)
                {
                    // The old seal date is taken from the first row only.
                    entity.oldsealdate = dt.Rows[0]["sealtime"].ToString();
                }
                foreach (DataRow item in dt.Rows)
                {
                    OrderFileEntity file = new OrderFileEntity();
                    file.base64 = "1";
                    file.filePath = item["sealdata"].ToString();
                    string sealname = item["sealname"].ToString();
                    // A seal name of the form "A-B" gives file type "2A" and file name "B". A name
                    // without a dash makes index [1] throw.
                    file.fileType = "2" + sealname.Split('-')[0];
                    file.fileName = sealname.Split('-')[1];
                    lisOrderFiles.Add(file);
                }
            }
            entity.orderFiles = lisOrderFiles;
        }

        /// <summary>
        /// Read by the page script for its title.
        /// </summary>
        public string AppTitle
        {
            get
            {
                return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
            }
        }

        /// <summary>
        /// JSON of the item; the page reads it.
        /// </summary>
        public string ItemStr { get; set; }
        public string UserStr { get; set; }
        /// <summary>
        /// JSON of the single product package that GetPackageList accepted.
        /// </summary>
        public string PackageListStr { get; set; }

        public string FileUrl
        {
            get
            {
                return Program.configEntity.FileUrl;
            }
        }

        /// <summary>
        /// The page passes an upload code, the id of the element that shows the image, and dialog
        /// settings. An empty selection still calls showImg, with the empty path.
        /// </summary>
        public void ChooseImg(string code, string id, string title, int width)
        {
            string img = FileHelper.SelectImg(title, width);
            if (string.IsNullOrEmpty(img))
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, img });
            else
            {
                // Paths are stored and sent with forward slashes, and each code keeps only its
                // latest image.
                img = img.Replace("\\", "/");
                if (!htFile.ContainsKey(code))
                    htFile.Add(code, img);
                else
                    htFile[code] = img;
                // For code "05", the name and id number read from the image are sent to the
                // page, but only when a name was found.
                if (code == "05")
                {
                    string name, zjhm;
                    Expand.GetCardInfo(img, out name, out zjhm);
                    if (!string.IsNullOrEmpty(name))
                    {
                        webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, zjhm });
                    }
                }
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, img });
            }
        }

        /// <summary>
        /// Deserializes the handler's details from page JSON and checks them against the logged-in
        /// user and the uploaded files with Expand.CheckJbr. If the check fails, nothing more
        /// happens here.
        /// </summary>
        public void SaveJbr(string str)
        {
            OrderEntity model = JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity user = new UserEntity();
            user.CardID = model.jbrCardNo;
            user.Email = model.jbrEmail;
            user.UserName = model.jbrName;
            if (Expand.CheckJbr(user, userEntity, htFile))
            {
                orderEntity.userid = Program.configEntity.UserID;
                orderEntity.createUserId = Program.configEntity.UserID;
                orderEntity.jbrCardNo = model.jbrCardNo;
                orderEntity.jbrEmail = model.jbrEmail;
                orderEntity.jbrName = model.jbrName;
                // The phone number comes from the logged-in user, not from the page.
                orderEntity.jbrTelphone = userEntity.Phonenumber;
                // The certificate's identity type is turned into a dictionary code. ApplyCert
                // later splits this code on '_' and GetSealModel uses the part before it.
                orderEntity.cuszjlx = DicApi.GetZjlxCode(retCertEntity.data.Zjlx);

                GetPackageList();
            }
        }

        /// <summary>
        /// Splits the months left on the certificate into whole years and spare months. For
        /// example, 30 months gives year 2 and freemonth 6, and ApplyCert later adds them back as
        /// 2*12+6.
        /// </summary>
        public void GetPackageList()
        {
            string months = DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(retCertEntity.data.NotAfterSystemTime), "M").ToString();
            int year = int.Parse(months) / 12;
            int freemonth = int.Parse(months) % 12;
            orderEntity.year = year.ToString();
            orderEntity.freemonth = freemonth.ToString();
            // The whole year count is sent as the package filter together with the item id and
            // customer type.
            retPackageListEntity = PackageApi.GetPackageList("01", stepEntity.cusType, retItemEntity.data.id, year.ToString(), Program.configEntity.Access_Token, false, true, "02");
            if (retPackageListEntity.code == "200")
            {
                // Exactly one package must come back. Zero or several packages warn and close the
                // form, and only the single-package case moves the page to the next step.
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
                Close();
            }
        }

        public void CloseForm()
        {
            Close();
        }

        private void DeferForm_Shown(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// LisCodes must already hold a JSON array; each entry is matched to a plugin's test field.
        /// </summary>
        public void InstallFileList()
        {
            List<string> lisCodes = JsonConvert.DeserializeObject<List<string>>(LisCodes);
            foreach (var item in lisCodes)
            {
                InstallFile(item);
            }
        }

        /// <summary>
        /// Installs a plugin silently if its file is already present and matches the hash;
        /// otherwise it starts a download. The download's completion calls this method again, so
        /// one cycle ends in an install or in a warning.
        /// </summary>
        public void InstallFile(string id)
        {
            var model = retNewPlugEntity.data.Where(u => u.test == id).FirstOrDefault();
            // The extension runs from the last dot of the download URL, so a URL ending in ".exe"
            // gives ".exe".
            string ext = model.downurl.Substring(model.downurl.LastIndexOf("."));
            string fileFullName = tmpDir + model.id + "(" + model.version + ")" + ext;
            // The hash check runs before the existence check, so Expand.CheckFileHash also gets a
            // path that may not exist.
            bool hashMatches = Expand.CheckFileHash(fileFullName, model.fileHash);
            if (hashMatches && File.Exists(fileFullName))
            {
                ProcessHelper.SilentInstall(fileFullName, model.command, true, false);
                webBrowser1.Document.InvokeScript("showNormalInfo", new object[] { id });
            }
            else
            {
                DownFile("", model.id);
            }
        }

        /// <summary>
        /// The URL actually used is the plugin entry's downurl. The download runs asynchronously,
        /// so this method returns before the file arrives.
        /// </summary>
        public void DownFile(string url, string id)
        {
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            var item = retNewPlugEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = item.downurl;
            string ext = url.Substring(url.LastIndexOf("."));
            // The download goes to a ".tmp" name first, so InstallFile never sees a partial file
            // at the final path.
            string tmpfile = tmpDir + item.id + "(" + item.version + ").tmp" + ext;
            string savefile = tmpDir + item.id + "(" + item.version + ")" + ext;
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += (sender, e) =>
           {
           };
            // The finished file is checked against the plugin's hash. On a match it is copied over
            // any older file, the temp file is deleted and the install is retried; on a mismatch
            // the temp file is deleted and a warning is shown.
            wc.DownloadFileCompleted += (sender, e) =>
            {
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
            };
            wc.DownloadFileAsync(new Uri(url), tmpfile);
        }

        /// <summary>
        /// 产品选择保存
        /// </summary>
        /// <param name="str"></param>
        public void SaveCp(string str, string cusname2, string cusname3)
        {
            // The page sends the chosen package as JSON, and the two new-name fields are used only
            // for trafficType "41".
            OrderEntity entity = JsonConvert.DeserializeObject<OrderEntity>(str);
            // An upload under code "01" and one or two payment accounts are required before
            // anything else changes.
            if (!htFile.ContainsKey("01"))
            {
                FormHelper.ShowWarning("请上传申请单！", "申请单");
                return;
            }
            else if (retPaymentAccountListEntity.data.Count == 0 || retPaymentAccountListEntity.data.Count > 2)
            {
                FormHelper.ShowWarning("支付配置错误，请联系客服QQ：4000000000！", "支付配置");
                return;
            }

            if (stepEntity.trafficType == "41")
            {
                // Both new names must be non-empty and equal after trimming. The untrimmed
                // cusname2 is what gets stored.
                if (string.IsNullOrEmpty(cusname2) || string.IsNullOrEmpty(cusname3))
                {
                    FormHelper.ShowWarning("新名称不能为空！", "新名称");
                    return;
                }
                else if (cusname2.Trim() != cusname3.Trim())
                {
                    FormHelper.ShowWarning("两次新名称不一致！", "新名称");

                    return;
                }
                else
                {
                    orderEntity.cusname = cusname2;
                }
            }

            orderEntity.itemid = entity.itemid;
            // packageid comes as "id@year". For example, "p1@2" gives packageid "p1" and year "2",
            // replacing the year that GetPackageList derived.
            orderEntity.packageid = entity.packageid.Split('@')[0];
            orderEntity.num = entity.num;
            orderEntity.jine = entity.jine;
            orderEntity.year = entity.packageid.Split('@')[1];

            // decimal.Parse throws on a non-numeric amount. A positive amount leads to the invoice
            // step (SaveFp then CreateOrder); zero or less creates the order here with status "4".
            if (decimal.Parse(orderEntity.jine) > 0)
            {
                webBrowser1.Document.InvokeScript("getFpInfo", new object[] { orderEntity.custype });
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
            else//包含免费年限
            {
                // sendAddres is copied only when the page's sendLx is "1", and sendLx is then
                // forced to "2" a few lines below.
                orderEntity.sendLx = entity.sendLx;
                orderEntity.sendTel = entity.sendTel;
                orderEntity.sendName = entity.sendName;
                if (orderEntity.sendLx == "1")
                    orderEntity.sendAddres = entity.sendAddres;
                orderEntity.ordertype = stepEntity.trafficType;
                orderEntity.orderCom = stepEntity.orderSource;

                orderEntity.payType = "01";
                orderEntity.itemid = retItemEntity.data.id;
                // Reads the first entry of the certificate query from GetKeyInfo, so that query
                // must have returned at least one result.
                orderEntity.oldkeylength = retQueryCertEntity.data[0].KeyLength.ToString();

                orderEntity.ishs = "2";

                orderEntity.sendLx = "2";
                if (stepEntity.cusType == "02")
                {
                    orderEntity.rylx = "99_53";
                }
                else
                {
                    orderEntity.rylx = "1_22";
                }
                orderEntity.itemExt = retItemEntity.data.ext;
                string cspName = retQueryCertEntity.data[0].CertStatus.ToString();
                // oldcspname becomes "1" only for a 1024-bit certificate whose first query result
                // has CertStatus "4". ApplyCert reads it to choose between an explicit NotAfter
                // and a Period.
                orderEntity.oldcspname = retCertEntity.data.Keybits == 1024 && cspName == "4" ? "1" : "";

                orderEntity.status = "4";
                // AddOrder runs in the background. Its outcome is read afterwards from
                // msg_errorName, which is non-empty whenever it stopped early.
                BackWorkHelper.Run(
                    () => AddOrder(),
                    () =>
                    {
                        if (!string.IsNullOrEmpty(msg_errorName))
                        {
                            FormHelper.ShowWarning(msg_errorName);
                        }
                        else
                        {
                            string xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                            webBrowser1.Document.InvokeScript("showKfInfo", new object[] { xwUrl });
                        }
                    },
                    ex =>
                    {
                        FormHelper.ShowWarning(ex.Message, "生成订单");
                    }
                );
            }
        }

        /// <summary>
        /// 发票保存
        /// </summary>
        /// <param name="str"></param>
        public void SaveFp(string str)
        {
            // Expand.CheckFp validates the invoice data. On success the invoice fields are copied
            // and the same derived fields as SaveCp's free path are set, but the status is "3" and
            // nothing is posted until CreateOrder.
            OrderEntity model = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (Expand.CheckFp(model))
            {
                orderEntity.needfp = model.needfp;
                orderEntity.gmfMc = model.gmfMc;
                orderEntity.gmfNssbh = model.gmfNssbh;
                orderEntity.gmfDz = model.gmfDz;
                orderEntity.gmfDh = model.gmfDh;
                orderEntity.gmfYh = model.gmfYh;
                orderEntity.gmfZh = model.gmfZh;
                orderEntity.gmfDzyx = model.gmfDzyx;
                orderEntity.sendLx = model.sendLx;
                orderEntity.sendTel = model.sendTel;
                orderEntity.sendName = model.sendName;
                // As in SaveCp, the page's sendLx decides whether the address is copied, and then
                // sendLx is forced to "2".
                if (orderEntity.sendLx == "1")
                    orderEntity.sendAddres = model.sendAddres;
                orderEntity.ordertype = stepEntity.trafficType;
                orderEntity.orderCom = stepEntity.orderSource;


                orderEntity.payType = "01";
                orderEntity.itemid = retItemEntity.data.id;
                orderEntity.oldkeylength = retQueryCertEntity.data[0].KeyLength.ToString();

                orderEntity.ishs = "2";

                orderEntity.sendLx = "2";
                if (stepEntity.cusType == "02")
                {
                    orderEntity.rylx = "99_53";
                }
                else
                {
                    orderEntity.rylx = "1_22";
                }
                orderEntity.itemExt = retItemEntity.data.ext;
                string cspName = retQueryCertEntity.data[0].CertStatus.ToString();
                orderEntity.oldcspname = retCertEntity.data.Keybits == 1024 && cspName == "4" ? "1" : "";


                orderEntity.status = "3";
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }
        /// <summary>
        /// Chooses the payment type, validates the accounts and uploads, posts the order in the
        /// background, and then shows either a QR code or the transfer steps.
        /// </summary>
        public void CreateOrder(string paytype)
        {
            orderEntity.payType = paytype;
            // At least one account must be on the same side of "09" as paytype. For example,
            // paytype "01" needs an account whose accountType is not "09", and paytype "09" needs
            // one that is.
            if (!retPaymentAccountListEntity.data.Any(u => (u.accountType == "09") == (paytype == "09")))
            {
                // The page's layer is closed before each warning and after the background work, so
                // it does not stay open on any path.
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
            BackWorkHelper.Run(
                () => AddOrder(),
                () =>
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
                            // FirstOrDefault cannot be null here, because the check at the top
                            // found an account of the matching kind.
                            string accountId = retPaymentAccountListEntity.data.Where(u => u.accountType != "09").FirstOrDefault().id;
                            string payUrl = Expand.CreateBarNew(accountId, orderEntity.orderid, Program.configEntity.AppType);
                            if (!string.IsNullOrEmpty(payUrl))
                            {
                                webBrowser1.Document.InvokeScript("showQrCode", new object[] { payUrl });
                                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                            }
                        }
                        else
                        {
                            string accountId = retPaymentAccountListEntity.data.Where(u => u.accountType == "09").FirstOrDefault().id;
                            // For "09" the pay record is created through OrderApi, and the page
                            // switches from step 11 to step 10 instead of showing a QR code.
                            OrderApi.CreateBarNew(accountId, orderEntity.orderid, Program.configEntity.AppType, Program.configEntity.Access_Token);
                            webBrowser1.Document.InvokeScript("hideStep", new object[] { 11 });
                            webBrowser1.Document.InvokeScript("showStep", new object[] { 10 });
                            string xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                            webBrowser1.Document.InvokeScript("showkf", new object[] { xwUrl });
                        }
                    }
                },
                ex =>
                {
                    webBrowser1.Document.InvokeScript("closeLayer");
                    FormHelper.ShowWarning(ex.Message, "生成订单");
                }
            );
        }

        /// <summary>
        /// Error text from the last AddOrder, shared with the completion lambdas; GetTransferPay
        /// also reads whatever value it still holds.
        /// </summary>
        string msg_errorName = "";
        /// <summary>
        /// Builds the order files, posts orderEntity, and replaces it with the server's copy, which
        /// carries the orderid that payment and ApplyCert use. Any failure is reported only through
        /// msg_errorName.
        /// </summary>
        private void AddOrder()
        {

            // The out parameter is assigned on every call, so an error left from an earlier
            // attempt is cleared or replaced here.
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, retSealEntity, out msg_errorName);
            if (!string.IsNullOrEmpty(msg_errorName)) return;
            orderEntity.orderFiles = lisOrderFiles;
            // The pay time is the local time, formatted to the second.
            orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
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
        /// Checks whether the order has been paid. Status "4" sends the page to payBack with the
        /// item's URL, and any other status does nothing. On an API error or exception the page's
        /// clearDingshi is called after the warning.
        /// </summary>
        public void IsPay()
        {
            try
            {
                RetEntity<object> retPayEntity = OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (retPayEntity.code == "200")
                {
                    if (retPayEntity.data.ToString() == "4")
                    {
                        string xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("payBack", new object[] { xwUrl });
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retPayEntity.msg, "支付");
                    webBrowser1.Document.InvokeScript("clearDingshi");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "支付");
                webBrowser1.Document.InvokeScript("clearDingshi");
            }
        }
        public void ReQrCode()
        {
            // This QR code is built with Expand.CreateBar and the item's payType, which is not how
            // CreateOrder builds its first QR code.
            string qrCodeUrl = Expand.CreateBar(orderEntity.orderid, retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(qrCodeUrl))
            {
                webBrowser1.Document.InvokeScript("showQrCode", new object[] { qrCodeUrl });
            }
        }


        /// <summary>
        /// 申请证书
        /// </summary>
        private void ApplyCert()
        {
            // In the background: updates the order status, loads the package's products, creates a
            // CSR in the first configured CSP, downloads the certificate, installs it, and records
            // the result. The completion step reports the first stage that failed, in that order.
            BackWorkHelper.Run
            (
            () =>
            {
                OrderApi.UpdateOrderStatus(orderEntity.orderid, Program.configEntity.Access_Token);
                // The products come from the package id in the order that AddOrder returned, so an
                // order must have been created first.
                retProductListEntity = ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
                if (retProductListEntity.code != "200")
                {
                    return;
                }
                productCFCAEntity = retProductListEntity.data.Where(u => u.type == "01").FirstOrDefault();
                productXSEntity = retProductListEntity.data.Where(u => u.type == "02").FirstOrDefault();
                CryptoAgentHelper helper = new CryptoAgentHelper();
                helper.cspName = Program.configEntity.lisCsp[0];
                // Product names containing "sm2", in any case, use SM2 with 256-bit keys; any
                // other name keeps the helper's default algorithm with a 2048-bit key.
                if (productCFCAEntity.name.ToLower().IndexOf("sm2") > -1)
                {
                    helper.keyAlg = "SM2";
                    helper.keyLength = 256;
                }
                else
                {
                    helper.keyLength = 2048;
                }
                retCsrEntity = helper.PKCS10Requisition();
                if (retCsrEntity.code == "200")
                {
                    CFCAEntity model = new CFCAEntity();
                    model.ApplyName = CFCAApplyName;
                    model.KeyLength = helper.keyLength;
                    model.Csr = retCsrEntity.data;
                    if (CFCAApplyName == "ApplyAndDownload")
                    {
                        // For example, year "2" and freemonth "6" give 30 months.
                        int month = int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth);
                        if (orderEntity.oldcspname == "1")//新老锁兼容-续费
                        {
                            // The new expiry is 30 months after now or after the old expiry,
                            // whichever is later, formatted as yyyy-MM-dd.
                            if (DateTime.Now > DateTime.Parse(orderEntity.olddate))
                            {
                                model.NotAfter = DateTime.Now.AddMonths(month).ToString("yyyy-MM-dd");
                            }
                            else
                            {
                                model.NotAfter = DateTime.Parse(orderEntity.olddate).AddMonths(month).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            model.Period = month;
                        }
                        model.TemplateId = productCFCAEntity.remark;
                        model.SubscriberName = orderEntity.cusname;
                        // Only the part after '_' is sent, so the stored code must contain an
                        // underscore.
                        model.IdentificationType = orderEntity.cuszjlx.Split('_')[1];
                        model.IdentificationNo = orderEntity.cuszjhm;
                        model.Email = orderEntity.jbrEmail;
                        // The "@yhlx" placeholder in the item's extension is replaced by the part
                        // of rylx before '_': "1" for "1_22" and "99" for "99_53".
                        model.ExtensionInfo = orderEntity.itemExt.Replace("@yhlx", orderEntity.rylx.Split('_')[0]);
                    }
                    else if (CFCAApplyName == "RenewAndDownload")
                    {
                        model.SerialNo = serialNo;
                    }

                    // A GUID with its dashes removed, 32 hex characters, ties the download to the
                    // business record updated below.
                    string ywid = Guid.NewGuid().ToString().Replace("-", "");
                    retApplyCertEntity = CFCAApi.DownloadCert(model, orderEntity.orderid, productCFCAEntity.id, ywid, Program.configEntity.Access_Token);
                    if (retApplyCertEntity.code == "200")
                    {
                        // The serial is saved before installation, so a renew after a failed
                        // install targets this certificate.
                        serialNo = retApplyCertEntity.data.SerialNo;
                        retInstallCertEntity = helper.InstallCert(retApplyCertEntity.data);
                        YwEntity ywEntity = new YwEntity();
                        ywEntity.ywid = ywid;
                        ywEntity.orderId = orderEntity.orderid;
                        ywEntity.ywType = "01";
                        ywEntity.keyno = orderEntity.oldkeyno;
                        ywEntity.ywlx = orderEntity.ordertype;
                        // The business record is marked "1" on success, or "8" with the install
                        // message on failure, and is updated either way.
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
                        if (retInstallCertEntity.code == "200" && retObjCertEntity.code == "200")
                        {
                            // Old key containers are removed only after both the install and the
                            // record update succeed.
                            KeyContainersHelper.DelOldContainer2(Program.configEntity.lisCert, helper.cspName);
                            if (productXSEntity == null)
                            {
                                orderEntity.ybsl = "1";
                                // The status is "10" only when num is exactly the string "1"; any
                                // other value gives "7".
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjCertEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                            else
                            {
                                // When the package also holds a second product, order type "35"
                                // goes to ApplyXsSeal and the other types go to DeferXsSeal. Their
                                // retObjEntity result is what the completion step checks.
                                if (orderEntity.ordertype == "35")
                                {
                                    ApplyXsSeal();
                                }
                                else
                                {
                                    DeferXsSeal();
                                }
                            }
                        }
                    }
                }
            },
            () =>
            {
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
                    // Switching to RenewAndDownload makes a later ApplyCert on this form request
                    // by serialNo instead of applying again.
                    CFCAApplyName = "RenewAndDownload";
                    Close();
                }
                else
                {
                    CFCAApplyName = "ApplyAndDownload";
                    if (retObjCertEntity.code != "200")
                    {
                        FormHelper.ShowWarning("证书业务更新状态失败：" + retObjCertEntity.msg, "证书业务更新");
                        Close();
                    }
                    else if (productXSEntity == null)
                    {
                        webBrowser1.Document.InvokeScript("showSuccess");
                    }
                    else if (retObjEntity.code != "200")
                    {
                        FormHelper.ShowWarning("签章延期失败：" + retObjEntity.msg, "签章延期");
                        Close();
                    }
                    else
                    {
                        webBrowser1.Document.InvokeScript("showSuccess");
                    }
                }
            },
            ex =>
            {
                FormHelper.ShowWarning(ex.Message, "延期");
                Close();
            }
            );
        }
        /// <summary>
        /// 证书通用延期
        /// </summary>
        public void DeferCert()
        {
            ApplyCert();
        }

        /// <summary>
        /// Builds the seal-service request from the order. The price comes from the first invoice
        /// entry of the package. Any exception is caught into msg, and code is set to "200" only on
        /// success.
        /// </summary>
        private RetEntity<XsSealEntity> GetSealModel()
        {
            RetEntity<XsSealEntity> retEntity = new RetEntity<XsSealEntity>();
            try
            {
                model = new XsSealEntity();
                RetEntity<IList<PackageFpEntity>> retPackageFpEntity = new RetEntity<IList<PackageFpEntity>>();
                retPackageFpEntity = PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
                if (retPackageFpEntity.code == "200" && retPackageFpEntity.data != null && retPackageFpEntity.data.Count > 0)
                {
                    model.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    model.ywlx = "3402";//续费
                    model.needfp = orderEntity.needfp;
                    model.email = orderEntity.jbrEmail;
                    model.remark = "在线年检";
                    model.paytype = "43";
                    // The part of the second product's name after the first dash; a name without a
                    // dash throws and is caught below.
                    model.projectname = productXSEntity.name.Split('-')[1];
                    model.customername = orderEntity.cusname.Trim();
                    model.ownedEnterprises = "1";
                    model.receivables = retPackageFpEntity.data[0].money;
                    model.paperNum1 = orderEntity.cuszjhm;
                    // The second character of the customer type, so "01" gives "1".
                    model.customerType = orderEntity.custype.Substring(1, 1);
                    model.contactor = orderEntity.jbrName;
                    model.contactorNum = orderEntity.jbrTelphone;
                    model.paperType1 = orderEntity.cuszjlx.Split('_')[0];
                    // Whole years as months, for example year "2" gives "24". The Apply branch
                    // also adds the months left until the old seal date.
                    model.validtime = (int.Parse(orderEntity.year) * 12).ToString();

                    string sealByte = "";
                    if (XsApplyName == "Apply")
                    {
                        model.validtime = ((DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(orderEntity.oldsealdate), "M") + int.Parse(orderEntity.year) * 12)).ToString();
                        model.ywlx = "3401";//新办
                        model.remark = "在线接口新办";
                        DataTable dt = retSealEntity.data.sealinfo;

                        foreach (DataRow item in dt.Rows)
                        {
                            string filePath = item["sealname"].ToString();
                            // Seal entries are joined as "name,data|name,data", and the last bar
                            // is trimmed off below.
                            sealByte += filePath + "," + item["sealdata"].ToString() + "|";
                        }
                    }
                    model.sealdata = sealByte.Trim('|');
                    model.intime = DateTime.Now;
                    retEntity.code = "200";
                    retEntity.data = model;
                }
                else
                {
                    retEntity.msg = "获取价格失败！";
                }
            }
            catch (Exception ex)
            {
                retEntity.msg = "获取签章数据：" + ex.Message;
            }
            return retEntity;
        }

        /// <summary>
        /// 办理印章
        /// </summary>
        private void ApplyXsSeal()
        {
            // Puts a 500 result in retObjEntity, and ApplyCert's completion step shows its message
            // as a seal warning and closes the form.
            retObjEntity.code = "500";
            retObjEntity.msg = "订单产品包错误，请联系客服QQ：4000000000!";
        }
        /// <summary>
        /// 数安接口延期印章
        /// </summary>
        private void DeferXsSeal()
        {
            // Same result as ApplyXsSeal: code 500 with a message that ApplyCert's completion step
            // shows before closing.
            retObjEntity.code = "500";
            retObjEntity.msg = "订单产品包错误，请联系客服QQ：4000000000!";
        }

        /// <summary>
        /// 下载业务申请单
        /// </summary>
        public void DownSqd()
        {
            try
            {
                // The template depends on custype "01" and is copied from the doc folder under the
                // startup path. Any error, including a missing template, is shown in a message
                // box.
                string name = orderEntity.custype == "01" ? "业务申请单(单位).docx" : "业务申请单(个人).docx";
                SaveFileDialog saveDialog = new SaveFileDialog();
                saveDialog.FileName = name;
                saveDialog.Filter = "doc|*.*";
                saveDialog.ShowDialog();
                string save = saveDialog.FileName;
                string doc = Application.StartupPath + "\\doc\\" + name;
                File.Copy(doc, save, true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Lets the page open a link in the system's default browser.
        /// </summary>
        public void OpenUrl(string url)
        {
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }

        private void SealApplyForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close, whichever path caused it, leaves DialogResult as OK for the caller.
            this.DialogResult = DialogResult.OK;
        }


        /// <summary>
        /// 获取对公转账信息
        /// </summary>
        public void GetTransferPay()
        {
            // Fetches transfer details for the loaded payment accounts in the background, then
            // closes the page's layer and shows the details as JSON, or warns with the API
            // message.
            BackWorkHelper.Run
            (
            () =>
            {

                retTransferPayEntity = PaymentAccountApi.GetTransferPayInfo(retPaymentAccountListEntity.data, Program.configEntity.Access_Token);
            },
            () =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                if (retTransferPayEntity.code == "200")
                {
                    // A non-empty msg_errorName left from the last AddOrder blocks the transfer
                    // details even when this call succeeded.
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
            },
           ex =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "对公信息");
            }
            );
        }
    }
}
