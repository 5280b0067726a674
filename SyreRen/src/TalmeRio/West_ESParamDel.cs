/*
 * Smaller request body for ES_DeleteFile, carrying only the operation name, key serial and file
 * name.
 */
namespace SyreRen.TalmeRio
{
    /// <summary>
    /// 客户端控制(基本类)
    /// </summary>
    public class West_ESParamDel
    {
        //公共必填参数
        public string function { get; set; }



        // 对象参数
        public string devserial { get; set; } = "";
        public string filename { get; set; } = "";
    }
}
