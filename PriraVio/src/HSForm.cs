using MitaVo;
using SyreRen.CFCA;
using SyreRen.EncDec;
using SyreRen.File;
using SyreRen.Form;
using SyreRen.Log;
using SyreRen.BrabeNix;
using SyreRen.USB;
using SyreRen.Xml;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PriraVio.Ywbl
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class HSForm : Form
    {
        StepEntity stepEntity;
        private WebBrowser webBrowser1;
        private IContainer components = null;

        /// <summary>
        /// 预登记的lis
        /// </summary>
        public string LisCodes
        {
            set;
            get;
        }
        /// <summary>
        /// 预登记检测编码
        /// </summary>
        public string TestCode
        {
            set;
            get;
        }
        UserEntity userEntity = new UserEntity();
        RetEntity<CertificateModel> retCertEntity = new RetEntity<CertificateModel>();
        RetEntity<XS_API_SealInfo> retSealEntity = new RetEntity<XS_API_SealInfo>();
        RetEntity<string> retSealDeferEntity = new RetEntity<string>();
        RetEntity<ItemEntity> retItemEntity = new RetEntity<ItemEntity>();
        RetEntity<IList<PackageEntity>> retPackageListEntity = new RetEntity<IList<PackageEntity>>();
        bool isCert = true;
        bool isSeal = true;

        /// <summary>
        /// 是否为本机构CA锁
        /// </summary>
        public bool IsHr
        {
            set;
            get;
        } = true;

        RetEntity<List<ZhushouNewPlugEntity>> retNewPlugEntity = new RetEntity<List<ZhushouNewPlugEntity>>();
        List<string> listError = new List<string>();
        RetEntity<List<PaymentAccountEntity>> retPaymentAccountListEntity = new RetEntity<List<PaymentAccountEntity>>();
        RetEntity<TransferPayEntity> retTransferPayEntity = new RetEntity<TransferPayEntity>();
        public string PaymentAccountListStr
        {
            set;
            get;
        } = "";
        List<OrderFileEntity> lisOrderFiles = new List<OrderFileEntity>();

        Hashtable htFile = new Hashtable();
        OrderEntity orderEntity = new OrderEntity();
        string tmpDir = Application.StartupPath + "/chajian/";
        RetEntity<OrderEntity> retOrderEntity = new RetEntity<OrderEntity>();
        string msg_errorName = "";
        RetEntity<string> retCsrEntity = new RetEntity<string>();
        RetEntity<IList<ProductEntity>> retProductListEntity = new RetEntity<IList<ProductEntity>>();
        ProductEntity productCFCAEntity;
        ProductEntity productXSEntity;
        RetEntity<CFCAEntity> retApplyCertEntity = new RetEntity<CFCAEntity>();
        RetEntity<string> retInstallCertEntity = new RetEntity<string>();
        RetEntity<object> retObjCertEntity = new RetEntity<object>();
        RetEntity<object> retObjEntity = new RetEntity<object>();
        string CFCAApplyName = "ApplyAndDownload";
        string serialNo = "";
        bool bSuccess = false;

        XsSealEntity model;
        string XsApplyName = "Defer";

        public HSForm(StepEntity _stepEntity, string code = "6004")
        {
            _stepEntity.trafficType = "05";//办理业务类型代码改为05申请群
            InitializeComponent();
            stepEntity = _stepEntity;
            TestCode = code;
            CheckDriver("6002");
            CheckDriver("6003");
            CheckDriver(code);
            userEntity = Program.configEntity.userEntity;
            UserStr = JsonConvert.SerializeObject(userEntity);
            LisCodes = JsonConvert.SerializeObject(listError);
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/hs.html");
            webBrowser1.ObjectForScripting = this;

            orderEntity.payType = "01";
            orderEntity.custype = stepEntity.cusType;
            orderEntity.ordertype = stepEntity.trafficType;
            orderEntity.orderCom = Program.configEntity.OrderSource;
        }
        /// <summary>
        /// 检测驱动
        /// </summary>
        public void CheckDriver(string code)
        {
            retNewPlugEntity = ElvaRio.CacheApi.ZhushouNewPlugList();

            int ret = 1;
            List<ZhushouNewPlugEntity> lis = retNewPlugEntity.data;
            List<FileInfoEntity> lisInstallInfo = new List<FileInfoEntity>();
            ZhushouNewPlugEntity entity = lis.FirstOrDefault(u => u.test == code);
            ret = Expand.TestZhushouNewPlug(entity);

            if (ret == 0)
            {
                if (!listError.Contains(code))
                {
                    listError.Add(code);
                }
            }
        }
        /// <summary>
        /// 获取key中的信息
        /// </summary>
        public void GetKeyInfo()
        {
            #region 读锁内信息
            List<string> lisProvider = new List<string>();
            if (TestCode == "6004")
            {
                lisProvider.Add("CIDC Cryptographic Service Provider For JIT v1.0");
            }
            else if (TestCode == "6005")
            {
                lisProvider.Add("HaiTai Cryptographic Service Provider 20575");
            }
            else if (TestCode == "2002")
            {
                lisProvider.Add("HSIC SKF CSP For HD Provider");
            }
            else if (TestCode == "2005")
            {
                lisProvider.Add("HaiTai Cryptographic Service Provider 30686");
            }
            RetEntity<List<CertificateModel>> retEntity = SyreRen.Cert.OneCertHelper.GeCerttList(lisProvider);
            if (retEntity.code != "200" || retEntity.data.Count == 0)
            {
                FormHelper.ShowWarning("未读取到证书！", "证书获取");
                this.Close();//不能继续办理
                return;
            }
            retCertEntity.code = "200";
            retCertEntity.data = retEntity.data.Where(u => u.UserAge == "签名").FirstOrDefault();
            if (retCertEntity.data == null)
            {
                FormHelper.ShowWarning("未读取到签名证书！", "证书获取");
                this.Close();//不能继续办理
                return;
            }

            BackWorkHelper.Run(() =>
            {
                if (retCertEntity.code == "200")
                {
                    LogHelper.WriteLog(JsonConvert.SerializeObject(retEntity.data));

                    //确认这个锁的CA
                    if (retEntity.data.Where(u => u.Subject.Contains(Program.configEntity.CAOU)).Count() == 0)
                    {
                        IsHr = false;
                        LogHelper.WriteLog("IsHr=" + IsHr.ToString());
                        //非本机构锁签章环节默认查全省通用套餐
                        retItemEntity = ElvaRio.ItemApi.GetItemByID("9", Program.configEntity.Access_Token);
                    }
                    else
                    {
                        //本机构锁
                        retItemEntity = ElvaRio.ItemApi.GetZSItemBySerialNumber(Program.configEntity.APP_ID, retCertEntity.data.SerialNumber, Program.configEntity.Access_Token);
                    }
                    if (retItemEntity.code == "200" || retItemEntity.code == "505")
                    {
                        retSealEntity = SealApplyHelper.GetSealInfos();
                    }
                    LogHelper.WriteLog("IsHr=" + IsHr.ToString());
                    if (retItemEntity.code == "200")
                    {
                        retPaymentAccountListEntity = ElvaRio.PaymentAccountApi.GetPaymentAccountList(retItemEntity.data.id, Program.configEntity.AppType, Program.configEntity.Access_Token);
                        if (retPaymentAccountListEntity.code == "200")
                        {
                            PaymentAccountListStr = JsonConvert.SerializeObject(retPaymentAccountListEntity.data);
                        }
                    }
                }
            }, () =>
            {
                if (retCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retCertEntity.msg, "证书获取");
                    this.Close();//不能继续办理
                }
                else
                {
                    if (retItemEntity.code == "200" || retItemEntity.code == "505")
                    {
                        ItemStr = JsonConvert.SerializeObject(retItemEntity.data);
                        if (retItemEntity.code == "505")
                        {
                            FormHelper.ShowWarning(retItemEntity.msg + "，请联系客服QQ：4000000000!", "项目获取");
                            this.Close();//不能继续办理
                            return;
                        }
                        if (retSealEntity.code == "200")
                        {
                            SetKeyInfo();
                        }
                        else
                        {
                            if (FormHelper.ShowConfirm("请确认当前锁是否为副锁（没有签章）？", "签章获取"))
                            {
                                SetKeyInfo();
                                isSeal = false;
                            }
                            else
                            {
                                SetKeyInfo();
                                isSeal = true;
                            }
                        }
                    }
                    else
                    {
                        FormHelper.ShowWarning(retItemEntity.msg, "证书项目获取");
                        this.Close();//不能继续办理
                    }
                }
            }, (ex) =>
            {
                FormHelper.ShowWarning(ex.Message, "锁内信息获取");
                this.Close();//不能继续办理
            });
            #endregion
        }
        /// <summary>
        /// 锁验完数据设值
        /// </summary>
        private void SetKeyInfo()
        {
            OrderEntity entityOrder = new OrderEntity();
            stepEntity.cusType = retCertEntity.data.CusType;
            entityOrder.custype = stepEntity.cusType;
            entityOrder.cusname = retCertEntity.data.CusName;
            entityOrder.oldcusname = retCertEntity.data.CusName;
            entityOrder.cuszjhm = retCertEntity.data.Zjhm;
            entityOrder.olddate = retCertEntity.data.NotAfterSystemTime;
            entityOrder.oldcetno = retCertEntity.data.SerialNumber;
            //添加套餐名称
            entityOrder.itemName = retItemEntity.data.name;

            entityOrder.oldkeyno = retCertEntity.data.DeviceSN;

            if (retSealEntity.code == "200")
            {
                SetSeal(retSealEntity.data, entityOrder);
            }
            orderEntity = entityOrder;
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = KeyHelper.GetKeyNoByOcxToChen().data;
            }
            if (string.IsNullOrEmpty(orderEntity.oldkeyno))
            {
                orderEntity.oldkeyno = KeyHelper.GetKeyNoByHD_GetDevID().data;
            }

            string num = SyreRen.Common.DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(retCertEntity.data.NotAfterSystemTime), "M").ToString();
            entityOrder.freemonth = num;
            string orderStr = JsonConvert.SerializeObject(entityOrder);
            string isHr = "1";
            if (retCertEntity.data.Subject.IndexOf("JSHR") == -1)
            {
                isHr = "0";
            }
            this.webBrowser1.Document.InvokeScript("setKeyInfo", new object[] { orderStr, isHr });
        }
        public void XbTip()
        {
            try
            {
                if (!SyreRen.Form.FormHelper.ShowConfirmOK("请重新办理全省通用的ca锁！", "提示"))
                {
                    this.Close();
                    return;
                }
                HomeForm home = (HomeForm)Application.OpenForms["HomeForm"];
                home.ShowOpenApply(orderEntity.custype);
                this.Close();
            }
            catch (Exception ex)
            {
                SyreRen.Form.FormHelper.ShowWarning(ex.Message, "错误");
                this.Close();
            }
        }
        /// <summary>
        /// 处理签章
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
                    entity.oldsealdate = dt.Rows[0]["sealtime"].ToString();
                }
                foreach (DataRow dr in dt.Rows)
                {
                    OrderFileEntity orderFileEntity = new OrderFileEntity();
                    orderFileEntity.base64 = "1";
                    orderFileEntity.filePath = dr["sealdata"].ToString();
                    string str = dr["sealname"].ToString();
                    orderFileEntity.fileType = "2" + str.Split('-')[0];
                    orderFileEntity.fileName = str.Split('-')[1];
                    lisOrderFiles.Add(orderFileEntity);
                }
            }
            entity.orderFiles = lisOrderFiles;
        }

        public string AppTitle
        {
            get
            {
                return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
            }
        }
        public string ItemStr
        {
            set;
            get;
        }
        public string UserStr
        {
            set;
            get;
        }
        public string PackageListStr
        {
            set;
            get;
        }

        public string FileUrl
        {
            get
            {
                return Program.configEntity.FileUrl;
            }
        }
        public void ChooseImg(string code, string id, string title, int width)
        {
            string filePath = FileHelper.SelectImg(title, width);
            if (string.IsNullOrEmpty(filePath))
            {
                this.webBrowser1.Document.InvokeScript("showImg", new object[] { id, filePath });
                return;
            }

            filePath = filePath.Replace("\\", "/");
            if (!htFile.ContainsKey(code))
            {
                htFile.Add(code, filePath);
            }
            else
            {
                htFile[code] = filePath;
            }
            if (code == "05")
            {
                Expand.GetCardInfo(filePath, out string name, out string num);
                if (!string.IsNullOrEmpty(name))
                {
                    this.webBrowser1.Document.InvokeScript("showCardInfo", new object[] { name, num });
                }
            }
            this.webBrowser1.Document.InvokeScript("showImg", new object[] { id, filePath });
        }
        public void SaveJbr(string str)
        {
            OrderEntity orderEntity = JsonConvert.DeserializeObject<OrderEntity>(str);
            UserEntity entity = new UserEntity();
            entity.CardID = orderEntity.jbrCardNo;
            entity.Email = orderEntity.jbrEmail;
            entity.UserName = orderEntity.jbrName;
            if (!Expand.CheckJbr(entity, userEntity, htFile))
            {
                return;
            }
            this.orderEntity.userid = Program.configEntity.UserID;
            this.orderEntity.createUserId = Program.configEntity.UserID;
            this.orderEntity.jbrCardNo = orderEntity.jbrCardNo;
            this.orderEntity.jbrEmail = orderEntity.jbrEmail;
            this.orderEntity.jbrName = orderEntity.jbrName;
            this.orderEntity.jbrTelphone = userEntity.Phonenumber;
            this.orderEntity.cuszjlx = ElvaRio.DicApi.GetZjlxCode(retCertEntity.data.Zjlx);
            //写入申请人信息
            LogHelper.WriteLog("SaveJbr:IsHr=" + IsHr.ToString());
            if (IsHr)
            {
                GetPackageList();
            }
            else
            {
                this.webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
        }
        public void GetItemPackageList(string itemid)
        {
            string trafficType = stepEntity.trafficType;
            if (stepEntity.trafficType == "53")
            {
                trafficType = "05";//遗失补办=手动申请群
            }
            trafficType = "54";//查全部产品包
            string searchCert = "01,04";
            string withSealType = isSeal ? "签章" : "";
            if (isSeal)
            {
                searchCert = "01,04,22";
            }
            trafficType = "01";
            BackWorkHelper.Run(() =>
            {
                retItemEntity = ElvaRio.ItemApi.GetItemByID(itemid, Program.configEntity.Access_Token);
                retPackageListEntity = ElvaRio.PackageApi.GetPackageList(trafficType, stepEntity.cusType, retItemEntity.data.id, "", Program.configEntity.Access_Token, true, isSeal, Program.configEntity.LineUseScope);
            }, () =>
            {
                this.webBrowser1.Document.InvokeScript("closeLayer");
                if (retPackageListEntity.code == "200")
                {
                    if (retPackageListEntity.data.Count == 0)
                    {
                        FormHelper.ShowWarning("未获取到对应的产品包，请联系客服QQ：4000000000！", "产品包获取");
                        this.webBrowser1.Document.InvokeScript("clearPackageList");
                    }
                    else
                    {
                        string by = "0";
                        by = SyreRen.Common.DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(retCertEntity.data.NotAfterSystemTime), "M").ToString();
                        PackageListStr = JsonConvert.SerializeObject(retPackageListEntity.data);
                        this.orderEntity.freemonth = by;
                        this.webBrowser1.Document.InvokeScript("getPackageList", new object[] { stepEntity.trafficType, by });
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retPackageListEntity.msg, "产品包获取");
                    this.webBrowser1.Document.InvokeScript("clearPackageList");
                }
            }, (ex) =>
            {
                FormHelper.ShowWarning(ex.Message, "产品包获取");
            });
        }
        public void GetPackageList()
        {
            string searchCert = "01,04";
            string projectname = orderEntity.oldprojectname;
            if (string.IsNullOrEmpty(projectname) && isSeal)
            {
                projectname = "";
            }
            if (!string.IsNullOrEmpty(projectname))
            {
                searchCert = "01,04,22";
            }
            string trafficType = stepEntity.trafficType;
            if (stepEntity.trafficType == "53")
            {
                trafficType = "05";//遗失补办=手动申请群
            }
            trafficType = "01";
            retPackageListEntity = ElvaRio.PackageApi.GetPackageList(trafficType, stepEntity.cusType, retItemEntity.data.id, "", Program.configEntity.Access_Token, true, isSeal, Program.configEntity.LineUseScope);
            if (retPackageListEntity.code == "200")
            {
                if (retPackageListEntity.data.Count == 0)
                {
                    FormHelper.ShowWarning("未获取到对应的产品包，请联系客服QQ：4000000000！", "产品包获取");
                    this.Close();//不能继续办理
                }
                else
                {
                    string by = "0";
                    if (retCertEntity.data.Subject.Contains(Program.configEntity.CAOU))
                    {
                        by = SyreRen.Common.DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(retCertEntity.data.NotAfterSystemTime), "M").ToString();
                    }
                    PackageListStr = JsonConvert.SerializeObject(retPackageListEntity.data);
                    this.orderEntity.freemonth = by;
                    this.webBrowser1.Document.InvokeScript("getPackageList", new object[] { stepEntity.trafficType, by });
                    this.webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                }
            }
            else
            {
                FormHelper.ShowWarning(retPackageListEntity.msg, "产品包获取");
                this.Close();//不能继续办理
            }
        }
        public void CloseForm()
        {
            this.Close();
        }
        private void DeferForm_Shown(object sender, EventArgs e)
        {

        }
        public void InstallFileList()
        {
            List<string> lisCodes = JsonConvert.DeserializeObject<List<string>>(LisCodes);
            foreach (string item in lisCodes)
            {
                InstallFile(item);
            }
        }
        public void InstallFile(string id)
        {
            ZhushouNewPlugEntity entity = retNewPlugEntity.data.Where(u => u.test == id).FirstOrDefault();
            string ext = entity.downurl.Substring(entity.downurl.LastIndexOf("."));
            string file = tmpDir + entity.id + "(" + entity.version + ")" + ext;
            if (File.Exists(file) && Expand.CheckFileHash(file, entity.fileHash))
            {
                SyreRen.Common.ProcessHelper.SilentInstall(file, entity.command, true, false);
                this.webBrowser1.Document.InvokeScript("showNormalInfo", new object[] { id });
            }
            else
            {
                DownFile("", entity.id);
            }
        }
        public void DownFile(string url, string id)
        {
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }

            ZhushouNewPlugEntity zhushouNewPlugEntity = retNewPlugEntity.data.Where(u => u.id == id).FirstOrDefault();
            url = zhushouNewPlugEntity.downurl;
            string ext = url.Substring(url.LastIndexOf("."));

            string tmpfile = tmpDir + zhushouNewPlugEntity.id + "(" + zhushouNewPlugEntity.version + ").tmp" + ext;
            string savefile = tmpDir + zhushouNewPlugEntity.id + "(" + zhushouNewPlugEntity.version + ")" + ext;
            System.Net.WebClient webClient = new System.Net.WebClient();
            webClient.DownloadProgressChanged += (object sender, System.Net.DownloadProgressChangedEventArgs e) =>
            {
            };
            webClient.DownloadFileCompleted += (object sender, System.ComponentModel.AsyncCompletedEventArgs e) =>
            {
                if (Expand.CheckFileHash(tmpfile, zhushouNewPlugEntity.fileHash))
                {
                    File.Copy(tmpfile, savefile, true);
                    File.Delete(tmpfile);
                    InstallFile(zhushouNewPlugEntity.test);
                }
                else
                {
                    File.Delete(tmpfile);
                    FormHelper.ShowWarning("驱动下载失败！", "驱动下载");
                }
            };
            webClient.DownloadFileAsync(new Uri(url), tmpfile);
        }
        public void SaveCp(string str, string cusname2, string cusname3)
        {
            OrderEntity entity = JsonConvert.DeserializeObject<OrderEntity>(str);
            if (string.IsNullOrEmpty(entity.packageid))
            {
                FormHelper.ShowWarning("请选择要办理的产品！！", "办理产品");
                return;
            }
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
            if (stepEntity.trafficType == "51")
            {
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
                this.orderEntity.cusname = cusname2;
            }
            this.orderEntity.packageid = entity.packageid.Split('@')[0];
            this.orderEntity.num = entity.num;
            this.orderEntity.jine = entity.jine;
            this.orderEntity.year = entity.packageid.Split('@')[1];
            if (decimal.Parse(orderEntity.jine) > 0)
            {
                this.webBrowser1.Document.InvokeScript("getFpInfo", new object[] { orderEntity.custype });
                this.webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
            }
            else
            {
                this.orderEntity.sendLx = entity.sendLx;
                this.orderEntity.sendTel = entity.sendTel;
                this.orderEntity.sendName = entity.sendName;
                if (this.orderEntity.sendLx == "1")
                {
                    this.orderEntity.sendAddres = entity.sendAddres;
                }
                this.orderEntity.ordertype = stepEntity.trafficType;
                this.orderEntity.orderCom = stepEntity.orderSource;
                this.orderEntity.payType = "01";
                this.orderEntity.itemid = retItemEntity.data.id;
                this.orderEntity.oldkeylength = "2048";
                this.orderEntity.ishs = "2";//判断是否发票 1发票 2 不发票
                if (stepEntity.cusType == "02")
                {
                    this.orderEntity.rylx = "99_53";
                }
                else
                {
                    this.orderEntity.rylx = "1_22";
                }
                this.orderEntity.itemExt = retItemEntity.data.ext;
                this.orderEntity.oldcspname = "";
                this.orderEntity.status = "4";
                BackWorkHelper.Run(AddOrder, () =>
                {
                    if (!string.IsNullOrEmpty(msg_errorName))
                    {
                        FormHelper.ShowWarning(msg_errorName);
                        return;
                    }
                    string kf = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                    this.webBrowser1.Document.InvokeScript("showKfInfo", new object[] { kf });
                }, (ex) =>
                {
                    FormHelper.ShowWarning(ex.Message, "生成订单");
                });
            }
        }
        public void SaveFp(string str)
        {
            OrderEntity entity = JsonConvert.DeserializeObject<OrderEntity>(str);
            entity.sendName = this.orderEntity.jbrName;
            entity.sendTel = this.orderEntity.jbrTelphone;
            if (!Expand.CheckFp(entity))
            {
                this.webBrowser1.Document.InvokeScript("showdiv", new object[] { "divTj" });
                return;
            }
            if (!Expand.CheckSend(entity))
            {
                this.webBrowser1.Document.InvokeScript("showdiv", new object[] { "divTj" });
                return;
            }
            orderEntity.needfp = entity.needfp;
            orderEntity.gmfMc = entity.gmfMc;
            orderEntity.gmfNssbh = entity.gmfNssbh;
            orderEntity.gmfDz = entity.gmfDz;
            orderEntity.gmfDh = entity.gmfDh;
            orderEntity.gmfYh = entity.gmfYh;
            orderEntity.gmfZh = entity.gmfZh;
            orderEntity.gmfDzyx = entity.gmfDzyx;

            this.orderEntity.sendLx = entity.sendLx;
            this.orderEntity.sendTel = entity.sendTel;
            this.orderEntity.sendName = entity.sendName;
            if (this.orderEntity.sendLx == "1")
            {
                this.orderEntity.sendAddres = entity.sendAddres;
            }
            this.orderEntity.ordertype = stepEntity.trafficType;
            this.orderEntity.orderCom = stepEntity.orderSource;
            this.orderEntity.payType = "01";
            this.orderEntity.itemid = retItemEntity.data.id;
            this.orderEntity.oldkeylength = "2048";
            this.orderEntity.ishs = "1";
            if (stepEntity.cusType == "02")
            {
                this.orderEntity.rylx = "99_53";
            }
            else
            {
                this.orderEntity.rylx = "1_22";
            }
            this.orderEntity.itemExt = retItemEntity.data.ext;
            this.orderEntity.oldcspname = "";
            this.orderEntity.status = "3";
            this.webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
        }
        public void CreateOrder(string paytype)
        {
            orderEntity.payType = paytype;
            if (!retPaymentAccountListEntity.data.Any(u => (u.accountType == "09") == (paytype == "09")))
            {
                webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning("支付配置错误！", "支付配置");
                return;
            }
            if (paytype == "09")
            {
                if (!htFile.ContainsKey("31"))
                {
                    this.webBrowser1.Document.InvokeScript("closeLayer");
                    FormHelper.ShowWarning("请上传转账凭证！", "转账凭证");
                    return;
                }
            }

            BackWorkHelper.Run(AddOrder, () =>
            {
                this.webBrowser1.Document.InvokeScript("closeLayer");
                if (!string.IsNullOrEmpty(msg_errorName))
                {
                    FormHelper.ShowWarning(msg_errorName);
                    return;
                }
                if (paytype == "01")
                {
                    string accountid = retPaymentAccountListEntity.data.Where(u => u.accountType != "09").FirstOrDefault().id;
                    string qrCodePath = Expand.CreateBarNew(accountid, orderEntity.orderid, Program.configEntity.AppType);
                    if (!string.IsNullOrEmpty(qrCodePath))
                    {
                        webBrowser1.Document.InvokeScript("showQrCode", new object[] { qrCodePath });
                        webBrowser1.Document.InvokeScript("activeStep", new object[] { 1 });
                    }
                }
                else
                {
                    string accountid = retPaymentAccountListEntity.data.Where(u => u.accountType == "09").FirstOrDefault().id;
                    //对公转账
                    ElvaRio.OrderApi.CreateBarNew(accountid, orderEntity.orderid, Program.configEntity.AppType, Program.configEntity.Access_Token);
                    webBrowser1.Document.InvokeScript("hideStep", new object[] { 11 });
                    webBrowser1.Document.InvokeScript("showStep", new object[] { 9 });
                    string kf = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                    webBrowser1.Document.InvokeScript("showkf", new object[] { kf });
                }

            }, (ex) =>
            {
                this.webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "生成订单");
            });
        }
        private void AddOrder()
        {
            lisOrderFiles = Expand.GetOrderFile(userEntity, htFile, retSealEntity, null, out msg_errorName);
            if (!string.IsNullOrEmpty(msg_errorName))
            {
                return;
            }
            orderEntity.orderFiles = lisOrderFiles;
            orderEntity.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Expand.EditUser(userEntity, orderEntity);

            retOrderEntity = ElvaRio.OrderApi.AddOrder(orderEntity, Program.configEntity.Access_Token);
            if (retOrderEntity.code != "200")
            {
                msg_errorName = "生成订单失败！-生成订单";
                return;
            }
            orderEntity = retOrderEntity.data;
        }
        public void IsPay()
        {
            try
            {
                RetEntity<object> retPayEntity = ElvaRio.OrderApi.IsPay(orderEntity.orderid, Program.configEntity.Access_Token);
                if (retPayEntity.code == "200")
                {
                    if (retPayEntity.data.ToString() == "4")
                    {
                        string kf = Program.configEntity.FileUrl + retItemEntity.data.xwUrl;
                        this.webBrowser1.Document.InvokeScript("payBack", new object[] { kf });
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retPayEntity.msg, "支付");
                    this.webBrowser1.Document.InvokeScript("clearDingshi");
                    return;
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "支付");
                this.webBrowser1.Document.InvokeScript("clearDingshi");
                return;
            }
        }

        public void ReQrCode()
        {
            string qrCodePath = Expand.CreateBar(this.orderEntity.orderid, this.retItemEntity.data.payType);
            if (!string.IsNullOrEmpty(qrCodePath))
            {
                this.webBrowser1.Document.InvokeScript("showQrCode", new object[] { qrCodePath });
            }
        }
        private void ApplyCert()
        {
            BackWorkHelper.Run(() =>
            {
                ElvaRio.OrderApi.UpdateOrderStatus(orderEntity.orderid, Program.configEntity.Access_Token);

                retProductListEntity = ElvaRio.ProductApi.GetProductListByPackageId(retOrderEntity.data.packageid, Program.configEntity.Access_Token);
                if (retProductListEntity.code != "200")
                {
                    return;
                }
                productCFCAEntity = retProductListEntity.data.Where(u => u.type == "01").FirstOrDefault();
                productXSEntity = retProductListEntity.data.Where(u => u.type == "02").FirstOrDefault();
                CryptoAgentHelper cryptoAgentHelper = new CryptoAgentHelper();
                cryptoAgentHelper.cspName = Program.configEntity.lisCsp[0];//证书key服务名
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
                if (retCsrEntity.code != "200")
                {
                    return;
                }
                CFCAEntity cFCAEntity = new CFCAEntity();
                cFCAEntity.ApplyName = CFCAApplyName;
                cFCAEntity.KeyLength = cryptoAgentHelper.keyLength;
                cFCAEntity.Csr = retCsrEntity.data;
                if (CFCAApplyName == "ApplyAndDownload")
                {
                    int month = int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth);
                    if (orderEntity.oldcspname == "1")
                    {
                        if (DateTime.Now > DateTime.Parse(orderEntity.olddate))
                        {
                            cFCAEntity.NotAfter = DateTime.Now.AddMonths(month).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            cFCAEntity.NotAfter = DateTime.Parse(orderEntity.olddate).AddMonths(month).ToString("yyyy-MM-dd");
                        }
                    }
                    else
                    {
                        cFCAEntity.Period = month;
                    }
                    cFCAEntity.TemplateId = productCFCAEntity.remark;
                    cFCAEntity.SubscriberName = orderEntity.cusname;
                    cFCAEntity.IdentificationType = orderEntity.cuszjlx.Split('_')[1];
                    cFCAEntity.IdentificationNo = orderEntity.cuszjhm;
                    cFCAEntity.Email = orderEntity.jbrEmail;
                    cFCAEntity.ExtensionInfo = orderEntity.itemExt.Replace("@yhlx", orderEntity.rylx.Split('_')[0]);
                }
                else if (CFCAApplyName == "RenewAndDownload")
                {
                    cFCAEntity.SerialNo = serialNo;
                }
                string ywid = Guid.NewGuid().ToString().Replace("-", "");
                retApplyCertEntity = ElvaRio.CFCAApi.DownloadCert(cFCAEntity, orderEntity.orderid, productCFCAEntity.id, ywid, Program.configEntity.Access_Token);
                if (retApplyCertEntity.code != "200")
                {
                    return;
                }
                serialNo = retApplyCertEntity.data.SerialNo;
                retInstallCertEntity = cryptoAgentHelper.InstallCert(retApplyCertEntity.data);

                YwEntity ywEntity = new YwEntity();
                ywEntity.ywid = ywid;
                ywEntity.orderId = orderEntity.orderid;
                ywEntity.ywType = "01";
                ywEntity.keyno = orderEntity.oldkeyno;
                ywEntity.ywlx = orderEntity.ordertype;
                if (retInstallCertEntity.code == "200")
                {
                    ywEntity.status = "1";
                }
                else
                {
                    ywEntity.status = "8";
                    ywEntity.bz = retInstallCertEntity.msg;
                }
                retObjCertEntity = ElvaRio.YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                if (retInstallCertEntity.code == "200" && retObjCertEntity.code == "200")
                {
                    KeyContainersHelper.DelOldContainer2(Program.configEntity.lisCert, cryptoAgentHelper.cspName);
                    if (productXSEntity == null)
                    {
                        orderEntity.ybsl = "1";
                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                        retObjCertEntity = ElvaRio.OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                    }
                    else
                    {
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
            }, () =>
            {
                if (retCsrEntity.code != "200")
                {
                    FormHelper.ShowWarning(retCsrEntity.msg, "p10生成");
                    this.Close();
                    return;
                }
                if (retApplyCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retApplyCertEntity.msg, "证书申请");
                    this.Close();
                    return;
                }
                if (retInstallCertEntity.code != "200")
                {
                    FormHelper.ShowWarning(retInstallCertEntity.msg, "证书写入");
                    CFCAApplyName = "RenewAndDownload";
                    this.Close();
                    return;
                }
                CFCAApplyName = "ApplyAndDownload";
                if (retObjCertEntity.code != "200")
                {
                    FormHelper.ShowWarning("证书业务更新状态失败：" + retObjCertEntity.msg, "证书业务更新");
                    this.Close();
                    return;
                }
                if (productXSEntity == null)
                {
                    this.webBrowser1.Document.InvokeScript("showSuccess");
                }
                else
                {
                    if (retObjEntity.code != "200")
                    {
                        FormHelper.ShowWarning("签章延期失败：" + retObjEntity.msg, "签章延期");
                        this.Close();
                        return;
                    }
                    this.webBrowser1.Document.InvokeScript("showSuccess");
                }
            }, (ex) =>
            {
                FormHelper.ShowWarning(ex.Message, "延期");
                this.Close();
            });
        }
        public void DeferCert()
        {
            ApplyCert();
        }
        RetEntity<XsSealEntity> GetSealModel()
        {
            RetEntity<XsSealEntity> retEntity = new RetEntity<XsSealEntity>();
            try
            {
                #region 获取印章申请model
                model = new XsSealEntity();
                RetEntity<IList<PackageFpEntity>> retFpEntity = new RetEntity<IList<PackageFpEntity>>();
                retFpEntity = ElvaRio.PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
                if (retFpEntity.code == "200" && retFpEntity.data != null && retFpEntity.data.Count > 0)
                {
                    model.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    model.ywlx = "3402";//////////////////////////3401申请 3402延期
                    model.needfp = orderEntity.needfp;
                    model.email = orderEntity.jbrEmail;
                    model.remark = "在线年检";///////////////////////////在线接口新办  在线年检
                    model.paytype = "43";
                    model.projectname = productXSEntity.name.Split('-')[1];////普通对公 普通数字证 对公 数字证 个人 数字证 省通用  省通知
                    model.customername = orderEntity.cusname.Trim();
                    model.ownedEnterprises = "1";
                    model.receivables = retFpEntity.data[0].money;
                    model.paperNum1 = orderEntity.cuszjhm;
                    model.customerType = orderEntity.custype.Substring(1, 1);
                    model.contactor = orderEntity.jbrName;
                    model.contactorNum = orderEntity.jbrTelphone;
                    model.paperType1 = orderEntity.cuszjlx.Split('_')[0];
                    model.validtime = (int.Parse(orderEntity.year) * 12).ToString();
                    string sealinfo = "";
                    if (XsApplyName == "Apply")
                    {
                        model.validtime = (SyreRen.Common.DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(orderEntity.oldsealdate), "M") + int.Parse(orderEntity.year) * 12).ToString();
                        model.ywlx = "3401";
                        model.remark = "在线接口新办";
                        DataTable dt = retSealEntity.data.sealinfo;
                        foreach (DataRow dr in dt.Rows)
                        {
                            string str = dr["sealname"].ToString();
                            sealinfo += str + "," + dr["sealdata"].ToString() + "|";
                        }
                    }
                    model.sealdata = sealinfo.Trim('|');
                    model.intime = DateTime.Now;
                    retEntity.code = "200";
                    retEntity.data = model;
                }
                else
                {
                    retEntity.msg = "获取价格失败！";
                    return retEntity;
                }
                #endregion
            }
            catch (Exception ex)
            {
                retEntity.msg = "获取签章数据：" + ex.Message;
            }
            return retEntity; ;
        }
        private void ApplyXsSeal()
        {
            XsApplyName = "Apply";
            RetEntity<XsSealEntity> sealEntity = GetSealModel();
            model.projectname = productXSEntity.name.Split('-')[1];
            model.typesOfPersonnel = orderEntity.rylx.Split('_')[1];
            if (sealEntity.code == "200")
            {
                retObjEntity = SealApplyHelper.Apply(sealEntity.data);
                if (retObjEntity.code == "200")
                {
                    string str = Base64Helper.DecodeBase64("gbk", retObjEntity.data.ToString());
                    string businessid = XmlHelper.GetXmlNodeText(str, "business/businessid");
                    model.businessid = businessid;
                    model.keysn = XmlHelper.GetXmlNodeText(str, "business/keysn");
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = sealEntity.data.ywid;
                    ywEntity.xsXml = retObjEntity.data.ToString();
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = "02";
                    ywEntity.keyno = model.keysn;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "01";
                    retObjEntity = ElvaRio.YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        retObjEntity = SealApplyHelper.Write(ywEntity.xsXml);
                        ywEntity.xsXml = "";
                        if (retObjEntity.code == "200")
                        {
                            ywEntity.status = "1";

                            if (decimal.Parse(sealEntity.data.receivables) > 0)
                            {
                                YwFpEntity ywFpEntity = new YwFpEntity();
                                ywFpEntity.businessid = businessid;
                                ywFpEntity.orderid = orderEntity.orderid;
                                ywFpEntity.ywId = ywEntity.ywid;
                                ywFpEntity.itemId = orderEntity.itemid;
                                ywFpEntity.productPackageId = orderEntity.packageid;
                                ywFpEntity.productPackagePriceId = productXSEntity.id;
                                if (orderEntity.needfp == "1")
                                {
                                    ywFpEntity.gmfNssbh = orderEntity.gmfNssbh;
                                    ywFpEntity.gmfMc = orderEntity.gmfMc;
                                    ywFpEntity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                    ywFpEntity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                    ywFpEntity.gmfDzyx = orderEntity.gmfDzyx;
                                }
                                else
                                {
                                    ywFpEntity.gmfNssbh = orderEntity.cuszjhm;
                                    ywFpEntity.gmfMc = orderEntity.cusname;
                                    ywFpEntity.gmfDzdh = "";
                                    ywFpEntity.gmfYhzh = "";
                                    ywFpEntity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                                }
                                ywFpEntity.fpstate = "0";
                                ywFpEntity.ywstate = "4";
                                ywFpEntity.needfp = orderEntity.needfp;
                                ywFpEntity.fpType = "01";
                                ywFpEntity.jshj = sealEntity.data.receivables;
                                ywFpEntity.fpqqlsh = "XS" + ywEntity.ywid;
                                ywFpEntity.result = businessid;
                                SealApplyHelper.InvoiceFp(ref ywFpEntity);
                                ywEntity.fpinfo = ywFpEntity;
                            }

                            retObjEntity = ElvaRio.YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                orderEntity.ybsl = "1";
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjEntity = ElvaRio.OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                        }
                    }
                }
            }
            else
            {
                retObjEntity.code = sealEntity.code;
                retObjEntity.msg = sealEntity.msg;
            }
        }
        private void DeferXsSeal()
        {
            RetEntity<XsSealEntity> sealEntity = GetSealModel();
            if (sealEntity.code == "200")
            {
                retObjEntity = SealDeferHelper.Defer(sealEntity.data);
                if (retObjEntity.code == "200")
                {
                    string str = Base64Helper.DecodeBase64("gbk", retObjEntity.data.ToString());
                    string businessid = XmlHelper.GetXmlNodeText(str, "business/businessid");
                    model.businessid = businessid;
                    model.keysn = XmlHelper.GetXmlNodeText(str, "business/keysn");
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = sealEntity.data.ywid;
                    ywEntity.xsXml = retObjEntity.data.ToString();
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = "02";
                    ywEntity.keyno = model.keysn;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "03";
                    retObjEntity = ElvaRio.YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (retObjEntity.code == "200")
                    {
                        retObjEntity = SealDeferHelper.Write(businessid);
                        ywEntity.xsXml = "";
                        if (retObjEntity.code == "200")
                        {
                            ywEntity.status = "1";
                            this.XsApplyName = "Defer";

                            YwFpEntity ywFpEntity = new YwFpEntity();
                            ywFpEntity.businessid = businessid;
                            ywFpEntity.orderid = orderEntity.orderid;
                            ywFpEntity.ywId = ywEntity.ywid;
                            ywFpEntity.itemId = orderEntity.itemid;
                            ywFpEntity.productPackageId = orderEntity.packageid;
                            ywFpEntity.productPackagePriceId = productXSEntity.id;
                            if (orderEntity.needfp == "1")
                            {
                                ywFpEntity.gmfNssbh = orderEntity.gmfNssbh;
                                ywFpEntity.gmfMc = orderEntity.gmfMc;
                                ywFpEntity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                ywFpEntity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                ywFpEntity.gmfDzyx = orderEntity.gmfDzyx;
                            }
                            else
                            {
                                ywFpEntity.gmfNssbh = orderEntity.cuszjhm;
                                ywFpEntity.gmfMc = orderEntity.cusname;
                                ywFpEntity.gmfDzdh = "";
                                ywFpEntity.gmfYhzh = "";
                                ywFpEntity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                            }
                            ywFpEntity.fpstate = "0";
                            ywFpEntity.ywstate = "4";
                            ywFpEntity.needfp = orderEntity.needfp;
                            ywFpEntity.fpType = "01";
                            ywFpEntity.jshj = sealEntity.data.receivables;
                            ywFpEntity.fpqqlsh = "XS" + ywEntity.ywid;
                            ywFpEntity.result = businessid;
                            SealDeferHelper.InvoiceFp(ref ywFpEntity);
                            ywEntity.fpinfo = ywFpEntity;
                            retObjEntity = ElvaRio.YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                            if (retObjEntity.code == "200")
                            {
                                orderEntity.ybsl = "1";
                                orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                retObjEntity = ElvaRio.OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                            }
                        }
                    }
                }
            }
            else
            {
                retObjEntity.code = sealEntity.code;
                retObjEntity.msg = sealEntity.msg;
            }
        }
        public void OpenUrl(string url)
        {
            SyreRen.Common.BrowserHelper.OpenDefaultBrowserUrl(url);
        }

        public void DownSqd()
        {
            try
            {
                string fileName = orderEntity.custype == "01" ? "业务申请单(单位).docx" : "业务申请单(个人).docx";
                SaveFileDialog save = new SaveFileDialog();
                save.FileName = fileName;//加上扩展名，下载识别文件类型
                save.Filter = "doc|*.*";
                save.ShowDialog();
                string path = save.FileName;
                string sourcePath = Application.StartupPath + "\\doc\\" + fileName;
                File.Copy(sourcePath, path, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void BgSqForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        public void GetTransferPay()
        {
            BackWorkHelper.Run(() =>
            {
                retTransferPayEntity = ElvaRio.PaymentAccountApi.GetTransferPayInfo(retPaymentAccountListEntity.data, Program.configEntity.Access_Token);
            }, () =>
            {
                this.webBrowser1.Document.InvokeScript("closeLayer");
                if (retTransferPayEntity.code == "200")
                {
                    if (!string.IsNullOrEmpty(msg_errorName))
                    {
                        FormHelper.ShowWarning(msg_errorName);
                        return;
                    }
                    this.webBrowser1.Document.InvokeScript("showTransfer", new string[] { JsonConvert.SerializeObject(retTransferPayEntity.data) });
                }
                else
                {
                    FormHelper.ShowWarning(retTransferPayEntity.msg, "对公信息");
                }
            }, (ex) =>
            {
                this.webBrowser1.Document.InvokeScript("closeLayer");
                FormHelper.ShowWarning(ex.Message, "对公信息");
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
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
            // 
            // HSForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "HSForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BgSqForm_FormClosing);
            this.Text = "HSForm";
            this.ResumeLayout(false);
        }
    }
}
