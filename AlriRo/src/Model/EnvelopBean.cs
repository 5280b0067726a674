/*
 * Carries seven string values about an encrypting user and their certificate, such as organization
 * code, ID-card hash and certificate serial.
 */
using System;

namespace AlriRo.Model
{
    public class EnvelopBean
    {
        public String ORG_CODE { get; set; }

        public string ID_CARD_HASH { get; set; }

        public string CA_ORG_CODE { get; set; }   
        
        public string ENCRYPTION_CERT_SN { get; set; }
        public string PUBLIC_KEY_ALGORITHM { get; set; }
        
        public string ENCRYPTION_USER_TYPE { get; set; }

        public string TRADING_SYSTEM_CODE { get; set; }

    }  

   

}
