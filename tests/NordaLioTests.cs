using System;
using NordaLio;
using Org.BouncyCastle.Asn1;
using Xunit;

public class NordaLioTests
{
    [Fact]
    public void SESignature_WithSealAndOptionalFields_ReadsBackAsWritten()
    {
        ExtensionDatas ext = new ExtensionDatas().Add(new ExtData(new DerObjectIdentifier("1.2.840.113549.1.1.4"), DerBoolean.True, new DerOctetString(new byte[] { 9 })));
        SES_ESPropertyInfo property = new SES_ESPropertyInfo(new DerInteger(1), new DerUtf8String("测试章"), new DerInteger(1),
            new CertInfoList(new Asn1OctetString[] { new DerOctetString(new byte[] { 1, 2, 3 }) }),
            new DerGeneralizedTime(DateTime.Now), new DerGeneralizedTime(DateTime.Now), new DerGeneralizedTime(DateTime.Now.AddYears(1)));
        SES_SealInfo sealInfo = new SES_SealInfo(new SES_Header(new DerIA5String("vid")), new DerIA5String("es1"), property,
            new SES_ESPictrueInfo(new DerIA5String("png"), new DerOctetString(new byte[] { 7 }), new DerInteger(40), new DerInteger(40)), ext);
        DerObjectIdentifier sm2 = new DerObjectIdentifier("1.2.156.10197.1.501");
        SESeal seal = new SESeal(sealInfo, new DerOctetString(new byte[] { 4 }), sm2, new DerBitString(new byte[] { 5 }));
        TBS_Sign toSign = new TBS_Sign(new DerInteger(4), seal, new DerGeneralizedTime(DateTime.Now), new DerBitString(new byte[32]), new DerIA5String("Signature.xml"), ext);
        byte[] der = new SES_Signature(toSign, new DerOctetString(new byte[] { 6 }), sm2, new DerBitString(new byte[] { 8 }), new DerBitString(new byte[] { 3 })).GetEncoded();

        SES_Signature read = SES_Signature.GetInstance(der);

        Assert.Equal(der, read.GetEncoded());
        Assert.Equal("测试章", read.ToSign.Eseal.ESealInfo.Property.Name.GetString());
        Assert.IsType<CertInfoList>(read.ToSign.Eseal.ESealInfo.Property.CertList);
    }
}
