using System.Reflection;
using System.Security.Cryptography;

namespace MitaVo
{
    /// <summary>
    /// 和业务系统交互实体
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class RequestModel
    {
        public string method { get; set; }
        /// <summary>
        /// param is typed object, so any payload fits. The receiver sees whatever shape its runtime
        /// type serializes to.
        /// </summary>
        public object param { get; set; }

    }

    /// <summary>
    /// 统一接口参数-参数字段名必须为sData
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SOF_ReqParam
    {
        /// <summary>
        /// The receiver expects the member name sData, so renaming this property breaks the
        /// exchange.
        /// </summary>
        public string sData { get; set; }
    }

    /// <summary>
    /// 接口写卡参数定义
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SOF_ReqWriteModel
    {
        /// <summary>
        /// Every field is a string, including year and freemonth, so counts must be parsed.
        /// producttype takes "0" or "1".
        /// </summary>
        public string zhushouid { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderid { get; set; }
        /// <summary>
        /// 订单来源
        /// </summary>
        public string ordertype { get; set; }
        /// <summary>
        /// 数量,写死则非年份
        /// </summary>
        public string year { get; set; }
        /// <summary>
        /// 免费月份
        /// </summary>
        public string freemonth { get; set; }
        /// <summary>
        /// 证书产品ID一般情况下是单位或个人ID
        /// </summary>
        public string productid { get; set; }
        /// <summary>
        /// 证书产品名称 必填 如 数安时代金钥匙 个人
        /// </summary>
        public string productname { get; set; }
        /// <summary>
        /// 产品类型 0-对称密钥CA证书1-非对称密钥CA证书
        /// </summary>
        public string producttype { get; set; }
        /// <summary>
        /// 证书模板ID: 目前没用到 如果选定模板 证书获取仍然按国密证书
        /// </summary>
        public string producttmpid { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string cusname { get; set; }
        /// <summary>
        /// 客户证件号
        /// </summary>
        public string cuszjhm { get; set; }
        /// <summary>
        /// 客户证件类型
        /// </summary>
        public string cuszjlx { get; set; }
        /// <summary>
        /// 经办人邮箱
        /// </summary>
        public string jbremail { get; set; }
        /// <summary>
        /// （待确定）具体使用范围在证书里左边文件重合编辑栏上的显示名 zhushou：email 就代表显示邮箱
        /// </summary>
        public string itemid { get; set; }
        /// <summary>
        /// 与订单类型意义相同 为了和业务系统高度匹配划分
        /// </summary>
        public string rylx { get; set; }

        /// <summary>
        /// 证书领取密码
        /// </summary>
        public string pin { get; set; }

        /// <summary>
        /// token 身份认证
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// serialno has no comment or default and starts null like the rest.
        /// </summary>
        public string serialno { get; set; }
    }

    /// <summary>
    /// 接口印章实体
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SOF_SealModel
    {
        /// <summary>
        /// sealtype is a single-digit string, "1" to "3", unlike the two-digit codes used
        /// elsewhere.
        /// </summary>
        public string sealname { get; set; }
        /// <summary>
        /// 1：公章 2：部门专用章 3：合同章
        /// </summary>
        public string sealtype { get; set; }
        /// <summary>
        /// 钥匙端裁剪后的图片
        /// </summary>
        public string sealimg { get; set; }
    }

}
