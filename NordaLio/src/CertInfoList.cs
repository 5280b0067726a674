/*
 * Holds a list of ASN.1 octet strings that can be built up in code or read from a parsed SEQUENCE.
 * It is DER-encoded back as a SEQUENCE in the same order. Parsing goes through GetInstance, which
 * runs the Asn1Sequence constructor. That constructor converts each element with
 * Asn1OctetString.GetInstance, so every element of the input must be an octet string.
 */
using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using iTextSharp.text.pdf.parser;
using iTextSharp.text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Reflection;

namespace NordaLio
{
    /// <summary>
    /// 规定-DER编码内部类，用于存放SEQUENCE列表
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class CertInfoList : Asn1Encodable
    {
        /// <summary>
        /// Elements keep insertion order, and ToAsn1Object writes them in this order, so list order
        /// is encoding order.
        /// </summary>
        private readonly List<Asn1OctetString> dataSequence;
        public CertInfoList()
        {
            dataSequence = new List<Asn1OctetString>();
        }
         public CertInfoList(Asn1OctetString[] arr)
        {
            dataSequence = new List<Asn1OctetString>();
            // AddRange throws on a null array; an empty array gives an empty list that encodes as
            // an empty SEQUENCE.
            dataSequence.AddRange(arr);
        }

        public CertInfoList(Asn1Sequence seq)
        {
            dataSequence = new List<Asn1OctetString>(seq.Count);
            // Each element goes through Add, so parsing and callers share one insertion path.
            for(int i = 0; i != seq.Count; ++i)
            {
                Add(Asn1OctetString.GetInstance(seq[i]));

            }
        }

        public CertInfoList Add(Asn1OctetString obj)
        {
            dataSequence.Add(obj);
            // Returns this so calls can be chained: list.Add(a).Add(b) puts a at index 0 and b at
            // index 1.
            return this;
        }
        /// <summary>
        ///  对象属于CertInfoList类时直接返回，否则按SEQUENCE构造；对象为空时返回空。
        /// </summary>
        public static CertInfoList GetInstance(object obj)
        {
            if (obj is CertInfoList)
            {
                return (CertInfoList)obj;
            }
            else if (obj != null)
            {
                return new CertInfoList(Asn1Sequence.GetInstance(obj));
            }
            return null;
        }

        public Asn1OctetString Get(int index)
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from List.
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
