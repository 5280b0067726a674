namespace MitaVo
{
    /// <summary>
    /// An entry of the help book list.
    /// </summary>
    public class ZhoushouHelpEntity
    {
        public string id { get; set; }

        public string title { get; set; }

        public string url { get; set; }
    }
}
