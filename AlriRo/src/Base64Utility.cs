using System;
using SyreRen.EncDec;

namespace AlriRo
{
    /// <summary>
    /// EncodeBase64 and DecodeBase64 are SyreRen's Base64Helper; this adds the check the key and
    /// file code makes before decoding.
    /// </summary>
    internal class Base64Utility : Base64Helper
    {
        /// <summary>
        /// True when str is non-empty, a whole number of 4-character groups and decodes as Base64.
        /// </summary>
        public static bool IsBase64(string str)
        {
            if (string.IsNullOrEmpty(str) || str.Length % 4 != 0)
            {
                return false;
            }
            try
            {
                Convert.FromBase64String(str);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
