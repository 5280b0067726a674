namespace MitaVo
{
    /// <summary>
    /// One login of the helper tool. The machine is identified by cpuno and mac, and zsversion
    /// records the helper version in use. logintime is a string, so parse it before comparing.
    /// </summary>
    public class ZhuShouLogEntity
    {
        /// <summary>
        /// ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// CPU串号
        /// </summary>
        public string cpuno { get; set; }
        /// <summary>
        /// MAC地址
        /// </summary>
        public string mac { get; set; }
        /// <summary>
        /// 用户账号
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 助手ID
        /// </summary>
        public string zsid { get; set; }
        /// <summary>
        /// 助手版本
        /// </summary>
        public string zsversion { get; set; }
        /// <summary>
        /// 登陆时间
        /// </summary>
        public string logintime { get; set; }
    }
}
