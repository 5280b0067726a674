/*
 * Request body for the client's ES_ operations. function names the operation, and every other
 * field has a default, so fields left unset still serialize.
 */
namespace SyreRen.TalmeRio
{
    /// <summary>
    /// 客户端控制(基本类)
    /// </summary>
    public class West_ESParam
    {
        //公共必填参数
        public string function { get; set; }
        public string libname { get; set; } = "";
        public string appname { get; set; } = "";
        public string userid { get; set; } = "";


        // 对象参数
        public string devserial { get; set; } = "";
        public string filename { get; set; } = "";
        public string filecontent { get; set; } = "";
        public string optid { get; set; } = "";
        /// <summary>
        /// Both flags default to true, so a call that never sets them sends true.
        /// </summary>
        public bool writeright { get; set; } = true;
        public bool readright { get; set; } = true;
    }
}
