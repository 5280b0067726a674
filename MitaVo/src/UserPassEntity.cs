namespace MitaVo
{
    /// <summary>
    /// code should be 4 characters, but nothing in this class checks length or format.
    /// </summary>
    public class UserPassEntity
    {
        /// <summary>
        /// 手机号
        /// </summary>
        public string phonenumber { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string password { get; set; }

        /// <summary>
        /// 校验码（4位）
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 用户Id
        /// </summary>
        public string userId { get; set; }
    }
}
