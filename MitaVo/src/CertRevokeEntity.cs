/*
 * Record of one certificate revocation request. It holds the certificate number and name, status,
 * sq- and sh-prefixed user fields, and timestamps, all as strings.
 */
namespace MitaVo
{
    public class CertRevokeEntity
    {
        public string id { get; set; }

        /// <summary>
        /// certType starts as "CFCA" rather than null on each new instance.
        /// </summary>
        public string certType { get; set; } = "CFCA";
        public string certNo { get; set; }

        /// <summary>
        /// 状态 01：待审核，02：已通过，03：已废弃
        /// </summary>
        public string status { get; set; }

        public string sqUserid { get; set; }

        public string sqUsername { get; set; }

        public string shUserid { get; set; }

        public string shUsername { get; set; }

        public string shTime { get; set; }

        public string delFlag { get; set; }



        public string certName { get; set; }
        public string certZjhm { get; set; }
        public string createTime { get; set; }
    }
}
