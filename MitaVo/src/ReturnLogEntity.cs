namespace MitaVo
{
    /// <summary>
    /// One row per action on a refund, linked by returnId. status and userType describe the actor
    /// in two separate encodings: text codes (sys, gys, gongsi) and digits (0, 1, 2). Do not swap
    /// them.
    /// </summary>
    public class ReturnLogEntity
    {
        /// <summary>
        /// 退款日志id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 退款id
        /// </summary>
        public string returnId { get; set; }
        /// <summary>
        /// 操作者id
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 类型（sys-系统 gys-供应商 gongsi-管控平台） 
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 操作者类型（0-供应商 1-商务 2-系统）
        /// </summary>
        public string userType { get; set; }
        /// <summary>
        /// 操作者账户
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 备注详情
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 记录创建时间
        /// </summary>
        public string createtime { get; set; }


    }
}
