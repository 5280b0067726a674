/*
 * Eleven string fields for one invoice record, all null until set. The fp-prefixed and dw-prefixed
 * groups are separate fields with no link between them in code.
 */
namespace MitaVo
{
    /// <summary>
    /// 发票实体
    /// </summary>
    public class FpEntity
    {
        public string substanceId { get; set; }
        public string id { get; set; }
        public string fpName { get; set; }
        public string fpNssbh { get; set; }
        public string fpDzdh { get; set; }
        public string fpYhzh { get; set; }
        public string fpEmail { get; set; }
        public string dwdz { get; set; }
        public string dwdh { get; set; }
        public string dwyh { get; set; }
        public string dwzh { get; set; }
    }
}
