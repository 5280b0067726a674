namespace MitaVo
{
    /// <summary>
    /// 业务实体类
    /// </summary>
    public class YwEntity
    {
        /// <summary>
        /// 业务Id
        /// </summary>
        public string ywid { get; set; }
        /// <summary>
        /// 订单Id
        /// </summary>
        public string orderId { get; set; }
        /// <summary>
        /// 产品Id
        /// </summary>
        public string productId { get; set; }

        /// <summary>
        /// 状态 10-已提交 ... 400正在下载 410下载完成 420已回收 430已吊销 102逾期已吊销
        ///{1, "已提交"},{2, "正在审核中"},{3, "审核通过"},{4, "待现勘勘验"}, {5, "现勘勘验确认"}, {6, "审核备案"}, {7, "已提交供应商"}, {8, "供应商审核通过"},{9, "供应商已办理"},{10, "供应商办理完成"},
        ///{400, "正在下载"}, {410, "下载完成"}, {420, "已回收"}, {430, "已吊销"},
        ///{99, "关闭"},{100,"退款申请中"}, {101, "已退款"},{102,"逾期已吊销"} 
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 展期 1-3个月 2-6个月 3-9个月 4-12个月 5永久
        /// </summary>
        public string zsPeriod { get; set; }
        /// <summary>
        /// 展期原因（大于等于10个字符）
        /// </summary>
        public string zsReson { get; set; }
        /// <summary>
        /// 申请人ID
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// status and zsPeriod above are numeric codes held in strings, so parse before comparing.
        /// The numeric order of status does not follow processing order: 99–102 come after 10, and
        /// 400–430 are download and revocation states. A range test such as status &gt; 10 is
        /// therefore meaningless. zsReson needs at least 10 characters.
        /// </summary>
        public string keyno { get; set; }
        /// <summary>
        /// 业务办理方式：1-下载 2-补办 3-吊销 4-补办加密证书 5-印章 6-展期 7-代缴费-企业 8-代缴费-个人 9-临时展期 10-临时吊销 20-非对称申请
        /// </summary>
        public string ywFun { get; set; }
        /// <summary>
        /// 项目Id -用于第三方产品区分是哪个项目，field表中皆为9
        /// </summary>
        public string itemId { get; set; }
        /// <summary>
        /// 证书申请的xml-签发证书需要使用
        /// </summary>
        public string caXml { get; set; }
        /// <summary>
        /// 请求申请Requestxml
        /// </summary>
        public string caRequestXml { get; set; }
        /// <summary>
        /// 小书使用拓展字段
        /// </summary>
        public string xsXml { get; set; }

        /// <summary>
        /// Null unless loaded, so check before reading invoice fields.
        /// </summary>
        public YwFpEntity fpinfo { get; set; }

        public string ywType { get; set; }

        public string requesttype { get; set; }

        public string oldCaName { get; set; }

        public string bz { get; set; }

        public string serialno { get; set; }

        public string ywlx { get; set; }
        public string productname { get; set; }
        public string ywlxName { get; set; }
        public string projectname { get; set; }
        public string createTime { get; set; }

        public string updateTime { get; set; }

        /// <summary>
        /// 快管小书
        /// </summary>
        public KGYwEntity ywkg { get; set; }
    }

    /// <summary>
    /// Its status uses its own code table, separate from YwEntity.status. For example, 100 here
    /// means the order was closed, while in YwEntity it means a refund is in progress.
    /// </summary>
    public class KGYwEntity{
  	/// <summary>
  	///申请码
  	/// </summary>
        public string sqcode { get; set; }
  	/// <summary>
  	/// 数量
  	/// </summary>
        public string num { get; set; }
  	/// <summary>
  	/// 第三方认证密钥
  	/// </summary>
        public string keysn { get; set; }
  	/// <summary>
  	/// 申请状态 10-已调用 20-印章制作中 30-印章制作完成 40-订单制作完成 50-订单制作完成（发往物流中） 60-证书已申请 90-证书办理完成 100-订单被关闭 110申请中
  	/// </summary>
        public string status { get; set; }
        /// <summary>
        /// 客户名
        /// </summary>
        public string clientname { get; set; }
    }
}
