using System;
using System.Xml.Serialization;

namespace MitaVo
{
    /// <summary>
    /// All values are strings, and the flags do not share one encoding. status uses 1 for enabled,
    /// but settle uses 1 for not settled and delFlag uses 1 for not deleted. So a record with
    /// delFlag 0 is deleted.
    /// </summary>
    public class ProductEntity
    {
        /// <summary>
        /// 产品Id
        /// </summary>
        public string id { set; get; }
        /// <summary>
        /// 产品名称
        /// </summary>
        public string name { set; get; }
        /// <summary>
        /// 管家产品策略
        /// </summary>
        public string type { set; get; }
        /// <summary>
        /// 是否启用（0-否 1-是）
        /// </summary>
        public string status { set; get; }
        /// <summary>
        /// 供应商清算（1-不清算 0-清算）
        /// </summary>
        public string settle { set; get; }
        /// <summary>
        /// 供应商ID
        /// </summary>
        public string supplierId { set; get; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supplierName { set; get; }
        /// <summary>
        /// 单位ID
        /// </summary>
        public string unit { set; get; }
        /// <summary>
        /// 产品价格
        /// </summary>
        public string price { set; get; }
        /// <summary>
        /// 删除标记（1-否 0-是）
        /// </summary>
        public string delFlag { set; get; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { set; get; }
        /// <summary>
        /// 证书包类型 normal-普通包 single-单证书 serial-序列号包
        /// </summary>
        public string packageType { get; set; }
        /// <summary>
        /// 产品类型 CA-证书产品 NON_CA-非证书产品
        /// </summary>
        public string producttype { get; set; }


        private String adminId { get; set; }
        private String itemId { get; set; }
        private String trafficType { get; set; }
        private String useScope { get; set; }



    }
}
