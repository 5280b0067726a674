/*
 * Older envelope model used by XMLUtils. It has no XML attributes, so its list serializes as an
 * ENCRYPTED_KEY_DATA_ENVELOPE_LIST wrapper holding ENCRYPTED_KEY_DATA_ENVELOPE elements, and
 * EXT_ENCRYPTION_CERT_SN_LIST stays a single string.
 */
using System;
using System.Collections.Generic;

namespace AlriRo.Model
{
    [Serializable()]
    public class ENCRYPTED_KEY_ENVELOPE_XML
    {
        public String ORG_CODE { get; set; }

        public String ID_CARD_HASH { get; set; }

        public String ENCRYPTION_USER_TYPE { get; set; }

        public String TRADING_SYSTEM_CODE { get; set; }

        public String ENCRYPTION_MODE { get; set; }

        public String EXT_ENCRYPTION_MODE { get; set; }

        public String EXT_ENCRYPTION_CERT_SN_LIST { get; set; }

        public List<ENCRYPTED_KEY_DATA_ENVELOPE> ENCRYPTED_KEY_DATA_ENVELOPE_LIST { get; set; }

    }




}
