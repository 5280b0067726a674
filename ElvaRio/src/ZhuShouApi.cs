/*
 * Turns a set of server endpoints into static calls that each return a RetEntity carrying code,
 * msg and data. Each method builds a relative URL, passes it to HttpWebHelper.GetReqData, and
 * parses the JSON reply with Newtonsoft.Json into the matching RetEntity type. The list methods
 * also hand the raw reply text to CacheHelper.SetCache, one file per list under the Cache folder
 * of Application.StartupPath, but only when the reply code is "200". Each method catches any
 * exception from its try block, turns it into code "500" with the exception message, and writes it
 * to LogHelper. The class holds no fields, so the calls share no state and need no particular
 * order.
 */
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ElvaRio
{
    /// <summary>
    /// 助手升级API
    /// </summary>
    public static class ZhuShouApi
    {
        /// <summary>
        /// 获取助手最新版本号
        /// </summary>
        /// <param name="zhushouId"></param>
        /// <returns></returns>
        public static RetEntity<ZhuShouEntity> GetZhuShouVersion(string zhushouId)
        {
            // This default object is what the caller gets when the request or the parse throws.
            // The catch then fills in code "500" and the message, and data stays at its default.
            var ret = new RetEntity<ZhuShouEntity>();
            try
            {
                // The id goes in as a path segment. An id of 7 gives
                // /dev-api/jshr/zhushouVersion/zhushou/7.
                string url = "/dev-api/jshr/zhushouVersion/zhushou/" + zhushouId;
                // The body is empty and the verb is "get". No token is passed here; AddLog is the
                // only method that sends one.
                var json = HttpWebHelper.GetReqData(url, "", "get");
                // On success, the parsed server reply replaces the default object, so code, msg
                // and data are exactly what the server sent. An empty reply parses to null and
                // gives code "500", here and in every method below.
                ret = JsonConvert.DeserializeObject<RetEntity<ZhuShouEntity>>(json) ?? new RetEntity<ZhuShouEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                // ret is still the default object at this point, because the assignment from the
                // parsed reply never completed.
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "GetZhuShouVersion");
            }
            return ret;
        }
        /// <summary>
        /// 获取最新助手版本信息
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static RetEntity<ZhuShouEntity> GetZhuShouVersionInfo(ZhuShouEntity entity)
        {
            // Holds the single record picked out of a list reply, because this URL answers with a
            // list rather than one object.
            var ret = new RetEntity<ZhuShouEntity>();
            try
            {
                string rerStr = JsonConvert.SerializeObject(entity);
                // Both values go into the query string as they stand. zhushouId 3 and versionIn
                // 1.2 give ...?zhushouId=3&versionIn=1.2.
                string url = "/dev-api/jshr/zhushouVersion/z/list?zhushouId=" + entity.zhushouId + "&versionIn=" + entity.versionIn;
                var json = HttpWebHelper.GetReqData(url, "", "get");
                // The reply is parsed into a list type, not straight into ret, and there is no ??
                // fallback. An empty reply makes ret1 null, the next line throws
                // NullReferenceException, and the catch reports code "500" with that exception's
                // message.
                var ret1 = JsonConvert.DeserializeObject<RetEntity<List<ZhuShouEntity>>>(json);
                // code and msg are copied first, so a non-"200" reply reaches the caller unchanged
                // with data left unset.
                ret.code = ret1.code;
                ret.msg = ret1.msg;
                // Success means the exact text "200"; the code is compared as a string.
                if (ret1.code == "200")
                {
                    if (ret1.data != null && ret1.data.Count > 0)
                    {
                        // Only the first entry is kept. A "200" reply with two records returns the
                        // first and drops the second.
                        ret.data = ret1.data[0];
                    }
                    else
                    {
                        // A "200" reply whose list is null or empty becomes a failure, so a caller
                        // that sees "200" from this method also gets a non-null data.
                        ret.code = "500";
                        ret.msg = "数据为空";
                    }
                }
            }
            catch (Exception ex)
            {
                // Also reached through the null ret1 case above, so "500" here can mean an empty
                // reply as well as a network or parse error.
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "GetZhuShouVersionInfo");
            }
            return ret;
        }

        /// <summary>
        /// 获取助手插件列表
        /// </summary>
        /// <param name="zhushouId"></param>
        /// <returns></returns>
        public static RetEntity<List<ZhushouPlugEntity>> GetZhuShouPlugList(string zhushouId)
        {
            var ret = new RetEntity<List<ZhushouPlugEntity>>();
            try
            {
                // Each list method writes to its own file name under the Cache folder, so the
                // cached lists never overwrite one another.
                string path = Application.StartupPath + "/Cache/zhushouPlug.txt";
                string url = "/dev-api/jshr/zhushouPlug/c/list?zhushouId=" + zhushouId;
                var json = HttpWebHelper.GetReqData(url, "", "get");
                // The fallback object has only code set, so msg and data are left at their
                // defaults when the reply is empty.
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhushouPlugEntity>>>(json) ?? new RetEntity<List<ZhushouPlugEntity>> { code = "500" };
                // The raw reply text is cached, not the parsed object. Any code other than "200",
                // including the "500" fallback, skips SetCache.
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                // If SetCache throws after a good parse, ret already holds the server's reply, so
                // code and msg are overwritten here while data keeps the parsed list.
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "GetZhushouPlugList");
            }
            return ret;
        }

        /// <summary>
        /// 获取助手类型列表
        /// </summary>
        /// <param name="zhushouId"></param>
        /// <returns></returns>
        public static RetEntity<List<ZhushouTypeEntity>> ZhushouTypeList(string zhushouId)
        {
            var ret = new RetEntity<List<ZhushouTypeEntity>>();
            try
            {
                // The same fetch, parse and cache steps as GetZhuShouPlugList, with the type list
                // cached to zhushouType.txt.
                string path = Application.StartupPath + "/Cache/zhushouType.txt";
                string url = "/dev-api/jshr/zhushouType/c/list?zhushouId=" + zhushouId;
                var json = HttpWebHelper.GetReqData(url, "", "get");
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhushouTypeEntity>>>(json) ?? new RetEntity<List<ZhushouTypeEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouTypeList");
            }
            return ret;
        }

        /// <summary>
        /// 助手资源列表
        /// </summary>
        /// <param name="zhushouId"></param>
        /// <returns></returns>
        public static RetEntity<List<ItemEntity>> ZhushouItemList(string zhushouId)
        {
            var ret = new RetEntity<List<ItemEntity>>();
            try
            {
                string path = Application.StartupPath + "/Cache/zhushouItem.txt";
                // The id is a path segment here, as in GetZhuShouVersion, not a query parameter.
                string url = "/dev-api/jshr/item/zhushou/" + zhushouId;
                var json = HttpWebHelper.GetReqData(url, "", "get");
                // The reply is cached to zhushouItem.txt only on "200", the same rule as the other
                // list methods.
                ret = JsonConvert.DeserializeObject<RetEntity<List<ItemEntity>>>(json) ?? new RetEntity<List<ItemEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouItemList");
            }
            return ret;
        }

        /// <summary>
        /// 助手资源列表
        /// </summary>
        /// <param name="zhushouId"></param>
        /// <returns></returns>
        public static RetEntity<List<CAEntity>> ZhushouCAList(string zhushouId)
        {
            var ret = new RetEntity<List<CAEntity>>();
            try
            {
                string path = Application.StartupPath + "/Cache/CAList.txt";
                // The id is sent as a query parameter to the query endpoint, and a "200" reply is
                // cached to CAList.txt.
                string url = "/dev-api/jshr/zhushouCa/query?zhushouId=" + zhushouId;
                var json = HttpWebHelper.GetReqData(url, "", "get");
                ret = JsonConvert.DeserializeObject<RetEntity<List<CAEntity>>>(json) ?? new RetEntity<List<CAEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouCAList");
            }
            return ret;
        }

        /// <summary>
        /// 助手启动通知列表
        /// </summary>
        /// <param name="zhushouId"></param>
        /// <returns></returns>
        public static RetEntity<List<ZhushouRegEntity>> ZhushouRegList(string zhushouId)
        {
            var ret = new RetEntity<List<ZhushouRegEntity>>();
            try
            {
                string path = Application.StartupPath + "/Cache/RegList.txt";
                // The id is a path segment; a "200" reply is cached to RegList.txt.
                string url = "/dev-api/jshr/zcb/zhushou/" + zhushouId;
                var json = HttpWebHelper.GetReqData(url, "", "get");
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhushouRegEntity>>>(json) ?? new RetEntity<List<ZhushouRegEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouRegList");
            }
            return ret;
        }

        /// <summary>
        /// 报菜区域列表
        /// </summary>
        /// <returns></returns>
        public static RetEntity<List<DicEntity>> ZhushouBHQyList()
        {
            var ret = new RetEntity<List<DicEntity>>();
            try
            {
                // The cache file is named after the dictionary type it holds, so the type name
                // appears in both the path and the URL.
                string path = Application.StartupPath + "/Cache/pelbevo_bh_address.txt";
                // This dictionary endpoint sits under system rather than jshr and takes no id, so
                // every caller receives the same list.
                string url = "/dev-api/system/dict/data/type/pelbevo_bh_address";
                var json = HttpWebHelper.GetReqData(url, "", "get");
                ret = JsonConvert.DeserializeObject<RetEntity<List<DicEntity>>>(json) ?? new RetEntity<List<DicEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouBHList");
            }
            return ret;
        }

        /// <summary>
        /// 过滤报菜列表
        /// </summary>
        /// <returns></returns>
        public static RetEntity<List<BHEntity>> ZhushouBHList()
        {
            var ret = new RetEntity<List<BHEntity>>();
            try
            {
                string path = Application.StartupPath + "/Cache/BHList.txt";
                // No id is sent; the server returns one shared list, cached to BHList.txt on
                // "200".
                string url = "/dev-api/jshr/bh/zs/list";
                var json = HttpWebHelper.GetReqData(url, "", "get");
                ret = JsonConvert.DeserializeObject<RetEntity<List<BHEntity>>>(json) ?? new RetEntity<List<BHEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouBHList");
            }
            return ret;
        }

        /// <summary>
        /// 过滤监测列表
        /// </summary>
        /// <returns></returns>
        public static RetEntity<List<JCEntity>> ZhushouJCList()
        {
            var ret = new RetEntity<List<JCEntity>>();
            try
            {
                string path = Application.StartupPath + "/Cache/JCList.txt";
                // Same shape as ZhushouBHList: no id, with a "200" reply cached to JCList.txt.
                string url = "/dev-api/jshr/jc/zs/list";
                var json = HttpWebHelper.GetReqData(url, "", "get");
                ret = JsonConvert.DeserializeObject<RetEntity<List<JCEntity>>>(json) ?? new RetEntity<List<JCEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouJCList");
            }
            return ret;
        }



        /// <summary>
        /// 获取助手链接列表
        /// </summary>
        /// <param name="zhushouId"></param>
        /// <returns></returns>
        public static RetEntity<List<ZhuShouUrlEntity>> ZhuShouUrlList(string zhushouId)
        {
            var ret = new RetEntity<List<ZhuShouUrlEntity>>();
            try
            {
                string path = Application.StartupPath + "/Cache/ZhuShouUrlList.txt";
                // The id is a query parameter; a "200" reply is cached to ZhuShouUrlList.txt.
                string url = "/dev-api/jshr/zhushouUrl/c/list?zhushouId=" + zhushouId;
                var json = HttpWebHelper.GetReqData(url, "", "get");
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhuShouUrlEntity>>>(json) ?? new RetEntity<List<ZhuShouUrlEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhuShouUrlList");
            }
            return ret;
        }

        /// <summary>
        /// 获取助手帮助列表
        /// </summary>
        /// <param name="zhushouId"></param>
        /// <returns></returns>
        public static RetEntity<List<ZhoushouHelpEntity>> ZhuShouHelpList(string zhushouId)
        {
            var ret = new RetEntity<List<ZhoushouHelpEntity>>();
            try
            {
                string path = Application.StartupPath + "/Cache/ZhushouHelpList.txt";
                string url = "/dev-api/jshr/helpbook/c/list";
                // The parsed help list is cached to ZhushouHelpList.txt only when the server
                // reports "200".
                var json = HttpWebHelper.GetReqData(url, "", "get");
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhoushouHelpEntity>>>(json) ?? new RetEntity<List<ZhoushouHelpEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhuShouNewPlugList");
            }
            return ret;
        }


        /// <summary>
        /// 获取助手新增插件列表
        /// </summary>
        /// <param name="zhushouId"></param>
        /// <returns></returns>
        public static RetEntity<List<ZhushouNewPlugEntity>> ZhuShouNewPlugList(string zhushouId)
        {
            var ret = new RetEntity<List<ZhushouNewPlugEntity>>();
            try
            {
                string path = Application.StartupPath + "/Cache/ZhuShouNewPlugList.txt";
                // This endpoint is listAll, and a "200" reply is cached to ZhuShouNewPlugList.txt.
                string url = "/dev-api/jshr/zhushouNewplug/c/listAll?zhushouid=" + zhushouId;
                var json = HttpWebHelper.GetReqData(url, "", "get");
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhushouNewPlugEntity>>>(json) ?? new RetEntity<List<ZhushouNewPlugEntity>> { code = "500" };
                if (ret.code == "200")
                {
                    //缓存数据
                    CacheHelper.SetCache(path, json);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhuShouNewPlugList");
            }
            return ret;
        }


        /// <summary>
        /// 添加Log
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static RetEntity<object> AddLog(ZhuShouLogEntity entity, string token)
        {
            // The reply type is object because callers only need code and msg from a log write.
            var ret = new RetEntity<object>();
            try
            {
                // The whole entity is serialized as the request body. Nothing from this reply is
                // cached.
                string body = JsonConvert.SerializeObject(entity);
                string url = "/dev-api/jshr/zslog/info";
                // The only call that uses "post" and passes a token; GetReqData receives the token
                // as a fourth argument.
                var json = HttpWebHelper.GetReqData(url, body, "post", token);
                ret = JsonConvert.DeserializeObject<RetEntity<object>>(json) ?? new RetEntity<object> { code = "500" };
                // The raw reply is logged after every completed call, success included. The fixed
                // tag comes first and the text second, the reverse of the order used in the other
                // methods' catch blocks.
                LogHelper.WriteLog("AddLogApi", json);
            }
            catch (Exception ex)
            {
                // If the parse had already replaced ret, this overwrites the server's code and msg
                // with "500" and the exception message.
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog("AddLogApi", ex.Message);
            }
            return ret;
        }

    }
}
