/*
 * Exception type that carries a message and, optionally, the inner exception that caused it.
 */
using System;

namespace ValraRel.HS.HSInterface.Ex
{
    public class HSBizException : Exception
    {
        public HSBizException(string msg) : base(msg)
        { }

        public HSBizException(string msg, Exception ex) : base(msg, ex)
        { }
    }
}
