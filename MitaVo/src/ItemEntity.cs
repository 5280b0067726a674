namespace MitaVo
{
    /// <summary>
    /// 适用项目实体
    /// </summary>
    public class ItemEntity
    {
        /// <summary>
        /// Every field is a string, sort included, so "10" sorts before "9" unless parsed.
        /// onlinFlag uses "01"/"02", but payType uses single digits "0" to "3".
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public string sort { get; set; }
        /// <summary>
        /// 扩展参数 用于智联接入，近期三权力区分
        /// </summary>
        public string ext { get; set; }
        /// <summary>
        /// Per their comments, the three account fields at the end pair with payType "3". freemonth
        /// is a string and must be parsed before it is added to a period.
        /// </summary>
        public string orgid { get; set; }
        public string xwUrl { get; set; }
        /// <summary>
        /// 获得办理的经办人
        /// </summary>
        public string agentId { get; set; }

        /// <summary>
        /// 项目对应的平台地址
        /// </summary>
        public string itemUrl { get; set; }

        /// <summary>
        ///  项目对应的title
        /// </summary>
        public string itemTitle { get; set; }

        /// <summary>
        /// 项目对应的title1的地址
        /// </summary>
        public string itemTitleUrl { get; set; }

        /// <summary>
        /// 客服地址
        /// </summary>
        public string itemXcAddress { get; set; }

        /// <summary>
        /// 客服电话
        /// </summary>
        public string itemKfdh { get; set; }

        /// <summary>
        /// 客服人员
        /// </summary>
        public string itemKfrx { get; set; }

        /// <summary>
        /// 项目对应的平台是否获取地址直接打开
        /// </summary>
        public string itemJump { get; set; }
        /// <summary>
        /// 项目对应的平台地址 绑定证书后
        /// </summary>
        public string itemJumpUrl { get; set; }
        /// <summary>
        /// 项目对应的平台主页地址
        /// </summary>
        public string itemIndexUrl { get; set; }

        /// <summary>
        /// 是否为联机 01：联机 02：不是
        /// </summary>
        public string onlinFlag { get; set; }

        /// <summary>
        /// 共享中心查询 不同的时候会查询证应为的证书
        /// </summary>
        public string searchType { get; set; }
        /// <summary>
        /// (新)猜测CZY or GLY 操作员or管理员 msg:email代表邮箱
        /// </summary>
        public string roleId { get; set; }
        /// <summary>
        /// (新)证书类型 公章 or 个人
        /// </summary>
        public string itemType { get; set; }
        /// <summary>
        /// (新)免费月份
        /// </summary>
        public string freemonth { get; set; }
        /// <summary>
        /// 拓展字段 满足特殊需求
        /// </summary>
        public string dnExt { get; set; }

        /// <summary>
        /// 支付类型 0 线下所有账户 1 单位线下账户 2，线上支付账户 3 对公账户
        /// </summary>
        public string payType { get; set; }

        /// <summary>
        /// 对公账户名称
        /// </summary>
        public string dgzzZhmc { get; set; }

        /// <summary>
        /// 对公账户账号
        /// </summary>
        public string dgzzZhhm { get; set; }

        /// <summary>
        /// 对公账户开户行
        /// </summary>
        public string dgzzKhyh { get; set; }
    }
}
