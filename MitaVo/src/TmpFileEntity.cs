namespace MitaVo
{
    /// <summary>
    /// A file attached to a temporary key record.
    /// </summary>
    public class TmpFileEntity
    {
        public string id { get; set; }

        public string fileName { get; set; }

        public string filePath { get; set; }
    }
}
