/*
 * Builds seal requests from an order and a certificate, sends them to a remote apply endpoint, and
 * writes the returned seal data through a local assistant service. GetSealList fills an
 * AlvorioSealServiceEntity with the order holder's details and the certificate fields, adds seal
 * images according to custype, posts it as JSON and returns the deserialized list. WriteFile takes
 * such a list, initialises the assistant, clears any ExtSeal01 to ExtSeal05 files, and then writes
 * each seal's sealasn under its sealtype. The sealtype strings set in GetSealList are therefore
 * the file names that WriteFile deletes and stores.
 */
using SyreRen.Common;
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SyreRen.Alvorio
{
    /// <summary>
    /// 签章助手类
    /// </summary>
    public class AlvorioSealHelper
    {
        /// <summary>
        /// 用印
        /// </summary>
        /// <param name="certificateModel"></param>
        /// <param name="orderEntity"></param>
        /// <param name="labSeal101"></param>
        /// <param name="labSeal102"></param>
        /// <param name="labSeal103"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<List<AlvorioSealServiceSealEntity>> GetSealList(CertificateModel certificateModel, OrderEntity orderEntity, string labSeal101, string labSeal102, string labSeal103,string token)
        {
            // When a step throws, this object is returned with only msg set; on success it is
            // replaced by the server's deserialized response.
            RetEntity<List<AlvorioSealServiceSealEntity>> retEntity = new RetEntity<List<AlvorioSealServiceSealEntity>>();
            try
            {
                //签章参数
                AlvorioSealServiceEntity entity = new AlvorioSealServiceEntity();
                entity.danweiname = orderEntity.cusname;
                entity.unitorgnum = orderEntity.cuszjlx;
                entity.idcardtype = "01";
                entity.idcardno = orderEntity.jbrCardNo;
                // custype "01" maps to usertype "10"; any other value, null included, maps to
                // "20".
                entity.usertype = orderEntity.custype == "01" ? "10" : "20";
                entity.username = orderEntity.jbrName;
                // Certificate content, serial number, device number and validity times are copied
                // as given, with no format check here.
                entity.signcert = certificateModel.Content;
                entity.signcertsn = certificateModel.SerialNumber;
                entity.devicenum = certificateModel.DeviceSN;
                entity.certstartdate = certificateModel.NotBeforeSystemTime;
                entity.certenddate = certificateModel.NotAfterSystemTime;
                // The same custype test chooses the seal set: "01" yields ExtSeal01 plus optional
                // ExtSeal02 and ExtSeal03, and any other value yields ExtSeal04 plus optional
                // ExtSeal05.
                if (orderEntity.custype=="01")  //法定代表人印章
                {
                    entity.seallist = new List<AlvorioSealServiceSealEntity>();
                    AlvorioSealServiceSealEntity entity101 = new AlvorioSealServiceSealEntity();
                    entity101.sealtype = "ExtSeal01";
                    entity101.sealname = "法定代表人公章";
                    // Images are expected as comma-separated text such as a data URI, and index 1
                    // (the text after the first comma) is sent. A labSeal101 with no comma throws
                    // IndexOutOfRangeException and a null one throws NullReferenceException, and
                    // both are caught below.
                    entity101.sealimg = labSeal101.Split(',')[1];
                    entity.seallist.Add(entity101);

                    // labSeal101 is required, while labSeal102 and labSeal103 are skipped when
                    // they are null or empty.
                    if (!string.IsNullOrEmpty(labSeal102))
                    {
                        AlvorioSealServiceSealEntity entity102 = new AlvorioSealServiceSealEntity();
                        entity102.sealtype = "ExtSeal02";
                        entity102.sealname = "法定代表人印鉴";
                        entity102.sealimg = labSeal102.Split(',')[1];
                        entity.seallist.Add(entity102);
                    }
                    //签章签名
                    if (!string.IsNullOrEmpty(labSeal103))
                    {
                        // This is a new object under a reused local name, and it carries the
                        // ExtSeal03 signature image.
                        AlvorioSealServiceSealEntity entity102 = new AlvorioSealServiceSealEntity();
                        entity102.sealtype = "ExtSeal03";
                        entity102.sealname = "法定代表人签名";
                        entity102.sealimg = labSeal103.Split(',')[1];
                        entity.seallist.Add(entity102);
                    }
                }
                else  //个人印章
                {
                    entity.seallist = new List<AlvorioSealServiceSealEntity>();
                    AlvorioSealServiceSealEntity entity101 = new AlvorioSealServiceSealEntity();
                    entity101.sealtype = "ExtSeal04";
                    entity101.sealname = "个人签名";
                    entity101.sealimg = labSeal101.Split(',')[1];
                    entity.seallist.Add(entity101);

                    if (!string.IsNullOrEmpty(labSeal102))
                    {
                        AlvorioSealServiceSealEntity entity102 = new AlvorioSealServiceSealEntity();
                        entity102.sealtype = "ExtSeal05";
                        entity102.sealname = "个人私章";
                        entity102.sealimg = labSeal102.Split(',')[1];
                        entity.seallist.Add(entity102);
                    }
                }

                // The relative path is passed to HttpWebHelper.GetReqData together with the JSON
                // body, method "post" and the caller's token.
                string uri = "/dev-api/3td/xd/seals/apply";
                string ret = HttpWebHelper.GetReqData(uri, JsonConvert.SerializeObject(entity),"post",token);
                // The response must deserialize into a RetEntity holding a seal list; a malformed
                // body throws and is reported through msg.
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<AlvorioSealServiceSealEntity>>>(ret);
            }
            catch (Exception ex)
            {
                // Errors are logged and only the message is returned, so callers must check code
                // instead of expecting an exception.
                LogHelper.WriteLog(ex.Message, ex);
                retEntity.msg = ex.Message;
            }

            return retEntity;
        }

        /// <summary>
        /// 本地写文件
        /// </summary>
        /// <param name="seallist"></param>
        /// <returns></returns>
        public static RetEntity<object> WriteFile(List<AlvorioSealServiceSealEntity> seallist)
        {
            RetEntity<object> retEntity = new RetEntity<object>();

            // The URL is read outside the try block, so a failure in ConfigHelper is not caught
            // here.
            string url = ConfigHelper.GetConfigValue("AlvorioAssistantUrl");
            try
            {
                // Step 1 sends a GET with an empty body; every later step POSTs to the same URL
                // and is told apart only by qrcodetype.
                RetEntity<AlvorioSealResInitEntity> retInit = HttpWebHelper.GetAlvorioData<AlvorioSealResInitEntity>(url,"","get", "");//初始化签章环境
                // Each step ends the method on any code other than "200" and passes that step's
                // msg up.
                if (retInit.code != "200")
                {
                    retEntity.msg = retInit.msg;
                    return retEntity;
                }
                AlvorioSealEntity alvorioSealEntity = new AlvorioSealEntity();
                AlvorioSealQrInfoEntity alvorioSealQrInfoEntity = new AlvorioSealQrInfoEntity();
                // Step 2, "CAInit", must succeed before any file operation runs.
                alvorioSealQrInfoEntity.qrcodetype = "CAInit";
                alvorioSealEntity.body.qrinfo = alvorioSealQrInfoEntity;
                RetEntity<AlvorioSealEntity> retCAInit = HttpWebHelper.GetAlvorioData<AlvorioSealEntity>(url, JsonConvert.SerializeObject(alvorioSealEntity), HTTPMethod.POST.ToString(), "");//CA初始化
                if (retCAInit.code != "200")
                {
                    retEntity.msg = retCAInit.msg;
                    return retEntity;
                }
                //删除印章文件
                for (int i = 1;i<=5;i++)
                {
                    // Step 3 builds the name "ExtSeal0"+i for i from 1 to 5, so i=3 gives
                    // "ExtSeal03", covering every sealtype that GetSealList can produce.
                    alvorioSealEntity = new AlvorioSealEntity();
                    alvorioSealQrInfoEntity = new AlvorioSealQrInfoEntity();
                    alvorioSealQrInfoEntity.qrcodetype = "IsFileExists";
                    AlvorioSealQrInfoExtEntity extEntity = new AlvorioSealQrInfoExtEntity();
                    extEntity.SealFileName = "ExtSeal0"+ i.ToString();
                    alvorioSealQrInfoEntity.ext = extEntity;
                    alvorioSealEntity.body.qrinfo = alvorioSealQrInfoEntity;
                    RetEntity<AlvorioSealEntity> retIsFile = HttpWebHelper.GetAlvorioData<AlvorioSealEntity>(url, JsonConvert.SerializeObject(alvorioSealEntity), HTTPMethod.POST.ToString(), "");//文件是否存在
                    // A delete is attempted only when the check returns code "200" and ext.res
                    // "1"; a failed check counts as file absent and the loop moves on.
                    if (retIsFile.code == "200"&&retIsFile.data.body.qrinfo.ext.res=="1")
                    {
                        alvorioSealEntity = new AlvorioSealEntity();
                        alvorioSealQrInfoEntity = new AlvorioSealQrInfoEntity();
                        alvorioSealQrInfoEntity.qrcodetype = "DeleteFile";
                        // Reusing extEntity makes DeleteFile target the same file name that was
                        // just checked.
                        alvorioSealQrInfoEntity.ext = extEntity;
                        alvorioSealEntity.body.qrinfo = alvorioSealQrInfoEntity;
                        RetEntity<AlvorioSealEntity> retDeleteFile = HttpWebHelper.GetAlvorioData<AlvorioSealEntity>(url, JsonConvert.SerializeObject(alvorioSealEntity), HTTPMethod.POST.ToString(), "");//删除印章文件
                        if (retDeleteFile.code != "200")
                        {
                            retEntity.msg = retDeleteFile.msg;
                            return retEntity;
                        }
                        // A "200" reply whose ext.res is not "1" still aborts with the
                        // delete-failure message.
                        if(retDeleteFile.data.body.qrinfo.ext.res!="1")
                        {
                            retDeleteFile.code = "500";
                            retDeleteFile.msg = "签章删除失败";
                            retEntity.msg = retDeleteFile.msg;
                            return retEntity;
                        }
                    }
                }
                
                //保存印章
                RetEntity<AlvorioSealEntity> retWriteFile = new RetEntity<AlvorioSealEntity>();
                // Step 4 writes the seals in list order, with sealtype as the file name and
                // sealasn as the content, after the old files were cleared above.
                foreach (AlvorioSealServiceSealEntity alvorioSealServiceSealEntity in seallist)
                {
                    alvorioSealEntity = new AlvorioSealEntity();
                    alvorioSealQrInfoEntity = new AlvorioSealQrInfoEntity();
                    alvorioSealQrInfoEntity.qrcodetype = "WriteFile";
                    AlvorioSealQrInfoExtEntity extEntity = new AlvorioSealQrInfoExtEntity();
                    extEntity.SealFileName = alvorioSealServiceSealEntity.sealtype;
                    extEntity.SealAsnData = alvorioSealServiceSealEntity.sealasn;
                    alvorioSealQrInfoEntity.ext = extEntity;
                    alvorioSealEntity.body.qrinfo = alvorioSealQrInfoEntity;
                    retWriteFile = HttpWebHelper.GetAlvorioData<AlvorioSealEntity>(url, JsonConvert.SerializeObject(alvorioSealEntity), HTTPMethod.POST.ToString(), "");//保存印章数据
                    // The loop stops at the first failing write, and seals written before it stay
                    // written.
                    if (retWriteFile.code != "200")
                    {
                        retEntity.msg = retWriteFile.msg;
                        break;
                    }
                    if (retWriteFile.data.body.qrinfo.ext.res != "1")
                    {
                        // Setting code "500" on the local result makes the success check after the
                        // loop fail.
                        retWriteFile.code = "500";
                        retWriteFile.msg = "发章失败";
                        break;
                    }
                }

                // Success depends only on the last write's result, which after a break is the
                // failing one; with an empty seallist no write runs and the outcome rests on a
                // fresh RetEntity's code.
                if (retWriteFile.code == "200")//保存成功
                {
                    retEntity.code = "200";
                }
            }
            catch(Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                retEntity.msg = ex.Message;
            }
            return retEntity;
        }
    }
}
