namespace MitaVo
{
    /// <summary>
    /// Per-user verification flags, all strings. The values meaning yes and no are not fixed here,
    /// so compare against what the writer stores. Used as SysQyRzSqEntity.sysUserRz.
    /// </summary>
    public class sysUserRzEntity
    {
        /// <summary>
        /// id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 用户Id
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        /// 认证语音
        /// </summary>
        public string rzimg { get; set; }
        /// <summary>
        /// 联系人电话
        /// </summary>
        public string telphone { get; set; }
        /// <summary>
        /// 证件号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 是否企业管理员
        /// </summary>
        public string isAdmin { get; set; }
        /// <summary>
        /// 是否个人实名
        /// </summary>
        public string isGrsm { get; set; }
        /// <summary>
        /// 是否认证为企业员工
        /// </summary>
        public string isQyrz { get; set; }
        /// <summary>
        /// 是否人脸识别
        /// </summary>
        public string isYzsrz { get; set; }
        /// <summary>
        /// 真实姓名
        /// </summary>
        public string realName { get; set; }
    }
}
