/*
 * Drives a multi-step certificate and seal change wizard hosted in an embedded browser page, whose
 * script calls the public members of this form and receives results through InvokeScript calls.
 * The form reads the signing certificate and seal data from the key, resolves the project, payment
 * accounts and a single product package, and collects uploads, handler and invoice details into
 * one shared order. It then creates the order, offers payment by QR code or transfer, and after
 * payment issues a new certificate and applies for or defers the seal. Slow calls run in
 * BackWorkHelper.Run workers whose results go through fields that the UI-thread callbacks read
 * afterwards.
 */
using ElvaRio;
using AlriRo;
using MitaVo;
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
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PriraVio.Ywbl
{
    [ComVisible(true)]
    public partial class BgSqForm : Form
    {
        /// <summary>
        /// Step descriptor from the caller; trafficType picks the wizard variant and cusType is
        /// overwritten from the certificate in SetKeyInfo.
        /// </summary>
        StepEntity stepEntity = null;

        /// <summary>
        /// Filled in ApplyCert from the package's products by type "01" and "02"; a null
        /// productXSEntity means the package has no seal product, so the flow ends after the
        /// certificate.
        /// </summary>
        ProductEntity productCFCAEntity = null;
        ProductEntity productXSEntity = null;

        /// <summary>
        /// Seal request built by GetSealModel and then amended by ApplyXsSeal and DeferXsSeal with
        /// businessid and keysn from the seal service reply.
        /// </summary>
        XsSealEntity model = null;

        /// <summary>
        /// JSON copies of the constructor's listError and lisTest lists; InstallFileList
        /// deserializes LisCodes back, while TestCodes is only written to the log in GetKeyInfo.
        /// </summary>
        public string LisCodes { get; set; }
        public string TestCodes { get; set; }

        /// <summary>
        /// Replaced in the constructor by the logged-in user from configuration; SaveJbr checks the
        /// handler against it and AddOrder edits it from the order.
        /// </summary>
        UserEntity userEntity = new UserEntity();

        /// <summary>
        /// Results are kept in fields rather than locals so that the completion callback of
        /// BackWorkHelper.Run can read what the background delegate stored; each starts as an empty
        /// result until its call runs.
        /// </summary>
        RetEntity<CertificateModel> retCertEntity = new RetEntity<CertificateModel>();
        RetEntity<XS_API_SealInfo> retSealEntity = new RetEntity<XS_API_SealInfo>();
        RetEntity<string> retSealDeferEntity = new RetEntity<string>();
        RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();
        RetEntity<List<CFCAEntity>> retQueryCertEntity = new RetEntity<List<CFCAEntity>>();
        RetEntity<IList<PackageEntity>> retPackageListEntity = new RetEntity<IList<PackageEntity>>();

        /// <summary>
        /// Holds a suffix with a leading dash, for example "-名称变更"; the window title uses it with
        /// the dash removed.
        /// </summary>
        public string BgName { get; set; } = "";

        /// <summary>
        /// Plugin catalogue loaded once in the constructor; InstallFile looks entries up by test
        /// and DownFile by id.
        /// </summary>
        RetEntity<List<ZhushouNewPlugEntity>> retNewPlugEntity = new RetEntity<List<ZhushouNewPlugEntity>>();

        /// <summary>
        /// Passed by reference to KingGridRegister.VerifyRegistered and cleared when verification
        /// fails.
        /// </summary>
        string KGType = "";

        /// <summary>
        /// Seal list read from the key; set to null when device verification fails, so readers
        /// check both null and Count before use.
        /// </summary>
        private SealListModel sealList = new SealListModel();
        RetEntity<KingGridVerifyRes> retKgVerifyRes = new RetEntity<KingGridVerifyRes>();
        /// <summary>
        /// Created with an empty argument; GetPackageList branches on the text of its dllPath.
        /// </summary>
        private SealToolHelper sealToolHelper = new SealToolHelper("");

        /// <summary>
        /// Payment accounts of the project; SaveCp requires one or two entries, and CreateOrder
        /// picks between accountType "09" and the others.
        /// </summary>
        RetEntity<List<PaymentAccountEntity>> retPaymentAccountListEntity = new RetEntity<List<PaymentAccountEntity>>();

        /// <summary>
        /// JSON of the payment accounts, set in GetKeyInfo only when that lookup returns "200", for
        /// the page to read.
        /// </summary>
        public string PaymentAccountListStr { get; set; } = "";

        RetEntity<TransferPayEntity> retTransferPayEntity = new RetEntity<TransferPayEntity>();

        /// <summary>
        /// Seal files for the order; SetKGSeal and SetSeal clear and refill it, and AddOrder
        /// replaces it with the list built by Expand.GetOrderFile.
        /// </summary>
        List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();
        /// <summary>
        /// Maps an upload code to the chosen file path; a second pick for the same code replaces
        /// the path. SaveCp requires "01" (and "02" for trafficType "41"), and CreateOrder requires
        /// "31" for transfers.
        /// </summary>
        Hashtable htFile = new Hashtable();
        private bool isCert = true;
        /// <summary>
        /// Set to false when the user confirms a key without seals for a name change;
        /// GetPackageList then asks only for product type "01".
        /// </summary>
        private bool isSeal = true;
        /// <summary>
        /// The order assembled across the page steps; the defaults set in the constructor are
        /// replaced when SetKeyInfo assigns a fresh entity, and later steps set ordertype, orderCom
        /// and payType again.
        /// </summary>
        OrderEntity orderEntity = new OrderEntity();

        string cpType = "";

        /// <summary>
        /// Download folder for plugins under the application folder; DownFile creates it when
        /// missing.
        /// </summary>
        string tmpDir = Application.StartupPath + "/chajian/";
        RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
        /// <summary>
        /// Error text from the last AddOrder run; as an out argument of Expand.GetOrderFile it is
        /// overwritten at the start of every AddOrder, and the UI callbacks show it instead of
        /// continuing.
        /// </summary>
        string msg_errorName = "";

        RetEntity<string> retCsrEntity = new RetEntity<string>();
        RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();
        RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
        RetEntity<string> retInstallCertEntity = new RetEntity<string>();
        RetEntity<object> retObjCertEntity = new RetEntity<object>();
        RetEntity<object> retObjEntity = new RetEntity<object>();
        /// <summary>
        /// Certificate request mode: stays "ApplyAndDownload" normally, switches to
        /// "RenewAndDownload" after a failed install so the next ApplyCert sends only serialNo, and
        /// returns to apply after a good install.
        /// </summary>
        string CFCAApplyName = "ApplyAndDownload";
        /// <summary>
        /// Serial number of the last downloaded certificate, reused by the renew mode.
        /// </summary>
        string serialNo = "";

        bool bSuccess = false;

        /// <summary>
        /// Seal request mode read by GetSealModel; ApplyXsSeal sets "Apply" and DeferXsSeal sets it
        /// back to "Defer" after a successful write.
        /// </summary>
        string XsApplyName = "Defer";

        /// <summary>
        /// Code returned by GetKhjl and copied into the order by AddOrder; stays empty when the
        /// page never calls GetKhjl.
        /// </summary>
        string userCode = "";

        /// <summary>
        /// Prepares everything the page reads on load: title suffix, serialized user and code
        /// lists, script access to this form and the plugin catalogue. The key itself is read
        /// later, when the page calls GetKeyInfo.
        /// </summary>
        public BgSqForm(StepEntity _stepEntity, List<string> listError, List<string> lisTest)
        {
            InitializeComponent();

            stepEntity = _stepEntity;

            // Only "41", "42" and "12" set a suffix; any other trafficType leaves BgName empty and
            // the title blank.
            if (stepEntity.trafficType == "41")
            {
                BgName = "-名称变更";
            }
            else if (stepEntity.trafficType == "42")
            {
                BgName = "-签章变更";
            }
            else if (stepEntity.trafficType == "12")
            {
                BgName = "-副锁加章";
            }

            userEntity = Program.configEntity.userEntity;

            // Serialized before the page is loaded so the script can read them as properties as
            // soon as it starts.
            UserStr = JsonConvert.SerializeObject(userEntity);
            LisCodes = JsonConvert.SerializeObject(listError);
            TestCodes = JsonConvert.SerializeObject(lisTest);

            // Replaces the empty relative Url from the designer with an absolute path to the local
            // page under the application base directory.
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/bgsq.html");

            // Exposes the public members of this form to the page script; this works together with
            // the ComVisible attribute on the class.
            webBrowser1.ObjectForScripting = this;

            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;

            // Loaded synchronously on the UI thread while the form is being built.
            retNewPlugEntity = CacheApi.ZhushouNewPlugList();

            ShowInTaskbar = true;

            // For example "-签章变更" becomes the title "签章变更".
            this.Text = BgName.Replace("-", "");
        }

        /// <summary>
        /// Reads the key in a worker: picks the configured certificate whose UserAge is "签名",
        /// queries it and its project by serial number, then loads payment accounts and seal data.
        /// The UI callback then either shows the key data on the page or explains the problem and
        /// closes the form.
        /// </summary>
        public void GetKeyInfo()
        {
            BackWorkHelper.Run(() =>
            {
                retCertEntity.code = "200";
                // FirstOrDefault gives null when no certificate has that usage; the SerialNumber
                // access below then throws and the exception callback shows the message and closes
                // the form.
                retCertEntity.data = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();

                if (retCertEntity.code == "200")
                {
                    // Its first entry later supplies KeyLength and CertStatus in SaveCp and
                    // SaveFp.
                    retQueryCertEntity = CFCAApi.QueryCert(new CFCAEntity() { SerialNo = retCertEntity.data.SerialNumber });
                    //通过ukerysn获取项目
                    retItemEntity = ItemApi.GetZSItemBySerialNumber(Program.configEntity.APP_ID, retCertEntity.data.SerialNumber, Program.configEntity.Access_Token);

                    if (retItemEntity.code == "200")
                    {
                        // Set only here, so the page sees ItemStr only after the project lookup
                        // succeeds.
                        ItemStr = JsonConvert.SerializeObject(retItemEntity.data);

                        SyreRen.Log.LogHelper.WriteLog("TestCodes", TestCodes);

                        //该项目下支付账榜的收款账户
                        retPaymentAccountListEntity = PaymentAccountApi.GetPaymentAccountList(retItemEntity.data.id, Program.configEntity.AppType, Program.configEntity.Access_Token);
                        if (retPaymentAccountListEntity.code == "200")
                        {
                            PaymentAccountListStr = JsonConvert.SerializeObject(retPaymentAccountListEntity.data);
                        }

                        // Seal data comes from the seal tool when it reports existing seals;
                        // otherwise the device is verified, and on success sealList keeps the
                        // value it already had.
                        bool bAlreadyExistKingGridSeal = sealToolHelper.TORNEZA_IsExist("");
                        if (bAlreadyExistKingGridSeal)
                        {
                            sealList = sealToolHelper.TORNEZA_ReadSealsData("");
                        }
                        else
                        {
                            KingGridVerifyParam xSResourceMaintainInfo = new KingGridVerifyParam();
                            // Uses the device serial of the first configured certificate, so at
                            // least one certificate must be configured.
                            xSResourceMaintainInfo.KeySN = Program.configEntity.lisCert[0].DeviceSN;
                            retKgVerifyRes = KingGridRegister.VerifyRegistered(xSResourceMaintainInfo, ref KGType);
                            if (retKgVerifyRes.code == "200" && retKgVerifyRes.data.result)
                            {
                            }
                            else
                            {
                                KGType = "";
                                // A null list sends the UI callback down the no-seal branch.
                                sealList = null;
                            }
                        }
                    }
                }
            }, () =>
            {
                // Runs on the UI thread after the worker and decides the next step from the
                // results stored in the fields.
                if (retCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retCertEntity.msg, "证书获取");
                    Close();
                }
                else
                {
                    if (retItemEntity.code == "200")
                    {
                        if (retItemEntity.code == "505")
                        {
                            FormHelper.ShowWarning(retItemEntity.msg + "，请联系客服QQ：4000000000!", "项目获取");
                            Close();
                            return;
                        }
                        // A key with at least one seal goes straight to SetKeyInfo; otherwise the
                        // user is asked whether this is a secondary key without seals.
                        if (sealList != null && sealList.seallist.Count > 0)
                        {
                            SetKeyInfo();
                        }
                        else
                        {
                            if (FormHelper.ShowConfirm("请确认当前锁是否为副锁（没有签章）？", "签章获取"))
                            {
                                // A name change may continue without seals and then asks only for
                                // the certificate product; a seal change closes the form. For
                                // other trafficType values nothing happens and the form stays
                                // open.
                                if (stepEntity.trafficType == "41")
                                {
                                    SetKeyInfo();
                                    isSeal = false;
                                }
                                else if (stepEntity.trafficType == "42")
                                {
                                    FormHelper.ShowWarning("副锁无法变更签章", "签章获取");
                                    Close();
                                }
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
            }, (ex) =>
            {
                FormHelper.ShowWarning(ex.Message, "锁内信息获取");
                Close();
            });
        }

        /// <summary>
        /// Builds a fresh order from the signing certificate and project, adds seal files from the
        /// seal service result or the seal tool list, fills the old key number and passes the order
        /// to the page as JSON through setKeyInfo. Errors are shown without closing the form.
        /// </summary>
        private void SetKeyInfo()
        {
            try
            {
                OrderEntity entity = new OrderEntity();
                // Overwritten from the certificate so the package lookup and the rylx choice later
                // follow the certificate's customer type.
                stepEntity.cusType = retCertEntity.data.CusType;
                entity.custype = stepEntity.cusType;
                entity.cusname = retCertEntity.data.CusName;
                entity.oldcusname = retCertEntity.data.CusName;
                entity.cuszjhm = retCertEntity.data.Zjhm;
                entity.olddate = retCertEntity.data.NotAfterSystemTime;
                entity.oldcetno = retCertEntity.data.SerialNumber;
                entity.itemName = retItemEntity.data.name;

                // SetSeal runs only when retSealEntity holds a "200" result; otherwise SetKGSeal
                // uses sealList.
                if (retSealEntity.code == "200")
                {
                    SetSeal(retSealEntity.data, entity);
                }
                else
                {
                    SetKGSeal(entity);
                }

                orderEntity = entity;
                // Fallback chain for the old key number: the serial from SetSeal, then the device
                // serial of the first certificate, then two KeyHelper reads; each step runs only
                // while the value is still empty.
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

                // entity and orderEntity are the same object here, so the JSON also carries the
                // oldkeyno filled just above.
                string str = JsonConvert.SerializeObject(entity);
                webBrowser1.Document.InvokeScript("setKeyInfo", new object[] { str });
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "SetKeyInfo");
            }
        }

        /// <summary>
        /// Turns each seal of sealList into an order file: the picture path, the part of the seal
        /// name after its first dash, and a file type from the order-file dictionary whose label
        /// contains that name and whose value starts with "2".
        /// </summary>
        private void SetKGSeal(OrderEntity entity)
        {
            try
            {
                // Cleared first so repeated calls do not collect duplicate files.
                lisOrderFiles.Clear();
                if (sealList != null && sealList.seallist.Count > 0)
                {
                    // Project code and expiry come from the first seal only.
                    entity.oldprojectname = sealList.seallist[0].projectcode[0];
                    entity.oldsealdate = sealList.seallist[0].validend;

                    List<DicEntity> lisFiles = DicApi.GetDicListByType("henrytech_orderfile_type", Program.configEntity.Access_Token).data.ToList();
                    foreach (var item in sealList.seallist)
                    {
                        OrderFileEntity file = new OrderFileEntity();
                        file.base64 = "1";
                        file.filePath = item.sealpic;
                        string sealname = item.sealname;
                        // Split('-')[1] keeps only the second part; for example "a-合同章" gives
                        // "合同章", and a name without a dash is used whole.
                        if (sealname.Contains("-"))
                        {
                            sealname = sealname.Split('-')[1];
                        }
                        // First() throws when the dictionary has no match; the catch shows a
                        // warning and entity.orderFiles is then left unset.
                        string fileType = lisFiles.Where(u => u.DictLabel.Contains(sealname) && u.DictValue.StartsWith("2")).First().DictValue;

                        file.fileType = fileType;
                        file.fileName = sealname;
                        lisOrderFiles.Add(file);
                    }
                    entity.orderFiles = lisOrderFiles;
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "SetKGSeal");
            }
        }

        /// <summary>
        /// Copies the project name, key serial and first seal time from retSealEntity, then builds
        /// one order file per row of the seal table; orderFiles is assigned even when there is no
        /// table, giving an empty list.
        /// </summary>
        private void SetSeal(XS_API_SealInfo xs_API_SealInfo, OrderEntity entity)
        {
            try
            {
                lisOrderFiles.Clear();
                // Reads the field retSealEntity directly, not the parameter, for project name and
                // serial.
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
                        OrderFileEntity file = new OrderFileEntity();
                        file.base64 = "1";
                        file.filePath = dr["sealdata"].ToString();
                        string sealname = dr["sealname"].ToString();
                        // A name such as "03-财务章" gives fileType "203" and fileName "财务章"; a name
                        // without a dash throws, and the catch shows a warning.
                        file.fileType = "2" + sealname.Split('-')[0];
                        file.fileName = sealname.Split('-')[1];
                        lisOrderFiles.Add(file);
                    }
                }
                entity.orderFiles = lisOrderFiles;
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "SetSeal");
            }
        }

        /// <summary>
        /// Read by the page script for its heading.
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
            get { return Program.configEntity.FileUrl; }
        }

        /// <summary>
        /// Called by the page with an upload code and the id of the element that shows it. An empty
        /// choice tells the page to show nothing and stores nothing; otherwise the path is stored
        /// under the code and shown.
        /// </summary>
        public void ChooseImg(string code, string id, string title, int width)
        {
            string file = FileHelper.SelectImg(title, width);
            if (string.IsNullOrEmpty(file))
            {
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, file });
                return;
            }
            // Backslashes become forward slashes, for example "C:\a\b.jpg" becomes "C:/a/b.jpg",
            // before the path is stored and passed to the page.
            file = file.Replace("\\", "/");
            if (!htFile.ContainsKey(code))
            {
                htFile.Add(code, file);
            }
            else
            {
                htFile[code] = file;
            }
            // Upload code "05" is also read as an identity card; the page gets the name and number
            // only when a name was found.
            if (code == "05")
            {
                string name;
                string zjhm;
                Expand.GetCardInfo(file, out name, out zjhm);
                if (!string.IsNullOrEmpty(name))
                {
                    webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, zjhm });
                }
            }
            webBrowser1.Document.InvokeScript("showImg", new object[] { id, file });
        }

        /// <summary>
        /// Takes the handler details from the page JSON and checks them against the logged-in user
        /// and the uploads; only when Expand.CheckJbr passes are they copied into the order and the
        /// package lookup started.
        /// </summary>
        public void SaveJbr(string str)
        {
            // This local orderEntity hides the field; the this.orderEntity lines below write to
            // the field.
            OrderEntity orderEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity user = new UserEntity();
            user.CardID = orderEntity.jbrCardNo;
            user.Email = orderEntity.jbrEmail;
            user.UserName = orderEntity.jbrName;
            if (Expand.CheckJbr(user, userEntity, htFile))
            {
                this.orderEntity.userid = Program.configEntity.UserID;
                this.orderEntity.createUserId = Program.configEntity.UserID;
                this.orderEntity.jbrCardNo = orderEntity.jbrCardNo;
                this.orderEntity.jbrEmail = orderEntity.jbrEmail;
                this.orderEntity.jbrName = orderEntity.jbrName;
                // The phone number comes from the logged-in user, not from the page.
                this.orderEntity.jbrTelphone = userEntity.Phonenumber;
                // Converts the certificate's identity type through the dictionary; ApplyCert and
                // GetSealModel later split this value on "_".
                this.orderEntity.cuszjlx = DicApi.GetZjlxCode(retCertEntity.data.Zjlx);

                GetPackageList();
            }
        }

        /// <summary>
        /// Works out the product types and seal name to ask for, queries packages, falls back to a
        /// second query form, and accepts exactly one package. For example, with seals, an "HRSeal"
        /// tool and trafficType "41", it asks for "01,22" with seal name "江苏签章".
        /// </summary>
        public void GetPackageList()
        {
            string productType = "";
            string sealName = "";
            string certType = "";
            if (isSeal)
            {
                // The tool is identified by the text of its dll path; with "JSZY_SealTool" the
                // seal name is the old project name read from the key.
                if (sealToolHelper.dllPath.Contains("JSZY_SealTool"))
                {
                    sealName = orderEntity.oldprojectname;
                    if (stepEntity.trafficType == "42")
                    {
                        productType = "02";
                    }
                    else
                    {
                        productType = "01,02";
                    }
                }
                else if (sealToolHelper.dllPath.Contains("HRSeal"))//江苏签章
                {
                    if (stepEntity.trafficType == "42")
                    {
                        productType = "22";
                    }
                    else
                    {
                        productType = "01,22";
                    }
                    sealName = "江苏签章";
                }
                else//金格签章
                {
                    if (stepEntity.trafficType == "42")
                    {
                        productType = "05";
                    }
                    else
                    {
                        productType = "01,05";
                    }
                    sealName = "金格签章";
                }
            }
            else
            {
                // Without seals only the certificate product "01" is requested and the seal name
                // stays empty.
                productType = "01";
            }
            retPackageListEntity = PackageApi.GetPackageList(stepEntity.trafficType, stepEntity.cusType, retItemEntity.data.id, "1",
                Program.configEntity.Access_Token, productType, certType, sealName, "02");
            if (retPackageListEntity.code == "200" && retPackageListEntity.data.Count > 0)
            {
            }
            else
            {
                // The fallback asks by flags instead: certificate only for a name change, and
                // seals only when isSeal is true.
                bool isOnlyQm = stepEntity.trafficType == "41";
                retPackageListEntity = PackageApi.GetPackageList(stepEntity.trafficType, stepEntity.cusType, retItemEntity.data.id, "",
                    Program.configEntity.Access_Token, isOnlyQm, isSeal, "02");
            }
            if (retPackageListEntity.code == "200")
            {
                // Zero or several packages both close the form, because the later steps need one
                // package.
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
                    // The page renders the stored PackageListStr for the given traffic and product
                    // types, then moves to the next step.
                    webBrowser1.Document.InvokeScript("getPackageList", new object[] { stepEntity.trafficType, productType });
                    webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });//1价格选择
                }
            }
            else
            {
                FormHelper.ShowWarning(retPackageListEntity.msg, "产品包获取");
                Close();
            }
        }

        /// <summary>
        /// Lets the page script close the window.
        /// </summary>
        public void CloseForm()
        {
            Close();
        }

        private void DeferForm_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Installs each plugin named in LisCodes; entries that need a download finish later, in
        /// the download completion handler.
        /// </summary>
        public void InstallFileList()
        {
            List<string> lisFile = JsonConvert.DeserializeObject<List<string>>(LisCodes);
            foreach (var item in lisFile)
            {
                InstallFile(item);
            }
        }

        /// <summary>
        /// Installs a catalogue plugin when a local copy with the expected hash exists; otherwise
        /// downloads it, and the download handler calls this method again.
        /// </summary>
        public void InstallFile(string id)
        {
            var item = retNewPlugEntity.data.Where(u => u.test == id).FirstOrDefault();

            string ext = item.downurl.Substring(item.downurl.LastIndexOf("."));//扩展名

            // For example id "p1", version "2.0" and a download url ending in ".exe" give
            // "chajian/p1(2.0).exe" under the application folder.
            string savefile = tmpDir + item.id + "(" + item.version + ")" + ext;

            if (File.Exists(savefile) && Expand.CheckFileHash(savefile, item.fileHash))
            {
                ProcessHelper.SilentInstall(savefile, item.command, true, false);

                webBrowser1.Document.InvokeScript("showNormalInfo", new object[] { id });
            }
            else
            {
                DownFile("", item.id);
            }
        }

        /// <summary>
        /// Downloads a plugin into a temporary file, checks its hash, moves it to the final name
        /// and calls InstallFile again; the url argument is replaced by the catalogue's download
        /// url.
        /// </summary>
        public void DownFile(string url, string id)
        {
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            var item = retNewPlugEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = item.downurl;
            string ext = url.Substring(url.LastIndexOf("."));//扩展名

            // The temporary name keeps the extension last, for example "p1(2.0).tmp.exe", and is
            // never the final name, so a partial download is not taken for a finished one.
            string tmpfile = tmpDir + item.id + "(" + item.version + ").tmp" + ext;
            string savefile = tmpDir + item.id + "(" + item.version + ")" + ext;

            WebClient client = new WebClient();
            client.DownloadProgressChanged += (sender, e) =>
            {
            };
            client.DownloadFileCompleted += (sender, e) =>
            {
                // The final file is written only after the hash matches, so the InstallFile call
                // that follows finds a verified file and installs it instead of downloading again.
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
            client.DownloadFileAsync(new Uri(url), tmpfile);
        }

        /// <summary>
        /// Validates the package step and records the chosen package; a positive amount leads the
        /// page to the invoice step, while a free order gets its defaults here and is created at
        /// once in a worker.
        /// </summary>
        public void SaveCp(string str, string cusname2, string cusname3)
        {
            OrderEntity orderEntity = JsonConvert.DeserializeObject<OrderEntity>(str);

            if (!htFile.ContainsKey("01"))
            {
                FormHelper.ShowWarning("请上传申请单！", "申请单");
                return;
            }
            if (stepEntity.trafficType == "41")
            {
                if (!htFile.ContainsKey("02"))
                {
                    FormHelper.ShowWarning("请上传新营业执照！", "新营业执照");
                    return;
                }
                if (string.IsNullOrEmpty(cusname2) || string.IsNullOrEmpty(cusname3))
                {
                    FormHelper.ShowWarning("新名称不能为空！", "新名称");
                    return;
                }
                // The two entries are compared after trimming, but cusname2 is stored as entered.
                if (cusname2.Trim() != cusname3.Trim())
                {
                    FormHelper.ShowWarning("两次新名称不一致！", "新名称");
                    return;
                }
                this.orderEntity.cusname = cusname2;
            }

            // One or two payment accounts are accepted; zero or more than two stop here.
            if (retPaymentAccountListEntity.data.Count == 0 || retPaymentAccountListEntity.data.Count > 2)
            {
                FormHelper.ShowWarning("支付配置错误，请联系客服QQ：4000000000！", "支付配置");
                return;
            }

            this.orderEntity.itemid = orderEntity.itemid;
            // packageid arrives as "id@years", for example "abc@3" gives packageid "abc" and year
            // "3", which ApplyCert and GetSealModel later turn into months.
            this.orderEntity.packageid = orderEntity.packageid.Split('@')[0];
            this.orderEntity.num = orderEntity.num;
            this.orderEntity.jine = orderEntity.jine;
            this.orderEntity.year = orderEntity.packageid.Split('@')[1];

            // decimal.Parse throws on an empty or non-numeric amount.
            if (decimal.Parse(this.orderEntity.jine) > 0)
            {
                webBrowser1.Document.InvokeScript("getFpInfo", new object[] { this.orderEntity.custype });
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });//2发票选择
            }
            else
            {
                // sendLx is copied so the address is taken only for "1", but it is reassigned to
                // "2" below.
                this.orderEntity.sendLx = orderEntity.sendLx;
                this.orderEntity.sendTel = orderEntity.sendTel;
                this.orderEntity.sendName = orderEntity.sendName;
                if (this.orderEntity.sendLx == "1")
                {//1邮寄，2现场领取
                    this.orderEntity.sendAddres = orderEntity.sendAddres;
                }
                this.orderEntity.ordertype = this.stepEntity.trafficType;
                this.orderEntity.orderCom = this.stepEntity.orderSource;

                this.orderEntity.payType = "01";//默认支付宝支付

                this.orderEntity.itemid = retItemEntity.data.id;
                // Taken from the first certificate returned by the query in GetKeyInfo.
                this.orderEntity.oldkeylength = retQueryCertEntity.data[0].KeyLength.ToString();
                this.orderEntity.ishs = "2";//默认不开发票
                this.orderEntity.sendLx = "2";//默认现场领取
                if (this.stepEntity.cusType == "02")
                {
                    this.orderEntity.rylx = "99_53";//默认其他
                }
                else
                {
                    this.orderEntity.rylx = "1_22";//默认联系人
                }

                this.orderEntity.freemonth = "0";
                this.orderEntity.itemExt = retItemEntity.data.ext;

                string oldcspname = retQueryCertEntity.data[0].CertStatus.ToString();
                // oldcspname becomes "1" only when the old certificate has 1024 bits and its
                // status is "4"; ApplyCert then bases the new expiry on the old one.
                this.orderEntity.oldcspname = retCertEntity.data.Keybits == 1024 && oldcspname == "4" ? "1" : "";

                // A free order gets status "4", while SaveFp gives a paid order "3".
                this.orderEntity.status = "4";

                BackWorkHelper.Run(() =>
                {
                    AddOrder();
                }, () =>
                {
                    // AddOrder reports its failures only through msg_errorName, so the callback
                    // checks it before showing the next page.
                    if (!string.IsNullOrEmpty(msg_errorName))
                    {
                        FormHelper.ShowWarning(msg_errorName);
                        return;
                    }
                    string xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                    webBrowser1.Document.InvokeScript("showKfInfo", new object[] { xwUrl });
                }, (ex) =>
                {
                    FormHelper.ShowWarning(ex.Message, "生成订单");
                });
            }
        }

        /// <summary>
        /// Copies the invoice buyer details and sets the same order defaults as the free path in
        /// SaveCp, with status "3"; the order itself is created later by CreateOrder.
        /// </summary>
        public void SaveFp(string str)
        {
            OrderEntity ent = JsonConvert.DeserializeObject<OrderEntity>(str);

            // When Expand.CheckFp rejects the details nothing is changed and the page stays on
            // this step.
            if (!Expand.CheckFp(ent))
            {
                return;
            }

            orderEntity.needfp = ent.needfp;
            orderEntity.gmfMc = ent.gmfMc;
            orderEntity.gmfNssbh = ent.gmfNssbh;
            orderEntity.gmfDz = ent.gmfDz;
            orderEntity.gmfDh = ent.gmfDh;
            orderEntity.gmfYh = ent.gmfYh;
            orderEntity.gmfZh = ent.gmfZh;
            orderEntity.gmfDzyx = ent.gmfDzyx;

            orderEntity.sendLx = ent.sendLx;
            orderEntity.sendTel = ent.sendTel;
            orderEntity.sendName = ent.sendName;
            if (orderEntity.sendLx == "1")
            {//1邮寄，2现场领取
                orderEntity.sendAddres = ent.sendAddres;
            }
            orderEntity.ordertype = this.stepEntity.trafficType;
            orderEntity.orderCom = this.stepEntity.orderSource;

            orderEntity.payType = "01";//默认支付宝支付

            orderEntity.itemid = retItemEntity.data.id;
            orderEntity.oldkeylength = retQueryCertEntity.data[0].KeyLength.ToString();
            orderEntity.ishs = "2";//默认不开发票
            orderEntity.sendLx = "2";//默认现场领取
            if (this.stepEntity.cusType == "02")
            {
                orderEntity.rylx = "99_53";//默认其他
            }
            else
            {
                orderEntity.rylx = "1_22";//默认联系人
            }

            orderEntity.freemonth = "0";
            orderEntity.itemExt = retItemEntity.data.ext;

            string oldcspname = retQueryCertEntity.data[0].CertStatus.ToString();
            orderEntity.oldcspname = retCertEntity.data.Keybits == 1024 && oldcspname == "4" ? "1" : "";

            //待支付
            orderEntity.status = "3";

            webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });//3选择支付方式

        }

        /// <summary>
        /// Creates the order for the chosen payment type and then shows either a QR code or the
        /// transfer step. An account must exist whose "09" state matches the choice, and a transfer
        /// needs the proof upload "31".
        /// </summary>
        public void CreateOrder(string paytype)
        {
            orderEntity.payType = paytype;
            // For example paytype "01" needs an account other than "09", and paytype "09" needs a
            // "09" account.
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

            // AddOrder runs in the worker; the callback closes the page layer before checking
            // msg_errorName.
            BackWorkHelper.Run(() =>
            {
                AddOrder();
            }, () =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                if (!string.IsNullOrEmpty(msg_errorName))
                {
                    FormHelper.ShowWarning(msg_errorName);
                    return;
                }
                if (paytype == "01")
                {
                    // orderEntity.orderid is available here because AddOrder replaced the order
                    // with the one returned by the server.
                    string barid = retPaymentAccountListEntity.data.Where(u => u.accountType != "09").FirstOrDefault().id;
                    string result = Expand.CreateBarNew(barid, orderEntity.orderid, Program.configEntity.AppType);
                    if (!string.IsNullOrEmpty(result))
                    {
                        webBrowser1.Document.InvokeScript("showQrCode", new object[] { result });
                        webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });//4支付
                    }
                }
                else
                {
                    // A transfer registers the transfer account against the order and switches the
                    // page from step 11 to step 10.
                    string barid = retPaymentAccountListEntity.data.Where(u => u.accountType == "09").FirstOrDefault().id;
                    OrderApi.CreateBarNew(barid, orderEntity.orderid, Program.configEntity.AppType, Program.configEntity.Access_Token);
                    webBrowser1.Document.InvokeScript("hideStep", new object[] { 11 });
                    webBrowser1.Document.InvokeScript("showStep", new object[] { 10 });

                    string xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                    webBrowser1.Document.InvokeScript("showkf", new object[] { xwUrl });
                }
            }, (ex) =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "生成订单");
            });
        }

        /// <summary>
        /// Runs in a worker: collects the order files, stamps the pay time and manager code, edits
        /// the user, then submits the order. Success replaces orderEntity with the server's copy,
        /// which later steps rely on for orderid.
        /// </summary>
        private void AddOrder()
        {
            //更改客户信息
            #region 更改客户信息
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, retSealEntity, sealList, out msg_errorName);
            // GetOrderFile sets msg_errorName; a non-empty value stops before anything is
            // submitted.
            if (!string.IsNullOrEmpty(msg_errorName))
            {
                return;
            }
            orderEntity.orderFiles = lisOrderFiles;
            // Local time in the form "yyyy-MM-dd HH:mm:ss".
            orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            orderEntity.userCode = userCode;

            Expand.EditUser(userEntity, orderEntity);

            retOrderEntity = OrderApi.AddOrder(orderEntity, Program.configEntity.Access_Token);
            if (retOrderEntity.code != "200")
            {
                msg_errorName = "生成订单失败！-生成订单";
                return;
            }
            orderEntity = retOrderEntity.data;
            #endregion
        }

        /// <summary>
        /// Polled by the page: status "4" calls payBack with the service url, any other status does
        /// nothing so the page can poll again, and a failed call or exception warns and calls
        /// clearDingshi.
        /// </summary>
        public void IsPay()
        {
            try
            {
                var res = OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (res.code == "200")
                {
                    if (res.data.ToString() == "4")
                    {
                        string xwUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("payBack", new object[] { xwUrl });
                    }
                }
                else
                {
                    FormHelper.ShowWarning(res.msg, "支付");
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
        /// Builds a new payment QR code for the current order with the project's payType; an empty
        /// result leaves the page as it is.
        /// </summary>
        public void ReQrCode()
        {
            string result = Expand.CreateBar(orderEntity.orderid, retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(result))
            {
                webBrowser1.Document.InvokeScript("showQrCode", new object[] { result });
            }
        }

        /// <summary>
        /// Runs after payment: marks the order paid, loads the package's products, creates a key
        /// pair request, downloads and installs the new certificate, records the business step, and
        /// then completes the order or continues with the seal. The UI callback checks each result
        /// in that order.
        /// </summary>
        private void ApplyCert()
        {
            BackWorkHelper.Run(() =>
            {
                //订单状态变化为已支付
                OrderApi.UpdateOrderStatus(orderEntity.orderid, Program.configEntity.Access_Token);

                //根据产品包id查询产品
                retProductListEntity = ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
                if (retProductListEntity.code != "200")
                {
                    return;
                }
                productCFCAEntity = retProductListEntity.data.Where(u => u.type == "01").FirstOrDefault();
                productXSEntity = retProductListEntity.data.Where(u => u.type == "02").FirstOrDefault();

                #region 申请证书
                CryptoAgentHelper cryptoAgentHelper = new CryptoAgentHelper();
                cryptoAgentHelper.cspName = Program.configEntity.lisCsp[0];
                // A product name containing "sm2" in any case gives an SM2 request with 256-bit
                // length; any other name gives a 2048-bit request.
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
                    CFCAEntity entity = new CFCAEntity();
                    entity.ApplyName = CFCAApplyName;
                    entity.KeyLength = cryptoAgentHelper.keyLength;
                    entity.Csr = retCsrEntity.data;
                    if (CFCAApplyName == "ApplyAndDownload")
                    {
                        // Months of validity are years times twelve plus free months; for example
                        // year "2" and freemonth "0" give 24.
                        int freemonth = int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth);
                        // With oldcspname "1" the new expiry is the later of now and the old
                        // expiry plus those months, formatted "yyyy-MM-dd"; otherwise only the
                        // period is sent.
                        if (orderEntity.oldcspname == "1")
                        {
                            if (DateTime.Now > DateTime.Parse(orderEntity.olddate))
                            {
                                entity.NotAfter = DateTime.Now.AddMonths(freemonth).ToString("yyyy-MM-dd");
                            }
                            else
                            {
                                entity.NotAfter = DateTime.Parse(orderEntity.olddate).AddMonths(freemonth).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            entity.Period = freemonth;
                        }
                        entity.TemplateId = productCFCAEntity.remark;
                        entity.SubscriberName = orderEntity.cusname;
                        // cuszjlx and rylx are "_"-joined pairs; for example rylx "1_22" puts "1"
                        // in place of "@yhlx".
                        entity.IdentificationType = orderEntity.cuszjlx.Split('_')[1];
                        entity.IdentificationNo = orderEntity.cuszjhm;
                        entity.Email = orderEntity.jbrEmail;
                        entity.ExtensionInfo = orderEntity.itemExt.Replace("@yhlx", orderEntity.rylx.Split('_')[0]);
                    }
                    else if (CFCAApplyName == "RenewAndDownload")
                    {
                        entity.SerialNo = serialNo;
                    }

                    // A GUID without dashes, 32 hex characters, ties the download, install and
                    // business record together.
                    string ywid = Guid.NewGuid().ToString().Replace("-", "");

                    retApplyCertEntity = CFCAApi.DownloadCert(entity, orderEntity.orderid, productCFCAEntity.id, ywid, Program.configEntity.Access_Token);
                    if (retApplyCertEntity.code == "200")
                    {
                        serialNo = retApplyCertEntity.data.SerialNo;
                        //安装证书
                        retInstallCertEntity = cryptoAgentHelper.InstallCert(retApplyCertEntity.data);

                        YwEntity ywEntity = new YwEntity();
                        ywEntity.ywid = ywid;
                        ywEntity.orderId = orderEntity.orderid;
                        ywEntity.ywType = "01";
                        ywEntity.keyno = orderEntity.oldkeyno;
                        ywEntity.ywlx = orderEntity.ordertype;
                        // The business record is written in both cases, with status "1" on a good
                        // install or "8" with the install message.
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
                            // The old container is removed only after both the install and the
                            // business update succeeded.
                            KeyContainersHelper.DelOldContainer2(Program.configEntity.lisCert, cryptoAgentHelper.cspName);
                            //签名证书申请成功，如果只有证书，修改订单状态为已完成
                            if (productXSEntity == null)
                            {
                                orderEntity.ybsl = "1";
                                // ybsl is "1", so the order gets "10" when num is "1" and "7"
                                // otherwise; the comparison is of strings.
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjCertEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                            else
                            {
                                // Order type "35" applies for seals again; other types defer the
                                // existing seals.
                                if (orderEntity.ordertype == "35")//补领
                                {
                                    ApplyXsSeal();
                                }
                                else //延期
                                {
                                    DeferXsSeal();
                                }
                            }
                        }
                    }
                }
                #endregion
            }, () =>
            {
                if (retCsrEntity.code != "200")
                {
                    FormHelper.ShowWarning(retCsrEntity.msg, "p10生成");
                    Close();
                    return;
                }
                if (retApplyCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retApplyCertEntity.msg, "证书申请");
                    Close();
                    return;
                }

                // A failed install switches to renew mode so a later ApplyCert on this instance
                // sends only the serial of the certificate already issued.
                if (retInstallCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retInstallCertEntity.msg, "证书写入");
                    CFCAApplyName = "RenewAndDownload";
                    Close();
                    return;
                }
                else
                {
                    CFCAApplyName = "ApplyAndDownload";
                }

                if (retObjCertEntity.code != "200")
                {
                    FormHelper.ShowWarning("证书业务更新状态失败：" + retObjCertEntity.msg, "证书业务更新");
                    Close();
                    return;
                }
                if (productXSEntity == null)
                {
                    webBrowser1.Document.InvokeScript("showSuccess");
                    return;
                }
                // retObjEntity holds the result of the last seal step, including a failure copied
                // from GetSealModel.
                if (retObjEntity.code != "200")
                {
                    FormHelper.ShowWarning("签章延期失败：" + retObjEntity.msg, "签章延期");
                    Close();
                    return;
                }
                webBrowser1.Document.InvokeScript("showSuccess");
            }, (ex) =>
            {
                FormHelper.ShowWarning(ex.Message, "延期");
                Close();
            });
        }

        /// <summary>
        /// Page entry point for the issue step after payment.
        /// </summary>
        public void DeferCert()
        {
            ApplyCert();
        }

        /// <summary>
        /// Builds the seal request from the order and the package price; the result code stays
        /// unset and msg explains the failure when the price list is empty or anything throws.
        /// </summary>
        private RetEntity<XsSealEntity> GetSealModel()
        {
            RetEntity<XsSealEntity> ret = new RetEntity<XsSealEntity>();
            try
            {
                // Assigned before the lookup, so model is never null after this call, even on
                // failure.
                model = new XsSealEntity();
                RetEntity<IList<PackageFpEntity>> bRetPackageFpList = new RetEntity<IList<PackageFpEntity>>();
                bRetPackageFpList = PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
                if (bRetPackageFpList.code == "200" && bRetPackageFpList.data != null && bRetPackageFpList.data.Count > 0)
                {
                    model.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    model.ywlx = "3402";
                    model.needfp = orderEntity.needfp;
                    model.email = orderEntity.jbrEmail;
                    model.remark = "在线年检";
                    model.paytype = "43";


                    // Takes the second "-" part of the seal product name.
                    model.projectname = productXSEntity.name.Split('-')[1];
                        model.customername = orderEntity.cusname.Trim();
                    model.ownedEnterprises = "1";
                    model.receivables = bRetPackageFpList.data[0].money;//单价
                    model.paperNum1 = orderEntity.cuszjhm;
                    // The second character of custype, for example "01" gives "1" and "02" gives
                    // "2".
                    model.customerType = orderEntity.custype.Substring(1, 1);//客户类型 1企业 ，2个人
                    model.contactor = orderEntity.jbrName;
                    model.contactorNum = orderEntity.jbrTelphone;
                    model.paperType1 = orderEntity.cuszjlx.Split('_')[0];
                    // Validity in months; for example year "3" gives "36".
                    model.validtime = (int.Parse(orderEntity.year) * 12).ToString();

                    string sealxml = "";
                    if (XsApplyName == "Apply")//补领
                    {
                        // For a new application the validity adds the months left until the old
                        // seal expiry, measured by DateHelper with unit "M", to the paid years.
                        model.validtime = (DateHelper.GetIntervalOf2DateTime(System.DateTime.Now, DateTime.Parse(orderEntity.oldsealdate), "M") + int.Parse(orderEntity.year) * 12).ToString();

                        model.ywlx = "3401";
                        model.remark = "在线接口新办";
                        DataTable dt = retSealEntity.data.sealinfo;
                        foreach (DataRow dr in dt.Rows)
                        {
                            string sealtype = dr["sealname"].ToString();
                            // Produces "name,data|name,data|"; the trailing pipe is trimmed below,
                            // and the deferral path sends an empty string.
                            sealxml += sealtype + "," + dr["sealdata"].ToString() + "|";
                        }
                    }
                    model.sealdata = sealxml.Trim('|');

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

        /// <summary>
        /// Applies for seals again: builds the request, sends it, records the business step with
        /// the reply, writes the reply to the key, creates an invoice for a positive price and
        /// completes the order. Each step runs only when the one before returned "200".
        /// </summary>
        private void ApplyXsSeal()
        {
            // Set before GetSealModel so it builds a new-application request; it stays "Apply"
            // afterwards.
            XsApplyName = "Apply";

            RetEntity<XsSealEntity> retEnt = GetSealModel();

            // These changes reach the request because retEnt.data and model are the same object.
            model.projectname = productXSEntity.name.Split('-')[1];
            model.typesOfPersonnel = orderEntity.rylx.Split('_')[1];

            if (retEnt.code == "200")
            {
                retObjEntity = SealApplyHelper.Apply(retEnt.data);
                if (retObjEntity.code == "200")
                {
                    // The reply is base64 text that decodes in GBK to XML holding
                    // business/businessid and business/keysn.
                    string xsResultStr = Base64Helper.DecodeBase64("gbk", retObjEntity.data.ToString());

                    string businessid = XmlHelper.GetXmlNodeText(xsResultStr, "business/businessid");
                    model.businessid = businessid;
                    model.keysn = XmlHelper.GetXmlNodeText(xsResultStr, "business/keysn");

                    YwEntity ywentity = new YwEntity();
                    ywentity.ywid = retEnt.data.ywid;
                    ywentity.xsXml = retObjEntity.data.ToString();
                    ywentity.orderId = orderEntity.orderid;
                    ywentity.ywType = "02";
                    ywentity.keyno = model.keysn;
                    ywentity.productId = productXSEntity.id;
                    ywentity.ywlx = "01";
                    retObjEntity = YwApi.AddXsYw(ywentity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        retObjEntity = SealApplyHelper.Write(ywentity.xsXml);
                        // The XML is cleared after writing so the later business update does not
                        // send it again.
                        ywentity.xsXml = "";
                        if (retObjEntity.code == "200")
                        {
                            ywentity.status = "1";

                            //开发票
                            if (decimal.Parse(retEnt.data.receivables) > 0)
                            {
                                YwFpEntity ywfp = new YwFpEntity();

                                ywfp.businessid = businessid;

                                ywfp.orderid = orderEntity.orderid;
                                ywfp.ywId = ywentity.ywid;
                                ywfp.itemId = orderEntity.itemid;
                                ywfp.productPackageId = orderEntity.packageid;
                                ywfp.productPackagePriceId = productXSEntity.id;
                                // needfp "1" uses the invoice buyer details; otherwise the
                                // customer's name and identity number are used, with a default
                                // address when none was given.
                                if (orderEntity.needfp == "1")
                                {
                                    ywfp.gmfNssbh = orderEntity.gmfNssbh;
                                    ywfp.gmfMc = orderEntity.gmfMc;
                                    ywfp.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                    ywfp.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                    ywfp.gmfDzyx = orderEntity.gmfDzyx;
                                }
                                else
                                {
                                    ywfp.gmfNssbh = orderEntity.cuszjhm;
                                    ywfp.gmfMc = orderEntity.cusname;
                                    ywfp.gmfDzdh = "";
                                    ywfp.gmfYhzh = "";
                                    ywfp.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                                }
                                ywfp.fpstate = "0";
                                ywfp.ywstate = "4";
                                ywfp.needfp = orderEntity.needfp;

                                ywfp.fpType = "01";
                                ywfp.jshj = retEnt.data.receivables;
                                ywfp.fpqqlsh = "XS" + ywentity.ywid;

                                ywfp.result = businessid; //返回结果为业务信息体中的业务流水号。

                                SealApplyHelper.InvoiceFp(ref ywfp);
                                ywentity.fpinfo = ywfp;
                            }

                            retObjEntity = YwApi.UpdaetYw(ywentity, Program.configEntity.Access_Token);

                            //补领成功，设置状态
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
                // Copies the failure into retObjEntity so the ApplyCert callback reports it.
                retObjEntity.code = retEnt.code;
                retObjEntity.msg = retEnt.msg;
            }
        }

        /// <summary>
        /// Same steps as ApplyXsSeal for a deferral request: the business record uses ywlx "03",
        /// the key is written from the business id, and an invoice is always created.
        /// </summary>
        private void DeferXsSeal()
        {
            RetEntity<XsSealEntity> retEnt = GetSealModel();
            if (retEnt.code == "200")
            {
                retObjEntity = SealDeferHelper.Defer(retEnt.data);
                if (retObjEntity.code == "200")
                {
                    string xsResultStr = Base64Helper.DecodeBase64("gbk", retObjEntity.data.ToString());

                    string businessid = XmlHelper.GetXmlNodeText(xsResultStr, "business/businessid");

                    model.businessid = businessid;
                    model.keysn = XmlHelper.GetXmlNodeText(xsResultStr, "business/keysn");

                    YwEntity ywentity = new YwEntity();
                    ywentity.ywid = retEnt.data.ywid;
                    ywentity.xsXml = retObjEntity.data.ToString();
                    ywentity.orderId = orderEntity.orderid;
                    ywentity.ywType = "02";
                    ywentity.keyno = model.keysn;
                    ywentity.productId = productXSEntity.id;
                    ywentity.ywlx = "03";
                    retObjEntity = YwApi.AddXsYw(ywentity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        retObjEntity = SealDeferHelper.Write(businessid);
                        ywentity.xsXml = "";
                        if (retObjEntity.code == "200")
                        {
                            ywentity.status = "1";
                            // Resetting the mode here matters only after a previous ApplyXsSeal
                            // left it at "Apply".
                            XsApplyName = "Defer";


                            //开发票
                            YwFpEntity ywfp = new YwFpEntity();

                            ywfp.businessid = businessid;

                            ywfp.orderid = orderEntity.orderid;
                            ywfp.ywId = ywentity.ywid;
                            ywfp.itemId = orderEntity.itemid;
                            ywfp.productPackageId = orderEntity.packageid;
                            ywfp.productPackagePriceId = productXSEntity.id;
                            if (orderEntity.needfp == "1")
                            {
                                ywfp.gmfNssbh = orderEntity.gmfNssbh;
                                ywfp.gmfMc = orderEntity.gmfMc;
                                ywfp.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                ywfp.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                ywfp.gmfDzyx = orderEntity.gmfDzyx;
                            }
                            else
                            {
                                ywfp.gmfNssbh = orderEntity.cuszjhm;
                                ywfp.gmfMc = orderEntity.cusname;
                                ywfp.gmfDzdh = "";
                                ywfp.gmfYhzh = "";
                                ywfp.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                            }
                            ywfp.fpstate = "0";
                            ywfp.ywstate = "4";
                            ywfp.needfp = orderEntity.needfp;

                            ywfp.fpType = "01";
                            ywfp.jshj = retEnt.data.receivables;
                            ywfp.fpqqlsh = "XS" + ywentity.ywid;

                            ywfp.result = businessid; //返回结果为业务信息体中的业务流水号。

                            SealDeferHelper.InvoiceFp(ref ywfp);
                            ywentity.fpinfo = ywfp;


                            retObjEntity = YwApi.UpdaetYw(ywentity, Program.configEntity.Access_Token);

                            //延期成功，设置状态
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
                retObjEntity.code = retEnt.code;
                retObjEntity.msg = retEnt.msg;
            }
        }

        /// <summary>
        /// Copies the matching application form template from the application's doc folder to the
        /// path chosen in a save dialog, overwriting any file there; errors appear in a message
        /// box.
        /// </summary>
        public void DownSqd()
        {
            try
            {
                string filename = orderEntity.custype == "01" ? "业务申请单(单位).docx" : "业务申请单(个人).docx";
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.FileName = filename;
                sfd.Filter = "doc|*.*";
                sfd.ShowDialog();
                string destfile = sfd.FileName;
                string srcfile = Application.StartupPath + "\\doc\\" + filename;

                File.Copy(srcfile, destfile, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the url in the system's default browser.
        /// </summary>
        public void OpenUrl(string url)
        {
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }

        /// <summary>
        /// Every close sets OK, so a caller using ShowDialog gets OK whether or not the wizard
        /// finished.
        /// </summary>
        private void BgSqForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Fetches the transfer account details in a worker and passes them to the page as JSON; a
        /// message left by the last AddOrder still stops the display.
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
            }, (ex) =>
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "对公信息");
            });

        }

        /// <summary>
        /// Looks up the account manager code for a phone number; the local result is shared by the
        /// two closures, and on success userCode is stored for the next AddOrder and the page moves
        /// on.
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
                    webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });//对公信息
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
