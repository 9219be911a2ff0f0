namespace PORTHOS2
{
    using System;

    /// <summary>
    /// Track data
    /// </summary>
    public class TrackData
    {
        /// <summary>
        /// Track identification number
        /// </summary>
        public UInt32 TrackID { get; set; }

        /// <summary>
        /// Bitmask containing a value of 1 for each rule in which the object resides.
        /// Rule n is active if (rules & (1 << n)) > 0
        /// </summary>
        public UInt32 Rules { get; set; }

        /// <summary>
        /// X-coordinate of top left corner of bounding box
        /// </summary>
        public UInt32 XMin { get; set; }

        /// <summary>
        /// Y-coordinate of top left corner of bounding box
        /// </summary>
        public UInt32 YMin { get; set; }

        /// <summary>
        /// X-coordinate of bottom right corner of bounding box
        /// </summary>
        public UInt32 XMax { get; set; }

        /// <summary>
        /// Y-coordinate of bottom right corner of bounding box
        /// </summary>
        public UInt32 YMax { get; set; }

        /// <summary>
        /// X-coordinate of the center of the tracking area
        /// </summary>
        public UInt32 CenX { get; set; }

        /// <summary>
        /// Y-coordinate of the center of the tracking area
        /// </summary>
        public UInt32 CenY { get; set; }

        /// <summary>
        /// Width of a FOP object
        /// </summary>
        public UInt32 Width { get; set; }

        /// <summary>
        /// Height of a FOP object
        /// </summary>
        public UInt32 Height { get; set; }   
 
        /// <summary>
        /// Event of a FOP object
        /// </summary>
        public UInt32 Event { get; set; }

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public TrackData()
        {
            TrackID = 0;
            Rules = 0;
            CenX = 0;
            CenY = 0;
            XMin = 0;
            YMin = 0;
            XMax = 0;
            YMax = 0;
            Width = 0;
            Height = 0;
            Event = 0;
        }

        /// <summary>
        /// Track constructor
        /// </summary>
        /// <param name="track">a track</param>
        public TrackData(TrackData track)
        {
            // Copies every field, so the new track is independent of the source; a null track
            // throws NullReferenceException.
            TrackID = track.TrackID;
            Rules = track.Rules;
            CenX = track.CenX;
            CenY = track.CenY;
            XMin = track.XMin;
            YMin = track.YMin;
            XMax = track.XMax;
            YMax = track.YMax;
            Width = track.Width;
            Height = track.Height;
            Event = track.Event;
        }

        /// <summary>
        /// Set track coordiantes
        /// </summary>
        public void SetTrackCoord()
        {
            // The subtraction is done in UInt32, so a half-width larger than CenX wraps around,
            // and the cast to Int32 turns it negative in an unchecked context. For example, CenX
            // 10 and Width 40 give -10, which is clamped to 0. Width / 2 rounds down, so CenX 100
            // and Width 41 give XMin 80 and XMax 120.
            Int32 xMin = (Int32)(CenX - (Width / 2));
            if (xMin < 0)
            {
                xMin = 0;
            }

            // Clamping to the width limit keeps the corner inside the frame even when the centre
            // lies beyond it.
            if (xMin > PORTHOS2_Constants.TRACK_SIZE_WIDTH_MAX)
            {
                xMin = PORTHOS2_Constants.TRACK_SIZE_WIDTH_MAX;
            }

            XMin = (UInt32)xMin;

            // Same wrap-and-clamp rule as XMin, applied to CenY and Height against the height
            // limit.
            Int32 yMin = (Int32)(CenY - (Height / 2));
            if (yMin < 0)
            {
                yMin = 0;
            }

            if (yMin > PORTHOS2_Constants.TRACK_SIZE_HEIGHT_MAX)
            {
                yMin = PORTHOS2_Constants.TRACK_SIZE_HEIGHT_MAX;
            }

            YMin = (UInt32)yMin;

            // The sum is also cast to Int32 before being clamped to the width limit.
            Int32 xMax = (Int32)(CenX + (Width / 2));
            if (xMax < 0)
            {
                xMax = 0;
            }

            if (xMax > PORTHOS2_Constants.TRACK_SIZE_WIDTH_MAX)
            {
                xMax = PORTHOS2_Constants.TRACK_SIZE_WIDTH_MAX;
            }

            XMax = (UInt32)xMax;

            Int32 yMax = (Int32)(CenY + (Height / 2));
            if (yMax < 0)
            {
                yMax = 0;
            }

            if (yMax > PORTHOS2_Constants.TRACK_SIZE_HEIGHT_MAX)
            {
                yMax = PORTHOS2_Constants.TRACK_SIZE_HEIGHT_MAX;
            }

            YMax = (UInt32)yMax;
        }
    }
}
