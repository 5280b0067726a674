namespace MitaVo
{
    /// <summary>
    /// year and price are strings, so parse price with an invariant culture before arithmetic.
    /// zsFlag "01" marks a transfer; any other value, null included, counts as a new purchase.
    /// </summary>
    public class PackageEntity
    {
        public string id { get; set; }
        public string name { get; set; }
        public string trafficType { get; set; }
        public string useScope { get; set; }
        public string status { get; set; }
        public string delFlag { get; set; }
        public string sort { get; set; }
        /// <summary>
        /// 别名
        /// </summary>
        public string alias { get; set; }
        /// <summary>
        /// 对应的ItemID
        /// </summary>
        public string itemId { get; set; }
        /// <summary>
        /// 类型的 CPU USB 用來聯動自動選擇
        /// </summary>
        public string packageType { get; set; }
        /// <summary>
        /// 年限
        /// </summary>
        public string year { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// 是否转赠 01 转赠 其余新买
        /// </summary>
        public string zsFlag { get; set; }
    }
}
