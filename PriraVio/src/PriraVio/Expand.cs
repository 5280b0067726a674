/*
 * Static helpers behind the order forms. They validate applicant, company, invoice and delivery
 * fields, read ID-card and licence images through ElvaRio APIs, and upload attachments and seal
 * images into OrderFileEntity lists. They also build payment QR codes as data URIs and check
 * whether a locally installed plugin and its files are current. Most remote calls pass
 * Program.configEntity.Access_Token, and EditUser and EditAddress also replace parts of
 * Program.configEntity.userEntity and push it to the user cache. Failures are mostly reported
 * through FormHelper warnings or log entries and turned into false, empty strings, 0/1 flags or
 * partial lists rather than thrown. The plugin check runs TestZhushouNewPlug, which calls CheckVer
 * and IsNormal, and IsNormal relies on CheckFile and ComputeMD5.
 */
using MitaVo;
using SyreRen.File;
using SyreRen.Form;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;

namespace PriraVio
{
    public class Expand
    {
        /// <summary>
        /// 检查经办人
        /// </summary>
        /// <param name="userEntity"></param>
        /// <param name="userOldEntity"></param>
        /// <param name="htFile"></param>
        /// <returns></returns>
        public static bool CheckJbr(UserEntity userEntity, UserEntity userOldEntity, System.Collections.Hashtable htFile)
        {
            if (!FormHelper.ValidateEmpty(userEntity.UserName, "经办人姓名"))
                return false;
            if (!FormHelper.ValidateValue(userEntity.CardID, SyreRen.Common.ValidateHelper.enumValidateType.CARDNO, "证件号码"))
                return false;
            if (!FormHelper.ValidateValue(userEntity.Email, SyreRen.Common.ValidateHelper.enumValidateType.Email, "经办人邮箱"))
                return false;
            if (!FormHelper.ValidateValue(userOldEntity.Phonenumber, SyreRen.Common.ValidateHelper.enumValidateType.Phonenumber, "手机号码"))
                return false;
            // An ID side counts as provided when either a stored URL exists for it or a new file
            // sits under its key (05 or 06); both sides must be provided, so a missing back side
            // fails even when the front is fine.
            if ((string.IsNullOrEmpty(userOldEntity.SfzzmUrl) && !htFile.ContainsKey("05")) ||
                (string.IsNullOrEmpty(userOldEntity.SfzfmUrl) && !htFile.ContainsKey("06")))
            {
                FormHelper.ShowWarning("请上传身份证照片！", "身份证");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查投标人
        /// </summary>
        /// <param name="userOldEntity"></param>
        /// <param name="htFile"></param>
        /// <returns></returns>
        public static bool CheckTbr(UserEntity userOldEntity, System.Collections.Hashtable htFile)
        {
            if (!FormHelper.ValidateEmpty(userOldEntity.UserName, "经办人姓名"))
                return false;
            if (!FormHelper.ValidateValue(userOldEntity.CardID, SyreRen.Common.ValidateHelper.enumValidateType.CARDNO, "证件号码"))
                return false;
            if (!FormHelper.ValidateValue(userOldEntity.Email, SyreRen.Common.ValidateHelper.enumValidateType.Email, "经办人邮箱"))
                return false;
            if ((string.IsNullOrEmpty(userOldEntity.SfzzmUrl) && !htFile.ContainsKey("05")) ||
                (string.IsNullOrEmpty(userOldEntity.SfzfmUrl) && !htFile.ContainsKey("06")))
            {
                FormHelper.ShowWarning("请上传身份证照片！", "身份证");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取身份证相关信息
        /// </summary>
        /// <param name="imgPath"></param>
        /// <param name="name"></param>
        /// <param name="zjhm"></param>
        public static void GetCardInfo(string imgPath, out string name, out string zjhm)
        {
            name = zjhm = string.Empty;
            try
            {
                RetEntity<JObject> retEntity = ElvaRio.BaiduApi.GetCardInfo(imgPath, Program.configEntity.Access_Token);
                // Only code 200 carries usable data; any other code shows retEntity.msg together
                // with a request to enter the values manually.
                if (retEntity.code == "200")
                {
                    JObject jObject = retEntity.data;
                    var image_status = jObject["image_status"].Value<string>();
                    // Fields are read from words_result only when image_status is normal;
                    // otherwise GetImage_StatusName turns the status into the warning text and the
                    // outputs stay empty.
                    if (image_status == "normal")
                    {
                        // A missing key makes the JObject indexer return null, so the chained
                        // access throws and the catch below shows the exception message.
                        name = jObject["words_result"]["姓名"]["words"].Value<string>();
                        zjhm = jObject["words_result"]["公民身份号码"]["words"].ToString();
                    }
                    else
                    {
                        FormHelper.ShowWarning(ElvaRio.BaiduApi.GetImage_StatusName(image_status), "身份证识别失败");
                    }
                }
                else
                {
                    FormHelper.ShowWarning("请手动录入相关信息，报错原因：" + retEntity.msg, "身份证识别失败");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "上传身份证人像面");
            }
        }

        /// <summary>
        /// 获取营业执照相关信息
        /// </summary>
        /// <param name="imgPath"></param>
        /// <param name="name"></param>
        /// <param name="zjhm"></param>
        public static void GetYyzzInfo(string imgPath, out string name, out string zjhm)
        {
            name = zjhm = string.Empty;
            try
            {
                RetEntity<JObject> retEntity = ElvaRio.BaiduApi.GetYyzzInfo(imgPath, Program.configEntity.Access_Token);
                if (retEntity.code == "200")
                {
                    JObject jObject = retEntity.data;
                    name = jObject["name"].Value<string>();
                    zjhm = jObject["zjhm"].ToString();
                }
                else
                {
                    FormHelper.ShowWarning("请手动录入相关信息，报错原因：" + retEntity.msg, "营业执照识别失败");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "上传身份证人像面");
            }
        }

        /// <summary>
        /// 检查单位信息
        /// </summary>
        /// <param name="orderEntity"></param>
        /// <param name="htFile"></param>
        /// <returns></returns>
        public static bool CheckDw(OrderEntity orderEntity, System.Collections.Hashtable htFile)
        {
            if (!FormHelper.ValidateEmpty(orderEntity.cusname, "单位名称"))
                return false;
            if (!FormHelper.ValidateValue(orderEntity.cuszjhm, SyreRen.Common.ValidateHelper.enumValidateType.UNIFIEDCODE, "证件号码"))
                return false;
            if (!htFile.ContainsKey("02"))
            {
                FormHelper.ShowWarning("请上传营业执照！", "营业执照");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取服务包
        /// </summary>
        /// <param name="trafficType"></param>
        /// <param name="packageType"></param>
        /// <param name="itemId"></param>
        /// <param name="year"></param>
        /// <param name="token"></param>
        /// <param name="productType"></param>
        /// <param name="certName"></param>
        /// <param name="sealName"></param>
        /// <returns></returns>
        public static string GetPackageList(string trafficType, string packageType, string itemId, string year, string token, string productType, string certName, string sealName, string useScope = "03")
        {
            string packageJson = "";
            try
            {
                RetEntity<IList<PackageEntity>> retEntity = new RetEntity<IList<PackageEntity>>();
                retEntity = ElvaRio.PackageApi.GetPackageList(trafficType, packageType, itemId, year, token, productType, certName, sealName, useScope);
                if (retEntity.code == "200")
                {
                    // An empty list gets its own warning and leaves packageJson empty, separate
                    // from the API-error warning below.
                    if (retEntity.data.Count == 0)
                    {
                        FormHelper.ShowWarning("未获取到对应的产品包，请联系客服QQ：4000123456！", "产品包获取");
                    }
                    else
                    {
                        packageJson = JsonConvert.SerializeObject(retEntity.data);
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "产品包获取");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "产品包获取");
            }
            return packageJson;
        }

        /// <summary>
        /// 检查发票
        /// </summary>
        /// <param name="orderEntity"></param>
        /// <returns></returns>
        public static bool CheckFp(OrderEntity orderEntity)
        {
            if (orderEntity.needfp == "1")
            {
                if (!FormHelper.ValidateEmpty(orderEntity.gmfMc, "发票抬头"))
                    return false;
                if (!FormHelper.ValidateEmpty(orderEntity.gmfNssbh, "纳税人识别号"))
                    return false;
                if (!FormHelper.ValidateEmpty(orderEntity.gmfDzyx, "接收邮箱"))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 检查寄送
        /// </summary>
        /// <param name="orderEntity"></param>
        /// <returns></returns>
        public static bool CheckSend(OrderEntity orderEntity)
        {
            if (orderEntity.sendLx == "1")
            {
                if (!FormHelper.ValidateEmpty(orderEntity.sendName, "收件人"))
                    return false;
                if (!FormHelper.ValidateEmpty(orderEntity.sendTel, "收件人手机号"))
                    return false;
                if (!FormHelper.ValidateEmpty(orderEntity.sendAddres, "收件地址"))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 获取资料附件
        /// </summary>
        /// <param name="userEntity"></param>
        /// <param name="htFile"></param>
        /// <param name="retSealEntity"></param>
        /// <returns></returns>
        public static List<OrderFileEntity> GetOrderFile(UserEntity userEntity, System.Collections.Hashtable htFile, RetEntity<SyreRen.BrabeNix.XS_API_SealInfo> retSealEntity, out string msg_errorName)
        {
            return GetOrderFile(userEntity, htFile, retSealEntity, null, out msg_errorName);
        }

        /// <summary>
        /// Uploads each file in htFile: the key becomes fileType and the value's ToString is the
        /// local path handed to FileApi.UpLoad. The first non-200 upload sets msg_errorName and
        /// stops the loop, so the list holds only files uploaded before it. An empty msg_errorName
        /// means every upload succeeded. Hashtable key order is not defined, so which files come
        /// before a failure can vary.
        /// </summary>
        public static List<OrderFileEntity> GetOrderFile(System.Collections.Hashtable htFile, out string msg_errorName)
        {
            List<OrderFileEntity> lisOrderFile = new List<OrderFileEntity>();
            try
            {
                msg_errorName = "";
                OrderFileEntity orderFileEntity = new OrderFileEntity();
                foreach (var key in htFile.Keys)
                {
                    // On success the server-side FilePath from the upload replaces the local path
                    // in the entry that goes into the order.
                    RetEntity<FileEntity> retEntity = ElvaRio.FileApi.UpLoad(htFile[key].ToString(), Program.configEntity.Access_Token);
                    if (retEntity.code == "200")
                    {
                        orderFileEntity = new OrderFileEntity();
                        orderFileEntity.fileType = key.ToString();
                        orderFileEntity.filePath = retEntity.data.FilePath;
                        lisOrderFile.Add(orderFileEntity);
                    }
                    else
                    {
                        msg_errorName = "附件上传失败-附件上传";
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(msg_errorName)) return lisOrderFile;
                return lisOrderFile;
            }
            catch (Exception ex)
            {
                msg_errorName = ex.Message + "-附件上传";
                return lisOrderFile;
            }
        }

        /// <summary>
        /// 获取资料附件
        /// </summary>
        /// <param name="userEntity"></param>
        /// <param name="htFile"></param>
        /// <param name="retSealEntity"></param>
        /// <returns></returns>
        public static List<OrderFileEntity> GetOrderFile(UserEntity userEntity, System.Collections.Hashtable htFile, RetEntity<SyreRen.BrabeNix.XS_API_SealInfo> retSealEntity, AlriRo.SealListModel sealList, out string msg_errorName)
        {
            List<OrderFileEntity> lisOrderFile = new List<OrderFileEntity>();
            try
            {
                msg_errorName = "";
                OrderFileEntity orderFileEntity = new OrderFileEntity();
                foreach (var key in htFile.Keys)
                {
                    RetEntity<FileEntity> retEntity = ElvaRio.FileApi.UpLoad(htFile[key].ToString(), Program.configEntity.Access_Token);
                    if (retEntity.code == "200")
                    {
                        orderFileEntity = new OrderFileEntity();
                        orderFileEntity.fileType = key.ToString();
                        orderFileEntity.filePath = retEntity.data.FilePath;
                        lisOrderFile.Add(orderFileEntity);
                    }
                    else
                    {
                        msg_errorName = "附件上传失败-附件上传";
                        break;
                    }
                }
                // An upload failure returns before any ID-card fallback or seal entry is added.
                if (!string.IsNullOrEmpty(msg_errorName)) return lisOrderFile;
                // Hashtable.Contains tests keys, so a side uploaded in this call is not added a
                // second time from the URL stored on userEntity.
                if (!htFile.Contains("05"))
                {
                    //身份证正面
                    orderFileEntity = new OrderFileEntity();
                    orderFileEntity.fileType = "05";
                    orderFileEntity.filePath = userEntity.SfzzmUrl;
                    lisOrderFile.Add(orderFileEntity);
                }
                if (!htFile.Contains("06"))
                {
                    //身份证反面
                    orderFileEntity = new OrderFileEntity();
                    orderFileEntity.fileType = "06";
                    orderFileEntity.filePath = userEntity.SfzfmUrl;
                    lisOrderFile.Add(orderFileEntity);
                }
                // Seal rows are only read when the seal call returned 200 and carried a table; any
                // other code skips this stage without a message.
                if (retSealEntity.code == "200")
                {
                    //印章信息
                    var data = retSealEntity.data;
                    if (data != null && data.sealinfo != null)
                    {
                        var lis = data.sealinfo;
                        foreach (System.Data.DataRow dr in lis.Rows)
                        {
                            orderFileEntity = new OrderFileEntity();
                            // base64 is set to 1 on entries whose filePath holds the row's
                            // sealdata value instead of a path returned by an upload.
                            orderFileEntity.base64 = "1";
                            orderFileEntity.filePath = dr["sealdata"].ToString();
                            var lx = dr["sealname"].ToString();
                            // sealname is split on '-': the first part, prefixed with 2, becomes
                            // fileType and the second becomes fileName, so 3-Finance gives
                            // fileType 23 and fileName Finance. A name without a dash throws on
                            // index 1 and ends the method through the catch.
                            orderFileEntity.fileType = "2" + lx.Split('-')[0];
                            orderFileEntity.fileName =lx.Split('-')[1];
                            lisOrderFile.Add(orderFileEntity);
                        }
                    }
                }
                if (sealList != null)
                {
                    //印章信息
                    var lin = ElvaRio.DicApi.GetDicListByType("pelbevo_orderfile_type", Program.configEntity.Access_Token).data.ToList();
                    foreach (var item in sealList.seallist)
                    {
                        orderFileEntity = new OrderFileEntity();
                        orderFileEntity.base64 = "1";
                        orderFileEntity.filePath = item.sealpic;
                        string sealname = item.sealname;
                        // Only the text after the first dash is kept, so A-B-C becomes B, while a
                        // name with no dash is used whole.
                        if (sealname.Contains("-"))
                        {
                            sealname = sealname.Split('-')[1];
                        }
                        // Takes the first dictionary entry whose label contains the seal name and
                        // whose value starts with 2. First throws when nothing matches, which
                        // aborts the remaining seals through the catch. Contains is a substring
                        // test, so a short name can match a longer label that appears earlier.
                        var tp = lin.Where(u => u.DictLabel.Contains(sealname) && u.DictValue.StartsWith("2")).First().DictValue;
                        orderFileEntity.fileType = tp;
                        orderFileEntity.fileName = sealname;
                        lisOrderFile.Add(orderFileEntity);
                    }
                }
                return lisOrderFile;
            }
            catch (Exception ex)
            {
                msg_errorName = ex.Message + "-附件上传";
                return lisOrderFile;
            }
        }



        /// <summary>
        /// 微信支付
        /// </summary>
        /// <param name="orderid"></param>
        /// <returns></returns>
        public static string CreateBar(string orderid, string paytype)
        {
            string basestr = "";
            try
            {
                if (string.IsNullOrEmpty(paytype))
                {
                    FormHelper.ShowWarning("支付配置错误，请联系客服QQ：4000123456!", "生成支付");
                    return basestr;
                }
                // paytype may list several options and 04_1 is tested before 01, so a value
                // containing both, such as 01,04_1, is sent as 04_1. A value containing neither is
                // rejected before any API call.
                if (paytype.Contains("04_1"))
                {
                    paytype = "04_1";
                }
                else if (paytype.Contains("01"))
                {
                    paytype = "01";
                }
                else
                {
                    FormHelper.ShowWarning("支付配置错误，请联系客服QQ：4000123456!", "生成支付");
                    return basestr;
                }
                RetEntity<object> retEntity = ElvaRio.OrderApi.CreateBar(orderid, Program.configEntity.Access_Token, paytype);
                if (retEntity.code == "200")
                {
                    // retEntity.data is the text encoded into the QR code; the bitmap is turned
                    // into base64 and only prefixed when encoding produced something, so an empty
                    // result stays empty.
                    System.Drawing.Bitmap bitmap = QrCodeHelper.GenByZXingNet(retEntity.data.ToString());
                    basestr = ImageHelper.ImageToBase64(bitmap);
                    if (!string.IsNullOrEmpty(basestr))
                    {
                        basestr = "data:image/png;base64," + basestr;
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "生成支付");
                }
                return basestr;
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "生成支付");
                return basestr;
            }
        }

        /// <summary>
        /// 微信支付
        /// </summary>
        /// <param name="orderid"></param>
        /// <returns></returns>
        public static string CreateBarNew(string accountId, string orderid, string appType)
        {
            string basestr = "";
            try
            {
                RetEntity<object> retEntity = ElvaRio.OrderApi.CreateBarNew(accountId, orderid, appType, Program.configEntity.Access_Token);
                if (retEntity.code == "200")
                {
                    System.Drawing.Bitmap bitmap = QrCodeHelper.GenByZXingNet(retEntity.data.ToString());
                    basestr = ImageHelper.ImageToBase64(bitmap);
                    if (!string.IsNullOrEmpty(basestr))
                    {
                        basestr = "data:image/png;base64," + basestr;
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "生成支付");
                }
                return basestr;
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "生成支付");
                return basestr;
            }
        }

        /// <summary>
        /// 经办人修改
        /// </summary>
        /// <param name="userEntity"></param>
        /// <param name="orderEntity"></param>
        public static void EditUser(UserEntity userEntity, OrderEntity orderEntity)
        {
            userEntity.CardID = orderEntity.jbrCardNo;
            userEntity.Email = orderEntity.jbrEmail;
            userEntity.UserName = orderEntity.jbrName;
            // orderFiles must hold an entry of type 05 and one of type 06; otherwise
            // FirstOrDefault yields null and reading filePath throws out of this method.
            userEntity.SfzzmUrl = orderEntity.orderFiles.Where(u => u.fileType == "05").FirstOrDefault().filePath;
            userEntity.SfzfmUrl = orderEntity.orderFiles.Where(u => u.fileType == "06").FirstOrDefault().filePath;
            RetEntity<UserEntity> retEntityUser = ElvaRio.UserApi.AddUser(userEntity, Program.configEntity.Access_Token);
            if (retEntityUser.code == "200")
            {
                Program.configEntity.userEntity = userEntity;
                ElvaRio.CacheApi.SetUserCache(Program.configEntity);
                if (orderEntity.sendLx == "1")
                {
                    EditAddress(orderEntity);
                }
            }
            else
            {
                FormHelper.ShowWarning(retEntityUser.msg, "经办人信息修改");
            }
        }

        /// <summary>
        /// 地址修改
        /// </summary>
        /// <param name="orderEntity"></param>
        public static void EditAddress(OrderEntity orderEntity)
        {
            try
            {
                AddressEntity addressEntity = Program.configEntity.userEntity.userAddress;
                addressEntity.address = orderEntity.sendAddres;
                addressEntity.mr = "1";
                RetEntity<object> retEntity = ElvaRio.UserApi.AddUserAddress(addressEntity, Program.configEntity.Access_Token);
                if (retEntity.code == "200")
                {
                    RetEntity<AddressEntity> ret = ElvaRio.UserApi.GetUserAddress(Program.configEntity.Access_Token);
                    if(ret.code=="200")
                    {
                        Program.configEntity.userEntity.userAddress = ret.data;
                        //更改缓存
                        ElvaRio.CacheApi.SetUserCache(Program.configEntity);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 除掉字母
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string RemoveLetters(string input)
        {
            return System.Text.RegularExpressions.Regex.Replace(input, "[A-Za-z]", "").Replace(", ", ".");
        }

        /// <summary>
        /// 测试新助手插件
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static int TestZhushouNewPlug(ZhushouNewPlugEntity item)
        {
            int flag = 1;
            try
            {
                if (item != null)
                {
                    if (SyreRen.Reg.RegistryHelper.IsExsit(item.setup))
                    {
                        SyreRen.Log.LogHelper.WriteLog("item.versionpath=" + item.versionpath);
                        if (!string.IsNullOrEmpty(item.versionpath))
                        {
                            //判断版本号是否正确
                            string installedVersion = SyreRen.Reg.RegistryHelper.GetValue(item.versionpath.Split('@')[0], item.versionpath.Split('@')[1]);
                            // CheckVer is true when the installed version is older than the
                            // required one, so the file check only runs for an up-to-date install.
                            if (CheckVer(installedVersion, item.version))
                            {
                                flag = 0;
                            }
                            else
                            {
                                //判断插件文件是否正确 
                                flag = 1;
                                if (!IsNormal(item.filelist))
                                {
                                    flag = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        flag = 0;//插件根本不存在
                    }
                }
                else
                {
                    flag = 0;//插件根本不存在
                }
            }
            catch (Exception ex)
            {
                flag = 1;//检测失败，强行置为1，默认需要更新,插件需要强制更新，每次都需要调用页面更新
                SyreRen.Log.LogHelper.WriteLog(ex.Message, ex);
            }
            return flag;
        }

        /// <summary>
        /// 判断文件是否正确 
        /// </summary>
        /// <param name="lisEntity"></param>
        /// <returns></returns>
        public static bool IsNormal(List<ZhushouPlugFileEntity> lisEntity)
        {
            bool flag = true;
            try
            {
                if (lisEntity.Count > 0)
                {
                    foreach (var item in lisEntity)
                    {
                        if (!CheckFile(item))
                        {
                            flag = false;
                            break;
                        }
                    }
                }
                return flag;
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog(ex.Message, ex);
                return flag;
            }
        }

        /// <summary>
        /// 判断版本号是否相同
        /// true更新   false 不更新
        /// </summary>
        /// <param name="vCur"></param>
        /// <param name="vNew"></param>
        /// <returns></returns>
        public static bool CheckVer(string vCur, string vNew)
        {
            bool flag = false;
            try
            {
                SyreRen.Log.LogHelper.WriteLog("vCur=" + vCur);
                SyreRen.Log.LogHelper.WriteLog("vNew=" + vNew);
                Version version = new Version();
                Version versionNew = new Version();
                // A null input makes RemoveLetters throw here, and the catch leaves the result
                // false.
                bool ret1 = Version.TryParse(RemoveLetters(vCur), out version);
                bool ret2 = Version.TryParse(RemoveLetters(vNew), out versionNew);
                //解析2个都成功的情况下，才去比较，如果解析不成功，可以认为，都不需要更新，因为新版本解析不成功，本身就是一个错误的配置，只需要修复后修改配置文件版本号
                //解析不成功也返回不更新，这里是为了防止 想回退版本的现象
                if (ret1 && ret2)
                {
                    if (version < versionNew)
                    {
                        flag = true;
                    }
                }
                SyreRen.Log.LogHelper.WriteLog("CheckVer=" + flag);
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog(ex.Message, ex);
            }
            return flag;
        }

        /// <summary>
        /// 检查文件Hash
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileHash"></param>
        /// <returns></returns>
        public static bool CheckFileHash(string path, string fileHash)
        {
            bool flag = false;
            try
            {
                if (System.IO.File.Exists(path))
                {
                    if (!string.IsNullOrEmpty(fileHash))
                    {
                        string hash = ComputeMD5(path);
                        if (hash == fileHash.ToLower())
                        {
                            flag = true;
                        }
                        else
                        {
                            System.IO.File.Delete(path);
                        }
                    }
                    else
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(path);
                        if (fi.Length == 0)
                        {
                            System.IO.File.Delete(path);
                        }
                        else
                        {
                            flag = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("CheckFileHash=" + ex.Message, ex);
            }
            return flag;
        }

        /// <summary>
        /// Checks one plugin file on disk: existence first, then its file version if one is
        /// required, then its MD5 if a hash is given. An entry with no path passes without any
        /// check.
        /// </summary>
        public static bool CheckFile(ZhushouPlugFileEntity fileInfoEntity)
        {
            try
            {
                if (string.IsNullOrEmpty(fileInfoEntity.path))
                {
                    return true; ;
                }
                // {sys} expands to the 32-bit system folder (SysWOW64 on 64-bit Windows, System32
                // on 32-bit), and the file name is appended after a backslash.
                string pathInfo = fileInfoEntity.path.Replace("{sys}", Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86)) + "\\" + fileInfoEntity.name;
                string rootpath = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
                // A literal C:\Program Files (x86) prefix is rewritten to the machine's actual
                // 32-bit Program Files folder; the replacement is case-sensitive, so other
                // spellings are left unchanged.
                pathInfo = pathInfo.Replace(@"C:\Program Files (x86)", rootpath);
                if (!System.IO.File.Exists(pathInfo))
                {
                    SyreRen.Log.LogHelper.WriteLog("文件不存在：" + fileInfoEntity.name + "=" + pathInfo);
                    return false;
                }
                if (!string.IsNullOrEmpty(fileInfoEntity.version))
                {
                    //判断文件版本
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(pathInfo);
                    // CheckVer true means the file is older than required. A file without version
                    // info yields a null FileVersion, which CheckVer turns into false, so that
                    // file passes this step.
                    if (CheckVer(fvi.FileVersion, fileInfoEntity.version))
                    {
                        SyreRen.Log.LogHelper.WriteLog("文件版本不对：" + fileInfoEntity.name + "=" + fileInfoEntity.version);
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(fileInfoEntity.fileHash))
                {
                    string fileHash = ComputeMD5(pathInfo);
                    // ComputeMD5 produces lowercase hex, so the expected hash is lowercased before
                    // the comparison.
                    if (fileHash != fileInfoEntity.fileHash.ToLower())
                    {
                        SyreRen.Log.LogHelper.WriteLog("文件hash不对：");
                        SyreRen.Log.LogHelper.WriteLog(fileInfoEntity.name + "=" + fileHash);
                        SyreRen.Log.LogHelper.WriteLog(fileInfoEntity.name + "=" + fileInfoEntity.fileHash);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("CheckFile=" + ex.Message, ex);
                return false;
            }
        }


        /// <summary>
        /// 计算MD5
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string ComputeMD5(string fileName)
        {
            string md5Hex = string.Empty;
            if (System.IO.File.Exists(fileName))
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    MD5 md5 = MD5.Create();
                    byte[] fileMD5 = md5.ComputeHash(fs);
                    md5.Clear();
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = 0; i < fileMD5.Length; i++)
                    {
                        sb.Append(fileMD5[i].ToString("x2"));//加密结果"x2"结果为32位,"x3"结果为48位,"x4"结果为64位
                    }
                    md5Hex = sb.ToString();
                }
            }
            return md5Hex;
        }

        /// <summary>
        /// 判断是否有印章
        /// </summary>
        /// <param name="dllPath"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool IsHasSeal(string dllPath, ref string data)
        {
            bool flag = false;
            try
            {
                AlriRo.SealToolHelper helper = new AlriRo.SealToolHelper(dllPath);
                flag = helper.TORNEZA_IsExistByPath(dllPath);
                if (flag)
                {
                    var obj = helper.TORNEZA_ReadSealsDataPtrByPath(dllPath);
                    data = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(obj);
                    if (string.IsNullOrEmpty(data))
                    {
                        flag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog(ex.Message, ex);
            }
            return flag;
        }

        /// <summary>
        /// 检查服务地址
        /// </summary>
        /// <param name="lis"></param>
        /// <returns></returns>
        public static bool CheckSever(List<string> lis)
        {
            bool flag = false;
            try
            {
                // The first server that answers with ErrorCode 0 wins. A server that throws is
                // logged and skipped, and the next one is tried.
                foreach (var serverUrl in lis)
                {
                    try
                    {
                        string responseJson = SyreRen.Http.HttpWebHelper.GetReqData(serverUrl, "", "get", "");
                        ReturnModel returnObj = JsonConvert.DeserializeObject<ReturnModel>(responseJson);
                        if (returnObj.ErrorCode == 0)
                        {
                            flag = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        SyreRen.Log.LogHelper.WriteLog(ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog(ex.Message, ex);
            }
            return flag;
        }
    }
}
