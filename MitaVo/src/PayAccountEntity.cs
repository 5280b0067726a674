namespace MitaVo
{
    /// <summary>
    /// accountType holds "01" or "02". The 5% or 6% rate follows from the code and is not stored.
    /// </summary>
    public class PayAccountEntity
    {
        /// <summary>
        /// 支付类型 线上线下
        /// </summary>
        public string payType { get; set; }
        /// <summary>
       /// 账户名称
       /// </summary>
        public string accountName { get; set; }
        /// <summary>
        /// 账户ID
        /// </summary>
        public string accountId { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string itemId { get; set; }
        /// <summary>
        /// 账户类型 01 个人5% ，02 单位6%
        /// </summary>
        public string accountType { get; set; }

    }
}
