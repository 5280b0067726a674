/*
 * Two-step session-key decryption confirmed on a phone. The init call asks AppHelper for a QR code
 * of request type '31' carrying the JSON-serialized parameters, and returns the code image in
 * base64 plus its uuid. The final call is then repeated with that uuid until the XML result can be
 * read.
 */
using Newtonsoft.Json;
using SyreRen.SytaVan;
using SyreRen.Xml;

namespace ZaldaTo
{
    class ZcdHelper
    {
        /// <summary>
        ///  seesonkey 解密初始化
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ReturnModel SOF_DecryptSessionKeyInit(DecryptSessionKeyInitParam model)
        {
            ReturnModel result = new ReturnModel();
            AppQrModel qrModel = AppHelper.GetQrCode("31", JsonConvert.SerializeObject(model));
            if (qrModel == null)
            {
                result.ErrorMsg = "生成二维码失败";
                return result;
            }
            DecryptSessionKeyInitModel initModel = new DecryptSessionKeyInitModel();
            initModel.errcode = "0";
            // The QR image encodes only the uuid, which is also returned as param for the later
            // SOF_DecryptSessionKeyFinal call.
            initModel.bs64qrcodeimg = AppHelper.ToBase64(AppHelper.GenByZXingNet(qrModel.uuid));
            initModel.param = qrModel.uuid;
            result.Status = 1;
            result.ErrorCode = 0;
            result.Result = initModel;
            return result;
        }

        /// <summary>
        /// seesonkey查询最终解密结果
        /// </summary>
        /// <param name="bstrparams"></param>
        /// <returns></returns>
        public static ReturnModel SOF_DecryptSessionKeyFinal(string bstrparams)
        {
            ReturnModel result = new ReturnModel();
            string type, code, msg;
            string xml = AppHelper.QueryQRResult(bstrparams, out type, out code, out msg);
            DecryptSessionKeyInitModel finalModel = XmlHelper.DESerializer<DecryptSessionKeyInitModel>(xml);
            if (finalModel == null)
            {
                // A null parse, such as when no result XML has arrived yet, is reported as waiting
                // when the query code is '200', and otherwise with the query's message.
                result.ErrorMsg = code == "200" ? "等待手机确认" : msg;
                return result;
            }
            // int.Parse on errcode is not guarded, so a non-numeric value throws to the caller.
            // Status is 1 only when errcode is 0.
            result.ErrorCode = int.Parse(finalModel.errcode);
            result.Status = result.ErrorCode == 0 ? 1 : 0;
            result.Result = finalModel.data;
            return result;
        }

    }
}
