/*
 * Reads the payment accounts for an item and the transfer details of one account from the server.
 * GetPaymentAccountList returns a List of PaymentAccountEntity. The list overload of
 * GetTransferPayInfo takes such a list, picks the account of type "09", and requests the same
 * transfer endpoint as the accountId overload. Exceptions give code "500" with the message and are
 * logged through LogHelper together with the exception object.
 */
using MitaVo;
using SyreRen.Http;
using SyreRen.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaRio
{
    public class PaymentAccountApi
    {
        /// <summary>
        /// 获取支付账户
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="appType"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<List<PaymentAccountEntity>> GetPaymentAccountList(string itemId, string appType, string token)
        {
            RetEntity<List<PaymentAccountEntity>> ret = new RetEntity<List<PaymentAccountEntity>>();
            try
            {
                // The appType argument is sent under the plural key "appTypes". Both values are
                // concatenated without change.
                string url = "/dev-api/jshr/paymentaccount/list/item/apptype?itemId=" + itemId + "&appTypes=" + appType;
                string retJson = HttpWebHelper.GetReqData(url, "", "get", token);
                ret = JsonConvert.DeserializeObject<RetEntity<List<PaymentAccountEntity>>>(retJson) ?? new RetEntity<List<PaymentAccountEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                // Errors here go to LogHelper with the whole exception, whereas the other API
                // classes pass MyLogHelper only the message.
                LogHelper.WriteLog("GetPaymentAccountList", ex);
            }
            return ret;
        }

        /// <summary>
        /// 获取对公转账 - 对公转账信息
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<TransferPayEntity> GetTransferPayInfo(string accountId, string token)
        {
            RetEntity<TransferPayEntity> ret = new RetEntity<TransferPayEntity>();
            try
            {
                // accountId becomes the last path segment of a GET with an empty body.
                string url = "/dev-api/jshr/paymentaccount/account/transfer/info/" + accountId;
                string retJson = HttpWebHelper.GetReqData(url, "", "get", token);
                ret = JsonConvert.DeserializeObject<RetEntity<TransferPayEntity>>(retJson) ?? new RetEntity<TransferPayEntity> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog("GetTransferPayInfo", ex);
            }
            return ret;
        }
        /// <summary>
        /// 获取对公转账 - 对公转账信息
        /// </summary>
        /// <param name="lis">账户列表</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static RetEntity<TransferPayEntity> GetTransferPayInfo(List<PaymentAccountEntity> lis, string token)
        {
            RetEntity<TransferPayEntity> ret = new RetEntity<TransferPayEntity>();
            try
            {
                
                // Takes the first account in list order whose accountType is "09". An empty list
                // gives null, while a null list throws inside Where and ends as code "500".
                PaymentAccountEntity accountEntity = lis.Where(u => u.accountType == "09").FirstOrDefault();
                if (accountEntity != null)
                {
                    string accountId = accountEntity.id;
                    // Same endpoint as the accountId overload, with the chosen account's id as the
                    // path segment.
                    string url = "/dev-api/jshr/paymentaccount/account/transfer/info/" + accountId;
                    string retJson = HttpWebHelper.GetReqData(url, "", "get", token);
                    ret = JsonConvert.DeserializeObject<RetEntity<TransferPayEntity>>(retJson) ?? new RetEntity<TransferPayEntity> { code = "500" };
                }
                else
                {
                    // No request is sent in this branch. Only msg is set, and code keeps the value
                    // the new RetEntity was created with.
                    ret.msg = "对公信息不对！";
                }
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog("GetTransferPayInfo", ex);
            }
            return ret;
        }
    }
}
