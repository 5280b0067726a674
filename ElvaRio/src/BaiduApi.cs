/*
 * Encodes an image file as base64, posts it to one of two server recognition endpoints, and
 * returns the parsed RetEntity<JObject>; it also maps image-status codes to display text. Both
 * request methods follow the same steps: read and encode the image, build a JSON body from a
 * Hashtable, call HttpWebHelper.GetReqData with the caller's token, and deserialize the reply. Any
 * exception, including an unreadable image path, is returned as code "500" with the exception
 * message rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyreRen.Http;
using SyreRen.Log;
using SyreRen.File;
using MitaVo;

namespace ElvaRio
{
    public static class BaiduApi
    {

        /// <summary>
        /// 获取证件类型名称
        /// detail("normal", "识别正常"),
        /// detail("reversed_side", "身份证正反面颠倒"),
        /// detail("non_idcard", "上传的图片中不包含身份证"),
        /// detail("blurred", "身份证模糊"),
        /// detail("other_type_card", "其他类型证照"),
        /// detail("over_exposure", "身份证关键字段反光或过曝"),
        /// detail("over_dark", "身份证欠曝（亮度过低）"),
        /// detail("unknown", "未知状态"),
        /// </summary>
        public static string GetImage_StatusName(string image_status)
        {
            // The table is rebuilt on each call. An image_status outside the eight keys makes the
            // indexer throw KeyNotFoundException, and a null one throws ArgumentNullException, so
            // callers must pass one of these keys.
            Dictionary<string, string> imgDict = new Dictionary<string, string>();
            imgDict.Add("normal", "识别正常");
            imgDict.Add("reversed_side", "身份证正反面颠倒");
            imgDict.Add("non_idcard", "上传的图片中不包含身份证");
            imgDict.Add("blurred", "身份证模糊");
            imgDict.Add("other_type_card", "其他类型证照");
            imgDict.Add("over_exposure", "身份证关键字段反光或过曝");
            imgDict.Add("over_dark", "身份证欠曝（亮度过低）");
            imgDict.Add("unknown", "未知状态");
            return imgDict[image_status].ToString();
        }


        public static RetEntity<JObject> GetCardInfo(string imgPath, string token)
        {
            RetEntity<JObject> ret = new RetEntity<JObject>();
            try
            {
                string base64 =  ImageHelper.ImgToBase64String(imgPath);
                Hashtable ht = new Hashtable();
                // id_card_side is fixed to "front", so this request always describes the front
                // face of the card.
                ht.Add("id_card_side", "front");
                ht.Add("image", base64);
                string postData = JsonConvert.SerializeObject(ht);
                string url = "/dev-api/3td/baiduapi/card";
                string jsonStr = HttpWebHelper.GetReqData(url,postData,"post",token);
                MyLogHelper.WriteLog("", jsonStr, "GetCardInfo");
                // A reply that deserializes to null, such as the body "null", still gives a
                // non-null result with code "500" and no msg.
                ret = JsonConvert.DeserializeObject<RetEntity<JObject>>(jsonStr) ?? new RetEntity<JObject> { code = "500" };
            }
            catch (Exception ex)
            {
                // ret is still the instance created at the top here, because the assignment from
                // the deserializer is the last step that can throw.
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetCardInfo");
            }
            return ret;
        }


        public static RetEntity<JObject> GetYyzzInfo(string imgPath, string token)
        {
            RetEntity<JObject> ret = new RetEntity<JObject>();
            try
            {
                string base64 = ImageHelper.ImgToBase64String(imgPath);
                Hashtable ht = new Hashtable();
                // Unlike GetCardInfo, the body carries only the image, and the raw reply is not
                // logged.
                ht.Add("image", base64);
                string postData = JsonConvert.SerializeObject(ht);
                string url = "/dev-api/3td/baiduapi/Yyzz";
                string jsonStr = HttpWebHelper.GetReqData(url, postData, "post", token);
                ret = JsonConvert.DeserializeObject<RetEntity<JObject>>(jsonStr) ?? new RetEntity<JObject> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetYyzzInfo");
            }
            return ret;
        }
    }
}
