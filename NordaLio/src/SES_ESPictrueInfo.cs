/*
 * Describes an image as four ASN.1 values, encoded as a DER SEQUENCE in this order: an IA5 type
 * string, the image bytes as an octet string, an integer width and an integer height. SES_SealInfo
 * holds one as its picture field and reads it through GetInstance. GetInstance returns null for
 * null, passes an existing instance through and otherwise parses by position.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections;
using System.Reflection;

namespace NordaLio
{
    /// <summary>
    /// 规定-DER编码内部类，用于存放SEQUENCE列表
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SES_ESPictrueInfo : Asn1Encodable
    {
        DerIA5String type;
        Asn1OctetString data;
        DerInteger width;
        DerInteger height;

        public DerIA5String Type => type;
        public Asn1OctetString Data => data;
        public DerInteger Width => width;
        public DerInteger Height => height;

        public SES_ESPictrueInfo()
        {
        }

        public SES_ESPictrueInfo(DerIA5String type, Asn1OctetString data, DerInteger width, DerInteger height)
        {
            this.type = type;
            this.data = data;
            this.width = width;
            this.height = height;
        }

        public SES_ESPictrueInfo(Asn1Sequence seq)
        {
            // All four elements are required. Type and data go through GetInstance conversions,
            // but width and height use direct casts, so they must already be DerInteger instances.
            IEnumerator e = seq.GetEnumerator();
            e.MoveNext();
            type = DerIA5String.GetInstance(e.Current);
            e.MoveNext();
            data = Asn1OctetString.GetInstance(e.Current);
            e.MoveNext();
            width = (DerInteger)e.Current;
            e.MoveNext();
            height = (DerInteger)e.Current;
        }

        public static SES_ESPictrueInfo GetInstance(object obj)
        {
            if (obj == null)
                return null;

            if (obj is SES_ESPictrueInfo)
                return (SES_ESPictrueInfo)obj;

            return new SES_ESPictrueInfo(Asn1Sequence.GetInstance(obj));
        }

        public override Asn1Object ToAsn1Object()
        {
            // The written order must match the order the sequence constructor reads, since fields
            // are matched only by position.
            Asn1EncodableVector v = new Asn1EncodableVector()
            {
                type,
                data,
                width,
                height
            };
            return new DerSequence(v);
        }
    }
}
