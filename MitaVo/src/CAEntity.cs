/*
 * Flat record for one CA product entry, holding string identifiers, names, paths and flags. Its
 * two int fields, jsnum and sort, default to 0. containerNames is the only field with a non-null
 * default, the empty string.
 */
namespace MitaVo
{
    /// <summary>
    /// CA类型实体(Cryptographic Application)
    /// </summary>
    public class CAEntity
    {
        public string id { get; set; }
        public string zhushouId { get; set; }
        public string vid { get; set; }
        public string pid { get; set; }
        public string name { get; set; }
        public string registerPath { get; set; }
        public string keyname { get; set; }
        public string packagepath { get; set; }
        public string processname { get; set; }
        public string startPath { get; set; }
        public string startPathxp { get; set; }
        public string cspname { get; set; }
        public int jsnum { get; set; }
        public string status { get; set; }
        public string delFlag { get; set; }
        public string memo { get; set; }
        public int sort { get; set; }
        public string ischange { get; set; }
        /// <summary>
        /// keylength is held as a string, not a number, so comparing or computing with it needs a
        /// parse first.
        /// </summary>
        public string keylength { get; set; }
        /// <summary>
        /// 锁类型  01：CA锁，02：车网锁
        /// </summary>
        public string trafficType { get; set; }
        /// <summary>
        /// 锁号
        /// </summary>
        public string keyNo { get; set; }

        /// <summary>
        /// 容器名字
        /// </summary>
        public string containerNames { get; set; } = "";


    }



}
