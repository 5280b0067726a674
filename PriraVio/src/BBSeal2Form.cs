/*
 * Hosts a local HTML page in a WebBrowser that drives a seal repair or reissue flow. The page
 * calls the form's public members through ObjectForScripting, and the form answers by calling page
 * functions with InvokeScript. GetKeyInfo reads the signing certificate and seal data, and
 * SetKeyInfo turns them into the shared orderEntity and loads the matching package. After that,
 * YuLan builds the preview seal list, and SaveJbr builds the order and runs AddOrder in the
 * background. When preview seals exist, AddOrder goes on to BuBanXsSeal, which registers the
 * business record. The retXxx fields, htFile and lisSeals carry state between these calls, so
 * GetKeyInfo must finish before the later steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ElvaRio;
using MitaVo;
using Newtonsoft.Json;
using SyreRen.Common;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using SyreRen.File;
using System.Runtime.InteropServices;
using SyreRen.Form;
using SyreRen.BrabeNix;
using SyreRen.USB;

namespace PriraVio.Ywbl
{
    /// <summary>
    /// ComVisible is required for a WinForms WebBrowser to accept this form as ObjectForScripting,
    /// so that page script can reach its public methods and properties.
    /// </summary>
    [ComVisible(true)]
    public class BBSeal2Form : Form
    {
        #region 基础及声明数据
        /// <summary>
        /// stepEntity supplies the customer type, traffic type and order source. SetKeyInfo
        /// overwrites its cusType from the certificate, SetKeyInfo2 clears it, and SaveJbr and
        /// SaveCp read it to choose rylx.
        /// </summary>
        private StepEntity stepEntity;
        private ProductEntity productCFCAEntity;
        /// <summary>
        /// Filled in BuBanXsSeal with the first product of type "02" in the order's package. The
        /// second dash-separated part of its name is the search key for reissue records, and its id
        /// goes into the business record.
        /// </summary>
        private ProductEntity productXSEntity;

        /// <summary>
        /// JSON array built in the constructor from listError. InstallFileList deserializes it and
        /// installs each code by matching it to a plugin entry's test field.
        /// </summary>
        public string LisCodes { get; set; }

        /// <summary>
        /// Replaced in the constructor by the configured user. It is passed to CheckJbr,
        /// GetOrderFile and EditUser, and it supplies the agent's phone number.
        /// </summary>
        private UserEntity userEntity = new UserEntity();
        /// <summary>
        /// 证书信息
        /// </summary>
        private RetEntity<CertificateModel> retCertEntity = new RetEntity<CertificateModel>();
        /// <summary>
        /// 获取签章信息
        /// </summary>
        private RetEntity<XS_API_SealInfo> retSealEntity = new RetEntity<XS_API_SealInfo>();
        /// <summary>
        /// 获取签章延期信息
        /// </summary>
        private RetEntity<string> retSealDeferEntity = new RetEntity<string>();
        /// <summary>
        /// 获取证书对应的项目
        /// </summary>
        private RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();
        /// <summary>
        /// 获取证书信息
        /// </summary>
        private RetEntity<List<CFCAEntity>> retQueryCertEntity = new RetEntity<List<CFCAEntity>>();
        /// <summary>
        /// 可用产品包
        /// </summary>
        private RetEntity<IList<PackageEntity>> retPackageListEntity = new RetEntity<IList<PackageEntity>>();
        /// <summary>
        /// 是否制证
        /// </summary>
        private bool isCert = true;
        /// <summary>
        /// 是否制作
        /// </summary>
        private bool isSeal = true;

        public string BgName { get; set; } = "-签章修复";
        /// <summary>
        /// 是否过期
        /// </summary>
        public bool IsGq { get; set; } = false;
        /// <summary>
        /// 最新插件列表
        /// </summary>
        private RetEntity<List<ZhushouNewPlugEntity>> retNewPlugEntity = new RetEntity<List<ZhushouNewPlugEntity>>();
        #endregion

        #region 温感区域数据
        /// <summary>
        /// 附件列表
        /// </summary>
        private List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();
        /// <summary>
        /// Maps an upload code to the last image path chosen for it, with forward slashes. SaveCp
        /// requires code "01", and the whole table is handed to CheckJbr and GetOrderFile.
        /// </summary>
        private Hashtable htFile = new Hashtable();
        /// <summary>
        /// The order under construction. SetKeyInfo and SetKeyInfo2 replace it with a fresh object,
        /// dropping the fields the constructor set, and AddOrder replaces it again with the
        /// server's copy once the order is created.
        /// </summary>
        private OrderEntity orderEntity = new OrderEntity();
        #endregion

        #region 新方法-用于补办和信息修改，截取17位的序列号, 创建 nameSpace 命令空间

        private string XsApplyName = "BuBan";
        /// <summary>
        /// 获取证书对应的签章xml 延期XML等
        /// </summary>
        private RetEntity<XS_API_Business> retXs_API_Business = new RetEntity<XS_API_Business>();
        /// <summary>
        /// Plugin download folder under the application directory. Files in it are named
        /// id(version)extension, with an extra ".tmp" before the extension while a download is
        /// unverified.
        /// </summary>
        private string tmpDir = Application.StartupPath + "/chajian/";

        /// <summary>
        /// itemid is read only by SetKeyInfo2 to pick a cached item, and packageId only by SaveCp.
        /// </summary>
        string itemid = "9";
        string packageId = "2525";
        /// <summary>
        /// 获取到的订单
        /// </summary>
        private RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
        /// <summary>
        /// Filled by YuLan with one entry per seal. A non-empty list makes AddOrder run
        /// BuBanXsSeal, and the list is attached to the matched business record there.
        /// </summary>
        private List<XS_API_Business_Seal> lisSeals = new List<XS_API_Business_Seal>();
        #endregion

        /// <summary>
        /// 错误类型
        /// </summary>
        private string msg_errorName = "";
        private RetEntity<string> retCsrEntity = new RetEntity<string>();
        private RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();
        private RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
        private RetEntity<string> retInstallCertEntity = new RetEntity<string>();
        private RetEntity<object> retObjCertEntity = new RetEntity<object>();
        /// <summary>
        /// Outcome of AddOrder and BuBanXsSeal. SaveJbr's completion handler reads it, and AddOrder
        /// resets it at the start of each call.
        /// </summary>
        RetEntity<object> retObjEntity = new RetEntity<object>();
        private string CFCAApplyName = "ApplyAndDownload";
        private string serialNo = "";

        /// <summary>
        /// Loads the page and exposes this form to its script. It also serializes the user and the
        /// error codes into string properties the page can read, and fetches the plugin list that
        /// InstallFile and DownFile later search.
        /// </summary>
        public BBSeal2Form(StepEntity _stepEntity, List<string> listError)
        {
            // Must run first, because webBrowser1 is created there and the following lines set its
            // Url and ObjectForScripting.
            InitializeComponent();
            stepEntity = _stepEntity;
            userEntity = Program.configEntity.userEntity;
            UserStr = JsonConvert.SerializeObject(userEntity);
            LisCodes = JsonConvert.SerializeObject(listError);

            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + @"h5/bfcertsq2.html");
            webBrowser1.ObjectForScripting = this;
            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;
            retNewPlugEntity = CacheApi.ZhushouNewPlugList();
            ShowInTaskbar = true;
            Text = "签章修复";
        }

        /// <summary>
        /// Takes the first configured certificate with UserAge "签名" and, in a background job,
        /// queries its certificate records, its item by serial number, the seal info and the seal
        /// deferral info. The second delegate handles the results on completion, and the third
        /// reports an exception. Every failure shows a warning and closes the form. Only an item
        /// code of "200" with seal info "200" reaches SetKeyInfo.
        /// </summary>
        public void GetKeyInfo()
        {
            retCertEntity.code = "200";
            retCertEntity.data = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();
            if (retCertEntity.data != null)
            {
                BackWorkHelper.Run(() =>
                {
                    if (retCertEntity.code == "200" && retCertEntity.data != null)
                    {
                        retQueryCertEntity = CFCAApi.QueryCert(new CFCAEntity { SerialNo = retCertEntity.data.SerialNumber });
                        retItemEntity = ItemApi.GetZSItemBySerialNumber(Program.configEntity.APP_ID, retCertEntity.data.SerialNumber, Program.configEntity.Access_Token);
                        // "505" lets the seal queries run, but the completion handler treats it as
                        // a stop: it shows the item message and closes.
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
                        Close();
                    }
                    else
                    {
                        // Codes other than "200" and "505" fall to the else branch, which shows
                        // the item message and closes.
                        if (retItemEntity.code == "200" || retItemEntity.code == "505")
                        {
                            if (retItemEntity.code == "505")
                            {
                                FormHelper.ShowWarning(retItemEntity.msg + "，请联系客服QQ：4000000000!", "项目获取");
                                Close();
                                return;
                            }


                            if (retSealEntity.code == "200")
                            {
                                SetKeyInfo();
                            }
                            else
                            {
                                FormHelper.ShowWarning(("未读取到签章信息，无法进行修复！"), "签章获取");
                                Close();
                            }
                        }
                        else
                        {
                            FormHelper.ShowWarning(retItemEntity.msg, "证书项目获取");
                            Close();
                        }
                    }
                }, ex =>
                {
                    FormHelper.ShowWarning(ex.Message, "锁内信息获取");
                    Close();
                });
            }
            else
            {
                FormHelper.ShowWarning(("未获取到证书"), "证书获取");
                Close();
            }
        }

        /// <summary>
        /// Alternate fill that uses the cached item with the fixed itemid and blank customer
        /// fields. The key number is taken from the first non-empty source: the seal serial from
        /// SetSeal, then the DeviceSN of the first configured certificate, then the OCX reader,
        /// then the HD device id. It assumes lisCert has at least one entry.
        /// </summary>
        private void SetKeyInfo2()
        {
            retItemEntity.code = "200";
            // FirstOrDefault leaves data null when no cached item has this id.
            retItemEntity.data = CacheApi.ZhushouItemCacheList().data.Where(u => u.id == itemid).FirstOrDefault();
            OrderEntity order = new OrderEntity();
            stepEntity.cusType = "";
            order.custype = stepEntity.cusType;
            order.cusname = "";
            order.oldcusname = "";
            order.cuszjhm = "";
            order.olddate = "";
            order.oldcetno = "";
            order.itemName = "";
            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data, order);
            }
            orderEntity = order;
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
            string str = JsonConvert.SerializeObject(order);
            webBrowser1.Document.InvokeScript("setKeyInfo2", new string[] { str });
        }

        /// <summary>
        /// The argument is not read. The call only moves the page to step 1.
        /// </summary>
        public void SaveKeyInfo(string str)
        {
            webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
        }

        /// <summary>
        /// Copies the certificate's customer data and the item name into a new order, then adds the
        /// seal files and the key number, and stops with a warning if the seal has expired. If not,
        /// it loads the package list and sends the order JSON to the page's setKeyInfo.
        /// </summary>
        private void SetKeyInfo()
        {
            OrderEntity order = new OrderEntity();
            // The customer type set here later decides rylx in SaveJbr and SaveCp.
            stepEntity.cusType = retCertEntity.data.CusType;
            order.custype = stepEntity.cusType;
            order.cusname = retCertEntity.data.CusName;
            order.oldcusname = retCertEntity.data.CusName;
            order.cuszjhm = retCertEntity.data.Zjhm;
            order.olddate = retCertEntity.data.NotAfterSystemTime;
            order.oldcetno = retCertEntity.data.SerialNumber;
            order.itemName = retItemEntity.data.name;
            // SetSeal may set IsGq, so the expiry check below has to come after this call.
            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data, order);
            }
            orderEntity = order;
            // SetSeal fills oldkeyno from the seal serial. The two key readers are tried in turn
            // only while it is still empty.
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = KeyHelper.GetKeyNoByOcxToChen().data;
            }
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = KeyHelper.GetKeyNoByHD_GetDevID().data;
            }


            if (IsGq)
            {
                FormHelper.ShowWarning(("当前签章已过期，无法补发，请延期后再补发！"), "检测");

                Close();
                return;
            }
            // Fills retPackageListEntity, whose first entry gives SaveJbr the package id, price
            // and year.
            GetPackageList();

            string str = JsonConvert.SerializeObject(order);
            webBrowser1.Document.InvokeScript("setKeyInfo", new string[] { str });
        }

        /// <summary>
        /// Reads the project name and serial from retSealEntity.data and the rows from the
        /// argument. Each row becomes an order file whose filePath holds the seal data, with base64
        /// set to "1". A sealname such as "3-abc" splits at '-' into fileType "23" and fileName
        /// "abc". A name without '-' throws on the [1] index.
        /// </summary>
        private void SetSeal(XS_API_SealInfo xs_API_SealInfo, OrderEntity entity)
        {
            // The cleared list is the one assigned to entity.orderFiles at the end, so the order
            // and the field share it until AddOrder replaces lisOrderFiles.
            lisOrderFiles.Clear();
            entity.oldprojectname = retSealEntity.data.projectname;
            entity.oldkeyno = retSealEntity.data.serial;
            if (xs_API_SealInfo != null && xs_API_SealInfo.sealinfo != null)
            {
                DataTable sealinfo = xs_API_SealInfo.sealinfo;
                if (sealinfo.Rows.Count > 0)
                {
                    // Only the first row's sealtime is used as the seal date and for the expiry
                    // check.
                    entity.oldsealdate = sealinfo.Rows[0]["sealtime"].ToString();
                    // DateTime.Parse uses the current culture. IsGq is only ever set to true here
                    // and is never reset to false.
                    if (DateTime.Now > DateTime.Parse(entity.oldsealdate))
                    {
                        this.IsGq = true;
                    }
                }
                foreach (DataRow dr in sealinfo.Rows)
                {
                    OrderFileEntity ofe = new OrderFileEntity();
                    ofe.base64 = "1";
                    ofe.filePath = dr["sealdata"].ToString();
                    string filename = dr["sealname"].ToString();
                    ofe.fileType = "2" + filename.Split('-')[0];
                    ofe.fileName = filename.Split('-')[1];
                    lisOrderFiles.Add(ofe);
                }
            }
            entity.orderFiles = lisOrderFiles;
        }

        #region 数据处理区域
        /// <summary>
        /// Title shown by the page, built from the configured title followed by the configured
        /// name.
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
        #endregion

        #region 图片选择上传
        /// <summary>
        /// 图片选择上传
        /// </summary>
        /// <param name="code"></param>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="width"></param>
        public void ChooseImg(string code, string id, string title, int width)
        {
            string photo_url = FileHelper.SelectImg(title, width);
            if (string.IsNullOrEmpty(photo_url))
            {
                webBrowser1.Document.InvokeScript("showImg", new string[] { id, photo_url });
                return;
            }

            // Backslashes become forward slashes so that the path the page receives and the one
            // saved in htFile use the same form.
            photo_url = photo_url.Replace("\\", "/");

            /*下面照片存储格式与原来略有区别，用于处理历史调用问题*/
            if (!htFile.ContainsKey(code))
            {
                // Each code keeps only its latest path, so choosing again replaces the earlier
                // image.
                htFile.Add(code, photo_url);
            }
            else
            {
                htFile[code] = photo_url;
            }

            if (code == "05")
            {
                string name;
                string zjhm;
                Expand.GetCardInfo(photo_url, out name, out zjhm);
                /*识别全国联网身份证并根据身份修改经办信息*/
                if (!string.IsNullOrEmpty(name))
                {
                    webBrowser1.Document.InvokeScript("showCardInfo", new string[] { name, zjhm });
                }
            }
            webBrowser1.Document.InvokeScript("showImg", new string[] { id, photo_url });

        }
        #endregion

        #region 保存经办人，并生成订单
        /// <summary>
        /// Reads the agent from the page JSON and validates it against the user and the uploaded
        /// files. Only on success does it fill the order from the certificate, item and first
        /// package and create it in the background. Either result in the completion handler closes
        /// the form, while an exception only shows a warning and leaves the form open.
        /// </summary>
        public void SaveJbr(string str)
        {
            OrderEntity order = JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity jbr = new UserEntity();
            jbr.CardID = order.jbrCardNo;
            jbr.Email = order.jbrEmail;
            jbr.UserName = order.jbrName;
            if (Expand.CheckJbr(jbr, userEntity, htFile))
            {
                webBrowser1.Document.InvokeScript("showLoading");
                orderEntity.userid = Program.configEntity.UserID;
                orderEntity.createUserId = Program.configEntity.UserID;
                orderEntity.jbrCardNo = order.jbrCardNo;
                orderEntity.jbrEmail = order.jbrEmail;
                orderEntity.jbrName = order.jbrName;
                orderEntity.jbrTelphone = userEntity.Phonenumber;
                // Needs retCertEntity.data, so GetKeyInfo must have found a certificate first.
                orderEntity.cuszjlx = DicApi.GetZjlxCode(retCertEntity.data.Zjlx);
                orderEntity.itemid = order.itemid;
                // Indexes the first package, which relies on GetPackageList having returned data.
                orderEntity.packageid = retPackageListEntity.data[0].id;
                orderEntity.num = "1";
                orderEntity.jine = retPackageListEntity.data[0].price;
                orderEntity.year = retPackageListEntity.data[0].year;
                orderEntity.needfp = "2";
                orderEntity.ordertype = this.stepEntity.trafficType;
                orderEntity.orderCom = this.stepEntity.orderSource;
                orderEntity.payType = "01";
                // Replaces the page's itemid, set a few lines above, with the item found for the
                // certificate.
                orderEntity.itemid = retItemEntity.data.id;
                orderEntity.ishs = "2";
                orderEntity.sendLx = "2";
                // Customer type "02" selects "99_53", and any other value selects "1_22".
                if (stepEntity.cusType == "02")
                {
                    orderEntity.rylx = "99_53";
                }
                else
                {
                    orderEntity.rylx = "1_22";
                }
                orderEntity.freemonth = "0";
                orderEntity.itemExt = this.retItemEntity.data.ext;
                orderEntity.status = "3";
                BackWorkHelper.Run(() =>
                {
                    AddOrder();
                }, () =>
                {
                    // The message comes from whichever step of AddOrder or BuBanXsSeal last wrote
                    // retObjEntity: the file-check error, the order failure, or the last business
                    // API reply.
                    if (retObjEntity.code != "200")
                    {
                        FormHelper.ShowWarning(("修复失败：" + retObjEntity.msg), "签章修复");
                        Close();
                    }
                    else
                    {
                        FormHelper.ShowSuccess("修复成功-签章修复");
                        Close();
                    }
                }, ex =>
                {
                    FormHelper.ShowWarning(ex.Message, "签章修复");
                });
            }
        }
        #region 新的方法是在保存信息成功后，调用补办和变更函数给对应的产品申请
        /// <summary>
        /// 新方法是在保存信息成功后，调用补办和变更函数给对应的产品申请
        /// </summary>
        private void BuBanXsSeal()
        {
            retProductListEntity = ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
            // A missing "02" product, or a name without '-', throws in the next lines, and
            // AddOrder's catch turns that into the auto-seal failure message.
            productXSEntity = retProductListEntity.data.Where(u => u.type == "02").FirstOrDefault();
            retObjEntity = new RetEntity<object>();
            RetEntity<List<XS_API_Business>> retBus = new RetEntity<List<XS_API_Business>>();
            retBus = SealApplyHelper.SearchBuBan((productXSEntity.name.Split('-')[1]), orderEntity.cusname);
            if (retBus.code == "200")
            {
                XsSealEntity xsSealEntity = new XsSealEntity();
                List<XS_API_Business> lis = retBus.data;
                // Both dates pass through DateTime.Parse, so different text forms of the same
                // moment still match. The times must be exactly equal.
                List<XS_API_Business> lisBus = lis.Where(u => u.keysn == orderEntity.oldkeyno && DateTime.Parse(u.bs_deadtime) == DateTime.Parse(orderEntity.oldsealdate)).ToList();
                if (lisBus.Count == 0)
                {
                    retObjEntity.code = "500";
                    retObjEntity.msg = "没查询到相关记录";
                }
                else if (lisBus.Count == 1)
                {
                    this.retXs_API_Business.code = "200";
                    this.retXs_API_Business.data = lisBus[0];
                    // Attaches the preview seals built by YuLan to the matched record before the
                    // reissue string is generated.
                    retXs_API_Business.data.Seals = lisSeals;
                    YwEntity ywEntity = new YwEntity();
                    // A new GUID with its dashes removed, which gives 32 hex characters, serves as
                    // the business record id.
                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    ywEntity.xsXml = SealApplyHelper.GetBubanString(this.retXs_API_Business.data);
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = "02";
                    ywEntity.bz = "签章修复";
                    ywEntity.keyno = orderEntity.oldkeyno;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "22";
                    retObjEntity = ElvaRio.YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        retObjEntity = SealApplyHelper.BuBan(this.retXs_API_Business.data, "签章修复");
                        if (retObjEntity.code == "200")
                        {
                            ywEntity.status = "1";
                            XsApplyName = "BuBan";
                            if (string.IsNullOrEmpty(xsSealEntity.businessid))
                            {
                                // Prefers the newest record the server holds for this order and
                                // type. If that lookup fails, it uses the matched business id and
                                // the money of the first "02" invoice entry for the package.
                                RetEntity<XsSealEntity> ret = ElvaRio.YwApi.GetXsNewestYw(orderEntity.orderid, ywEntity.ywlx, Program.configEntity.Access_Token);
                                if (ret.code == "200")
                                {
                                    xsSealEntity.businessid = ret.data.businessid;
                                    xsSealEntity.receivables = ret.data.receivables;
                                }
                                else
                                {
                                    xsSealEntity.businessid = this.retXs_API_Business.data.businessid;
                                    RetEntity<IList<PackageFpEntity>> retFp = new RetEntity<IList<PackageFpEntity>>();
                                    retFp = ElvaRio.PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
                                    if (retFp.code == "200" && retFp.data != null && retFp.data.Count > 0)
                                    {
                                        xsSealEntity.receivables = retFp.data[0].money;
                                    }
                                }
                            }
                            // Sends the record again, now with status "1", after the reissue
                            // succeeded.
                            retObjEntity = ElvaRio.YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                RetEntity<IList<PackageFpEntity>> lisFp = new RetEntity<IList<PackageFpEntity>>();
                                // The invoice record is added only when the package has "01"
                                // invoice entries. Its reply is not stored, so retObjEntity still
                                // reflects UpdaetYw.
                                lisFp = ElvaRio.PackageApi.GetPackageFpList(orderEntity.packageid, "01", Program.configEntity.Access_Token);
                                if (lisFp.code == "200" && lisFp.data != null && lisFp.data.Count > 0)
                                {
                                    var fp = new YwCAFpEntity();
                                    fp.ywid = ywEntity.ywid;
                                    fp.orderId = orderEntity.orderid;
                                    ElvaRio.YwApi.AddYwCAFp(fp, Program.configEntity.Access_Token);
                                }

                                orderEntity.ybsl = "1";
                                // With num "1" from SaveJbr and ybsl "1", the status becomes "10";
                                // any other num gives "7".
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjEntity = ElvaRio.OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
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
                retObjEntity.msg = retBus.msg;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// 获取物料清单
        /// </summary>
        public void GetPackageList()
        {
            // "1" (reissue) and product type "02" (seals) select seal reissue packages, and the
            // seal project name is the seal name.
            string productType = "02";
            string certName = retCertEntity.data.CertType;
            string sealName = orderEntity.oldprojectname;
            retPackageListEntity = PackageApi.GetPackageList(stepEntity.trafficType, stepEntity.cusType, retItemEntity.data.id, "1", Program.configEntity.Access_Token, productType, certName, sealName, "02");  //type = 1 补办 productType = 02 签章
            if (retPackageListEntity.code == "200")
            {
                if (retPackageListEntity.data.Count == 0)
                {
                    FormHelper.ShowWarning(("未获取到对应的产品包，请联系客服QQ：4000000000！"), "产品包获取");
                    Close();
                }
                else if (retPackageListEntity.data.Count > 1)
                {
                    FormHelper.ShowWarning(("获取到多个产品包，请联系客服QQ：4000000000！"), "产品包获取");
                    Close();
                }
                else if (retPackageListEntity.data.Count == 1)
                {
                }
            }
            else
            {
                FormHelper.ShowWarning(retPackageListEntity.msg, "产品包获取");
                Close();
            }
        }
        #region 操作
        /// <summary>
        /// Lets the page close the form.
        /// </summary>
        public void CloseForm()
        {
            Close();
        }

        private void DeferForm_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Installs every code passed in at construction, one after another.
        /// </summary>
        public void InstallFileList()
        {
            List<string> lis = JsonConvert.DeserializeObject<List<string>>(LisCodes);
            foreach (string code in lis)
            {
                InstallFile(code);
            }
        }

        /// <summary>
        /// 安装文件
        /// </summary>
        /// <param name="id"></param>
        public void InstallFile(string id)
        {
            ZhushouNewPlugEntity item = retNewPlugEntity.data.Where(u => u.test == id).FirstOrDefault();
            string ext = item.downurl.Substring(item.downurl.LastIndexOf("."));
            string file = tmpDir + item.id + "(" + item.version + ")" + ext;
            if (File.Exists(file) && Expand.CheckFileHash(file, item.fileHash))
            {
                ProcessHelper.SilentInstall(file, item.command, true, false);
                webBrowser1.Document.InvokeScript("showNormalInfo", new string[] { id });
            }
            else
            {
                // DownFile looks the plugin up by id, not by test. Its completion handler calls
                // InstallFile again with test, which then finds the verified file.
                DownFile("", item.id);
            }
        }

        /// <summary>
        /// 下载安装包
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public void DownFile(string url, string id)
        {
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            ZhushouNewPlugEntity item = retNewPlugEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = item.downurl;
            string ext = url.Substring(url.LastIndexOf("."));
            string tmpfile = tmpDir + item.id + "(" + item.version + ").tmp" + ext;
            string savefile = tmpDir + item.id + "(" + item.version + ")" + ext;
            WebClient webClient = new WebClient();
            webClient.DownloadProgressChanged += (sender, e) =>
            {
            };

            webClient.DownloadFileCompleted += (sender, e) =>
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
            // Started on the UI thread, WebClient raises DownloadFileCompleted there, so the
            // handler can call InstallFile, which touches webBrowser1.
            webClient.DownloadFileAsync(new Uri(url), tmpfile);
        }

        #endregion

        #region 寄送信息

        /// <summary>
        /// 保存并生成订单
        /// </summary>
        /// <param name="str"></param>
        public void SaveCp(string str)
        {
            OrderEntity cp = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (!htFile.ContainsKey("01"))
            {
                FormHelper.ShowWarning("请上传申请单！", "申请单");
                return;
            }
            else
            {
                orderEntity.packageid = packageId;
                orderEntity.bz = cp.bz;
                orderEntity.num = "1";
                orderEntity.jine = "0";
                orderEntity.year = "1";

                if (decimal.Parse(orderEntity.jine) > 0)
                {
                    webBrowser1.Document.InvokeScript("getFpInfo", new string[] { orderEntity.custype });
                    webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                }
                else
                {
                    // The page's sendLx decides only whether the address is copied. The order then
                    // gets sendLx "2".
                    orderEntity.sendLx = cp.sendLx;
                    orderEntity.sendTel = cp.sendTel;
                    orderEntity.sendName = cp.sendName;
                    if (orderEntity.sendLx == "1")
                    {
                        orderEntity.sendAddres = cp.sendAddres;
                    }
                    orderEntity.ordertype = stepEntity.trafficType;
                    orderEntity.orderCom = stepEntity.orderSource;
                    orderEntity.payType = "01";
                    orderEntity.itemid = retItemEntity.data.id;
                    // Needs at least one record from the QueryCert call in GetKeyInfo.
                    orderEntity.oldkeylength = retQueryCertEntity.data[0].KeyLength.ToString();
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
                    string status = retQueryCertEntity.data[0].CertStatus.ToString();
                    // oldcspname becomes "1" only for a 1024-bit key whose record status is "4".
                    // Otherwise it is empty.
                    orderEntity.oldcspname = (retCertEntity.data.Keybits == 1024 && status == "4" ? "1" : "");
                    orderEntity.status = "4";
                    BackWorkHelper.Run(() =>
                    {
                        AddOrder();
                    }, () =>
                    {
                        if (!string.IsNullOrEmpty(msg_errorName))
                        {
                            FormHelper.ShowWarning(msg_errorName);
                        }
                        else
                        {
                            string xw = Program.configEntity.FileUrl + this.retItemEntity.data.xwUrl;
                            webBrowser1.Document.InvokeScript("showKfInfo", new string[] { xw });
                        }
                    }, ex =>
                    {
                        FormHelper.ShowWarning(ex.Message, "生成订单");
                    });
                }
            }
        }

        /// <summary>
        /// Runs on a background thread. It collects the order files and returns before any server
        /// call if they fail. Next it creates the order and records a failure message, and on
        /// success it takes the server's order and runs BuBanXsSeal when preview seals exist.
        /// Exceptions from BuBanXsSeal are logged and turned into a failure message. Any other
        /// exception goes to the caller's error delegate.
        /// </summary>
        private void AddOrder()
        {
            retObjEntity = new RetEntity<object>();
            // msg_errorName is an out parameter, so each call overwrites any earlier error.
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, retSealEntity, out msg_errorName);
            if (!string.IsNullOrEmpty(msg_errorName))
            {
                retObjEntity.msg = msg_errorName;
                return;
            }
            orderEntity.orderFiles = lisOrderFiles;
            // The current local time is stored in a sortable 24-hour format.
            orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Expand.EditUser(userEntity, orderEntity);
            retOrderEntity = OrderApi.AddOrder(orderEntity, Program.configEntity.Access_Token);
            if (retOrderEntity.code != "200")
            {
                retObjEntity.msg = "生成订单失败！";
                msg_errorName = retObjEntity.msg;
                return;
            }
            else
            {
                // The server's copy carries the orderid that BuBanXsSeal, IsPay and ReQrCode send.
                orderEntity = retOrderEntity.data;
                try
                {
                    if (lisSeals.Count > 0)
                    {
                        BuBanXsSeal();
                    }
                }
                catch (Exception ex)
                {
                    msg_errorName = "自动扣章失败，请联系客服！";
                    retObjEntity.code = "500";
                    retObjEntity.msg = msg_errorName;
                    SyreRen.Log.LogHelper.WriteLog("自动扣章", ex);
                }
            }
        }
        #endregion

        #region 预览

        /// <summary>
        /// In the background, each seal row's base64 image is decoded, saved as
        /// temp/&lt;type&gt;.png and uploaded for cutting with "isrh=1&amp;qztype=&lt;type&gt;".
        /// The returned base64 becomes a preview seal. For sealname "3-abc" that gives temp/3.png
        /// and qztype=3. A failed upload clears the list and stops the loop, and a non-numeric
        /// prefix throws into the error delegate.
        /// </summary>
        public void YuLan()
        {
            string msg = "";
            BackWorkHelper.Run(() =>
            {
                // Cleared first so that repeated previews do not add the seals twice.
                lisSeals.Clear();
                DataTable sealinfo = retSealEntity.data.sealinfo;
                foreach (DataRow dr in sealinfo.Rows)
                {
                    string sealName = dr["sealname"].ToString();
                    int sealType = int.Parse(sealName.Split('-')[0]);
                    string tempDir = Path.Combine(Application.StartupPath, "temp");
                    if (!Directory.Exists(tempDir))
                    {
                        Directory.CreateDirectory(tempDir);
                    }
                    string pngPath = Path.Combine(tempDir, sealType.ToString() + ".png");
                    byte[] sealBytes = Convert.FromBase64String(dr["sealdata"].ToString());
                    MemoryStream sealStream = new MemoryStream(sealBytes);
                    // GDI+ needs the source stream open while a Bitmap made from it is in use, so
                    // the stream is closed only after Save.
                    Bitmap sealImage = new Bitmap(sealStream);
                    sealImage.Save(pngPath, System.Drawing.Imaging.ImageFormat.Png);
                    sealStream.Close();
                    sealImage.Dispose();
                    string postData = "isrh=1&qztype=" + sealType.ToString();
                    RetEntity<CutFileEntity> retFile = FileApi.UpLoadCut(pngPath, Program.configEntity.Access_Token, postData);
                    if (retFile.code != "200")
                    {
                        lisSeals.Clear();
                        msg = "自动扣章失败，请联系客服！";
                        break;
                    }
                    XS_API_Business_Seal seal = new XS_API_Business_Seal
                    {
                        DeadTime = orderEntity.oldsealdate,
                        SealData = retFile.data.base64,
                        SealName = sealName,
                        SealType = sealType.ToString()
                    };
                    lisSeals.Add(seal);
                }
            }, () =>
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    FormHelper.ShowWarning(msg, "生成预览");
                }
                else
                {
                    webBrowser1.Document.InvokeScript("showPreview", new string[] { JsonConvert.SerializeObject(lisSeals) });
                }
            },
            ex =>
            {
                FormHelper.ShowWarning(ex.Message, "生成预览");
            });
        }
        /// <summary>
        /// 处理gif透明色
        /// </summary>
        /// <param name="fin"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public Bitmap MakeTransparentGif(MemoryStream fin, Color color)
        {
            byte bkcolorR = color.R;
            byte bkcolorG = color.G;
            byte bkcolorB = color.B;
            MemoryStream fout = new MemoryStream((int)fin.Length);
            Int32 n_Count = 0;
            byte[] data = new byte[256];
            byte bkindex = 0;

            fin.Seek(0, SeekOrigin.Begin);
            // The first 13 bytes hold the 6-byte signature and version and the 7-byte logical
            // screen descriptor.
            n_Count = fin.Read(data, 0, 13);
            if (!(data[0] == 0x47 && data[1] == 0x49 && data[2] == 0x46))
                return null;
            fout.Write(data, 0, 13);

            Int32 divide_num = 0;
            // In the descriptor's packed byte, bit 0x80 flags a global color table and the low 3
            // bits N give 2^(N+1) entries. Only a 256-entry table, with N = 7 and 1 << 8 = 256, is
            // scanned.
            if ((data[10] & 0x80) > 0)
                divide_num =
                    (1 << ((data[10] & 7) + 1)) == 256 ? 256 : 0;

            for (; divide_num != 0; divide_num--)
            {
                fin.Read(data, 0, 3);
                if (data[0] == bkcolorR && data[1] == bkcolorG && data[2] == bkcolorB)
                {
                    // The index is 256 minus the remaining count, so the first entry is 0 and the
                    // last is 255. A later entry with the same color overwrites an earlier match.
                    bkindex = (byte)(256 - divide_num);
                }
                fout.Write(data, 0, 3);
            }

            bool finish = false;
            // Each extension starts with 0x21. The first byte that is not 0x21, such as an image
            // descriptor, ends the loop after being copied.
            while (true)
            {
                fin.Read(data, 0, 1);
                fout.Write(data, 0, 1);

                if (data[0] != 0x21)
                {
                    break;
                }

                fin.Read(data, 0, 1);

                fout.Write(data, 0, 1);
                // Label 0xF9 marks a graphic control extension, the only kind whose data is
                // modified.
                finish = (data[0] == 0xF9);// '写图形控制扩展块

                while (true)
                {
                    // Extension data is a chain of length-prefixed sub-blocks ending with a zero
                    // length byte.
                    fin.Read(data, 0, 1);
                    fout.Write(data, 0, 1);

                    if (data[0] == 0)
                    {
                        break;
                    }

                    n_Count = data[0];
                    if (fin.Read(data, 0, n_Count) != n_Count)
                    {
                        return null;
                    }

                    if (finish)
                    {
                        // The graphic control block is 4 bytes long: bit 0 of its first byte is
                        // the transparency flag and its fourth byte is the transparent color
                        // index.
                        if (n_Count == 4)
                        {
                            data[0] |= 0x01;// '设置透明标志
                            data[3] = bkindex;// '设置透明色索引
                        }
                    }

                    fout.Write(data, 0, n_Count);
                }
            }


            // Copies every remaining byte unchanged, one at a time, until Read returns 0 at the
            // end of the stream.
            while (n_Count > 0)
            {
                n_Count = fin.Read(data, 0, 1);//'将数据长度为0的数据结束块和GIF终结块(3B)写入fout
                fout.Write(data, 0, 1);
            }

            fin.Close();
            fout.Flush();
            fout.Seek(0, SeekOrigin.Begin);

            return new Bitmap(fout);
        }




        #endregion

        #region 支付
        /// <summary>
        /// Asks the server for the order's payment state. Data "4" sends the page payBack with the
        /// item's xwUrl, and other values do nothing. A failed reply or an exception shows a
        /// warning and calls the page's clearDingshi.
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
                        string urlStr = Program.configEntity.FileUrl + this.retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("payBack", new string[] { urlStr });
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
        /// Builds a payment code image for the order with the item's pay type and shows it only
        /// when a path comes back.
        /// </summary>
        public void ReQrCode()
        {
            string photo_url = Expand.CreateBar(orderEntity.orderid, this.retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(photo_url))
            {
                webBrowser1.Document.InvokeScript("showQrCode", new string[] { photo_url });
            }
        }
        #endregion

        /// <summary>
        /// 申请证书
        /// </summary>
        private void ApplyCert()
        {
        }

        #region 地区列表加载
        /// <summary>
        /// Customer type "01" selects the unit form template and any other value the personal one.
        /// The template is copied from the doc folder under the application directory to the chosen
        /// path, overwriting it, and any exception is shown in a message box.
        /// </summary>
        public void DownSqd()
        {
            try
            {
                string dname = orderEntity.custype == "01" ? "业务申请单(单位).docx" :
                               "业务申请单(个人).docx";
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = dname;
                saveFileDialog.Filter = "doc|*.*";
                saveFileDialog.ShowDialog();
                string saveFilePath = saveFileDialog.FileName;
                string path = System.Windows.Forms.Application.StartupPath + "\\doc\\" + dname;
                System.IO.File.Copy(path, saveFilePath, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 打开页面
        /// </summary>
        /// <param name="url">链接或者本地地址</param>
        public void OpenUrl(string url)
        {
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }


        /// <summary>
        /// Runs on every close, so a caller using ShowDialog gets OK whatever the outcome of the
        /// repair.
        /// </summary>
        private void BgSqForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        #endregion

        #region 窗体设计器生成的代码
        private WebBrowser webBrowser1;
        private IContainer components = null;

        /// <summary>
        /// Disposes the designer's component container before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a borderless 900x600 form filled by the browser, with its context menu and script
        /// errors suppressed. The empty relative Url and ShowInTaskbar false set here are both
        /// replaced by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BBSeal2Form));
            this.webBrowser1 = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new Size(900, 600);
            this.webBrowser1.TabIndex = 8;
            this.webBrowser1.Url = new Uri("", UriKind.Relative);
            // 
            // BBSeal2Form
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(900, 600);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BBSeal2Form";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BgSqForm_FormClosing);
            this.Text = "BBSeal2Form";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
