// Stand-in for the XS seal control (XSSealProvideSDKLib, COM) until its seal service has a stand-in:
// as on a machine without the control, creating it fails with "class not registered", which
// SealApplyHelper reports as the control's install fault.
using System.Runtime.InteropServices;

namespace XSSealProvideSDKLib
{
    public class XSSealOperatorClass
    {
        public XSSealOperatorClass() { throw new COMException("Class not registered", unchecked((int)0x80040154)); }
        public void XS_API_SetServiceParams(string url, string appKeyId, string appSecret) { }
        public string XS_API_GetSealInfo(int type) => null;
        public string XS_API_ApplyUniqueCode(string applyData) => null;
        public string XS_API_ApplyBianGeng(string applyData) => null;
        public string XS_API_ApplyDefer(string applyData) => null;
        public string XS_API_SearchBuBan(string applyData) => null;
        public bool XS_API_ApplyBuBan(string applyData, string sealImage) => false;
        public string XS_API_SearchTuiBan(string applyData) => null;
        public bool XS_API_ApplyTuiBan(string applyData, string sealImage) => false;
        public bool XS_API_WriteSealInfos(string applyData) => false;
    }
}
