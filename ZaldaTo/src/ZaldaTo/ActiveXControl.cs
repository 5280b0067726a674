using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZaldaTo
{
    /// <summary>
    /// Base of the controls a page hosts as ActiveX: a COM-visible UserControl that tells the
    /// browser, through IObjectSafety, that its IDispatch may be scripted and that it may be
    /// initialised from persisted data.
    /// </summary>
    [ComVisible(true)]
    public class ActiveXControl : UserControl, IObjectSafety
    {
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        private static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");
        private static readonly Guid IID_IDispatchEx = new Guid("A6EF9860-C720-11D0-9337-00A0C90DCAA9");
        private static readonly Guid IID_IPersistStorage = new Guid("0000010A-0000-0000-C000-000000000046");
        private static readonly Guid IID_IPersistStream = new Guid("00000109-0000-0000-C000-000000000046");
        private static readonly Guid IID_IPersistPropertyBag = new Guid("37D84F60-42CB-11CE-8135-00AA004BB851");

        private int enabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;

        public int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            int options = SafeOptions(riid);
            pdwSupportedOptions = options;
            pdwEnabledOptions = enabledOptions & options;
            return options == 0 ? E_NOINTERFACE : S_OK;
        }

        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            int options = SafeOptions(riid);
            if (options == 0)
            {
                return E_NOINTERFACE;
            }
            if ((dwOptionSetMask & ~options) != 0)
            {
                return E_FAIL;
            }
            enabledOptions = (enabledOptions & ~dwOptionSetMask) | (dwEnabledOptions & dwOptionSetMask);
            return S_OK;
        }

        private static int SafeOptions(Guid riid)
        {
            if (riid == IID_IDispatch || riid == IID_IDispatchEx)
            {
                return INTERFACESAFE_FOR_UNTRUSTED_CALLER;
            }
            if (riid == IID_IPersistStorage || riid == IID_IPersistStream || riid == IID_IPersistPropertyBag)
            {
                return INTERFACESAFE_FOR_UNTRUSTED_DATA;
            }
            return 0;
        }
    }
}
