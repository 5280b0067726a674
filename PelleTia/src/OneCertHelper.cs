/*
 * Provides the static entry points that RoutesHelper.GetResponse calls by method name through
 * reflection when the request path contains "onecertx". Each method that takes a parameter turns
 * it into a string, deserializes that JSON into a typed parameter object and forwards it to one
 * shared ISOF_CertificateCollectionX instance. An exception becomes the ErrorMsg of a fresh
 * ReturnModel. The certificate-info methods forward with no wrapping, and SOF_GetVersion builds
 * its reply locally.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using RequestModel = ZaldaTo.RequestModel;
using ZaldaTo;
using System.Collections;

namespace PelleTia {
    public static class OneCertHelper
    {
        /// <summary>
        /// Created once when the class is initialized and shared by every call here; ZcdHelper
        /// holds its own separate instance.
        /// </summary>
        private static ISOF_CertificateCollectionX SOF = new SOF_CertificateCollectionX();

        public static ReturnModel SOF_Pkcs1String(object objparam)
        {
            ReturnModel retModel = new ReturnModel();
            try
            {
                // objparam.ToString() must give JSON text that matches the parameter type; a null
                // objparam throws here and is reported through ErrorMsg.
                string parambstr = objparam.ToString();
                SOF_Pkcs1StringParam param = Newtonsoft.Json.JsonConvert.DeserializeObject<SOF_Pkcs1StringParam>(parambstr);
                retModel = SOF.SOF_Pkcs1String(param);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_Pkcs1String:{0}", ex.Message);
                // When deserialization or the forwarded call throws, retModel is still the fresh
                // instance, so only ErrorMsg is set and Status and ErrorCode keep their defaults.
                retModel.ErrorMsg = ex.Message;
            }

            return retModel;
        }
        public static ReturnModel SOF_ExtSealFile(object objparam)
        {
            ReturnModel retModel = new ReturnModel();
            try
            {
                string parambstr = objparam.ToString();
                SOF_ExtSealFileParam param = Newtonsoft.Json.JsonConvert.DeserializeObject<SOF_ExtSealFileParam>(parambstr);
                retModel = SOF.SOF_ExtSealFile(param);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_ExtSealFile:{0}", ex.Message);
                retModel.ErrorMsg = ex.Message;
            }
            return retModel;
        }
        public static ReturnModel SOF_ExtOpen(object objparam)
        {
            ReturnModel retModel = new ReturnModel();
            try
            {
                string parambstr = objparam.ToString();
                SOF_EnvOpenParam param = Newtonsoft.Json.JsonConvert.DeserializeObject<SOF_EnvOpenParam>(parambstr);
                retModel = SOF.SOF_ExtOpen(param);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_ExtSealFile:{0}", ex.Message);
                retModel.ErrorMsg = ex.Message;
            }
            return retModel;
        }
        public static ReturnModel SOF_GetEncCertInfo()
        {
            // No try/catch here: an exception passes through InvokeMember and reaches the catch in
            // GetResponse, which reports its message.
            return SOF.SOF_GetEncCertInfo();
        }
        public static ReturnModel SOF_GetSignCertInfo()
        {
            return SOF.SOF_GetSignCertInfo();
        }
        public static ReturnModel SOF_GetCertInfo()
        {
            return SOF.SOF_GetCertInfo();
        }
        public static ReturnModel SOF_GetVersion()
        {
            ReturnModel ret = new ReturnModel();
            Hashtable hashResult = new Hashtable();
            // Status 1 with ErrorCode 0 marks success; this version string is fixed and differs
            // from the one ZcdHelper reports.
            hashResult["Version"] = "2.0.1";
            ret.Status = 1;
            ret.ErrorCode = 0;
            ret.Result = hashResult;
            return ret;
        }


    }
}
