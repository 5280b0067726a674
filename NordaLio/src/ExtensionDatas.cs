/*
 * Keeps an ordered list of ExtData entries and encodes them as a DER SEQUENCE of SEQUENCEs.
 * SES_SealInfo and TBS_Sign use it as their optional tagged extension field. Parsing converts each
 * element of an Asn1Sequence through ExtData.GetInstance.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NordaLio
{
    /// <summary>
    /// 规定-DER编码内部类，用于存放SEQUENCE列表
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ExtensionDatas : Asn1Encodable
    {
        private readonly List<ExtData> dataSequence;
        public ExtensionDatas()
        {
            dataSequence = new List<ExtData>();
        }
        public ExtensionDatas(ExtData[] arr)
        {
            dataSequence = new List<ExtData>();
            dataSequence.AddRange(arr);
        }

        public ExtensionDatas Add(ExtData o)
        {
            // Returns this so entries can be added in a chain.
            dataSequence.Add(o);
            return this;
        }
        public ExtData Get(int index)
        {
            return dataSequence[index];
        }
        public ExtensionDatas(Asn1Sequence seq)
        {
            dataSequence = new List<ExtData>(seq.Count);
            for(int i = 0; i != seq.Count; ++i)
            {
                // Each element is parsed by position in ExtData's sequence constructor.
                Add(ExtData.GetInstance(seq[i]));

            }
        }
        public static ExtensionDatas GetInstance(object obj)
        {
            if (obj is ExtensionDatas)
            {
                return (ExtensionDatas)obj;
            }
            else if (obj != null)
            {
                return new ExtensionDatas(Asn1Sequence.GetInstance(obj));
            }
            return null;
        }
        public override Asn1Object ToAsn1Object()
        {
            // Capacity is preset to the entry count, and entries are encoded in list order.
            Asn1EncodableVector v = new Asn1EncodableVector(dataSequence.Count);
            dataSequence.ForEach(v.Add);
            return new DerSequence(v);
        }
    }
}
