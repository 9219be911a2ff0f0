using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// The camera information last received (info.cgi): each key with its value.
    /// </summary>
    public class CameraInformation
    {
        /// <summary>
        /// The values by key.
        /// </summary>
        private readonly Dictionary<string, string> values;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraInformation"/> class from an answer of info.cgi,
        /// taking the keys the answer doesn't hold from the earlier information.
        /// </summary>
        /// <param name="answer">Lines "key:=value" (changed) or "key==value" (unchanged).</param>
        /// <param name="earlier">The earlier information, or null.</param>
        internal CameraInformation(string answer, CameraInformation earlier)
        {
            this.values = earlier != null ? new Dictionary<string, string>(earlier.values) : new Dictionary<string, string>();
            foreach (string line in answer.Split('\n'))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                {
                    this.values[line.Substring(0, i).TrimEnd(':')] = line.Substring(i + 1).TrimStart('=');
                }
            }
        }

        /// <summary>
        /// How a value was reported (the tools read none).
        /// </summary>
        public enum CameraOperator
        {
            /// <summary>Not told.</summary>
            None,
        }

        /// <summary>
        /// Which information is asked for.
        /// </summary>
        public enum CameraInformationType
        {
            /// <summary>All the camera information, read once.</summary>
            CameraInformations,

            /// <summary>The information that the admin tools follow while they control the camera.</summary>
            AdminControl,
        }

        /// <summary>
        /// Gets the values of keys, each converted to its type.
        /// </summary>
        /// <param name="keys">The keys, e.g. "c.1.pan".</param>
        /// <param name="types">The type of each value (int, double, string, ...).</param>
        /// <param name="cameraOperators">The operator of each key (None).</param>
        /// <returns>One value a key: null where the camera didn't report it or it doesn't convert.</returns>
        public object[] GetLastCameraInformationArray(string[] keys, Type[] types, out CameraOperator[] cameraOperators)
        {
            object[] result = new object[keys.Length];
            cameraOperators = new CameraOperator[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                string value;
                if (this.values.TryGetValue(keys[i], out value))
                {
                    try
                    {
                        result[i] = Convert.ChangeType(value, types[i], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        // a value that doesn't convert stays null
                    }
                }
            }

            return result;
        }
    }
}
