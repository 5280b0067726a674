/*
 * Uploads a local file to one of two server endpoints with a token and turns the JSON reply into a
 * result object. Both methods build a relative URI, upload through WebClientHelper, log the raw
 * reply and then deserialize it. Errors do not reach the caller; they come back as code "500" with
 * the exception message.
 */
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;

namespace ElvaRio
{
    public static class FileApi
    {
        /// <summary>
        ///  普通文件上传
        /// </summary>
        public static RetEntity<FileEntity> UpLoad(string fileName, string token)
        {
            RetEntity<FileEntity> rs = new RetEntity<FileEntity>();
            try
            {
                string uri = "/dev-api/file/upload1";
                string result = WebClientHelper.UploadFile(uri, "post", fileName, token);
                MyLogHelper.WriteLog("", result, "UpLoad");
                // An empty reply deserializes to null and gives code "500".
                rs = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<FileEntity>>(result) ?? new RetEntity<FileEntity> { code = "500" };
            }
            catch (Exception err)
            {
                // When an exception is thrown, rs still holds the fresh empty instance, so the
                // error result carries no data from the reply.
                rs.code = "500";
                rs.msg = err.Message;
                MyLogHelper.WriteLog("", err.Message, "UpLoad");
            }
            return rs;

        }

        public static RetEntity<CutFileEntity> UpLoadCut(string fileName, string token, string param)
        {
            RetEntity<CutFileEntity> rs = new RetEntity<CutFileEntity>();
            try
            {
                // The param text is appended unchanged after "?", so the caller must pass an
                // already encoded query string.
                string uri = "/dev-api/file/image/cut?"+ param;
                string result = WebClientHelper.UploadFile(uri, "post", fileName, token);
                MyLogHelper.WriteLog("", result, "UpLoadCut");
                rs = Newtonsoft.Json.JsonConvert.DeserializeObject<RetEntity<CutFileEntity>>(result) ?? new RetEntity<CutFileEntity> { code = "500" };
            }
            catch (Exception err)
            {
                rs.code = "500";
                rs.msg = err.Message;
                MyLogHelper.WriteLog("", err.Message, "UpLoadCut");
            }
            return rs;

        }
    }
}
