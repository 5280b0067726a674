namespace MitaVo
{
    /// <summary>
    /// This class only holds nested enums, referenced as EnumEntity.OrderType and so on. CusType
    /// starts at 1, so default(CusType) is 0, which names no member.
    /// </summary>
    public class EnumEntity
    {
        public EnumEntity()
        { }

        /// <summary>
        /// 客户类型
        /// </summary>
        public enum CusType
        {
            /// <summary>
            /// 单位
            /// </summary>
            Organizational = 1,
            /// <summary>
            /// 个人
            /// </summary>
            Individual = 2
        }

       

        /// <summary>
        /// CzType also starts at 1, so a zero value is unnamed.
        /// </summary>
        public enum CzType
        {
            Add = 1,
            Sh = 2,
            Bl = 3

        }

        /// <summary>
        /// 代表登陆类型
        /// </summary>
        public enum LoginType
        {
            /// <summary>
            /// Pass is 0, so an unset LoginType reads as Pass.
            /// </summary>
            Pass = 0,
            Yzm = 1,
            Wx =2
        }

        
        /// <summary>
        /// 订单类型 枚举
        /// </summary>
        public enum OrderType
        {
            /// <summary>
            /// 新办
            /// </summary>
            Apply = 1,
            /// <summary>
            /// 延期
            /// </summary>
            Defer = 2,
            /// <summary>
            /// 换名
            /// </summary>
            BgName = 3,
            /// <summary>
            /// 换章
            /// </summary>
            BgSeal = 4,
            /// <summary>
            /// 丢失拿钥匙
            /// </summary>
            BfHaveKey = 5,
            /// <summary>
            /// 丢失不拿钥匙
            /// </summary>
            BfNoKey = 6
        }
    }

}
