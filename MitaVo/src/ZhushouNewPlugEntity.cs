using System.Collections.Generic;

namespace MitaVo
{
    /// <summary>
    /// One helper plugin; type is normal or global. sort is an int here but a string in the other
    /// helper classes, so it sorts numerically only here. zhushouid defaults to 0 when not set.
    /// filelist is null unless filled, so check before iterating.
    /// </summary>
    public class ZhushouNewPlugEntity
    {
        /// <summary>
        /// 插件id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 插件名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string img { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 版本路径
        /// </summary>
        public string versionpath { get; set; }
        /// <summary>
        /// 大小
        /// </summary>
        public string size { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 安装包地址
        /// </summary>
        public string downurl { get; set; }
        /// <summary>
        /// 安装
        /// </summary>
        public string setup { get; set; }
        /// <summary>
        /// 命令
        /// </summary>
        public string command { get; set; }
        /// <summary>
        /// 检测
        /// </summary>
        public string test { get; set; }
        /// <summary>
        /// 开启
        /// </summary>
        public string flag { get; set; }
        /// <summary>
        /// 在管理平台显示制定项目的插件
        /// </summary>
        public string show { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int sort { get; set; }
        /// <summary>
        /// 插件类型 normal-助手内置插件 global-全局插件
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 本地路径
        /// </summary>
        public string localpath { get; set; }
        /// <summary>
        /// 卸载路径
        /// </summary>
        public string uninstallpath { get; set; }
        /// <summary>
        /// 助手主键
        /// </summary>
        public int zhushouid { get; set; } = 0;
        /// <summary>
        /// 版本hash
        /// </summary>
        public string fileHash { get; set; }

        /// <summary>
        /// 文件列表
        /// </summary>
        public List<ZhushouPlugFileEntity> filelist { get; set; }
    }
}
