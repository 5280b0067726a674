using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using MitaVo;
using SyreRen.CFCA;
using SyreRen.Common;
using SyreRen.EncDec;
using SyreRen.Xml;
using Xunit;

namespace Security.Tests
{
    public class Seal
    {
        public string sealname { get; set; }
    }

    public class SyreRenTests
    {
        [Theory]
        [InlineData("11010519491231002X", ValidateHelper.enumValidateType.CARDNO, true)]
        [InlineData("11010519491231002x", ValidateHelper.enumValidateType.CARDNO, false)]
        [InlineData("li.si@example.com.cn", ValidateHelper.enumValidateType.Email, true)]
        [InlineData("li.si@example", ValidateHelper.enumValidateType.Email, false)]
        [InlineData("13800138000", ValidateHelper.enumValidateType.Phonenumber, true)]
        [InlineData("1380013800", ValidateHelper.enumValidateType.Phonenumber, false)]
        [InlineData("91350100M000100Y43", ValidateHelper.enumValidateType.UNIFIEDCODE, true)]
        [InlineData("91350100M000100Y4", ValidateHelper.enumValidateType.UNIFIEDCODE, false)]
        // Lower case misses the pattern and falls back to the checksum, which upper-cases first.
        [InlineData("91350100m000100y43", ValidateHelper.enumValidateType.UNIFIEDCODE, true)]
        [InlineData("91350100m000100y44", ValidateHelper.enumValidateType.UNIFIEDCODE, false)]
        public void FormValuesAreValidated(string value, ValidateHelper.enumValidateType type, bool expected)
        {
            Assert.Equal(expected, ValidateHelper.Validate(value, type));
        }

        [Fact]
        public void SealInfoXmlIsRead()
        {
            // The seal control hands the XML over as Base64 of GBK text.
            string xml = "<sealinfos><serial>K001</serial><username>张三</username>"
                + "<sealinfo><sealname>公章</sealname></sealinfo><sealinfo><sealname>合同章</sealname></sealinfo></sealinfos>";
            string decoded = Base64Helper.DecodeBase64("gbk", Base64Helper.EncodeBase64("gbk", xml));

            Assert.Equal("张三", XmlHelper.GetXmlNodeText(decoded, "sealinfos/username"));
            Assert.Equal("", XmlHelper.GetXmlNodeText(decoded, "sealinfos/projectname"));
            string list = XmlHelper.GetXmlNodeList(decoded, "sealinfos/sealinfo", "sealinfo");
            var table = XmlHelper.ConvertXMLToDataTable("<sealinfos>" + list + "</sealinfos>");
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("合同章", table.Rows[1]["sealname"]);

            Assert.Contains("<sealname>公章</sealname>", XmlHelper.XmlSerialize(new Seal { sealname = "公章" }));
            var seals = XmlHelper.XmlToList<Seal>("<businesslist><Seal><sealname>公章</sealname></Seal><Seal><sealname>合同章</sealname></Seal></businesslist>", "businesslist");
            Assert.Equal(new[] { "公章", "合同章" }, seals.Select(u => u.sealname));
        }

        [Fact]
        public void MissingConfigKeyGivesEmpty()
        {
            Assert.Equal("", ConfigHelper.GetConfigValue("NoSuchKey"));
        }

        [Fact]
        public void SignSortsKeysOrdinally()
        {
            var dic = new Dictionary<string, string> { { "b", "2" }, { "a", "1" }, { "B", "3" } };
            DataSignHelper.GetSign("s", ref dic);
            // SHA1 of "sB3a1b2".
            Assert.Equal("A658FCCC2BFA6A1C7D87FFBA46710543AD08046C", dic["datasign"]);
        }

        [Fact]
        public void ApplyParamsAreSigned()
        {
            var entity = new CFCAEntity { ApplyName = "ApplyAndDownload", Email = "not-an-email", KeyLength = 256, SubscriberName = "A&B科技有限公司" };
            var ret = CFCAHelper.GetParam(entity);

            Assert.Equal("200", ret.code);
            var dic = ret.data;
            Assert.Equal("3401", dic["requesttype"]);
            string request = Encoding.UTF8.GetString(Convert.FromBase64String(dic["requestdata"]));
            Assert.Contains("<Email>1@qq.com</Email>", request);
            Assert.Contains("<KeyLength>256</KeyLength>", request);
            Assert.Equal("A&B科技有限公司", XDocument.Parse(request).Root.Element("SubscriberName").Value);

            string input = entity.datasign + "appkeyid" + dic["appkeyid"] + "requestdata" + dic["requestdata"]
                + "requesttype" + dic["requesttype"] + "timestamp" + dic["timestamp"];
            string sign = string.Concat(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(input)).Select(b => b.ToString("X2")));
            Assert.Equal(sign, dic["datasign"]);
        }

        [Fact]
        public void UnknownApplyNameIsRefused()
        {
            var ret = CFCAHelper.GetParam(new CFCAEntity { ApplyName = "applyanddownload" });
            Assert.Null(ret.code);
            Assert.Equal("不支持这种申请调用", ret.msg);
        }
    }
}
