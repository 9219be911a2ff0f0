namespace PORTHOS2
{
    /// <summary>
    /// Return codes of FopCliWrapper
    /// </summary>
    public enum DPPMReturnCode : uint
    {
        /// <summary>
        /// Success
        /// </summary>
        RETURN_OK = 0,

        /// <summary>
        /// The conversion failed
        /// </summary>
        RETURN_INTERNAL_ERROR = 1,
    }
}
