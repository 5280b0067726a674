using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SyreRen.SKF
{
    /// <summary>
    /// SKF接口（GM/T 0016）的函数声明与结构体，经NotHostingDLLHandler从锁的DLL取得
    /// </summary>
    public class SKFHelper
    {
        #region 设备
        public delegate int SKF_EnumDev(bool bPresent, StringBuilder szNameList, out IntPtr pulSize);
        public delegate int SKF_ConnectDev(string szName, out IntPtr phDev);
        public delegate int SKF_DisConnectDev(IntPtr hDev);
        public delegate int SKF_GetDevInfo(IntPtr hDev, out DEVINFO pDevInfo);
        #endregion

        #region 应用
        public delegate int SKF_EnumApplication(IntPtr hDev, StringBuilder szAppName, out IntPtr pulSize);
        public delegate int SKF_OpenApplication(IntPtr hDev, string szAppName, out IntPtr phApplication);
        public delegate int SKF_CloseApplication(IntPtr hApplication);
        public delegate int SKF_VerifyPIN(IntPtr hApplication, int ulPINType, string szPIN, out int pulRetryCount);
        public delegate int SKF_EnumFiles(IntPtr hApplication, byte[] szFileList, out int pulSize);
        public delegate int SKF_DeleteFile(IntPtr hApplication, string szFileName);
        #endregion

        #region 容器与密码服务
        public delegate int SKF_EnumContainer(IntPtr hApplication, byte[] szContainerName, out IntPtr pulSize);
        public delegate int SKF_CreateContainer(IntPtr hApplication, string szContainerName, out IntPtr phContainer);
        public delegate int SKF_OpenContainer(IntPtr hApplication, string szContainerName, out IntPtr phContainer);
        public delegate int SKF_GenECCKeyPair(IntPtr hContainer, int ulAlgId, byte[] pBlob);
        public delegate int SKF_ECCSignData(IntPtr hContainer, byte[] pbData, int ulDataLen, byte[] pSignature);
        public delegate int SKF_DigestInit(IntPtr hDev, int ulAlgID, byte[] pPubKey, string pucID, int ulIDLen, out IntPtr phHash);
        public delegate int SKF_Digest(IntPtr hHash, byte[] pbData, int ulDataLen, byte[] pbHashData, ref int pulHashLen);
        #endregion

        #region 结构体
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct DEVINFO
        {
            public ushort Version;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Manufacturer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Issuer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Label;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string SerialNumber;
            public ushort HWVersion;
            public ushort FirmwareVersion;
            public uint AlgSymCap;
            public uint AlgAsymCap;
            public uint AlgHashCap;
            public uint DevAuthAlgId;
            public uint TotalSpace;
            public uint FreeSpace;
            public uint MaxECCBufferSize;
            public uint MaxBufferSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Reserved;
        }

        /// <summary>
        /// ECC公钥：BitLen + X[64] + Y[64]（坐标右对齐）
        /// </summary>
        public struct Struct_ECCPUBLICKEYBLOB
        {
            public int BitLen;
            public byte[] XCoordinate;
            public byte[] YCoordinate;
        }

        /// <summary>
        /// ECC签名：r[64] + s[64]（右对齐）
        /// </summary>
        public struct Struct_ECCSIGNATUREBLOB
        {
            public byte[] r;
            public byte[] s;
        }
        #endregion
    }
}
