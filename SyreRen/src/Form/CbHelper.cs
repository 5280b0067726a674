using System.Collections.Generic;
using System.Windows.Forms;

namespace SyreRen.Form
{
    /// <summary>
    /// ComboBox操作帮助类
    /// </summary>
    public static class CbHelper
    {
        /// <summary>
        /// 绑定ComboBox数据
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="lis"></param>
        /// <param name="valueMember"></param>
        /// <param name="displayMember"></param>
        public static void BindCb<T>(ComboBox cb, IList<T> lis, string valueMember, string displayMember)
        {
            cb.DataSource = lis;
            cb.ValueMember = valueMember;
            cb.DisplayMember = displayMember;
            // Tag keeps the source list so callers can read it back from the control.
            cb.Tag = lis;
        }
    }
}
