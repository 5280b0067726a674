namespace AlriRo {
    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;

    #region Help Structures

    /// <summary>
    /// Sequential layout keeps field order identical to the native parameter block, so fields must
    /// not be reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Obfuscation(Exclude = true)]
    internal struct PCRYPT_KEY_SIGN_MESSAGE_PARA {
        /// <summary>
        /// cbSize should hold the marshalled size of this struct.
        /// </summary>
        internal int cbSize;
        internal int dwMsgAndCertEncodingType;
        internal IntPtr hCryptProv;
        internal int dwKeySpec;
        internal CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
        internal byte[] pvHashAuxInfo;
        internal CRYPT_ALGORITHM_IDENTIFIER PubKeyAlgorithm;
    }
    #endregion
}
