using System.Collections.Generic;

namespace SyreRen.KingGrid
{
    /// <summary>
    /// 金格参数/返回值：{type, value}
    /// </summary>
    public class KGParamModel<T>
    {
        public string type { get; set; } = "BSTR";
        public T value { get; set; }
    }

    /// <summary>
    /// 金格读取签章信息结果
    /// </summary>
    public class KGKeyInfoModel
    {
        public bool result { get; set; }
    }

    /// <summary>
    /// 金格写入结果
    /// </summary>
    public class KGWriteModel
    {
        public bool result { get; set; }
        public int errcode { get; set; }
        public string errmsg { get; set; }
    }

    /// <summary>
    /// 金格GetInterface请求
    /// </summary>
    public class KGReqGetInterfaceModel
    {
        public string usercode { get; set; }
    }

    /// <summary>
    /// 金格函数调用
    /// </summary>
    public class KGMethodCall<T>
    {
        public string caller { get; set; }
        public string function { get; set; }
        public List<KGParamModel<T>> @params { get; set; }
    }

    /// <summary>
    /// 金格MethodCall请求
    /// </summary>
    public class KGReqMethodCallModel<T>
    {
        public KGMethodCall<T> MethodCall { get; set; }
        public string usercode { get; set; }
    }
}
