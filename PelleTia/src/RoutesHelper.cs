/*
 * Turns a URL-decoded request line of the form "path?query" into a JSON reply. The query must
 * carry part, total and sort. Parts are appended to a static buffer until the part whose sort
 * equals total-1 arrives. The whole buffer is then Base64-decoded as UTF-8, parsed as a
 * RequestModel, and its method is invoked by name on OneCertHelper, ZcdHelper or TORNEZAHelper,
 * chosen from the path. The reply is the serialized ReturnModel, wrapped as callback(...) when a
 * callback parameter is present. The buffer is shared across all calls, so the parts of one
 * message must arrive one after another, in order.
 */
using Newtonsoft.Json;
using ZaldaTo;
using TORNEZAServer;
using SyreRen.EncDec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using RequestModel = ZaldaTo.RequestModel;

namespace PelleTia {
    public static class RoutesHelper
    {
        /// <summary>
        /// Holds the concatenated parts of the message being received; being static, it survives
        /// between requests and is cleared only after the final part is dispatched or when any
        /// exception occurs.
        /// </summary>
        private static StringBuilder sbReceive = new StringBuilder();

        public static string GetResponse(string sRequest)
        {
            ReturnModel retModel = new ReturnModel();
            string sresult = "";
            try
            {
                WriteLog(sRequest, "sRequest");
                // The whole string is URL-decoded before it is split, so any '?' or '&' produced
                // by decoding is also treated as a separator.
                string sdecodeReq = HttpUtility.UrlDecode(sRequest);
                string[] arrParam = sdecodeReq.Split('?');
                // Only input with exactly one '?' is handled; anything else skips all branches and
                // the default ReturnModel is serialized.
                if (arrParam.Length == 2)
                {
                    // A query shorter than 10 characters is rejected before any parsing; this
                    // early return also skips the callback wrapping at the end.
                    if (arrParam[1].Length < 10)
                    {
                        retModel.ErrorMsg = "获取失败，请重新操作！";
                        return JsonConvert.SerializeObject(retModel);
                    }
                    RequestModel reqModel = new RequestModel();
                    var lp = arrParam[1].Split('&').ToList<string>();
                    Dictionary<string, string> paramdic = new Dictionary<string, string>();
                    foreach (var item in lp)
                    {
                        // Only the first '=' splits, so "part=abc=" gives key "part" and value
                        // "abc=", keeping Base64 padding. An item with no '=' makes IndexOf return
                        // -1, Substring(0, -1) throws, and the catch below clears the buffer.
                        var index = item.IndexOf("=");
                        var itemKey = item.Substring(0, index);
                        var itemVal = item.Substring(index + 1);
                        // The first occurrence of a key wins; later duplicates are ignored.
                        if (!paramdic.ContainsKey(itemKey))
                        {
                            paramdic.Add(itemKey, itemVal);
                        }
                    }


                    if (paramdic.ContainsKey("part") == true && paramdic.ContainsKey("total") == true && paramdic.ContainsKey("sort") == true)
                    {
                        // Non-numeric total or sort throws and is handled by the catch below.
                        // Example with total=3: sort 0 and sort 1 are stored and answered with
                        // Status 2, and sort 2 completes and dispatches the message.
                        var total = int.Parse(paramdic["total"].ToString());
                        var sort = int.Parse(paramdic["sort"].ToString());
                        // The callback name is captured before dispatch, so a later error reply is
                        // still wrapped in callback(...).
                        if (paramdic.ContainsKey("callback"))
                        {
                            sresult = paramdic["callback"].ToString();
                        }

                        // Completion is decided only by this part's sort; earlier sort values are
                        // never compared, so the buffer is joined in arrival order.
                        if (total - 1 == sort)
                        {
                            sbReceive.Append(paramdic["part"].ToString());
                            // The complete concatenation is decoded, not this part alone, so the
                            // parts are slices of one Base64 string. DecodeBase64 returns "" on
                            // invalid input instead of throwing.
                            var msgstr = Base64Helper.DecodeBase64("utf-8", sbReceive.ToString());
                            reqModel = JsonConvert.DeserializeObject<RequestModel>(msgstr);
                            // The path (text before '?') picks the target class by substring, and
                            // "onecertx" is tested first.
                            if (arrParam[0].IndexOf("onecertx") > -1)
                            {
                                Type myType = typeof(OneCertHelper);//获取此类的类型  
                                // With no param the method is invoked with no arguments, so it
                                // must be a parameterless one such as SOF_GetVersion. A name or
                                // argument count that matches no public static method throws, and
                                // the catch below reports it.
                                if (reqModel.param != null)
                                {
                                    // The method name comes from the decoded message; only public
                                    // static methods of the chosen type can bind, and the result
                                    // is cast to ReturnModel.
                                    retModel = (ReturnModel)myType.InvokeMember(reqModel.method,                     //调用的方法名称   
                                                                                           System.Reflection.BindingFlags.Static |         //方法反射时的标识。我这里是调用静态方法（表示无需创建对象）

                                                                                           System.Reflection.BindingFlags.InvokeMethod |   //如果调用的是方法，则加上InvokeMethod标识；如果调用的是字段，则使用SetField 表识。  

                                                                                            System.Reflection.BindingFlags.Public,          //表示我将调用方法的访问修饰符。"Public"说明方法具有public访问修饰符  

                                                                                           null,
                                                                                         null,
                                                                                            new Object[] { reqModel.param });                      //传递给调用方法的参数。  
                                }
                                else
                                {
                                    retModel = (ReturnModel)myType.InvokeMember(reqModel.method,                     //调用的方法名称   
                                                                                    System.Reflection.BindingFlags.Static |         //方法反射时的标识。我这里是调用静态方法（表示无需创建对象）

                                                                                    System.Reflection.BindingFlags.InvokeMethod |   //如果调用的是方法，则加上InvokeMethod标识；如果调用的是字段，则使用SetField 表识。  

                                                                                     System.Reflection.BindingFlags.Public,          //表示我将调用方法的访问修饰符。"Public"说明方法具有public访问修饰符  

                                                                                    null,
                                                                                  null,
                                                                                     null);                      //传递给调用方法的参数。  
                                }
                            }
                            else if (arrParam[0].IndexOf("zcd") > -1 || arrParam[0].IndexOf("torneza") > -1)
                            {
                                // TORNEZAServer的TORNEZAHelper（路径词torneza）与ZcdHelper同样按方法名调用静态方法
                                Type myType = arrParam[0].IndexOf("zcd") > -1 ? typeof(ZcdHelper) : typeof(TORNEZAHelper);//获取此类的类型  
                                // Same dispatch as above, against ZcdHelper when the path contains
                                // "zcd", otherwise TORNEZAHelper.
                                if (reqModel.param != null)
                                {
                                    retModel = (ReturnModel)myType.InvokeMember(reqModel.method,                     //调用的方法名称   
                                                                                           System.Reflection.BindingFlags.Static |         //方法反射时的标识。我这里是调用静态方法（表示无需创建对象）

                                                                                           System.Reflection.BindingFlags.InvokeMethod |   //如果调用的是方法，则加上InvokeMethod标识；如果调用的是字段，则使用SetField 表识。  

                                                                                            System.Reflection.BindingFlags.Public,          //表示我将调用方法的访问修饰符。"Public"说明方法具有public访问修饰符  

                                                                                           null,
                                                                                         null,
                                                                                            new Object[] { reqModel.param });                      //传递给调用方法的参数。  
                                }
                                else
                                {
                                    retModel = (ReturnModel)myType.InvokeMember(reqModel.method,                     //调用的方法名称   
                                                                                    System.Reflection.BindingFlags.Static |         //方法反射时的标识。我这里是调用静态方法（表示无需创建对象）

                                                                                    System.Reflection.BindingFlags.InvokeMethod |   //如果调用的是方法，则加上InvokeMethod标识；如果调用的是字段，则使用SetField 表识。  

                                                                                     System.Reflection.BindingFlags.Public,          //表示我将调用方法的访问修饰符。"Public"说明方法具有public访问修饰符  

                                                                                    null,
                                                                                  null,
                                                                                     null);                      //传递给调用方法的参数。  
                                }
                            }
                            // Reached after a dispatch that did not throw, including when no path
                            // keyword matched; on failure the catch clears the buffer instead.
                            sbReceive.Clear();
                        }
                        else
                        {
                            sbReceive.Append(paramdic["part"].ToString());
                            // Status 2 marks an intermediate part that was stored but not yet
                            // processed.
                            retModel.Status = 2;
                            retModel.ErrorCode = 0;
                        }

                    }
                    else
                    {
                        // Without all three of part, total and sort, nothing is appended and the
                        // buffer is left as it was.
                        retModel.ErrorMsg = "请求参数缺失！";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("发生错误GetResponse : {0} ", ex);
                // Any failure discards every part received so far, so the message has to be resent
                // from its first part.
                sbReceive.Clear();
                retModel.ErrorMsg = ex.Message;
            }
            // For callback=cb the output is cb({...}); without a callback it is the bare JSON.
            if (string.IsNullOrEmpty(sresult))
            {
                return JsonConvert.SerializeObject(retModel);
            }
            else
            {
                return sresult + "(" + JsonConvert.SerializeObject(retModel) + ")";
            }


        }
        /// <summary>
        /// Serializes a ReturnModel with only ErrorMsg set; WebServer uses it for replies that
        /// never reach GetResponse.
        /// </summary>
        public static string GetErrorMsg(string msg)
        {
            ReturnModel res = new ReturnModel();
            res.ErrorMsg = msg;
            return JsonConvert.SerializeObject(res);
        }
        /// <summary>
        /// Has an empty body, so the calls to it have no effect.
        /// </summary>
        public static void WriteLog(string str, string method = "")
        {
        }
    }
}
