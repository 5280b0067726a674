/*
 * Holds the content that SES_Signature signs: a version, the SESeal being applied, a generalized
 * time, the data hash as a bit string, an IA5 property string and optional extensions. It decodes
 * from and encodes to a DER SEQUENCE with the same positional layout. The extensions are the only
 * optional member and travel as an explicitly tagged sequence under tag 0. Because it embeds
 * SESeal, which embeds SES_SealInfo, decoding a TBS_Sign decodes the full seal structure too.
 */
using System;
using System.Collections;
using System.Reflection;
using Org.BouncyCastle.Asn1;
namespace NordaLio
{
    /// <summary>
    /// 规定-DER编码内部类，用于存放SEQUENCE列表
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TBS_Sign : Asn1Encodable
    {
        DerInteger version;
        SESeal eseal;
        DerGeneralizedTime timeInfo;
        DerBitString dataHash;
        DerIA5String propertyInfo;
        ExtensionDatas extDatas;

        public DerInteger Version => version;
        public SESeal Eseal => eseal;
        public DerGeneralizedTime TimeInfo => timeInfo;
        public DerBitString DataHash => dataHash;
        public DerIA5String PropertyInfo => propertyInfo;
        public ExtensionDatas ExtDatas => extDatas;

        /// <summary>
        /// No argument is checked here; a null extDatas is simply left out when encoding.
        /// </summary>
        public TBS_Sign(DerInteger version, SESeal eseal, DerGeneralizedTime timeInfo, DerBitString dataHash, DerIA5String propertyInfo, ExtensionDatas extDatas)
        {
            this.version = version;
            this.eseal = eseal;
            this.timeInfo = timeInfo;
            this.dataHash = dataHash;
            this.propertyInfo = propertyInfo;
            this.extDatas = extDatas;
        }
        /// <summary>
        /// Reads version, eseal, timeInfo, dataHash and propertyInfo in encoding order. Version,
        /// hash and property are cast directly, so each must already be of the exact Der type or an
        /// InvalidCastException follows.
        /// </summary>
        public TBS_Sign(Asn1Sequence seq)
        {
            IEnumerator e = seq.GetEnumerator();

            e.MoveNext();
            version = (DerInteger)e.Current;
            e.MoveNext();
            eseal = SESeal.GetInstance(e.Current);
            e.MoveNext();
            // The time is rebuilt from its string form, so the field is a DerGeneralizedTime
            // whatever Asn1GeneralizedTime subclass the parser produced. The cast still requires a
            // generalized time at this position.
            timeInfo = new DerGeneralizedTime(((Asn1GeneralizedTime)e.Current).TimeString);
            e.MoveNext();
            dataHash = (DerBitString)e.Current;
            e.MoveNext();
            propertyInfo = (DerIA5String)e.Current;
            // A sixth element, if present, is unwrapped as an explicitly tagged SEQUENCE of
            // ExtData; otherwise extDatas stays null.
            if (e.MoveNext())
            {
                extDatas = ExtensionDatas.GetInstance(Asn1Sequence.GetInstance((Asn1TaggedObject)e.Current, true));
            }
        }
        public static TBS_Sign GetInstance(object obj)
        {
            if (obj == null)
                return null;

            if (obj is TBS_Sign)
                return (TBS_Sign)obj;

            return new TBS_Sign(Asn1Sequence.GetInstance(obj));
        }
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector()
            {
                version,
                eseal,
                timeInfo,
                dataHash,
                propertyInfo
            };
            // Extensions go under explicit tag 0 only when non-null, so a value parsed without
            // them encodes again as five elements.
            v.AddOptionalTagged(true, 0, extDatas);
            return new DerSequence(v);
        }
    }
}
