/*
 * Models a signed seal as a four-element DER SEQUENCE: the seal description, a certificate as an
 * octet string, a signature algorithm OID and the signed value as a bit string. TBS_Sign embeds
 * one and reads it through GetInstance. GetInstance returns null for null, passes an existing
 * SESeal through and otherwise parses by position. No element is optional.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
namespace NordaLio
{
    /// <summary>
    /// 规定-DER编码内部类，用于存放SEQUENCE列表
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SESeal : Asn1Encodable
    {
        SES_SealInfo eSealInfo;
        DerOctetString cert;
        DerObjectIdentifier signAlgID;
        DerBitString signedValue;

        public SES_SealInfo ESealInfo => eSealInfo;
        public DerOctetString Cert => cert;
        public DerObjectIdentifier SignAlgID => signAlgID;
        public DerBitString SignedValue => signedValue;
        public SESeal()
        {
        }
        public SESeal(SES_SealInfo eSealInfo, DerOctetString cert, DerObjectIdentifier signAlgID, DerBitString signedValue)
        {
            this.eSealInfo = eSealInfo;
            this.cert = cert;
            this.signAlgID = signAlgID;
            this.signedValue = signedValue;
        }

        public SESeal(Asn1Sequence seq)
        {
            IEnumerator e = seq.GetEnumerator();

            e.MoveNext();
            // Asn1Sequence.GetInstance requires the first element to be a SEQUENCE, whose contents
            // SES_SealInfo then parses by position.
            eSealInfo = new SES_SealInfo(Asn1Sequence.GetInstance(e.Current));
            e.MoveNext();
            // A direct cast, so the element must be a DerOctetString instance.
            cert = (DerOctetString)e.Current;
            e.MoveNext();
            signAlgID = DerObjectIdentifier.GetInstance(e.Current);
            e.MoveNext();
            signedValue = DerBitString.GetInstance(e.Current);
        }
        public static SESeal GetInstance(object obj)
        {
            if (obj == null)
                return null;

            if (obj is SESeal)
                return (SESeal)obj;

            return new SESeal(Asn1Sequence.GetInstance(obj));
        }
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector()
            {
                eSealInfo,
                cert,
                signAlgID,
                signedValue
            };
            return new DerSequence(v);
        }
    }

}
