/*
 * Declares the dispatch contract that COM and script clients bind to. The Guid fixes the interface
 * identity, and each DispId fixes the number a late-bound caller invokes, so changing or reusing a
 * DispId breaks callers already written against it. Parameters and results are strings, ints and
 * bools, plus string lists in the CAShare_ methods. Every method that takes source and destination
 * file names returns a bool.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AlriRo
{
    [Guid("DA4296EE-AE28-4754-B461-BE93388B6CB2")]
    public interface ICryptApi
    {
        [DispId(1)]
        string TORNEZA_GetVersion();

        [DispId(2)]
        int TORNEZA_GetKeyNum();

        [DispId(3)]
        string TORNEZA_GetCert(int type);

        [DispId(4)]
        bool TORNEZA_VerifyPin(string sPin);

        [DispId(5)]
        string TORNEZA_GetCertInfo(string sCert, int nType);

        [DispId(6)]
        string TORNEZA_GetKeySN();

        [DispId(7)]
        string TORNEZA_SignData(string sData);

        [DispId(8)]
        bool TORNEZA_VerifySignData(string sCert, string sData, string sSignData);

        [DispId(9)]
        string TORNEZA_EncryptData(string sData, string sCert);

        [DispId(10)]
        string TORNEZA_EncryptDataByCert(string sData, string sCert);

        [DispId(11)]
        string TORNEZA_DecryptData(string sData);

        [DispId(12)]
        string TORNEZA_DecryptDataByPin(string sData, string sPin);

        [DispId(13)]
        bool TORNEZA_EncryptFile(string sCert, string sSrcFileName, string sDstFileName);

        [DispId(14)]
        bool TORNEZA_EncryptFileEx1(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName);

        [DispId(15)]
        bool TORNEZA_EncryptFileEx2(string sTbrCert, string sZbrCert, string sSrcFileName, string sDstFileName);

        [DispId(16)]
        bool TORNEZA_SymDecryptFile(string SessionKey, string sSrcFileName, string sDstFileName);

        [DispId(17)]
        bool TORNEZA_DecryptFile(string sSrcFileName, string sDstFileName);

        /// <summary>
        /// Takes the files to package as a List&lt;string&gt; and a target zip path, next to the
        /// identity strings. The three CAShare_ methods share this leading parameter list, and each
        /// later one appends parameters to it.
        /// </summary>
        [DispId(18)]
        bool CAShare_EncryptFile(string sCert, string ORG_CODE, string ENCRYPTION_CERT_SN, List<string> lisFiles, string CA_ORG_CODE, string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath);

        [DispId(19)]
        bool CAShare_EncryptFileEx(string sCert, string ORG_CODE, string ENCRYPTION_CERT_SN, List<string> lisFiles, string CA_ORG_CODE, string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath, string sBdbh);

        /// <summary>
        /// The last two parameters are optional for C# callers using this interface. When omitted
        /// they arrive as an empty string and null, so an implementation has to accept a null list.
        /// </summary>
        [DispId(20)]
        bool CAShare_EncryptFileCEB(string sCert, string ORG_CODE, string ENCRYPTION_CERT_SN, List<string> lisFiles, string CA_ORG_CODE, string sIdCardHash, string sEncryptionUserType, string sTradingSystemCode, string sZipFilePath, string sBdbh, string sExtEncryptedMode = "", List<string> lisNotBidderCAEncryptionCert = null);

        [DispId(21)]
        bool TORNEZA_EncryptFile2(string sSrcFileName, string sDstFileName);

        [DispId(22)]
        bool TORNEZA_DecryptFile2(string sSrcFileName, string sDstFileName);

        [DispId(23)]
        bool TORNEZA_ZBREncryptFile(string sCert, string sSrcFileName, string sDstFileName);

        /// <summary>
        /// DispIds 24 to 29 are unassigned, so a new method can take a free number without
        /// renumbering existing ones.
        /// </summary>
        [DispId(30)]
        void CA_SetCertType(int nCertType);

        [DispId(31)]
        string CA_EncryptSessionKey(string sData, string sCert);

        [DispId(32)]
        bool CA_IsNeedUpdateAssitant();

        [DispId(33)]
        int CA_GetLastError(string sError);

        [DispId(34)]
        bool CA_EncryptFileByTbrDevCert(string sSrcFileName, string sDstFileName, string sCert);

        [DispId(35)]
        bool CA_DecryptFileByTbrCert(string sSrcFileName, string sDstFileName);

        [DispId(36)]
        bool CA_EncryptFileBySessionKey(string sSrcFileName, string sDstFileName);

        [DispId(37)]
        string CA_GetSessionKey();

        [DispId(38)]
        bool TORNEZA_SetPID(string pid);
    }
}
