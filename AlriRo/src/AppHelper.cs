/*
 * Encrypts a string with a certificate by calling an MKF_ECCEncrypt routine from an external
 * library. It does this either through a native export bound to a BSTR-marshalled delegate or
 * through reflection on a managed assembly. Both paths load the library from a path supplied by
 * the caller on every call and log that path. Any failure is logged by its exception message and
 * gives an empty string.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using SyreRen.USB;
namespace AlriRo
{
    class AppHelper
    {
        /// <summary>
        /// Shape of the native export: four strings in and one string out, each marshalled as a COM
        /// BSTR in both directions.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        internal delegate string MKF_ECCEncrypt
            (
            [MarshalAs(UnmanagedType.BStr)] string sData,
            [MarshalAs(UnmanagedType.BStr)] string sCert,
            [MarshalAs(UnmanagedType.BStr)] string ext1,
            [MarshalAs(UnmanagedType.BStr)] string ext2
            );

        internal string ECCEncrypt(string dllPath, string sData, string sCert, string ext1, string ext2)
        {
            string result = "";
            try
            {
                LogHelper.ShowMsg("ECCEncrypt-dll:" + dllPath);
                using (NotHostingDLLHandler dllHandle = new NotHostingDLLHandler(dllPath))
                {
                    // The delegate is bound and called inside the using block, so the call happens
                    // before dllHandle is disposed.
                    MKF_ECCEncrypt ecc = (MKF_ECCEncrypt)dllHandle.Invoke("MKF_ECCEncrypt", typeof(MKF_ECCEncrypt));
                    result = ecc(sData, sCert, ext1, ext2);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("ECCEncrypt:" + ex.Message);
            }
            return result;
        }

        internal string HRECCEncrypt(string dllPath, string sData, string sCert)
        {
            string result = "";
            try
            {
                LogHelper.ShowMsg("HRECCEncrypt-dll:" + dllPath);
                Assembly assembly = Assembly.LoadFrom(dllPath);

                Type type = assembly.GetType("TORNEZAApp.CryptAppApi");
                object objApi = Activator.CreateInstance(type);

                MethodInfo method = type.GetMethod("MKF_ECCEncrypt");
                // A missing type or method, or a null result from Invoke, raises an exception that
                // the catch below logs, so the caller gets an empty string.
                result = method.Invoke(objApi, new object[] { sData, sCert }).ToString();
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("ECCEncrypt:" + ex.Message);
            }
            return result;
        }
    }
}
