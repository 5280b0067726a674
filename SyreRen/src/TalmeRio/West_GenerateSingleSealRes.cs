namespace SyreRen.TalmeRio
{
    /// <summary>
    /// One element of the list the seal server returns; GenerateSingleSeal keeps only the first.
    /// </summary>
    public class West_GenerateSingleSealRes
    {
        /// <summary>
        /// 印章图片
        /// </summary>
        public string sealData { get; set; }
        /// <summary>
        /// 印章名称
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// 印章pid
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// WIDTH或 HEIGHT
        /// </summary>
        public string modelType { get; set; }




    }
}
