/*
 * Holds an ordered list of CertDigestObj entries and converts it to and from an ASN.1 SEQUENCE
 * with BouncyCastle. Parsing reads each element through CertDigestObj.GetInstance, and encoding
 * writes the entries as a DER sequence in insertion order.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using System.Reflection;

namespace NordaLio
{
    [Obfuscation(Exclude = true)]
    public class CertDigestList : Asn1Encodable
    {
        private readonly List<CertDigestObj> dataSequence;
        public CertDigestList()
        {
            dataSequence = new List<CertDigestObj>();
        }
        public CertDigestList(CertDigestObj[] arr)
        {
            dataSequence = new List<CertDigestObj>();
            // A null array makes AddRange throw ArgumentNullException.
            dataSequence.AddRange(arr);
        }
        public CertDigestList(Asn1Sequence seq)
        {
            dataSequence = new List<CertDigestObj>(seq.Count);
            for (int i = 0; i != seq.Count; i++)
            {
                this.Add(CertDigestObj.GetInstance(seq[i]));
            }
        }

        /// <summary>
        /// Returns this list so calls can be chained, e.g. new CertDigestList().Add(a).Add(b).
        /// </summary>
        public CertDigestList Add(CertDigestObj obj)
        {
            dataSequence.Add(obj);
            return this;
        }

        /// <summary>
        /// Null input gives null, and an existing CertDigestList comes back as the same instance.
        /// Any other input must be accepted by Asn1Sequence.GetInstance.
        /// </summary>
        public static CertDigestList GetInstance(object obj)
        {
            if (obj is CertDigestList)
            {
                return (CertDigestList)obj;
            }
            else if (obj != null)
            {
                return new CertDigestList(Asn1Sequence.GetInstance(obj));
            }
            return null;
        }
        public CertDigestObj Get(int index)
        {
            return dataSequence[index];
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(dataSequence.Count);
            dataSequence.ForEach(v.Add);
            return new DerSequence(v);
        }
    }


}
