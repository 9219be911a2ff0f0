namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// The camera's answer to a session change (the tools read nothing of it).
    /// </summary>
    public class SessionInformation
    {
    }
}
