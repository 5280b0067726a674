using System;

namespace MitaVo
{
    /// <summary>
    /// Generic reply wrapper for interface calls.
    /// </summary>
    public class ReturnModel
    {
        /// <summary>
        /// Defaults describe a failure (500, Status 0), so callers must set Status to 1 on success.
        /// </summary>
        public ReturnModel()
        {
            this.ErrorCode = 500;
            this.Status = 0;
            this.ErrorMsg = "";
        }

        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// 错误原因
        /// </summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public Object Result { get; set; }

        /// <summary>
        /// 接口数据是否返回成功，0：失败，1：成功
        /// </summary>
        public int Status { get; set; }

    }
}
