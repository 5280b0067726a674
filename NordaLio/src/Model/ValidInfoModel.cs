namespace NordaLio.Model
{
    /// <summary>
    /// 一项验证结果
    /// </summary>
    public class ValidInfoModel
    {
        public bool isvalid { get; set; }
        public string remark { get; set; }
    }
}
