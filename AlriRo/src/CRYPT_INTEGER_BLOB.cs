/*
 * A byte count and an unmanaged pointer to that many bytes, in CryptoAPI blob layout.
 */
using System;
using System.Reflection;

namespace AlriRo
{
    [Obfuscation(Exclude = true)]
    internal struct CRYPT_INTEGER_BLOB
    {
        internal int cbData;
        internal IntPtr pbData;
    }
}
