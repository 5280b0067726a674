/*
 * Data classes for attachments. FileEntity and OrderFileEntity hold the same five fields: id,
 * order id, file name, path and type. FileEntity uses PascalCase properties over private fields,
 * while OrderFileEntity uses camelCase auto-properties, so serializers that keep declared names
 * write different keys for them. OrderFileEntity also carries base64, which defaults to "2".
 */
namespace MitaVo
{
    public class FileEntity
    {

        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        private string orderId;
        public string OrderId
        {
            get { return orderId; }
            set { orderId = value; }
        }
        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        private string filePath;
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
        private string fileType;
        public string FileType
        {
            get { return fileType; }
            set { fileType = value; }
        }
    }

    /// <summary>
    /// 订单附件实体
    /// </summary>
    public class OrderFileEntity
    {

        /// <summary>
        /// 主键
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 关联订单表ID
        /// </summary>
        public string orderId { get; set; }
        /// <summary>
        /// 附件名称
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// 附件网络保存地址
        /// </summary>
        public string filePath { get; set; }
        /// <summary>
        /// 附件类型
        /// </summary>
        public string fileType { get; set; }
        /// <summary>
        ///  2代表是裁剪图 p代表裁剪后上传服务器图形 c代表裁剪中间图片
        /// </summary>
        public string base64 { get; set; } = "2";
    }

    /// <summary>
    /// 批量压缩附件实体
    /// </summary>
    public class CutFileEntity
    {
        public string name { get; set; }
        public string url { get; set; }
        /// <summary>
        /// Unlike OrderFileEntity, this base64 has no default and starts null.
        /// </summary>
        public string base64 { get; set; }
    }

    public class FileInfoEntity
    {

        /// <summary>
        /// Sversion and Edate are plain strings; nothing here parses them as a version or a date.
        /// </summary>
        public string Sversion { get; set; }
        public string FilePath { get; set; }
        public string Edate { get; set; }
    }
}
