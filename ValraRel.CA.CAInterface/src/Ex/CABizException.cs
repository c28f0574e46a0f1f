/*
 * Declares an exception type that carries a message and, optionally, an inner cause exception.
 */
using System;

namespace ValraRel.CA.CAInterface.Ex
{
    public class CABizException : Exception
    {
        public CABizException(string msg) : base(msg) { }
        public CABizException(string msg, Exception ex) : base(msg, ex) { }
    }
}
