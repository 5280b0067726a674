namespace MitaVo
{
    /// <summary>
    /// The server's reply envelope: code "200" is success, msg the message, data the payload and
    /// total the row count of a paged list. A numeric code in the JSON is read as its text.
    /// </summary>
    public class RetEntity<T>
    {
        public string code { get; set; }

        public string msg { get; set; }

        public T data { get; set; }

        public int total { get; set; }
    }
}
