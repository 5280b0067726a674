/*
 * Runs a certificate renewal order in a borderless window whose WebBrowser shows the local page
 * h5/defer.html. The class is COM-visible and set as ObjectForScripting, so the page calls its
 * public methods and reads its public string properties, and the class answers by calling page
 * functions through InvokeScript. The flow reads the signing certificate and seals from the key
 * (GetKeyInfo, SetKeyInfo), collects the handler and products (SaveJbr, GetPackageList, SaveCp,
 * SaveFp), creates and pays the order (CreateOrder, IsPay), then issues and installs the new
 * certificate and extends the seals (DeferCert). Each step fills the shared orderEntity and
 * RetEntity fields that later steps read, so the page must call them in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ElvaRio;
using AlriRo;
using MitaVo;
using SyreRen;
using SyreRen.CFCA;
using SyreRen.Common;
using SyreRen.EncDec;
using SyreRen.File;
using SyreRen.Form;
using SyreRen.KingGrid;
using SyreRen.Log;
using SyreRen.BrabeNix;
using SyreRen.USB;
using SyreRen.Xml;
using Newtonsoft.Json;

namespace PriraVio.Ywbl
{
    [ComVisible(true)]
    public partial class DeferApplyForm : Form
    {
        #region 属性字段
        /// <summary>
        /// Logged-in user, replaced in the constructor by the configured user; SaveJbr checks the
        /// handler against it, and AddOrder passes it to Expand.EditUser and Expand.GetOrderFile.
        /// </summary>
        private UserEntity userEntity = new UserEntity();
        private StepEntity stepEntity;
        private ProductEntity productCFCAEntity;
        private ProductEntity productXSEntity;
        /// <summary>
        /// Filled by GetSealModel. ApplyXsSeal and DeferXsSeal keep writing to this field after
        /// that call, so it must run first.
        /// </summary>
        private XsSealEntity model;
        private RetEntity<CertificateModel> retCertEntity = new RetEntity<CertificateModel>();
        private RetEntity<XS_API_SealInfo> retSealEntity = new RetEntity<XS_API_SealInfo>();
        private RetEntity<string> retSealDeferEntity = new RetEntity<string>();
        private RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();
        /// <summary>
        /// Certificate query result from GetKeyInfo; SaveFp reads its first element for the old key
        /// length and certificate status, so the list must not be empty by then.
        /// </summary>
        private RetEntity<List<CFCAEntity>> retQueryCertEntity = new RetEntity<List<CFCAEntity>>();
        private RetEntity<IList<PackageEntity>> retPackageListEntity = new RetEntity<IList<PackageEntity>>();
        /// <summary>
        /// Cleared in GetKeyInfo's completion when the certificate stays valid for more than three
        /// months from now.
        /// </summary>
        private bool isCert = true;
        /// <summary>
        /// Cleared when the user confirms the key is a secondary key without seals; GetPackageList
        /// then keeps pay type "01" and sends an empty seal name.
        /// </summary>
        private bool isSeal = true;
        private RetEntity<List<ZhushouNewPlugEntity>> retNewPlugEntity = new RetEntity<List<ZhushouNewPlugEntity>>();
        /// <summary>
        /// Filled by ref from KingGridRegister.VerifyRegistered and emptied when that check fails;
        /// a non-empty value counts as having seals in GetKeyInfo's completion.
        /// </summary>
        private string KGType = "";
        private SealListModel sealList = new SealListModel();
        private RetEntity<KingGridVerifyRes> retKgVerifyRes = new RetEntity<KingGridVerifyRes>();
        /// <summary>
        /// Built with an empty argument; GetPackageList and the seal product check in ApplyCert
        /// branch on its dllPath.
        /// </summary>
        private SealToolHelper sealToolHelper = new SealToolHelper("");
        private RetEntity<List<PaymentAccountEntity>> retPaymentAccountListEntity = new RetEntity<List<PaymentAccountEntity>>();
        private RetEntity<TransferPayEntity> retTransferPayEntity = new RetEntity<TransferPayEntity>();
        public String PaymentAccountListStr { get; set; } = "";
        //订单文件
        List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();
        /// <summary>
        /// Maps an upload code to the chosen image path, one entry per code. ChooseImg overwrites
        /// it, SaveJbr and AddOrder read it, and CreateOrder requires key "31" for pay type "09".
        /// </summary>
        Hashtable htFile = new Hashtable();
        private OrderEntity orderEntity = new OrderEntity();

        /// <summary>
        /// Folder for downloaded plugin installers; DownFile creates it when missing and both
        /// InstallFile and DownFile build file names under it.
        /// </summary>
        private String tmpDir = System.Windows.Forms.Application.StartupPath + "/chajian/";
        private RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();

        /// <summary>
        /// Error channel between AddOrder and the completion delegates. Expand.GetOrderFile writes
        /// it through out on every AddOrder call, and GetTransferPay reads whatever the last
        /// AddOrder left.
        /// </summary>
        private String msg_errorName = "";
        //CFCA
        private RetEntity<string> retCsrEntity = new RetEntity<string>();
        private RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();
        private RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
        private RetEntity<string> retInstallCertEntity = new RetEntity<string>();
        private RetEntity<object> retObjCertEntity = new RetEntity<object>();
        private RetEntity<object> retObjEntity = new RetEntity<object>();
        /// <summary>
        /// Either "ApplyAndDownload" or "RenewAndDownload". ApplyCert switches it to renew after a
        /// failed install and back after a successful one, so a later call on this form sends
        /// serialNo instead of full subscriber data.
        /// </summary>
        String CFCAApplyName = "ApplyAndDownload";
        /// <summary>
        /// Serial number of the last certificate returned by CFCAApi.DownloadCert; used only on the
        /// renew branch of ApplyCert.
        /// </summary>
        private String serialNo = "";
        //签章
        public String LisCodes { get; set; }
        public String TestCodes { get; set; }
        private bool bSuccess = false;
        /// <summary>
        /// Chooses the seal branch in GetSealModel: "Apply" adds months and sends the current seal
        /// pictures, any other value leaves sealdata empty.
        /// </summary>
        private String XsApplyName = "Defer";
        #endregion

        #region 界面显示/加载
        /// <summary>
        /// Stores the step data, serializes the user and the two code lists to JSON for the page,
        /// loads the page, and loads the plugin list. listError and lisTest are serialized as
        /// given; _certStatus is not read here.
        /// </summary>
        public DeferApplyForm(StepEntity _stepEntity, List<String> listError, String _certStatus, List<String> lisTest)
        {
            InitializeComponent();
            stepEntity = _stepEntity;
            //传入用户信息
            userEntity = Program.configEntity.userEntity;
            UserStr = JsonConvert.SerializeObject(userEntity);
            LisCodes = JsonConvert.SerializeObject(listError);
            TestCodes = JsonConvert.SerializeObject(lisTest);
            //html页面
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/defer.html");
            // Exposes this form to the page's script as window.external, which is why the class
            // carries ComVisible(true).
            webBrowser1.ObjectForScripting = this;
            //基础信息
            orderEntity.payType = "01";
            // These defaults are replaced when SetKeyInfo assigns a new entity to orderEntity;
            // SaveFp sets order type, source and pay type again afterwards.
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;
            //查询小助手插件列表
            retNewPlugEntity = CacheApi.ZhushouNewPlugList();
            // Overrides the designer settings so this window shows in the taskbar with its own
            // title.
            ShowInTaskbar = true;
            this.Text = "延期";
        }
        /// <summary>
        /// Reads the key in two phases. The work delegate takes the first configured certificate
        /// whose UserAge is "签名", queries it, loads the matching item and payment accounts, and
        /// collects seals from a TORNEZA tool or a KingGrid check. The completion delegate then
        /// decides whether to fill the page, ask about a secondary key, or close.
        /// </summary>
        public void GetKeyInfo()
        {
            BackWorkHelper.Run(() =>
            {
                retCertEntity.code = "200";
                retCertEntity.data = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();
                if (retCertEntity.code == "200")
                {
                    // Everything below keys off the certificate's SerialNumber, so a missing
                    // signing certificate surfaces as an exception handled by the error delegate,
                    // which warns and closes.
                    retQueryCertEntity = CFCAApi.QueryCert(new CFCAEntity { SerialNo = retCertEntity.data.SerialNumber });
                    retItemEntity = ItemApi.GetZSItemBySerialNumber(Program.configEntity.APP_ID, retCertEntity.data.SerialNumber, Program.configEntity.Access_Token);
                    if (retItemEntity.code == "200")
                    {
                        ItemStr = JsonConvert.SerializeObject(retItemEntity.data);
                        SyreRen.Log.LogHelper.WriteLog("TestCodes", TestCodes);
                        // Payment accounts are loaded only when the item lookup succeeds; SaveCp
                        // and CreateOrder read this list later.
                        retPaymentAccountListEntity = PaymentAccountApi.GetPaymentAccountList(retItemEntity.data.id, Program.configEntity.AppType, Program.configEntity.Access_Token);
                        if (retPaymentAccountListEntity.code == "200")
                        {
                            PaymentAccountListStr = JsonConvert.SerializeObject(retPaymentAccountListEntity.data);
                        }
                        // A TORNEZA seal tool on the key supplies the seal list directly. Otherwise a
                        // KingGrid registration check for the first certificate's device fills
                        // KGType by ref. On failure, both are cleared so the check in the
                        // completion callback sees no seals.
                        bool isExits = sealToolHelper.TORNEZA_IsExist("");
                        // The tool branch replaces sealList wholesale; the else branch clears it
                        // only when verification fails.
                        if (isExits)
                        {
                            sealList = sealToolHelper.TORNEZA_ReadSealsData("");
                        }
                        else
                        {
                            KingGridVerifyParam kgVerifyEntity = new KingGridVerifyParam();
                            kgVerifyEntity.KeySN = Program.configEntity.lisCert[0].DeviceSN;
                            retKgVerifyRes = KingGridRegister.VerifyRegistered(kgVerifyEntity, ref KGType);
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
                if (retCertEntity.code == "200")
                {
                    //证书检查
                    if (DateTime.Parse(retCertEntity.data.NotAfterSystemTime) > DateTime.Now.AddMonths(3))
                    {
                        // Example: with NotAfterSystemTime five months ahead, the date is later
                        // than now plus three months, so isCert becomes false; with two months
                        // left it stays true.
                        isCert = false;
                    }
                    if (retItemEntity.code == "200")
                    {
                        // Seals are present if the seal list has entries or a KingGrid type was
                        // found; otherwise the user decides between a secondary key and closing.
                        if ((sealList != null && sealList.seallist.Count > 0) || !string.IsNullOrEmpty(KGType))
                        {
                            SetKeyInfo();
                        }
                        else
                        {
                            // Confirming continues with isSeal false, so later product lookups ask
                            // for the plain certificate package.
                            if (FormHelper.ShowConfirm("请确认当前锁是否为副锁（没有签章）？", "签章获取"))
                            {
                                SetKeyInfo();
                                isSeal = false;
                            }
                            else
                            {
                                FormHelper.ShowWarning("签章信息获取失败", "签章获取");
                                Close();
                            }
                        }
                    }
                    else
                    {
                        FormHelper.ShowWarning(retItemEntity.msg, "证书项目获取");
                        Close();
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retCertEntity.msg, "证书获取");
                    Close();
                }
            }, ex =>
           {
               FormHelper.ShowWarning(ex.Message, "锁内信息获取");
               Close();
           });
        }

        /// <summary>
        /// Builds a fresh order from the certificate and item, attaches the seal files, resolves
        /// the old key number, and sends the entity to the page's setKeyInfo. The new entity
        /// replaces orderEntity, so earlier fields set on it are lost.
        /// </summary>
        private void SetKeyInfo()
        {
            OrderEntity entity = new OrderEntity();
            stepEntity.cusType = retCertEntity.data.CusType;
            entity.custype = stepEntity.cusType;
            entity.cusname = retCertEntity.data.CusName;
            entity.cuszjhm = retCertEntity.data.Zjhm;
            //当前年检信息获取
            entity.olddate = retCertEntity.data.NotAfterSystemTime;
            // olddate keeps the old expiry; ApplyCert uses it as the base date when oldcspname is
            // "1".
            entity.oldcetno = retCertEntity.data.SerialNumber;
            entity.itemName = retItemEntity.data.name;
            // When retSealEntity does not hold code "200", the seals come from sealList through
            // SetKGSeal.
            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data, entity);
            }
            else
            {
                SetKGSeal(entity);
            }
            orderEntity = entity;
            // Key number fallbacks run in order: the seal serial from SetSeal, the first
            // certificate's DeviceSN, then the two KeyHelper readers; each is tried only while the
            // value is still null or empty.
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
            // The page receives the local entity, which is the same object now held in
            // orderEntity, so it includes the key number chosen above.
            String str = JsonConvert.SerializeObject(entity);
            webBrowser1.Document.InvokeScript("setKeyInfo", new object[] { str });
        }
        /// <summary>
        /// Turns each seal row into an order file carrying base64 picture data. It clears and
        /// reuses the shared lisOrderFiles, so the entity's orderFiles and the field point to the
        /// same list.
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
                    // The first row's sealtime becomes the old seal date; an empty table leaves it
                    // unset.
                    entity.oldsealdate = dt.Rows[0]["sealtime"].ToString();
                }
                foreach (DataRow dr in dt.Rows)
                {
                    OrderFileEntity orderFileEntity = new OrderFileEntity();
                    orderFileEntity.base64 = "1";
                    //印章图片base64
                    orderFileEntity.filePath = dr["sealdata"].ToString();
                    //印章名称
                    String sealname = dr["sealname"].ToString();
                    // Each seal name must contain a hyphen. Example: "A-B" gives fileType "2A" and
                    // fileName "B".
                    orderFileEntity.fileType = "2" + sealname.Split('-')[0];
                    orderFileEntity.fileName = sealname.Split('-')[1];
                    lisOrderFiles.Add(orderFileEntity);
                }
            }
            entity.orderFiles = lisOrderFiles;
        }
        /// <summary>
        /// Turns KingGrid or TORNEZA seals into order files, mapping each seal name to a file type
        /// through the "henrytech_orderfile_type" dictionary. With no seals nothing is set and the
        /// entity keeps no orderFiles.
        /// </summary>
        private void SetKGSeal(OrderEntity entity)
        {
            lisOrderFiles.Clear();
            if (sealList != null && sealList.seallist.Count > 0)
            {
                // The project code and the end date are taken from the first seal only.
                entity.oldprojectname = sealList.seallist[0].projectcode[0];
                //查询印章类型字典
                entity.oldsealdate = sealList.seallist[0].validend;
                List<DicEntity> lisDic = DicApi.GetDicListByType("henrytech_orderfile_type", Program.configEntity.Access_Token).data.ToList();
                SyreRen.Log.LogHelper.WriteLog("lisDic", JsonConvert.SerializeObject(lisDic));
                foreach (SealItemModel model in sealList.seallist)
                {
                    OrderFileEntity orderFileEntity = new OrderFileEntity();
                    orderFileEntity.base64 = "1";
                    //印章图片base64
                    orderFileEntity.filePath = model.sealpic;
                    //印章名称
                    String sealname = model.sealname;
                    if (sealname.Contains("-"))
                    {
                        sealname = sealname.Split('-')[1];
                    }
                    SyreRen.Log.LogHelper.WriteLog("sealname", sealname);
                    // Picks the first dictionary entry whose label contains the seal name and
                    // whose value starts with "2"; First throws when none matches, and the
                    // exception reaches GetKeyInfo's error delegate. Example: "X-B" is shortened
                    // to "B" before the lookup.
                    String fileType = lisDic.Where(u => u.DictLabel.Contains(sealname) && u.DictValue.StartsWith("2")).First().DictValue;
                    orderFileEntity.fileType = fileType;
                    orderFileEntity.fileName = sealname;
                    lisOrderFiles.Add(orderFileEntity);
                }
                entity.orderFiles = lisOrderFiles;
            }
        }
        /// <summary>
        /// Read by the page for its title: APP_TITLE followed directly by APP_NAME, with no
        /// separator.
        /// </summary>
        public String AppTitle
        {
            get
            {
                return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
            }
        }
        /// <summary>
        /// JSON of the certificate's item, set in GetKeyInfo after the item lookup succeeds.
        /// </summary>
        public String ItemStr { get; set; }
        public String UserStr { get; set; }
        /// <summary>
        /// JSON of the product packages, set by GetPackageList just before it calls the page's
        /// getPackageList.
        /// </summary>
        public String PackageListStr { get; set; }
        public String FileUrl
        {
            get
            {
                return Program.configEntity.FileUrl;
            }
        }
        /// <summary>
        /// Opens an image picker and reports the result to the page element id. Codes "05" and "02"
        /// also run the two Expand readers and send the name and number to the page when a name is
        /// found.
        /// </summary>
        public void ChooseImg(String code, String id, String title, int width)
        {
            //选择图片
            String file = FileHelper.SelectImg(title, width);
            // A cancelled or empty selection sends the empty path to showImg and leaves htFile
            // unchanged.
            if (string.IsNullOrEmpty(file))
            {
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, file });
                return;
            }
            // Backslashes become forward slashes before the path is stored and sent to the page.
            file = file.Replace(@"\", "/");
            //保存变量
            if (!htFile.ContainsKey(code))
            {
                // Only the latest path per code is kept; choosing again replaces the earlier file.
                htFile.Add(code, file);
            }
            else
            {
                htFile[code] = file;
            }
            // name and zjhm are filled only by the Expand readers' out parameters.
            String name, zjhm;
            //营业执照获取企业信息
            if (code == "05")
            {
                Expand.GetCardInfo(file, out name, out zjhm);
                if (!string.IsNullOrEmpty(name))
                {
                    webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, zjhm });
                }
            }
            else if (code == "02")
            {
                Expand.GetYyzzInfo(file, out name, out zjhm);
                if (!string.IsNullOrEmpty(name))
                {
                    webBrowser1.Document.InvokeScript("showYyzzInfo", new object[] { name, zjhm });
                }
            }
            webBrowser1.Document.InvokeScript("showImg", new object[] { id, file });
        }
        /// <summary>
        /// 保存经办人
        /// </summary>
        /// <param name="str"></param>
        public void SaveJbr(String str)
        {
            // Parses the page's JSON into a handler, and only when Expand.CheckJbr accepts it
            // together with the logged-in user and uploaded files does it copy the handler into
            // the order and move on to the package list.
            OrderEntity jbrEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity user = new UserEntity();
            user.CardID = jbrEntity.jbrCardNo;
            user.Email = jbrEntity.jbrEmail;
            user.UserName = jbrEntity.jbrName;
            if (Expand.CheckJbr(user, userEntity, htFile))
            {
                orderEntity.userid = Program.configEntity.UserID;
                orderEntity.createUserId = Program.configEntity.UserID;
                orderEntity.jbrCardNo = jbrEntity.jbrCardNo;
                orderEntity.jbrEmail = jbrEntity.jbrEmail;
                orderEntity.jbrName = jbrEntity.jbrName;
                // The phone number comes from the logged-in user, not from the page.
                orderEntity.jbrTelphone = userEntity.Phonenumber;
                // Converts the certificate's Zjlx with DicApi.GetZjlxCode; ApplyCert and
                // GetSealModel later split this value on '_' and need both parts.
                orderEntity.cuszjlx = DicApi.GetZjlxCode(retCertEntity.data.Zjlx);
                //获取当前年检证书的年限和续办政策
                GetPackageList();
            }
        }
        /// <summary>
        /// Looks up renewal packages in two passes: first with a pay type and seal name derived
        /// from the seal tool, then, when that fails or returns nothing, the overload with boolean
        /// flags. An empty or failed final result warns and closes the form.
        /// </summary>
        public void GetPackageList()
        {
            // Default for a key without seals.
            String paytype = "01";//电子签章
            String sealname = "";
            if (isSeal)
            {
                // Example: a dllPath containing "HRSeal" gives pay types "01,22"; any other path
                // not matching the first two gives "01,05".
                if (sealToolHelper.dllPath.Contains("JSZY_SealTool"))
                {
                    paytype = "01,02";
                    sealname = orderEntity.oldprojectname;
                }
                else if (sealToolHelper.dllPath.Contains("HRSeal"))
                {
                    paytype = "01,22";
                    sealname = "江苏签章";
                }
                else
                {
                    paytype = "01,05";
                    sealname = "金格签章";
                }
            }
            //优先获取带服务的年检产品包
            retPackageListEntity = PackageApi.GetPackageList("03", stepEntity.cusType, retItemEntity.data.id, "", Program.configEntity.Access_Token, paytype, retCertEntity.data.CertType, sealname, "02");
            //获取当前匹配的续办政策
            if (retPackageListEntity.code == "200" && retPackageListEntity.data.Count > 0)
            {
            }
            else
            {
                //然后获取默认的产品包
                retPackageListEntity = PackageApi.GetPackageList("03", stepEntity.cusType, retItemEntity.data.id, "", Program.configEntity.Access_Token, true, this.isSeal, "02");
            }
            // Count is read only after the code check, so a failed lookup goes straight to the
            // warning branch.
            if (retPackageListEntity.code == "200")
            {
                if (retPackageListEntity.data.Count == 0)
                {
                    FormHelper.ShowWarning("未获取到对应的产品包，请联系客服QQ：4000000000！", "产品包获取");
                    Close();
                    return;
                }
                // The page reads PackageListStr inside getPackageList, so the property is set
                // before that call.
                PackageListStr = JsonConvert.SerializeObject(retPackageListEntity.data);
                webBrowser1.Document.InvokeScript("getPackageList");
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
            else
            {
                FormHelper.ShowWarning(retPackageListEntity.msg, "产品包获取");
                Close();
            }
        }
        /// <summary>
        /// Lets the page close the window; FormClosing still reports OK.
        /// </summary>
        public void CloseForm()
        {
            Close();
        }
        private void DeferForm_Shown(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// 安装插件
        /// </summary>
        public void InstallFileList()
        {
            // Installs one plugin per error code given to the constructor, in list order; installs
            // that need a download continue after the download completes.
            List<String> listError = JsonConvert.DeserializeObject<List<String>>(LisCodes);
            foreach (String id in listError)
            {
                InstallFile(id);
            }
        }
        public void InstallFile(String id)
        {
            // Plugins are matched here by their test field, while DownFile matches by id.
            // FirstOrDefault yields null for an unknown code, and the next step reads
            // entity.downurl.
            ZhushouNewPlugEntity entity = retNewPlugEntity.data.Where(u => u.test == id).FirstOrDefault();
            // ext keeps the dot. Example: for a download URL ending in ".exe", id "p1" and version
            // "2" the saved file is "p1(2).exe" under tmpDir.
            String ext = entity.downurl.Substring(entity.downurl.LastIndexOf("."));
            String saveName = tmpDir + entity.id + "(" + entity.version + ")" + ext;
            // An existing file is installed only if its hash matches fileHash; otherwise it is
            // downloaded again.
            if (File.Exists(saveName) && Expand.CheckFileHash(saveName, entity.fileHash))
            {
                ProcessHelper.SilentInstall(saveName, entity.command, true, false);
                webBrowser1.Document.InvokeScript("showNormalInfo", new object[] { id });
            }
            else
            {
                // DownFile's completion calls InstallFile again, so a download that passes the
                // hash check ends in an install.
                DownFile("", entity.id);
            }
        }
        public void DownFile(String url, String id)
        {
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            // The url argument is replaced by the plugin's own downurl.
            ZhushouNewPlugEntity entity = retNewPlugEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = entity.downurl;
            String ext = url.Substring(url.LastIndexOf("."));
            // Downloads go to a ".tmp" name first, so the final name only ever holds a file that
            // passed the hash check.
            String tmpfile = tmpDir + entity.id + "(" + entity.version + ").tmp" + ext;
            String savefile = tmpDir + entity.id + "(" + entity.version + ")" + ext;
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(delegate (object sender, DownloadProgressChangedEventArgs e)
            {
            });
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(delegate (object sender, AsyncCompletedEventArgs e)
            {
                // A download that fails the hash check is deleted and reported; no retry follows.
                if (Expand.CheckFileHash(tmpfile, entity.fileHash))
                {
                    File.Copy(tmpfile, savefile, true);
                    File.Delete(tmpfile);
                    //安装
                    InstallFile(entity.test);
                }
                else
                {
                    File.Delete(tmpfile);
                    FormHelper.ShowWarning("驱动下载失败！", "驱动下载");
                }
            });
            // Asynchronous: the method returns at once, and the completion delegate does the copy
            // and install.
            wc.DownloadFileAsync(new Uri(url), tmpfile);
        }

        /// <summary>
        /// 保存产品
        /// </summary>
        public void SaveCp(String str)
        {
            //获取对公账户
            if (retPaymentAccountListEntity.data.Count == 0 || retPaymentAccountListEntity.data.Count > 2)
            {
                // Reached when there are no payment accounts or more than two; the product is then
                // not saved.
                FormHelper.ShowWarning("支付配置错误，请联系客服QQ：4000000000！", "支付配置");
                return;
            }
            OrderEntity cpEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            orderEntity.itemid = cpEntity.itemid;
            // packageid from the page has the form "id@years". Example: "abc@2" stores packageid
            // "abc" and year "2", which ApplyCert multiplies by 12.
            orderEntity.packageid = cpEntity.packageid.Split('@')[0];
            orderEntity.num = cpEntity.num;
            //金额
            orderEntity.jine = cpEntity.jine;
            //年限
            orderEntity.year = cpEntity.packageid.Split('@')[1];
            // jine must parse as a decimal; only positive amounts continue to the invoice step.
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
        public void SaveFp(String str)
        {
            // Copies invoice and delivery fields after Expand.CheckFp accepts them, then fixes the
            // order's type, source, pay type, item and the old certificate data that ApplyCert
            // reads.
            OrderEntity fpEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (Expand.CheckFp(fpEntity))
            {
                orderEntity.needfp = fpEntity.needfp;
                orderEntity.gmfMc = fpEntity.gmfMc;
                orderEntity.gmfNssbh = fpEntity.gmfNssbh;
                orderEntity.gmfDz = fpEntity.gmfDz;
                orderEntity.gmfDh = fpEntity.gmfDh;
                orderEntity.gmfYh = fpEntity.gmfYh;
                orderEntity.gmfZh = fpEntity.gmfZh;
                orderEntity.gmfDzyx = fpEntity.gmfDzyx;
                orderEntity.sendLx = fpEntity.sendLx;
                orderEntity.sendTel = fpEntity.sendTel;
                orderEntity.sendName = fpEntity.sendName;
                // The address is copied according to the page's sendLx before sendLx is set to "2"
                // below.
                if (orderEntity.sendLx == "1")
                {
                    orderEntity.sendAddres = fpEntity.sendAddres;
                }
                orderEntity.ordertype = stepEntity.trafficType;
                orderEntity.orderCom = stepEntity.orderSource;
                orderEntity.payType = "01";
                orderEntity.itemid = retItemEntity.data.id;
                // Reads the first certificate query result from GetKeyInfo; an empty list throws
                // here.
                orderEntity.oldkeylength = retQueryCertEntity.data[0].KeyLength.ToString();
                orderEntity.ishs = "2";
                orderEntity.sendLx = "2";
                // cusType "02" gives rylx "99_53", others "1_22"; ApplyCert uses the part before
                // '_' and ApplyXsSeal the part after it.
                if (stepEntity.cusType == "02")
                {
                    orderEntity.rylx = "99_53";
                }
                else
                {
                    orderEntity.rylx = "1_22";
                }
                // freemonth "0" adds no months to the period computed in ApplyCert.
                orderEntity.freemonth = "0";
                orderEntity.itemExt = retItemEntity.data.ext;
                String certStatus = retQueryCertEntity.data[0].CertStatus.ToString();
                // Only a 1024-bit key with status "4" sets oldcspname to "1", which makes
                // ApplyCert send an absolute end date instead of a period.
                orderEntity.oldcspname = retCertEntity.data.Keybits == 1024 && certStatus == "4" ? "1" : "";
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }
        public void CreateOrder(String paytype)
        {
            // Validates the account setup for the chosen pay type, requires a transfer voucher for
            // "09", then creates the order in the background and shows either a QR code or the
            // transfer steps.
            orderEntity.payType = paytype;
            // Needs an account whose type matches the pay type's side. Example: paytype "09" needs
            // an account with type "09"; paytype "01" needs an account with any other type.
            if (!retPaymentAccountListEntity.data.Any(u => (u.accountType == "09") == (paytype == "09")))
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning("支付配置错误！", "支付配置");
                return;
            }
            // Upload code "31" must have been chosen in ChooseImg before a "09" order is created.
            if (paytype == "09" && !htFile.ContainsKey("31"))
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning("请上传转账凭证！", "转账凭证");
                return;
            }
            BackWorkHelper.Run(() =>
            {
                AddOrder();
            }, () =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                // A message left by AddOrder stops here, before any payment UI is shown.
                if (!string.IsNullOrEmpty(msg_errorName))
                {
                    SyreRen.Form.FormHelper.ShowWarning(msg_errorName);
                    return;
                }
                if (paytype == "01")
                {
                    // Uses the first non-"09" account; the check at the top ensures one exists for
                    // non-"09" pay types.
                    String id = retPaymentAccountListEntity.data.Where(u => u.accountType != "09").FirstOrDefault().id;
                    String qrcode = Expand.CreateBarNew(id, orderEntity.orderid, Program.configEntity.AppType);
                    if (!string.IsNullOrEmpty(qrcode))
                    {
                        webBrowser1.Document.InvokeScript("showQrCode", new object[] { qrcode });
                        webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                    }
                }
                else
                {
                    // Transfer path: registers the order against the "09" account and switches the
                    // page to the transfer steps and service link.
                    String id = retPaymentAccountListEntity.data.Where(u => u.accountType == "09").FirstOrDefault().id;
                    OrderApi.CreateBarNew(id, orderEntity.orderid, Program.configEntity.AppType, Program.configEntity.Access_Token);
                    webBrowser1.Document.InvokeScript("hideStep", new object[] { 11 });
                    webBrowser1.Document.InvokeScript("showStep", new object[] { 10 });
                    String xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                    webBrowser1.Document.InvokeScript("showkf", new object[] { xwUrl });
                }

            }, ex =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "生成订单");
            });
        }
        private void AddOrder()
        {
            // Collects uploaded files into order files; a non-empty msg_errorName stops the order
            // before anything is sent.
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, retSealEntity, out msg_errorName);
            if (!string.IsNullOrEmpty(msg_errorName))
            {
                return;
            }
            orderEntity.orderFiles = lisOrderFiles;

            //基础信息
            orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // payTime and status are set locally before the order is sent.
            orderEntity.status = "3";

            // Expand.EditUser receives the logged-in user and the order before AddOrder sends it.
            Expand.EditUser(userEntity, orderEntity);
            retOrderEntity = OrderApi.AddOrder(orderEntity, Program.configEntity.Access_Token);
            if (retOrderEntity.code != "200")
            {
                msg_errorName = "生成订单失败！-" + "生成订单";
                return;
            }
            // The returned order replaces the local one, so later calls use the orderid it
            // carries.
            orderEntity = retOrderEntity.data;
        }

        public void IsPay()
        {
            try
            {
                // Meant for repeated calls from the page. Data "4" calls payBack; other successful
                // answers do nothing, and a failed answer or an exception warns and calls
                // clearDingshi.
                RetEntity<object> retObj = OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (retObj.code == "200")
                {
                    if (retObj.data.ToString() == "4")
                    {
                        String xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("payBack", new object[] { xwUrl });
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retObj.msg, "支付");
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
            // Rebuilds the QR code with Expand.CreateBar from the item's payType, unlike the
            // account-based CreateBarNew used in CreateOrder.
            String qrcode = Expand.CreateBar(orderEntity.orderid, retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(qrcode))
            {
                webBrowser1.Document.InvokeScript("showQrCode", new object[] { qrcode });
            }
        }
        private void ApplyCert()
        {
            // Background work marks the order, loads the package's products, creates a key pair
            // and CSR on the key, downloads and installs the certificate, records the business
            // status, removes old containers, then updates the order count or extends seals. The
            // completion delegate checks the results in the same order and reports the first
            // failure.
            BackWorkHelper.Run(() =>
            {
                // The products are loaded from retOrderEntity, the order returned by AddOrder, so
                // CreateOrder must have succeeded before this runs.
                OrderApi.UpdateOrderStatus(orderEntity.orderid, Program.configEntity.Access_Token);
                retProductListEntity = ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
                if (retProductListEntity.code != "200")
                {
                    return;
                }
                //订单产品+
                productCFCAEntity = ProductApi.GetCAProduct(retProductListEntity);
                productXSEntity = ProductApi.GetSealProduct(retProductListEntity);
                //申请CP10
                CryptoAgentHelper cryptoAgentHelper = new CryptoAgentHelper();
                // The CSR is produced in the first configured CSP, and the old containers are
                // later removed from that same CSP.
                cryptoAgentHelper.cspName = Program.configEntity.lisCsp[0];
                // A CA product name containing "sm2" in any case selects SM2 with 256 bits; every
                // other name selects 2048 bits.
                if (productCFCAEntity.name.ToLower().IndexOf("sm2") > -1)
                {
                    cryptoAgentHelper.keyAlg = "SM2";
                    cryptoAgentHelper.keyLength = 256;
                }
                else
                {
                    cryptoAgentHelper.keyLength = 2048;
                }
                retCsrEntity = cryptoAgentHelper.PKCS10Requisition();
                if (retCsrEntity.code == "200")
                {
                    //申请证书cfca
                    CFCAEntity CFCA_DATA_ENTITY = new CFCAEntity();
                    CFCA_DATA_ENTITY.ApplyName = CFCAApplyName;
                    CFCA_DATA_ENTITY.KeyLength = cryptoAgentHelper.keyLength;
                    CFCA_DATA_ENTITY.Csr = retCsrEntity.data;
                    if (CFCAApplyName == "ApplyAndDownload")
                    {
                        //年限
                        int month = int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth);
                        // Example: year "2" and freemonth "0" give 24 months. With oldcspname "1",
                        // an old expiry still in the future yields that date plus 24 months; a
                        // past expiry yields today plus 24 months.
                        if (orderEntity.oldcspname == "1")
                        {
                            CFCA_DATA_ENTITY.NotAfter = (DateTime.Now > DateTime.Parse(orderEntity.olddate) ? DateTime.Now.AddMonths(month) : DateTime.Parse(orderEntity.olddate).AddMonths(month)).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            // Otherwise the period in months goes to the request and the end date
                            // is left to CFCAApi.DownloadCert.
                            CFCA_DATA_ENTITY.Period = month;
                        }
                        CFCA_DATA_ENTITY.TemplateId = productCFCAEntity.remark;
                        CFCA_DATA_ENTITY.SubscriberName = orderEntity.cusname;
                        // Uses the part after '_' of the identification type set in SaveJbr.
                        CFCA_DATA_ENTITY.IdentificationType = orderEntity.cuszjlx.Split('_')[1];
                        CFCA_DATA_ENTITY.IdentificationNo = orderEntity.cuszjhm;
                        CFCA_DATA_ENTITY.Email = orderEntity.jbrEmail;
                        // The "@yhlx" marker in the item's extension text becomes the part of rylx
                        // before '_'; for rylx "1_22" that is "1".
                        CFCA_DATA_ENTITY.ExtensionInfo = orderEntity.itemExt.Replace("@yhlx", orderEntity.rylx.Split('_')[0]);
                    }
                    else if (CFCAApplyName == "RenewAndDownload")
                    {
                        CFCA_DATA_ENTITY.SerialNo = serialNo;
                    }
                    // A GUID without hyphens, 32 hex characters, links the certificate download to
                    // the business record written below.
                    String ywid = System.Guid.NewGuid().ToString().Replace("-", "");
                    retApplyCertEntity = CFCAApi.DownloadCert(CFCA_DATA_ENTITY, orderEntity.orderid, productCFCAEntity.id, ywid, Program.configEntity.Access_Token);
                    if (retApplyCertEntity.code == "200")
                    {
                        // Kept so that a renew attempt after a failed install can refer to this
                        // certificate.
                        serialNo = retApplyCertEntity.data.SerialNo;
                        retInstallCertEntity = cryptoAgentHelper.InstallCert(retApplyCertEntity.data);
                        //写入业务状态
                        YwEntity ywCertEntity = new YwEntity();
                        ywCertEntity.ywid = ywid;
                        ywCertEntity.orderId = orderEntity.orderid;
                        ywCertEntity.ywType = "01";
                        ywCertEntity.keyno = orderEntity.oldkeyno;
                        ywCertEntity.ywlx = orderEntity.ordertype;
                        // Status "1" records a successful install; "8" records a failure together
                        // with its message.
                        if (retInstallCertEntity.code == "200")
                        {
                            ywCertEntity.status = "1";
                        }
                        else
                        {
                            ywCertEntity.status = "8";
                            ywCertEntity.bz = retInstallCertEntity.msg;
                        }
                        retObjCertEntity = YwApi.UpdaetYw(ywCertEntity, Program.configEntity.Access_Token);
                        if (retInstallCertEntity.code == "200" && retObjCertEntity.code == "200")
                        {
                            // Old containers are removed only after both the install and the
                            // status update succeed.
                            KeyContainersHelper.DelOldContainer2(Program.configEntity.lisCert, cryptoAgentHelper.cspName);
                            // Without a seal product the order is marked done here; otherwise
                            // SealExpand handles the seals.
                            if (productXSEntity == null)
                            {
                                orderEntity.ybsl = "1";
                                // String comparison: num "1" gives status "10", any other num
                                // gives "7".
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjCertEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                            else
                            {
                                SealExpand expand = new SealExpand();
                                retObjEntity = expand.IsSameProduct(productXSEntity, sealToolHelper.dllPath);
                                if (retObjEntity.code == "200")
                                {
                                    // IsSameProduct decides between extending the existing seal
                                    // product and applying for a new one.
                                    if ((bool)retObjEntity.data)
                                    {
                                        expand.XsApplyName = "Defer";
                                    }
                                    else
                                    {
                                        expand.XsApplyName = "Apply";
                                    }
                                    String qr = "";
                                    // Builds "type-name,picture" pairs joined by '|'. Example:
                                    // type "A", name "B", picture "P" gives "A-B,P"; a name that
                                    // already holds a hyphen is used as is. sealList must not be
                                    // null here.
                                    foreach (SealItemModel model in sealList.seallist)
                                    {
                                        String sealname = model.sealtype + "-" + model.sealname;
                                        if (model.sealname.Contains("-"))
                                        {
                                            sealname = model.sealname;
                                        }
                                        qr += sealname + "," + model.sealpic + "|";
                                    }
                                    retObjEntity = expand.BlSeal(productXSEntity, orderEntity, qr.TrimEnd('|'));
                                }
                            }
                        }
                    }
                }
            }, () =>
            {
                // Failures are reported in pipeline order, so the first failing step decides the
                // message.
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
                    // After an install failure the next attempt on this form uses the renew
                    // request with serialNo.
                    CFCAApplyName = "RenewAndDownload";
                    Close();
                }
                else
                {
                    // Install succeeded, so the next attempt starts again with a full application.
                    CFCAApplyName = "ApplyAndDownload";
                    if (retObjCertEntity.code != "200")
                    {
                        FormHelper.ShowWarning("证书业务更新状态失败：" + retObjCertEntity.msg, "证书业务更新");
                        Close();
                        return;
                    }
                    if (productXSEntity == null)
                    {
                        webBrowser1.Document.InvokeScript("showSuccess");
                    }
                    else
                    {
                        if (retObjEntity.code != "200")
                        {
                            FormHelper.ShowWarning("签章延期失败：" + retObjEntity.msg, "签章延期");
                            Close();
                        }
                        else
                        {
                            webBrowser1.Document.InvokeScript("showSuccess");
                        }
                    }
                }

            }, ex =>
            {
                FormHelper.ShowWarning(ex.Message, "延期");
                Close();
            });
        }
        public void DeferCert()
        {
            // Entry point from the page for the certificate and seal step.
            ApplyCert();
        }
        #region 电子签章
        /// <summary>
        /// 赛思电子印章实体
        /// </summary>
        /// <returns></returns>
        private RetEntity<XsSealEntity> GetSealModel()
        {
            // Builds the seal request from the order and the package price; a failed price lookup
            // or any exception is returned as a message, never thrown.
            RetEntity<XsSealEntity> ret = new RetEntity<XsSealEntity>();
            try
            {
                // The new model is also kept in the field so the callers can add fields to it
                // afterwards.
                model = new XsSealEntity();
                RetEntity<IList<PackageFpEntity>> retPackageFpEntity = new RetEntity<IList<PackageFpEntity>>();
                retPackageFpEntity = PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
                // The price needs a non-empty result; only its first entry is used.
                if (retPackageFpEntity.code == "200" && retPackageFpEntity.data != null && retPackageFpEntity.data.Count > 0)
                {
                    model.ywid = System.Guid.NewGuid().ToString().Replace("-", "");
                    model.ywlx = "3402";
                    model.needfp = orderEntity.needfp;
                    model.email = orderEntity.jbrEmail;
                    model.remark = "在线年检";
                    model.paytype = "43";
                    // The seal product name must contain a hyphen; the part after it becomes the
                    // project name.
                    model.projectname = productXSEntity.name.Split('-')[1];
                    model.customername = orderEntity.cusname.Trim();
                    model.ownedEnterprises = "1";
                    model.receivables = retPackageFpEntity.data[0].money;
                    model.paperNum1 = orderEntity.cuszjhm;
                    // Takes the second character of the customer type; "02" gives "2".
                    model.customerType = orderEntity.custype.Substring(1, 1);
                    model.contactor = orderEntity.jbrName;
                    model.contactorNum = orderEntity.jbrTelphone;
                    // Uses the part before '_' of the identification type.
                    model.paperType1 = orderEntity.cuszjlx.Split('_')[0];
                    // Example: year "1" gives validtime "12".
                    model.validtime = (int.Parse(orderEntity.year) * 12).ToString();
                    String pic = "";
                    // On "Apply", validtime becomes the DateHelper month interval from now to the
                    // old seal date plus the ordered years; an interval of 3 with year "1" gives
                    // "15".
                    if (XsApplyName == "Apply")
                    {
                        //年限
                        model.validtime = (DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(orderEntity.oldsealdate), "M") + int.Parse(orderEntity.year) * 12).ToString();
                        model.ywlx = "3401";
                        model.remark = "在线接口新办";
                        DataTable dt = retSealEntity.data.sealinfo;
                        foreach (DataRow dr in dt.Rows)
                        {
                            String name = dr["sealname"].ToString();
                            pic += name + "," + dr["sealdata"].ToString() + "|";
                        }
                    }
                    // Only the "Apply" branch fills pic, so other modes send empty seal data.
                    model.sealdata = pic.Trim('|');
                    model.intime = DateTime.Now;
                    ret.code = "200";
                    ret.data = model;
                }
                else
                {
                    ret.msg = "获取价格失败！";
                }
            }
            catch (Exception ex)
            {
                ret.msg = "获取签章数据：" + ex.Message;
            }
            return ret;
        }
        private void ApplyXsSeal()
        {
            // Sets the mode before GetSealModel so the model gets the new-application values and
            // the current seals.
            XsApplyName = "Apply";
            RetEntity<XsSealEntity> retSealModel = GetSealModel();
            // Written after GetSealModel, so it also runs when that call failed and returned an
            // error.
            model.projectname = productXSEntity.name.Split('-')[1];
            model.typesOfPersonnel = orderEntity.rylx.Split('_')[1];
            // A failed model copies its code and message into retObjEntity, the field the callers
            // inspect.
            if (retSealModel.code == "200")
            {
                retObjEntity = SealApplyHelper.Apply(retSealModel.data);
                if (retObjEntity.code == "200")
                {
                    //解码申请单
                    String doc = Base64Helper.DecodeBase64("gbk", retObjEntity.data.ToString());
                    // The applicant response is base64 text decoded as GBK XML; businessid and
                    // keysn are read from the business element.
                    String businessid = XmlHelper.GetXmlNodeText(doc, "business/businessid");
                    model.businessid = businessid;
                    model.keysn = XmlHelper.GetXmlNodeText(doc, "business/keysn");
                    //写入业务
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = retSealModel.data.ywid;
                    //临时存储申请单数据，
                    ywEntity.xsXml = retObjEntity.data.ToString();
                    ywEntity.orderId = orderEntity.orderid;
                    // Records the seal application with ywType "02" and ywlx "01" before writing
                    // to the seal platform.
                    ywEntity.ywType = "02";
                    ywEntity.keyno = model.keysn;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "01";
                    // Every later step runs only if the previous one returned "200", and
                    // retObjEntity holds the last result.
                    retObjEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        //写入印章平台
                        retObjEntity = SealApplyHelper.Write(ywEntity.xsXml);
                        // Cleared after the write, so the later UpdaetYw call carries an empty
                        // xsXml.
                        ywEntity.xsXml = "";
                        if (retObjEntity.code == "200")
                        {
                            ywEntity.status = "1";
                            //添加发票
                            if (decimal.Parse(retSealModel.data.receivables) > 0)
                            {
                                // An invoice is added only when the price is above zero.
                                YwFpEntity xsFPentity = new YwFpEntity();
                                xsFPentity.businessid = businessid;
                                xsFPentity.orderid = orderEntity.orderid;
                                xsFPentity.ywId = ywEntity.ywid;
                                xsFPentity.itemId = orderEntity.itemid;
                                xsFPentity.productPackageId = orderEntity.packageid;
                                xsFPentity.productPackagePriceId = productXSEntity.id;
                                // needfp "1" uses the buyer fields from SaveFp; otherwise the
                                // customer's name and number are used and address and bank fields
                                // stay empty.
                                if (orderEntity.needfp == "1")
                                {
                                    xsFPentity.gmfNssbh = orderEntity.gmfNssbh;
                                    xsFPentity.gmfMc = orderEntity.gmfMc;
                                    xsFPentity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                    xsFPentity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                    xsFPentity.gmfDzyx = orderEntity.gmfDzyx;
                                }
                                else
                                {
                                    xsFPentity.gmfNssbh = orderEntity.cuszjhm;
                                    xsFPentity.gmfMc = orderEntity.cusname;
                                    xsFPentity.gmfDzdh = "";
                                    xsFPentity.gmfYhzh = "";
                                    // An empty buyer email falls back to a fixed value.
                                    xsFPentity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                                }
                                xsFPentity.fpstate = "0";
                                xsFPentity.ywstate = "4";
                                xsFPentity.needfp = orderEntity.needfp;
                                xsFPentity.fpType = "01";
                                xsFPentity.jshj = retSealModel.data.receivables;
                                xsFPentity.fpqqlsh = "XS" + ywEntity.ywid;
                                xsFPentity.result = businessid;
                                // InvoiceFp takes the entity by ref and may change it before it is
                                // attached to the business record.
                                SealApplyHelper.InvoiceFp(ref xsFPentity);
                                ywEntity.fpinfo = xsFPentity;
                            }
                            retObjEntity = YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                //修改下单数量
                                orderEntity.ybsl = "1";
                                // Same rule as in ApplyCert: num "1" gives status "10", else "7".
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                        }
                    }
                }
            }
            else
            {
                retObjEntity.code = retSealModel.code;
                retObjEntity.msg = retSealModel.msg;
            }
        }
        private void DeferXsSeal()
        {
            // Same sequence as ApplyXsSeal, with the defer helpers, ywlx "03", and an invoice at
            // every price.
            RetEntity<XsSealEntity> retSealModel = GetSealModel();
            if (retSealModel.code == "200")
            {
                // The model comes from GetSealModel in whatever mode XsApplyName holds at this
                // point.
                retObjEntity = SealDeferHelper.Defer(retSealModel.data);
                if (retObjEntity.code == "200")
                {
                    //解码申请单
                    String doc = Base64Helper.DecodeBase64("gbk", retObjEntity.data.ToString());
                    String businessid = XmlHelper.GetXmlNodeText(doc, "business/businessid");
                    model.businessid = businessid;
                    model.keysn = XmlHelper.GetXmlNodeText(doc, "business/keysn");
                    //写入业务
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = retSealModel.data.ywid;
                    //临时存储申请单数据，
                    ywEntity.xsXml = retObjEntity.data.ToString();
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = "02";
                    ywEntity.keyno = model.keysn;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "03";
                    retObjEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        //写入印章平台
                        retObjEntity = SealDeferHelper.Write(businessid);
                        // Cleared so that UpdaetYw does not send the stored XML again.
                        ywEntity.xsXml = "";
                        if (retObjEntity.code == "200")
                        {
                            ywEntity.status = "1";
                            // Puts the mode back to "Defer" for later model builds.
                            XsApplyName = "Defer";
                            //添加发票
                            YwFpEntity xsFPentity = new YwFpEntity();
                            // Built whatever the price, unlike ApplyXsSeal; jshj takes receivables
                            // as returned.
                            xsFPentity.businessid = businessid;
                            xsFPentity.orderid = orderEntity.orderid;
                            xsFPentity.ywId = ywEntity.ywid;
                            xsFPentity.itemId = orderEntity.itemid;
                            xsFPentity.productPackageId = orderEntity.packageid;
                            xsFPentity.productPackagePriceId = productXSEntity.id;
                            if (orderEntity.needfp == "1")
                            {
                                xsFPentity.gmfNssbh = orderEntity.gmfNssbh;
                                xsFPentity.gmfMc = orderEntity.gmfMc;
                                xsFPentity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                xsFPentity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                xsFPentity.gmfDzyx = orderEntity.gmfDzyx;
                            }
                            else
                            {
                                xsFPentity.gmfNssbh = orderEntity.cuszjhm;
                                xsFPentity.gmfMc = orderEntity.cusname;
                                xsFPentity.gmfDzdh = "";
                                xsFPentity.gmfYhzh = "";
                                xsFPentity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                            }
                            xsFPentity.fpstate = "0";
                            xsFPentity.ywstate = "4";
                            xsFPentity.needfp = orderEntity.needfp;
                            xsFPentity.fpType = "01";
                            xsFPentity.jshj = retSealModel.data.receivables;
                            xsFPentity.fpqqlsh = "XS" + ywEntity.ywid;
                            xsFPentity.result = businessid;
                            SealDeferHelper.InvoiceFp(ref xsFPentity);
                            ywEntity.fpinfo = xsFPentity;
                            retObjEntity = YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                //修改下单数量
                                orderEntity.ybsl = "1";
                                // Same status rule: num "1" gives "10", else "7".
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                        }
                    }
                }
            }
            else
            {
                retObjEntity.code = retSealModel.code;
                retObjEntity.msg = retSealModel.msg;
            }
        }
        #endregion
        public void DownSqd()
        {
            try
            {
                // custype "01" selects the unit form, any other value the personal form, copied
                // from the doc folder under the startup path.
                String sqdFile = orderEntity.custype == "01" ? "业务申请单(单位).docx" : "业务申请单(个人).docx";
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.FileName = sqdFile;
                sfd.Filter = "doc|*.*";
                sfd.ShowDialog();
                String namePath = sfd.FileName;
                // Copy errors, such as a missing source file, are caught below and shown in a
                // message box.
                String srcPath = System.Windows.Forms.Application.StartupPath + "\\doc\\" + sqdFile;
                File.Copy(srcPath, namePath, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void OpenUrl(String url)
        {
            // Hands the URL to BrowserHelper so it opens outside this form.
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }
        private void DeferApplyForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close, including the warning paths, reports OK to the caller.
            this.DialogResult = DialogResult.OK;
        }

        #endregion
        /// <summary>
        /// Fetches transfer details for the loaded payment accounts in the background and sends
        /// them to the page's showTransfer.
        /// </summary>
        public void GetTransferPay()
        {
            BackWorkHelper.Run(() =>
            {
                retTransferPayEntity = PaymentAccountApi.GetTransferPayInfo(retPaymentAccountListEntity.data, Program.configEntity.Access_Token);
            }, () =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                if (retTransferPayEntity.code == "200")
                {
                    // A message left by an earlier AddOrder blocks showing the transfer details
                    // even when this request succeeded.
                    if (!string.IsNullOrEmpty(msg_errorName))
                    {
                        FormHelper.ShowWarning(msg_errorName);
                        return;
                    }
                    webBrowser1.Document.InvokeScript("showTransfer", new object[] { JsonConvert.SerializeObject(retTransferPayEntity.data) });
                }
                else
                {
                    FormHelper.ShowWarning(retTransferPayEntity.msg, "对公信息");
                }
            }, ex =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "对公信息");
            });
        }
    }
}
