using System.Collections.Generic;

namespace MitaVo
{
    /// <summary>
    /// A category of web links; each entry in zhushouWebList carries this id as its typeId.
    /// </summary>
    public class ZhushouTypeEntity
    {
        /// <summary>
        /// 类型id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 助手ID
        /// </summary>
        public string zhushouId { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 删除
        /// </summary>
        public string delFlag { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public string sort { get; set; }

        /// <summary>
        /// Null unless loaded, so check before iterating.
        /// </summary>
        public List<ZhushouWebEntiy> zhushouWebList { get; set; }

    }
}
