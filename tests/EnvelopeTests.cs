using System.Collections.Generic;
using MitaVo;
using Newtonsoft.Json;
using Xunit;

namespace Security.Tests
{
    public class EnvelopeTests
    {
        [Fact]
        public void ListPayloadWithNumericCodeIsRead()
        {
            string json = "{\"code\":200,\"msg\":\"ok\",\"total\":2,\"data\":[{\"access_token\":\"a\",\"expires_in\":\"60\"},{\"access_token\":\"b\"}]}";
            var ret = JsonConvert.DeserializeObject<RetEntity<List<TokenEntity>>>(json);
            Assert.Equal("200", ret.code);
            Assert.Equal(2, ret.total);
            Assert.Equal("b", ret.data[1].access_token);
        }

        [Fact]
        public void ClientFailureTextIsRead()
        {
            // The shape HttpWebHelper.GetReqData returns when the server can't be reached.
            var ret = JsonConvert.DeserializeObject<RetEntity<UserEntity>>("{'msg':'接口请求失败，请重试！','code':500}");
            Assert.Equal("500", ret.code);
            Assert.Null(ret.data);
        }
    }
}
