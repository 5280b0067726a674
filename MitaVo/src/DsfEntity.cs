/*
 * Request envelope of three strings, requestdata, requesttype and timestamp, plus appkeyid and
 * datasign, which every new instance presets to fixed strings.
 */
namespace MitaVo
{
    public class DsfEntity
    {
        /// <summary>
        /// 请求参数
        /// </summary>
        public string requestdata { get; set; }

        /// <summary>
        /// 请求类型
        /// </summary>
        public string requesttype { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public string timestamp { get; set; }
        public string appkeyid { get; set; } = "YOUR_APP_KEY_ID";
        public string datasign { get; set; } = "YOUR_APP_SECRET";
    }
}
