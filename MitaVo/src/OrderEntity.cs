using System.Collections.Generic;

namespace MitaVo
{
    /// <summary>
    /// 和服务器交互的订单实体
    /// </summary>
    public class OrderEntity
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderid { get; set; }
        /// <summary>
        /// 订单分类 申领 展期等
        /// </summary>
        public string ordertype { get; set; }
        /// <summary>
        /// 钥匙编号 锁号
        /// </summary>
        public string userCode { get; set; }
        /// <summary>
        /// 钥匙名称
        /// </summary>
        public string qzName { get; set; }
        /// <summary>
        /// 用户账号
        /// </summary>
        public string userid { get; set; }

        /// <summary>
        /// 创建客户账户
        /// </summary>
        public string createUserId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 申办人姓名
        /// </summary>
        public string cusname { get; set; }
        /// <summary>
        /// 证件类型 与业务系统沟通后的代号 如 410000
        /// </summary>
        public string custype { get; set; }
        /// <summary>
        /// 证件类型字符串 如 中国人身份证
        /// </summary>
        public string cuszjlx { get; set; }
        /// <summary>
        /// 证件号码
        /// </summary>
        public string cuszjhm { get; set; }
        /// <summary>
        /// 支付类型
        /// </summary>
        public string payType { get; set; }
        /// <summary>
        /// 制卡服务器无意义
        /// </summary>
        public string needfp { get; set; }
        /// <summary>
        /// 制卡服务器无意义
        /// </summary>
        public string needcafp { get; set; }
        /// <summary>
        /// （必选）产品ID 
        /// </summary>
        public string itemid { get; set; }
        /// <summary>
        /// 产品ID
        /// </summary>
        public string packageid { get; set; }
        /// <summary>
        /// （必选）数量此处为份数
        /// </summary>
        public string num { get; set; }
        /// <summary>
        /// 年限 此处为
        /// </summary>
        public string year { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public string jine { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime { get; set; }
        /// <summary>
        /// 支付时间 线下时间无意义
        /// </summary>
        public string payTime { get; set; }
        /// <summary>
        /// 取证时间 可以为空
        /// </summary>
        public string finishTime { get; set; }
        /// <summary>
        /// （必选）经办人姓名
        /// </summary>
        public string jbrName { get; set; }
        /// <summary>
        /// （必选）经办人电话
        /// </summary>
        public string jbrTelphone { get; set; }
        /// <summary>
        /// （可选）经办人email
        /// </summary>
        public string jbrEmail { get; set; }
        /// <summary>
        /// 经办人证件类型 0：中国大陆身份证 1 港澳身份证 
        /// </summary>
        public string jbrCardType { get; set; }
        /// <summary>
        /// 经办人证件号码
        /// </summary>
        public string jbrCardNo { get; set; }
        /// <summary>
        /// 退款金额
        /// </summary>
        public string returnJine { get; set; }
        /// <summary>
        /// 免费月份
        /// </summary>
        public string freemonth { get; set; }
        /// <summary>
        /// 免费月份
        /// </summary>
        public string freereson { get; set; }
        /// <summary>
        /// 换名时的原名称
        /// </summary>
        public string oldcusname { get; set; }
        /// <summary>
        /// 原单位KEY_NO
        /// </summary>
        public string oldkeyno { get; set; }
        /// <summary>
        /// 换名时候的证书编号
        /// </summary>
        public string oldcetno { get; set; }
        /// <summary>
        /// 单位电话
        /// </summary>
        public string custel { get; set; }
        /// <summary>
        /// (申办人)姓名
        /// </summary>
        public string frname { get; set; }
        /// <summary>
        /// （申办人）证件类型 验证码使用
        /// </summary>
        public string frzjlx { get; set; }
        /// <summary>
        /// （申办人）证件号码 验证码使用
        /// </summary>
        public string frzjhm { get; set; }
        /// <summary>
        /// （申办人）联系方式 验证码使用
        /// </summary>
        public string frlxfs { get; set; }
        /// <summary>
        /// （发票）邮寄方式 快递 上门 自取
        /// </summary>
        public string sendLx { get; set; }
        /// <summary>
        /// （发票）增值税普票税号
        /// </summary>
        public string gmfNssbh { get; set; }
        /// <summary>
        /// （发票）增值税普票抬头
        /// </summary>
        public string gmfMc { get; set; }
        /// <summary>
        /// （发票）增值税普票电话
        /// </summary>
        public string gmfDzdh { get; set; }
        /// <summary>
        /// （发票）增值税普票银行账号
        /// </summary>
        public string gmfYhzh { get; set; }
        /// <summary>
        /// （发票）手机号
        /// </summary>
        public string gmfSjh { get; set; }
        /// <summary>
        /// （发票）电子邮箱
        /// </summary>
        public string gmfDzyx { get; set; }
        /// <summary>
        /// 备注 详细地址（快递地址）
        /// </summary>
        public string bz { get; set; }
        /// <summary>
        /// 收件人 快递
        /// </summary>
        public string sendName { get; set; }
        /// <summary>
        /// 收件人邮编 快递
        /// </summary>
        public string sendCode { get; set; }
        /// <summary>
        /// 收件人电话 快递
        /// </summary>
        public string sendTel { get; set; }
        /// <summary>
        /// 收件人地址 快递
        /// </summary>
        public string sendAddres { get; set; }
        /// <summary>
        /// 受理人ID
        /// </summary>
        public string adminId { get; set; }
        /// <summary>
        /// 客户留言
        /// </summary>
        public string orderCom { get; set; }
        /// <summary>
        /// 快递单号
        /// </summary>
        public string billNo { get; set; }

        /// <summary>
        /// 传输到服务器保存、同时下载证书原图
        /// </summary>
        public List<OrderFileEntity> orderFiles { get; set; }

        /// <summary>
        /// 是否厚数据
        /// </summary>
        public string ishs { get; set; }
        /// <summary>
        /// 换名时候的CSP名称
        /// </summary>
        public string oldcspname { get; set; }
        /// <summary>
        /// 换名时候的有效期
        /// </summary>
        public string olddate { get; set; }
        /// <summary>
        /// 换名时的原项目
        /// </summary>
        public string oldprojectname { get; set; }
        /// <summary>
        /// 产品名称 老系统有此字段 为了和证书客户端兼容
        /// </summary>
        public string itemName { get; set; }

        /// <summary>
        /// 证书类型
        /// </summary>
        public string packageName { get; set; }
        /// <summary>
        /// 共享中心使用
        /// </summary>
        public string glxmName { get; set; }
        /// <summary>
        /// The oldseal fields that follow describe the certificate being replaced. The oldsealywlx
        /// codes "01" to "06" run in the same order as EnumEntity.OrderType 1 to 6; for example,
        /// BgSeal = 4 matches "04". oldsealyqx "02" means two years, while year above is an
        /// unconstrained string.
        /// </summary>
        public string sendNo { get; set; }
        /// <summary>
        /// 旧证书的办理时间
        /// </summary>
        public string oldsealdate { get; set; }

        /// <summary>
        /// 旧证书的生成时间
        /// </summary>
        public string oldsealsdate { get; set; }
        /// <summary>
        /// 换章原[锁]的业务读写证原人员类型 01：经办人 02：法定代表人 03：两级管理员 04：实际控制人
        /// </summary>
        public string oldsealrylx { get; set; }
        /// <summary>
        /// 原业务类型 01:新申办 02:展期 03:换名 04:换章 05:遗失（有钥匙）06:遗失（无钥匙）
        /// </summary>
        public string oldsealywlx { get; set; }
        /// <summary>
        /// 原支付费用
        /// </summary>
        public string oldsealfee { get; set; }
        /// <summary>
        /// 原有效期 01：一年 02：两年 03：三年
        /// </summary>
        public string oldsealyqx { get; set; }
        /// <summary>
        /// 原办理原因
        /// </summary>
        public string oldsealbz { get; set; }
        /// <summary>
        /// 退款原因
        /// </summary>
        public string refResone { get; set; }

        /// <summary>
        /// 用于全国性项目使用，既然省级有混合办理，那就肯定省级没有专属字段
        /// </summary>
        public string rylx { get; set; }
        /// <summary>
        /// 用于全国性项目使用，既然省级有混合办理，那就肯定省级没有专属字段
        /// </summary>
        public string ybsl { get; set; }
        /// <summary>
        /// 订单的扩展字段
        /// </summary>
        public string itemExt { get; set; }
        /// <summary>
        /// 原账户的长度
        /// </summary>
        public string oldkeylength { get; set; }
        /// <summary>
        /// 是否开具机打发票
        /// </summary>
        public bool hasTelCa { get; set; }
        /// <summary>
        /// 审核地区名称
        /// </summary>
        public string shenhe { get; set; }
        /// <summary>
        /// 办理地区名称
        /// </summary>
        public string banli { get; set; }
        /// <summary>
        /// 发货地区名称
        /// </summary>
        public string fahuo { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public string cusId { get; set; }
        /// <summary>
        /// 产品的别名 用于一些打印 and 首页显示
        /// </summary>
        public string packageAliasName { get; set; }
        /// <summary>
        /// 购买方地址
        /// </summary>
        public string gmfDz { get; set; }
        /// <summary>
        /// 购买方电话
        /// </summary>
        public string gmfDh { get; set; }
        /// <summary>
        /// 购买方银行
        /// </summary>
        public string gmfYh { get; set; }
        /// <summary>
        /// 购买方银行账户
        /// </summary>
        public string gmfZh { get; set; }

        /// <summary>
        /// 中创账户钱
        /// </summary>
        public string caSellJe { get; set; }
        /// <summary>
        /// Like jine and returnJine, every amount here is a string. Parse with an invariant culture
        /// before arithmetic, so "772.55" is not misread where the decimal separator is a comma.
        /// </summary>
        public string qzSellJe { get; set; }
        public string suoSellJe { get; set; }
        /// <summary>
        /// 发货人
        /// </summary>
        public string tgrName { get; set; }

        /// <summary>
        /// 订单取消备注
        /// </summary>
        public string qxBz { get; set; }

        /// <summary>
        /// 全新订单新锁构成列表
        /// </summary>
        public List<KeyCAVo> listkey { get; set; }
        /// <summary>
        /// listkey and orderFiles have no initializer, so a new order carries null for both; check
        /// before iterating. ConfigEntity's lists, by contrast, start empty. hasTelCa is the only
        /// bool and defaults to false.
        /// </summary>
        public string jjrName { get; set; }
        public string jjrAddress { get; set; }
        public string jjrTelphone { get; set; }
        public string sendLxName { get; set; }
        public string rzStatus { get; set; }
        /// <summary>
        /// accountName and accountId share names and string types with PayAccountEntity fields, so
        /// values copy across one to one.
        /// </summary>
        public string accountName { get; set; }
        public string accountId { get; set; }
        public string payAccountName { get; set; }
        public string payAccount { get; set; }
        /// <summary>
        /// keyNo sits alongside userCode, whose comment also calls it the lock number. Nothing in
        /// this class ties the two together.
        /// </summary>
        public string keyNo { get; set; }
        public string paymentId { get; set; }
        public string apptype { get; set; }
        public string paymentAccountId { get; set; }
        public string paymentAccountName { get; set; }
        public string paymentAccountApptype { get; set; }
    }

    /// <summary>
    /// One entry of OrderEntity.listkey. All three fields are strings and start null.
    /// </summary>
    public class KeyCAVo
    {
        public string xmid { get; set; }
        public string newno { get; set; }
        public string keyno { get; set; }
    }
}
