using System;

namespace ValraRel.CDSS.CDSSInterface.Ex
{
    /// <summary>
    /// CDSS业务层异常
    /// </summary>
    public class CDSSBizException : Exception
    {
        /// <summary>
        /// 构造CDSS业务层异常
        /// </summary>
        /// <param name="msg">异常描述</param>
        public CDSSBizException(string msg) : base(msg)
        {
            
        }

        /// <summary>
        /// 构造CDSS业务层异常
        /// </summary>
        /// <param name="msg">异常描述</param>
        /// <param name="ex">内部异常类型</param>
        public CDSSBizException(string msg, Exception ex) : base(msg, ex)
        {
            
        }
    }
}
