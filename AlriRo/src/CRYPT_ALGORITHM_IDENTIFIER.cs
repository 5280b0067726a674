/*
 * Has the same fields as CryptoAPI's CRYPT_ALGORITHM_IDENTIFIER: an OID string and a parameter
 * blob.
 */
using System.Reflection;

namespace AlriRo
{
    [Obfuscation(Exclude = true)]
    internal struct CRYPT_ALGORITHM_IDENTIFIER
    {
        internal string pszObjId;
        internal CRYPT_INTEGER_BLOB Parameters;
    }
}
