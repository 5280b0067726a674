using System;

namespace MitaVo
{
    /// <summary>
    /// 密钥助手
    /// </summary>
    public class ZhuShouEntity
    {
        /// <summary>
        /// 助手ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// zhushouId
        /// </summary>
        public string zhushouId { get; set; }
        
        /// <summary>
        /// 版本号
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 整数版本
        /// </summary>
        public int versionIn { get; set; }

        /// <summary>
        /// 下载路径
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// Separate from url. Use versionIn for ordering, because as text "1.10" sorts before
        /// "1.9". The flags and sort are strings as well.
        /// </summary>
        public string updateUrl { get; set; }

        /// <summary>
        /// 更新标识
        /// </summary>
        public String isUpdate { get; set; }
        /// <summary>
        /// 是否强制更新
        /// </summary>
        public String updateType { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public String status { get; set; }

        /// <summary>
        /// 删除标识
        /// </summary>
        public String delFlag { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public String memo { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public String sort { get; set; }

        /// <summary>
        /// 版本hash
        /// </summary>
        public string fileHash { get; set; }
    }
}
