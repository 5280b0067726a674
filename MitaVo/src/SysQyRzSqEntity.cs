using System.Collections.Generic;

namespace MitaVo
{
    /// <summary>
    /// One enterprise verification application: status 10 is pending, 15 approved, 20 rejected.
    /// Images appear both as single URL fields (yyzzUrl, sfzzm, sfzfm, sqsurl) and as rzImages,
    /// where fileType 1 and 2 match the licence and ID front. These are separate members, and
    /// nothing here keeps them in step.
    /// </summary>
    public class SysQyRzSqEntity
    {
        /// <summary>
        /// 认证申请id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 企业名称
        /// </summary>
        public string qyName { get; set; }
        /// <summary>
        /// 企业税务识别号
        /// </summary>
        public string qyNssbh { get; set; }
        /// <summary>
        /// 企业法人姓名
        /// </summary>
        public string qyFrxm { get; set; }
        /// <summary>
        /// 企业法人身份证
        /// </summary>
        public string qyFrCard { get; set; }
        /// <summary>
        /// 企业开户行-可选
        /// </summary>
        public string qyKhyh { get; set; }
        /// <summary>
        /// 开户账户名称
        /// </summary>
        public string qyKhmc { get; set; }
        /// <summary>
        /// 开户账户支号
        /// </summary>
        public string qyYhzh { get; set; }
        /// <summary>
        /// 营业执照图片
        /// </summary>
        public string yyzzUrl { get; set; }
        /// <summary>
        /// 企业法人身份证正面
        /// </summary>
        public string sfzzm { get; set; }
        /// <summary>
        /// 企业法人身份证反面
        /// </summary>
        public string sfzfm { get; set; }
        /// <summary>
        /// 授权书地址
        /// </summary>
        public string sqsurl { get; set; }
        /// <summary>
        /// 认证人信息
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 单位id
        /// </summary>
        public string qyrzId { get; set; }
        /// <summary>
        /// 认证类型 1-企业认证 2-小微企业认证
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 状态（10-申请中 15-已通过 20-已驳回）
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 申请时间
        /// </summary>
        public string sqTime { get; set; }
        /// <summary>
        /// 审核时间
        /// </summary>
        public string shTime { get; set; }
        /// <summary>
        /// 审核人员
        /// </summary>
        public string shry { get; set; }
        /// <summary>
        /// 方式（1-人员申请 2-管理员通知）
        /// </summary>
        public string shfs { get; set; }
        /// <summary>
        /// 原税号
        /// </summary>
        public string oldnssbh { get; set; }
        /// <summary>
        /// 法人证件类型（大陆身份证-ctc30001001 港澳身份证-ctc30001002 台湾身份证-ctc30001003 外籍护照-ctc30001004）
        /// </summary>
        public string qyFrzjlx { get; set; }
        /// <summary>
        /// 图片集合
        /// </summary>
        public List<SysQyRzImageEntity> rzImages { get; set; }

        /// <summary>
        /// The applicant's personal verification record. Null unless filled.
        /// </summary>
        public sysUserRzEntity sysUserRz { get; set; }
    }
}
