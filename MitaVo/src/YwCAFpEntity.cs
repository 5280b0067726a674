namespace MitaVo
{
    /// <summary>
    /// Pairs an order id with a business id.
    /// </summary>
    public class YwCAFpEntity
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        public string orderId { get; set; }
        /// <summary>
        /// YWID
        /// </summary>
        public string ywid { get; set; }


    }
}
