namespace MitaVo
{
    /// <summary>
    /// 小程序业务
    /// </summary>
    public class TmpYwEntity
    {
        /// <summary>
        /// id
        /// </summary>
        public string id {get;set;}
	    /// <summary>
	    /// 订单id
	    /// </summary>
        public string orderid { get; set; }
	    /// <summary>
	    /// 业务办理人ID
	    /// </summary>
        public string handleUserId { get; set; }
	    /// <summary>
	    /// 业务办理人名称
	    /// </summary>
        public string handleUserName { get; set; }
	    /// <summary>
	    /// 业务办理人电话
	    /// </summary>
        public string handleUserTelphone { get; set; }
	    /// <summary>
	    /// 第三方密钥key
	    /// </summary>
        public string keyNo { get; set; }
	    /// <summary>
	    /// 用户ID
	    /// </summary>
        public string userId { get; set; }
	    /// <summary>
	    /// 用户名称
	    /// </summary>
        public string userName { get; set; }
	    /// <summary>
	    /// 身份证/营业执照
	    /// </summary>
        public string userCardNo { get; set; }
	    /// <summary>
	    /// 办理人电话
	    /// </summary>
        public string userTelphone { get; set; }
	    /// <summary>
	    /// 序列号
	    /// </summary>
        public string serialno { get; set; }
	    /// <summary>
	    /// 证书有效期天数
	    /// </summary>
        public string validityDay { get; set; }
	    /// <summary>
	    /// 订单总金额
	    /// </summary>
        public string money { get; set; }
	    /// <summary>
	    /// 支付类型
	    /// </summary>
        public string payType { get; set; }
	    /// <summary>
	    /// 支付账号
	    /// </summary>
        public string account { get; set; }
	    /// <summary>
	    /// 回收状态
	    /// </summary>
        public string recycleStatus { get; set; }
	    /// <summary>
	    /// 吊销状态
	    /// </summary>
        public string revokeStatus { get; set; }
	    /// <summary>
	    /// 退款状态
	    /// </summary>
        public string refundStatue { get; set; }
    }
}
