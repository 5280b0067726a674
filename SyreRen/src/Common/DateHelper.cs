using System;

namespace SyreRen.Common
{
    /// <summary>
    /// 日期帮助类
    /// </summary>
    public static class DateHelper
    {
        /// <summary>
        /// 两个时间的间隔（dateEnd - dateBegin）
        /// </summary>
        /// <param name="dateBegin">开始时间</param>
        /// <param name="dateEnd">结束时间</param>
        /// <param name="type">M 月（按自然月计），其它 天</param>
        /// <returns></returns>
        public static int GetIntervalOf2DateTime(DateTime dateBegin, DateTime dateEnd, string type)
        {
            switch (type)
            {
                case "M":
                    return (dateEnd.Year - dateBegin.Year) * 12 + dateEnd.Month - dateBegin.Month;
                default:
                    return (dateEnd.Date - dateBegin.Date).Days;
            }
        }
    }
}
