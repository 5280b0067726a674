namespace MitaVo
{
    /// <summary>
    /// Filter and page of the user list query.
    /// </summary>
    public class UserQueryEntity
    {
        public string userName { get; set; }

        public string itemId { get; set; }

        public string stime { get; set; }

        public string etime { get; set; }

        public int pageNum { get; set; }

        public int pageSize { get; set; }
    }
}
