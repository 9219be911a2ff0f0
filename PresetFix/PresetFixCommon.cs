using System;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.PresetFix
{
    /// <summary>
    /// The values that the preset setting and the preset tour setting share.
    /// </summary>
    public class PresetFixCommon
    {
        /// <summary>
        /// One preset: a cropped view of the whole image, with its name and use flag.
        /// Pan, tilt and zoom are in 1/100 degrees; int.MinValue means unset.
        /// </summary>
        public class PTZCropInfo
        {
            /// <summary>
            /// Creates a blank (unset) preset.
            /// </summary>
            public PTZCropInfo()
            {
                this.IsApply = false;
                this.PresetName = string.Empty;
                this.PresetNameML = string.Empty;
                // int.MinValue marks unset because 0 is a valid angle; test for it rather than for
                // zero.
                this.Pan = int.MinValue;
                this.Tilt = int.MinValue;
                this.Zoom = int.MinValue;
            }

            /// <summary>
            /// Whether the preset is used in the viewer (ea00).
            /// </summary>
            public bool IsApply { get; set; }

            /// <summary>
            /// The preset name (ea01).
            /// </summary>
            public string PresetName { get; set; }

            /// <summary>
            /// The multi-language preset name (ea02).
            /// </summary>
            public string PresetNameML { get; set; }

            /// <summary>
            /// The pan in 1/100 degrees (ea04).
            /// </summary>
            public int Pan { get; set; }

            /// <summary>
            /// The tilt in 1/100 degrees (ea05).
            /// </summary>
            public int Tilt { get; set; }

            /// <summary>
            /// The zoom in 1/100 degrees (ea06).
            /// </summary>
            public int Zoom { get; set; }

            /// <summary>
            /// Copies the values of another preset into this one.
            /// </summary>
            /// <param name="source">The preset to copy.</param>
            public void Copy(PTZCropInfo source)
            {
                // source must not be null. Strings are immutable, so sharing them with source is
                // enough.
                this.IsApply = source.IsApply;
                this.PresetName = source.PresetName;
                this.PresetNameML = source.PresetNameML;
                this.Pan = source.Pan;
                this.Tilt = source.Tilt;
                this.Zoom = source.Zoom;
            }

            /// <summary>
            /// Whether another preset holds the same values.
            /// </summary>
            /// <param name="obj">The other preset.</param>
            /// <returns>true when all values are equal.</returns>
            public override bool Equals(object obj)
            {
                PTZCropInfo other = obj as PTZCropInfo;
                // A HomeInfo and a PTZCropInfo with the same values compare equal, because only
                // the cast is checked. Names compare ordinally and case-sensitively.
                return other != null
                    && this.IsApply == other.IsApply
                    && this.PresetName == other.PresetName
                    && this.PresetNameML == other.PresetNameML
                    && this.Pan == other.Pan
                    && this.Tilt == other.Tilt
                    && this.Zoom == other.Zoom;
            }

            /// <summary>
            /// The hash code of the values.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                // Only pan, tilt and zoom feed the hash, so presets that differ only in flag or
                // names collide, which stays consistent with Equals. For example, Pan 1 and Tilt 1
                // give 1 ^ 256 = 257.
                return this.Pan ^ (this.Tilt << 8) ^ (this.Zoom << 16);
            }

            /// <summary>
            /// Makes a preset from the values of ea00..ea06 (ea04..ea06 in degrees, "" = unset).
            /// </summary>
            /// <param name="values">The seven values.</param>
            /// <returns>The preset.</returns>
            public static PTZCropInfo Parse(string[] values)
            {
                PTZCropInfo info = new PTZCropInfo();
                // Only exactly "1" marks the preset as used; any other text, including "", gives
                // false.
                info.IsApply = values[0] == "1";
                info.PresetName = values[1];
                info.PresetNameML = values[2];
                // values[3] (ea03) is skipped, but the array still needs at least seven entries.
                info.Pan = ParseDegree(values[4]);
                info.Tilt = ParseDegree(values[5]);
                info.Zoom = ParseDegree(values[6]);
                return info;
            }

            /// <summary>
            /// Converts a value in degrees to 1/100 degrees ("" = int.MinValue).
            /// </summary>
            /// <param name="value">The value in degrees.</param>
            /// <returns>The value in 1/100 degrees.</returns>
            protected static int ParseDegree(string value)
            {
                // Rounding rather than truncating keeps a product such as 0.29 * 100 =
                // 28.999999999999996 at 29 instead of 28.
                return string.IsNullOrEmpty(value) ? int.MinValue : (int)Math.Round(DoubleForVBAdminTools.Parse(value) * 100);
            }
        }

        /// <summary>
        /// The home position: pan, tilt and zoom only.
        /// </summary>
        public class HomeInfo : PTZCropInfo
        {
            /// <summary>
            /// Makes the home position from the values of db11..db13 (degrees, "" = unset).
            /// </summary>
            /// <param name="values">The three values.</param>
            /// <returns>The home position.</returns>
            public static new HomeInfo Parse(string[] values)
            {
                // The flag and names keep the blank values from the constructor. This Parse hides
                // the base one, so a call through the PTZCropInfo type expects seven values
                // instead of three.
                HomeInfo info = new HomeInfo();
                info.Pan = ParseDegree(values[0]);
                info.Tilt = ParseDegree(values[1]);
                info.Zoom = ParseDegree(values[2]);
                return info;
            }
        }

        /// <summary>
        /// The movable area of the camera. The limits are NaN until they are known.
        /// </summary>
        public class MovableAreaInfo
        {
            /// <summary>
            /// Which value a range check is for.
            /// </summary>
            public enum Mode
            {
                PAN,
                TILT,
                ZOOM,
            }

            /// <summary>
            /// The pan minimum.
            /// </summary>
            public double PanMin = double.NaN;

            /// <summary>
            /// The pan maximum.
            /// </summary>
            public double PanMax = double.NaN;

            /// <summary>
            /// The tilt minimum.
            /// </summary>
            public double TiltMin = double.NaN;

            /// <summary>
            /// The tilt maximum.
            /// </summary>
            public double TiltMax = double.NaN;

            /// <summary>
            /// The zoom minimum.
            /// </summary>
            public double ZoomMin = double.NaN;

            /// <summary>
            /// The zoom maximum.
            /// </summary>
            public double ZoomMax = double.NaN;

            /// <summary>
            /// The zoom maximum with the digital zoom.
            /// </summary>
            public double ZoomLimitMax = double.NaN;

            /// <summary>
            /// Whether the limits of pan, tilt and zoom are all known.
            /// </summary>
            public bool IsFill
            {
                get
                {
                    // ZoomLimitMax is not part of this check, so the area counts as filled without
                    // it.
                    return !double.IsNaN(this.PanMin) && !double.IsNaN(this.PanMax)
                        && !double.IsNaN(this.TiltMin) && !double.IsNaN(this.TiltMax)
                        && !double.IsNaN(this.ZoomMin) && !double.IsNaN(this.ZoomMax);
                }
            }

            /// <summary>
            /// Whether a value lies inside the movable area (limits included).
            /// </summary>
            /// <param name="value">The value, in the unit of the limits.</param>
            /// <param name="mode">Which limits to check against.</param>
            /// <returns>true when the value is inside.</returns>
            public bool IsRangeInside(double value, Mode mode)
            {
                // Any comparison with NaN is false, so every value is outside until the limits are
                // known.
                switch (mode)
                {
                    case Mode.PAN:
                        return this.PanMin <= value && value <= this.PanMax;
                    case Mode.TILT:
                        return this.TiltMin <= value && value <= this.TiltMax;
                    default:
                        // Any mode other than PAN or TILT is checked against the zoom limits;
                        // ZoomLimitMax is not used here.
                        return this.ZoomMin <= value && value <= this.ZoomMax;
                }
            }
        }

        /// <summary>
        /// The preset being edited: its index (presets, then the home position) and its values.
        /// </summary>
        public class CurrentPreset
        {
            /// <summary>
            /// The index; int.MinValue until one is chosen.
            /// </summary>
            public int index = int.MinValue;

            /// <summary>
            /// The values being edited.
            /// </summary>
            public PTZCropInfo info = new PTZCropInfo();
        }
    }
}
