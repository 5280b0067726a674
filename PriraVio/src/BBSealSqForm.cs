
using ElvaRio;
using AlriRo;
using MitaVo;
using SyreRen.Common;
using SyreRen.Log;
using SyreRen.USB;
using Newtonsoft.Json;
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
using SyreRen.File;
using SyreRen.Form;
using SyreRen.KingGrid;

using SyreRen.BrabeNix;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;


namespace PriraVio.Ywbl
{
    /// <summary>
    /// 标书签章发放界面
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public partial class BBSealSqForm : Form
    {
        /// <summary>
        /// Caller-supplied step data; cusType is overwritten by SetKeyInfo, SaveKeyInfo and
        /// GetKhjl, and trafficType can be switched to "43" by GetPackageList.
        /// </summary>
        private StepEntity stepEntity;
        private UserEntity userEntity = new UserEntity();//用户资料
        private ProductEntity productCFCAEntity;//产品
        private ProductEntity productXSEntity;//产品
        /// <summary>
        /// JSON array of the error codes given to the constructor; InstallFileList turns it back
        /// into a list and installs one catalogue entry per code.
        /// </summary>
        public String LisCodes { get; set; }//客户端错误项
        public string TestCodes { get; set; }//客户端错误项
        private RetEntity<MitaVo.CertificateModel> retCertEntity = new RetEntity<CertificateModel>();
        private RetEntity<XS_API_SealInfo> retSealEntity = new RetEntity<XS_API_SealInfo>();
        private RetEntity<string> retSealDeferEntity = new RetEntity<string>();
        private RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();
        private RetEntity<List<CFCAEntity>> retQueryCertEntity = new RetEntity<List<CFCAEntity>>();
        private RetEntity<IList<PackageEntity>> retPackageListEntity = new RetEntity<IList<PackageEntity>>();
        private bool isCert = true;//签章证书是否没找到
        private bool isSeal = true;//印章图片是否没找到
        public string BgName { get; set; } = "-签章补发";
        /// <summary>
        /// Set to true by SetSeal or SetKGSeal when the seal's end date is already past; SetKeyInfo
        /// then warns and closes the form instead of sending data to the page.
        /// </summary>
        public bool IsGq { get; set; } = false;//是否过期
        /// <summary>
        /// Filled with the key seal type returned in GetKeyInfo; SaveCp maps "02" to order type
        /// "22", "05" to "24", "22" to "26", and any other value to an empty order type.
        /// </summary>
        public string sealType="";
        private RetEntity<List<ZhushouNewPlugEntity>> retNewPlugEntity = new RetEntity<List<ZhushouNewPlugEntity>>();
        /// <summary>
        /// Seals read from the key; SaveKeyInfo and SetKGSeal use it only when seallist has at
        /// least one entry, and AddOrder passes it to Expand.GetOrderFile.
        /// </summary>
        private SealListModel sealList = new SealListModel();//锁内印章列表信息
        private RetEntity<SyreRen.KingGrid.KingGridVerifyRes> retKgVerifyRes = new RetEntity<SyreRen.KingGrid.KingGridVerifyRes>();//金格校验接口
        private SealToolHelper sealToolHelper = new SealToolHelper("");
        private string KGType = "";//金格保存方式
        private List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();//附件列表
        /// <summary>
        /// Maps a file code from the page to the forward-slash path last picked for it in
        /// ChooseImg; SaveCp requires code "01", and SaveJbr and AddOrder pass the whole table on.
        /// </summary>
        private Hashtable htFile = new Hashtable();//附件列表
        private OrderEntity orderEntity = new OrderEntity();
        /// <summary>
        /// Download and install folder; files are named id(version) plus the extension of the
        /// download URL.
        /// </summary>
        private string tmpDir = Application.StartupPath + "/chajian/";
        private string itemid = "9";//锁号签章的itemid都为9
        /// <summary>
        /// SaveCp always writes this package id into the order, whatever GetPackageList returned to
        /// the page.
        /// </summary>
        private string packageId = "2525";//锁号签章对应的产品包
        private RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
        /// <summary>
        /// Written by AddOrder on the background worker and read by SaveCp's completion callback;
        /// empty means the order was created. Expand.GetOrderFile assigns it through its out
        /// parameter on every AddOrder call.
        /// </summary>
        private string msg_errorName = "";
        private RetEntity<String> retCsrEntity = new RetEntity<String>();
        private RetEntity<IList<MitaVo.ProductEntity>> retProductListEntity = new RetEntity<IList<MitaVo.ProductEntity>>();
        private RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
        private RetEntity<string> retInstallCertEntity = new RetEntity<string>();
        private RetEntity<object> retObjCertEntity = new RetEntity<object>();
        private RetEntity<object> retObjEntity = new RetEntity<object>();
        private String CFCAApplyName = "ApplyAndDownload";
        private string serialNo = "";
        /// <summary>
        /// Set by GetKhjl after a successful account lookup by phone and copied into the order in
        /// AddOrder; it stays empty if that lookup never succeeded.
        /// </summary>
        private string userCode = "";//客户经理账号
        /// <summary>
        /// Serializes the logged-in user, the error list and the test list into JSON strings for
        /// the page, points the browser at h5/bfcertsq.html under the application base directory,
        /// and presets fixed order fields (payType "01", customer and order type from the step,
        /// order source from configuration).
        /// </summary>
        public BBSealSqForm(StepEntity _stepEntity, List<string> listError,List<string> lisTest)
        {
            InitializeComponent();

            this.stepEntity = _stepEntity;
            this.userEntity = Program.configEntity.userEntity;
            this.UserStr = JsonConvert.SerializeObject(userEntity);            
            LisCodes = JsonConvert.SerializeObject(listError);
            TestCodes = JsonConvert.SerializeObject(lisTest);
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/bfcertsq.html");
            // Makes this form's public members callable from the page's script; the class is
            // marked ComVisible for this.
            webBrowser1.ObjectForScripting = this;
            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;
            // Loaded synchronously on the calling thread; InstallFile looks entries up by their
            // test code and DownFile by their id.
            retNewPlugEntity = CacheApi.ZhushouNewPlugList();
            this.ShowInTaskbar = true;
            this.Text = "签章补发";
        }
        /// <summary>
        /// 根据客户证书获取项目和锁号签章类型
        /// </summary>
        public void GetKeyInfo()
        {

            // The code is forced to "200" so only data decides the outcome here: the certificate
            // is the first configured entry whose UserAge equals "签名", and when there is none the
            // form warns and closes without starting the worker.
            this.retCertEntity.code = "200";
            this.retCertEntity.data = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();
            if (this.retCertEntity.data != null)
            {
                // The worker makes up to three calls in a chain, each only after the one before
                // returned "200": query the certificate by serial number, get the item by serial
                // number, then get the key seal type by device number. The second delegate checks
                // the same codes in the same order, so a failure at any stage shows that stage's
                // message and closes the form; the third delegate handles a thrown exception the
                // same way.
                BackWorkHelper.Run(() =>
                {
                    if (retCertEntity.code == "200" && retCertEntity.data != null)
                    {
                        retQueryCertEntity = CFCAApi.QueryCert(new CFCAEntity() { SerialNo = retCertEntity.data.SerialNumber });
                        retItemEntity = ItemApi.GetZSItemBySerialNumber(Program.configEntity.APP_ID, retCertEntity.data.SerialNumber, Program.configEntity.Access_Token);
                        if (retItemEntity.code == "200")
                        {
                            // The device number comes from the first configured certificate, not
                            // necessarily the one selected above.
                            retObjEntity = OrderApi.GetKeySealType(Program.configEntity.lisCert[0].DeviceSN, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                // ItemStr is public so the page can read the item as JSON.
                                ItemStr = JsonConvert.SerializeObject(this.retItemEntity.data);
                                SyreRen.Log.LogHelper.WriteLog("TestCodes", this.TestCodes);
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
                        if (retItemEntity.code == "200")
                        {
                            if (retObjEntity.code == "200")
                            {
                                sealType = retObjEntity.data.ToString();
                                SetKeyInfo();
                            }
                            else if (retObjEntity.code == "404")
                            {
                                // A "404" from the seal-type lookup means no seal record was
                                // found; any other non-"200" code shows the server message
                                // instead.
                                FormHelper.ShowWarning("未获取到查询签章记录！", "锁号签章获取");
                                Close();
                            }
                            else
                            {
                                FormHelper.ShowWarning(retObjEntity.msg, "锁号签章获取");
                                Close();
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
            else
            {
                FormHelper.ShowWarning("未获取到证书", "证书获取");
                Close();
            }

        }
        /// <summary>
        /// Builds an order with blank customer fields for the cached item whose id is itemid,
        /// applies the same key-number fallbacks as SetKeyInfo, and hands the JSON to the page's
        /// setKeyInfo2 function.
        /// </summary>
        private void SetKeyInfo2()
        {
            this.retItemEntity.code = "200";
            // FirstOrDefault leaves data null when the cache has no item with this id.
            this.retItemEntity.data = ElvaRio.CacheApi.ZhushouItemCacheList().data.Where(u => u.id == itemid).FirstOrDefault();
            OrderEntity orderEntity = new OrderEntity();
            stepEntity.cusType = "";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.cusname = "";
            orderEntity.oldcusname = "";
            orderEntity.cuszjhm = "";
            orderEntity.olddate = "";
            orderEntity.oldcetno = "";
            orderEntity.itemName = "";
            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data, orderEntity);
            }
            this.orderEntity = orderEntity;
            // Key-number fallbacks run in order, each only if the previous source gave null or
            // empty: seal serial, first configured certificate's device number,
            // GetKeyNoByOcxToChen, then GetKeyNoByHD_GetDevID.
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
            string oe = JsonConvert.SerializeObject(orderEntity);
            webBrowser1.Document.InvokeScript("setKeyInfo2", new object[] { oe });
        }
        /// <summary>
        /// 保存基本信息
        /// </summary>
        /// <param name="str"></param>
        public void SaveKeyInfo(string str)
        {
            // Validates the page's form JSON, checking name, ID number and customer type in that
            // order and warning only about the first one missing; nothing is stored unless all
            // three are present.
            OrderEntity orderEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (string.IsNullOrEmpty(orderEntity.cusname))
            {
                FormHelper.ShowWarning("请输入用户名称！", "检测");
            }
            else if (string.IsNullOrEmpty(orderEntity.cuszjhm))
            {
                FormHelper.ShowWarning("请输入证件号码！", "检测");
            }
            else if (string.IsNullOrEmpty(orderEntity.custype))
            {
                FormHelper.ShowWarning("请输入用户类型！", "检测");
            }
            else
            {
                //之前的申请所需的信息需要作为标书签章补发的参数
                if (sealList != null && sealList.seallist.Count>0)
                {
                    // Takes the first project code and the end date of the first seal read from
                    // the key.
                    orderEntity.oldprojectname = sealList.seallist[0].projectcode[0];
                    orderEntity.oldsealdate = sealList.seallist[0].validend;
                }
                // Replaces the stored order with the object parsed from the page, so fields filled
                // earlier (for example by SetKeyInfo) survive only if the page sent them back in
                // str.
                this.orderEntity = orderEntity;
                stepEntity.cusType = orderEntity.custype;
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }

        /// <summary>
        /// 项目换证成功后系统清空原签章信息--所以需要通过证书序列号去查锁内签章信息
        /// </summary>
        private void SetKeyInfo()
        {
            // Builds the order from the signing certificate's customer and validity fields and the
            // item name, then takes seal data from retSealEntity when its code is "200" and
            // otherwise from the key's seal list through SetKGSeal.
            OrderEntity orderEntity = new OrderEntity();
            stepEntity.cusType = this.retCertEntity.data.CusType;
            orderEntity.custype = stepEntity.cusType;
            orderEntity.cusname = this.retCertEntity.data.CusName;
            orderEntity.oldcusname = this.retCertEntity.data.CusName;
            orderEntity.cuszjhm = this.retCertEntity.data.Zjhm;
            orderEntity.olddate = this.retCertEntity.data.NotAfterSystemTime;
            orderEntity.oldcetno = this.retCertEntity.data.SerialNumber;
            orderEntity.itemName = this.retItemEntity.data.name;
            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data,orderEntity);
            }
            else
            {
                SetKGSeal(orderEntity);
            }
                
            this.orderEntity = orderEntity;
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                // Same fallback chain as SetKeyInfo2: each source is tried only when every
                // previous one left oldkeyno null or empty.
                orderEntity.oldkeyno = Program.configEntity.lisCert[0].DeviceSN;
            }
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = SyreRen.USB.KeyHelper.GetKeyNoByOcxToChen().data;
            }
            //再获取不到金格锁号就调用这个方法
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = SyreRen.USB.KeyHelper.GetKeyNoByHD_GetDevID().data;
            }
            // IsGq is set inside SetSeal or SetKGSeal, so this check has to come after them.
            if (IsGq)
            {
                FormHelper.ShowWarning("当前签章已过期，无法补发，请延期后再补发！", "检测");
                Close();
                return;
            }
            string oe = JsonConvert.SerializeObject(orderEntity);
            webBrowser1.Document.InvokeScript("setKeyInfo", new object[] { oe });
        }

        /// <summary>
        /// 设置签章印章
        /// </summary>
        /// <param name="xs_API_SealInfo"></param>
        /// <param name="entity"></param>
        private void SetSeal(XS_API_SealInfo xs_API_SealInfo,OrderEntity entity)
        {
            // lisOrderFiles is shared and rebuilt here; clearing it also empties the orderFiles of
            // any order still holding this same list.
            lisOrderFiles.Clear();
            entity.oldprojectname = retSealEntity.data.projectname;
            entity.oldkeyno = retSealEntity.data.serial;
            if (xs_API_SealInfo != null && xs_API_SealInfo.sealinfo != null)
            {
                DataTable dt = xs_API_SealInfo.sealinfo;               
                if (dt.Rows.Count > 0)
                {
                    // The first row's sealtime is taken as the end date; DateTime.Parse uses the
                    // current culture and throws on text it cannot read. For example "2020-01-01"
                    // is before now, so IsGq becomes true.
                    entity.oldsealdate = dt.Rows[0]["sealtime"].ToString();
                    if (DateTime.Now > DateTime.Parse(entity.oldsealdate))
                    {
                        IsGq = true;
                    }

                }
                foreach (DataRow dr in dt.Rows)
                {
                    OrderFileEntity fileEntity = new OrderFileEntity();
                    // With base64 set to "1", filePath carries the row's sealdata column content
                    // rather than a file path.
                    fileEntity.base64 = "1";
                    fileEntity.filePath =dr["sealdata"].ToString();
                    string sealname = dr["sealname"].ToString();
                    // For a sealname of "05-公章", fileType becomes "205" and fileName "公章"; a name
                    // without '-' makes Split('-')[1] throw.
                    fileEntity.fileType = "2" + sealname.Split('-')[0];
                    fileEntity.fileName = sealname.Split('-')[1];
                    lisOrderFiles.Add(fileEntity);
                }
            }
            entity.orderFiles = lisOrderFiles;
        }

        /// <summary>
        /// Works only when the key's seal list has entries; otherwise lisOrderFiles is still
        /// cleared but entity.orderFiles is left untouched. It takes project code and end date from
        /// the first seal and maps each seal name to a file-type code from the dictionary.
        /// </summary>
        private void SetKGSeal(OrderEntity entity)
        {
            lisOrderFiles.Clear();
            if (sealList != null && sealList.seallist.Count > 0)
            {
                entity.oldprojectname = sealList.seallist[0].projectcode[0];
                entity.oldsealdate = sealList.seallist[0].validend;
                if (DateTime.Now > DateTime.Parse(entity.oldsealdate))
                {
                    IsGq = true;
                }
                // The dictionary is fetched once per call, before the loop, and reused for every
                // seal.
                List<DicEntity> lisDic = DicApi.GetDicListByType("henrytech_orderfile_type", Program.configEntity.Access_Token).data.ToList();
                foreach (var sealItem in sealList.seallist)
                {
                    OrderFileEntity fileEntity = new OrderFileEntity();
                    fileEntity.base64 = "1";
                    fileEntity.filePath = sealItem.sealpic;
                    string sealname = sealItem.sealname;
                    if (sealname.Contains("-"))
                    {
                        // Keeps only the part after the first '-': "05-合同章" becomes "合同章"; names
                        // without '-' are used whole.
                        sealname = sealname.Split('-')[1];
                    }
                    // Picks the first dictionary entry whose label contains the seal name and
                    // whose value starts with "2"; First throws InvalidOperationException when no
                    // entry matches.
                    string fileCode = lisDic.Where(u => u.DictLabel.Contains(sealname) && u.DictValue.StartsWith("2")).First().DictValue;//2印模
                    fileEntity.fileType = fileCode;
                    fileEntity.fileName = sealname;
                    lisOrderFiles.Add(fileEntity);
                }
                entity.orderFiles = lisOrderFiles;
            }

        }

        /// <summary>
        /// Read by the page to show the title, built from APP_TITLE followed by APP_NAME.
        /// </summary>
        public string AppTitle
        {
            get { return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME; }
        }
        /// <summary>
        /// 项目类型
        /// </summary>
        public string ItemStr { get; set; }
        /// <summary>
        /// 用户类型
        /// </summary>
        public string UserStr { get; set; }
        /// <summary>
        /// 产品包类型
        /// </summary>
        public string PackageListStr { get; set; }
        /// <summary>
        /// Base address; SaveCp and IsPay prepend it to the item's xwUrl.
        /// </summary>
        public string FileUrl
        {
            get { return Program.configEntity.FileUrl; }
        }

        /// <summary>
        /// Opens an image picker; on cancel the page still gets showImg with the empty path, and
        /// otherwise the path is stored in htFile under code, replacing any earlier pick for that
        /// code, before the page is told.
        /// </summary>
        public void ChooseImg(string code, string id, string title, int width)
        {
            string path = FileHelper.SelectImg(title, width);
            if (string.IsNullOrEmpty(path))
            {
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, path });
            }
            else
            {
                // For example "C:\img\a.jpg" becomes "C:/img/a.jpg", which is the form stored and
                // sent to the page.
                path = path.Replace("\\", "/");
                if (!htFile.ContainsKey(code))
                {
                    htFile.Add(code, path);
                }
                else
                {
                    htFile[code] = path;
                }
                // For code "05" the picked image goes to Expand.GetCardInfo, and the page is
                // filled only when a name comes back.
                if (code == "05")
                {
                    string name = "";
                    string zjhm = "";
                    Expand.GetCardInfo(path, out name, out zjhm);
                    if (!string.IsNullOrEmpty(name))
                    {
                        webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, zjhm });
                    }
                }
                webBrowser1.Document.InvokeScript("showImg", new object[] { id, path });
            }
        }
        public void SaveJbr(string str)
        {
            // Parses the agent fields from the page and passes them with the logged-in user and
            // the picked files to Expand.CheckJbr; only when that returns true are they copied
            // into the stored order and the page advanced.
            OrderEntity vorderEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity vuserEntity = new UserEntity();
            vuserEntity.CardID = vorderEntity.jbrCardNo;
            vuserEntity.Email = vorderEntity.jbrEmail;
            vuserEntity.UserName = vorderEntity.jbrName;
            if (Expand.CheckJbr(vuserEntity, userEntity, htFile))
            {
                orderEntity.userid = Program.configEntity.UserID;
                orderEntity.createUserId = Program.configEntity.UserID;
                orderEntity.jbrCardNo = vorderEntity.jbrCardNo;
                orderEntity.jbrEmail = vorderEntity.jbrEmail;
                orderEntity.jbrName = vorderEntity.jbrName;
                // The phone number comes from the logged-in user, not from the page's form.
                orderEntity.jbrTelphone = userEntity.Phonenumber;
                // Customer type "01" gives ID type "38_N"; any other value gives "34_0".
                orderEntity.cuszjlx = stepEntity.cusType == "01" ? "38_N" : "34_0";
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }

        /// <summary>
        /// 获取产品包列表
        /// </summary>
        public void GetPackageList()
        {
            // Chooses the invoice type: trafficType "42" gives "02"; otherwise "01", widened to
            // "01,02" when the order has an old project name, and the certificate type is also
            // sent.
            string fplx = "";
            string retCertType = "";
            string cert = orderEntity.oldprojectname;
            if (stepEntity.trafficType == "42")
            {
                fplx = "02";
            }
            else
            {
                fplx = "01";
                retCertType = retCertEntity.data.CertType;
                if (!string.IsNullOrEmpty(cert))
                {
                    fplx = "01,02";//01单位--02个人
                }
            }
            if (!string.IsNullOrEmpty(cert))
            {
                // If the old project name contains none of the comma-separated BGWords, it is
                // replaced by BGProject and the step's trafficType becomes "43". With BGWords
                // "A,B", a name "XB" keeps its value; an empty entry in BGWords matches every name
                // because IndexOf("") returns 0.
                bool b = true;
                foreach (string i in Program.configEntity.BGWords.Split(','))
                {
                    if (cert.IndexOf(i) > -1)
                    {
                        b = false;
                        break;
                    }
                }
                if (b)
                {
                    cert = Program.configEntity.BGProject;
                    stepEntity.trafficType = "43";
                }
            }

            // retItemEntity.data must be set by a successful GetKeyInfo before this call.
            retPackageListEntity = PackageApi.GetPackageList(stepEntity.trafficType,
           stepEntity.cusType, retItemEntity.data.id, "1", Program.configEntity.Access_Token, fplx, retCertType, cert, "02");
            if (this.retPackageListEntity.code == "200")
            {
                // Exactly one package is accepted; zero or several both warn and close the form.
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
                    // Set before calling getPackageList because the page function reads
                    // PackageListStr.
                    this.PackageListStr = JsonConvert.SerializeObject(this.retPackageListEntity.data);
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

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void CloseForm()
        {
            this.Close();
        }
        private void DeferForm_Shown(object sender, EventArgs e)
        {
        }
        public void InstallFileList()
        {
            // Installs one catalogue entry for every error code handed to the constructor, in list
            // order.
            List<string> listError = JsonConvert.DeserializeObject<List<string>>(LisCodes);
            foreach (var oj in listError)
            {
                InstallFile(oj);
            }
        }

        public void InstallFile(string id)
        {
            // A code with no catalogue entry leaves entity null and the next line throws.
            ZhushouNewPlugEntity entity = retNewPlugEntity.data.Where(u => u.test == id).FirstOrDefault();
            // The extension runs from the last '.' of the download URL, so ".../setup.exe" gives
            // ".exe".
            string ext = entity.downurl.Substring(entity.downurl.LastIndexOf("."));

            // For id "7" and version "1.2" the cached file is tmpDir + "7(1.2).exe"; it is
            // installed only if it exists and its hash matches the catalogue.
            string path = tmpDir + entity.id + "(" + entity.version + ")" + ext;
            if (File.Exists(path) && Expand.CheckFileHash(path, entity.fileHash))
            {
                ProcessHelper.SilentInstall(path, entity.command, true, false);
                webBrowser1.Document.InvokeScript("showNormalInfo", new object[] { id });

            }
            else
            {
                // The empty URL is replaced inside DownFile by the catalogue's download URL; after
                // a verified download DownFile calls InstallFile again, which then finds the file
                // and installs it.
                DownFile("", entity.id);
            }
        }

        public void DownFile(string url, string id)
        {
            if (!Directory.Exists(tmpDir)) Directory.CreateDirectory(tmpDir);
            ZhushouNewPlugEntity entity = retNewPlugEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = entity.downurl;
            string ext = url.Substring(url.LastIndexOf("."));
            // Downloads go to a name such as "7(1.2).tmp.exe", so the name InstallFile checks
            // appears only after the hash has been verified.
            string tmpfile = tmpDir + entity.id + "(" + entity.version + ").tmp" + ext;
            string savefile = tmpDir + entity.id + "(" + entity.version + ")" + ext;
            WebClient web = new WebClient();
            web.DownloadProgressChanged += new DownloadProgressChangedEventHandler((sender, e) =>
            {
            });
            web.DownloadFileCompleted += new AsyncCompletedEventHandler((sender, e) =>
            {
                // On a hash match the temporary file is copied over the final name, deleted, and
                // installation is retried; on a mismatch it is deleted and a warning is shown.
                if (Expand.CheckFileHash(tmpfile, entity.fileHash))
                {
                    File.Copy(tmpfile, savefile, true);
                    File.Delete(tmpfile);
                    InstallFile(entity.test);
                }
                else
                {
                    File.Delete(tmpfile);
                    FormHelper.ShowWarning("驱动下载失败！", "驱动下载");
                }
            });
            web.DownloadFileAsync(new Uri(url), tmpfile);
        }

        public void SaveCp(string str)
        {
            // Only bz and the delivery fields are taken from the page's JSON; the rest of the
            // stored order is kept, and nothing is done until a file with code "01" has been
            // picked.
            OrderEntity orderEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (!htFile.ContainsKey("01"))
            {
                FormHelper.ShowWarning("请上传申请单！", "申请单");
                return;
            }
            this.orderEntity.packageid = packageId;
            this.orderEntity.bz = orderEntity.bz;
            this.orderEntity.num = "1";
            this.orderEntity.jine = "0";
            this.orderEntity.year = "1";
            // jine is fixed at "0" on the line above, so this parses to 0 and the free branch
            // below is the one that runs.
            if (decimal.Parse(this.orderEntity.jine) > 0)
            {
                webBrowser1.Document.InvokeScript("getFpInfo", new object[] { this.orderEntity.custype });
                webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
            else
            {
                this.orderEntity.sendLx = orderEntity.sendLx;
                this.orderEntity.sendTel = orderEntity.sendTel;
                this.orderEntity.sendName = orderEntity.sendName;
                if (this.orderEntity.sendLx == "1")
                {
                    this.orderEntity.sendAddres = orderEntity.sendAddres;
                }
                this.orderEntity.ordertype = stepEntity.trafficType;
                // The order type follows the key seal type, overriding the step's traffic type set
                // just above.
                if(sealType=="02")
                {
                    this.orderEntity.ordertype = "22";
                }
                else if(sealType == "05")
                {
                    this.orderEntity.ordertype = "24";
                }
                else if (sealType == "22")
                {
                    this.orderEntity.ordertype = "26";
                }
                else
                {
                    this.orderEntity.ordertype = "";
                }
                this.orderEntity.orderCom = stepEntity.orderSource;
                this.orderEntity.payType = "01";
                this.orderEntity.itemid = retItemEntity.data.id;
                // Reads the first certificate record from GetKeyInfo's query, so that query must
                // have returned at least one entry.
                this.orderEntity.oldkeylength = retQueryCertEntity.data[0].KeyLength.ToString();
                this.orderEntity.ishs = "2";
                // sendLx is forced to "2" here, after the address was copied only for sendLx "1".
                this.orderEntity.sendLx = "2";
                this.orderEntity.needfp = "2";
                if (stepEntity.cusType == "02")
                {
                    this.orderEntity.rylx = "99_53";
                }
                else
                {
                    this.orderEntity.rylx = "1_22";
                }
                this.orderEntity.freemonth = "0";
                this.orderEntity.itemExt = retItemEntity.data.ext;
                string keyRetCertType = retQueryCertEntity.data[0].CertStatus.ToString();
                // oldcspname is "1" only for a 1024-bit key whose first queried record has status
                // "4"; otherwise it is empty.
                this.orderEntity.oldcspname = retCertEntity.data.Keybits == 1024 && keyRetCertType == "4" ? "1" : "";
                this.orderEntity.status = "4";
                // AddOrder runs in the background; the completion delegate shows msg_errorName if
                // AddOrder set it, otherwise it sends the page the file URL joined with the item's
                // xwUrl.
                BackWorkHelper.Run(AddOrder,
           () =>
           {
               if (!string.IsNullOrEmpty(msg_errorName))
               {
                   FormHelper.ShowWarning(msg_errorName);
               }
               else
               {
                   string kfUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                   webBrowser1.Document.InvokeScript("showKfInfo", new object[] { kfUrl });
               }
           }, (ex) =>
           {
               FormHelper.ShowWarning(ex.Message, "生成订单");
           });
            }
        }


        /// <summary>
        /// Builds the attachments, stamps the pay time and account code, updates the customer
        /// record through Expand.EditUser, then submits the order; any failure is reported only
        /// through msg_errorName for SaveCp's callback.
        /// </summary>
        private void AddOrder()
        {
            //订单附件
            lisOrderFiles = Expand.GetOrderFile(this.userEntity, htFile,this.retSealEntity,this.sealList, out msg_errorName);
            // A non-empty message from GetOrderFile stops here, so no order is sent.
            if (!string.IsNullOrEmpty(msg_errorName))
            {
                return;
            }
            this.orderEntity.orderFiles = lisOrderFiles;
            // Local time, for example "2024-05-01 09:30:00".
            this.orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            this.orderEntity.userCode = userCode;
            //编辑用户时--自动完善客户资料--一切都以姓名和证件号码为准则
            Expand.EditUser(this.userEntity, this.orderEntity);

            retOrderEntity = OrderApi.AddOrder(this.orderEntity, Program.configEntity.Access_Token);
            if (this.retOrderEntity.code != "200")
            {
                msg_errorName = "生成订单失败！-生成订单";
            }
            else
            {
                // The stored order is replaced by the server's copy, so IsPay and ReQrCode use the
                // order id the server assigned.
                orderEntity = this.retOrderEntity.data;
            }
        }

        /// <summary>
        /// 是否已支付
        /// </summary>
        public void IsPay()
        {
            try
            {
                // Only a "200" reply with data "4" tells the page payment is done; other data
                // values do nothing, so the page can ask again. An error code or exception warns
                // and calls the page's clearDingshi.
                RetEntity<object> retEntity = OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (retEntity.code == "200")
                {
                    if (retEntity.data.ToString() == "4")
                    {
                        string kfUrl = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        webBrowser1.Document.InvokeScript("payBack", new object[] { kfUrl });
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
        /// 重新获取二维码
        /// </summary>
        public void ReQrCode()
        {
            // Builds a payment code from the order id and the item's pay type; an empty result
            // leaves the page unchanged.
            string qrcodeUrl = Expand.CreateBar(orderEntity.orderid, this.retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(qrcodeUrl))
            {
                webBrowser1.Document.InvokeScript("showQrCode", new object[] { qrcodeUrl });
            }
        }

        private void ApplyCert()
        {
        }
        /// <summary>
        /// 缓存列表和查询列表下载sqd
        /// </summary>
        public void DownSqd()
        {
            try
            {
                // Customer type "01" selects the unit template and every other value the personal
                // one; the template is copied from the doc folder under the startup path,
                // overwriting the chosen file, and a cancelled dialog does nothing.
                string filename = orderEntity.custype == "01" ? "业务申请单(单位).docx" : "业务申请单(个人).docx";
                SaveFileDialog s = new SaveFileDialog();
                s.FileName = filename;
                s.Filter = "doc|*.*";
                if (s.ShowDialog() != DialogResult.OK) return;
                string filePath = s.FileName;
                string tmpFilePath = Application.StartupPath + "\\doc\\" + filename;
                File.Copy(tmpFilePath, filePath, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 在默认浏览器打开指定url
        /// </summary>
        /// <param name="url"></param>
        public void OpenUrl(string url)
        {
            BrowserHelper.OpenDefaultBrowserUrl(url);
        }

        /// <summary>
        /// Runs on every close, including the closes after warnings, so a caller using ShowDialog
        /// gets OK however the form ends.
        /// </summary>
        private void BgSqForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }
        public void GetKhjl(string tel,string str)
        {
            // Same three checks as SaveKeyInfo; on success it replaces the stored order and
            // customer type without the seal-list fields, then looks up the account code by phone
            // in the background.
            OrderEntity orderEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (string.IsNullOrEmpty(orderEntity.cusname))
            {
                FormHelper.ShowWarning("请输入用户名称！", "检测");
            }
            else if (string.IsNullOrEmpty(orderEntity.cuszjhm))
            {
                FormHelper.ShowWarning("请输入证件号码！", "检测");
            }
            else if (string.IsNullOrEmpty(orderEntity.custype))
            {
                FormHelper.ShowWarning("请输入用户类型！", "检测");
            }
            else
            {
                this.orderEntity = orderEntity;
                stepEntity.cusType = orderEntity.custype;
                RetEntity<object> retEntity = new RetEntity<object>();
                BackWorkHelper.Run(() =>
                {
                    retEntity=OrderApi.GetKhjlUserCode(tel, Program.configEntity.Access_Token);
                }, () =>
                {
                    // The page's closeLayer is called in both the completion and the error path,
                    // so it runs on every outcome of the lookup.
                    webBrowser1.Document.InvokeScript("closeLayer");
                    if(retEntity.code == "200")
                    {
                        // Stored for AddOrder, which copies it into the order before submitting.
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


}
