using System;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Thrown by a handler to cancel the user's operation that called it.
    /// </summary>
    public class UserCancelException : Exception
    {
    }
}
