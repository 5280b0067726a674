/*
 * Binds lists to CheckedListBox controls and, for the account variants, keeps at most one item
 * checked. Each Bind method sets the data source and the display and value member names. It then
 * optionally checks and selects one item and subscribes an ItemCheck handler. The account variants
 * share chkList_ItemCheck, which unchecks every other item whenever an item's check state is about
 * to change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SyreRen.Form
{
    /// <summary>
    /// CheckedListBox操作帮助类
    /// </summary>
    public static class ChkHelper
    {
        /// <summary>
        /// checkIndex must be below the item count, or Items[checkIndex] throws; a negative value
        /// clears the selection instead. The item is checked before itemCheck is attached, so this
        /// initial check never reaches the handler. Each call subscribes again, so binding the same
        /// control twice attaches the handler twice.
        /// </summary>
        public static void BindChkList<T>(CheckedListBox chkList, IList<T> list, int checkIndex, ItemCheckEventHandler itemCheck)
        {
            chkList.DataSource = list;
            chkList.DisplayMember = "DictLabel";
            chkList.ValueMember = "DictValue";
            if (checkIndex >= 0)
            {
                chkList.SetItemChecked(checkIndex, true);
                chkList.SelectedItem = chkList.Items[checkIndex];
            }
            else
            {
                chkList.SelectedItem = null;
            }
            if (null != itemCheck)
            {
                chkList.ItemCheck += itemCheck;
            }
        }
        /// <summary>
        /// Same flow as BindChkList, but with fixed account member names and the shared
        /// single-check handler in place of a caller-supplied one.
        /// </summary>
        public static void BindChkAccountListOld<T>(CheckedListBox chkList, IList<T> list, int checkIndex)
        {
            chkList.DataSource = list;
            chkList.DisplayMember = "accountName";
            chkList.ValueMember = "accountId";
            if (checkIndex >= 0)
            {
                chkList.SetItemChecked(checkIndex, true);
                chkList.SelectedItem = chkList.Items[checkIndex];
            }
            else
            {
                chkList.SelectedItem = null;
            }
            chkList.ItemCheck += new ItemCheckEventHandler(chkList_ItemCheck);
        }
        public static void BindChkAccountList<T>(CheckedListBox chkList, IList<T> list, int checkIndex)
        {
            chkList.DataSource = list;
            chkList.DisplayMember = "name";
            chkList.ValueMember = "id";
            if (checkIndex >= 0)
            {
                chkList.SetItemChecked(checkIndex, true);
                chkList.SelectedItem = chkList.Items[checkIndex];
            }
            else
            {
                chkList.SelectedItem = null;
            }
            chkList.ItemCheck += new ItemCheckEventHandler(chkList_ItemCheck);
        }
        /// <summary>
        /// The member names are the reverse of BindChkAccountList: id is shown and name is the
        /// value.
        /// </summary>
        public static void BindChkAccountListNew<T>(CheckedListBox chkList, IList<T> list, int checkIndex)
        {
            chkList.DataSource = list;
            chkList.DisplayMember = "id";
            chkList.ValueMember = "name";
            if (checkIndex >= 0)
            {
                chkList.SetItemChecked(checkIndex, true);
                chkList.SelectedItem = chkList.Items[checkIndex];
            }
            else
            {
                chkList.SelectedItem = null;
            }
            chkList.ItemCheck += new ItemCheckEventHandler(chkList_ItemCheck);
        }
        /// <summary>
        /// ItemCheck fires before the clicked item's state changes. For example, with three items
        /// and e.Index 1, items 0 and 2 are set to Unchecked, and item 1 then takes e.NewValue.
        /// </summary>
        static void chkList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            CheckedListBox chkList = sender as CheckedListBox;
            for (int i = 0; i < chkList.Items.Count; i++)
            {
                if (i != e.Index)
                {
                    chkList.SetItemCheckState(i, CheckState.Unchecked);
                }
            }
        }

    }
}
