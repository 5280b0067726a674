/*
 * Models an ASN.1 SEQUENCE of a PrintableString type followed by an OCTET STRING value. It is
 * built from those two objects or parsed from a sequence, and is written back as a DER sequence in
 * the same order.
 */
using System;
using Org.BouncyCastle.Asn1;
using System.Reflection;

namespace NordaLio
{
    [Obfuscation(Exclude = true)]
    public class CertDigestObj : Asn1Encodable
    {
        private DerPrintableString type;
        private Asn1OctetString value;

        public CertDigestObj() { }

        public CertDigestObj(DerPrintableString type, Asn1OctetString value)
        {
            this.Type = type;
            this.Value = value;
        }

        public DerPrintableString Type { get => type; set => type = value; }
        public Asn1OctetString Value { get => value; set => this.value = value; }

        public CertDigestObj(Asn1Sequence seq)
        {
            // Reads only the first two elements, in order; any further elements in the sequence
            // are ignored.
            var enumor = seq.GetEnumerator();
            enumor.MoveNext();
            this.type = DerPrintableString.GetInstance(enumor.Current);
            enumor.MoveNext();
            this.value = Asn1OctetString.GetInstance(enumor.Current);
        }

        /// <summary>
        /// Returns null for null and the same instance for a CertDigestObj; other input is parsed
        /// as a sequence.
        /// </summary>
        public static CertDigestObj GetInstance(object obj)
        {
            if (obj == null)
                return null;

            CertDigestObj existing = obj as CertDigestObj;
            if (existing != null)
                return existing;

            return new CertDigestObj(Asn1Sequence.GetInstance(obj));
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(this.type, this.value);
            return new DerSequence(v);
        }
    }


}
