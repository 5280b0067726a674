namespace NordaLio.Model
{
    /// <summary>
    /// 文档信息
    /// </summary>
    public class PdfInfoModel
    {
        /// <summary>
        /// 签章数
        /// </summary>
        public int sealnums { get; set; }
        /// <summary>
        /// 页数
        /// </summary>
        public int pagenums { get; set; }
        /// <summary>
        /// 第一页高度
        /// </summary>
        public float height { get; set; }
        /// <summary>
        /// 第一页宽度
        /// </summary>
        public float width { get; set; }
    }
}
