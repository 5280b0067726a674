/*
 * Represents one extension entry: an object identifier, a criticality flag and an octet-string
 * value, encoded as a three-element DER SEQUENCE in that order. GetInstance returns null for null
 * and passes an existing ExtData through. Any other object is parsed as a SEQUENCE by position.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace NordaLio
{
    /// <summary>
    /// 规定-DER编码内部类，用于存放SEQUENCE列表
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ExtData : Asn1Encodable
    {
        DerObjectIdentifier extnID;
        /// <summary>
        /// Defaults to false so the parameterless constructor leaves a non-null flag, while extnID
        /// and extnValue stay null there.
        /// </summary>
        DerBoolean critical = DerBoolean.False;
        DerOctetString extnValue;

        public DerObjectIdentifier ExtnID => extnID;
        public DerBoolean Critical => critical;
        public DerOctetString ExtnValue => extnValue;

        public ExtData()
        {
        }
        public ExtData(DerObjectIdentifier extnID, DerBoolean critical, DerOctetString extnValue)
        {
            this.extnID = extnID;
            this.critical = critical;
            this.extnValue = extnValue;
        }
        public ExtData(Asn1Sequence seq)
        {
            // Elements are read strictly by position with nothing optional, so the flag must be
            // present in the input even when false.
            IEnumerator e = seq.GetEnumerator();

            e.MoveNext();
            extnID = DerObjectIdentifier.GetInstance(e.Current);
            e.MoveNext();
            critical = DerBoolean.GetInstance(e.Current);
            e.MoveNext();
            // A direct cast, so the value must already be a DerOctetString instance.
            extnValue = (DerOctetString)e.Current;
        }
        public static ExtData GetInstance(Object obj)
        {
            if (obj == null)
                return null;

            if (obj is ExtData)
                return (ExtData)obj;

            return new ExtData(Asn1Sequence.GetInstance(obj));
        }
        public override Asn1Object ToAsn1Object()
        {
            // The order mirrors the parsing constructor, so an encoded ExtData reads back into the
            // same fields.
            Asn1EncodableVector v = new Asn1EncodableVector()
            {
                extnID,
                critical,
                extnValue
            };
            return new DerSequence(v);
        }
    }
}
