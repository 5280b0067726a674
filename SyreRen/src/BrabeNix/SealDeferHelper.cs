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
            Call(_returnM, p =>
            {
                //获取章信息
                string bstrSealInfo_decode = Base64Helper.DecodeBase64("gbk", p.XS_API_GetSealInfo(2));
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
            });
            return _returnM;
        }

        #endregion

        #region 延期接口

        /// <summary>
        /// 延期接口，返回办件信息（gbk编码的base64）；印章沿用原办件
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static RetEntity<object> Defer(XsSealEntity model)
        {
            RetEntity<object> _returnM = new RetEntity<object>();
            Call(_returnM, p =>
            {
                //设置服务参数（url、秘钥）
                p.XS_API_SetServiceParams(SealConfig.bstrUrl, SealConfig.bstrAppKeyID, SealConfig.bstrAppSecret);
                model.remark = "江苏在线接口延期";
                //金额大于0为现金支付，否则微信支付
                model.paytype = decimal.Parse(model.receivables) > decimal.Zero ? "43" : "47";
                string paperType1 = string.IsNullOrEmpty(model.paperType1) ? (model.customerType == "1" ? "38" : "34") : model.paperType1;
                StringBuilder str = new StringBuilder("<requestinfo>");
                foreach (string[] field in new[]
                {
                    new[] { "projectname", model.projectname }, new[] { "customername", model.customername }, new[] { "keysn", model.keysn },
                    new[] { "ownedEnterprises", model.ownedEnterprises }, new[] { "receivables", model.receivables }, new[] { "validtime", model.validtime + "月" },
                    new[] { "paperNum1", model.paperNum1 }, new[] { "customerType", model.customerType }, new[] { "contactor", "1" }, new[] { "contactorNum", "1" },
                    new[] { "typesOfPersonnel", model.typesOfPersonnel }, new[] { "paperType1", paperType1 }, new[] { "remark", model.remark }, new[] { "paytype", model.paytype }
                })
                {
                    str.AppendFormat("<{0}>{1}</{0}>", field[0], field[1]);
                }
                str.Append("</requestinfo>");
                LogHelper.WriteLog("申请延期", str.ToString());
                //申请延期
                string resultmsg = p.XS_API_ApplyYanQi(Base64Helper.EncodeBase64("gbk", str.ToString()));
                if (string.IsNullOrEmpty(resultmsg))
                {
                    _returnM.msg = "申请延期失败！";
                }
                else
                {
                    _returnM.code = "200";
                    _returnM.data = resultmsg;
                }
            });
            return _returnM;
        }

        /// <summary>
        /// 调用翔晟控件（COM对象），控件异常时提示重新安装
        /// </summary>
        private static void Call<T>(RetEntity<T> _returnM, Action<XSSealProvideSDKLib.XSSealOperatorClass> call)
        {
            try
            {
                call(new XSSealProvideSDKLib.XSSealOperatorClass());
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException || ex is System.IO.FileNotFoundException)
            {
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = "翔晟控件安装异常，请关闭当前应用，重新安装！";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, ex);
                _returnM.msg = ex.Message;
            }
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
