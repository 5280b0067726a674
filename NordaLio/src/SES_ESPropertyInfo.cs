using Org.BouncyCastle.Asn1;
using System.Collections;
using System.Reflection;

namespace NordaLio
{
    /// <summary>
    /// 印章属性信息（GB/T 38540）：type, name, certListType, certList, createDate, validStart, validEnd。
    /// certListType 1 的 certList 为 CertInfoList（证书），2 为 CertDigestList（证书杂凑）。
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SES_ESPropertyInfo : Asn1Encodable
    {
        DerInteger type;
        DerUtf8String name;
        DerInteger certListType;
        Asn1Encodable certList;
        Asn1GeneralizedTime createDate;
        Asn1GeneralizedTime validStart;
        Asn1GeneralizedTime validEnd;

        public DerInteger Type => type;
        public DerUtf8String Name => name;
        public DerInteger CertListType => certListType;
        public Asn1Encodable CertList => certList;
        public Asn1GeneralizedTime CreateDate => createDate;
        public Asn1GeneralizedTime ValidStart => validStart;
        public Asn1GeneralizedTime ValidEnd => validEnd;

        public SES_ESPropertyInfo(DerInteger type, DerUtf8String name, DerInteger certListType, Asn1Encodable certList,
            Asn1GeneralizedTime createDate, Asn1GeneralizedTime validStart, Asn1GeneralizedTime validEnd)
        {
            this.type = type;
            this.name = name;
            this.certListType = certListType;
            this.certList = certList;
            this.createDate = createDate;
            this.validStart = validStart;
            this.validEnd = validEnd;
        }

        public SES_ESPropertyInfo(Asn1Sequence seq)
        {
            IEnumerator e = seq.GetEnumerator();

            e.MoveNext();
            type = DerInteger.GetInstance(e.Current);
            e.MoveNext();
            name = DerUtf8String.GetInstance(e.Current);
            e.MoveNext();
            certListType = DerInteger.GetInstance(e.Current);
            e.MoveNext();
            if (certListType.IntValueExact == 2)
                certList = CertDigestList.GetInstance(e.Current);
            else
                certList = CertInfoList.GetInstance(e.Current);
            e.MoveNext();
            createDate = Asn1GeneralizedTime.GetInstance(e.Current);
            e.MoveNext();
            validStart = Asn1GeneralizedTime.GetInstance(e.Current);
            e.MoveNext();
            validEnd = Asn1GeneralizedTime.GetInstance(e.Current);
        }

        public static SES_ESPropertyInfo GetInstance(object obj)
        {
            if (obj == null)
                return null;

            if (obj is SES_ESPropertyInfo)
                return (SES_ESPropertyInfo)obj;

            return new SES_ESPropertyInfo(Asn1Sequence.GetInstance(obj));
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector()
            {
                type,
                name,
                certListType,
                certList,
                createDate,
                validStart,
                validEnd
            };
            return new DerSequence(v);
        }
    }
}
