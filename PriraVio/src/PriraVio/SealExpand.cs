/*
 * Issues, renews, changes or reissues electronic seals for an order through one of three back ends
 * that BlSeal picks by product type: "02" runs the XS flows, "05" the KingGrid flows and "22" the
 * SytaVan flows. Within each family the XsApplyName property picks Apply, Defer, Modify or BuBan.
 * The XS flows rewrite that property after a key write, so a failed write turns the next call into
 * a reissue. The XS methods share the private model field: GetSealModel rebuilds it, the calling
 * flow adds fields, and the vendor helper receives that same object. A finished flow records a job
 * through YwApi.AddXsYw and then stores the completed count and status through
 * OrderApi.UpdaetOrderYbsl, changing the passed OrderEntity on the way.
 */
using ElvaRio;
using AlriRo;
using MitaVo;
using SyreRen.Cert;
using SyreRen.Common;
using SyreRen.KingGrid;
using SyreRen.Log;
using SyreRen.BrabeNix;
using SyreRen.SytaVan;
using SyreRen.USB;
using SyreRen.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PriraVio
{
    /// <summary>
    /// An instance carries state from one call to the next: XsApplyName, the XS model, the matched
    /// reissue record and KGType all outlive a single call. Reusing one instance for another order
    /// therefore starts from whatever the previous flow left behind. XsApplyName has to be set
    /// before BlSeal, because every vendor family reads it to choose its flow.
    /// </summary>
    public class SealExpand

    {
        /// <summary>
        /// Shared between the dispatcher and the XS flows; each GetSealModel call replaces it.
        /// </summary>
        private XsSealEntity model;
        /// <summary>
        /// Maps the seal SDK file name to a product type: "02", "05" or "22". An empty path is
        /// treated as the KingGrid DLL. On success, data is whether the product's type matches, and
        /// an unknown file name leaves the code unset.
        /// </summary>
        public RetEntity<object> IsSameProduct(ProductEntity productXSEntity, string filePath)
        {
            // This method sets code only once the file name is recognised. The unknown-file return
            // and the catch both hand back a result whose code this method never assigned, with
            // the reason in msg.
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                string reqTypeName = "";
                if (string.IsNullOrEmpty(filePath))
                {
                    reqTypeName = "KG_ReadSealInfo.dll";
                }
                else
                {
                    // Path.GetFileName drops any folder part, so "sdk\HRSealSdkV21.dll" and a bare
                    // "HRSealSdkV21.dll" both resolve to the same file name and then to type "22".
                    reqTypeName = Path.GetFileName(filePath);
                }
                // The table is looked up by value rather than by key, so the loop below scans it
                // and stops at the first match. The three file names are distinct, so at most one
                // type can match. The string comparison is case-sensitive: "hrsealsdkv21.dll"
                // matches nothing and ends in the failure message that carries the file name.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("02", "JSZY_SealTool.dll");
                dictionary.Add("05", "KG_ReadSealInfo.dll");
                dictionary.Add("22", "HRSealSdkV21.dll");
                string reqProductType = "";
                foreach (KeyValuePair<string, string> item in dictionary)
                {
                    if (item.Value == reqTypeName)
                    {
                        reqProductType = item.Key;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(reqProductType))
                {
                    retEntity.msg = reqTypeName + "未获取到对应的产品！";
                    return retEntity;
                }
                retEntity.code = "200";
                // Code "200" only means the file name was recognised, and data holds the
                // comparison. For example, a product of type "22" checked against a path ending in
                // "KG_ReadSealInfo.dll" maps to "05", so code is "200" and data is false.
                retEntity.data = productXSEntity.type == reqProductType;
                return retEntity;

            }
            catch (Exception ex)
            {
                // Exceptions come back as their message only. One example is a null
                // productXSEntity when the file name is known, which fails on the type comparison.
                retEntity.msg = ex.Message;
                return retEntity;
            }

        }
        /// <summary>
        /// Entry point for all seal work. The flows change orderEntity in place: ybsl and status in
        /// every successful flow, and freemonth and oldsealdate in some KingGrid flows. The
        /// caller's object therefore reflects what was sent to the server, and a caller should not
        /// reuse it unchanged for a second attempt.
        /// </summary>
        public RetEntity<object> BlSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // Defaults the completed count so the SytaVan flows can parse and increment it.
                if (string.IsNullOrEmpty(orderEntity.ybsl))
                {
                    orderEntity.ybsl = "0";
                }
                // Product types other than "02", "05" and "22" return an empty result with no
                // code.
                if (productXSEntity.type == "02")
                {
                    // BlXsSeal has no try block of its own. An exception raised directly in it,
                    // such as a product name without "-", is turned into a message by the catch at
                    // the end of this method.
                    retEntity = BlXsSeal(productXSEntity, orderEntity, sealdata);
                }
                else if (productXSEntity.type == "05")
                {
                    retEntity = BlKGSeal(productXSEntity, orderEntity, sealdata);
                }
                else if (productXSEntity.type == "22")
                {
                    // BlSytaVanSeal also has no outer try block. An exception while its Defer
                    // branch reads seals from the key reaches this method's catch rather than a
                    // SytaVan handler.
                    retEntity = BlSytaVanSeal(productXSEntity, orderEntity, sealdata);
                }
                return retEntity;
            }
            catch (Exception ex)
            {
                // Only msg is filled here; this catch assigns no code, so callers must not rely on
                // any particular code value for this path.
                retEntity.msg = ex.Message;
                return retEntity;
            }
        }
        #region 翔晟
        /// <summary>
        /// 签章办理
        /// </summary>
        /// <param name="productXSEntity">产品实体</param>
        /// <param name="orderEntity">订单实体</param>
        /// <param name="sealdata">印章数据</param>
        /// <returns>返回结果，code=200表示成功</returns>
        public RetEntity<object> BlXsSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            // The product name must contain "-". The part after the first "-" is the XS project
            // name.
            string newProjectName = productXSEntity.name.Split('-')[1];
            // A Defer or Modify is only possible on the same project, so when the product's
            // project differs from the order's old project the flow falls back to a new Apply. An
            // empty old project name is rejected first, because without it the difference cannot
            // be told from a missing value.
            if (orderEntity.oldprojectname != newProjectName && (XsApplyName == "Defer" || XsApplyName == "Modify"))
            {
                if (string.IsNullOrEmpty(orderEntity.oldprojectname))
                {
                    retEntity.msg = "订单翔晟签章项目为空！";
                    return retEntity;
                }
                // The switch to Apply is written to the property itself, so it persists after the
                // call and the caller reads back "Apply". A BuBan selector is not affected by this
                // check, because the condition only covers Defer and Modify.
                XsApplyName = "Apply";
            }
            // A selector outside the four flows, including null, matches no branch. The freshly
            // created result is returned with neither code nor message set by this method.
            if (XsApplyName == "Defer")
            {
                retEntity = DeferXsSeal(productXSEntity, orderEntity, sealdata);
            }
            else if (XsApplyName == "Apply")
            {
                retEntity = ApplyXsSeal(productXSEntity, orderEntity, sealdata);
            }
            else if (XsApplyName == "Modify")
            {
                retEntity = ModifyXsSeal(productXSEntity, orderEntity, sealdata);
            }
            else if (XsApplyName == "BuBan")
            {
                // A reissue needs only the key serial from the order, because the shared model is
                // read by BuBanXsSeal for matching.
                model = new XsSealEntity();
                model.keysn = orderEntity.oldkeyno;
                // BuBanXsSeal may change XsApplyName and call back into this method. One call can
                // therefore start as a reissue search and end as a full Apply, Defer or Modify
                // flow.
                retEntity = BuBanXsSeal(productXSEntity, orderEntity, sealdata);
            }
            return retEntity;
        }
        /// <summary>
        /// Selects the flow: Apply, Defer, Modify or BuBan. The XS methods also change it after a
        /// write, so callers should read it back after each call.
        /// </summary>
        public string XsApplyName { get; set; }
        /// <summary>
        /// Holds the reissue record chosen by BuBanXsSeal, with code set to "200" when a single
        /// match is stored. Because it is a field, the last matched record stays on the instance
        /// after the call returns.
        /// </summary>
        private RetEntity<SyreRen.BrabeNix.XS_API_Business> retXs_API_Business = new RetEntity<SyreRen.BrabeNix.XS_API_Business>();
        /// <summary>
        /// 翔晟【签章申请-补办】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> BuBanXsSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {

                retEntity = new RetEntity<object>();
                RetEntity<List<XS_API_Business>> retXS_API_Business = new RetEntity<List<XS_API_Business>>();
                // Records are searched by the XS project name, taken from the part after the first
                // "-" in the product name, and by the customer name. The key serial and the date
                // window are filtered locally on the returned list below.
                retXS_API_Business = SealApplyHelper.SearchBuBan(productXSEntity.name.Split('-')[1], orderEntity.cusname);
                if (retXS_API_Business.code == "200")
                {
                    var resData = retXS_API_Business.data;
                    // A reissue record must belong to the same key serial (model.keysn, set from
                    // oldkeyno by the caller) and must have succeeded after the order was created.
                    // Older records belong to earlier orders and are not reused. Both successtime
                    // and createTime must parse as dates, or the exception handler returns the
                    // parse message.
                    List<XS_API_Business> bs_DicsList = resData.Where(u => u.keysn == model.keysn && DateTime.Parse(u.successtime) > DateTime.Parse(orderEntity.createTime)).ToList();
                    // Logs the number of candidates that survived the key and date filter, which
                    // tells whether the fallback, the single-match or the multiple-match path is
                    // taken next.
                    SyreRen.Log.LogHelper.WriteLog("11:" + bs_DicsList.Count.ToString());
                    if (bs_DicsList.Count == 0)
                    {
                        //没有匹配到 有两种情况，签章记录用完或者未使用。可有签章续费判断
                        //续费的订单类型直接提交备案
                        //签章申请的订单类型 提交申请
                        //变更的订单类型提交变更
                        if (orderEntity.ordertype == "03" || orderEntity.ordertype == "31")
                        {
                            // Renewal order types fall back to the Defer flow. BlXsSeal may still
                            // redirect it to Apply if the product's project differs from
                            // oldprojectname, and whatever that flow returns becomes this method's
                            // result.
                            XsApplyName = "Defer";
                            retEntity = BlXsSeal(productXSEntity, orderEntity, sealdata);
                        }
                        else if (orderEntity.ordertype == "01" || orderEntity.ordertype == "12" || orderEntity.ordertype == "32" || orderEntity.ordertype == "33" || orderEntity.ordertype == "35")
                        {
                            // New-application order types run the Apply flow. GetSealModel will
                            // then build a new-application model for them, including free months
                            // for type "01".
                            XsApplyName = "Apply";
                            retEntity = BlXsSeal(productXSEntity, orderEntity, sealdata);
                        }
                        else if (orderEntity.ordertype == "41" || orderEntity.ordertype == "42" || orderEntity.ordertype == "43")
                        {
                            // Change order types run the Modify flow. A different project still
                            // turns it into Apply inside BlXsSeal.
                            XsApplyName = "Modify";
                            retEntity = BlXsSeal(productXSEntity, orderEntity, sealdata);
                        }
                        else if (orderEntity.ordertype == "22")
                        {
                            // For order type 22 the match is instead on the exact success time
                            // recorded as the old seal date, not on records newer than the order.
                            bs_DicsList = resData.Where(u => u.keysn == model.keysn && DateTime.Parse(u.successtime) == DateTime.Parse(orderEntity.oldsealsdate)).ToList();
                            if (bs_DicsList.Count == 0)
                            {
                                retEntity.code = "500";
                                retEntity.msg = @"未查询到对应的记录";
                                return retEntity;
                            }
                        }
                        else
                        {
                            retEntity.code = "500";
                            retEntity.msg = @"未支持的订单类型";
                            return retEntity;
                        }
                        // This return is reached after the Defer, Apply or Modify fallback, whose
                        // list is still empty, so the re-dispatched result is returned unchanged.
                        // For order type "22" a single exact match skips this return and continues
                        // into the reissue below.
                        if (bs_DicsList.Count == 0)
                        {
                            return retEntity;
                        }
                    }
                    // Exactly one record must remain. Two or more records for the same key serial
                    // give the multiple-records error rather than a choice between them.
                    if (bs_DicsList.Count == 1)
                    {
                        retXs_API_Business.code = "200";
                        retXs_API_Business.data = bs_DicsList[0];
                        SyreRen.Log.LogHelper.WriteLog("22:" + Newtonsoft.Json.JsonConvert.SerializeObject(retXs_API_Business.data));
                        // Only apply and renewal order types must show a deadline that covers the
                        // ordered years. Order types 41, 42, 43 and 22 skip both term checks and
                        // go straight to the reissue.
                        if (orderEntity.ordertype == "03" || orderEntity.ordertype == "31" || orderEntity.ordertype == "32" || orderEntity.ordertype == "33" || orderEntity.ordertype == "35" || orderEntity.ordertype == "12" || orderEntity.ordertype == "01")
                        {
                            SyreRen.Log.LogHelper.WriteLog("23:" + retXs_API_Business.data.bs_deadtime);
                            SyreRen.Log.LogHelper.WriteLog("24:" + orderEntity.createTime);
                            // The business deadline must cover the whole ordered term. For
                            // example, an order created on day D with year "2" needs bs_deadtime
                            // on or after D plus two years, otherwise it is treated as no matching
                            // record.
                            if (DateTime.Parse(retXs_API_Business.data.bs_deadtime) < DateTime.Parse(orderEntity.createTime).AddYears(int.Parse(orderEntity.year)))
                            {
                                retEntity.code = "500";
                                retEntity.msg = @"未查询到对应的记录";
                                return retEntity;
                            }
                            // The first seal's own deadline is held to the same term as the
                            // business deadline. Seals must hold at least one entry here.
                            if (DateTime.Parse(retXs_API_Business.data.Seals[0].DeadTime) < DateTime.Parse(orderEntity.createTime).AddYears(int.Parse(orderEntity.year)))
                            {
                                retEntity.code = "500";
                                retEntity.msg = @"未查询到对应的记录";
                                return retEntity;
                            }
                        }
                        // The job id is a new GUID with its dashes removed, so it is 32
                        // hexadecimal characters. It also forms the invoice request number "XS"
                        // plus id if an invoice is issued.
                        YwEntity ywEntity = new YwEntity();
                        ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                        // The stored XML is built from the matched record by GetBubanString, not
                        // from a vendor reply as in the other XS flows.
                        ywEntity.xsXml = SealApplyHelper.GetBubanString(retXs_API_Business.data);
                        ywEntity.orderId = orderEntity.orderid;
                        ywEntity.ywType = productXSEntity.type;
                        ywEntity.bz = "签章失败";
                        // The job records the key serial that BlXsSeal copied from the order's old
                        // key number into the model before calling this method.
                        ywEntity.keyno = model.keysn;
                        ywEntity.productId = productXSEntity.id;
                        ywEntity.ywlx = "22";
                        // The job is recorded before the vendor reissue call so that a record
                        // exists even if the reissue fails. bz starts as the failure text and ywlx
                        // as "22", and the status only becomes "1" after the reissue succeeds.
                        retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                        // If recording the job fails, no reissue is attempted and the AddXsYw
                        // failure becomes the result.
                        if (retEntity.code == "200")
                        {
                            // The text passed here is the same text stored in bz on the job.
                            retEntity = SealApplyHelper.BuBan(retXs_API_Business.data, "签章失败");
                            if (retEntity.code == "200")
                            {
                                //更新业务状态
                                ywEntity.status = "1";
                                // The model was freshly built with only keysn, so businessid and
                                // receivables are empty here. They are taken from the newest
                                // recorded job for this order instead.
                                if (string.IsNullOrEmpty(model.businessid))
                                {
                                    // The lookup by order id and order type supplies businessid
                                    // and receivables. If it does not return "200", both stay
                                    // empty and the invoice condition below is false, so the job
                                    // is updated without invoice data.
                                    RetEntity<MitaVo.XsSealEntity> retSeal = YwApi.GetXsNewestYw(orderEntity.orderid, orderEntity.ordertype, Program.configEntity.Access_Token);
                                    if (retSeal.code == "200")
                                    {
                                        model.businessid = retSeal.data.businessid;
                                        model.receivables = retSeal.data.receivables;
                                    }
                                }
                                // An invoice is requested only when the order asks for one, a
                                // business id is known, and the receivable amount parses as more
                                // than zero. A zero amount skips invoicing.
                                if (orderEntity.needfp == "1" && !string.IsNullOrEmpty(model.businessid) && !string.IsNullOrEmpty(model.receivables) && decimal.Parse(model.receivables) > 0)
                                {
                                    //如果需要开票则业务状态置为等待开票状态
                                    MitaVo.YwFpEntity ywFpEntity = new MitaVo.YwFpEntity();
                                    ywFpEntity.businessid = model.businessid;
                                    ywFpEntity.orderid = orderEntity.orderid;
                                    ywFpEntity.ywId = ywEntity.ywid;
                                    ywFpEntity.itemId = orderEntity.itemid;
                                    ywFpEntity.productPackageId = orderEntity.packageid;
                                    ywFpEntity.productPackagePriceId = productXSEntity.id;
                                    ywFpEntity.gmfNssbh = orderEntity.gmfNssbh;
                                    ywFpEntity.gmfMc = orderEntity.gmfMc;
                                    // The address-and-phone and bank-and-account fields each join
                                    // two order values with one space. If both values are empty,
                                    // the field is a single space.
                                    ywFpEntity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                    ywFpEntity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                    // A fixed address is used when the buyer gave no email, so the
                                    // invoice request always has one.
                                    ywFpEntity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                                    // fpstate "0", ywstate "4" and fpType "01" are fixed codes
                                    // written the same way by all four XS invoice builders in this
                                    // class.
                                    ywFpEntity.fpstate = "0";
                                    ywFpEntity.ywstate = "4";
                                    ywFpEntity.needfp = orderEntity.needfp;
                                    ywFpEntity.fpType = "01";
                                    // jshj carries the receivable amount as text. The condition
                                    // above has already parsed it as a decimal greater than zero.
                                    ywFpEntity.jshj = model.receivables;
                                    // The invoice request number is "XS" followed by the job id,
                                    // which keeps it unique per job.
                                    ywFpEntity.fpqqlsh = "XS" + ywEntity.ywid;
                                    ywFpEntity.result = model.businessid;
                                    // Renewal order types bill through the renewal helper; every
                                    // other type bills through the apply helper.
                                    if (orderEntity.ordertype == "03" || orderEntity.ordertype == "31")
                                    {
                                        // InvoiceFp takes the entity by ref, so whatever the
                                        // helper leaves in ywFpEntity is what gets attached to the
                                        // job next.
                                        SealDeferHelper.InvoiceFp(ref ywFpEntity);
                                    }
                                    else
                                    {
                                        SealApplyHelper.InvoiceFp(ref ywFpEntity);
                                    }
                                    ywEntity.fpinfo = ywFpEntity;
                                }
                                // The job update carries status "1" and any invoice data. The
                                // order is touched only after this update succeeds.
                                retEntity = YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                                if (retEntity.code == "200")
                                {
                                    orderEntity.ybsl = "1";
                                    // num and ybsl are compared as strings. The order is marked
                                    // "10" only when num is exactly "1"; any other count, or a
                                    // differently formatted "1" such as "01", leaves it at "7".
                                    orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                    // The order update's result becomes the method's result, so a
                                    // failure here is reported even though the reissue itself went
                                    // through.
                                    retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                                }
                            }
                        }

                        // retEntity now holds the last step that ran: AddXsYw, BuBan, UpdaetYw or
                        // the order update. That is either the step that stopped the chain or the
                        // final one.
                        return retEntity;
                    }
                    else
                    {
                        retEntity.code = "500";
                        retEntity.msg = @"匹配到多条记录";
                        return retEntity;
                    }
                }
                else
                {
                    // A failed search is reported with code "500" and the search's own message.
                    retEntity.code = "500";
                    retEntity.msg = retXS_API_Business.msg;
                    return retEntity;
                }
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("BuBanXsSeal", ex);
                retEntity.msg = ex.Message;
                return retEntity;
            }
        }
        /// <summary>
        /// 翔晟【签章申请-备案】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> DeferXsSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // When reached from BlXsSeal the selector is "Defer". GetSealModel then fills a
                // renewal model with job type "3402", a validity of year times twelve months, and
                // no seal data.
                RetEntity<XsSealEntity> retSealEntity = GetSealModel(orderEntity, sealdata);
                if (retSealEntity.code == "200")
                {
                    // retSealEntity.data is the same object as the model field. The businessid and
                    // keysn stored below therefore also land on the object that was sent to the
                    // vendor.
                    retEntity = SealDeferHelper.Defer(retSealEntity.data);
                    if (retEntity.code == "200")
                    {
                        // The vendor reply is Base64 of GBK-encoded XML. businessid and keysn are
                        // read from its business node and kept on the shared model.
                        string reqUpperXML = SyreRen.EncDec.Base64Helper.DecodeBase64("gbk", retEntity.data.ToString());
                        string reqBusinessId = XmlHelper.GetXmlNodeText(reqUpperXML, "business/businessid");
                        model.businessid = reqBusinessId;
                        model.keysn = XmlHelper.GetXmlNodeText(reqUpperXML, "business/keysn");
                        YwEntity ywEntity = new YwEntity();
                        // The job reuses the id that GetSealModel generated. The vendor request,
                        // the job record and the invoice number "XS" plus id all share it.
                        ywEntity.ywid = retSealEntity.data.ywid;
                        ywEntity.xsXml = retEntity.data.ToString();
                        ywEntity.orderId = orderEntity.orderid;
                        ywEntity.ywType = productXSEntity.type;
                        ywEntity.keyno = model.keysn;
                        ywEntity.productId = productXSEntity.id;
                        // Renewal records the order's own type as the job type, while Apply always
                        // records "01" and Modify records "42" or "01".
                        ywEntity.ywlx = orderEntity.ordertype;
                        // The job is recorded before the key is written. If the write fails, a
                        // stored job already exists, and no status was assigned to it before this
                        // call.
                        retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                        if (retEntity.code == "200")
                        {
                            // Renewal writes to the key by business id, whereas Apply and Modify
                            // write the full reply XML.
                            retEntity = SealDeferHelper.Write(reqBusinessId);
                            // The XML is cleared after the write so the later job update does not
                            // send it again. The copy already stored by AddXsYw is kept.
                            ywEntity.xsXml = "";
                            if (retEntity.code == "200")
                            {
                                ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                                                       //更新业务状态
                                XsApplyName = "Defer";
                                // Renewal issues an invoice whenever needfp is "1". Apply and
                                // Modify also require receivables greater than zero, so jshj here
                                // may be "0".
                                if (orderEntity.needfp == "1")
                                {
                                    //如果需要开票则业务状态置为等待开票状态
                                    MitaVo.YwFpEntity ywFpEntity = new MitaVo.YwFpEntity();
                                    ywFpEntity.businessid = reqBusinessId;
                                    ywFpEntity.orderid = orderEntity.orderid;
                                    ywFpEntity.ywId = ywEntity.ywid;
                                    ywFpEntity.itemId = orderEntity.itemid;
                                    ywFpEntity.productPackageId = orderEntity.packageid;
                                    ywFpEntity.productPackagePriceId = productXSEntity.id;
                                    ywFpEntity.gmfNssbh = orderEntity.gmfNssbh;
                                    ywFpEntity.gmfMc = orderEntity.gmfMc;
                                    ywFpEntity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                    ywFpEntity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                    ywFpEntity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                                    ywFpEntity.fpstate = "0";
                                    ywFpEntity.ywstate = "4";
                                    ywFpEntity.needfp = orderEntity.needfp;
                                    ywFpEntity.fpType = "01";
                                    ywFpEntity.jshj = retSealEntity.data.receivables;
                                    ywFpEntity.fpqqlsh = "XS" + ywEntity.ywid;
                                    ywFpEntity.result = reqBusinessId;
                                    SealDeferHelper.InvoiceFp(ref ywFpEntity);
                                    ywEntity.fpinfo = ywFpEntity;
                                }
                                // The job update runs only on the success branch. When the write
                                // fails, the stored job keeps the state it had after AddXsYw, and
                                // the write result is returned.
                                retEntity = YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                                if (retEntity.code == "200")
                                {
                                    orderEntity.ybsl = "1";
                                    // For example, num "1" gives status "10" and num "2" gives
                                    // "7". The comparison is between the strings num and "1".
                                    orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                    retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                                }
                            }
                            else
                            {
                                // When writing to the key fails, XsApplyName becomes BuBan and the
                                // local record is marked "8". The next BlXsSeal call then takes
                                // the reissue path, while this call returns the failed write
                                // result.
                                XsApplyName = "BuBan";
                                ywEntity.status = "8";
                            }
                        }
                    }
                }
                else
                {
                    // A model failure, such as no price entry for the package, is returned with
                    // GetSealModel's own code and message.
                    retEntity.code = retSealEntity.code;
                    retEntity.msg = retSealEntity.msg;
                }
                return retEntity;
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("DeferXsSeal", ex);
                retEntity.msg = ex.Message;
                return retEntity;
            }
        }
        /// <summary>
        /// 翔晟【签章申请-备案】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> ApplyXsSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // The model is built with the selector as it stands. When reached from BlXsSeal it
                // is "Apply", which gives a new-application validity and job type "3401", except
                // that renewal-like order types extend from olddate.
                RetEntity<XsSealEntity> retSealEntity = GetSealModel(orderEntity, sealdata);
                // GetSealModel replaces the shared model, so projectname and typesOfPersonnel must
                // be set after it. Setting them earlier would be lost. rylx is expected in the
                // form "prefix_value", and only the part after the first underscore is sent.
                model.projectname = productXSEntity.name.Split('-')[1];


                // These steps run before the model result is checked. An empty rylx is therefore
                // reported even when GetSealModel has already failed, and a missing price surfaces
                // only once rylx is present.
                SyreRen.Log.LogHelper.WriteLog("projectname=", model.projectname.ToString());
                // An empty personnel type is rejected before the Split, which would otherwise fail
                // on a missing second part.
                if (string.IsNullOrEmpty(orderEntity.rylx))
                {
                    retEntity.code = "500";
                    retEntity.msg = "人员类型为空！";
                    return retEntity;
                }
                // For example, rylx "a_b" sends "b", and "a_b_c" also sends "b", because only the
                // second part after splitting is taken.
                model.typesOfPersonnel = orderEntity.rylx.Split('_')[1];
                SyreRen.Log.LogHelper.WriteLog("typesOfPersonnel=", model.typesOfPersonnel.ToString());
                if (retSealEntity.code == "200")
                {
                    // Apply receives the model object itself. That is how the project and
                    // personnel type assigned above reach the vendor, even though they were set
                    // after GetSealModel returned.
                    retEntity = SealApplyHelper.Apply(retSealEntity.data);
                    if (retEntity.code == "200")
                    {
                        // The reply is decoded only to read businessid and keysn. The
                        // still-encoded reply is what is stored on the job and later written to
                        // the key.
                        string reqUpperXML = SyreRen.EncDec.Base64Helper.DecodeBase64("gbk", retEntity.data.ToString());
                        string reqBusinessId = XmlHelper.GetXmlNodeText(reqUpperXML, "business/businessid");
                        model.businessid = reqBusinessId;
                        model.keysn = XmlHelper.GetXmlNodeText(reqUpperXML, "business/keysn");
                        YwEntity ywEntity = new YwEntity();
                        ywEntity.ywid = retSealEntity.data.ywid;
                        ywEntity.xsXml = retEntity.data.ToString();
                        ywEntity.orderId = orderEntity.orderid;
                        ywEntity.ywType = productXSEntity.type;
                        ywEntity.keyno = model.keysn;
                        ywEntity.productId = productXSEntity.id;
                        ywEntity.ywlx = "01";
                        retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                        if (retEntity.code == "200")
                        {
                            // The key is written with the stored reply (ywEntity.xsXml), which
                            // must be read before it is cleared on the next line.
                            retEntity = SealApplyHelper.Write(ywEntity.xsXml);
                            ywEntity.xsXml = "";
                            if (retEntity.code == "200")
                            {
                                ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                                //更新业务状态
                                XsApplyName = "Apply";
                                // receivables must parse as a decimal here. GetSealModel sets it
                                // either from the price entry's money or to "0", and "0" skips
                                // invoicing.
                                if (orderEntity.needfp == "1" && decimal.Parse(retSealEntity.data.receivables) > 0)
                                {
                                    //如果需要开票则业务状态置为等待开票状态
                                    MitaVo.YwFpEntity ywFpEntity = new MitaVo.YwFpEntity();
                                    ywFpEntity.businessid = reqBusinessId;
                                    ywFpEntity.orderid = orderEntity.orderid;
                                    ywFpEntity.ywId = ywEntity.ywid;
                                    ywFpEntity.itemId = orderEntity.itemid;
                                    ywFpEntity.productPackageId = orderEntity.packageid;
                                    ywFpEntity.productPackagePriceId = productXSEntity.id;
                                    ywFpEntity.gmfNssbh = orderEntity.gmfNssbh;
                                    ywFpEntity.gmfMc = orderEntity.gmfMc;
                                    ywFpEntity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                    ywFpEntity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                    ywFpEntity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                                    ywFpEntity.fpstate = "0";
                                    ywFpEntity.ywstate = "4";
                                    ywFpEntity.needfp = orderEntity.needfp;
                                    ywFpEntity.fpType = "01";
                                    ywFpEntity.jshj = retSealEntity.data.receivables;
                                    ywFpEntity.fpqqlsh = "XS" + ywEntity.ywid;
                                    ywFpEntity.result = reqBusinessId;
                                    SealApplyHelper.InvoiceFp(ref ywFpEntity);
                                    ywEntity.fpinfo = ywFpEntity;
                                }
                                retEntity = YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                                if (retEntity.code == "200")
                                {
                                    orderEntity.ybsl = "1";
                                    orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                    retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                                }
                            }
                            else
                            {
                                // Same fallback as in the renewal flow: the job stays as AddXsYw
                                // stored it, and the next BlXsSeal call takes the reissue path.
                                XsApplyName = "BuBan";
                                ywEntity.status = "8";
                            }
                        }
                    }
                }
                else
                {
                    retEntity.code = retSealEntity.code;
                    retEntity.msg = retSealEntity.msg;
                }
                return retEntity;
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("ApplyXsSeal", ex);
                retEntity.msg = ex.Message;
                return retEntity;
            }
        }
        /// <summary>
        /// 翔晟【签章变更】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> ModifyXsSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // With "Modify", the model gets job type "3401B" and a validity running until
                // oldsealdate. For order types 03, 31, 32, 33 and 05 those two fields stay unset.
                RetEntity<XsSealEntity> retSealEntity = GetSealModel(orderEntity, sealdata);
                model.projectname = productXSEntity.name.Split('-')[1];
                // Unlike Apply, rylx is not checked here. An empty or underscore-free value throws
                // and is returned through the exception message.
                model.typesOfPersonnel = orderEntity.rylx.Split('_')[1];
                if (retSealEntity.code == "200")
                {
                    // Same project as before means an in-place change (BianGeng, job type "42"). A
                    // different project means a new application (job type "01"). The same
                    // comparison is repeated below for the job type.
                    if (productXSEntity.name.Split('-')[1] == orderEntity.oldprojectname)
                    {
                        retEntity = SealApplyHelper.BianGeng(retSealEntity.data);
                    }
                    else
                    {
                        retEntity = SealApplyHelper.Apply(retSealEntity.data);
                    }
                    if (retEntity.code == "200")
                    {
                        string reqUpperXML = SyreRen.EncDec.Base64Helper.DecodeBase64("gbk", retEntity.data.ToString());
                        string reqBusinessId = XmlHelper.GetXmlNodeText(reqUpperXML, "business/businessid");
                        model.businessid = reqBusinessId;
                        model.keysn = XmlHelper.GetXmlNodeText(reqUpperXML, "business/keysn");
                        YwEntity ywEntity = new YwEntity();
                        ywEntity.ywid = retSealEntity.data.ywid;
                        ywEntity.xsXml = retEntity.data.ToString();
                        ywEntity.orderId = orderEntity.orderid;
                        ywEntity.ywType = productXSEntity.type;
                        ywEntity.keyno = model.keysn;
                        ywEntity.productId = productXSEntity.id;
                        if (productXSEntity.name.Split('-')[1] == orderEntity.oldprojectname)
                        {
                            ywEntity.ywlx = "42";
                        }
                        else
                        {
                            // A change handled as a new application is recorded with job type
                            // "01", matching what ApplyXsSeal records.
                            ywEntity.ywlx = "01";
                        }
                        retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                        if (retEntity.code == "200")
                        {
                            // As in ApplyXsSeal, the stored encoded reply is written to the key
                            // before it is cleared from the job.
                            retEntity = SealApplyHelper.Write(ywEntity.xsXml);
                            ywEntity.xsXml = "";
                            if (retEntity.code == "200")
                            {
                                ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                                                       //更新业务状态
                                XsApplyName = "Modify";
                                if (orderEntity.needfp == "1" && decimal.Parse(retSealEntity.data.receivables) > 0)
                                {
                                    //如果需要开票则业务状态置为等待开票状态
                                    MitaVo.YwFpEntity ywFpEntity = new MitaVo.YwFpEntity();
                                    ywFpEntity.businessid = reqBusinessId;
                                    ywFpEntity.orderid = orderEntity.orderid;
                                    ywFpEntity.ywId = ywEntity.ywid;
                                    ywFpEntity.itemId = orderEntity.itemid;
                                    ywFpEntity.productPackageId = orderEntity.packageid;
                                    ywFpEntity.productPackagePriceId = productXSEntity.id;
                                    ywFpEntity.gmfNssbh = orderEntity.gmfNssbh;
                                    ywFpEntity.gmfMc = orderEntity.gmfMc;
                                    ywFpEntity.gmfDzdh = orderEntity.gmfDz + " " + orderEntity.gmfDh;
                                    ywFpEntity.gmfYhzh = orderEntity.gmfYh + " " + orderEntity.gmfZh;
                                    ywFpEntity.gmfDzyx = string.IsNullOrEmpty(orderEntity.gmfDzyx) ? "1@qq.com" : orderEntity.gmfDzyx;
                                    ywFpEntity.fpstate = "0";
                                    ywFpEntity.ywstate = "4";
                                    ywFpEntity.needfp = orderEntity.needfp;
                                    ywFpEntity.fpType = "01";
                                    ywFpEntity.jshj = retSealEntity.data.receivables;
                                    ywFpEntity.fpqqlsh = "XS" + ywEntity.ywid;
                                    ywFpEntity.result = reqBusinessId;
                                    SealApplyHelper.InvoiceFp(ref ywFpEntity);
                                    ywEntity.fpinfo = ywFpEntity;
                                }
                                retEntity = YwApi.UpdaetYw(ywEntity, Program.configEntity.Access_Token);
                                if (retEntity.code == "200")
                                {
                                    orderEntity.ybsl = "1";
                                    orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                    retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                                }
                            }
                            else
                            {
                                XsApplyName = "BuBan";
                                ywEntity.status = "8";
                            }
                        }
                    }
                }
                else
                {
                    retEntity.code = retSealEntity.code;
                    retEntity.msg = retSealEntity.msg;
                }
                return retEntity;
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("ModifyXsSeal", ex);
                retEntity.msg = ex.Message;
                return retEntity;
            }
        }

        /// <summary>
        /// 获取签章model
        /// </summary>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<XsSealEntity> GetSealModel(OrderEntity orderEntity, string sealdata)
        {
            RetEntity<XsSealEntity> retEntity = new RetEntity<XsSealEntity>();
            try
            {
                // Each call builds a new model, discarding fields left by an earlier flow. It is
                // also the object later read through the model field by the caller.
                model = new XsSealEntity();
                RetEntity<IList<PackageFpEntity>> retPfpEntity = new RetEntity<IList<PackageFpEntity>>();
                // A price entry for category "02" must exist for the package. Without one no model
                // is returned and the message reports that the price could not be obtained.
                retPfpEntity = PackageApi.GetPackageFpList(orderEntity.packageid, "02", Program.configEntity.Access_Token);
                if (retPfpEntity.code == "200" && retPfpEntity.data != null && retPfpEntity.data.Count > 0)
                {
                    // Each model gets a fresh id, which the Apply, Defer and Modify flows reuse as
                    // the job id and in the invoice number.
                    model.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    model.needfp = orderEntity.needfp;
                    model.email = orderEntity.jbrEmail;
                    // paytype "43" and ownedEnterprises "1" are fixed and sent unchanged with
                    // every model.
                    model.paytype = "43";
                    // The old project name is only a default. ApplyXsSeal and ModifyXsSeal
                    // overwrite projectname with the product's project right after this method
                    // returns.
                    model.projectname = orderEntity.oldprojectname;
                    model.customername = orderEntity.cusname.Trim();
                    model.ownedEnterprises = "1";
                    // The amount is charged only when the first price entry's kpuser is "2".
                    // Otherwise receivables is "0", which later skips invoicing in Apply and
                    // Modify.
                    if (retPfpEntity.data[0].kpuser == "2")
                    {
                        // money is copied as text. It is parsed only later, by the invoice checks
                        // in the XS flows.
                        model.receivables = retPfpEntity.data[0].money;
                    }
                    else
                    {
                        model.receivables = "0";
                    }
                    model.paperNum1 = orderEntity.cuszjhm;
                    // custype must be at least two characters long; its second character is sent
                    // as the customer type.
                    model.customerType = orderEntity.custype.Substring(1, 1);//自然人、法人代表、内设机构、办事人
                    model.contactor = orderEntity.jbrName;
                    model.contactorNum = orderEntity.jbrTelphone;
                    // cuszjlx is expected as "code_name"; only the code before the first
                    // underscore is sent.
                    model.paperType1 = orderEntity.cuszjlx.Split('_')[0];
                    // The branch depends on XsApplyName at call time. For any other value, such as
                    // "BuBan", validtime, ywlx, remark and sealdata stay unset, but the model is
                    // still returned with code "200".
                    if (XsApplyName == "Defer")
                    {
                        // Job type "3402" is sent for renewals, and "3401" and "3401B" below for
                        // new applications and changes.
                        model.ywlx = "3402";
                        model.remark = "在线年检";
                        // The validity period is in months. For example, year "2" gives "24".
                        // Renewal sends no seal data, so sealdata is blanked before it is trimmed.
                        model.validtime = (int.Parse(orderEntity.year) * 12).ToString();
                        sealdata = "";
                        model.sealdata = sealdata.Trim('|');
                    }
                    else if (XsApplyName == "Modify" || XsApplyName == "Apply")
                    {
                        // Order types outside this list use fixed terms. Renewal-like types (03,
                        // 31, 32, 33, 05) handle only Apply, which extends from the old expiry.
                        // For those types a Modify leaves validtime and ywlx unset.
                        if (orderEntity.ordertype != "03" && orderEntity.ordertype != "31" && orderEntity.ordertype != "32" && orderEntity.ordertype != "33" && orderEntity.ordertype != "05")
                        {
                            if (XsApplyName == "Modify")
                            {
                                // A change keeps the old expiry: the validity is the number of
                                // months from now until oldsealdate.
                                model.validtime = DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(orderEntity.oldsealdate), "M").ToString();
                                model.ywlx = "3401B";
                                model.remark = "在线接口变更";
                            }
                            else if (XsApplyName == "Apply")
                            {
                                // For example, year "2" gives "24", and for order type "01" with
                                // freemonth "3" it becomes "27". freemonth must parse as an
                                // integer for "01" orders.
                                model.validtime = (int.Parse(orderEntity.year) * 12).ToString();
                                if (orderEntity.ordertype == "01")
                                    model.validtime = (int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth)).ToString();
                                model.ywlx = "3401";
                                model.remark = "在线接口新办";
                            }
                        }
                        else
                        {
                            if (XsApplyName == "Apply")
                            {
                                // The months still left until olddate are added to the purchased
                                // term. For example, 4 months left with year "1" gives "16".
                                model.validtime = (DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(orderEntity.olddate), "M") + int.Parse(orderEntity.year) * 12).ToString();
                                model.ywlx = "3401";
                                model.remark = "在线接口新办";
                            }
                        }
                        // Leading and trailing "|" separators are removed from the seal list
                        // before it is sent.
                        model.sealdata = sealdata.Trim('|');
                    }
                    // intime is set to local time when the model is built, after every other
                    // field.
                    model.intime = DateTime.Now;
                    retEntity.code = "200";
                    retEntity.data = model;
                }
                else
                {
                    retEntity.msg = @"获取价格失败！";
                }
                return retEntity;
            }
            catch (Exception ex)
            {
                retEntity.msg = "获取签章数据：" + ex.Message;
                return retEntity;
            }
        }

        #endregion
        #region 金格
        /// <summary>
        /// Runs the KingGrid flow named by XsApplyName; BuBan is handled by the same method as
        /// Modify. A selector outside these four leaves the result empty, yet the licence repair
        /// below still runs.
        /// </summary>
        public RetEntity<object> BlKGSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                if (XsApplyName == "Defer")
                {
                    retEntity = DeferKGSeal(productXSEntity, orderEntity, sealdata);
                }
                else if (XsApplyName == "Apply")
                {
                    retEntity = ApplyKGSeal(productXSEntity, orderEntity, sealdata);
                }
                else if (XsApplyName == "Modify" || XsApplyName == "BuBan")
                {
                    retEntity = ModifyKGSeal(productXSEntity, orderEntity, sealdata);
                }
                // The licence repair runs after every KingGrid flow, whatever its result, and is
                // chosen by which CSP names appear in the configured list.
                if (Program.configEntity.lisCsp.Contains("HSIC SKF CSP For HD Provider"))
                {
                    // The repair's result is not read, so it never changes the result returned by
                    // the flow.
                    SyreRen.USB.SKFHelper.RepaireLicensed("SKF_APP.dll");
                }
                else if (Program.configEntity.lisCsp.Contains("30686"))
                {
                    SyreRen.USB.SKFHelper.RepaireLicensed("C:\\Program Files (x86)\\HTDriver\\30686\\GEA.dll");
                }
                return retEntity;
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("BlKGSeal", ex);
                retEntity.msg = ex.Message;
                return retEntity;
            }
        }

        /// <summary>
        /// 金格【申请】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> ApplyKGSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // oldkeyno only has to be non-empty here. The key that is checked and registered
                // below is the first certificate's device serial.
                if (string.IsNullOrEmpty(orderEntity.oldkeyno))
                {
                    retEntity.msg = @"锁号获取失败！";
                    return retEntity;
                }

                List<string> reqCSPs = new List<string>() {
                    "HaiTai Cryptographic Service Provider 30686",
                    "HSIC SKF CSP For HD Provider"
                    ,
                    "Longmai GM3000 for CFCA CSP V1.1"
                };
                // Only the first certificate found on the three listed CSPs is used. Its device
                // serial is the key that gets registered.
                RetEntity<List<CertificateModel>> retCertificateModelList = OneCertHelper.GeCerttList(reqCSPs);
                // A certificate list that comes back successful but empty is treated the same as
                // unreadable certificate information.
                if (retCertificateModelList.code == "200" && retCertificateModelList.data.Count > 0)
                {
                    CertificateModel certificateModel = retCertificateModelList.data[0];
                    KingGridVerifyParam kingGridVerifyParam = new KingGridVerifyParam();
                    kingGridVerifyParam.KeySN = certificateModel.DeviceSN;
                    // KGType is whatever the field currently holds. In this method it is not
                    // refreshed by a ref call as it is in Defer and Modify.
                    kingGridVerifyParam.SetParam(KGType);
                    RetEntity<KingGridVerifyRes> retKingGridVerifyRes = KingGridRegister.VerifyRegistered(kingGridVerifyParam);
                    if (retKingGridVerifyRes.code == "200")
                    {
                        string reqData = "";
                        bool newDo = false;
                        // The months to register are the purchased term plus free months.
                        // freemonth must parse as an integer here, since this method does not
                        // default it to "0".
                        int reqInspectionNum = int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth);
                        // For example, year "1" and freemonth "0" give 12 months. If the licence
                        // still has 5 months left, 7 are registered. With 12 or more left the
                        // count becomes 0, no registration is made, and the existing licence data
                        // is written back.
                        if (retKingGridVerifyRes.data.result)
                        {
                            //如果未到期则减去
                            int reqDifferenceNum = DateHelper.GetIntervalOf2DateTime(DateTime.Now, DateTime.Parse(retKingGridVerifyRes.data.expireDate), "M");
                            reqInspectionNum = reqInspectionNum - reqDifferenceNum;
                            if (reqInspectionNum > 0)
                            {
                                newDo = true;
                            }
                            else
                            {
                                reqInspectionNum = 0;
                            }
                            reqData = retKingGridVerifyRes.data.data;
                        }
                        else
                        {
                            // A key that is not yet registered gets the full term with no
                            // reduction.
                            newDo = true;
                        }
                        if (newDo)
                        {
                            KingGridRegisterParam kingGridRegisterParam = new KingGridRegisterParam();
                            kingGridRegisterParam.KeySN = certificateModel.DeviceSN;
                            kingGridRegisterParam.Number = reqInspectionNum.ToString();
                            kingGridRegisterParam.ClientName = certificateModel.SubjectCN;
                            kingGridRegisterParam.SetParam(KGType);
                            // A failed call and a call whose result flag is false both end with
                            // the same authorisation-failed message.
                            RetEntity<KingGridRegisterRes> retKingGridRegister = KingGridRegister.BuildAuthRegister(kingGridRegisterParam);
                            if (retKingGridRegister.code != "200" || !retKingGridRegister.data.result)
                            {
                                retEntity.msg = @"授权失败！";
                                return retEntity;
                            }
                            reqData = retKingGridRegister.data.data;
                        }
                        // The caller value returned here is passed to every following KingGrid web
                        // call in this flow.
                        retEntity = KingGridWebApi.GetCaller();
                        if (retEntity.code == "200")
                        {
                            KGParamModel<string> reqCallerParam = new KGParamModel<string>();
                            reqCallerParam.value = retEntity.data.ToString();

                            // Any licence write failure leaves retEntity failed, so the seal is
                            // not added below.
                            retEntity = KingGridWebApi.KGWriteLicensed(reqCallerParam.value, reqData);
                            if (retEntity.code == "200")
                            {
                                //判断key中是否有数据
                                retEntity = KingGridWebApi.KGGetKeyInfo(reqCallerParam.value);
                                if (retEntity.code == "200")
                                {
                                    KGKeyInfoModel kGKeyInfoModel = (KGKeyInfoModel)retEntity.data;
                                    // Existing seals on the key are deleted before the new one is
                                    // added, so the key holds only the seal from this order.
                                    if (kGKeyInfoModel.result)
                                    {
                                        retEntity = KingGridWebApi.KGDelOrdinarySeal(reqCallerParam.value, certificateModel.DeviceSN);
                                    }
                                }
                            }

                            // This check sees the last call that ran: the licence write, the
                            // key-info read or the deletion. A failure in any of them skips adding
                            // the seal.
                            if (retEntity.code == "200")
                            {
                                sealdata = sealdata.Trim('|');
                                // The trimmed seal list is added under the certificate's subject
                                // name, the same name used as ClientName during registration.
                                retEntity = KingGridWebApi.KGAddOrdinarySeal(reqCallerParam.value, sealdata, certificateModel.SubjectCN);
                                if (retEntity.code == "200")
                                {
                                    YwEntity ywEntity = new YwEntity();
                                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                                    ywEntity.xsXml = "";
                                    ywEntity.orderId = orderEntity.orderid;
                                    ywEntity.ywType = productXSEntity.type;
                                    ywEntity.keyno = certificateModel.DeviceSN;
                                    ywEntity.productId = productXSEntity.id;
                                    // The job is recorded only after the seal is on the key, with
                                    // status "1" from the start. The XS flows instead record the
                                    // job before writing.
                                    ywEntity.ywlx = "01";
                                    ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                                    MitaVo.KGYwEntity kGYwEntity = new MitaVo.KGYwEntity();
                                    kGYwEntity.keysn = certificateModel.DeviceSN;
                                    kGYwEntity.status = "1";
                                    kGYwEntity.clientname = certificateModel.SubjectCN;
                                    kGYwEntity.sqcode = KingGridWebApi.UserCode;
                                    // num holds the months actually registered, which is 0 when
                                    // the existing licence was reused.
                                    kGYwEntity.num = reqInspectionNum.ToString();
                                    ywEntity.ywkg = kGYwEntity;
                                    retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                                    //更新业务状态
                                    if (retEntity.code == "200")
                                    {
                                        orderEntity.ybsl = "1";
                                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                        retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed verification passes the verifier's own message through, without
                        // setting a code.
                        retEntity.msg = retKingGridVerifyRes.msg;
                    }
                }
                else
                {
                    retEntity.msg = @"读取证书信息失败！";
                }

                return retEntity;
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("BlKGSeal", ex);
                retEntity.msg = ex.Message;
                return retEntity;
            }
        }
        /// <summary>
        /// 金格【备案】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> DeferKGSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                List<string> reqCSPs = new List<string>() {
                    "HaiTai Cryptographic Service Provider 30686",
                    "HSIC SKF CSP For HD Provider"
                    ,
                    "Longmai GM3000 for CFCA CSP V1.1"
                };
                RetEntity<List<CertificateModel>> retCertificateModelList = OneCertHelper.GeCerttList(reqCSPs);
                if (retCertificateModelList.code == "200" && retCertificateModelList.data.Count > 0)
                {
                    // freemonth defaults to "0" because both the expiry comparison and the
                    // registered months below parse it as an integer.
                    if (string.IsNullOrEmpty(orderEntity.freemonth))
                    {
                        orderEntity.freemonth = "0";
                    }
                    CertificateModel certificateModel = retCertificateModelList.data[0];
                    KingGridVerifyParam kingGridVerifyParam = new KingGridVerifyParam();
                    // Renewal checks the order's old key serial. The certificate supplies only the
                    // client name.
                    kingGridVerifyParam.KeySN = orderEntity.oldkeyno;
                    // This overload also fills KGType, which SetParam uses below when registering.
                    RetEntity<KingGridVerifyRes> retKingGridVerifyRes = KingGridRegister.VerifyRegistered(kingGridVerifyParam, ref KGType);
                    if (retKingGridVerifyRes.code == "200")
                    {
                        string reqData = "";
                        bool newDo = false;
                        // A key that is not registered cannot be renewed, and the refusal names
                        // its serial.
                        if (!retKingGridVerifyRes.data.result)
                        {
                            retEntity.msg = "该KEYSN:" + kingGridVerifyParam.KeySN + @"未在系统中注册！";
                            return retEntity;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(orderEntity.oldsealdate))
                            {
                                // When the order has no old seal date, today is used, or the
                                // licence expiry if that is already past. This makes the equality
                                // check below succeed for an expired licence.
                                orderEntity.oldsealdate = DateTime.Now.ToString("yyyy-MM-dd");
                                if (DateTime.Now > DateTime.Parse(retKingGridVerifyRes.data.expireDate))
                                {
                                    orderEntity.oldsealdate = retKingGridVerifyRes.data.expireDate;
                                }
                            }
                            // An expiry equal to the old seal date means not yet renewed, so a
                            // full new term is registered.
                            if (DateTime.Parse(retKingGridVerifyRes.data.expireDate) == DateTime.Parse(orderEntity.oldsealdate))
                            {
                                newDo = true;
                            }
                            else
                            {
                                // If the licence already reaches the old date plus the ordered
                                // months, with 7 days' tolerance, it was renewed before and its
                                // existing data is reused. For example, an old date D with a
                                // 12-month term accepts an expiry on or after D plus 12 months
                                // minus 7 days. Any other expiry is refused as inconsistent.
                                if (DateTime.Parse(retKingGridVerifyRes.data.expireDate) >= DateTime.Parse(orderEntity.oldsealdate).AddDays(-7).AddMonths(int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth)))
                                {
                                    newDo = false;
                                    reqData = retKingGridVerifyRes.data.data;
                                }
                                else
                                {
                                    retEntity.msg = "该KEYSN:" + kingGridVerifyParam.KeySN + @"订单时间和授权时间不一致！";
                                    return retEntity;
                                }
                            }
                        }
                        if (newDo)
                        {
                            // For example, year "1" and freemonth "2" register "14" months.
                            string reqInspectionNum = (int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth)).ToString();
                            KingGridRegisterParam kingGridRegisterParam = new KingGridRegisterParam();
                            kingGridRegisterParam.KeySN = kingGridVerifyParam.KeySN;
                            kingGridRegisterParam.Number = reqInspectionNum;
                            kingGridRegisterParam.ClientName = certificateModel.SubjectCN;
                            kingGridRegisterParam.SetParam(KGType);
                            RetEntity<KingGridRegisterRes> retKingGridRegister = KingGridRegister.BuildAuthRegister(kingGridRegisterParam);
                            if (retKingGridRegister.code != "200" || !retKingGridRegister.data.result)
                            {
                                retEntity.msg = @"授权失败！";
                                return retEntity;
                            }
                            reqData = retKingGridRegister.data.data;
                        }
                        // Renewal only rewrites the licence; the seals already on the key are left
                        // in place.
                        retEntity = KingGridWebApi.GetCaller();
                        if (retEntity.code == "200")
                        {
                            KGParamModel<string> reqCallerParam = new KGParamModel<string>();
                            reqCallerParam.value = retEntity.data.ToString();
                            retEntity = KingGridWebApi.KGWriteLicensed(reqCallerParam.value, reqData);
                            if (retEntity.code == "200")
                            {
                                if (retEntity.code == "200")
                                {
                                    YwEntity ywEntity = new YwEntity();
                                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                                    ywEntity.xsXml = "";
                                    ywEntity.orderId = orderEntity.orderid;
                                    ywEntity.ywType = productXSEntity.type;
                                    ywEntity.keyno = kingGridVerifyParam.KeySN;
                                    ywEntity.productId = productXSEntity.id;
                                    // Job type "03" is recorded for a KingGrid renewal, whether a
                                    // new registration was made or the existing licence was
                                    // reused.
                                    ywEntity.ywlx = "03";
                                    ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                                    MitaVo.KGYwEntity kGYwEntity = new MitaVo.KGYwEntity();
                                    // The registration details are recorded only when a new
                                    // registration was made. A reused licence is logged with an
                                    // empty KGYwEntity.
                                    if (newDo)
                                    {
                                        kGYwEntity.keysn = kingGridVerifyParam.KeySN;
                                        kGYwEntity.status = "1";
                                        kGYwEntity.clientname = certificateModel.SubjectCN;
                                        kGYwEntity.sqcode = KingGridWebApi.UserCode;
                                        kGYwEntity.num = (int.Parse(orderEntity.year) * 12 + int.Parse(orderEntity.freemonth)).ToString();
                                    }
                                    ywEntity.ywkg = kGYwEntity;
                                    retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                                    if (retEntity.code == "200")
                                    {
                                        orderEntity.ybsl = "1";
                                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                        retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        retEntity.msg = retKingGridVerifyRes.msg;
                    }
                }
                else
                {
                    retEntity.msg = @"读取证书信息失败！";
                }

                return retEntity;
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("BlKGSeal", ex);
                retEntity.msg = ex.Message;
                return retEntity;
            }
        }
        /// <summary>
        /// 金格【变更】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> ModifyKGSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // oldkeyno is required because both the registration check and the seal deletion
                // use it.
                if (string.IsNullOrEmpty(orderEntity.oldkeyno))
                {
                    retEntity.msg = @"锁号获取失败！";
                    return retEntity;
                }
                List<string> reqCSPs = new List<string>() {
                    "HaiTai Cryptographic Service Provider 30686",
                    "HSIC SKF CSP For HD Provider"
                    ,
                    "Longmai GM3000 for CFCA CSP V1.1"
                };
                RetEntity<List<CertificateModel>> retCertificateModelList = OneCertHelper.GeCerttList(reqCSPs);
                if (retCertificateModelList.code == "200" && retCertificateModelList.data.Count > 0)
                {
                    CertificateModel certificateModel = retCertificateModelList.data[0];
                    if (string.IsNullOrEmpty(orderEntity.freemonth))
                    {
                        orderEntity.freemonth = "0";
                    }
                    KingGridVerifyParam kingGridVerifyParam = new KingGridVerifyParam();
                    kingGridVerifyParam.KeySN = orderEntity.oldkeyno;
                    RetEntity<KingGridVerifyRes> retKingGridVerifyRes = KingGridRegister.VerifyRegistered(kingGridVerifyParam, ref KGType);
                    if (retKingGridVerifyRes.code == "200")
                    {
                        if (!retKingGridVerifyRes.data.result)
                        {
                            retEntity.msg = "该KEYSN:" + kingGridVerifyParam.KeySN + @"未在系统中注册！";
                            return retEntity;
                        }
                        // A change only swaps seals: unlike Apply and Defer, this flow neither
                        // registers nor writes a licence.
                        retEntity = KingGridWebApi.GetCaller();
                        if (retEntity.code == "200")
                        {
                            KGParamModel<string> reqCallerParam = new KGParamModel<string>();
                            reqCallerParam.value = retEntity.data.ToString();
                            retEntity = KingGridWebApi.KGGetKeyInfo(reqCallerParam.value);
                            if (retEntity.code == "200")
                            {
                                KGKeyInfoModel kGKeyInfoModel = (KGKeyInfoModel)retEntity.data;
                                // Existing seals are removed from the key identified by the
                                // order's old key serial before the new seal is added.
                                if (kGKeyInfoModel.result)
                                {
                                    retEntity = KingGridWebApi.KGDelOrdinarySeal(reqCallerParam.value, kingGridVerifyParam.KeySN);
                                }
                            }

                            // If KGGetKeyInfo failed, its code stops the flow here. A key with no
                            // seals skips the deletion and goes straight to adding.
                            if (retEntity.code == "200")
                            {
                                sealdata = sealdata.Trim('|');
                                // The new seal is added under the first certificate's subject
                                // name, while the deletion above targeted the order's old key
                                // serial.
                                retEntity = KingGridWebApi.KGAddOrdinarySeal(reqCallerParam.value, sealdata, certificateModel.SubjectCN);
                                if (retEntity.code == "200")
                                {
                                    YwEntity ywEntity = new YwEntity();
                                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                                    ywEntity.xsXml = "";
                                    ywEntity.orderId = orderEntity.orderid;
                                    ywEntity.ywType = productXSEntity.type;
                                    ywEntity.keyno = kingGridVerifyParam.KeySN;
                                    ywEntity.productId = productXSEntity.id;
                                    // A change is recorded as job type "42" and a reissue as "24";
                                    // both share this flow.
                                    ywEntity.ywlx = XsApplyName == "Modify" ? "42" : "24";
                                    ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                                    MitaVo.KGYwEntity kGYwEntity = new MitaVo.KGYwEntity();
                                    // An empty KGYwEntity is attached, so a change or reissue
                                    // records no registration details.
                                    ywEntity.ywkg = kGYwEntity;
                                    retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                                    if (retEntity.code == "200")
                                    {
                                        orderEntity.ybsl = "1";
                                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                                        retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        retEntity.msg = retKingGridVerifyRes.msg;
                    }
                }
                else
                {
                    retEntity.msg = @"读取证书信息失败！";
                }

                return retEntity;
            }
            catch (Exception ex)
            {
                SyreRen.Log.LogHelper.WriteLog("BlKGSeal", ex);
                retEntity.msg = ex.Message;
                return retEntity;
            }
        }

        #endregion
        #region 数签
        /// <summary>
        /// Checks for the vendor SDK, then routes by XsApplyName. Only Defer may start without seal
        /// data, because it can read seals back from the key; the other flows need sealdata from
        /// the caller.
        /// </summary>
        public RetEntity<object> BlSytaVanSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            // The vendor SDK must be present in the 32-bit system folder before any SytaVan step
            // runs; otherwise nothing is attempted.
            string sealCASdk = @"{sys}\HRCASealServiceSdk.dll";
            // On 64-bit Windows, SystemX86 resolves to the SysWOW64 folder; on 32-bit Windows it
            // is System32.
            sealCASdk = sealCASdk.Replace("{sys}", Environment.GetFolderPath(Environment.SpecialFolder.SystemX86));
            if (!File.Exists(sealCASdk))
            {
                retEntity.msg = @"江苏签章环境异常，请重新安装新点金格补丁包！";
                return retEntity;

            }
            if (XsApplyName == "Defer")
            {
                // Renewal may arrive without seal data. In that case it is read back from the key
                // as "name,picture|" entries, and is rejected only if the key also yields nothing.
                if (string.IsNullOrEmpty(sealdata))
                {
                    SealToolHelper sealTool = new SealToolHelper("");
                    // The existence call's return value is not read. Whether TORNEZA_ReadSealsData
                    // returns seals decides what happens next.
                    sealTool.TORNEZA_IsExist("");
                    SealListModel sealList = sealTool.TORNEZA_ReadSealsData("");
                    if (sealList != null && sealList.seallist.Count > 0)
                    {
                        foreach (SealItemModel item in sealList.seallist)
                        {
                            // The name is prefixed with its seal type unless it already contains
                            // "-", which is taken to mean the type is already included.
                            string reqSealName = item.sealtype + "-" + item.sealname;
                            if (item.sealname.Contains("-"))
                            {
                                reqSealName = item.sealname;
                            }
                            // For example, type "A", name "B" and picture "P" add "A-B,P|". A name
                            // "A-B" with picture "P" also adds "A-B,P|".
                            sealdata += reqSealName + "," + item.sealpic + "|";
                        }
                    }
                }
                if (string.IsNullOrEmpty(sealdata))
                {
                    retEntity.msg = @"未获取到签章数据";
                    return retEntity;
                }
                retEntity = DeferSytaVanSeal(productXSEntity, orderEntity, sealdata);
            }
            else
            {
                if (string.IsNullOrEmpty(sealdata))
                {
                    retEntity.msg = @"未获取到签章数据";
                    return retEntity;
                }
                // A selector outside Apply, Modify and BuBan returns the empty result with no
                // message.
                if (XsApplyName == "Apply")
                {
                    retEntity = ApplySytaVanSeal(productXSEntity, orderEntity, sealdata);
                }
                else if (XsApplyName == "Modify")
                {
                    retEntity = ModifySytaVanSeal(productXSEntity, orderEntity, sealdata);
                }
                else if (XsApplyName == "BuBan")
                {
                    retEntity = BuBanSytaVanSeal(productXSEntity, orderEntity, sealdata);
                }
            }


            return retEntity;
        }
        /// <summary>
        /// 数签【补办】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> BuBanSytaVanSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                // The signing certificate is looked for on the three listed CSP names. The first
                // certificate whose UserAge marks it for signing is used.
                List<string> reqCSPs = new List<string>() {
                    "HaiTai Cryptographic Service Provider 30686",
                    "HSIC SKF CSP For HD Provider"
                    ,
                    "Longmai GM3000 for CFCA CSP V1.1"}
                ;
                var retCertificateModels = OneCertHelper.GeCerttList(reqCSPs);
                CertificateModel reqCMDto = null;
                if (retCertificateModels.code == "200" && retCertificateModels.data.Count > 0)
                {
                    // The signing certificate is chosen by UserAge "签名". If none is present,
                    // reqCMDto is null and the next dereference throws into the handler below.
                    reqCMDto = retCertificateModels.data.Where(u => u.UserAge == "签名").FirstOrDefault();
                }
                else
                {
                    retEntity.msg = retCertificateModels.msg;
                    return retEntity;
                }
                // A token is fetched for the key's device serial. If that fails, the token call's
                // result is returned unchanged.
                retEntity = SytaVanSealHelper.GetKeyToken(reqCMDto.DeviceSN, Program.configEntity.Access_Token);
                if (retEntity.code != "200")
                {
                    return retEntity;
                }
                string token = retEntity.data.ToString();
                sealdata = sealdata.Trim('|');
                //先删除印章
                RetEntity<List<SealInfoRes>> retInfoParam = SytaVanSealHelper.GetSealList(token, Program.configEntity.Access_Token);
                // If listing the seals fails, no deletion happens and the reissue still goes
                // ahead.
                if (retInfoParam.code == "200")
                {
                    foreach (var item in retInfoParam.data)
                    {
                        // The first failed removal ends the method with a prefixed message. Seals
                        // removed before it stay removed.
                        retEntity = SytaVanSealHelper.RmSeal(token, item.id, Program.configEntity.Access_Token);
                        if (retEntity.code != "200")
                        {
                            retEntity.msg = @"删除印章:" + retEntity.msg;
                            return retEntity;
                        }
                    }
                }
                Hashtable htParam = new Hashtable();
                htParam.Add("base64Cert", reqCMDto.Content);
                htParam.Add("token", token);
                // The reissue sends the trimmed seal list together with the certificate content
                // and the key token.
                retEntity = SytaVanSealHelper.BuFaSeal(sealdata, htParam, Program.configEntity.Access_Token);
                if (retEntity.code == "200")
                {
                    //进行加盖
                    SealReqModel sealReqModel = new SealReqModel();
                    // The stamping request uses the certificate serial number, while the token and
                    // the job's keyno use the device serial.
                    sealReqModel.keySn = reqCMDto.SerialNumber;
                    sealReqModel.userName = orderEntity.cusname;
                    sealReqModel.phone = orderEntity.jbrTelphone;
                    sealReqModel.certBase64 = reqCMDto.Content;
                    sealReqModel.isVirtual = "1";
                    // The stamping call's result is not checked. Success below depends only on the
                    // reissue result.
                    SytaVanSealHelper.JHSeal(sealReqModel, sealdata);
                }
                if (retEntity.code == "200")
                {
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    ywEntity.xsXml = "";
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = productXSEntity.type;
                    // Both identifiers are stored: the device serial as keyno and the certificate
                    // serial as serialno.
                    ywEntity.keyno = reqCMDto.DeviceSN;
                    ywEntity.serialno = reqCMDto.SerialNumber;
                    ywEntity.productId = productXSEntity.id;
                    // All four SytaVan flows record job type "01", whatever the operation.
                    ywEntity.ywlx = "01";
                    ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                    // The key token is kept in bz on the job record.
                    ywEntity.bz = token;
                    retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    //更新业务状态
                    if (retEntity.code == "200")
                    {
                        // Unlike the XS and KingGrid flows, SytaVan adds one to the current count.
                        // BlSeal defaults an empty ybsl to "0" so that this parse works.
                        orderEntity.ybsl = (int.Parse(orderEntity.ybsl) + 1).ToString();
                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                        retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are returned with a prefix and are not logged, unlike the XS and KingGrid
                // catch blocks.
                retEntity.msg = @"错误：" + ex.Message;
            }
            return retEntity;
        }

        /// <summary>
        /// 数签【变更】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> ModifySytaVanSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                List<string> reqCSPs = new List<string>() { 
                    "HaiTai Cryptographic Service Provider 30686",
                    "HSIC SKF CSP For HD Provider"
                    ,
                    "Longmai GM3000 for CFCA CSP V1.1"}
                ;
                var retCertificateModels = OneCertHelper.GeCerttList(reqCSPs);
                CertificateModel reqCMDto = null;
                if (retCertificateModels.code == "200" && retCertificateModels.data.Count > 0)
                {
                    reqCMDto = retCertificateModels.data.Where(u => u.UserAge == "签名").FirstOrDefault();
                }
                else
                {
                    retEntity.msg = retCertificateModels.msg;
                    return retEntity;
                }
                // Same token step as the reissue: a failure returns the token call's result
                // directly.
                retEntity = SytaVanSealHelper.GetKeyToken(reqCMDto.DeviceSN, Program.configEntity.Access_Token);
                if (retEntity.code != "200")
                {
                    return retEntity;
                }
                string token = retEntity.data.ToString();

                //先删除印章
                sealdata = sealdata.Trim('|');
                RetEntity<List<SealInfoRes>> retInfoParam = SytaVanSealHelper.GetSealList(token, Program.configEntity.Access_Token);
                if (retInfoParam.code == "200")
                {
                    foreach (var item in retInfoParam.data)
                    {
                        retEntity = SytaVanSealHelper.RmSeal(token, item.id, Program.configEntity.Access_Token);
                        if (retEntity.code != "200")
                        {
                            retEntity.msg = @"删除印章:" + retEntity.msg;
                            return retEntity;
                        }
                    }
                }
                Hashtable htParam = new Hashtable();
                htParam.Add("base64Cert", reqCMDto.Content);
                htParam.Add("token", token);
                // The change request also carries the device serial as keySn, which the reissue
                // request leaves out.
                htParam.Add("keySn", reqCMDto.DeviceSN);
                retEntity = SytaVanSealHelper.ModifySeal(sealdata, htParam, Program.configEntity.Access_Token);
                if (retEntity.code == "200")
                {
                    //进行加盖
                    SealReqModel sealReqModel = new SealReqModel();
                    sealReqModel.keySn = reqCMDto.SerialNumber;
                    sealReqModel.userName = orderEntity.cusname;
                    sealReqModel.phone = orderEntity.jbrTelphone;
                    sealReqModel.certBase64 = reqCMDto.Content;
                    sealReqModel.isVirtual = "1";
                    SytaVanSealHelper.JHSeal(sealReqModel, sealdata);
                }
                if (retEntity.code == "200")
                {
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    ywEntity.xsXml = "";
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = productXSEntity.type;
                    ywEntity.keyno = reqCMDto.DeviceSN;
                    ywEntity.serialno = reqCMDto.SerialNumber;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "01";
                    ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                    ywEntity.bz = token;
                    retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    //更新业务状态
                    if (retEntity.code == "200")
                    {
                        // For example, ybsl "1" with num "2" becomes "2", so the status turns to
                        // "10".
                        orderEntity.ybsl = (int.Parse(orderEntity.ybsl) + 1).ToString();
                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                        retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                    }
                }
            }
            catch (Exception ex)
            {
                retEntity.msg = @"错误：" + ex.Message;
            }

            return retEntity;

        }


        /// <summary>
        /// Renews the seals on the signing certificate's key. It follows the same order as the
        /// other SytaVan flows: token, renewal, stamping, job, then order count. Unlike the change
        /// and reissue flows, it removes no existing seals.
        /// </summary>
        public RetEntity<object> DeferSytaVanSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                List<string> reqCSPs = new List<string>() {
                    "HaiTai Cryptographic Service Provider 30686",
                    "HSIC SKF CSP For HD Provider"
                    ,
                    "Longmai GM3000 for CFCA CSP V1.1"}
                ;
                var retCertificateModels = OneCertHelper.GeCerttList(reqCSPs);
                CertificateModel reqCMDto = null;
                if (retCertificateModels.code == "200" && retCertificateModels.data.Count > 0)
                {
                    reqCMDto = retCertificateModels.data.Where(u => u.UserAge == "签名").FirstOrDefault();
                }
                else
                {
                    retEntity.msg = retCertificateModels.msg;
                    return retEntity;
                }
                retEntity = SytaVanSealHelper.GetKeyToken(reqCMDto.DeviceSN, Program.configEntity.Access_Token);
                if (retEntity.code != "200")
                {
                    return retEntity;
                }
                string token = retEntity.data.ToString();
                sealdata = sealdata.Trim('|');

                Hashtable htParam = new Hashtable();
                htParam.Add("base64Cert", reqCMDto.Content);
                htParam.Add("token", token);
                htParam.Add("keySn", reqCMDto.DeviceSN);
                // Renewal passes the token, not the seal data. The trimmed seal data is used only
                // for stamping.
                retEntity = SytaVanSealHelper.DeferSeal(token, htParam, Program.configEntity.Access_Token);
                if (retEntity.code == "200")
                {
                    //进行加盖
                    SealReqModel sealReqModel = new SealReqModel();
                    sealReqModel.keySn = reqCMDto.SerialNumber;
                    sealReqModel.userName = orderEntity.cusname;
                    sealReqModel.phone = orderEntity.jbrTelphone;
                    sealReqModel.certBase64 = reqCMDto.Content;
                    sealReqModel.isVirtual = "1";
                    SytaVanSealHelper.JHSeal(sealReqModel, sealdata);
                }
                if (retEntity.code == "200")
                {
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    ywEntity.xsXml = "";
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = productXSEntity.type;
                    ywEntity.keyno = reqCMDto.DeviceSN;
                    ywEntity.serialno = reqCMDto.SerialNumber;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "01";
                    ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                    // The key token is kept in bz, as in the reissue and change flows.
                    ywEntity.bz = token;
                    retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    //更新业务状态
                    if (retEntity.code == "200")
                    {
                        orderEntity.ybsl = (int.Parse(orderEntity.ybsl) + 1).ToString();
                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                        retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                    }
                }
            }
            catch (Exception ex)
            {
                retEntity.msg = @"错误：" + ex.Message;
            }

            return retEntity;
        }

        /// <summary>
        /// 数签【申请】
        /// </summary>
        /// <param name="productXSEntity"></param>
        /// <param name="orderEntity"></param>
        /// <param name="sealdata"></param>
        /// <returns></returns>
        public RetEntity<object> ApplySytaVanSeal(ProductEntity productXSEntity, OrderEntity orderEntity, string sealdata)
        {
            RetEntity<object> retEntity = new RetEntity<object>();
            try
            {
                List<string> reqCSPs = new List<string>() {
                    "HaiTai Cryptographic Service Provider 30686",
                    "HSIC SKF CSP For HD Provider"
                    ,
                    "Longmai GM3000 for CFCA CSP V1.1"}
                ;
                var retCertificateModels = OneCertHelper.GeCerttList(reqCSPs);
                CertificateModel reqCMDto = null;
                if (retCertificateModels.code == "200" && retCertificateModels.data.Count > 0)
                {
                    reqCMDto = retCertificateModels.data.Where(u => u.UserAge == "签名").FirstOrDefault();
                }
                else
                {
                    retEntity.msg = retCertificateModels.msg;
                    return retEntity;
                }

                // Creating a vendor order needs only the certificate content and device serial,
                // with no key token.
                Hashtable htCreateParam = new Hashtable();
                htCreateParam.Add("base64Cert", reqCMDto.Content);
                htCreateParam.Add("keySn", reqCMDto.DeviceSN);
                // A new application first creates a vendor order. Its token drives the write and
                // is stored in bz in place of a key token.
                retEntity = SytaVanSealHelper.CreateSealOrder(htCreateParam, Program.configEntity.Access_Token);
                if (retEntity.code != "200")
                {
                    return retEntity;
                }
                string reqOrderToken = retEntity.data.ToString();
                sealdata = sealdata.Trim('|');
                // The final argument is passed as true for a new application; its meaning lies
                // inside the helper.
                retEntity = SytaVanSealHelper.WriteSeal(reqOrderToken, sealdata, Program.configEntity.Access_Token, true);
                if (retEntity.code == "200")
                {
                    //进行加盖
                    SealReqModel sealReqModel = new SealReqModel();
                    sealReqModel.keySn = reqCMDto.SerialNumber;
                    sealReqModel.userName = orderEntity.cusname;
                    sealReqModel.phone = orderEntity.jbrTelphone;
                    sealReqModel.certBase64 = reqCMDto.Content;
                    sealReqModel.isVirtual = "1";
                    SytaVanSealHelper.JHSeal(sealReqModel, sealdata);
                }
                if (retEntity.code == "200")
                {
                    YwEntity ywEntity = new YwEntity();
                    ywEntity.ywid = Guid.NewGuid().ToString().Replace("-", "");
                    ywEntity.xsXml = "";
                    ywEntity.orderId = orderEntity.orderid;
                    ywEntity.ywType = productXSEntity.type;
                    ywEntity.keyno = reqCMDto.DeviceSN;
                    ywEntity.serialno = reqCMDto.SerialNumber;
                    ywEntity.productId = productXSEntity.id;
                    ywEntity.ywlx = "01";
                    ywEntity.status = "1";//全流程申请成功 1:成功 0:提交申请 3： 提交写卡 8：补办（补办时，订单状态修改回7，业务数量减1）
                    // bz stores the vendor order token, where the other SytaVan flows store the
                    // key token.
                    ywEntity.bz = reqOrderToken;
                    retEntity = YwApi.AddXsYw(ywEntity, Program.configEntity.Access_Token);
                    //更新业务状态
                    if (retEntity.code == "200")
                    {
                        // The count is incremented from the current value, so ybsl "0" becomes
                        // "1", and with num "1" the status turns to "10".
                        orderEntity.ybsl = (int.Parse(orderEntity.ybsl) + 1).ToString();
                        orderEntity.status = orderEntity.num == orderEntity.ybsl ? "10" : "7";
                        retEntity = OrderApi.UpdaetOrderYbsl(orderEntity, Program.configEntity.Access_Token);
                    }
                }
            }
            catch (Exception ex)
            {
                retEntity.msg = @"错误：" + ex.Message;
            }

            return retEntity;
        }
        #endregion
        /// <summary>
        /// Filled by VerifyRegistered in the Defer and Modify KingGrid flows and passed to
        /// SetParam.
        /// </summary>
        private string KGType = "";
    }


}
