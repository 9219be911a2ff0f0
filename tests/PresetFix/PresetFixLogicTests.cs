using Selnevel.AdminTool.PresetFix;
using Xunit;

namespace Selnevel.Tests.PresetFix
{
    /// <summary>
    /// The rules of the preset values, the movable area and the tour value.
    /// </summary>
    public class PresetFixLogicTests
    {
        /// <summary>
        /// The movable area is known only when all six limits are; values outside any limit are refused.
        /// </summary>
        [Fact]
        public void MovableAreaRefusesValuesOutsideItsLimits()
        {
            var area = new PresetFixCommon.MovableAreaInfo { PanMin = -4500, PanMax = 4500, TiltMin = -2500, TiltMax = 2500, ZoomMin = 1000 };
            Assert.False(area.IsFill);
            Assert.False(area.IsRangeInside(5000, PresetFixCommon.MovableAreaInfo.Mode.ZOOM));
            area.ZoomMax = 9000;
            Assert.True(area.IsFill);

            Assert.True(area.IsRangeInside(-4500, PresetFixCommon.MovableAreaInfo.Mode.PAN));
            Assert.True(area.IsRangeInside(4500, PresetFixCommon.MovableAreaInfo.Mode.PAN));
            Assert.False(area.IsRangeInside(4501, PresetFixCommon.MovableAreaInfo.Mode.PAN));
            Assert.True(area.IsRangeInside(2500, PresetFixCommon.MovableAreaInfo.Mode.TILT));
            Assert.False(area.IsRangeInside(-2501, PresetFixCommon.MovableAreaInfo.Mode.TILT));
            Assert.True(area.IsRangeInside(9000, PresetFixCommon.MovableAreaInfo.Mode.ZOOM));
            Assert.False(area.IsRangeInside(999, PresetFixCommon.MovableAreaInfo.Mode.ZOOM));

            // A preset without a position is never inside.
            Assert.False(area.IsRangeInside(new PresetFixCommon.PTZCropInfo().Pan / 100.0, PresetFixCommon.MovableAreaInfo.Mode.PAN));
        }

        /// <summary>
        /// The preset values: degrees to 1/100 degrees, "" unset; equal values make equal presets,
        /// also between a preset and the home position.
        /// </summary>
        [Fact]
        public void PresetValuesParseAndCompareByValue()
        {
            var info = PresetFixCommon.PTZCropInfo.Parse(new[] { "1", "Gate", "", "0", "-12.5", "3.07", "45.00" });
            Assert.True(info.IsApply);
            Assert.Equal("Gate", info.PresetName);
            Assert.Equal(new[] { -1250, 307, 4500 }, new[] { info.Pan, info.Tilt, info.Zoom });

            var home = PresetFixCommon.HomeInfo.Parse(new[] { "", "0", "90" });
            Assert.Equal(int.MinValue, home.Pan);
            Assert.Equal(9000, home.Zoom);

            var edited = new PresetFixCommon.PTZCropInfo();
            edited.Copy(home);
            Assert.True(edited.Equals(home));
            edited.Zoom = 8000;
            Assert.False(edited.Equals(home));
            Assert.False(new PresetFixCommon.PTZCropInfo().Equals(info));
        }

        /// <summary>
        /// The tour value: pauses outside 1..120 s are rounded into it, a move speed is flagged and dropped.
        /// </summary>
        [Fact]
        public void TourValueRoundsPausesAndDropsSpeeds()
        {
            var tour = PresetFixTourInfo.Parse(new[] { "1", "1:0:10,3:5:0,2:0:200" });
            Assert.Equal(1, tour.PresetTour);
            Assert.Equal(3, tour.TourSchedule.Length);
            Assert.False(tour.TourSchedule[0].IsRound || tour.TourSchedule[0].DoChangeMoveSpeed);
            Assert.Equal(new[] { 1, 3, 2 }, new[] { tour.TourSchedule[0].PresetNumber, tour.TourSchedule[1].PresetNumber, tour.TourSchedule[2].PresetNumber });
            Assert.Equal(new[] { 10, 1, 120 }, new[] { tour.TourSchedule[0].PauseTime, tour.TourSchedule[1].PauseTime, tour.TourSchedule[2].PauseTime });
            Assert.True(tour.TourSchedule[1].IsRound && tour.TourSchedule[1].DoChangeMoveSpeed);
            Assert.Equal(0, tour.TourSchedule[1].MoveSpeed);
            Assert.True(tour.TourSchedule[2].IsRound);
            Assert.Null(PresetFixTourInfo.Parse(new[] { "0", "" }).TourSchedule);
        }
    }
}
