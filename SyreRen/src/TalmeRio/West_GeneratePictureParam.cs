/*
 * Body for GeneratePicture. Only type has a default, so it serializes as "" rather than null.
 */
namespace SyreRen.TalmeRio
{
    /// <summary>
    /// 生成图片
    /// </summary>
    public class West_GeneratePictureParam
    {
       
        public string picType { get; set; }
        public string name { get; set; }

        public string size { get; set; }
        public string color { get; set; }

        public string type { get; set; } = "";
    }
}
