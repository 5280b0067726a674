namespace MitaVo
{
    /// <summary>
    /// One web link in the helper. isIe, status and delFlag are string flags. sort is a string, so
    /// text ordering puts "10" before "9" unless it is parsed first.
    /// </summary>
    public class ZhushouWebEntiy
    {
        /// <summary>
        /// 网页id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 网页名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// URL
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// 是否IE内核
        /// </summary>
        public string isIe { get; set; }
        /// <summary>
        /// 分类ID
        /// </summary>
        public string typeId { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 删除
        /// </summary>
        public string delFlag { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public string sort { get; set; }
        /// <summary>
        /// 二次登录URL
        /// </summary>
        public string scurl { get; set; }
    }
}
