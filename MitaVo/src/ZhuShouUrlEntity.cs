namespace MitaVo
{
    /// <summary>
    /// A government-service link the helper lists.
    /// </summary>
    public class ZhuShouUrlEntity
    {
        public string id { get; set; }

        public string zhushouId { get; set; }

        public string name { get; set; }

        public string url { get; set; }
    }
}
