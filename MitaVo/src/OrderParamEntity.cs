/*
 * Search filters for orders and for CFCA certificates. OrderParamEntity combines string filters
 * with paging: pageNum starts at 1 and pageSize at 10. If pageNum counts from 1, as its default
 * suggests, page 3 of size 10 covers rows 21 to 30. total also defaults to 10, not 0, so it reads
 * 10 before any count is stored. CFCAParmEntity is all strings.
 */
namespace MitaVo
{
    /// <summary>
    /// 订单检索用的实体
    /// </summary>
    public class OrderParamEntity
    {
        public string statusCode { get; set; }
        public string itemid { get; set; }
        public string cusname { get; set; }
        public string gmfMc { get; set; }
        /// <summary>
        /// stime and etime bound the search as text. Nothing here parses or orders them, so their
        /// format is whatever callers agree on.
        /// </summary>
        public string stime { get; set; }
        public string etime { get; set; }
        public string status { get; set; }

        public string shenheId { get; set; }

        public string banliId { get; set; }

        public string fahuoId { get; set; }

        public string timelx { get; set; }
        /// <summary>
        /// 检索手机号
        /// </summary>
        public string jbrTelphone { get; set; }

        public string orderCom { get; set; }
        /// <summary>
        /// 迁出
        /// </summary>
        public string keyno { get; set; }
        /// <summary>
        /// 迁入
        /// </summary>
        public string serialno { get; set; }

        /// <summary>
        /// 订单类型从订单办理处过来
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        /// 通用锁号检索
        /// </summary>
        public string userCode { get; set; }

        /// <summary>
        /// 邮流单号
        /// </summary>
        public string sendNo { get; set; }
        /// <summary>
        /// 支付ID
        /// </summary>
        public string payId { get; set; }

        /// <summary>
        /// 当前页
        /// </summary>
        public int pageNum { get; set; } = 1;
        /// <summary>
		/// 每页多少条数据
		/// </summary>
		public int pageSize { get; set; } = 10;

        /// <summary>
        /// 总共多少条数据
        /// </summary>
        public int total { get; set; } = 10;
    }

    /// <summary>
    /// cfca查询参数
    /// </summary>
    public class CFCAParmEntity
    {

        /// <summary>
        /// Most field names are lowercase forms of CFCAEntity property names. Each is a string with
        /// no default.
        /// </summary>
        public string subscribername { get; set; }
        public string identificationtype { get; set; }
        public string identificationno { get; set; }
        public string email { get; set; }
        public string phoneno { get; set; }
        public string templateid { get; set; }
        public string subjectdn { get; set; }
        public string serialno { get; set; }
        public string certstatus { get; set; }
        /// <summary>
        /// The notbefore and notafter bounds come in from/to pairs, as strings with no parsing
        /// here.
        /// </summary>
        public string notbeforefrom { get; set; }
        public string notbeforeto { get; set; }
        public string notafterfrom { get; set; }
        public string notafterto { get; set; }
        public string certtype { get; set; }
        public string keyalg { get; set; }
        public string keylength { get; set; }
        public string isexact { get; set; }
        public string keyno { get; set; }


    }


}
