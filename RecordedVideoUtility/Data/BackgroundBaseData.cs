/*
 * Keyed store of loosely typed values under DataType names: SetData adds or replaces the object
 * for a key, and GetData reads it back, or returns null when the key was never set.
 */
using System;
using System.Collections.Generic;

namespace Selnevel.RecordedVideoUtility.Data
{
    internal class BackgroundBaseData
    {
        #region Public Enum                           

        public enum DataType
        {
            INDEXDATA,
            INDEXDATALIST,
            DESTINATIONFOLDERPATH,
            PROGRESSCONTROL,
            MOVIELISTCONTROL,
            SLIDERCONTROL,
            MOVIEGRID,
            DOWNLOADHOSTFOLDERPATH,
            FILTERSETTING,
            IS_SD,
            IS_LOCAL,
            IS_REALTIMEPLAY,
            SORTTYPE,
            SORTDIRECTION,
        }

	    #endregion

        #region Public Method(Accessor)

        public object GetData(DataType dataName)
        {
            object retValue = null;

            // A key set to null and a key never set both return null, so callers can't tell them
            // apart, and each caller must cast the result to the type stored under that key.
            if (dataDictionary.ContainsKey(dataName))
            { retValue = dataDictionary[dataName]; }

            return retValue;
        }

        public void SetData(DataType dataName, object data)
        {
            dataDictionary[dataName] = data;
        }

	    #endregion

        #region Protected MemberValable

        protected Dictionary<DataType, object> dataDictionary = new Dictionary<DataType, object>();

        #endregion
    }
}
