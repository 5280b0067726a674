namespace MitaVo
{
    /// <summary>
    /// Only address has a default (""), so it is never null unless a caller assigns null; the other
    /// fields start null and need checks.
    /// </summary>
    public class AddressEntity
    {
        /// <summary>
        /// 收件人地址表
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 收件人名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 收件人座机
        /// </summary>
        public string telphone { get; set; }

        /// <summary>
        /// 收件人手机号
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 收件人地址
        /// </summary>
        public string address { get; set; } = "";

        /// <summary>
        /// 所属区域（字典参照其他表，提前弄好）
        /// </summary>
        public string mr { get; set; }

        /// <summary>
        /// 绑定微信登录账号
        /// </summary>
        public string userId { get; set; }

    }
}
