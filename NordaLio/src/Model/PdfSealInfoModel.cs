using System.Collections.Generic;

namespace NordaLio.Model
{
    /// <summary>
    /// 文档中的一个印章
    /// </summary>
    public class PdfSealInfoModel
    {
        /// <summary>
        /// 签章域名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public int page { get; set; }
        /// <summary>
        /// 左下角横坐标
        /// </summary>
        public float x { get; set; }
        /// <summary>
        /// 左下角纵坐标
        /// </summary>
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
        /// <summary>
        /// 验证结果（ShowYx时）
        /// </summary>
        public List<ValidInfoModel> lis { get; set; }
    }
}
