/*
 * Holds the static entry points that RoutesHelper invokes by method name when the request path
 * contains "zcd". Each method deserializes its JSON parameter and forwards it to one shared
 * ISOF_CertificateCollectionX instance, turning exceptions into ErrorMsg.
 * SOF_DecryptSessionKeyInit and SOF_DecryptSessionKeyFinal both go through that same static
 * instance.
 */
using System;
using System.Collections;
using ZaldaTo;

namespace PelleTia {
    public static class ZcdHelper
    {
        /// <summary>
        /// Created when the class is initialized, separate from the instance in OneCertHelper.
        /// </summary>
        private static ISOF_CertificateCollectionX SOF = new SOF_CertificateCollectionX();
        public static ReturnModel SOF_DecryptSessionKeyInit(object objparam)
        {
            ReturnModel retModel = new ReturnModel();
            try
            {
                string parambstr = objparam.ToString();
                var param = Newtonsoft.Json.JsonConvert.DeserializeObject<DecryptSessionKeyInitParam>(parambstr);
                retModel = SOF.SOF_DecryptSessionKeyInit(param);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_DecryptSessionKeyInit:{0}", ex.Message);
                retModel.ErrorMsg = ex.Message;
            }
            return retModel;
        }
        public static ReturnModel SOF_DecryptSessionKeyFinal(object objparam)
        {
            ReturnModel retModel = new ReturnModel();
            try
            {
                string parambstr = objparam.ToString();
                // The parameter is read as a loose Hashtable and only its "bstrparams" entry is
                // passed on as a string; a missing key gives null, and ToString then throws,
                // reported through ErrorMsg.
                Hashtable hash = Newtonsoft.Json.JsonConvert.DeserializeObject<Hashtable>(parambstr);
                retModel = SOF.SOF_DecryptSessionKeyFinal(hash["bstrparams"].ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOF_DecryptSessionKeyFinal:{0}", ex.Message);
                retModel.ErrorMsg = ex.Message;
            }
            return retModel;
        }
        public static ReturnModel SOF_GetVersion()
        {
            ReturnModel ret = new ReturnModel();
            Hashtable hashResult = new Hashtable();
            // A fixed version, different from the one OneCertHelper reports.
            hashResult["Version"] = "1.0.1";
            ret.Status = 1;
            ret.ErrorCode = 0;
            ret.Result = hashResult;
            return ret;
        }


    }
}
