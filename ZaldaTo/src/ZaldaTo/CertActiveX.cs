/*
 * COM-registered control, identified by its Guid, that signs a string through OneCertHelper and
 * returns the outcome as JSON text.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace ZaldaTo
{
    [Guid("D5D641C7-6BB5-47F3-9C2C-07FAE6DAF32F")]
    public class CertActiveX : ZaldaTo.ActiveXControl
    {
        public string PKCS1String(string srcData)
        {
            SOF_Pkcs1StringParam param = new SOF_Pkcs1StringParam();
            // An empty cert makes the helper search the installed certificates instead.
            param.cert = "";
            param.data = srcData;

            var json = JsonConvert.SerializeObject(OneCertHelper.SOF_Pkcs1String(param));

            return json;
        }

        public string Test()
        {
            return "test";
        }
        
    }
}
