/*
 * Models the header of a seal record: an IA5 identifier, an integer version and an IA5 vid,
 * encoded as a three-element DER SEQUENCE. It is the first element of SES_SealInfo and is read
 * from there through GetInstance.
 */
using Org.BouncyCastle.Asn1;
using System.Reflection;

namespace NordaLio
{
    /// <summary>
    /// 规定-DER编码内部类，用于存放SEQUENCE列表
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SES_Header : Asn1Encodable
    {
        /// <summary>
        /// These defaults survive only with the vid-only constructor; the three-argument and
        /// sequence constructors overwrite both fields.
        /// </summary>
        DerIA5String id = new DerIA5String("ES");
        DerInteger version = new DerInteger(4);
        DerIA5String vid;

        public DerIA5String ID => id;
        public DerInteger Version => version;
        public DerIA5String Vid => vid;

        public SES_Header(DerIA5String id, DerInteger version, DerIA5String vid)
        {
            this.id = id;
            this.version = version;
            this.vid = vid;
        }
        public SES_Header(DerIA5String vid)
        {
            this.vid = vid;
        }
        public SES_Header(Asn1Sequence seq)
        {
            // No element is optional. Version is cast directly, so it must be a DerInteger.
            var e = seq.GetEnumerator();

            e.MoveNext();
            id = DerIA5String.GetInstance(e.Current);
            e.MoveNext();
            version = (DerInteger)e.Current;
            e.MoveNext();
            vid = DerIA5String.GetInstance(e.Current);
        }
        public static SES_Header GetInstance(object obj)
        {
            if (obj == null)
                return null;

            if (obj is SES_Header)
                return (SES_Header)obj;

            return new SES_Header(Asn1Sequence.GetInstance(obj));
        }
        public override Asn1Object ToAsn1Object()
        {
            // All three values are written. With the vid-only constructor the output starts with
            // "ES" and 4.
            Asn1EncodableVector v = new Asn1EncodableVector(id, version, vid);
            return new DerSequence(v);
        }
    }
}
