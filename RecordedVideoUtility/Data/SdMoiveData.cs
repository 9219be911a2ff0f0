/*
 * Card-side movie data that adds nothing to BaseMovieData beyond an empty constructor and an empty
 * finalizer.
 */
namespace Selnevel.RecordedVideoUtility.Data
{
    internal class SdMoiveData : BaseMovieData
    {
        #region Constructor

        public SdMoiveData()
            : base() { }

        #endregion

        #region Method

        ~SdMoiveData() { }
        #endregion
    }
}
