namespace Selnevel.RecordedVideoUtility.Logic.Network
{
    /// <summary>
    /// ExFile containment information.
    /// </summary>
    public enum ExFileType
    {
        /// <summary>
        /// Numbering starts at 1, so a zero default matches no member.
        /// </summary>
        U = 1,

        E = 2,

        M = 3,

        T = 4,

        O = 5,
    }
}
