using System;

namespace JSON.GTA.Exceptions
{
    /// <summary>
    /// The shop is not authorized, or its authorization has expired and could not be renewed.
    /// </summary>
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException()
            : base("用户未授权或授权已过期。")
        {
        }
    }
}
