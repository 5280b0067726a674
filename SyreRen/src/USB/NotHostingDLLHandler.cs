using System;
using System.Runtime.InteropServices;

namespace SyreRen.USB
{
    /// <summary>
    /// 动态加载DLL的方式
    /// </summary>
    public class NotHostingDLLHandler : IDisposable
    {
        #region api声明
        [DllImport("Kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);
        [DllImport("Kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, String FunName);
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr lib);
        #endregion

        private IntPtr libr;
        public NotHostingDLLHandler(string path)
        {
            // A bad path gives IntPtr.Zero here without any error; the failure only shows when
            // Invoke is called.
            libr = LoadLibrary(path);
        }
        public Delegate Invoke(string funName, Type type)
        {
            Delegate d = null;
            try
            {
                // A missing export gives a zero pointer, GetDelegateForFunctionPointer throws, and
                // Invoke then returns null.
                IntPtr ptr = GetProcAddress(libr, funName);

                d = Marshal.GetDelegateForFunctionPointer(ptr, type);
            }
            catch (Exception)
            {
                Console.WriteLine(new System.ComponentModel.Win32Exception().Message);
            }
            return d;
        }
        /// <summary>
        /// The library is unloaded by Dispose, or by the finalizer when Dispose was not called, so
        /// delegates from Invoke must not be used after either.
        /// </summary>
        public void Dispose()
        {
            FreeLibrary(libr);
            GC.SuppressFinalize(this);
        }
        ~NotHostingDLLHandler()
        {
            FreeLibrary(libr);
        }
    }
}
