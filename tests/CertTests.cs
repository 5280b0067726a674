using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using MitaVo;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using SyreRen.CFCA;
using SyreRen.Cert;
using SyreRen.USB;
using Xunit;

namespace Security.Tests
{
    [Collection("SoftToken")]
    public class CertTests
    {
        const string Unit = "江苏测试科技有限公司", Code = "91320100MA17E570XJ";
        readonly SoftTokenFixture token;

        public CertTests(SoftTokenFixture token)
        {
            this.token = token;
        }

        string Text(string name) => File.ReadAllText(Path.Combine(token.Dir, name)).Trim();

        /// <summary>Signs a PKCS#10 request (Base64) with the test CA of the server stand-in.</summary>
        static string Issue(string p10)
        {
            string ca = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(ca, "stubs", "ApiServer", "ca")))
                ca = Path.GetDirectoryName(ca.TrimEnd(Path.DirectorySeparatorChar));
            ca = Path.Combine(ca, "stubs", "ApiServer", "ca");
            var caCert = (X509Certificate)new PemReader(File.OpenText(Path.Combine(ca, "ca_sm2_cert.pem"))).ReadObject();
            var caKey = (AsymmetricKeyParameter)new PemReader(File.OpenText(Path.Combine(ca, "ca_sm2_key.pem"))).ReadObject();
            var req = new Pkcs10CertificationRequest(Convert.FromBase64String(p10));
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            gen.SetIssuerDN(caCert.SubjectDN);
            gen.SetSubjectDN(req.GetCertificationRequestInfo().Subject);
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            gen.SetPublicKey(req.GetPublicKey());
            gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            return Convert.ToBase64String(gen.Generate(new Asn1SignatureFactory("SM3WITHSM2", caKey)).GetEncoded());
        }

        [Fact]
        public void TokenCertificatesAreListed()
        {
            var ret = OneCertHelper.GeCerttList(new List<string> { Text("provider.txt") });
            Assert.Equal("200", ret.code);
            Assert.Equal(2, ret.data.Count);
            CertificateModel sign = ret.data[0];
            Assert.Equal(new[] { "JSCA", Unit, Code, "01", "SM2", "签名", Text("serial.txt"), Text("container.txt") },
                new[] { sign.CaName, sign.CusName, sign.Zjhm, sign.CusType, sign.CertType, sign.UserAge, sign.DeviceSN, sign.ContainerName });
            Assert.Equal("加密", ret.data[1].UserAge);
        }

        [Fact]
        public void KnownCspListsRsaCertificates()
        {
            var ret = OneCertHelper.GeCerttList(new List<string> { "EnterSafe ePass3003 CSP v1.0" });
            Assert.Equal("RSA", Assert.Single(ret.data).CertType);
        }

        [Fact]
        public void CertInfoFindsTheSigningCertificate()
        {
            var ret = OneCertHelper.GetCertInfo(Code);
            Assert.Equal("200", ret.code);
            Assert.Equal(new[] { "JSCA", Unit, Code, "签名" }, new[] { ret.data.CaName, ret.data.CusName, ret.data.Zjhm, ret.data.UserAge });
        }

        [Fact]
        public void CertInfoWithoutMatchSaysSo()
        {
            var ret = OneCertHelper.GetCertInfo("91110000000000000X");
            Assert.Null(ret.data);
            Assert.Equal("未识别到证书！", ret.msg);
        }

        [Fact]
        public void RequestedCertificateIsInstalledAndListed()
        {
            // The CFCA control's installer registers its class under the 32-bit registry view; the
            // request step checks that registration, so it is written here as the installer would.
            Registry.ClassesRoot.CreateSubKey(@"WOW6432Node\CLSID\{71BB5253-EF2B-4C5B-85FF-1FD6A03C29A6}").Close();
            var own = new SoftTokenFixture();
            try
            {
                var agent = new CryptoAgentHelper { keyAlg = "SM2", certType = 1, cspName = Text("provider.txt") };
                agent.subjectDN = "CN=南京新办测试有限公司,businessCategory=91320100MA1NEW001X,OU=entCert,O=南京新办测试有限公司,C=CN";
                var p10 = agent.PKCS10Requisition();
                Assert.Equal("200", p10.code);

                var installed = agent.InstallCert(new CFCAEntity { SignatureCert = Issue(p10.data), EncryptionCert = "", EncryptionPrivateKey = "" });
                Assert.Equal("200", installed.code);

                var list = OneCertHelper.GeCerttList(new List<string> { Text("provider.txt") });
                CertificateModel cert = Assert.Single(list.data);
                Assert.Equal(new[] { "南京新办测试有限公司", "91320100MA1NEW001X", agent.containerName }, new[] { cert.CusName, cert.Zjhm, cert.ContainerName });
            }
            finally
            {
                own.Dispose();
                Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", token.Dir);
            }
        }

        [Fact]
        public void KeyNumberIsRead()
        {
            var ret = KeyHelper.GetKeyNo();
            Assert.Equal("200", ret.code);
            Assert.Equal(Text("serial.txt"), ret.data);
        }

        [Fact]
        public void KeyNumberWithoutKeyFails()
        {
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", Path.Combine(token.Dir, "none"));
            try
            {
                var ret = KeyHelper.GetKeyNo();
                Assert.Null(ret.code);
                Assert.Equal("锁号获取失败", ret.msg);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", token.Dir);
            }
        }
    }
}
