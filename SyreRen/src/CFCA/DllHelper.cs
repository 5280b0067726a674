/*
 * Declares P/Invoke bindings to two native libraries that expose the same four functions, each
 * taking no arguments and returning a bool. DllHelper binds the first library and HSICDllHelper
 * the second, so a caller chooses the library by choosing the class.
 */
using System.Runtime.InteropServices;

namespace SyreRen.CFCA
{
    public static class DllHelper
    {
        /// <summary>
        /// 清除为空的无效容器
        /// </summary>
        /// <returns></returns>
        [DllImport("GarvedexTech_CertIECtrl.dll")]
        public static extern bool HD_ClearEmptyContainer();

        [DllImport("GarvedexTech_CertIECtrl.dll")]
        public static extern bool HD_RegisterAllCertToIE();
        [DllImport("GarvedexTech_CertIECtrl.dll")]
        public static extern bool HD_DeleteAllCertFrIE();
        [DllImport("GarvedexTech_CertIECtrl.dll")]
        public static extern bool HD_CheckKeyCertFrIE();
    }
    /// <summary>
    /// Same entry points as DllHelper, but resolved from the second library, which is loaded on the
    /// first call to any of these methods.
    /// </summary>
    public static class HSICDllHelper
    {
        /// <summary>
        /// 清除为空的无效容器
        /// </summary>
        /// <returns></returns>
        [DllImport("GarvedexTech_SKFCertIECtrl.dll")]
        public static extern bool HD_ClearEmptyContainer();

        [DllImport("GarvedexTech_SKFCertIECtrl.dll")]
        public static extern bool HD_RegisterAllCertToIE();
        [DllImport("GarvedexTech_SKFCertIECtrl.dll")]
        public static extern bool HD_DeleteAllCertFrIE();
        [DllImport("GarvedexTech_SKFCertIECtrl.dll")]
        public static extern bool HD_CheckKeyCertFrIE();
    }
}
