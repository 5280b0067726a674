using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using SyreRen.USB;

namespace AlriRo
{
    /// <summary>
    /// Reads the seals kept on the key through the seal tool DLL of the seal's vendor
    /// (JSZY_SealTool.dll, HRSealSdkV21.dll, KG_ReadSealInfo.dll). Each DLL exports
    /// TORNEZA_IsExist(BSTR) → BOOL and TORNEZA_ReadSealsData(BSTR) → BSTR, the seal list as the
    /// JSON of SealListModel.
    /// </summary>
    public class SealToolHelper
    {
        [return: MarshalAs(UnmanagedType.Bool)]
        internal delegate bool SealTool_IsExist([MarshalAs(UnmanagedType.BStr)] string sParam);

        internal delegate IntPtr SealTool_ReadSealsData([MarshalAs(UnmanagedType.BStr)] string sParam);

        private static readonly string[] sealTools = { "JSZY_SealTool.dll", "HRSealSdkV21.dll", "KG_ReadSealInfo.dll" };

        /// <summary>
        /// The seal tool DLL in use; "" until TORNEZA_IsExist has found one.
        /// </summary>
        public string dllPath { get; set; }

        public SealToolHelper(string dllPath)
        {
            this.dllPath = dllPath ?? "";
        }

        /// <summary>
        /// Whether the key holds seals. With no dllPath yet, the seal tools are asked in turn and
        /// the first that finds seals becomes dllPath.
        /// </summary>
        public bool TORNEZA_IsExist(string sParam)
        {
            if (!string.IsNullOrEmpty(dllPath))
            {
                return IsExist(dllPath, sParam);
            }
            foreach (string sealTool in sealTools)
            {
                if (IsExist(sealTool, sParam))
                {
                    dllPath = sealTool;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The seals on the key through dllPath; an empty list when none can be read.
        /// </summary>
        public SealListModel TORNEZA_ReadSealsData(string sParam)
        {
            SealListModel sealList = new SealListModel();
            try
            {
                IntPtr ptr = ReadSealsDataPtr(dllPath, sParam);
                if (ptr != IntPtr.Zero)
                {
                    string json = Marshal.PtrToStringBSTR(ptr);
                    Marshal.FreeBSTR(ptr);
                    sealList = JsonConvert.DeserializeObject<SealListModel>(json) ?? sealList;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("TORNEZA_ReadSealsData:" + ex.Message);
            }
            return sealList;
        }

        public bool TORNEZA_IsExistByPath(string path)
        {
            return IsExist(path, "");
        }

        /// <summary>
        /// The tool's BSTR as it returns it; the caller reads and frees it.
        /// </summary>
        public IntPtr TORNEZA_ReadSealsDataPtrByPath(string path)
        {
            return ReadSealsDataPtr(path, "");
        }

        private bool IsExist(string path, string sParam)
        {
            try
            {
                using (NotHostingDLLHandler dllHandler = new NotHostingDLLHandler(path))
                {
                    SealTool_IsExist isExist = (SealTool_IsExist)dllHandler.Invoke("TORNEZA_IsExist", typeof(SealTool_IsExist));
                    return isExist(sParam);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ShowMsg("TORNEZA_IsExist:" + path + ":" + ex.Message);
                return false;
            }
        }

        private IntPtr ReadSealsDataPtr(string path, string sParam)
        {
            using (NotHostingDLLHandler dllHandler = new NotHostingDLLHandler(path))
            {
                SealTool_ReadSealsData readSealsData = (SealTool_ReadSealsData)dllHandler.Invoke("TORNEZA_ReadSealsData", typeof(SealTool_ReadSealsData));
                return readSealsData(sParam);
            }
        }
    }

    /// <summary>
    /// 锁内印章列表
    /// </summary>
    public class SealListModel
    {
        public List<SealItemModel> seallist { get; set; } = new List<SealItemModel>();
    }

    /// <summary>
    /// 锁内印章
    /// </summary>
    public class SealItemModel
    {
        /// <summary>
        /// 印章类型
        /// </summary>
        public string sealtype { get; set; }
        /// <summary>
        /// 印章名称
        /// </summary>
        public string sealname { get; set; }
        /// <summary>
        /// 印模图片（Base64）
        /// </summary>
        public string sealpic { get; set; }
        /// <summary>
        /// 项目编号
        /// </summary>
        public List<string> projectcode { get; set; }
        /// <summary>
        /// 有效期截止
        /// </summary>
        public string validend { get; set; }
    }
}
