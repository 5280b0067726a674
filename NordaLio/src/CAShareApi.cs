/*
 * Drives a step-by-step electronic seal signing session against a remote service. Each request
 * method fixes the service code electronicSealSignature and a feature code, builds a JSON
 * businessData string, and passes both to a fresh ShareHelper, whose GetRes signs, posts and
 * deserializes the reply. Two public properties carry state between calls: tid, which the caller
 * must assign because no method here sets it, and electronicSealSignatureUserInfoModel, which only
 * GetElectronicSealSignatureUserInfo fills. The calls are meant to run in order: QR code, status
 * polling, user info, seal list, then seal detail, original text upload and signature value. Each
 * request method catches exceptions and returns the message in msg instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NordaLio
{
    public class CAShareApi
    {
        //系统参数
        private ShareSysConifgModel conifgModel;

        /// <summary>
        /// Keeps only the configuration object. Each request method builds its own ShareHelper from
        /// it, so values changed in the configuration between calls are picked up by the next call.
        /// </summary>
        public CAShareApi(ShareSysConifgModel _conifgModel) {
            conifgModel = _conifgModel;
        }

        /// <summary>
        /// 生成登录二维码，拿到二维码跳转APP进行扫码操作
        /// </summary>
        /// <returns></returns>
        public ShareResModel<QRCodeModel> SignatureQrCode()
        {
            // Starts with the model defaults: code "500" and success false. An exception caught
            // below therefore yields a failure result that carries only the message.
            ShareResModel<QRCodeModel> result = new ShareResModel<QRCodeModel>();
            try
            {
                string serviceCode = "electronicSealSignature";
                string featureCode = "generateElectronicSealSignatureQRCode";
                // Guid.ToString() gives 32 hex digits in hyphenated groups, so removing the
                // hyphens leaves a 32-character string. It is only sent and not stored, so this
                // class cannot match it later.
                string signatureData = Guid.NewGuid().ToString().Replace("-", "");//唯一字符串
                //构造请求参数
                string businessData = @"{""signatureData"":""" + signatureData + @"""}";
                // businessData was built by string concatenation, which is fine here because a
                // GUID contains no quote characters.
                ShareHelper helper = new ShareHelper(conifgModel);
                // The returned QRCodeModel carries a tid, but it is not copied into the tid
                // property. The caller has to do that before polling or fetching user info.
                result = helper.GetRes<QRCodeModel>(serviceCode, featureCode, businessData);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }

            return result;
        }
        //临时变量，保存返回的tid
        public string tid { get; set; }
        /// <summary>
        /// 轮询查询二维码状态
        /// </summary>
        /// <returns></returns>
        public ShareResModel<QRCodeScannedStatusModel> queryQRCodeScannedStatus()
        {
            ShareResModel<QRCodeScannedStatusModel> result = new ShareResModel<QRCodeScannedStatusModel>();
            try
            {
                string serviceCode = "electronicSealSignature";
                string featureCode = "queryQRCodeScannedStatus";
                //构造请求参数
                string businessData = @"{""tid"":""" + tid + @"""}";
                // The tid property is concatenated as it stands. If it is still null, the
                // concatenation sends an empty string, and the server's answer decides the result.
                ShareHelper helper = new ShareHelper(conifgModel);
                // Meant to be called repeatedly. Each call is one independent request, and nothing
                // here waits between calls or counts attempts.
                result = helper.GetRes<QRCodeScannedStatusModel>(serviceCode, featureCode, businessData);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }

            return result;
        }

        //临时变量，保存人员信息
        public ElectronicSealSignatureUserInfoModel electronicSealSignatureUserInfoModel {
            // Assigned only by GetElectronicSealSignatureUserInfo after a successful reply.
            // GetUserSeals, GetUserSealInfo and UploadSignatureOriginalText read it without a null
            // check, so calling them first ends in their catch block with a NullReferenceException
            // message.
            get; set;
        }
        /// <summary>
        /// 获取电子签章业务下发的签章相关用户信息
        /// </summary>
        /// <returns></returns>
        public ShareResModel<ElectronicSealSignatureUserInfoModel> GetElectronicSealSignatureUserInfo()
        {
            ShareResModel<ElectronicSealSignatureUserInfoModel> result = new ShareResModel<ElectronicSealSignatureUserInfoModel>();
            try
            {
                string serviceCode = "electronicSealSignature";
                string featureCode = "getElectronicSealSignatureUserInfo";
                //构造请求参数
                string businessData = @"{""tid"":""" + tid + @"""}";
                ShareHelper helper = new ShareHelper(conifgModel);
                var apiRes= helper.GetRes<ElectronicSealSignatureUserInfoModel>(serviceCode, featureCode, businessData);
                // Success needs both code "200" and success true. Only then is the user info
                // cached and the server result returned whole.
                if (apiRes.code == "200" && apiRes.success)
                {
                    //写入Model
                    electronicSealSignatureUserInfoModel = apiRes.data;
                    result = apiRes;
                }
                else {
                    // On failure the result keeps code "500" and null data. Any user info cached
                    // by an earlier call is left unchanged.
                    result.msg = apiRes.msg;//返回失败信息
                }
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 查询用户电子印章名称及Base64图片编码
        /// </summary>
        /// <returns></returns>
        public ShareResModel<List<ElectronicUserSealsInfoModel>> GetUserSeals() {
            ShareResModel<List<ElectronicUserSealsInfoModel>> result = new ShareResModel<List<ElectronicUserSealsInfoModel>>();
            try
            {
                // Every field except tradingSystemCode comes from the cached user info, so this
                // needs a successful GetElectronicSealSignatureUserInfo on the same instance
                // first.
                ElectronicUserSealsParamModel userSealsParam = new ElectronicUserSealsParamModel();
                userSealsParam.tid = electronicSealSignatureUserInfoModel.tid;
                userSealsParam.pid = electronicSealSignatureUserInfoModel.tid;
                userSealsParam.sealBelongType = electronicSealSignatureUserInfoModel.sealSignatureUserType;
                userSealsParam.orgTransactionCode = electronicSealSignatureUserInfoModel.orgTransactionCode;
                userSealsParam.personalTransactionCode = electronicSealSignatureUserInfoModel.personalTransactionCode;
                userSealsParam.idCardHash= electronicSealSignatureUserInfoModel.idCardHash;
                userSealsParam.orgCode = electronicSealSignatureUserInfoModel.orgCode;
                userSealsParam.tradingSystemCode = conifgModel.tradingSystemCode;
                userSealsParam.accessToken= electronicSealSignatureUserInfoModel.accessToken;

                string serviceCode = "electronicSealSignature";
                string featureCode = "getUserSeals";
                //构造请求参数
                string businessData = Newtonsoft.Json.JsonConvert.SerializeObject(userSealsParam);
                ShareHelper helper = new ShareHelper(conifgModel);
                // The raw seal records are mapped below into ElectronicUserSealsInfoModel with
                // display sizes added. result is rebuilt rather than taken from apiRes, so no
                // server msg is passed on in the success case.
                ShareResModel<List<ElectronicUserSealsResultModel>> apiRes = helper.GetRes<List<ElectronicUserSealsResultModel>>(serviceCode, featureCode, businessData);
                if (apiRes.code == "200" && apiRes.success)
                {
                    var res = apiRes.data;
                    var list = new List<ElectronicUserSealsInfoModel>();
                    ElectronicUserSealsInfoModel infoModel = null;
                    // A null data list throws here and is reported through the catch. An empty
                    // list gives an empty but successful result.
                    foreach (var item in res)
                    {
                        infoModel = new ElectronicUserSealsInfoModel();
                        infoModel.sealType = item.sealType;
                        // The image text is copied unchanged; no base64 decoding happens here.
                        infoModel.sealImageBase64 = item.sealImage;
                        infoModel.sealBelongType = item.sealBelongType;
                        infoModel.sealUrl = item.sealUrl;
                        infoModel.sealName = item.sealName;
                        infoModel.sealSn = item.sealSn;

                        SealTypeEnum sealModel = helper.GetItem(item.sealType);//通过章的类型获取章的宽和高
                        // Unknown seal types fall back to 113 by 113, the same size as types "01"
                        // and "02". For example, type "03" gets 85 by 85, while an unlisted "09"
                        // gets 113 by 113.
                        if (sealModel == null)
                        {
                            infoModel.width = 113;
                            infoModel.height = 113;
                        }
                        else
                        {
                            infoModel.width = sealModel.widthPx;
                            infoModel.height = sealModel.heightPx;
                        }

                        list.Add(infoModel);
                    }

                    result.data = list;
                    // A successful result has code "200" and success true.
                    result.code = "200";
                    result.success = true;
                }
                else {
                    result.msg=apiRes.msg;//返回失败信息
                }

            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 查询用户某个印章的详情
        /// </summary>
        /// <param name="sealSn"></param>
        /// <returns></returns>
        public ShareResModel<ElectronicUserSealInfoResultModel> GetUserSealInfo(string sealSn)
        {
            ShareResModel<ElectronicUserSealInfoResultModel> result = new ShareResModel<ElectronicUserSealInfoResultModel>();
            try
            {
                // sealSn comes from the caller, for instance one of the sealSn values returned by
                // GetUserSeals. The remaining fields need the cached user info.
                ElectronicUserSealInfoParamModel userSealInfoModel = new ElectronicUserSealInfoParamModel();
                userSealInfoModel.tid = electronicSealSignatureUserInfoModel.tid;
                userSealInfoModel.sealSn = sealSn;
                userSealInfoModel.signatureCertSn = electronicSealSignatureUserInfoModel.signatureCertSn;
                userSealInfoModel.accessToken = electronicSealSignatureUserInfoModel.accessToken;
                userSealInfoModel.caOrgCode = electronicSealSignatureUserInfoModel.caOrgCode;
                
                string serviceCode = "electronicSealSignature";
                string featureCode = "getUserSealInfo";
                //构造请求参数
                string businessData = Newtonsoft.Json.JsonConvert.SerializeObject(userSealInfoModel);
                ShareHelper helper = new ShareHelper(conifgModel);
                ShareResModel<ElectronicUserSealInfoResultModel> apiRes = helper.GetRes<ElectronicUserSealInfoResultModel>(serviceCode, featureCode, businessData);
                // Unlike GetUserSeals, a failed reply is not copied over. The result keeps code
                // "500", success false and a null msg, so callers can only tell failure from the
                // code.
                if (apiRes.code == "200" && apiRes.success)
                {
                    result = apiRes;
                }

            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }

            return result;
        }
        /// <summary>
        /// 上传签名原文，建议用户签章前传方式，防止极端情况下用户信息获取不到，但用户已经完成了签章操作
        /// </summary>
        /// <param name="electronicUserSealsInfoModel"></param>
        /// <param name="oriSignDataBase64"></param>
        /// <returns></returns>
        public ShareResModel<ElectronicUploadSignatureOriginalTextResultModel> UploadSignatureOriginalText(
            ElectronicUserSealsInfoModel electronicUserSealsInfoModel,
            string oriSignDataBase64
            )
        {
            ShareResModel<ElectronicUploadSignatureOriginalTextResultModel> result = new ShareResModel<ElectronicUploadSignatureOriginalTextResultModel>();
            try
            {
                var signatureOriginalTextList = new List<ElectronicSignatureOriginalTexteParam>();
                ElectronicSignatureOriginalTexteParam signModel = new ElectronicSignatureOriginalTexteParam();
                // Only one original text is sent per call. Its id is a new hyphenated 36-character
                // GUID made on every call, so repeating the call uploads the same text under a
                // different id.
                signModel.signatureOriginalTextId = Guid.NewGuid().ToString();//保持唯一性
                signModel.signatureOriginalText = oriSignDataBase64;

                signatureOriginalTextList.Add(signModel);


                ElectronicUploadSignatureOriginalTextParamModel contractParam = new ElectronicUploadSignatureOriginalTextParamModel();
                // tid and pid both come from the tid property, not from the cached user info. The
                // user type, transaction codes and access token come from the cached model, and
                // the seal number and type come from the seal the caller passes in.
                contractParam.tid = tid;
                contractParam.pid = tid;
                contractParam.sealSn = electronicUserSealsInfoModel.sealSn;
                contractParam.sealType = electronicUserSealsInfoModel.sealType;
                contractParam.electronicSignatureUserType = electronicSealSignatureUserInfoModel.sealSignatureUserType;
                contractParam.orgTransactionCode = electronicSealSignatureUserInfoModel.orgTransactionCode;
                contractParam.personalTransactionCode = electronicSealSignatureUserInfoModel.personalTransactionCode;
                contractParam.tradingSystemCode = conifgModel.tradingSystemCode;
                contractParam.accessToken = electronicSealSignatureUserInfoModel.accessToken;
                contractParam.signContinued = "01";
                contractParam.signatureOriginalTextList = signatureOriginalTextList;

                string serviceCode = "electronicSealSignature";
                string featureCode = "uploadSignatureOriginalText";
                //构造请求参数
                string businessData = Newtonsoft.Json.JsonConvert.SerializeObject(contractParam);
                ShareHelper helper = new ShareHelper(conifgModel);
                ShareResModel<ElectronicUploadSignatureOriginalTextResultModel> apiRes = helper.GetRes<ElectronicUploadSignatureOriginalTextResultModel>(serviceCode, featureCode, businessData);
                // A failed reply is handled as in GetUserSealInfo: the server message is dropped
                // and code stays "500".
                if (apiRes.code == "200" && apiRes.success)
                {
                    result = apiRes;
                }

            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 获取原文的签名值
        /// </summary>
        /// <returns></returns>
        public ShareResModel<ElectronicOriginalTextSignatureValueResultModel> GetOriginalTextSignatureValue(string _tid)
        {
            var res = new ShareResModel<ElectronicOriginalTextSignatureValueResultModel>();
            try
            {
                ElectronicOriginalTextSignatureValueParamModel contractParam = new ElectronicOriginalTextSignatureValueParamModel();
                // Uses the tid passed in and neither reads nor changes the tid property or the
                // cached user info, so it works for any transaction id the caller holds.
                contractParam.tid = _tid;

                string serviceCode = "electronicSealSignature";
                string featureCode = "getOriginalTextSignatureValue";
                string businessData = Newtonsoft.Json.JsonConvert.SerializeObject(contractParam);
                ShareHelper helper = new ShareHelper(conifgModel);
                var apiRes= helper.GetRes<ElectronicOriginalTextSignatureValueResultModel>(serviceCode, featureCode, businessData);
                if (apiRes.code == "200" && apiRes.success)
                {
                    res = apiRes;
                }
            }
            catch (Exception ex)
            {
                res.msg = ex.Message;
            }
            return res;
        }
    }
}
