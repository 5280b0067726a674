using System;

namespace MitaVo
{
    /// <summary>
    /// Field types differ: state is int and intime is a DateTime, the rest are strings. validtime
    /// must be text in yyyy-MM-dd form. paperNum1 and paperType1 use separate code tables
    /// (1001–1011 versus 1, 4, 5, 21, 23, 25, 29, 30), so never mix them.
    /// </summary>
    public class XsSealEntity
    {
        /// <summary>
        /// 小书id
        /// </summary>
        public string ywid { get; set; }
        /// <summary>
        /// 业务类型(21-自然人签名开通 22-法人签署开通 24-印章企业签名 25-印章个人签名 27-企业签名认证 8-个人非对称签名开通 28-医嘱签署开通...)
        /// </summary>
        public string ywlx { get; set; }
        /// <summary>
        /// 是否邮寄（1-是 0-否）
        /// </summary>
        public string needfp { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// 业务流水号（项目id，创建订单时随机生成UUID，后台生成UUID）
        /// </summary>
        public string businessid { get; set; }
        /// <summary>
        /// 处理状态
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// 项目名
        /// </summary>
        public string projectname { get; set; }
        /// <summary>
        /// 申请客户名称
        /// </summary>
        public string customername { get; set; }
        /// <summary>
        /// 申请客户编码
        /// </summary>
        public string keysn { get; set; }
        /// <summary>
        /// 开通企业全程（非必要，印章服务时使用）
        /// </summary>
        public string ownedEnterprises { get; set; }

        /// <summary>
        /// 企业统一社会信用代码 （业务类型21，22时必填）
        /// </summary>
        public string receivables { get; set; }

        /// <summary>
        /// 有效期 yyyy-MM-dd
        /// </summary>
        public string validtime { get; set; }
        /// <summary>
        /// 提供的支持文件类型（必填）
        /// 1001	统一社会信用代码证书(组织机构代码证书+税务登记证书+营业执照)
        /// 1002	事业单位法人证书
        /// 1003	社会团体法人登记证书
        /// 1004	律师事务所执业许可证(业务类型21时必填)
        /// 1005	基金会法人登记证书
        /// 1006	社会服务机构法人登记证书
        /// 1007	行政机关事业单位法人证书
        /// 1008	军队事业单队法人证书
        /// 1009	宗教活动场所法人登记证书
        /// 1010	农民专业合作社法人登记证书
        /// 1011	其他能证明组织机构独立承担民事责任的证明文件
        /// </summary>
        public string paperNum1 { get; set; }
        /// <summary>
        /// 供应商类型 0-企业 1-个人
        /// </summary>
        public string customerType { get; set; }
        /// <summary>
        /// 社保缴纳联系人
        /// </summary>
        public string contactor { get; set; }
        /// <summary>
        /// 联系人手机号
        /// </summary>
        public string contactorNum { get; set; }
        /// <summary>
        /// 人员类别 企业员工(业务类型21时必填）--征信机构工作人员：位于评级机构的专职管理人员，必须有3年以上的征信工作经历；  
        /// -评级机构工作人员：位于所属机构的专职管理人员，必须有3年以上的评级工作经历
        /// -行业组织工作人员:位于行业协会的专职管理人员，必须有3年以上的行业组织综合管理经验； 
        /// -律所工作人员:位于律师事务所的执业律师，必须为专职律师
        /// </summary>
        public string typesOfPersonnel { get; set; }
        /// <summary>
        /// 企业营业执照（业务类型21时必填）
        /// 1 统一社会信用代码证书(组织机构代码证书+税务登记证书+营业执照)
        /// 21-	营业执照
        /// 4 设立登记证书
        /// 29-	事业单位法人证书（新版）OR 30-事业单位法人证书（旧版）
        /// 5 社会团体法人登记证书
        /// 23-	机关企业事业单位和社会团体的局级以上组织机构代码证
        /// 25-	合伙企业法人营业执照
        /// </summary>
        public string paperType1 { get; set; }

        /// <summary>
        /// 对方印章数据，base64
        /// </summary>
        public string sealdata { get; set; }

        public string remark { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string bz { get; set; } = "";

        public string paytype { get; set; }
        /// <summary>
        /// Holds DateTime.MinValue if never set, so check for it before treating it as a real time.
        /// </summary>
        public DateTime intime { get; set; }
    }
}
