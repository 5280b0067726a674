using MitaVo;
using SyreRen.EncDec;
using SyreRen.Log;
using SyreRen.Xml;
using System;
using System.Text;

namespace SyreRen.BrabeNix
{
    /// <summary>
    /// 签章延期（翔晟控件）
    /// </summary>
    public static class SealDeferHelper
    {
        #region 获取锁信息（江苏公共资源）

        /// <summary>
        /// 获取锁信息（江苏公共资源），返回解码后的签章信息
        /// </summary>
        /// <returns></returns>
        public static RetEntity<string> GetSealInfos_JSGGZY()
        {
            RetEntity<string> _returnM = new RetEntity<string>();
            try
            {
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //获取章信息
                string bstrSealInfo = p.XS_API_GetSealInfo(2);
                string bstrSealInfo_decode = Base64Helper.DecodeBase64("gbk", bstrSealInfo);
                LogHelper.WriteLog("获取锁信息（江苏公共资源）", bstrSealInfo_decode);
                if (!string.IsNullOrEmpty(XmlHelper.GetXmlNodeList(bstrSealInfo_decode, "sealinfos/sealinfo", "sealinfo")))
                {
                    _returnM.code = "200";
                    _returnM.data = bstrSealInfo_decode;
                }
                else
                {
                    _returnM.code = "404";
                    _returnM.msg = "请确认当前锁是否为副锁（没有签章）？";
                }
            }
            catch (System.Runtime.InteropServices.COMException cexp)
            {
                LogHelper.WriteLog("GetSealInfos_JSGGZY=" + cexp.Message, cexp);
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (System.IO.FileNotFoundException)
            {
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex.Message;
            }
            return _returnM;
        }

        #endregion

        #region 延期接口

        /// <summary>
        /// 延期接口，返回办件信息（gbk编码的base64）
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static RetEntity<object> Defer(XsSealEntity model)
        {
            RetEntity<object> _returnM = new RetEntity<object>();
            try
            {
                //对应COM中的对象
                XSSealProvideSDKLib.XSSealOperatorClass p = new XSSealProvideSDKLib.XSSealOperatorClass();
                //设置服务参数（url、秘钥）
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);

                model.remark = "江苏在线接口延期";
                //默认微信支付
                model.paytype = "47";
                //金额大于0为现金支付
                if (decimal.Parse(model.receivables) > decimal.Zero)
                {
                    model.paytype = "43";
                }
                //延期信息拼接（印章沿用原办件）
                StringBuilder str = new StringBuilder();
                str.AppendFormat("<requestinfo>");
                str.AppendFormat("<projectname>{0}</projectname>", model.projectname);
                str.AppendFormat("<customername>{0}</customername>", model.customername);
                str.AppendFormat("<keysn>{0}</keysn>", model.keysn);
                str.AppendFormat("<ownedEnterprises>{0}</ownedEnterprises>", model.ownedEnterprises);
                str.AppendFormat("<receivables>{0}</receivables>", model.receivables);
                str.AppendFormat("<validtime>{0}</validtime>", model.validtime + "月");
                str.AppendFormat("<paperNum1>{0}</paperNum1>", model.paperNum1);
                str.AppendFormat("<customerType>{0}</customerType>", model.customerType);
                str.AppendFormat("<contactor>{0}</contactor>", "1");
                str.AppendFormat("<contactorNum>{0}</contactorNum>", "1");
                str.AppendFormat("<typesOfPersonnel>{0}</typesOfPersonnel>", model.typesOfPersonnel);
                if (string.IsNullOrEmpty(model.paperType1))
                {
                    str.AppendFormat("<paperType1>{0}</paperType1>", model.customerType == "1" ? "38" : "34");
                }
                else
                {
                    str.AppendFormat("<paperType1>{0}</paperType1>", model.paperType1);
                }
                str.AppendFormat("<remark>{0}</remark>", model.remark);
                str.AppendFormat("<paytype>{0}</paytype>", model.paytype);
                str.AppendFormat("</requestinfo>");
                LogHelper.WriteLog("申请延期", str.ToString());
                string bstrApplyData = Base64Helper.EncodeBase64("gbk", str.ToString());
                //申请延期
                string resultmsg = p.XS_API_ApplyYanQi(bstrApplyData);
                if (string.IsNullOrEmpty(resultmsg))
                {
                    _returnM.msg = "申请延期失败！";
                }
                else
                {
                    _returnM.code = "200";
                    _returnM.data = resultmsg;
                }
            }
            catch (System.Runtime.InteropServices.COMException cexp)
            {
                LogHelper.WriteLog(cexp.Message, cexp);
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (System.IO.FileNotFoundException)
            {
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex.Message;
            }
            return _returnM;
        }

        #endregion

        #region 写章

        /// <summary>
        /// 按办件编号写章
        /// </summary>
        /// <param name="businessid"></param>
        /// <returns></returns>
        public static RetEntity<object> Write(string businessid)
        {
            string bstrApplyData = Base64Helper.EncodeBase64("gbk", "<requestinfo><businessid>" + businessid + "</businessid></requestinfo>");
            return SealApplyHelper.Write(bstrApplyData);
        }

        #endregion

        #region 开票

        /// <summary>
        /// 延期开票
        /// </summary>
        /// <param name="fpEntity"></param>
        /// <returns></returns>
        public static RetEntity<YwFpEntity> InvoiceFp(ref YwFpEntity fpEntity)
        {
            return SealApplyHelper.InvoiceFp(ref fpEntity);
        }

        #endregion
    }
}
