using System;

namespace JSON.GTA.Exceptions
{
    /// <summary>
    /// An API answer was redirected elsewhere, so the connection is taken as hijacked.
    /// </summary>
    public class HijackedException : Exception
    {
        public HijackedException()
            : base("请求被重定向，网络连接可能被劫持。")
        {
        }
    }
}
