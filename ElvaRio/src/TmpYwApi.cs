/*
 * Calls the server endpoints for temporarily stored key-opening requests: checking a key number,
 * saving a request, listing requests for review, reviewing, deleting and listing files. Each
 * method builds a path under /dev-api/jshr and calls HttpWebHelper.GetReqData with a JSON or empty
 * body and the caller's token. The reply is deserialized into a RetEntity of the expected type.
 * Any exception is logged with LogHelper and returned as code "500" with its message. The methods
 * are independent and keep no state.
 */
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ElvaRio
{
    public class TmpYwApi
    {
        #region 开通Key

        /// <summary>
        /// 查询KEYNO是否经办过
        /// </summary>
        /// <param name="keyno"></param>
        /// <returns></returns>
        public static RetEntity<string> CheckKeyNo(string keyno, string token)
        {
            // This method returns RetEntity<string>, so the reply's data is deserialized as a
            // string and not as an object.
            RetEntity<string> retdata = new RetEntity<string>();
            try
            {
                // The key number is the last path segment, and the request is a GET with an empty
                // body.
                string url = "/dev-api/jshr/userukey/check/" + keyno;
                string retData = HttpWebHelper.GetReqData(url, "", "get", token);
                retdata = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<string>>(retData) ?? new RetEntity<string> { code = "500" };
            }
            catch (Exception ex)
            {
                retdata.code = "500";
                retdata.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return retdata;
        }

        /// <summary>
        /// 开通暂存申请
        /// </summary>
        /// <param name="tmpYwEntity"></param>
        /// <returns></returns>
        public static RetEntity<object> AddTmp(TmpYwEntity tmpYwEntity,string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // The whole entity is posted as JSON to the collection path.
                string jsonData =JsonConvert.SerializeObject(tmpYwEntity);
                string url = "/dev-api/jshr/ywwtempukey";
                string retData = HttpWebHelper.GetReqData(url, jsonData, "post", token);
                retEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };

            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return retEntity;
        }

        /// <summary>
        /// 开通暂存申请 - 信审部审核列表
        /// </summary>
        /// <param name="tmpYwEntity"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<List<TmpYwEntity>> GetShList(TmpYwEntity tmpYwEntity, string token)
        {
            RetEntity<List<TmpYwEntity>> retEntity = new RetEntity<List<TmpYwEntity>>();
            try
            {
                // The filter entity goes in a JSON POST body, not in a query string as the list
                // calls in ReturnApi do.
                string jsonData = JsonConvert.SerializeObject(tmpYwEntity);
                string url = "/dev-api/jshr/ywwtempukey/c/list";
                string retData = HttpWebHelper.GetReqData(url, jsonData, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<TmpYwEntity>>>(retData) ?? new RetEntity<List<TmpYwEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return retEntity;
        }

        /// <summary>
        /// 开通暂存申请-审核
        /// </summary>
        /// <param name="tmpYwEntity"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<object> RecycleTmp(TmpYwEntity tmpYwEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string jsonData = JsonConvert.SerializeObject(tmpYwEntity);
                // The review result travels in the posted entity, and the path names no id.
                string url = "/dev-api/jshr/ywwtempukey/update/tempUkey";
                string retData = HttpWebHelper.GetReqData(url, jsonData, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return retEntity;
        }

        /// <summary>
        /// 区分物理删除
        /// </summary>
        /// <param name="orderid"></param>
        /// <returns></returns>
        public static RetEntity<object> DeleteTmp(string orderid,string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // POST with an empty body, so the order id in the path is the only input. The path
                // is under /order/admin, not /ywwtempukey.
                string jsonData = "";
                string url = "/dev-api/jshr/order/admin/" + orderid;
                string retData = HttpWebHelper.GetReqData(url, jsonData, "post", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(retData) ?? new RetEntity<object> { code = "500" };

            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return retEntity;
        }

        /// <summary>
        /// 获取KEY使用文件列表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static RetEntity<List<TmpFileEntity>> GetFileList(string id, string token)
        {
            RetEntity<List<TmpFileEntity>> retEntity = new RetEntity<List<TmpFileEntity>>();
            try
            {
                string jsonData = "";
                // The id is appended as the last path segment, and the request is a GET with an
                // empty body.
                string url = "/dev-api/jshr/ywwtempukey/file/list/"+id;
                string retData = HttpWebHelper.GetReqData(url, jsonData, "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<List<TmpFileEntity>>>(retData) ?? new RetEntity<List<TmpFileEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, ex);
            }

            return retEntity;
        }


        #endregion
    }
}
