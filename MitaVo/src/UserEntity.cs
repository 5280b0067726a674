/*
 * Holds one user's account, identity and contact details, plus order, item and address data, as a
 * plain data holder with no logic. Most account fields are private fields reached only through the
 * PascalCase properties at the end of the class, which read and write them unchanged. The other
 * members are auto-properties. The list and address members start non-null, so callers can use
 * them without creating them first.
 */
using System;
using System.Collections.Generic;

namespace MitaVo
{
   public class UserEntity
    {

        /// <summary>
        /// 用户ID
        /// </summary>
        private String userId;

        /// <summary>
        /// 用户类型
        /// </summary>
       private String userType;


        /// <summary>
        /// 用户名称
        /// </summary>
        private String _userName;
        /// <summary>
        /// This is an auto-property with no named backing field, unlike the private fields around
        /// it, and it stays null until assigned.
        /// </summary>
        public string userCode { get; set; }

        /// <summary>
        /// Every new instance starts with the string "old" here, and any assigned or deserialized
        /// value replaces it.
        /// </summary>
        public string appkeyid { get; set; } = "old";

        /// <summary>
        /// 证件号
        /// </summary>
        private String cardID;

        /// <summary>
        /// 手机号
        /// </summary>
        private String phonenumber;

        /// <summary>
        /// 昵称
        /// </summary>
        private String nickName;

        /// <summary>
        /// 邮箱
        /// </summary>
        private String email;

        /// <summary>
        /// OpenID
        /// </summary>
        private String wxOpenid;

        /// <summary>
        /// 性别
        /// </summary>
        private String sex;

        /// <summary>
        /// 头像
        /// </summary>
        private String avatar;

        /// <summary>
        /// 密码
        /// </summary>
        private String password;

        /// <summary>
        /// 身份证正面
        /// </summary>
        private String sfzzmUrl;

        /// <summary>
        /// 身份证反面
        /// </summary>
        private String sfzfmUrl;

        /// <summary>
        /// 账号状态
        /// </summary>
        private String status;

        /// <summary>
        /// 删除标志
        /// </summary>
        private String delFlag;

        /// <summary>
        /// 最后登陆IP
        /// </summary>
        private String loginIp;

        /// <summary>
        /// 最后登陆时间
        /// </summary>
        private String loginDate;


        /// <summary>
        /// It has no initializer, so it stays null until assigned, unlike the product list below.
        /// </summary>
        public string[] rolesId { get; set; }


        /// <summary>
        /// It starts as an empty list rather than null, so adding to it or looping over it works on
        /// a fresh instance. Assigning null removes that guarantee.
        /// </summary>
        public List<DicEntity> lisProduct { get; set; } = new List<DicEntity>() ;

        public String orderNum { get; set; }

        public String payNum { get; set; }

        public String itemName { get; set; }

        public String itemId { get; set; }

        public String loginTime { get; set; }

        /// <summary>
        /// stime and etime are plain strings, so this class enforces no format or ordering between
        /// them.
        /// </summary>
        public String stime { get; set; }
        public String etime { get; set; }

        public String danweiName { get; set; }

        public String orderTime { get; set; }

        public String address { get; set; }

        /// <summary>
        /// 实名认证状态
        /// </summary>
        public String realRz { get; set; }

        /// <summary>
        /// 企业微信账号
        /// </summary>
        private String qywxName;

        /// <summary>
        /// This is the backing field for psw and defaults to false. Nothing else in this class
        /// reads or writes it.
        /// </summary>
        private bool isPsw;

        /// <summary>
        /// It is created with each instance, so its members can be read without a null check unless
        /// the property is later set to null.
        /// </summary>
        public AddressEntity userAddress { get; set; } = new AddressEntity();

        /// <summary>
        /// Each PascalCase property from here down passes straight through to its private field
        /// with no checks or conversion, so null or empty values are stored exactly as given.
        /// </summary>
        public String UserId { get => userId; set => userId = value; }
        public String UserType { get => userType; set => userType = value; }
        public String UserName { get => _userName; set => _userName = value; }
        public String CardID { get => cardID; set => cardID = value; }
        public String Phonenumber { get => phonenumber; set => phonenumber = value; }
        public String NickName { get => nickName; set => nickName = value; }
        public String Email { get => email; set => email = value; }
        public String WxOpenid { get => wxOpenid; set => wxOpenid = value; }
        public String Sex { get => sex; set => sex = value; }
        public String Avatar { get => avatar; set => avatar = value; }
        /// <summary>
        /// The value is kept and returned exactly as assigned, with no transformation in this
        /// class.
        /// </summary>
        public String Password { get => password; set => password = value; }
        public String SfzzmUrl { get => sfzzmUrl; set => sfzzmUrl = value; }
        public String SfzfmUrl { get => sfzfmUrl; set => sfzfmUrl = value; }
        public String Status { get => status; set => status = value; }
        public String DelFlag { get => delFlag; set => delFlag = value; }
        public String LoginIp { get => loginIp; set => loginIp = value; }
        public String LoginDate { get => loginDate; set => loginDate = value; }
        public String QywxName { get => qywxName; set => qywxName = value; }
        /// <summary>
        /// This is the only bool property. It exposes isPsw under the lower-case name psw, so
        /// callers must use that name to reach it.
        /// </summary>
        public bool psw { get => isPsw; set => isPsw = value; }
    }
}
