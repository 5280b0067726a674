using ElvaRio;
using MitaVo;
using SyreRen.Cert;
using SyreRen.Common;
using SyreRen.Form;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PriraVio
{
    static class Program
    {
        public static ConfigEntity configEntity = new ConfigEntity();

        /// <summary>
        /// 读取配置，登录，启动本地服务，打开主窗口
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            foreach (PropertyInfo p in typeof(ConfigEntity).GetProperties().Where(p => p.PropertyType == typeof(string) && ConfigHelper.GetConfigValue(p.Name) != ""))
            {
                p.SetValue(configEntity, ConfigHelper.GetConfigValue(p.Name));
            }
            if (!Login())
            {
                return;
            }
            PelleTia.WebServer webServer = new PelleTia.WebServer();
            Application.Run(new HomeForm());
            webServer.CloseServer();
        }

        /// <summary>
        /// 用配置的账号登录，缓存用户与助手信息，读取锁内证书；失败时提示并返回false
        /// </summary>
        public static bool Login()
        {
            RetEntity<TokenEntity> retToken = LoginApi.TelLogin(configEntity.UserName, configEntity.PassWord);
            if (retToken.code != "200")
            {
                FormHelper.ShowWarning(retToken.msg, "登录");
                return false;
            }
            configEntity.Access_Token = retToken.data.access_token;
            RetEntity<UserEntity> retUser = LoginApi.GetUserInfo(configEntity.UserName, configEntity.Access_Token);
            if (retUser.code != "200")
            {
                FormHelper.ShowWarning(retUser.msg, "登录");
                return false;
            }
            configEntity.userEntity = retUser.data;
            configEntity.UserID = retUser.data.UserId;
            CacheApi.SetUserCache(configEntity);
            CacheApi.SetZhuShouCache(configEntity.APP_ID);
            configEntity.lisCert = OneCertHelper.GeCerttList(new List<string>()).data ?? new List<CertificateModel>();
            configEntity.lisCsp = configEntity.lisCert.Select(u => u.ProviderName).Distinct().ToList();
            return true;
        }
    }
}
