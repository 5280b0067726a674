namespace SyreRen.Http
{
    /// <summary>
    /// 请求方式
    /// </summary>
    public enum HTTPMethod
    {
        POST
    }
}
