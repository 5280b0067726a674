namespace MitaVo
{
    /// <summary>
    /// zhushouIds holds several helper ids in one string, and no separator is defined in this
    /// class.
    /// </summary>
    public class ZhushouRegEntity
    {
        /// <summary>
        /// zcbID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 过滤助手ID
        /// </summary>
        public string zhushouIds { get; set; }
        /// <summary>
        /// zcb名
        /// </summary>
        public string zcbName { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public string sort { get; set; }
    }
}
