namespace MitaVo
{
    /// <summary>
    /// Link row: returnId holds a ReturnEntity id and fpId holds an invoice id.
    /// </summary>
    public class ReturnFpEntity
    {
        /// <summary>
        /// 退款id
        /// </summary>
        public string returnId { get; set; }
        /// <summary>
        /// 发票id
        /// </summary>
        public string fpId { get; set; }
        /// <summary>
        /// 发票状态（10-申请退款 20-申请红票 30-供应商驳回）
        /// </summary>
        public string fpStatus { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public string jine { get; set; }

    }
}
