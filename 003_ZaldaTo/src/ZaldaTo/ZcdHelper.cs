using Newtonsoft.Json;

namespace ZaldaTo
{
    class ZcdHelper
    {
        /// <summary>
        ///  seesonkey 解密初始化
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ReturnModel SOF_DecryptSessionKeyInit(DecryptSessionKeyInitParam model)
        {
            ReturnModel result = new ReturnModel();

            return result;
        }

        /// <summary>
        /// seesonkey查询最终解密结果
        /// </summary>
        /// <param name="bstrparams"></param>
        /// <returns></returns>
        public static ReturnModel SOF_DecryptSessionKeyFinal(string bstrparams)
        {
            ReturnModel result = new ReturnModel();

            return result;
        }

    }
}
