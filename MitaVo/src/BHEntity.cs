/*
 * Property bag for one linked entry with url, type, status, delete flag and image fields. id and
 * sort are ints that default to 0; every string starts null.
 */
namespace MitaVo
{
    /// <summary>
    /// 网站菜单实体
    /// </summary>
    public class BHEntity
    {
        public int id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public string isIe { get; set; }
        public string typeid { get; set; }
        public string typename { get; set; }
        public string status { get; set; }
        public string delFlag { get; set; }
        public string memo { get; set; }
        public string imgUrl { get; set; }
        /// <summary>
        /// sort is an int, so ordering by it is numeric: 2 comes before 10, unlike a string
        /// compare.
        /// </summary>
        public int sort { get; set; }
    }



}
