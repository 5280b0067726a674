/*
 * Reads a hardware key serial number and returns it in a RetEntity. Success gives code "200" with
 * the serial, an exception gives "500" with its text, and otherwise the code is left as
 * constructed with a failure message. GetKeyNo tries OneCertHelper first and falls back to an
 * ActiveX control. The other two methods each use one COM component with no fallback.
 */
using System;
using MitaVo;
using SyreRen.Cert;

namespace SyreRen.USB
{
    /// <summary>
    /// 获取手持锁号
    /// </summary>
    public static class KeyHelper
    {
        public static  RetEntity<string> GetKeyNo()
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                // The failure text is set before any attempt, so every path that ends without a
                // serial and without an exception returns it. It is cleared only on success.
                ret.msg = "锁号获取失败";
                string bh = OneCertHelper.GetKeyNo();
                if (string.IsNullOrEmpty(bh))
                {
                    
                    //获取世纪鹏博锁号
                    AxOCXTOCHENLib.AxOcxToChen myToChen = new AxOCXTOCHENLib.AxOcxToChen();
                    // CreateControl creates the underlying ActiveX control, which the wrapper
                    // needs before ReadSerial can be called on it.
                    myToChen.CreateControl();
                    
                    bh = myToChen.ReadSerial(0);
                }
                
                if (!string.IsNullOrEmpty(bh))
                {
                    ret.code = "200";            
                    ret.data = bh;
                    ret.msg = "";
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
            }
            return ret;
        }

        //世纪鹏博锁号
        public static RetEntity<string> GetKeyNoByOcxToChen()
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                ret.data = "";
                ret.msg = "锁号获取失败";
                string bh = "";

                //获取世纪鹏博锁号
                AxOCXTOCHENLib.AxOcxToChen myToChen = new AxOCXTOCHENLib.AxOcxToChen();
                myToChen.CreateControl();

                bh = myToChen.ReadSerial(0);

                if (!string.IsNullOrEmpty(bh))
                {
                    ret.code = "200";
                    ret.data = bh;
                    ret.msg = "";
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
            }
            return ret;
        }


        //华大锁号
        public static RetEntity<string> GetKeyNoByHD_GetDevID()
        {
            RetEntity<string> ret = new RetEntity<string>();
            try
            {
                ret.data = "";
                ret.msg = "锁号获取失败";
                string bh = "";
                HD_GETDEVID_JHLib.HDGetIDClass hDGetIDClass = new HD_GETDEVID_JHLib.HDGetIDClass();
                // The result has the same shape as above, but the serial comes from a COM class
                // with no fallback, and an empty string counts as failure.
                bh = hDGetIDClass.HD_GetDeviceID();


                if (!string.IsNullOrEmpty(bh))
                {
                    ret.code = "200";
                    ret.data = bh;
                    ret.msg = "";
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
            }
            return ret;
        }
    }
}
