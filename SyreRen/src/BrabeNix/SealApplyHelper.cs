/*
 * Wraps a COM seal operator and an HTTP invoicing endpoint for a WinForms front end. It reads seal
 * data from the key, applies for new or changed seals, searches business records and reissues or
 * withdraws them, writes seals and requests invoices. Every exchange with the COM operator is GBK
 * text carried as Base64; requests are XML built by string formatting or XmlHelper serialization,
 * and replies are parsed with XmlHelper. Each operation creates a fresh operator object, and all
 * of them except the local seal read first set the service URL and key pair from SealConfig.
 * Results come back as RetEntity values with code "200" on success and a message otherwise, so
 * callers check the code rather than catch exceptions.
 */
using MitaVo;
using Newtonsoft.Json;
using SyreRen.Common;
using SyreRen.EncDec;
using SyreRen.Http;
using SyreRen.Log;
using SyreRen.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SyreRen.BrabeNix
{
    #region 签章服务配置

    /// <summary>
    /// 签章服务配置
    /// </summary>
    internal class SealConfig
    {
        /// <summary>
        /// 签章服务接口地址
        /// </summary>
        public static string bstrUrl = ConfigHelper.GetConfigValue("XsSealUrl");
        /// <summary>
        /// 开票接口地址
        /// </summary>
        public static string bstrFpUrl = ConfigHelper.GetConfigValue("XsFpUrl");
        /// <summary>
        /// 标识
        /// </summary>
        public static string bstrAppKeyID = "YOUR_APP_KEY_ID";
        /// <summary>
        /// 秘钥
        /// </summary>
        public static string bstrAppSecret = "YOUR_APP_SECRET";
    }

    #endregion

    #region 签章信息结构

    /// <summary>
    /// 签章信息结构
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "business")]
    public class XS_API_Business//办件结构
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        [System.Xml.Serialization.XmlElement("projectname")]
        public string projectname { get; set; }
        /// <summary>
        /// 业务编号
        /// </summary>
        public string businessid { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string customername { get; set; }
        /// <summary>
        /// 操作发章时间
        /// </summary>
        public string successtime { get; set; }
        /// <summary>
        /// 备案章截止时间
        /// </summary>
        public string bs_deadtime { get; set; }
        /// <summary>
        /// 锁的到期时间
        /// </summary>
        public string deadtime { get; set; }
        /// <summary>
        /// 业务类型：1.新办 2.变更 3.续期   8.补发
        /// </summary>
        public string businesstype { get; set; }
        /// <summary>
        /// 有效时间
        /// </summary>
        public string validtime { get; set; }
        /// <summary>
        /// 总费用
        /// </summary>
        public string fee { get; set; }
        /// <summary>
        /// 客户类型 1.企业 2.个人
        /// </summary>
        public string customertype { get; set; }
        /// <summary>
        /// 锁的SN
        /// </summary>
        public string keysn { get; set; }
        /// <summary>
        /// 业务员身份：1.企业法人 或个人 2.办理人员
        /// </summary>
        public string typeofpeople { get; set; }
        /// <summary>
        /// 办理人员姓名
        /// </summary>
        public string contactor { get; set; }
        /// <summary>
        /// 办理人员证件
        /// </summary>
        public string contactornum { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 营业执照号
        /// </summary>
        public string licensecode { get; set; }
        /// <summary>
        /// 签章信息
        /// </summary>
        [System.Xml.Serialization.XmlArray("Seals")]
        public List<XS_API_Business_Seal> Seals { get; set; }
        /// <summary>
        /// 退办状态
        /// </summary>
        public string istuiban { get; set; }

    }
    /// <summary>
    /// 划线用印信息
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "Seal")]
    public class XS_API_Business_Seal
    {
        /// <summary>
        /// 印章名称
        /// </summary>
        public string SealName { get; set; }
        /// <summary>
        /// 印章类型
        /// </summary>
        public string SealType { get; set; }
        /// <summary>
        /// 印章截止日期
        /// </summary>
        public string DeadTime { get; set; }
        /// <summary>
        /// 印章数据
        /// </summary>
        public string SealData { get; set; }
    }
    #endregion

    #region 获取章数据
    /// <summary>
    /// 获取章数据集合
    /// </summary>
    public class XS_API_SealInfo
    {
        /// <summary>
        /// 序列号
        /// </summary>
        public string serial { get; set; }
        /// <summary>
        /// 使用人
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string projectname { get; set; }
        /// <summary>
        /// 签章信息数据
        /// </summary>
        public System.Data.DataTable sealinfo { get; set; }
    }
    #endregion

    #region 签章查询

    /// <summary>
    /// 签章查询
    /// </summary>
    public class XS_API_Search
    {
        /// <summary>
        /// 锁的SN
        /// </summary>
        public string keysn { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string customername { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string projectname { get; set; }
    }
    #endregion

    #region 写章日志

    /// <summary>
    /// 写章日志
    /// </summary>
    public class MSealInfo_Log
    {
        /// <summary>
        /// 业务Id
        /// </summary>
        public string ywid { get; set; }
        /// <summary>
        /// 写入的签章信息数据
        /// </summary>
        public string sealinfo { get; set; }
    }
    #endregion

    #region 发票返回实体

    /// <summary>
    /// Filled by InvoiceFp from the invoicing endpoint's JSON reply through Json.NET, which matches
    /// these property names against the reply's keys. The XmlType attribute plays no part in that
    /// JSON path.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "Response")]
    public class XS_FpEntity
    {
        /// <summary>
        /// InvoiceFp compares this with the string "200". Any other value, or a missing data
        /// object, sends msg back to the caller as the error text.
        /// </summary>
        public string status { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// Null when the reply has no data object. InvoiceFp treats that as failure even when
        /// status is "200".
        /// </summary>
        public XS_FpDataEntity data { get; set; }
    }
    /// <summary>
    /// Holds the invoice identifiers that InvoiceFp copies onto the caller's YwFpEntity on success.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "data")]
    public class XS_FpDataEntity
    {
        /// <summary>
        /// Copied to fpEntity.fpqqlsh. FP_DM goes to fpDm, FP_HM to fpHm and PDF_URL to pdfUrl.
        /// </summary>
        public string FPQQLSH { get; set; }
        public string FP_DM { get; set; }
        public string FP_HM { get; set; }
        public string PDF_URL { get; set; }
    }
    #endregion

    /// <summary>
    /// 签章类
    /// </summary>
    public static class SealApplyHelper
    {
        #region 获取锁信息

        /// <summary>
        /// 获取锁信息
        /// </summary>
        /// <returns></returns>
        public static RetEntity<XS_API_SealInfo> GetSealInfos()
        {
            // Reads the seal data stored on the key through the COM operator, without setting
            // service parameters as every other operation here does. The reply is GBK Base64 XML
            // with serial, username, projectname and repeated sealinfo entries under a sealinfos
            // root.
            RetEntity<XS_API_SealInfo> _returnM = new RetEntity<XS_API_SealInfo>();
            try
            {
                XS_API_SealInfo xS_API_SealInfo = new XS_API_SealInfo();
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //获取章信息
                string bstrSealInfo = p.XS_API_GetSealInfo(1);
                // Decoded with GBK to match the encoding used for every request and reply in this
                // class. The full decoded XML is then written to the log.
                string bstrSealInfo_decode = Base64Helper.DecodeBase64("gbk", bstrSealInfo);
                LogHelper.WriteLog(bstrSealInfo_decode);
                // The three header values are read whether or not seal entries follow, so they
                // reach the caller in both outcomes below.
                xS_API_SealInfo.serial = XmlHelper.GetXmlNodeText(bstrSealInfo_decode, "sealinfos/serial");
                xS_API_SealInfo.username = XmlHelper.GetXmlNodeText(bstrSealInfo_decode, "sealinfos/username");
                xS_API_SealInfo.projectname = XmlHelper.GetXmlNodeText(bstrSealInfo_decode, "sealinfos/projectname");
                // Collects the sealinfo entries as markup. An empty result means the key carries
                // no seal entries and leads to the 404 branch.
                string sealinfo = XmlHelper.GetXmlNodeList(bstrSealInfo_decode, "sealinfos/sealinfo", "sealinfo");
                if (!string.IsNullOrEmpty(sealinfo))
                {
                    // Wraps the entries in one sealinfos root so the fragment forms a single
                    // document for the DataTable conversion.
                    sealinfo = "<sealinfos>" + sealinfo + "</sealinfos>";
                    xS_API_SealInfo.sealinfo = XmlHelper.ConvertXMLToDataTable(sealinfo);

                    _returnM.code = "200";
                    _returnM.data = xS_API_SealInfo;
                }
                else
                {
                    // The not-found case still returns data, so the caller can show the serial,
                    // user and project of a key that holds no seals.
                    _returnM.code = "404";
                    _returnM.msg = "请确认当前锁是否为副锁（没有签章）？";
                    _returnM.data = xS_API_SealInfo;

                }

            }
            catch (System.Runtime.InteropServices.COMException cexp)
            {
                // COM failures and missing-file failures both map to the same reinstall message;
                // only the COM case is logged.
                LogHelper.WriteLog("GetSealInfos=" + cexp.Message, cexp);
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (System.IO.FileNotFoundException)
            {
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (Exception ex)
            {
                // Any other failure returns its own message, with code left unset.
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex.Message;
            }
            return _returnM;
        }

        #endregion

        #region 图片转换base64

        /// <summary>
        /// 显示图片印章信息
        /// </summary>
        public static void ShowImg(string sealname, string sealdata, Label label, PictureBox pictureBox)
        {
            // Label text takes the name,data form; SetSealData later splits this kind of text on
            // the comma.
            label.Text = sealname + "," + sealdata;
            Base64StringToImage(sealdata, pictureBox);
        }
        /// <summary>
        /// 图片转换为base64显示图片
        /// </summary>
        /// <param name="inputStr"></param>
        public static void Base64StringToImage(string inputStr, PictureBox pictureBox)
        {
            try
            {
                //base64数据转换为img格式
                byte[] arr = Convert.FromBase64String(inputStr);
                // The picture box is only updated when both the Base64 decode and the Bitmap
                // construction succeed. Bad input ends in a message box and leaves the previous
                // image in place.
                System.IO.MemoryStream ms = new System.IO.MemoryStream(arr);
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ms);
                ms.Close();
                //显示
                pictureBox.Image = bmp;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Base64StringToImage 转换失败\nException：" + exc.Message);
            }
        }
        /// <summary>
        /// 根据印章类型显示图片
        /// </summary>
        /// <param name="sealType"></param>
        /// <param name="pictureBox"></param>
        public static void SetPicImg(List<XS_API_Business_Seal> Seals, string sealType, PictureBox pictureBox)
        {
            // Only the first seal with a matching type is shown. A type with no match clears the
            // picture box, so no earlier image stays visible.
            var module = Seals.Where(u => u.SealType == sealType).FirstOrDefault();
            if (module != null)
            {
                var sealdata = module.SealData;
                Base64StringToImage(sealdata, pictureBox);
            }
            else
            {
                pictureBox.Image = null;
            }
        }
        /// <summary>
        /// 根据印章类型显示图片
        /// </summary>
        /// <param name="sealType"></param>
        /// <param name="pictureBox"></param>
        /// <param name="label"></param>
        public static void SetPicImg(List<XS_API_Business_Seal> Seals, string sealType, PictureBox pictureBox, Label label)
        {
            // Same lookup as the overload above, but it also writes type-name,data into the label.
            // That is the text format SetSealData parses back into the list.
            var module = Seals.Where(u => u.SealType == sealType).FirstOrDefault();
            if (module != null)
            {
                label.Text = module.SealType + "-" + module.SealName + "," + module.SealData;
                var sealdata = module.SealData;
                Base64StringToImage(sealdata, pictureBox);
            }
            else
            {
                pictureBox.Image = null;
            }
        }
        /// <summary>
        /// 设置印章数据
        /// </summary>
        /// <param name="data"></param>
        public static List<XS_API_Business_Seal> SetSealData(string data, string deadTime, List<XS_API_Business_Seal> Seals)
        {
            string sealName;
            string sealData;
            try
            {
                // Parses label text of the form type-name,data. For "A-Round,abcd" the type is
                // "A", the name is the whole "A-Round" before the comma, and the data is "abcd".
                string sealType = data.Split('-')[0].ToString();
                sealName = data.Split(',')[0].ToString();
                // Text with no comma throws here. The catch shows a message box, and the list is
                // returned unchanged.
                sealData = data.Split(',')[1].ToString();
                var module = Seals.Where(u => u.SealType == sealType).FirstOrDefault();
                // A seal that already exists for this type keeps its name and deadline, and only
                // its data is replaced. Otherwise a new entry is added with the given deadline.
                // Either way the list is changed in place as well as returned.
                if (module != null)
                {
                    module.SealData = data.Split(',')[1].ToString();
                }
                else
                {
                    Seals.Add(new XS_API_Business_Seal { DeadTime = deadTime, SealData = sealData, SealName = sealName, SealType = sealType });
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("转换失败\nSetSealData:" + exc.Message);
            }
            return Seals;
        }
        /// <summary>
        /// 选择签章图片
        /// </summary>
        /// <param name="title"></param>
        /// <param name="label"></param>
        /// <param name="pictureBox"></param>
        /// <returns></returns>
        public static bool SelectImg(string title, Label label, PictureBox pictureBox)
        {
            // Returns true only after a GIF within the size limit has been copied, loaded into the
            // picture box and written to the label as title,base64.
            bool result = false;
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // The title must contain a hyphen, and the text after the first hyphen names the
                // dialog. A title without one throws into the catch below, and the method returns
                // false.
                dlg.Title = "选择" + title.Split('-')[1];
                dlg.Filter = "Image files (*.gif)|*.jpg*.jpeg;*.gif;*.bmp|AllFiles (*.*)|*.*";
                if (DialogResult.OK == dlg.ShowDialog())
                {
                    // The text after the last dot must equal "gif" exactly. Other extensions,
                    // including upper-case GIF, are rejected whatever the dialog filter showed.
                    if (dlg.FileName.Substring(dlg.FileName.LastIndexOf('.') + 1) != "gif")
                    {
                        MessageBox.Show("签章图片不对！");
                        return result;
                    }
                    //判断图片大小
                    FileInfo fi = new FileInfo(dlg.FileName);
                    // Files over 8000 bytes are refused; a file of exactly 8000 bytes passes.
                    if (fi.Length > 8000L)
                    {
                        MessageBox.Show("签章图片太大！");
                        return result;
                    }
                    string path = dlg.FileName;
                    string fileExtension = path.Substring(path.LastIndexOf('.'));
                    // The copy gets a random, hyphen-free GUID name under a temp folder beside the
                    // executable, keeping its original extension. The Bitmap built from it holds
                    // the copy open, not the user's file. Each selection leaves another file
                    // there.
                    string url = System.Windows.Forms.Application.StartupPath + "\\temp\\" + System.Guid.NewGuid().ToString().Replace("-", "") + fileExtension;
                    // The folder is created on first use, because CopyTo throws when the target
                    // directory does not exist.
                    if (!Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\temp"))
                    {
                        Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\temp");
                    }
                    fi.CopyTo(url, true);
                    // Label text becomes title,base64, the form that SetSealData later splits into
                    // type, name and data.
                    label.Text = title + "," + ImgToBase64String(url, pictureBox);
                    result = true;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 图片转换为base64
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pictureBox"></param>
        /// <returns></returns>
        public static string ImgToBase64String(string path, PictureBox pictureBox)
        {
            try
            {
                // The Bitmap stays attached to the picture box, so the same object serves for
                // display and for the conversion below.
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(path);
                pictureBox.Image = bmp;
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                // Whatever the source format, the image is re-encoded as GIF before Base64, so the
                // string holds GIF bytes.
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);//这里是图片类型，也可自选其他类型进行转换
                byte[] arr = new byte[ms.Length];
                // The stream is rewound to the start so that the read below copies the whole
                // encoded image into the array.
                ms.Position = 0;
                ms.Read(arr, 0, (int)ms.Length);
                ms.Close();
                string strbaser64 = Convert.ToBase64String(arr);
                return strbaser64;
            }
            catch (Exception exc)
            {
                MessageBox.Show("转换失败\nException:" + exc.Message);
                // On failure the caller gets an empty string after the message box.
                return "";
            }
        }
        #endregion
        #region 发章接口
        /// <summary>
        /// 发章接口
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static RetEntity<object> Apply(XsSealEntity model)
        {
            // Builds the new-seal request XML from the model, encodes it as GBK Base64 and submits
            // it through the COM operator. A non-empty reply is returned as data with code 200.
            RetEntity<object> _returnM = new RetEntity<object>();
            try
            {
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //设置服务参数（url、秘钥）
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);

                // Remark and paytype set by the caller are overwritten here, and the model object
                // is changed in place.
                model.remark = "江苏在线接口新办";
                //默认微信支付
                model.paytype = "47";
                //金额大于0为现金支付
                if (decimal.Parse(model.receivables) > decimal.Zero)
                {
                    // receivables must parse as a decimal. A null or non-numeric value throws and
                    // the generic handler returns its message. A value of 0 keeps the default
                    // paytype, and 0.01 switches to this one.
                    model.paytype = "43";
                }
                //发章信息拼接
                StringBuilder str = new StringBuilder();
                str.AppendFormat("<requestinfo>");
                str.AppendFormat("<projectname>{0}</projectname>", model.projectname);
                str.AppendFormat("<customername>{0}</customername>", model.customername);
                str.AppendFormat("<ownedEnterprises>{0}</ownedEnterprises>", model.ownedEnterprises);
                str.AppendFormat("<receivables>{0}</receivables>", model.receivables);
                // Validity is sent with a month unit appended; a validtime of 12 becomes 12月.
                str.AppendFormat("<validtime>{0}</validtime>", model.validtime + "月");
                str.AppendFormat("<paperNum1>{0}</paperNum1>", model.paperNum1);
                str.AppendFormat("<customerType>{0}</customerType>", model.customerType);
                //办理人员的姓名和证件默认为法定代表人的信息，现场申请发章时，不需要填下面的信息（会在领取密钥时填写），下面两个字段建议传“1”，避免接口判断不通过
                str.AppendFormat("<contactor>{0}</contactor>", "1");
                str.AppendFormat("<contactorNum>{0}</contactorNum>", "1");
                str.AppendFormat("<typesOfPersonnel>{0}</typesOfPersonnel>", model.typesOfPersonnel);
                if (string.IsNullOrEmpty(model.paperType1))
                {
                    // When paperType1 is empty, the default comes from customerType: "1" gives 38
                    // and any other value gives 34.
                    str.AppendFormat("<paperType1>{0}</paperType1>", model.customerType == "1" ? "38" : "34");
                }
                else
                {
                    str.AppendFormat("<paperType1>{0}</paperType1>", model.paperType1);
                }
                str.AppendFormat("<sealdata>{0}</sealdata>", model.sealdata);
                str.AppendFormat("<remark>{0}</remark>", model.remark);
                str.AppendFormat("<paytype>{0}</paytype>", model.paytype);
                str.AppendFormat("</requestinfo>");
                // The request is logged as plain XML before it is encoded.
                LogHelper.WriteLog("新办申请发章", str.ToString());
                string bstrApplyData = Base64Helper.EncodeBase64("gbk", str.ToString());
                //申请发章
                string resultmsg = p.XS_API_ApplyUniqueCode(bstrApplyData);
                // An empty reply counts as failure. A non-empty reply is passed through as data
                // without decoding or parsing.
                if (string.IsNullOrEmpty(resultmsg))
                {
                    _returnM.msg = "申请发章失败！";
                }
                else
                {
                    _returnM.code = "200";
                    _returnM.data = resultmsg;
                }
            }
            catch (System.Runtime.InteropServices.COMException cexp)
            {
                // COM and missing-file failures return the reinstall message; only the COM case is
                // logged.
                LogHelper.WriteLog(cexp.Message, cexp);
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (System.IO.FileNotFoundException)
            {
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                // Parse failures on receivables and other errors return the exception message,
                // with code left unset.
                _returnM.msg = ex.Message;
            }
            return _returnM;
        }
        #endregion

        #region 变更发章接口
        /// <summary>
        /// 变更发章接口
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static RetEntity<object> BianGeng(XsSealEntity model)
        {
            // Same request shape and payment rule as Apply, but with a different remark, a fixed
            // validity and the change call on the operator.
            RetEntity<object> _returnM = new RetEntity<object>();
            try
            {
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //设置服务参数（url、秘钥）
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);

                model.remark = "在线接口变更";
                //默认微信支付
                model.paytype = "47";
                //金额大于0为现金支付
                if (decimal.Parse(model.receivables) > decimal.Zero)
                {
                    model.paytype = "43";
                }
                //发章信息拼接
                StringBuilder str = new StringBuilder();
                str.AppendFormat("<requestinfo>");
                str.AppendFormat("<projectname>{0}</projectname>", model.projectname);
                str.AppendFormat("<customername>{0}</customername>", model.customername);
                str.AppendFormat("<ownedEnterprises>{0}</ownedEnterprises>", model.ownedEnterprises);
                str.AppendFormat("<receivables>{0}</receivables>", model.receivables);
                // Validity is fixed at one year regardless of model.validtime.
                str.AppendFormat("<validtime>{0}</validtime>", "1年");
                str.AppendFormat("<paperNum1>{0}</paperNum1>", model.paperNum1);
                str.AppendFormat("<customerType>{0}</customerType>", model.customerType);
                //办理人员的姓名和证件默认为法定代表的信息，现场申请发章时，不需要填下面的信息（会在领取密钥时填写），下面两个字段建议传“1”，避免接口判断不通过
                str.AppendFormat("<contactor>{0}</contactor>", "1");
                str.AppendFormat("<contactorNum>{0}</contactorNum>", "1");
                str.AppendFormat("<typesOfPersonnel>{0}</typesOfPersonnel>", model.typesOfPersonnel);
                if (string.IsNullOrEmpty(model.paperType1))
                {
                    str.AppendFormat("<paperType1>{0}</paperType1>", model.customerType == "1" ? "38" : "34");
                }
                else
                {
                    str.AppendFormat("<paperType1>{0}</paperType1>", model.paperType1);
                }
                str.AppendFormat("<sealdata>{0}</sealdata>", model.sealdata);
                str.AppendFormat("<remark>{0}</remark>", model.remark);
                str.AppendFormat("<paytype>{0}</paytype>", model.paytype);
                str.AppendFormat("</requestinfo>");
                LogHelper.WriteLog("申请变更", str.ToString());
                string bstrApplyData = Base64Helper.EncodeBase64("gbk", str.ToString());
                //申请发章
                string resultmsg = p.XS_API_ApplyBianGeng(bstrApplyData);
                // As in Apply, any non-empty reply counts as success and is returned undecoded.
                if (string.IsNullOrEmpty(resultmsg))
                {
                    _returnM.msg = "申请变更失败！";
                }
                else
                {
                    _returnM.code = "200";
                    _returnM.data = resultmsg;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // There is no separate COM handler here. A COMException reaches the generic
                // handler below, which returns its own message.
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex.Message;
            }
            return _returnM;
        }
        #endregion

        #region 印章信息查询

        /// <summary>
        /// 印章信息查询
        /// </summary>
        /// <param name="projectname"></param>
        /// <param name="customername"></param>
        /// <returns></returns>
        public static RetEntity<List<XS_API_Business>> SearchBuBan(string projectname, string customername)
        {
            // Searches records by project and customer name. The decoded reply is mapped into a
            // list of XS_API_Business.
            RetEntity<List<XS_API_Business>> _returnM = new RetEntity<List<XS_API_Business>>();
            List<XS_API_Business> list = new List<XS_API_Business>();
            try
            {
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //设置服务参数（url、秘钥）
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);

                // The request carries only the two names, wrapped in a requestinfo root.
                StringBuilder str = new StringBuilder();
                str.AppendFormat("<requestinfo>");
                str.AppendFormat("<projectname>{0}</projectname>", projectname);
                str.AppendFormat("<customername>{0}</customername>", customername);
                str.AppendFormat("</requestinfo>");
                LogHelper.WriteLog("签章查询", str.ToString());
                string bstrApplyData = Base64Helper.EncodeBase64("gbk", str.ToString());
                // The reply is still GBK Base64 at this point despite the variable name; it is
                // decoded below.
                string bstrApplyData_decode = p.XS_API_SearchBuBan(bstrApplyData);
                // An empty raw reply gives code 404. An empty decoded reply further down gives
                // only a message, with code left unset.
                if (string.IsNullOrEmpty(bstrApplyData_decode))
                {
                    _returnM.code = "404";
                    _returnM.msg = "未查询到记录";
                }
                else
                {
                    bstrApplyData_decode = Base64Helper.DecodeBase64("gbk", bstrApplyData_decode);
                    LogHelper.WriteLog("签章查询结果", bstrApplyData_decode);
                    if (!string.IsNullOrEmpty(bstrApplyData_decode))
                    {
                        // Parses the business elements under the businesslist root into
                        // XS_API_Business records. The list replaces the empty one created at the
                        // start.
                        list = XmlHelper.XmlToList<XS_API_Business>(bstrApplyData_decode, "businesslist");
                        _returnM.code = "200";
                        _returnM.data = list;
                    }
                    else
                    {
                        _returnM.msg = "未查询到记录";
                    }
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex.Message;
            }
            return _returnM;
        }
        #endregion

        #region 签章补发

        /// <summary>
        /// 获取补发信息字符串
        /// </summary>
        /// <returns></returns>
        public static string GetBubanString(XS_API_Business model)
        {
            // Produces the same GBK Base64 serialized form that TuiBan returns as data on success,
            // without any businesslist wrapper.
            string strData = XmlHelper.XmlSerialize<XS_API_Business>(model);
            string s = Base64Helper.EncodeBase64("gbk", strData);
            return s;
        }

        /// <summary>
        /// 签章补发
        /// </summary>
        /// <param name="model"></param>
        /// <param name="bz"></param>
        /// <returns></returns>
        public static RetEntity<object> BuBan(XS_API_Business model, string bz)
        {
            // Sends one business record and a note to the operator's reissue call. Success is
            // reported only as a boolean.
            RetEntity<object> _returnM = new RetEntity<object>();
            try
            {
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //设置服务参数（url、秘钥）
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);

                // The model is serialized with its Seals, unlike in TuiBan, and wrapped in a
                // businesslist root to form the request.
                string strData = XmlHelper.XmlSerialize<XS_API_Business>(model);
                StringBuilder str = new StringBuilder();
                str.AppendFormat("<businesslist>");
                str.AppendFormat(strData);
                str.AppendFormat("</businesslist>");
                LogHelper.WriteLog("签章补发", str.ToString());
                string bstrApplyData = Base64Helper.EncodeBase64("gbk", str.ToString());
                // The note bz is encoded separately with the same GBK Base64 scheme and passed as
                // the second argument.
                string base64Bz = Base64Helper.EncodeBase64("gbk", bz);
                bool a = p.XS_API_ApplyBuBan(bstrApplyData, base64Bz);
                LogHelper.WriteLog("签章补发结果", a.ToString());
                // The operator returns only true or false, so the fixed success or failure message
                // is all the caller learns.
                if (a)
                {
                    _returnM.code = "200";
                    _returnM.msg = "补发成功！";
                }
                else
                {
                    _returnM.msg = "补发失败！";
                }
            }
            catch (Exception ex)
            {
                // Every failure here, COM and missing-file included, returns the raw exception
                // message.
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex.Message;
            }
            return _returnM;
        }
        #endregion

        #region 签章退办

        /// <summary>
        /// 印章退办
        /// </summary>
        /// <param name="projectname"></param>
        /// <param name="customername"></param>
        /// <param name="keysn"></param>
        /// <returns></returns>
        public static RetEntity<List<XS_API_Business>> SearchTuiBan(string projectname, string customername, string keysn)
        {
            // Works like SearchBuBan with keysn added to the request. An empty reply gives a
            // message but no 404 code.
            RetEntity<List<XS_API_Business>> _returnM = new RetEntity<List<XS_API_Business>>();
            List<XS_API_Business> list = new List<XS_API_Business>();
            try
            {
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //设置服务参数（url、秘钥）
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);

                StringBuilder str = new StringBuilder();
                str.AppendFormat("<requestinfo>");
                str.AppendFormat("<projectname>{0}</projectname>", projectname);
                str.AppendFormat("<customername>{0}</customername>", customername);
                str.AppendFormat("<keysn>{0}</keysn>", keysn);
                str.AppendFormat("</requestinfo>");
                LogHelper.WriteLog("签章退办查询", str.ToString());
                string bstrApplyData = Base64Helper.EncodeBase64("gbk", str.ToString());
                string bstrApplyData_decode = p.XS_API_SearchTuiBan(bstrApplyData);
                if (string.IsNullOrEmpty(bstrApplyData_decode))
                {
                    _returnM.msg = "未查询到记录";
                }
                else
                {
                    bstrApplyData_decode = Base64Helper.DecodeBase64("gbk", bstrApplyData_decode);
                    // The decoded reply is parsed with no emptiness check. A reply that cannot be
                    // parsed ends in the generic handler.
                    list = XmlHelper.XmlToList<XS_API_Business>(bstrApplyData_decode, "businesslist");
                    _returnM.code = "200";
                    _returnM.data = list;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex.Message;
            }
            return _returnM;
        }

        /// <summary>
        /// 签章退办
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static RetEntity<object> TuiBan(XS_API_Business model, string bz)
        {
            // Serializes the record without seals, wraps it in businesslist and submits it with a
            // note to the operator's withdrawal call.
            RetEntity<object> _returnM = new RetEntity<object>();
            try
            {
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //设置服务参数（url、秘钥）
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);
                // Seals is set to null on the caller's object before serialization. The request
                // carries no seal data, and the caller's model has no seal list afterward.
                model.Seals = null;
                string strData = XmlHelper.XmlSerialize<XS_API_Business>(model);
                StringBuilder str = new StringBuilder();
                str.AppendFormat("<businesslist>");
                str.AppendFormat(strData);
                str.AppendFormat("</businesslist>");
                LogHelper.WriteLog("签章退办", str.ToString());
                string bstrApplyData = Base64Helper.EncodeBase64("gbk", str.ToString());
                string base64Bz = Base64Helper.EncodeBase64("gbk", bz);
                bool a = p.XS_API_ApplyTuiBan(bstrApplyData, base64Bz);
                LogHelper.WriteLog("签章退办结果", a.ToString());
                if (a)
                {
                    _returnM.code = "200";
                    _returnM.msg = "退办成功！";
                    // On success the serialized record is returned as GBK Base64 without the
                    // businesslist wrapper, the same form GetBubanString produces.
                    _returnM.data = Base64Helper.EncodeBase64("gbk", strData);

                }
                else
                {
                    _returnM.msg = "翔晟接口退办失败！";
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                // Failure messages here carry a fixed prefix ahead of the exception text, unlike
                // the other operations.
                _returnM.msg = "翔晟接口退办失败：" + ex.Message;
            }
            return _returnM;
        }
        #endregion

        #region 写章

        /// <summary>
        /// 写章
        /// </summary>
        /// <param name="bstrApplyData"></param>
        /// <returns></returns>
        public static RetEntity<object> Write(string bstrApplyData)
        {
            // Passes bstrApplyData to the operator as given, with no encoding or wrapping here, so
            // the caller must supply it in its final form.
            RetEntity<object> _returnM = new RetEntity<object>();
            try
            {
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //设置服务参数（url、秘钥）
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);

                bool a = p.XS_API_WriteSealInfos(bstrApplyData);
                LogHelper.WriteLog("写章结果", a.ToString());
                // The boolean from the operator is the only outcome; it is logged, then mapped to
                // code 200 or a failure message.
                if (a)
                {
                    _returnM.code = "200";
                    _returnM.msg = "写章成功！";
                }
                else
                {
                    _returnM.msg = "写章失败！";
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex.Message;
            }
            return _returnM;
        }

        #endregion

        /// <summary>
        /// Posts fpEntity as JSON to the invoicing URL and reads the JSON reply as XS_FpEntity. On
        /// status "200" with data, it writes into fpEntity through ref the four invoice
        /// identifiers, a state of 9 and the current local time as yyyy-MM-dd HH:mm:ss. The same
        /// object is returned as data with code 200. Otherwise the reply's msg is returned. An
        /// empty or unparseable reply ends in the catch block, which returns the exception message.
        /// </summary>
        public static RetEntity<MitaVo.YwFpEntity> InvoiceFp(ref MitaVo.YwFpEntity fpEntity)
        {
            RetEntity<MitaVo.YwFpEntity> reModule = new RetEntity<MitaVo.YwFpEntity>();
            try
            {
                //申请开票
                string resultmsg = HttpWebHelper.GetReqData(SealConfig.bstrFpUrl, JsonConvert.SerializeObject(fpEntity), "post", "");
                LogHelper.WriteLog("申请开票结果", resultmsg);
                // A reply whose JSON has no matching keys leaves status null, so it takes the
                // failure branch.
                XS_FpEntity xS_FpEntity = JsonConvert.DeserializeObject<XS_FpEntity>(resultmsg);
                if (xS_FpEntity.status == "200" && xS_FpEntity.data != null)
                {
                    fpEntity.fpqqlsh = xS_FpEntity.data.FPQQLSH;
                    fpEntity.fpDm = xS_FpEntity.data.FP_DM;
                    fpEntity.fpHm = xS_FpEntity.data.FP_HM;
                    fpEntity.pdfUrl = xS_FpEntity.data.PDF_URL;
                    fpEntity.fpstate = "9";
                    fpEntity.fptime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    reModule.code = "200";
                    reModule.data = fpEntity;
                }
                else
                {
                    reModule.msg = xS_FpEntity.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                reModule.msg = ex.Message;
            }
            return reModule;
        }
    }
}
