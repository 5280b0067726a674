using System;
using System.Collections.Generic;

namespace MitaVo
{
    /// <summary>
    /// The lists start empty. KeyNum, ScreenWidth and ScreenHeight start at 0, IsJc is false,
    /// bInsert is true, and TokenTime is DateTime.MinValue until assigned. BGWords is one
    /// comma-separated string: splitting on ',' gives nine names with no spaces to trim.
    /// APP_VERSION, not APP_VERSION_STR, is the value meant for comparison.
    /// </summary>
    public class ConfigEntity
    {
        /// <summary>
        /// 数字版本格式 用来计算匹配
        /// </summary>
        public string APP_VERSION { get; set; }
        /// <summary>
        /// 字符串版本格式 仅用来显示
        /// </summary>
        public string APP_VERSION_STR { get; set; }
        /// <summary>
        /// 金锁链app标题
        /// </summary>
        public string APP_TITLE { get; set; }
        /// <summary>
        /// app微信小程序登录使用的名称 （已经作废，后期版本合并UserName =login_code）
        /// </summary>
        public string APP_NAME { get; set; }

        /// <summary>
        /// app微信小程序登录的AppID
        /// </summary>
        public string APP_ID { get; set; }

        /// <summary>
        /// 服务器API域名
        /// </summary>
        public string ApiUrl { get; set; }

        /// <summary>
        /// 文件服务器域名
        /// </summary>
        public string FileUrl { get; set; }

        public string AppKeyId { get; set; } = "YOUR_APP_KEY_ID";
        public string AppSecret { get; set; } = "YOUR_APP_SECRET";

        /// <summary>
        /// 自动登录
        /// </summary>
        public string AutoLogin { get; set; }

        /// <summary>
        /// 保存客户端来源SafeNet
        /// </summary>
        public string OrderSource { get; set; }


        /// <summary>
        /// 记住密码
        /// </summary>
        public string RememberMe { get; set; }


        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string PassWord { get; set; }

        /// <summary>
        /// 当前OU
        /// </summary>
        public string CAOU { get; set; }

        /// <summary>
        /// 是否需要登陆记录日志
        /// </summary>
        public string IsLog { get; set; }

        /// <summary>
        /// 权限标识
        /// </summary>
        public string Access_Token { get; set; }

        /// <summary>
        /// 令牌刷新时间
        /// </summary>
        public DateTime TokenTime { get; set; }

        /// <summary>
        /// 登陆用户characteristic
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// 登录类型 暂时弃用，改为根据加载加载的dll判断
        /// </summary>
        public string AppType { get; set; }

        /// <summary>
        /// 部分地方功能屏蔽关键字
        /// </summary>
        public string BGWords { get; set; } = "镇江,丹阳,扬州,江阴,淮安,宿迁,连云港,常州,测试系统";

        /// <summary>
        /// 部分地方功能显示关键字
        /// </summary>
        public string BGProject { get; set; } = "宿迁市公共资源交易中心";

        /// <summary>
        /// 是否开启禁词，如果开启，需要检测名称是不是包含
        /// </summary>
        public bool IsJc { get; set; } = false;

        /// <summary>
        /// 排除CFCA以及其他的加密狗
        /// </summary>
        public List<string> lisCsp { get; set; } = new List<string>();

        /// <summary>
        /// 显示所有证书
        /// </summary>
        public List<CertificateModel> lisCert { get; set; } = new List<CertificateModel>();

        /// <summary>
        /// 加密狗的数量
        /// </summary>
        public int KeyNum { get; set; } = 0;

        /// <summary>
        /// Field and property initializers run before this body, so every default above is already
        /// in place here.
        /// </summary>
        public ConfigEntity()
        {

        }

        /// <summary>
        /// Each ConfigEntity gets its own UserEntity, so userEntity is non-null unless replaced.
        /// </summary>
        public UserEntity userEntity { get; set; } = new UserEntity();



        /// <summary>
        /// 辅助工具 当前屏幕宽度
        /// </summary>
        public int ScreenWidth { get; set; } = 0;
        /// <summary>
        /// 辅助工具 当前屏幕高度
        /// </summary>
        public int ScreenHeight { get; set; } = 0;

        /// <summary>
        /// 为地市应用允许弹窗
        /// </summary>
        public bool bInsert { get; set; } = true;

        /// <summary>
        /// 部分地市印章所有证书，全称保存
        /// </summary>
        public List<BgSealEntity> LisBg = new List<BgSealEntity>();

        /// <summary>
        /// 需要排除的航信产品
        /// </summary>
        public string LineUseScope { get; set; } = "01";
    }

    /// <summary>
    /// Holds one old-name to new-name pair. LisBg above is a public field, not a property, so code
    /// that reflects over properties only will skip it.
    /// </summary>
    public class BgSealEntity
    {
        public string oldname { get; set; }
        public string newname { get; set; }
    }
}
