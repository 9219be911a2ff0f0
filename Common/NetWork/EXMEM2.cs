namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// The results of locking the camera's external memory (CameraCommunicator.Lock()).
    /// </summary>
    public static class EXMEM2
    {
        /// <summary>
        /// The results, with the codes that Lock() returns.
        /// </summary>
        public enum EXMEMSC_RESULT
        {
            /// <summary>Locked.</summary>
            EXMEMSC_RESULT_OK = 0,

            /// <summary>Another client holds the lock (exmem result=201).</summary>
            EXMEMSC_RESULT_CONFLICT = 204,

            /// <summary>The camera's answer could not be used.</summary>
            EXMEMSC_RESULT_NG = 205,

            /// <summary>The request failed.</summary>
            EXMEMSC_RESULT_COM = 400
        }
    }
}
