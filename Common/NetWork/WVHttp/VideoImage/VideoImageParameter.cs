namespace Selnevel.Common.NetWork.WVHttp.VideoImage
{
    /// <summary>
    /// A request of one video image (the tools give nothing but the request).
    /// </summary>
    public class VideoImageParameter
    {
    }
}
