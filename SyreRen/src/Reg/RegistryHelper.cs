using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SyreRen.Reg
{
    /// <summary>
    /// 注册表帮助类
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// 读取HKEY_LOCAL_MACHINE下的值，键或值不存在时返回""
        /// </summary>
        public static string GetLocalMachineValue(string path, string name)
        {
            return GetValue(Registry.LocalMachine, path, name);
        }

        /// <summary>
        /// 读取HKEY_CLASSES_ROOT下的值，name为""时读默认值
        /// </summary>
        public static string GetClassesRootValue(string path, string name)
        {
            return GetValue(Registry.ClassesRoot, path, name);
        }

        /// <summary>
        /// HKEY_LOCAL_MACHINE下的键是否存在
        /// </summary>
        public static bool LocalMachineIsExsit(string path)
        {
            return IsExsit(Registry.LocalMachine, path);
        }

        /// <summary>
        /// HKEY_CLASSES_ROOT下的键是否存在
        /// </summary>
        public static bool ClassesRootIsExsit(string path)
        {
            return IsExsit(Registry.ClassesRoot, path);
        }

        /// <summary>
        /// 删除HKEY_LOCAL_MACHINE下键的若干值，键不存在或值已不在都算成功
        /// </summary>
        public static bool DelLocalMachineValue(string path, List<string> names)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
                {
                    if (key != null)
                    {
                        foreach (string name in names)
                        {
                            key.DeleteValue(name, false);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 键是否存在，path带根键名（如HKEY_LOCAL_MACHINE\SOFTWARE\...）
        /// </summary>
        public static bool IsExsit(string path)
        {
            return IsExsit(GetRoot(ref path), path);
        }

        /// <summary>
        /// 读取值，path带根键名（如HKEY_LOCAL_MACHINE\SOFTWARE\...）
        /// </summary>
        public static string GetValue(string path, string name)
        {
            return GetValue(GetRoot(ref path), path, name);
        }

        private static RegistryKey GetRoot(ref string path)
        {
            int i = path.IndexOf('\\');
            RegistryKey root;
            switch ((i < 0 ? path : path.Substring(0, i)).ToUpper())
            {
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    root = Registry.ClassesRoot;
                    break;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    root = Registry.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    root = Registry.LocalMachine;
                    break;
                default:
                    //没有根键名时按HKEY_LOCAL_MACHINE
                    return Registry.LocalMachine;
            }
            path = i < 0 ? "" : path.Substring(i + 1);
            return root;
        }

        private static bool IsExsit(RegistryKey root, string path)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(path))
                {
                    return key != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string GetValue(RegistryKey root, string path, string name)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(path))
                {
                    return key == null ? "" : Convert.ToString(key.GetValue(name));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
