using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ElvaRio;
using MitaVo;
using Xunit;

namespace Security.Tests
{
    /// <summary>The program's start (PriraVio.Program): login with the configured account and the caches it fills.</summary>
    [Collection("ApiServer")]
    public class ProgramTests
    {
        static readonly Type Program = typeof(PriraVio.HomeForm).Assembly.GetType("PriraVio.Program");

        static ConfigEntity Config => (ConfigEntity)Program.GetField("configEntity").GetValue(null);

        static bool Login(string password)
        {
            Config.UserName = "13800000001";
            Config.PassWord = password;
            Config.Access_Token = null;
            return (bool)Program.GetMethod("Login").Invoke(null, null);
        }

        [Fact]
        public void LoginFillsTheUserCachesAndKeyCertificates()
        {
            using (SoftTokenFixture token = new SoftTokenFixture())
                Assert.True(Login("Test@123456"));
            Assert.Equal(new[] { "1", "张测试" }, new[] { Config.UserID, Config.userEntity.UserName });
            Assert.Equal(Config.Access_Token, CacheApi.GetUserCache().data.Access_Token);
            Assert.Equal(2, Config.lisCert.Count);
            Assert.Equal(new[] { "SoftToken CSP" }, Config.lisCsp);
        }

        [Fact]
        public void WrongPasswordShowsTheMessageAndStops()
        {
            List<string> shown = new List<string>();
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { shown.Add(f.Text); f.Close(); } };
                timer.Start();
                Assert.False(Login("wrong"));
            }
            Assert.Equal(new[] { "提示：登录" }, shown);
            Assert.Null(Config.Access_Token);
        }
    }
}
