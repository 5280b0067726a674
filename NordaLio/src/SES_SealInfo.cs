/*
 * Groups the parts of a seal description into one DER SEQUENCE: a header, an IA5 identifier,
 * property info, picture info and optional extensions. Parsing reads the first four elements by
 * position through each part's GetInstance. A fifth element, when present, is taken as an
 * explicitly tagged sequence of ExtData. Encoding writes the four fixed parts and adds the
 * extensions under tag 0 only when set. SESeal embeds this as its first element.
 */
using Org.BouncyCastle.Asn1;
using System.Collections;
using System.Reflection;

namespace NordaLio
{
    /// <summary>
    /// 规定-DER编码内部类，用于存放SEQUENCE列表
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SES_SealInfo : Asn1Encodable
    {

        SES_Header header;
        DerIA5String esID;
        SES_ESPropertyInfo property;
        SES_ESPictrueInfo picture;
        ExtensionDatas extDatas;

        public SES_Header Header => header;
        public DerIA5String EsID => esID;
        public SES_ESPropertyInfo Property => property;
        public SES_ESPictrueInfo Picture => picture;
        public ExtensionDatas ExtDatas => extDatas;

        public SES_SealInfo()
        {
        }
        public SES_SealInfo(SES_Header header, DerIA5String esID, SES_ESPropertyInfo property, SES_ESPictrueInfo picture, ExtensionDatas extDatas)
        {
            this.header = header;
            this.esID = esID;
            this.property = property;
            this.picture = picture;
            this.extDatas = extDatas;
        }
        public SES_SealInfo(Asn1Sequence seq)
        {
            IEnumerator e = seq.GetEnumerator();

            e.MoveNext();
            header = SES_Header.GetInstance(e.Current);

            e.MoveNext();
            esID = DerIA5String.GetInstance(e.Current);

            e.MoveNext();
            property = SES_ESPropertyInfo.GetInstance(e.Current);

            e.MoveNext();
            picture = SES_ESPictrueInfo.GetInstance(e.Current);

            // The fifth element is unwrapped as an explicitly tagged object whose content is the
            // extension SEQUENCE. With only four elements, extDatas stays null.
            if (e.MoveNext())
            {
                extDatas = ExtensionDatas.GetInstance(Asn1Sequence.GetInstance((Asn1TaggedObject)e.Current, true));
            }

        }
        public static SES_SealInfo GetInstance(object obj)
        {
            if (obj == null)
                return null;

            if (obj is SES_SealInfo)
                return (SES_SealInfo)obj;

            return new SES_SealInfo(Asn1Sequence.GetInstance(obj));
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector()
            {
                header,
                esID,
                property,
                picture
            };
            // AddOptionalTagged skips a null extDatas, so a seal without extensions encodes as
            // four elements, matching what the parser accepts.
            v.AddOptionalTagged(true, 0, extDatas);
            return new DerSequence(v);
        }
    }
}
