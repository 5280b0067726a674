// Stand-in for the CA vendor's COM server that SydaTia.CryptApi creates by its CLSID
// (140D9957-9BAE-4ED9-A96D-F9DE0FC67911). It has the TORNEZA_* method set of the CA library, so
// those calls go on to AlriRo.CryptApi as they are; its CAShare_EncryptFile lacks the bidder's
// organisation code and certificate serial, which are read from the certificate the way
// AlriRo's CAShare_EncryptFile2 reads them.
using System.Collections.Generic;

namespace SydaTiaServer
{
    public class CryptServer : AlriRo.CryptApi
    {
        public bool CAShare_EncryptFile(string sCert, List<string> lisFiles, string CA_ORG_CODE,
            string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath)
        {
            return CAShare_EncryptFile(sCert, TORNEZA_GetCertInfo(sCert, 144), TORNEZA_GetCertInfo(sCert, 2), lisFiles,
                CA_ORG_CODE, sIdCardHash, sEncryptionUserType, sTradingSystemCode, sZipFilePath);
        }
    }
}
