// Stand-in for ActionResult of SysaLix.Common, the maker's shared library, which cannot be had here.
using System;

namespace SysaLix.Common
{
    public class ActionResult
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public Exception Exception { get; set; }

        public bool Success => Code == 0;
    }

    public class ActionResult<T> : ActionResult
    {
        public T Data { get; set; }
    }
}
