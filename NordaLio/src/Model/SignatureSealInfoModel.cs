using System.Collections.Generic;

namespace NordaLio.Model
{
    /// <summary>
    /// 签章信息
    /// </summary>
    public class SignatureSealInfoModel
    {
        /// <summary>
        /// 签章证书（Base64）
        /// </summary>
        public string cert { get; set; }
        public string subject { get; set; }
        /// <summary>
        /// 签名算法
        /// </summary>
        public string alg { get; set; }
        public string reason { get; set; }
        /// <summary>
        /// 验证地点（本机IP）
        /// </summary>
        public string local { get; set; }
        /// <summary>
        /// 签章时间
        /// </summary>
        public string date { get; set; }
        /// <summary>
        /// 验证结果
        /// </summary>
        public List<ValidInfoModel> lis { get; set; }
    }
}
