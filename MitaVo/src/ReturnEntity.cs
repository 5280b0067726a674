using System.Collections.Generic;

namespace MitaVo
{
    /// <summary>
    /// A refund request (type 10) or red-invoice request (type 20). Counts and amounts are strings,
    /// so parse them before any arithmetic. Statuses 30, 40 and 70 are rejections, and 80 is the
    /// completed state.
    /// </summary>
    public class ReturnEntity
    {
        /// <summary>
        /// 申请id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 订单ID
        /// </summary>
        public string orderYwId { get; set; }
        /// <summary>
        /// 退款申请类型（10-退款申请 20-开具红票）
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string num { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public string money { get; set; }
        /// <summary>
        /// 原因
        /// </summary>
        public string reason { get; set; }
        /// <summary>
        /// 申请状态（10-待审核 15-供货商受理 20-商务受理 30-供应商驳回 40-商务驳回 60-财务打款 70-财务驳回 80-已完成）
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// sqscode，上传申请单图片后会有该地址
        /// </summary>
        public string sqUrl { get; set; }
        /// <summary>
        /// 申请人Id
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 申请人名称
        /// </summary>
        public string sqUser { get; set; }

        /// <summary>
        /// 退款方式 1-原路退回 2-对公退款 3-支付宝退款 4-微信退款
        /// </summary>
        public string returnType { get; set; }
        /// <summary>
        /// 公司账户
        /// </summary>
        public string zhname { get; set; }
        /// <summary>
        /// 公司银行账户
        /// </summary>
        public string bankzh { get; set; }
        /// <summary>
        /// 开户行
        /// </summary>
        public string kfh { get; set; }

        /// <summary>
        /// Invoices covered by this request. Null unless the caller fills it, so check before
        /// iterating.
        /// </summary>
        public List<YwFpEntity> fpList { get; set; }

        /// <summary>
        /// Businesses covered by this request. Null unless filled.
        /// </summary>
        public List<YwEntity> ywList { get; set; }
        /// <summary>
        /// 退款编号
        /// </summary>
        public string refundid { get; set; }
        /// <summary>
        /// 销售ID
        /// </summary>
        public string adminId { get; set; }
        /// <summary>
        /// 有无业务
        /// </summary>
        public string yws { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public string stje { get; set; }
        /// <summary>
        /// 淘宝订单标志
        /// </summary>
        public string tbywflag { get; set; }
        /// <summary>
        /// 是否有退款金额
        /// </summary>
        public string tkFlag { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string cusname { get; set; }

        /// <summary>
        /// 项目id
        /// </summary>
        public string itemid { get; set; }

        /// <summary>
        /// 项目名字
        /// </summary>
        public string itemName { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        public string ordertype { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary>
        public string createtime { get; set; }


    }
}
