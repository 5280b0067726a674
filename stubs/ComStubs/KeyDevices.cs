// Stand-ins for the key-reading COM/ActiveX libraries (HD_GETDEVID_JHLib, AxOCXTOCHENLib,
// AxXSKeyActivationCtlLib): they read the soft token (ComStubs.SoftToken). The Ax* host wrappers are
// plain Windows Forms controls here.
using System.Windows.Forms;
using ComStubs;

namespace HD_GETDEVID_JHLib
{
    public class HDGetIDClass
    {
        /// <summary>Serial number of the key present, "" when there is none.</summary>
        public string HD_GetDeviceID() => SoftToken.Serial;
    }
}

namespace AxOCXTOCHENLib
{
    public class AxOcxToChen : Control
    {
        /// <summary>Serial number of the index-th key present ("" past the last).</summary>
        public string ReadSerial(int index) => index == 0 ? SoftToken.Serial : "";
    }
}

namespace AxXSKeyActivationCtlLib
{
    /// <summary>Key licence activation. No licence or activation server can be had here: every step refuses.</summary>
    public class AxXSKeyActivationCtl : Control
    {
        public int XS_API_AddAboutLicense(string license) => -1;

        /// <summary>0: the soft token is no key type the vendor knows (100 would mean "no activation needed").</summary>
        public int XS_API_GetUKType() => 0;

        public string XS_API_ApplyActivationcode(string param) => "";

        public int XS_API_ActivateUK(string param) => -1;
    }
}
