namespace MitaVo
{
    /// <summary>
    /// 产品发票实体
    /// </summary>
    public class PackageFpEntity
    {
        /// <summary>
        /// 序号
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 包编号
        /// </summary>
        public string productPackageId { get; set; }
        /// <summary>
        /// 发票中显示的内容相对于产品的金额 如 772.55  和分摊金额不一样
        /// </summary>
        public string money { get; set; }
        /// <summary>
        /// 发票类型 如 *计算机润色*电子防伪锁
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 开票人
        /// </summary>
        public string kpuser { get; set; }
    }
}
