namespace PORTHOS2
{
    using System;

    /// <summary>
    /// ObjectData class
    /// </summary>
    public class ObjectData
    {
        /// <summary>
        /// Number of rules in which an object resides
        /// </summary>
        public UInt32 Rules;

        /// <summary>
        /// Number of blocks
        /// </summary>
        public UInt32 Size;

        /// <summary>
        /// beginning X-coord
        /// </summary>
        public UInt32 XMin;

        /// <summary>
        /// beginning Y-coord
        /// </summary>
        public UInt32 YMin;

        /// <summary>
        /// ending X-coord
        /// </summary>
        public UInt32 XMax;

        /// <summary>
        /// ending Y-coord
        /// </summary>
        public UInt32 YMax;

        /// <summary>
        /// Representative X-coord for a target
        /// </summary>
        public UInt32 RepXCoord;

        /// <summary>
        /// Age of a FOP object within agining time
        /// </summary>
        public UInt32 Age;

        /// <summary>
        /// Stability of a FOP object
        /// </summary>
        public UInt32 Stability;

        /// <summary>
        /// X-coord of the center of objects
        /// </summary>
        public UInt32 CenX;

        /// <summary>
        /// Y-coord of the center of objects
        /// </summary>
        public UInt32 CenY;

        /// <summary>
        /// Object data constructor
        /// </summary>
        /// <param name="native">FOP ObjectData dllimport structure</param>
        public ObjectData(FOP_ObjectData native)
        {
            // Each field is copied one for one, with no range or order check, so XMin can exceed
            // XMax if the native record says so. A field added here but not copied stays zero.
            Rules = native.Rules;
            Size = native.Size;
            XMin = native.XMin;
            YMin = native.YMin;
            XMax = native.XMax;
            YMax = native.YMax;
            RepXCoord = native.RepXCoord;
            Age = native.Age;
            Stability = native.Stability;
            // The center is taken as reported rather than derived from the bounds, so it need not
            // lie midway between XMin and XMax.
            CenX = native.CenX;
            CenY = native.CenY;
        }

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public ObjectData()
        {
        }
    }
}
