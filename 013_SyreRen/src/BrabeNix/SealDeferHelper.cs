using MitaVo;
using SyreRen.EncDec;
using SyreRen.Log;
using System;
using System.Text;

namespace SyreRen.BrabeNix
{
    /// <summary>
    /// 签章展期（与 SealApplyHelper 同一翔晟控件）
    /// </summary>
    public static class SealDeferHelper
    {
        /// <summary>
        /// 读取锁内签章信息（解码后的XML）
        /// </summary>
        public static RetEntity<string> GetSealInfos_JSGGZY()
        {
            RetEntity<string> _returnM = new RetEntity<string>();
            try
            {
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                string bstrSealInfo = p.XS_API_GetSealInfo(1);
                if (string.IsNullOrEmpty(bstrSealInfo))
                {
                    _returnM.msg = "未读取到签章信息！";
                }
                else
                {
                    _returnM.code = "200";
                    _returnM.data = Base64Helper.DecodeBase64("gbk", bstrSealInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("GetSealInfos_JSGGZY=" + ex.Message, ex);
                _returnM.msg = ex is System.Runtime.InteropServices.COMException || ex is System.IO.FileNotFoundException ? "翔晟控件安装异常，请关闭当前应用，重新安装！" : ex.Message;
            }
            return _returnM;
        }

        /// <summary>
        /// 展期发章：返回控件应答（Base64的GBK XML，含 business/businessid、keysn）
        /// </summary>
        public static RetEntity<object> Defer(XsSealEntity model)
        {
            RetEntity<object> _returnM = new RetEntity<object>();
            try
            {
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);
                model.remark = "在线接口展期";
                model.paytype = decimal.Parse(model.receivables) > decimal.Zero ? "43" : "47";
                StringBuilder str = new StringBuilder();
                str.AppendFormat("<requestinfo>");
                str.AppendFormat("<projectname>{0}</projectname>", model.projectname);
                str.AppendFormat("<customername>{0}</customername>", model.customername);
                str.AppendFormat("<keysn>{0}</keysn>", model.keysn);
                str.AppendFormat("<receivables>{0}</receivables>", model.receivables);
                str.AppendFormat("<validtime>{0}</validtime>", model.validtime + "月");
                str.AppendFormat("<remark>{0}</remark>", model.remark);
                str.AppendFormat("<paytype>{0}</paytype>", model.paytype);
                str.AppendFormat("</requestinfo>");
                LogHelper.WriteLog("展期申请发章", str.ToString());
                string resultmsg = p.XS_API_ApplyDefer(Base64Helper.EncodeBase64("gbk", str.ToString()));
                if (string.IsNullOrEmpty(resultmsg))
                {
                    _returnM.msg = "展期发章失败！";
                }
                else
                {
                    _returnM.code = "200";
                    _returnM.data = resultmsg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex is System.Runtime.InteropServices.COMException || ex is System.IO.FileNotFoundException ? "翔晟控件安装异常，请关闭当前应用，重新安装！" : ex.Message;
            }
            return _returnM;
        }

        /// <summary>
        /// 展期写章：按业务流水号写入锁内
        /// </summary>
        public static RetEntity<object> Write(string businessid)
        {
            return SealApplyHelper.Write(businessid);
        }

        public static RetEntity<YwFpEntity> InvoiceFp(ref YwFpEntity fpEntity)
        {
            return SealApplyHelper.InvoiceFp(ref fpEntity);
        }
    }
}
