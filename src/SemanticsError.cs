/*
 * Exception whose ToString is its message prefixed with "Semantics Error:".
 */
using System;

namespace TraceDebugger
{
    public class SemanticsError:Exception
    {
        public SemanticsError(String message) : base(message) { }
        public override string ToString()
        {
            return "Semantics Error:" + Message;
        }
    }
}
