/*
 * Exposes a JSZY_CATool.dll export through P/Invoke and uses it as a probe: IsNormal calls it once
 * and reports whether the library could be loaded and invoked, while the bool result and the
 * buffer content do not change the returned code.
 */
using MitaVo;
using System;
using System.Text;

namespace SyreRen.Dll
{
    /// <summary>
    /// 连盾诚安CA证书工具包助手类
    /// </summary>
    public static class JSZY_CAToolHelper
    {
        /// <summary>
        /// V1.0.7.2以及以后版本才有该接口，可以不用 调用打包签名密钥服务程序
        /// </summary>
        /// <param name="sVersion"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("JSZY_CATool.dll", EntryPoint = "JSZY_IsNeedUpdateAssitant")]
        public static extern bool JSZY_IsNeedUpdateAssitant(byte[] sVersion);

        /// <summary>
        /// 检测连盾诚安CA证书工具包助手服务是否启动
        /// </summary>
        /// <returns></returns>
        public static RetEntity<string> IsNormal()
        {
            RetEntity<string> retEntity = new RetEntity<string>();
            try
            {
                string ret = "";
                //连盾助手返回用的函数，判断是否正常返回来结果，有结果则免安装
                byte[] sVersion = new byte[10];
                // The native side gets a 10-byte buffer to fill, and a missing library surfaces on
                // this call as DllNotFoundException.
                JSZY_IsNeedUpdateAssitant(sVersion);
                ret = Encoding.UTF8.GetString(sVersion);
                // This line is reached only when the native call returned without throwing.
                retEntity.code = "200";
            }
            catch (DllNotFoundException dllEx)
            {
                // "404" separates a missing DLL from other failures, which keep the default code
                // and set only msg.
                retEntity.code = "404";
                retEntity.msg = dllEx.Message;
            }
            catch (Exception ex)
            {
                retEntity.msg = ex.Message;
            }

            return retEntity;
        }
    }
}
