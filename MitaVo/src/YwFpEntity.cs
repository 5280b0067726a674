namespace MitaVo
{
    /// <summary>
    /// 发票实体
    /// </summary>
    public class YwFpEntity
    {
        /// <summary>
        /// 备案产品ID
        /// </summary>
        public string substanceId { get; set; }
        /// <summary>
        /// 业务流水（项目id）
        /// </summary>
        public string businessid { get; set; }

        /// <summary>
        /// 发票id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 订单Id
        /// </summary>
        public string orderid { get; set; }

        /// <summary>
        /// 业务Id
        /// </summary>
        public string ywId { get; set; }

        /// <summary>
        /// 项目Id
        /// </summary>
        public string itemId { get; set; }

        /// <summary>
        /// 包Id
        /// </summary>
        public string productPackageId { get; set; }

        /// <summary>
        /// 价格Id
        /// </summary>
        public string productPackagePriceId { get; set; }

        /// <summary>
        /// 开票产品Id
        /// </summary>
        public string productPackageFpId { get; set; }

        /// <summary>
        /// 开票公司ID
        /// </summary>
        public string fpCompanyId { get; set; }

        /// <summary>
        /// 发票请求流水
        /// </summary>
        public string fpqqlsh { get; set; }

        /// <summary>
        /// 购买方税号
        /// </summary>
        public string gmfNssbh { get; set; }

        /// <summary>
        /// 购买方名称
        /// </summary>
        public string gmfMc { get; set; }

        /// <summary>
        /// 购买方地址、电话
        /// </summary>
        public string gmfDzdh { get; set; }

        /// <summary>
        /// 购买方银行账号
        /// </summary>
        public string gmfYhzh { get; set; }
        /// <summary>
        /// 购买方手机号
        /// </summary>
        public string gmfSjh { get; set; }
        /// <summary>
        /// 购买方电子邮件
        /// </summary>
        public string gmfDzyx { get; set; }
        /// <summary>
        /// 含税价格
        /// </summary>
        public string jshj { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public string hjje { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public string hjse { get; set; }

        /// <summary>
        /// 发票PDF-URL
        /// </summary>
        public string pdfUrl { get; set; }

        /// <summary>
        /// 发票状态
        /// 1-未开票 2-开票中 7-发票冲红 8-作废 9-已开票
        /// </summary>
        public string fpstate { get; set; }

        /// <summary>
        /// 发票开具时间
        /// </summary>
        public string fptime { get; set; }

        /// <summary>
        /// 入库时间
        /// </summary>
        public string intime { get; set; }

        /// <summary>
        /// 是否需要开票1-是 0-否
        /// </summary>
        public string needfp { get; set; }

        /// <summary>
        /// 是否查看过发票1-否 0-是
        /// </summary>
        public string ywstate { get; set; }

        /// <summary>
        /// 发票号码
        /// </summary>
        public string fpHm { get; set; }

        /// <summary>
        /// 发票代码
        /// </summary>
        public string fpDm { get; set; }

        /// <summary>
        /// The amounts above are decimal strings. jshj is the tax-inclusive total, equal to hjje
        /// plus hjse: for example, 100.00 + 6.00 = 106.00. Parse them as decimal, not double, so
        /// cents stay exact.
        /// </summary>
        public string result { get; set; }

        public string notifyurl { get; set; }

        //开票成功状态：9

        public string fpType { get; set; }//发票类型：PDF-增值税票 ELE-电子发票

        public string fplx { get; set; }//发票票种:p-票由税局后去

        public string companyName { get; set; }//税号对应的经营方

        /// <summary>
        /// Defaults to false, so an invoice is not deferred unless this is set. Flags above differ
        /// in encoding: needfp uses 1 for yes, but ywstate uses 1 for not viewed. In fpstate, 9 is
        /// issued, while 7 and 8 end an issued invoice.
        /// </summary>
        public bool deferFlag { get; set; } = false;//是否需要延期开票
    }
}
