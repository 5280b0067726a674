using MitaVo;
using SyreRen.Common;
using SyreRen.Http;
using Newtonsoft.Json;

namespace SyreRen.KingGrid
{
    /// <summary>
    /// 金格授权查询参数：锁号与保存方式
    /// </summary>
    public class KingGridVerifyParam
    {
        public string KeySN { get; set; }
        public string KGType { get; set; }

        public void SetParam(string kgType)
        {
            KGType = kgType;
        }
    }

    /// <summary>
    /// 金格授权注册参数：注册月份与单位名称
    /// </summary>
    public class KingGridRegisterParam : KingGridVerifyParam
    {
        public string Number { get; set; }
        public string ClientName { get; set; }
    }

    /// <summary>
    /// 金格授权查询结果：是否已注册、授权数据、到期日；type 为该锁注册时的保存方式
    /// </summary>
    public class KingGridVerifyRes
    {
        public bool result { get; set; }
        public string data { get; set; }
        public string expireDate { get; set; }
        public string errMsg { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// 金格授权注册结果：授权数据
    /// </summary>
    public class KingGridRegisterRes
    {
        public bool result { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// 金格签章授权服务（地址取配置 KingGridLicenceUrl）
    /// </summary>
    public static class KingGridRegister
    {
        public static RetEntity<KingGridVerifyRes> VerifyRegistered(KingGridVerifyParam param)
        {
            return Post<KingGridVerifyRes>("verify", param);
        }

        /// <summary>
        /// 查询授权，已注册时 kgType 取其保存方式
        /// </summary>
        public static RetEntity<KingGridVerifyRes> VerifyRegistered(KingGridVerifyParam param, ref string kgType)
        {
            RetEntity<KingGridVerifyRes> ret = VerifyRegistered(param);
            if (ret.code == "200" && ret.data != null && ret.data.result)
            {
                kgType = ret.data.type;
            }
            return ret;
        }

        public static RetEntity<KingGridRegisterRes> BuildAuthRegister(KingGridRegisterParam param)
        {
            return Post<KingGridRegisterRes>("register", param);
        }

        private static RetEntity<T> Post<T>(string action, object param)
        {
            string res = HttpWebHelper.GetReqData(ConfigHelper.GetConfigValue("KingGridLicenceUrl") + action, JsonConvert.SerializeObject(param));
            return JsonConvert.DeserializeObject<RetEntity<T>>(res);
        }
    }
}
