/*
 * Wraps a set of user and address endpoints on an HTTP backend and provides WinForms helpers that
 * put their results into grids and combo boxes. Each request method sends its call through
 * HttpWebHelper.GetReqData with the caller's token and deserializes the JSON reply into a
 * RetEntity envelope; callers treat code "200" as success. Every request method catches its own
 * exceptions, logs them through MyLogHelper and returns an envelope with code "500" and the
 * exception message, so callers branch on code instead of catching. GetDgvList and the BindCb
 * overloads build on these request methods, and the type-to-filter handlers read the full user
 * list back from the combo box's Tag.
 */
using MitaVo;
using SyreRen.EncDec;
using SyreRen.Form;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ElvaRio
{
   /// <summary>
   /// Holds no fields, so calls are independent of each other except through the Tag values and
   /// event handlers the binding helpers leave on controls.
   /// </summary>
   public static class UserApi
    {
        /// <summary>
        /// Looks up one user by phone number. An empty or null number returns at once with only msg
        /// set and no request made, so code keeps the default of a new RetEntity rather than "500".
        /// </summary>
        public static RetEntity<UserEntity> GetUserByTel(string telphone, string token)
        {
            RetEntity<UserEntity> retEntity = new RetEntity<UserEntity>();
            try
            {
                if (string.IsNullOrEmpty(telphone))
                {
                    retEntity.msg = "号码不能为空！";
                    return retEntity;
                }
                string url = "/dev-api/system/user/tel/" + telphone ;
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                // An empty reply deserializes to null, and the ?? fallback turns that into a code
                // "500" envelope with no msg, so callers never get a null envelope.
                retEntity = JsonConvert.DeserializeObject<RetEntity<UserEntity>>(strResult) ?? new RetEntity<UserEntity> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                // retEntity is still the fresh envelope created at the top, because any exception
                // from the request or the parse happens before the assignment.
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetUserByTel");
                return retEntity;
            }
        }

        /// <summary>
        /// Follows the same flow as GetUserByTel, but uses the user code as the key and skips the
        /// empty-input check. An empty code still sends a request to the bare "info/" path.
        /// </summary>
        public static RetEntity<UserEntity> GetUserByCode(string userCode, string token)
        {
            RetEntity<UserEntity> retEntity = new RetEntity<UserEntity>();
            try
            {
               
                string url = "/dev-api/system/user/usercode/info/" + userCode;
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<UserEntity>>(strResult) ?? new RetEntity<UserEntity> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetUserByTel");
                return retEntity;
            }
        }
      

        /// <summary>
        /// Fetches the list of users that both BindCb(cb, token) and BindCb2 put into their combo
        /// boxes.
        /// </summary>
        public static RetEntity<IList<UserEntity>> GetUserCodeList(string token)
        {
            RetEntity<IList<UserEntity>> retEntity = new RetEntity<IList<UserEntity>>();
            try
            {
               
                string url = "/dev-api//system/user/usercode/list";
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<IList<UserEntity>>>(strResult) ?? new RetEntity<IList<UserEntity>> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetItemUserList");
                return retEntity;
            }
        }
        /// <summary>
        /// Takes no address key, so the request carries only the token.
        /// </summary>
        public static RetEntity<AddressEntity> GetUserAddress(string token)
        {
            RetEntity<AddressEntity> retEntity = new RetEntity<AddressEntity>();
            try
            {

                string url = "/dev-api/jshr/address/mr";
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<AddressEntity>>(strResult) ?? new RetEntity<AddressEntity> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetUserAddress");
                return retEntity;
            }
        }


        /// <summary>
        /// Creates and updates through the same URL, and the HTTP verb picks which one happens. An
        /// empty or null id sends a POST; any other id sends a PUT. A null addressEntity throws
        /// when id is read, which the catch turns into code "500".
        /// </summary>
        public static RetEntity<object> AddUserAddress(AddressEntity addressEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string strJsonData = JsonConvert.SerializeObject(addressEntity);
                string url = "/dev-api/jshr/address" ; 
                string reqType = string.IsNullOrEmpty(addressEntity.id)?"post":"put";
                string strResult = HttpWebHelper.GetReqData(url, strJsonData, reqType, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(strResult) ?? new RetEntity<object> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "AddUserAddress");
                return retEntity;
            }
        }

        /// <summary>
        /// Always sends a POST, whatever UserId holds, unlike AddUser, which switches verbs.
        /// </summary>
        public static RetEntity<object> EditUser(UserEntity userEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string strJsonData = JsonConvert.SerializeObject(userEntity);
                string url = "/dev-api/system/user/c/send/info";
                string reqType ="post";
                string strResult = HttpWebHelper.GetReqData(url, strJsonData, reqType, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(strResult) ?? new RetEntity<object> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "AddUserAddress");
                return retEntity;
            }
        }

        /// <summary>
        /// Chooses the verb the way AddUserAddress does: an empty UserId sends a POST, otherwise a
        /// PUT. The reply is read back as a UserEntity payload, so the saved user is available in
        /// data.
        /// </summary>
        public static RetEntity<UserEntity> AddUser(UserEntity userEntity, string token)
        {
            RetEntity<UserEntity> retEntity = new RetEntity<UserEntity>();
            try
            {
                string strJsonData = JsonConvert.SerializeObject(userEntity);
                string url = "/dev-api/system/user/c/user";
                string reqType = string.IsNullOrEmpty(userEntity.UserId) ? "post" : "put";
                string strResult = HttpWebHelper.GetReqData(url, strJsonData, reqType, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<UserEntity>>(strResult) ?? new RetEntity<UserEntity> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "AddUser");
                return retEntity;
            }
        }
        /// <summary>
        /// Always sends a PUT, with the body serialized from a UserPassEntity rather than a
        /// UserEntity.
        /// </summary>
        public static RetEntity<object> ResetPsw(UserPassEntity userEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string strJsonData = JsonConvert.SerializeObject(userEntity);
                string url = "/dev-api/system/user/w/resetpsw";
                string reqType = "put";
                string strResult = HttpWebHelper.GetReqData(url, strJsonData, reqType, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(strResult) ?? new RetEntity<object> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "ResetPsw");
                return retEntity;
            }
        }
        /// <summary>
        /// Adds itemId as a query parameter only when it is non-empty. For example, "7" gives
        /// "/dev-api/system/user/item?itemId=7", while null or "" requests the unfiltered path.
        /// </summary>
        public static RetEntity<IList<UserEntity>> GetItemUserList(string itemId, string token)
        {
            RetEntity<IList<UserEntity>> retEntity = new RetEntity<IList<UserEntity>>();
            try
            {
                string url = "/dev-api/system/user/item";
                if (!string.IsNullOrEmpty(itemId))
                {
                    url += "?itemId=" + itemId;
                }
              
                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<IList<UserEntity>>>(strResult) ?? new RetEntity<IList<UserEntity>> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetItemUserList");
                return retEntity;
            }
        }
        /// <summary>
        /// Loads one page of users into the grid. It shows the loading label, clears the rows, then
        /// hands BackWorkHelper.Run three delegates: one that only fetches, one that fills the grid
        /// and the pager, and one that handles errors. All control access stays in the second and
        /// third delegates. The grid needs at least eight columns in the order the cells are
        /// filled.
        /// </summary>
        public static void GetDgvList(DataGridView dgv, Label labLoading,UserQueryEntity entity , string token, Panel panFy = null)
        {
            try
            {
                labLoading.Visible = true;
                dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                dgv.Rows.Clear();
                // Both lambdas capture this local: the first replaces it with the fetched envelope
                // and the second reads it, so the fill step depends on the fetch having run first.
                RetEntity<IList<UserEntity>> retEntity = new RetEntity<IList<UserEntity>>();
                BackWorkHelper.Run(
                    () =>
                    {
                        retEntity = UserApi.GetUserList(entity,  token);
                    },
                    () =>
                    {
                        labLoading.Visible = false;
                        // Keeps the whole envelope on the grid so other code can reach the current
                        // page's data and total.
                        dgv.Tag = retEntity;
                        if (retEntity.code == "200")
                        {
                            foreach (UserEntity item in retEntity.data)
                            {
                                DataGridViewRow row = new DataGridViewRow();
                                // The row's Tag holds the source UserEntity, so a selected row can
                                // be mapped back to its user without re-reading cells.
                                row.Tag = item;
                                row.Height = 50;
                                int rowIndex = dgv.Rows.Add(row);
                                dgv.Rows[rowIndex].Cells[0].Value = item.UserName;
                                // Shows the phone number through StringHelper.HideMobile instead
                                // of as raw text.
                                dgv.Rows[rowIndex].Cells[1].Value = StringHelper.HideMobile(item.Phonenumber);
                                dgv.Rows[rowIndex].Cells[2].Value = item.itemName;
                                dgv.Rows[rowIndex].Cells[3].Value = item.loginTime;
                                dgv.Rows[rowIndex].Cells[4].Value = item.danweiName;
                                dgv.Rows[rowIndex].Cells[5].Value = item.orderTime;
                                dgv.Rows[rowIndex].Cells[6].Value = item.orderNum;
                                dgv.Rows[rowIndex].Cells[7].Value = item.payNum;
                            }
                            if (panFy != null)
                            {
                                // Ceiling division gives the page count. For example, total 45
                                // with pageSize 20 gives (45+19)/20 = 3. pageSize must be
                                // positive, because zero throws DivideByZeroException here.
                                int totalPage = (retEntity.total + entity.pageSize - 1) / entity.pageSize;
                                // Hides the pager when there is one page or fewer. The labels are
                                // updated only while the pager is shown. The controls are looked
                                // up by name, so the panel must contain labTotal, labPage, btnNext
                                // and btnPre, or the name lookup returns null and the Text or
                                // Enabled access throws.
                                panFy.Visible = totalPage > 1;
                                if (totalPage > 1)
                                {
                                    panFy.Controls["labTotal"].Text = retEntity.total.ToString();
                                    panFy.Controls["labPage"].Text = entity.pageNum.ToString() + "/" + totalPage.ToString();
                                    // On page 3 of 3, Next is disabled and Pre stays enabled; on
                                    // page 1, the reverse holds.
                                    panFy.Controls["btnNext"].Enabled = entity.pageNum < totalPage;
                                    panFy.Controls["btnPre"].Enabled = entity.pageNum > 1;
                                }
                            }
                        }
                        else
                        {
                            // A non-"200" envelope shows the server's msg in a warning and leaves
                            // the grid empty.
                            FormHelper.ShowWarning(retEntity.msg, "注册用户获取");
                        }

                    },
                   (Exception ex)=> 
                   {
                       // Handles the exception passed to the error delegate, hiding the loading
                       // label so it does not stay visible after a failure.
                       labLoading.Visible = false;
                       FormHelper.ShowWarning(ex.Message, "注册用户获取");
                   });
            }
            catch (Exception ex)
            {
                // Covers exceptions thrown before or while Run is called, such as a null grid or
                // label.
                labLoading.Visible = false;
                FormHelper.ShowWarning(ex.Message, "注册用户获取");
            }
        }


        /// <summary>
        /// Builds the query string by plain concatenation of the entity's fields. A null field
        /// becomes an empty value; for example, userName "ab" with a null itemId gives
        /// "?userName=ab&amp;itemId=&amp;stime=…". A null entity throws, and the catch turns that
        /// into code "500".
        /// </summary>
        public static RetEntity<IList<UserEntity>> GetUserList(UserQueryEntity entity, string token)
        {
            RetEntity<IList<UserEntity>> retEntity = new RetEntity<IList<UserEntity>>();
            try
            {
                string url = "/dev-api/system/user/userlist1?userName="+entity.userName + "&itemId=" + entity.itemId + "&stime=" + entity.stime + "&etime=" + entity.etime + "&pageNum=" + entity.pageNum.ToString() + "&pageSize=" + entity.pageSize.ToString();

                string strResult = HttpWebHelper.GetReqData(url, "", "get", token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<IList<UserEntity>>>(strResult) ?? new RetEntity<IList<UserEntity>> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetUserList");
                return retEntity;
            }
        }
        /// <summary>
        /// Fills the combo box with the users of one item in one of two modes. The searchable mode
        /// makes the box editable, adds ListItem(UserId, UserName) entries and filters them on
        /// typing. The fixed mode puts a placeholder with an empty UserId first and binds the list
        /// through CbHelper, using UserId as the value and UserName as the display text.
        /// </summary>
        public static void BindCb(ComboBox cb, string itemId, string token,bool pb = false)
        {
            try
            {
                RetEntity<IList<UserEntity>> retEntity = GetItemUserList(itemId, token);
                if (retEntity.code == "200")
                {
                    IList<UserEntity> list = retEntity.data;
                    // The non-short-circuit & still requires both sides to be true. For example,
                    // 10 users with pb true gives searchable mode, while 10 users with pb false,
                    // or 5 users with pb true, gives the fixed list.
                    if (list.Count > 8&pb)
                    {
                        cb.DropDownStyle = ComboBoxStyle.DropDown;
                        foreach (UserEntity item in list)
                        {
                            ListItem listItem = new ListItem(item.UserId, item.UserName);
                            cb.Items.Add(listItem);
                        }
                        // Cb_TextUpdate reads the full list from Tag, so Tag must hold the list
                        // before the user types. Each call of this method adds one more
                        // subscription to the same combo.
                        cb.TextUpdate += new EventHandler(Cb_TextUpdate);
                        cb.Tag = list;
                    }
                    else
                    {
                        // Inserting the placeholder changes retEntity.data itself, so the bound
                        // list starts with the placeholder.
                        list.Insert(0, new UserEntity() { UserId = "", UserName = "--请选择--" });
                        cb.DropDownStyle = ComboBoxStyle.DropDownList;
                        CbHelper.BindCb<UserEntity>(cb, list, "UserId", "UserName");
                    }
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "项目获取");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "项目获取");
            }
        }

        /// <summary>
        /// Filters a searchable combo on every text edit. It clears the items, re-adds each user
        /// whose UserName contains the typed text (a case-sensitive match), and opens the
        /// drop-down. With no match, the item list stays empty and the drop-down stays closed. The
        /// cast works because Newtonsoft deserializes an IList&lt;T&gt; property into a
        /// List&lt;T&gt;.
        /// </summary>
        private static void Cb_TextUpdate(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            string juniorcheck = cb.Text;
            List<UserEntity> cblist = (List<UserEntity>)cb.Tag;
            cb.Items.Clear();
            // For example, typing "ab" against users "abc", "cd" and "xab" lists "abc" and "xab".
            var result = from res in cblist where res.UserName.Contains(juniorcheck) select res;
            if (result.Count() > 0)
            {
                foreach (var Item in result)
                {
                    ListItem listItem = new ListItem(Item.UserId, Item.UserName);
                    cb.Items.Add(listItem);
                }
                // Rebuilding the items can move the caret, so putting SelectionStart at the end
                // keeps typing going on after the entered text.
                cb.SelectionStart = cb.Text.Length;
                cb.Cursor = Cursors.Default;
                cb.DroppedDown = true;
            }
        }




        /// <summary>
        /// Always uses the searchable mode. Entries are ListItem(userCode, UserName), and filtering
        /// goes through Cb_TextUpdate2, so the selected value is a user code rather than a UserId.
        /// </summary>
        public static void BindCb(ComboBox cb,  string token)
        {
            try
            {
                RetEntity<IList<UserEntity>> retEntity = GetUserCodeList( token);
                if (retEntity.code == "200")
                {
                    IList<UserEntity> list = retEntity.data;
                        cb.DropDownStyle = ComboBoxStyle.DropDown;
                        foreach (UserEntity item in list)
                        {
                            ListItem listItem = new ListItem(item.userCode, item.UserName);
                            cb.Items.Add(listItem);
                        }
                        cb.TextUpdate += new EventHandler(Cb_TextUpdate2);
                        cb.Tag = list;
                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "项目获取");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "项目获取");
            }
        }

        /// <summary>
        /// Always uses the fixed mode. It puts a placeholder first and binds with userCode as the
        /// value and UserName as the display text, with no filtering handler.
        /// </summary>
        public static void BindCb2(ComboBox cb, string token)
        {
            try
            {
                RetEntity<IList<UserEntity>> retEntity = GetUserCodeList(token);
                if (retEntity.code == "200")
                {
                    IList<UserEntity> list = retEntity.data;
                    
                        list.Insert(0, new UserEntity() { UserId = "", UserName = "--请选择--" });
                        cb.DropDownStyle = ComboBoxStyle.DropDownList;
                        CbHelper.BindCb(cb, list, "userCode", "UserName");
                    

                }
                else
                {
                    FormHelper.ShowWarning(retEntity.msg, "项目获取");
                }
            }
            catch (Exception ex)
            {
                FormHelper.ShowWarning(ex.Message, "项目获取");
            }
        }

        /// <summary>
        /// Does the same filtering as Cb_TextUpdate but builds entries keyed by userCode. Any
        /// exception, such as a Tag that is not a List&lt;UserEntity&gt; or a user with a null
        /// UserName, is shown in a message box instead of escaping the event handler.
        /// </summary>
        private static void Cb_TextUpdate2(object sender, EventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                string juniorcheck = cb.Text;
                List<UserEntity> cblist = (List<UserEntity>)cb.Tag;
                cb.Items.Clear();
                var result = from res in cblist where res.UserName.Contains(juniorcheck) select res;
                if (result.Count() > 0)
                {
                    foreach (var Item in result)
                    {
                        ListItem listItem = new ListItem(Item.userCode, Item.UserName);
                        cb.Items.Add(listItem);
                    }
                    cb.SelectionStart = cb.Text.Length;
                    cb.Cursor = Cursors.Default;
                    cb.DroppedDown = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("下拉框出错" + ex.Message);
            }
           
        }






        /// <summary>
        /// Serializes the whole UserEntity for the password endpoint. An empty UserId sends a POST;
        /// otherwise it sends a PUT.
        /// </summary>
        public static RetEntity<object> UdatePass(UserEntity userEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string strJsonData = JsonConvert.SerializeObject(userEntity);
                string url = "/dev-api/system/user/resetPwd";
                string reqType = string.IsNullOrEmpty(userEntity.UserId) ? "post" : "put";
                string strResult = HttpWebHelper.GetReqData(url, strJsonData, reqType, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(strResult) ?? new RetEntity<object> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "UdatePass");
                return retEntity;
            }
        }
        /// <summary>
        /// Uses the same verb rule and error handling as UdatePass against a different endpoint,
        /// and also logs its failures under "UdatePass".
        /// </summary>
        public static RetEntity<object> SetPass(UserEntity userEntity, string token)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string strJsonData = JsonConvert.SerializeObject(userEntity);
                string url = "/dev-api/system/user/w/info";
                string reqType = string.IsNullOrEmpty(userEntity.UserId) ? "post" : "put";
                string strResult = HttpWebHelper.GetReqData(url, strJsonData, reqType, token);
                retEntity = JsonConvert.DeserializeObject<RetEntity<object>>(strResult) ?? new RetEntity<object> { code = "500" };
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "UdatePass");
                return retEntity;
            }
        }
    }

}
