namespace MitaVo
{
    /// <summary>
    /// A helper plugin of the cached plugin list.
    /// </summary>
    public class ZhushouPlugEntity
    {
        public string id { get; set; }

        public string zhushouId { get; set; }

        public string name { get; set; }

        public string version { get; set; }

        public string url { get; set; }
    }
}
