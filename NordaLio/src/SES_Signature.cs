/*
 * Represents a signature record: the signed content (TBS_Sign), a certificate as an octet string,
 * a signature algorithm OID, the signature bits and an optional timestamp. The sequence
 * constructor reads the four required elements in order and treats a fifth as an explicitly tagged
 * bit string. ToAsn1Object writes them back in the same order and adds the timestamp under tag 0
 * only when present. The embedded TBS_Sign carries an SESeal, so parsing one record parses the
 * whole nested structure.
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
    public class SES_Signature : Asn1Encodable
    {
        TBS_Sign toSign;
        DerOctetString cert;
        DerObjectIdentifier signatureAlgID;
        DerBitString signature;
        DerBitString timeStamp;

        public TBS_Sign ToSign => toSign;
        public DerOctetString Cert => cert;
        public DerObjectIdentifier SignatureAlgID => signatureAlgID;
        public DerBitString Signature => signature;
        public DerBitString TimeStamp => timeStamp;

        public SES_Signature()
        {
        }
        public SES_Signature(TBS_Sign toSign, DerOctetString cert, DerObjectIdentifier signatureAlgID, DerBitString signature, DerBitString timeStamp)
        {
            this.toSign = toSign;
            this.cert = cert;
            this.signatureAlgID = signatureAlgID;
            this.signature = signature;
            this.timeStamp = timeStamp;
        }
        public SES_Signature(Asn1Sequence seq)
        {
            IEnumerator e = seq.GetEnumerator();

            e.MoveNext();
            toSign = TBS_Sign.GetInstance(e.Current);
            e.MoveNext();
            // A direct cast, so the certificate element must be a DerOctetString instance.
            cert = (DerOctetString)e.Current;
            e.MoveNext();
            signatureAlgID = DerObjectIdentifier.GetInstance(e.Current);
            e.MoveNext();
            signature = DerBitString.GetInstance(e.Current);

            // Without a fifth element, timeStamp stays null and ToAsn1Object leaves it out.
            if (e.MoveNext())
            {
                // With explicit tagging, the tagged object wraps a complete BIT STRING, matching
                // the isExplicit true used when encoding.
                timeStamp = DerBitString.GetInstance((Asn1TaggedObject)e.Current, true);
            }
        }
        public static SES_Signature GetInstance(object obj)
        {
            if (obj == null)
                return null;

            if (obj is SES_Signature)
                return (SES_Signature)obj;

            return new SES_Signature(Asn1Sequence.GetInstance(obj));
        }
        public override Asn1Object ToAsn1Object()
        {
            // The written order must stay as the constructor reads it, because elements are
            // matched only by position.
            Asn1EncodableVector v = new Asn1EncodableVector()
            {
                toSign,
                cert,
                signatureAlgID,
                signature,
            };

            v.AddOptionalTagged(true, 0, timeStamp);

            return new DerSequence(v);
        }
    }

}
