namespace MitaVo
{
    /// <summary>
    /// One file a helper plugin installs: its folder ("{sys}" is the system folder), file name,
    /// least file version and MD5 hash.
    /// </summary>
    public class ZhushouPlugFileEntity
    {
        public string name { get; set; }

        public string path { get; set; }

        public string version { get; set; }

        public string fileHash { get; set; }
    }
}
