/*
 * Holds one entry of the envelope as twelve settable string properties. XmlSerializer writes each
 * non-null property as a child element named after it, and both envelope models keep a list of
 * these entries.
 */
using System;

namespace AlriRo.Model
{
    public class ENCRYPTED_KEY_DATA_ENVELOPE
    {

        public  String SYMMETRIC_KEY_ALGORITHM { get; set; }

        public string ENCRYPTED_KEY_DATA_ENVELOPE_ID { get; set; }

        public string ENCRYPTION_KEY { get; set; }

        public string EXT_ENCRYPTION_KEY { get; set; }

        public string SOURCE_FILE { get; set; }

        public string SOURCE_FILE_HASH { get; set; }

        public string ENCRYPTED_FILE { get; set; }

        public string ENCRYPTED_FILE_HASH { get; set; }

        public string CA_ORG_CODE { get; set; }

        public string ENCRYPTION_CERT_SN { get; set; }
        public string PUBLIC_KEY_ALGORITHM { get; set; }
        
        public string AWAITING_ENCRYPTION_FILE_HASH { get; set; }
    }





}
