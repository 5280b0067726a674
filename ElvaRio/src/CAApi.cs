/*
 * Fetches a zhushouId's CA list from the server and picks the one entry in that list that matches
 * the USB key currently plugged in. GetCAList's data has the IList<CAEntity> shape that
 * GetCAEntity takes as lis. GetCAEntity enumerates USB devices and matches them to entries by vid
 * and pid. It requires the weighted count to come to one key or less, then checks driver registry
 * paths and device enumeration before returning the chosen entry with code "200". Refusals return
 * a msg with code unset, and caught exceptions return "500".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MitaVo;
using Newtonsoft.Json;
using SyreRen.Http;
using SyreRen.Log;

namespace ElvaRio
{
    public class CAApi
    {
        public static RetEntity<IList<CAEntity>> GetCAList(string zhushouId, string trafficType, string token) 
        {
            RetEntity<IList<CAEntity>> ret = new RetEntity<IList<CAEntity>>();
            try
            {
                // zhushouId and trafficType are appended to the query string as given, without
                // encoding.
                string url = "/dev-api/renbevex/zhushouCa/query?zhushouId=" + zhushouId + "&trafficType=" + trafficType;
                string jsonStr = HttpWebHelper.GetReqData(url, "", "get", token);
                ret = JsonConvert.DeserializeObject<RetEntity<IList<CAEntity>>>(jsonStr) ?? new RetEntity<IList<CAEntity>> { code = "500" };
            }
            catch (Exception ex)
            {
                ret.code = "500";
                ret.msg = ex.Message;
                LogHelper.WriteLog(ex.Message,ex);
            }
            return ret;
        }




        /// <param name="isGm">判断是否为国密用户</param>
        public static RetEntity<CAEntity> GetCAEntity(IList<CAEntity> lis,bool isGm=false)
        {
            RetEntity<CAEntity> retEntity = new RetEntity<CAEntity>();
            retEntity.msg = "CA获取失败";
            try
            {
                // num counts plugged-in keys: each distinct vid/pid pair adds its matching device
                // count divided by that entry's jsnum. Example: two connected devices with the
                // pair and jsnum 2 add 1; one such device with jsnum 2 adds 0.5, which still
                // passes below as a single key.
                decimal num = 0;
                var usbRet = SyreRen.USB.USBHelper.GetAllUsbDevices();
                LogHelper.WriteLog(JsonConvert.SerializeObject(usbRet));
                if (usbRet.code == "200")
                {
                    var cAEntity = new CAEntity();
                    var countedKeys = new HashSet<string>();
                    LogHelper.WriteLog(JsonConvert.SerializeObject(lis));
                    foreach (var item_key in lis)
                    {
                       LogHelper.WriteLog(JsonConvert.SerializeObject(item_key));
                       var n = usbRet.data.Where(t => t.vid == item_key.vid && t.pid == item_key.pid).Count();
                       // HashSet.Add returns false for a vid|pid pair already seen, so duplicate
                       // list entries for one pair are counted once and cAEntity keeps the first
                       // of them. A jsnum of zero throws DivideByZeroException and ends in the
                       // catch with code "500".
                       if (n > 0 && countedKeys.Add(item_key.vid + "|" + item_key.pid))
                       {
                           num += Convert.ToDecimal(n) / Convert.ToDecimal(item_key.jsnum);
                           cAEntity = item_key;
                          
                       }
                    }
                    // Zero and values above 1 return with only msg set. For example, two different
                    // keys with jsnum 1 give 2 and are refused. Any value in (0, 1] goes on to
                    // driver checks.
                    if (num == 0)
                    {
                        retEntity.msg = "未检测到KEY";
                    }
                    else if (num > 1)
                    {
                        retEntity.msg = "只能插入一把KEY";
                    }
                    else
                    {
                        // Several list entries can share the matched vid and pid; they are
                        // considered in sort order. This list always holds at least the entry
                        // chosen above.
                        var lis3 =  lis.Where(u => u.vid == cAEntity.vid && u.pid == cAEntity.pid).OrderBy(u=>u.sort).ToList();
                        if (lis3.Count() == 1)
                        {
                            LogHelper.WriteLog("4");
                            var c = lis3[0];
                            // The registry check is skipped when the trimmed registerPath is 10
                            // characters or shorter, so such a path counts as installed.
                            if (c.registerPath.Trim().Length > 10 && !SyreRen.Reg.RegistryHelper.LocalMachineIsExsit(c.registerPath))
                            {
                                retEntity.msg = c.name + "未安装驱动";
                            }
                            else
                            {
                             
                                cAEntity = c;
                                LogHelper.WriteLog("41");
                                // Only entries with keylength "2048" get a keyNo read through
                                // startPathxp and containerNames set to "{}". Other entries are
                                // returned with the values they arrived with.
                                if (cAEntity.keylength == "2048")
                                {
                                    LogHelper.WriteLog("42");
                                    cAEntity.keyNo = SyreRen.Cert.OneCertHelper.GetKeyNo4SKF(cAEntity.startPathxp);
                                    LogHelper.WriteLog("43");
                                    cAEntity.containerNames = "{}";
                                    LogHelper.WriteLog("44");
                                }
                                LogHelper.WriteLog("45");
                                retEntity.code = "200";
                                retEntity.data = cAEntity;
                               
                            }

                            LogHelper.WriteLog("5");
                           
                        }
                        else
                        {
                            foreach (var c in lis3)
                            {
                                // An entry whose driver key is absent is skipped. If no later
                                // entry succeeds, the caller sees the msg written for the last
                                // entry tried.
                                if (!SyreRen.Reg.RegistryHelper.LocalMachineIsExsit(c.registerPath))
                                {
                                    retEntity.msg = "未安装驱动";
                                    continue;
                                }
                                else
                                {

                                   
                                    // The first entry whose device enumerates through startPathxp
                                    // wins, and the loop stops. Its keyNo is cleared and then
                                    // refilled only when the name contains either of two fixed
                                    // substrings.
                                    if (SyreRen.USB.SKFHelper.EnumDev(c.startPathxp))
                                    {
                                        cAEntity = c;
                                        cAEntity.keyNo = "";
                                        if (cAEntity.name.ToLower().IndexOf("海泰") > -1 || cAEntity.name.ToLower().IndexOf("华申") > -1)
                                        {
                                            cAEntity.keyNo = SyreRen.Cert.OneCertHelper.GetSMKeyNo();
                                            cAEntity.containerNames = "{}";
                                        }
                                        retEntity.code = "200";
                                        retEntity.data = cAEntity;
                                        break;
                                    }
                                    else
                                    {
                                        retEntity.msg = "设备枚举失败！";
                                    }
                                    
                                }
                            }
                        }
                    }
                }
                else
                {
                    retEntity.msg = usbRet.msg;
                }
            }
            catch (Exception ex)
            {
                retEntity.code = "500";
                retEntity.msg = ex.Message;
                MyLogHelper.WriteLog("", ex.Message, "GetCAEntity");
            }
            return retEntity;
        }

        
    }
}
