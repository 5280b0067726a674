namespace MitaVo
{
    /// <summary>
    /// rzQyId holds the owning application's id. fileType defines only codes 1 and 2.
    /// </summary>
    public class SysQyRzImageEntity
    {
        /// <summary>
        /// id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 认证id
        /// </summary>
        public string rzQyId { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string imgUrl { get; set; }
        /// <summary>
        /// 图片类型 1-营业执照图片 2-身份证正面
        /// </summary>
        public string fileType { get; set; }
    }
}
