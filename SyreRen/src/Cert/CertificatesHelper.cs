/*
 * Removes certificates from the current user's personal ("MY") store and reads the CRL
 * distribution address from a certificate. The two clearing routines open the existing store
 * read-write and remove the certificates picked out by subject or issuer text. GetCrl decodes a
 * Base64 certificate and reads its extension 2.5.29.31. All three log failures through LogHelper
 * instead of throwing.
 */
using SyreRen.Log;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SyreRen.Cert
{
    /// <summary>
    /// 证书帮助类
    /// </summary>
    public static class CertificatesHelper
    {
        /// <summary>
        /// 清除证书（IE）
        /// </summary>
        /// <returns></returns>
        public static void ClearIECerts()
        {
            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                X509Certificate2Collection cols = store.Certificates;
                foreach (X509Certificate2 item in cols)
                {
                    // ToLower makes the match case-insensitive, and IndexOf(...) > 0 requires the
                    // text to start after the subject's first character.
                    if (item.Subject.ToLower().IndexOf("jshr") > 0)
                    {
                        store.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ClearIECerts=" + ex.Message, ex);
            }
        }



        public static void ClearAllIECerts()
        {
            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                X509Certificate2Collection cols = store.Certificates;
                foreach (X509Certificate2 item in cols)
                {
                    string issuer = item.Issuer;
                    // A certificate is kept when its issuer contains the marker after the first
                    // character; every other certificate in the store is removed.
                    if (issuer.IndexOf("DigiCert") > 0)
                    {
                        continue;
                    }
                    store.Remove(item);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ClearIECerts=" + ex.Message, ex);
            }
        }
        public static string GetCrl(string sCert)
        {
            string crlStr = "";
            try
            {
                // Commas are stripped before Base64 decoding. Any other invalid character makes
                // FromBase64String throw, and the method then returns an empty string.
                sCert = sCert.Replace(",", "");
                X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(sCert));
                X509Extension exten = cert.Extensions["2.5.29.31"];
                if (exten != null)
                {
                    AsnEncodedData asndata = new AsnEncodedData(exten.Oid, exten.RawData);
                    // Format(false) renders the extension as multi-line text. Only the first
                    // non-empty line is used, and the text after its first '=' becomes the result.
                    // A certificate without the extension returns an empty string.
                    string[] crl = asndata.Format(false).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    crlStr = crl[0].Split(new char[] { '=' })[1];
                }
                return crlStr;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("GetCrl="+ex.Message, ex);
                return crlStr;
            }
        


        
        }



    }

   
}
