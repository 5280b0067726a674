namespace SyreRen.TalmeRio
{
    /// <summary>
    /// Request body for generateSingleSeal; the property names are the JSON field names sent to the
    /// seal server.
    /// </summary>
    public class West_GenerateSingleSealParam
    {
        public string sealType { get; set; }
        public string sealName { get; set; }

        public string userName { get; set; }

        /// <summary>
        /// ID类型：
        /// 身份证：0101
        /// 统一社会信用代码证：0102
        /// 监管机构编码：0103
        /// 金融许可证明号：0104
        /// 行业主管部门批文：0105
        /// 登记（设立/开办）批文：0106
        /// 组织机构代码证：0107
        /// 统一编码系统代码：0109
        /// </summary>
        public string userType { get; set; }
        /// <summary>
        /// userNum is the number of the document chosen by userType.
        /// </summary>
        public string userNum { get; set; }


        public string modelName { get; set; }
        /// <summary>
        /// 查看印章类型
        /// </summary>
        public string modelType { get; set; }

        /// <summary>
        /// 印章宽高
        /// </summary>
        public string modelXxw { get; set; }

        /// <summary>
        /// 坐标边距
        /// 印章图片各个方位的边距
        /// </summary>
        public string modelPicture { get; set; }
        /// <summary>
        /// 秘钥sn
        /// </summary>

        public string keySn { get; set; }
        /// <summary>
        /// 证书
        /// </summary>

        public string cert { get; set; }

    }
}
