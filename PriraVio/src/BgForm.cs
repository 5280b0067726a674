/*
 * A WinForms form that hosts an HTML page in a WebBrowser and carries out a change on an existing
 * order's CA certificate and electronic seal. The constructor calls GetOrderDetail, which loads
 * the order, its business records, its product list and the newest business in the background. It
 * then checks that the signing certificate in the key belongs to the order, and only after that
 * loads h5/jlbl.html with this form as the script object. The page calls BanLi to either accept
 * the order or send it back. Accepting runs ModifyCert and then BlSeal in that order, or only
 * BlSeal when the package has no CA product; each step stores its results in fields that its
 * completion delegate reads afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PriraVio.Ywbl
{
    /// <summary>
    /// ComVisible is needed because SetDetail hands this form to the WebBrowser as
    /// ObjectForScripting, so page script can call public members such as BanLi, BlSeal, OpenUrl
    /// and CloseForm and read AppTitle, FileUrl, OrderStr and IsShow.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class BgForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Starts as true, and SetDetail sets it to false when the package has no seal product; it
        /// is public so the page can read it.
        /// </summary>
        public bool IsShow { set; get; } = true;
        //是否变更证书
        public bool IsBgCert { set; get; } = false;
        //订单单号
        string orderid;
        //订单实体
        MitaVo.OrderEntity orderEntity;
        //CA产品实体
        MitaVo.ProductEntity productCFCAEntity;
        //签章产品实体
        MitaVo.ProductEntity productXSEntity;

        /// <summary>
        /// The result holders below are filled by the background delegate of GetOrderDetail and
        /// read by its completion delegate; they start as empty objects so reading code never hits
        /// a null reference when an earlier call was skipped.
        /// </summary>
        MitaVo.RetEntity<MitaVo.OrderEntity> retOrderEntity = new MitaVo.RetEntity<MitaVo.OrderEntity>();
        MitaVo.RetEntity<System.Collections.Generic.IList<MitaVo.ProductEntity>> retProductListEntity = new MitaVo.RetEntity<System.Collections.Generic.IList<MitaVo.ProductEntity>>();
        MitaVo.RetEntity<MitaVo.YwEntity> retNewestYwEntity = new MitaVo.RetEntity<MitaVo.YwEntity>();
        MitaVo.RetEntity<System.Collections.Generic.List<MitaVo.YwEntity>> retYwListEntity = new MitaVo.RetEntity<List<MitaVo.YwEntity>>();


        /// <summary>
        /// Holds the content of the key's signing certificate, set only after it has been matched
        /// to the order.
        /// </summary>
        string sCert = "";
        //证书申请类型
        string CFCAApplyName = "ModifyAndDownload";
        //续费证书唯一编号
        string serialNo = "";

        /// <summary>
        /// Set back to "Modify" after a successful seal write in ModifySeal; BlSeal chooses its
        /// mode on a separate SealExpand instance instead.
        /// </summary>
        string XsApplyName = "Modify";
        /// <summary>
        /// Filled through the ref argument of KingGridRegister.VerifyRegistered in ModifyKGSeal.
        /// </summary>
        string KGType = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_orderid">订单号</param>
        public BgForm(string _orderid)
        {
            // Must run first, because the following lines use labels and panels that it creates.
            InitializeComponent();

            orderid = _orderid;
            // Clears the design-time captions so that the seal-data strings, which are built from
            // these labels' Text, only contain text written in later by the picture loaders.
            labSeal101.Text = labSeal102.Text = labSeal103.Text = "";
            // panel1 holds the browser and panel2 holds the seal pictures; both fill the form, so
            // bringing panel1 forward keeps panel2 out of sight.
            panel1.BringToFront();

            // Loading starts here, and the page is only shown once the order checks pass; every
            // failure path in GetOrderDetail closes the form instead.
            GetOrderDetail();

            this.ShowInTaskbar = true;
            this.Text = "变更";
        }
        /// <summary>
        /// Public so page script can close the form.
        /// </summary>
        public void CloseForm()
        {
            this.Close();
        }
        /// <summary>
        /// Concatenates the two configured strings with no separator between them.
        /// </summary>
        public string AppTitle
        {
            get
            {
                return Program.configEntity.APP_TITLE + Program.configEntity.APP_NAME;
            }
        }
        public string FileUrl
        {
            get
            {
                return Program.configEntity.FileUrl;
            }
        }
        /// <summary>
        /// Set by SetDetail to the JSON of the order before the page URL is assigned, so the page
        /// can read it as soon as it loads.
        /// </summary>
        public string OrderStr { set; get; }
        /// <summary>
        /// 获取订单详情
        /// </summary>
        public void GetOrderDetail()
        {
            // The first delegate makes the remote calls and stores their results in fields. The
            // second delegate reads those fields, shows a warning and closes the form on any
            // failure. The third delegate handles an exception by warning and closing.
            SyreRen.Form.BackWorkHelper.Run(() =>
            {
                //订单详情获取
                this.retOrderEntity = ElvaRio.OrderApi.GetOrderDetail(orderid, Program.configEntity.Access_Token);
                // The other three calls need the order's id and package id, so they run only when
                // the order call succeeded; otherwise they keep their empty initial values.
                if (this.retOrderEntity.code == "200")
                {
                    this.orderEntity = this.retOrderEntity.data;

                    //获取订单业务
                    var ywEntity = new MitaVo.YwEntity();
                    ywEntity.orderId = this.orderEntity.orderid;
                    // The query entity carries only the order id.
                    this.retYwListEntity = ElvaRio.OrderApi.GetYwList(ywEntity, Program.configEntity.Access_Token);

                    //获取订单产品列表
                    this.retProductListEntity = ElvaRio.ProductApi.GetProductListByPackageId(this.retOrderEntity.data.packageid, Program.configEntity.Access_Token);

                    //获取订单最新业务详情
                    this.retNewestYwEntity = ElvaRio.YwApi.GetNewestYw(this.orderEntity.orderid, Program.configEntity.Access_Token);
                }
            }, () =>
            {
                // The order data is assigned again here, so this completion step does not depend
                // on what the background step managed to do.
                if (this.retOrderEntity.code == "200")
                {
                    this.orderEntity = this.retOrderEntity.data;

                    // Only code "500" counts as a failure for these two results; any other code
                    // lets the flow continue.
                    if (this.retNewestYwEntity.code == "500")
                    {
                        SyreRen.Form.FormHelper.ShowWarning(this.retNewestYwEntity.msg, "订单最新业务详情获取");
                        this.Close();
                    }
                    else if (this.retYwListEntity.code == "500")
                    {
                        SyreRen.Form.FormHelper.ShowWarning(this.retYwListEntity.msg, "订单业务获取");
                        this.Close();
                    }
                    else
                    {
                        // Takes the first certificate in the configured key list whose UserAge
                        // equals "签名"; the form closes when there is none.
                        var model_cert = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();
                        if (model_cert == null)
                        {
                            SyreRen.Form.FormHelper.ShowWarning("未获取到CA锁证书！", "证书获取");
                            this.Close();
                        }
                        else
                        {
                            // The certificate passes if its serial equals the order's oldcetno, or
                            // if any business record has that serial. For example, with oldcetno
                            // "A", key serial "B" and one record with serialno "B", the check
                            // passes; with no such record, the form closes.
                            if (this.orderEntity.oldcetno != model_cert.SerialNumber && this.retYwListEntity.data.Where(u => u.serialno == model_cert.SerialNumber).Count() == 0)
                            {
                                SyreRen.Form.FormHelper.ShowWarning("CA锁内证书和业务证书不匹配！", "证书获取");
                                this.Close();
                            }
                            else
                            {
                                this.sCert = model_cert.Content;
                                //续费证书唯一编号
                                this.serialNo = this.orderEntity.oldcetno;

                                // oldkeylength must be numeric text, because int.Parse throws
                                // otherwise. A value of 1024 switches ModifyCert from the modify
                                // path to the ApplyAndDownload path.
                                if (int.Parse(this.orderEntity.oldkeylength) == 1024)
                                {
                                    //是否是1024续费
                                    this.CFCAApplyName = "ApplyAndDownload";
                                }

                                //订单产品列表获取
                                if (this.retProductListEntity.code == "200")
                                {
                                    // BanLi and SetDetail branch on whether these two entries are
                                    // null, which decides whether the certificate step, the seal
                                    // step, or both will run.
                                    this.productCFCAEntity = ElvaRio.ProductApi.GetCAProduct(this.retProductListEntity);
                                    this.productXSEntity = ElvaRio.ProductApi.GetSealProduct(this.retProductListEntity);

                                    // SetDetail runs here on the completion side, because it
                                    // touches controls.
                                    this.SetDetail();
                                }
                                else
                                {
                                    SyreRen.Form.FormHelper.ShowWarning(this.retProductListEntity.msg, "订单产品列表获取失败");
                                    this.Close();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The order request itself failed, so nothing else can be shown.
                    SyreRen.Form.FormHelper.ShowWarning(this.retOrderEntity.msg, "订单详情获取");
                    this.Close();
                }
            }, (ex) =>
            {
                // Any exception thrown while loading ends the form.
                SyreRen.Form.FormHelper.ShowWarning(ex.Message, "订单详情获取");
                this.Close();
            });
        }
        /// <summary>
        /// 设置界面详情
        /// </summary>
        private void SetDetail()
        {
            // Customer type "01" fills three picture and label slots from file types "11", "12"
            // and "13". Any other type fills two slots from "14" and "18", and leaves labSeal103
            // empty so it drops out of the seal data.
            if (this.productXSEntity != null)
            {
                if (this.orderEntity.custype == "01")
                {
                    SyreRen.Form.PicHelper.LoadLabImg(picSeal101, labSeal101, this.orderEntity.orderFiles, "11", Program.configEntity.FileUrl);
                    SyreRen.Form.PicHelper.LoadLabImg(picSeal102, labSeal102, this.orderEntity.orderFiles, "12", Program.configEntity.FileUrl);
                    SyreRen.Form.PicHelper.LoadLabImg(picSeal103, labSeal103, this.orderEntity.orderFiles, "13", Program.configEntity.FileUrl);
                }
                else
                {
                    SyreRen.Form.PicHelper.LoadLabImg(picSeal101, labSeal101, this.orderEntity.orderFiles, "14", Program.configEntity.FileUrl);
                    SyreRen.Form.PicHelper.LoadLabImg(picSeal102, labSeal102, this.orderEntity.orderFiles, "18", Program.configEntity.FileUrl);
                }
            }
            else
            {
                IsShow = false;
            }

            //设置格式化后的订单详情
            OrderStr = Newtonsoft.Json.JsonConvert.SerializeObject(this.orderEntity);

            //加载页面
            webBrowser1.Url = new Uri(AppDomain.CurrentDomain.BaseDirectory + "h5/jlbl.html");
            // From here on the page can call back into this form's public members.
            webBrowser1.ObjectForScripting = this;
        }
        /// <summary>
        /// These results are written by ModifyCert's background delegate and checked in order by
        /// its completion delegate.
        /// </summary>
        MitaVo.RetEntity<string> retCsrEntity = new MitaVo.RetEntity<string>();//CSR请求
        MitaVo.RetEntity<MitaVo.CFCAEntity> retApplyCertEntity = new MitaVo.RetEntity<MitaVo.CFCAEntity>();//申请证书
        MitaVo.RetEntity<string> retInstallCertEntity = new MitaVo.RetEntity<string>();//安装证书
        MitaVo.RetEntity<object> retObjCertEntity = new MitaVo.RetEntity<object>();

        /// <summary>
        /// 变更证书请求
        /// </summary>
        private void ModifyCert()
        {
            // The certificate is generated, downloaded and installed in the background. The
            // business record is updated, and when there is no seal product the order is updated
            // too. The completion delegate then reports the first failed step, or moves on to
            // showSuccess or BlSeal.
            SyreRen.Form.BackWorkHelper.Run(() =>
            {
                //CA组件初始化
                SyreRen.CFCA.CryptoAgentHelper cryptoModel = new SyreRen.CFCA.CryptoAgentHelper();
                // Uses the first configured CSP name; the same name is later passed to
                // DelOldContainer2.
                cryptoModel.cspName = Program.configEntity.lisCsp[0];
                // The test ignores case: a product named "X-SM2-Y" gets an SM2 key of 256 bits,
                // while any other name keeps the default algorithm with a length of 2048.
                if (this.productCFCAEntity.name.ToLower().IndexOf("sm2") > -1)
                {
                    cryptoModel.keyAlg = "SM2";
                    cryptoModel.keyLength = 256;
                }
                else
                {
                    cryptoModel.keyLength = 2048;
                }

                //pkcs10生成
                this.retCsrEntity = cryptoModel.PKCS10Requisition();
                if (this.retCsrEntity.code == "200")
                {
                    MitaVo.CFCAEntity certModel = new MitaVo.CFCAEntity();
                    certModel.ApplyName = this.CFCAApplyName;
                    certModel.KeyLength = cryptoModel.keyLength;
                    certModel.Csr = this.retCsrEntity.data;

                    // The modify path reuses the old certificate serial stored from oldcetno in
                    // GetOrderDetail.
                    if (this.CFCAApplyName == "ModifyAndDownload")
                    {
                        certModel.SerialNo = this.serialNo;
                        if (this.orderEntity.itemid == "60")
                        {
                            // For item "60" the subscriber name is built from name and ID number,
                            // e.g. "X" and "123" give "X@123@jssldzztb".
                            certModel.SubscriberName = this.orderEntity.cusname + "@" + this.orderEntity.cuszjhm + "@jssldzztb";
                        }
                        else
                        {
                            certModel.SubscriberName = this.orderEntity.cusname;
                        }

                        certModel.IdentificationNo = this.orderEntity.cuszjhm;
                        // rylx is split on '_' and its first part replaces "@yhlx", e.g. "2_staff"
                        // puts "2" into the template; itemExt and rylx must both be present.
                        certModel.ExtensionInfo = this.orderEntity.itemExt.Replace("@yhlx", this.orderEntity.rylx.Split('_')[0]);
                    }
                    else if (this.CFCAApplyName == "ApplyAndDownload")
                    {
                        // olddate must parse as a date; the new certificate keeps the old expiry,
                        // written as yyyy-MM-dd.
                        certModel.NotAfter = DateTime.Parse(this.orderEntity.olddate).ToString("yyyy-MM-dd");
                        certModel.TemplateId = this.productCFCAEntity.remark;
                        // Only the apply path needs the item's dnExt to build the subscriber name.
                        var itemRet = ElvaRio.ItemApi.GetItemByID(this.orderEntity.itemid, Program.configEntity.Access_Token);
                        if (itemRet.code == "200")
                        {
                            if (!string.IsNullOrEmpty(itemRet.data.dnExt.Trim()))
                            {
                                // dnExt is appended after the customer name with "@zjhm" replaced
                                // by the ID number.
                                certModel.SubscriberName = this.orderEntity.cusname + itemRet.data.dnExt.Replace("@zjhm", this.orderEntity.cuszjhm);
                            }
                            else
                            {
                                // With no dnExt, the format follows the key's current signing
                                // certificate: the "@jssldzztb" form is used only if its Subject
                                // already contains it.
                                var model_cert = Program.configEntity.lisCert.Where(u => u.UserAge == "签名").FirstOrDefault();
                                if (model_cert.Subject.Contains("@jssldzztb"))
                                {
                                    certModel.SubscriberName = this.orderEntity.cusname + "@" + this.orderEntity.cuszjhm + "@jssldzztb";
                                }
                                else
                                {
                                    certModel.SubscriberName = this.orderEntity.cusname;
                                }
                            }
                        }
                        else
                        {
                            // A failed item lookup is copied into retCsrEntity before returning,
                            // so the completion delegate reports it under the p10 step, and
                            // retApplyCertEntity is not updated.
                            retCsrEntity.code = itemRet.code;
                            retCsrEntity.msg = itemRet.msg;
                            return;
                        }
                        // Here the ID type uses the second '_' part of cuszjlx, while GetSealModel
                        // uses the first part.
                        certModel.IdentificationType = this.orderEntity.cuszjlx.Split('_')[1];
                        certModel.IdentificationNo = this.orderEntity.cuszjhm;
                        certModel.Email = this.orderEntity.jbrEmail;
                        certModel.ExtensionInfo = this.orderEntity.itemExt.Replace("@yhlx", this.orderEntity.rylx.Split('_')[0]);
                    }

                    //证书ID生成
                    var certid = System.Guid.NewGuid().ToString().Replace("-", "");
                    //证书下载
                    this.retApplyCertEntity = ElvaRio.CFCAApi.DownloadCert(certModel, this.orderEntity.orderid, this.productCFCAEntity.id, certid, Program.configEntity.Access_Token);
                    // certid is both the download id and the ywid of the business record below,
                    // which links the two.
                    if (this.retApplyCertEntity.code == "200")
                    {
                        // serialNo now holds the new certificate's serial number.
                        this.serialNo = this.retApplyCertEntity.data.SerialNo;

                        //证书写入
                        this.retInstallCertEntity = cryptoModel.InstallCert(this.retApplyCertEntity.data);

                        //业务实体
                        var ywEntity = new MitaVo.YwEntity();
                        // The business record is written with status "1" or "8", depending on
                        // whether the install succeeded.
                        ywEntity.ywid = certid;
                        ywEntity.orderId = this.orderEntity.orderid;
                        ywEntity.ywType = "01";
                        ywEntity.keyno = this.orderEntity.oldkeyno;
                        ywEntity.ywlx = this.orderEntity.ordertype;

                        // If the install fails, the install message is stored in bz on the
                        // business record.
                        if (this.retInstallCertEntity.code == "200")
                        {
                            ywEntity.status = "1";

                            //新线程补证书证书
                            System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
                            {
                                // Runs apart from the form's flow, and its result is not read.
                                ElvaRio.CFCAApi.AddCertCrl(this.retApplyCertEntity.data, Program.configEntity.Access_Token);
                            });
                            // The task is started and not awaited, so the background delegate
                            // continues at once.
                            task.Start();
                        }
                        else
                        {
                            //业务失败原因
                            ywEntity.status = "8";
                            ywEntity.bz = this.retInstallCertEntity.msg;
                        }

                        //修改业务证书信息
                        this.retObjCertEntity = ElvaRio.YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                        // Old key containers are deleted only after both the install and the
                        // business update returned "200".
                        if (this.retInstallCertEntity.code == "200" && this.retObjCertEntity.code == "200")
                        {
                            //删除旧容器
                            SyreRen.USB.KeyContainersHelper.DelOldContainer2(Program.configEntity.lisCert, cryptoModel.cspName);

                            //是否还有签章需要申请
                            if (this.productXSEntity == null)
                            {
                                // ybsl is set to "1" and compared as a string: num "1" gives
                                // status "10", and num "2" gives "7". This overwrites
                                // retObjCertEntity, which the completion delegate then checks.
                                this.orderEntity.ybsl = "1";
                                this.orderEntity.status = this.orderEntity.num == this.orderEntity.ybsl ? "10" : "7";
                                this.retObjCertEntity = ElvaRio.OrderApi.UpdaetOrderYbsl(this.orderEntity, Program.configEntity.Access_Token);
                            }
                        }
                    }
                }
            }, () =>
            {
                // Checks run in the order of the steps. A later result that was never set keeps
                // its empty initial value, so the earliest failure is the one reported.
                if (this.retCsrEntity.code != "200")
                {
                    SyreRen.Form.FormHelper.ShowWarning(this.retCsrEntity.msg, "p10生成");
                    this.Close();
                }
                else if (this.retApplyCertEntity.code != "200")
                {
                    SyreRen.Form.FormHelper.ShowWarning(this.retApplyCertEntity.msg, "证书申请");
                    this.Close();
                }
                else if (this.retInstallCertEntity.code != "200")
                {
                    SyreRen.Form.FormHelper.ShowWarning(this.retInstallCertEntity.msg, "证书写入");
                    //KeySN未注册，保证数据未注销，重新申请
                    this.CFCAApplyName = "RenewAndDownload";
                    this.Close();
                }
                else
                {
                    // After a successful install the mode goes back to "ModifyAndDownload".
                    this.CFCAApplyName = "ModifyAndDownload";
                    if (this.retObjCertEntity.code != "200")
                    {
                        SyreRen.Form.FormHelper.ShowWarning("证书业务更新状态失败：" + this.retObjCertEntity.msg, "证书业务更新");
                        this.Close();
                    }
                    else
                    {
                        if (this.productXSEntity == null)
                        {
                            // Calls the page's showSuccess function; this is reached only when
                            // there is no seal product to handle.
                            webBrowser1.Document.InvokeScript("showSuccess");
                        }
                        else
                        {
                            // Hands over to the seal step, which starts its own background work.
                            this.BlSeal();
                        }
                    }
                }
            }, (ex) =>
            {
                SyreRen.Form.FormHelper.ShowWarning(ex.Message, "变更");
                this.Close();
            });
        }
        /// <summary>
        /// Shared result field that ModifyKGSeal, ModifySeal, BlSeal and Tui write and their
        /// completion code reads.
        /// </summary>
        MitaVo.RetEntity<object> retObjEntity = new MitaVo.RetEntity<object>();
        AlriRo.SealListModel sealList = new AlriRo.SealListModel();
        /// <summary>
        /// Built with an empty path; BlSeal calls TORNEZA_IsExist before reading its dllPath.
        /// </summary>
        AlriRo.SealToolHelper sealToolHelper = new AlriRo.SealToolHelper("");
        /// <summary>
        /// 变更光格盾
        /// </summary>
        private void ModifyKGSeal(string SubjectCN)
        {
            // Resets the shared result on each call. The guard branches below set only msg, so the
            // code stays whatever a fresh RetEntity holds and is not "200".
            this.retObjEntity = new MitaVo.RetEntity<object>();

            //公章SubjectCN获取
            if (string.IsNullOrEmpty(SubjectCN))
            {
                this.retObjEntity.msg = "SubjectCN获取失败！";
                return;
            }
            else
            {
                if (string.IsNullOrEmpty(this.orderEntity.oldkeyno))
                {
                    this.retObjEntity.msg = "锁号获取失败！";
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(this.orderEntity.freemonth))
                    {
                        // An empty freemonth on the order is replaced by "0".
                        this.orderEntity.freemonth = "0";
                    }
                }
            }

            //验证光格盾密钥技术开通情况
            SyreRen.KingGrid.KingGridVerifyParam kGVerifyParam = new SyreRen.KingGrid.KingGridVerifyParam();
            kGVerifyParam.KeySN = this.orderEntity.oldkeyno;
            // The key number comes from oldkeyno, which was checked above.
            var kGVerifyRes = SyreRen.KingGrid.KingGridRegister.VerifyRegistered(kGVerifyParam, ref KGType);
            if (kGVerifyRes.code == "200")
            {
                string kguuid = "";
                // A successful call with result false means the key is not registered, which is
                // reported through msg.
                if (kGVerifyRes.data.result == false)
                {
                    //该锁未在光格盾系统注册
                    this.retObjEntity.msg = "该KEYSN:" + kGVerifyParam.KeySN + "未在系统中注册！";
                    return;
                }
                else
                {
                    kguuid = kGVerifyRes.data.data;
                    //光格盾调用人获取
                    this.retObjEntity = SyreRen.KingGrid.KingGridWebApi.GetCaller();
                    if (this.retObjEntity.code == "200")
                    {
                        SyreRen.KingGrid.KGParamModel<string> callerParam = new SyreRen.KingGrid.KGParamModel<string>()
                        {
                            value = this.retObjEntity.data.ToString()
                        };

                        //光格盾用户信息
                        this.retObjEntity = SyreRen.KingGrid.KingGridWebApi.KGGetKeyInfo(callerParam.value);
                        // The existing ordinary seal is deleted only when the key info reports
                        // result true. If the info call returns "200" with false, retObjEntity
                        // stays at "200" and the seal is still added below.
                        if (this.retObjEntity.code == "200" && ((SyreRen.KingGrid.KGKeyInfoModel)this.retObjEntity.data).result == true)
                        {
                            //删除默认公章
                            this.retObjEntity = SyreRen.KingGrid.KingGridWebApi.KGDelOrdinarySeal(callerParam.value, kGVerifyParam.KeySN);
                        }

                        if (this.retObjEntity.code == "200")
                        {
                            //模式内容
                            string strSealData = "";
                            // Non-empty label texts are joined with '|', e.g. "A", "" and "C"
                            // become "A|C|" and then "A|C" after Trim.
                            if (!string.IsNullOrEmpty(this.labSeal101.Text))
                            {
                                strSealData = strSealData + this.labSeal101.Text + "|";
                            }
                            if (!string.IsNullOrEmpty(this.labSeal102.Text))
                            {
                                strSealData = strSealData + this.labSeal102.Text + "|";
                            }
                            if (!string.IsNullOrEmpty(this.labSeal103.Text))
                            {
                                strSealData = strSealData + this.labSeal103.Text + "|";
                            }
                            strSealData = strSealData.Trim('|');

                            // SubjectCN is passed in by the caller and was checked for empty at
                            // the top of the method.
                            this.retObjEntity = SyreRen.KingGrid.KingGridWebApi.KGAddOrdinarySeal(callerParam.value, strSealData, SubjectCN);

                            if (this.retObjEntity.code == "200")
                            {
                                //业务实体
                                var ywEntity = new MitaVo.YwEntity();
                                ywEntity.ywid = System.Guid.NewGuid().ToString().Replace("-", "");
                                ywEntity.xsXml = "";
                                ywEntity.orderId = this.orderEntity.orderid;
                                ywEntity.ywType = this.productXSEntity.type;
                                ywEntity.keyno = kGVerifyParam.KeySN;
                                ywEntity.productId = this.productXSEntity.id;
                                ywEntity.ywlx = "42";
                                ywEntity.status = "1";

                                //光格盾平台使用
                                MitaVo.KGYwEntity kGYwEntity = new MitaVo.KGYwEntity();

                                // An empty KGYwEntity is attached to the business record.
                                ywEntity.ywkg = kGYwEntity;

                                //修改业务签章信息
                                this.retObjEntity = ElvaRio.YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                                // The order is updated only after the business record has been
                                // added.
                                if (this.retObjEntity.code == "200")
                                {
                                    //修改订单状态
                                    this.orderEntity.ybsl = "1";
                                    // Same rule as in ModifyCert: num "1" gives status "10", and
                                    // any other value gives "7".
                                    this.orderEntity.status = this.orderEntity.num == this.orderEntity.ybsl ? "10" : "7";
                                    this.retObjEntity = ElvaRio.OrderApi.UpdaetOrderYbsl(this.orderEntity, Program.configEntity.Access_Token);

                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The verify failure's message is stored in the shared result.
                this.retObjEntity.msg = kGVerifyRes.msg;
            }
        }
        /// <summary>
        /// 变更签章
        /// </summary>
        private void ModifySeal()
        {
            // GetSealModel must run first, because it replaces model, which the next lines change.
            var sealRet = this.GetSealModel();
            // Takes the second '-' part of the product name, e.g. "A-B-C" gives "B"; a name
            // without '-' throws.
            model.projectname = productXSEntity.name.Split('-')[1];
            model.typesOfPersonnel = this.orderEntity.rylx.Split('_')[1];
            if (sealRet.code == "200")
            {
                if (productXSEntity.name.Split('-')[1] == orderEntity.oldprojectname)
                {
                    this.retObjEntity = SyreRen.BrabeNix.SealApplyHelper.BianGeng(sealRet.data);//变更
                }
                else
                {
                    this.retObjEntity = SyreRen.BrabeNix.SealApplyHelper.Apply(sealRet.data);//申请
                }

                if (this.retObjEntity.code == "200")
                {
                    //解码返回
                    string retStr = SyreRen.EncDec.Base64Helper.DecodeBase64("gbk", this.retObjEntity.data.ToString());
                    //业务ID
                    string businessid = SyreRen.Xml.XmlHelper.GetXmlNodeText(retStr, "business/businessid");

                    // The response is decoded from Base64 as GBK, and the business id and key
                    // serial are read from the business node of the XML.
                    model.businessid = businessid;
                    model.keysn = SyreRen.Xml.XmlHelper.GetXmlNodeText(retStr, "business/keysn");

                    #region 业务
                    //业务实体
                    var ywEntity = new MitaVo.YwEntity();
                    ywEntity.ywid = sealRet.data.ywid;
                    // Keeps the raw Base64 response; it is written to the key, then cleared before
                    // UpdaetYw so the later update does not carry it.
                    ywEntity.xsXml = this.retObjEntity.data.ToString();
                    ywEntity.orderId = this.orderEntity.orderid;
                    ywEntity.ywType = "02";
                    ywEntity.keyno = model.keysn;
                    ywEntity.productId = this.productXSEntity.id;

                    if (productXSEntity.name.Split('-')[1] == orderEntity.oldprojectname)
                    {
                        ywEntity.ywlx = "42";//更新
                    }
                    else
                    {
                        ywEntity.ywlx = "01";//申请
                    }
                    #endregion

                    // The record is added before the seal is written, and updated only after a
                    // successful write.
                    this.retObjEntity = ElvaRio.YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    if (this.retObjEntity.code == "200")
                    {
                        //章子写入
                        this.retObjEntity = SyreRen.BrabeNix.SealApplyHelper.Write(ywEntity.xsXml);
                        // The XML is cleared whether or not the write succeeded.
                        ywEntity.xsXml = "";
                        if (this.retObjEntity.code == "200")
                        {
                            ywEntity.status = "1";
                            this.XsApplyName = "Modify";

                            #region 满足条件创建发票
                            // An invoice is made only when needfp is "1" and receivables, which
                            // must be decimal text, is above zero; GetSealModel sets receivables
                            // to "0" unless kpuser is "2".
                            if (this.orderEntity.needfp == "1" && decimal.Parse(sealRet.data.receivables) > 0)
                            {
                                MitaVo.YwFpEntity fpModel = new MitaVo.YwFpEntity()
                                {
                                    businessid = businessid,
                                    orderid = orderEntity.orderid,
                                    ywId = ywEntity.ywid,
                                    itemId = orderEntity.itemid,
                                    productPackageId = orderEntity.packageid,
                                    productPackagePriceId = productXSEntity.id,

                                    gmfNssbh = orderEntity.gmfNssbh,
                                    gmfMc = orderEntity.gmfMc,
                                    gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh,
                                    gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh,
                                    gmfDzyx = orderEntity.gmfDzyx,

                                    fpstate = "0",
                                    ywstate = "4",
                                    needfp = orderEntity.needfp,
                                    fpType = "01",

                                    jshj = sealRet.data.receivables,
                                    fpqqlsh = "XS" + ywEntity.ywid,
                                    result = businessid
                                };
                                // Passed by ref, so InvoiceFp can fill in or replace fields before
                                // the invoice is attached to the business record.
                                SyreRen.BrabeNix.SealApplyHelper.InvoiceFp(ref fpModel);
                                ywEntity.fpinfo = fpModel;
                            }
                            #endregion
                            // The order update runs only after the business update returned "200".
                            this.retObjEntity = ElvaRio.YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                            if (this.retObjEntity.code == "200")
                            {
                                //修改订单信息
                                this.orderEntity.ybsl = "1";
                                this.orderEntity.status = this.orderEntity.num == this.orderEntity.ybsl ? "10" : "7";
                                this.retObjEntity = ElvaRio.OrderApi.UpdaetOrderYbsl(this.orderEntity, Program.configEntity.Access_Token);
                            }
                        }
                    }
                }
            }
            else
            {
                // A failed seal model is copied into the shared result, so callers see its code
                // and message.
                this.retObjEntity.code = sealRet.code;
                this.retObjEntity.msg = sealRet.msg;
            }
        }
        /// <summary>
        /// 获取签章实体
        /// </summary>
        /// <returns></returns>
        MitaVo.XsSealEntity model;
        /// <summary>
        /// Builds the seal request from the order and the package price list. It returns code "200"
        /// with model filled, or a message when the price list is empty or the build throws; model
        /// is also kept in a field for ModifySeal.
        /// </summary>
        private MitaVo.RetEntity<MitaVo.XsSealEntity> GetSealModel()
        {
            MitaVo.RetEntity<MitaVo.XsSealEntity> retObjEntity = new MitaVo.RetEntity<MitaVo.XsSealEntity>();
            try
            {
                model = new MitaVo.XsSealEntity();

                var retPackageList = new MitaVo.RetEntity<System.Collections.Generic.IList<MitaVo.PackageFpEntity>>();

                //获取商品包所有价格
                retPackageList = ElvaRio.PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
                // An empty or null price list counts as failure ("获取价格失败！").
                if (retPackageList.code == "200" && retPackageList.data != null && retPackageList.data.Count > 0)
                {
                    model.ywid = System.Guid.NewGuid().ToString().Replace("-", "");
                    model.ywlx = "3401B";
                    model.needfp = this.orderEntity.needfp;
                    model.email = orderEntity.jbrEmail;
                    model.remark = "在线接口变更";
                    model.paytype = "43";
                    model.projectname = orderEntity.oldprojectname;
                    model.customername = orderEntity.cusname.Trim();
                    model.ownedEnterprises = "1";
                    // Only the first price entry is used: kpuser "2" takes its money as
                    // receivables, and anything else gives "0".
                    if (retPackageList.data[0].kpuser == "2")
                    {
                        model.receivables = retPackageList.data[0].money;
                    }
                    else
                    {
                        model.receivables = "0";
                    }
                    model.paperNum1 = this.orderEntity.cuszjhm;

                    // Takes the second character of custype, e.g. "01" gives "1"; custype shorter
                    // than two characters throws and ends up in the catch.
                    model.customerType = orderEntity.custype.Substring(1, 1);
                    model.contactor = this.orderEntity.jbrName;
                    model.contactorNum = this.orderEntity.jbrTelphone;
                    model.paperType1 = this.orderEntity.cuszjlx.Split('_')[0];

                    // The validity is the interval from now to oldsealdate, computed by DateHelper
                    // with unit "M"; oldsealdate must parse as a date.
                    model.validtime = SyreRen.Common.DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(orderEntity.oldsealdate), "M").ToString();

                    //签章数据拼接
                    string strSealData = "";
                    if (!string.IsNullOrEmpty(this.labSeal101.Text))
                    {
                        strSealData = strSealData + this.labSeal101.Text + "|";
                    }
                    if (!string.IsNullOrEmpty(this.labSeal102.Text))
                    {
                        strSealData = strSealData + this.labSeal102.Text + "|";
                    }
                    if (!string.IsNullOrEmpty(this.labSeal103.Text))
                    {
                        strSealData = strSealData + this.labSeal103.Text + "|";
                    }
                    // Same '|' join as the other seal builders; only separators at the ends are
                    // trimmed.
                    model.sealdata = strSealData.Trim('|');
                    model.intime = System.DateTime.Now;


                    retObjEntity.code = "200";
                    retObjEntity.data = model;
                }
                else
                {
                    retObjEntity.msg = "获取价格失败！";
                }
            }
            catch (Exception ex)
            {
                // On an exception the code is never set to "200", so callers treat it as a
                // failure.
                retObjEntity.msg = "获取签章数据：" + ex.Message;
            }

            return retObjEntity;
        }
        /// <summary>
        /// 变更签章
        /// </summary>
        public void BlSeal()
        {
            // Runs in the background. It checks the seal tool, asks SealExpand whether the key
            // already holds the same product (Modify) or not (Apply), and submits the joined seal
            // data. The completion delegate then shows success on the page or warns and closes.
            SyreRen.Form.BackWorkHelper.Run(() =>
            {
                SealExpand seal = new SealExpand();
                // Called before sealToolHelper.dllPath is read on the next line.
                this.sealToolHelper.TORNEZA_IsExist("");

                retObjEntity = seal.IsSameProduct(this.productXSEntity, sealToolHelper.dllPath);
                if (retObjEntity.code == "200")
                {
                    // data is cast to bool, so a "200" result must carry a boolean.
                    if ((bool)retObjEntity.data == true)
                    {
                        seal.XsApplyName = "Modify";
                    }
                    else
                    {
                        seal.XsApplyName = "Apply";
                    }

                    //签章数据拼接
                    string strSealData = "";
                    if (!string.IsNullOrEmpty(this.labSeal101.Text))
                    {
                        strSealData = strSealData + this.labSeal101.Text + "|";
                    }
                    if (!string.IsNullOrEmpty(this.labSeal102.Text))
                    {
                        strSealData = strSealData + this.labSeal102.Text + "|";
                    }
                    if (!string.IsNullOrEmpty(this.labSeal103.Text))
                    {
                        strSealData = strSealData + this.labSeal103.Text + "|";
                    }

                    // TrimEnd is enough here, because each piece is non-empty and so the string
                    // never starts with '|', e.g. "A|B|" becomes "A|B".
                    retObjEntity = seal.BlSeal(this.productXSEntity, this.orderEntity, strSealData.TrimEnd('|'));
                }
            }, () =>
            {
                // Any failure, including IsSameProduct, reaches this branch through the shared
                // retObjEntity.
                if (this.retObjEntity.code != "200")
                {
                    SyreRen.Form.FormHelper.ShowWarning("签章变更失败：" + this.retObjEntity.msg, "签章变更");
                    this.Close();
                }
                else
                {
                    webBrowser1.Document.InvokeScript("showSuccess");
                }
            }, (ex) =>
            {
                SyreRen.Form.FormHelper.ShowWarning(ex.Message, "变更");
                this.Close();
            });
        }
        /// <summary>
        /// 受理/退回
        /// </summary>
        /// <param name="qr">1受理</param>
        /// <param name="bz">备注</param>
        public void BanLi(string qr, string bz)
        {
            // Only "1" means accept; any other value is treated as sending the order back.
            if (qr == "1")
            {
                //修改订单状态
                ElvaRio.OrderApi.UpdateOrderStatus(this.orderid, Program.configEntity.Access_Token);

                // With a CA product, the certificate step runs and chains into BlSeal itself;
                // without one, only the seal step runs.
                if (this.productCFCAEntity != null)
                {
                    this.IsBgCert = true;
                    this.ModifyCert();
                }
                else
                {
                    this.BlSeal();
                }
            }
            else
            {
                // Sending back needs a note; with an empty note the form stays open.
                if (string.IsNullOrEmpty(bz))
                {
                    SyreRen.Form.FormHelper.ShowWarning("请填写错误说明", "退回");
                    return;
                }
                else
                {
                    Tui(bz);
                }
            }
        }
        private void Tui(string bz)
        {
            // Only the id, the status "4" and the note are sent, so the update carries nothing
            // else from the order.
            var entity = new MitaVo.OrderEntity();
            entity.orderid = this.orderEntity.orderid;
            entity.status = "4";
            entity.bz = bz;

            SyreRen.Form.BackWorkHelper.Run(() =>
            {
                retObjEntity = ElvaRio.OrderApi.UpdateOrder(entity, Program.configEntity.Access_Token);
            }, () =>
            {
                // The form closes after the outcome is shown, whether it succeeded or failed.
                if (retObjEntity.code == "200")
                {
                    SyreRen.Form.FormHelper.ShowSuccess("退回成功-退回");
                    this.Close();
                }
                else
                {
                    SyreRen.Form.FormHelper.ShowWarning(retObjEntity.msg, "退回");
                    this.Close();
                }
            }, (ex) =>
            {
                SyreRen.Form.FormHelper.ShowWarning(ex.Message, "退回");
                this.Close();
            });
        }

        /// <summary>
        /// 打开默认浏览器
        /// </summary>
        /// <param name="url"></param>
        public void OpenUrl(string url)
        {
            // Opens the URL outside this form, in the system's default browser.
            SyreRen.Common.BrowserHelper.OpenDefaultBrowserUrl(url);
        }

        private void BgForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Sets OK on every close, success or failure, so a caller using ShowDialog always gets
            // OK.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The standard WinForms dispose pattern: the components container is disposed only for an
        /// explicit Dispose call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. The browser fills panel1 with script errors and the context menu
        /// turned off, while panel2 holds three hidden labels and three 180x180 picture boxes. The
        /// label captions set here are cleared in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BgForm));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.labSeal103 = new System.Windows.Forms.Label();
            this.labSeal102 = new System.Windows.Forms.Label();
            this.labSeal101 = new System.Windows.Forms.Label();
            this.picSeal103 = new System.Windows.Forms.PictureBox();
            this.picSeal102 = new System.Windows.Forms.PictureBox();
            this.picSeal101 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal103)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal102)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal101)).BeginInit();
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
            // panel1
            // 
            this.panel1.Controls.Add(this.webBrowser1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(900, 600);
            this.panel1.TabIndex = 9;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.labSeal103);
            this.panel2.Controls.Add(this.labSeal102);
            this.panel2.Controls.Add(this.labSeal101);
            this.panel2.Controls.Add(this.picSeal103);
            this.panel2.Controls.Add(this.picSeal102);
            this.panel2.Controls.Add(this.picSeal101);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(900, 600);
            this.panel2.TabIndex = 10;
            // 
            // labSeal103
            // 
            this.labSeal103.AutoSize = true;
            this.labSeal103.Location = new System.Drawing.Point(65, 322);
            this.labSeal103.Name = "labSeal103";
            this.labSeal103.Size = new System.Drawing.Size(89, 12);
            this.labSeal103.TabIndex = 163;
            this.labSeal103.Text = "法定代表人签名";
            this.labSeal103.Visible = false;
            // 
            // labSeal102
            // 
            this.labSeal102.AutoSize = true;
            this.labSeal102.Location = new System.Drawing.Point(65, 282);
            this.labSeal102.Name = "labSeal102";
            this.labSeal102.Size = new System.Drawing.Size(89, 12);
            this.labSeal102.TabIndex = 162;
            this.labSeal102.Text = "法定代表人印鉴";
            this.labSeal102.Visible = false;
            // 
            // labSeal101
            // 
            this.labSeal101.AutoSize = true;
            this.labSeal101.Location = new System.Drawing.Point(65, 247);
            this.labSeal101.Name = "labSeal101";
            this.labSeal101.Size = new System.Drawing.Size(89, 12);
            this.labSeal101.TabIndex = 161;
            this.labSeal101.Text = "法定代表人公章";
            this.labSeal101.Visible = false;
            // 
            // picSeal103
            // 
            this.picSeal103.Location = new System.Drawing.Point(656, 209);
            this.picSeal103.Name = "picSeal103";
            this.picSeal103.Size = new System.Drawing.Size(180, 180);
            this.picSeal103.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picSeal103.TabIndex = 160;
            this.picSeal103.TabStop = false;
            // 
            // picSeal102
            // 
            this.picSeal102.Location = new System.Drawing.Point(448, 211);
            this.picSeal102.Name = "picSeal102";
            this.picSeal102.Size = new System.Drawing.Size(180, 180);
            this.picSeal102.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picSeal102.TabIndex = 159;
            this.picSeal102.TabStop = false;
            // 
            // picSeal101
            // 
            this.picSeal101.Location = new System.Drawing.Point(240, 209);
            this.picSeal101.Name = "picSeal101";
            this.picSeal101.Size = new System.Drawing.Size(180, 180);
            this.picSeal101.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picSeal101.TabIndex = 158;
            this.picSeal101.TabStop = false;
            // 
            // BgForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BgForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BgForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BgForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal103)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal102)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSeal101)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Control fields created by InitializeComponent; the constructor, SetDetail and the seal
        /// builders rely on them being set first.
        /// </summary>
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label labSeal103;
        private System.Windows.Forms.Label labSeal102;
        private System.Windows.Forms.Label labSeal101;
        private System.Windows.Forms.PictureBox picSeal103;
        private System.Windows.Forms.PictureBox picSeal102;
        private System.Windows.Forms.PictureBox picSeal101;
    }
}
