/*
 * Reads and writes local JSON cache files under the application's Cache folder, and starts
 * background loads through ZhuShouApi. SetZhuShouCache launches independent tasks for those loads
 * plus a cleanup of the uploads folder. Each other method reads one fixed file with
 * CacheHelper.GetCache and deserializes it into a RetEntity. SetUserCache and GetUserCache write
 * and read the user record in that same wrapped shape. The read methods do not throw: an exception
 * becomes code "500" with its message and a log entry. Only GetUserCache checks that its file
 * exists, and only ZhushouUrlCacheList and GetJCCacheList skip parsing empty content.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MitaVo;
using Newtonsoft.Json;
using SyreRen.Log;
using SyreRen.Http;

namespace ElvaRio
{
    public class CacheApi
    {

        /// <summary>
        /// 设置助手缓存
        /// </summary>
        public static void SetZhuShouCache(string zhushouId)
        {
            //缓存payPlug列表
            new Task(() => { ZhuShouApi.GetZhuShouPlugList(zhushouId); }).Start();

            //类型缓存
            new Task(() => { ZhuShouApi.ZhushouTypeList(zhushouId); }).Start();


            //代办项
            new Task(() => { ZhuShouApi.ZhushouItemList(zhushouId); }).Start();

            //根据助手获取CA
            new Task(() => { ZhuShouApi.ZhushouCAList(zhushouId); }).Start();
            //医疗备案被授权企业信息
            new Task(() => { ZhuShouApi.ZhushouBHQyList(); }).Start();


            // Every task here is started but never stored or awaited. They run in no set order,
            // this method returns before they finish, and their exceptions never reach the caller.
            new Task(() => { ZhuShouApi.ZhushouBHList(); }).Start();


            new Task(() => { ZhuShouApi.ZhushouJCList(); }).Start();
           
            
            // The URL, new-guide and help loads take zhushouId, while the two BH loads and the JC
            // load above take no argument.
            new Task(() => { ZhuShouApi.ZhuShouUrlList(zhushouId); }).Start();

            new Task(() => { ZhuShouApi.ZhuShouNewPlugList(zhushouId); }).Start();

            new Task(() => { ZhuShouApi.ZhuShouHelpList(zhushouId); }).Start();
           
            
            // Upload cleanup follows the same unawaited pattern, so it can overlap with the loads
            // above.
            new Task(() => { DelUploadFile(); }).Start();
        }
        /// <summary>
        /// 删除上传文件
        /// </summary>
        public static void DelUploadFile()
        {
            try
            {
                // Only files directly inside StartupPath/uploads are examined. GetFiles is called
                // without a recursive option, so subfolders and their contents are left alone.
                string uploadPath = System.Windows.Forms.Application.StartupPath + "/uploads";
                if (System.IO.Directory.Exists(uploadPath))
                {
                    System.IO.DirectoryInfo dInfo = new System.IO.DirectoryInfo(uploadPath);
                    System.IO.FileInfo[] fis = dInfo.GetFiles();
                    foreach (System.IO.FileInfo fi in fis)
                    {
                        // Files last written more than 24 hours before now are deleted. Example:
                        // at 10:00, a file written at 09:00 the previous day is removed, and one
                        // written at 11:00 the previous day stays.
                        if (fi.LastWriteTime < System.DateTime.Now.AddDays(-1))
                        {
                            // An exception on any file, such as one still held open, ends the
                            // whole loop, so the remaining old files stay until a later call.
                            fi.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog(ex.Message, "DelUploadFile");
            }
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        public static RetEntity<ConfigEntity> GetUserCache()
        {
            RetEntity<ConfigEntity> ret = new RetEntity<ConfigEntity>();
            try
            {
                // This is the same file SetUserCache writes. When it does not exist, the method
                // returns the fresh RetEntity with code unset and data null.
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/User.txt";
                if (System.IO.File.Exists(path))
                {
                    string jsonStr = CacheHelper.GetCache(path);
                    ret = JsonConvert.DeserializeObject<RetEntity<ConfigEntity>>(jsonStr);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message,  "GetUserCache");
            }
            return ret;
            
            
        }

        /// <summary>
        /// 设置用户信息
        /// </summary>
        public static void SetUserCache(ConfigEntity configEntity)
        {
            try
            {
                // The entity is wrapped with code "200" so that GetUserCache can parse it back as
                // RetEntity<ConfigEntity>, and callers can test code as they do for server
                // replies.
                RetEntity<ConfigEntity> ret = new RetEntity<ConfigEntity>();
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/User.txt";
                ret.code = "200";
                ret.data = configEntity;
                string jsonStr = JsonConvert.SerializeObject(ret);
                CacheHelper.SetCache(path, jsonStr);
            }
            catch (Exception ex)
            {
                // Write failures are only logged; the caller gets no signal that the cache was not
                // saved.
                LogHelper.WriteLog(ex.Message,  "SetUserCache");
            }
        }

        /// <summary>
        /// 获取助手插件列表缓存
        /// </summary>
        public static RetEntity<List<ZhushouPlugEntity>> GetZhuShouPlugCacheList()
        {
            RetEntity<List<ZhushouPlugEntity>> ret = new RetEntity<List<ZhushouPlugEntity>>();
         
            try
            {
                // There is no existence or empty-content check before parsing; any exception from
                // reading or parsing becomes code "500".
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/zhushouPlug.txt";
                string jsonStr = CacheHelper.GetCache(path);
                // The parsed object replaces ret entirely, so the result carries whatever code,
                // msg and data were stored in the file.
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhushouPlugEntity>>>(jsonStr);
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "GetZhuShouPlugCacheList");
            }
            return ret;
        }
        /// <summary>
        /// 获取 新手引导
        /// </summary>
        public static RetEntity<List<ZhushouNewPlugEntity>> ZhushouNewPlugList()
        {
            RetEntity<List<ZhushouNewPlugEntity>> ret = new RetEntity<List<ZhushouNewPlugEntity>>();
           
            try
            {
                // Uses the same read-and-parse steps as GetZhuShouPlugCacheList, reading
                // ZhuShouNewPlugList.txt instead.
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/ZhuShouNewPlugList.txt";
                string jsonStr = CacheHelper.GetCache(path);
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhushouNewPlugEntity>>>(jsonStr);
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
        /// 获取助手帮助列表
        /// </summary>
        public static RetEntity<List<ZhoushouHelpEntity>> ZhushouHelpList()
        {
            RetEntity<List<ZhoushouHelpEntity>> ret = new RetEntity<List<ZhoushouHelpEntity>>();

            try
            {
                // Uses the same read-and-parse steps, reading ZhushouHelpList.txt into
                // ZhoushouHelpEntity items.
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/ZhushouHelpList.txt";
                string jsonStr = CacheHelper.GetCache(path);
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhoushouHelpEntity>>>(jsonStr);
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouHelpList");
            }
            return ret;
        }

       
        /// <summary>
        /// Reads zhushouType.txt into ZhushouTypeEntity items using the same read-and-parse steps,
        /// and turns errors into code "500".
        /// </summary>
        public static RetEntity<List<ZhushouTypeEntity>> ZhushouTypeCacheList()
        {
            RetEntity<List<ZhushouTypeEntity>> ret = new RetEntity<List<ZhushouTypeEntity>>();
            try
            {
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/zhushouType.txt";
                string jsonStr = CacheHelper.GetCache(path);
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhushouTypeEntity>>>(jsonStr);
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouTypeCacheList");
            }
            return ret;
        }

        /// <summary>
        /// 政务服务网址
        /// </summary>
        public static RetEntity<List<ZhuShouUrlEntity>> ZhushouUrlCacheList()
        {
            RetEntity<List<ZhuShouUrlEntity>> ret = new RetEntity<List<ZhuShouUrlEntity>>();
            try
            {
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/ZhuShouUrlList.txt";
                string jsonStr = CacheHelper.GetCache(path);
                // Empty content skips parsing, which leaves the fresh RetEntity with code unset
                // and data null. Errors from this method are logged under the tag
                // ZhushouTypeCacheList.
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    ret = JsonConvert.DeserializeObject<RetEntity<List<ZhuShouUrlEntity>>>(jsonStr);
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouTypeCacheList");
            }
            return ret;
        }

        /// <summary>
        /// 代办项缓存
        /// </summary>
        public static RetEntity<List<ItemEntity>> ZhushouItemCacheList()
        {
            RetEntity<List<ItemEntity>> ret = new RetEntity<List<ItemEntity>>();
            try
            {
                // The whole file is parsed as RetEntity<List<ItemEntity>>, so a file written in
                // another shape fails here and returns code "500".
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/zhushouItem.txt";
                string jsonStr = CacheHelper.GetCache(path);
                ret = JsonConvert.DeserializeObject<RetEntity<List<ItemEntity>>>(jsonStr);
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouItemCacheList");
            }
            return ret;
        }
        /// <summary>
        /// Works like ZhushouItemCacheList but reads zhushouTORNEZAItem.txt. Its errors are logged
        /// under the tag ZhushouItemCacheList.
        /// </summary>
        public static RetEntity<List<ItemEntity>> ZhushouTORNEZAItemCacheList()
        {
            RetEntity<List<ItemEntity>> ret = new RetEntity<List<ItemEntity>>();
            try
            {
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/zhushouTORNEZAItem.txt";
                string jsonStr = CacheHelper.GetCache(path);
                ret = JsonConvert.DeserializeObject<RetEntity<List<ItemEntity>>>(jsonStr);
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "ZhushouItemCacheList");
            }
            return ret;
        }

        /// <summary>
        /// Reads CAList.txt. The resulting List&lt;CAEntity&gt; can be passed directly as lis to
        /// CAApi.GetCAEntity.
        /// </summary>
        public static RetEntity<List<CAEntity>> GetCACacheList()
        {
            RetEntity<List<CAEntity>> ret = new RetEntity<List<CAEntity>>();
            try
            {
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/CAList.txt";
                string jsonStr = CacheHelper.GetCache(path);
                ret = JsonConvert.DeserializeObject<RetEntity<List<CAEntity>>>(jsonStr);
            }
            catch(Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "GetCACacheList");
            }
            return ret;
        }
        /// <summary>
        /// Reads RegList.txt into ZhushouRegEntity items using the same read-and-parse steps, and
        /// turns errors into code "500".
        /// </summary>
        public static RetEntity<List<ZhushouRegEntity>> GetRegCacheList()
        {
            RetEntity<List<ZhushouRegEntity>> ret = new RetEntity<List<ZhushouRegEntity>>();
            try
            {
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/RegList.txt";
                string jsonStr = CacheHelper.GetCache(path);
                ret = JsonConvert.DeserializeObject<RetEntity<List<ZhushouRegEntity>>>(jsonStr);
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "GetRegCacheList");
            }
            return ret;
        }

        /// <summary>
        /// 获取医保备案列表
        /// </summary>
        public static RetEntity<List<BHEntity>> GetBHCacheList()
        {
            RetEntity<List<BHEntity>> ret = new RetEntity<List<BHEntity>>();
            try
            {
                // Uses the same read-and-parse steps, reading BHList.txt into BHEntity items.
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/BHList.txt";
                string jsonStr = CacheHelper.GetCache(path);
                ret = JsonConvert.DeserializeObject<RetEntity<List<BHEntity>>>(jsonStr);
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message,  "GetBHCacheList");
            }
            return ret;
        }


        /// <summary>
        /// 获取医保授权企业列表
        /// </summary>
        public static RetEntity<List<DicEntity>> GetBHQyCacheList()
        {
            RetEntity<List<DicEntity>> ret = new RetEntity<List<DicEntity>>();
            try
            {
                // The file name differs from the method name: this method reads
                // pelbevo_bh_address.txt into DicEntity items.
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/pelbevo_bh_address.txt";
                string jsonStr = CacheHelper.GetCache(path);
                ret = JsonConvert.DeserializeObject<RetEntity<List<DicEntity>>>(jsonStr);
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "GetBHQyCacheList");
            }
            return ret;
        }

        /// <summary>
        /// 获取稽查列表
        /// </summary>
        public static RetEntity<List<JCEntity>> GetJCCacheList()
        {
            RetEntity<List<JCEntity>> ret = new RetEntity<List<JCEntity>>();
            // data starts as an empty list, so when the file content is empty callers get an empty
            // list instead of null. A successful parse replaces the whole object, including data.
            ret.data = new List<JCEntity>();
            try
            {
                string path = System.Windows.Forms.Application.StartupPath + "/Cache/JCList.txt";
                string jsonStr = CacheHelper.GetCache(path);
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    ret = JsonConvert.DeserializeObject<RetEntity<List<JCEntity>>>(jsonStr);
                }
            }
            catch (Exception ex)
            {
                // ret is still the pre-filled instance here, because parsing is the last step that
                // can throw, so data stays an empty list alongside code "500".
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message, "GetJCCacheList");
            }
            return ret;
        }
    }
}
