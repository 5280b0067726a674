namespace SyreRen.BrabeNix
{
    /// <summary>
    /// 业务类型：1.新办 2.变更 3.续期 8.补发
    /// </summary>
    public enum BusinessType
    {
        新办 = 1,
        变更 = 2,
        续期 = 3,
        补发 = 8
    }
}
