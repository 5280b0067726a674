/*
 * Seven string fields. Because sort is a string, ordering on it is textual, so "10" comes before
 * "9".
 */
namespace MitaVo
{
    public class JCEntity
    {
        public string id { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        /// <summary>
        /// 01项目 03证书
        /// </summary>
        public string type { get; set; }
        public string status { get; set; }
        /// <summary>
        /// 替换文字
        /// </summary>
        public string memo { get; set; }
        public string sort { get; set; }
    }
}
