using Selnevel.AdminTool.PresetFix;
using Xunit;

namespace Selnevel.Tests.PresetFix
{
    /// <summary>
    /// The rules of the preset values and the movable area.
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
        }

        /// <summary>
        /// A preset copied from the home position equals it; edited, it no longer does (the unsaved-change check).
        /// </summary>
        [Fact]
        public void CopiedPresetComparesByValue()
        {
            var home = PresetFixCommon.HomeInfo.Parse(new[] { "", "0", "90" });
            var edited = new PresetFixCommon.PTZCropInfo();
            edited.Copy(home);
            Assert.True(edited.Equals(home));
            edited.Zoom = 8000;
            Assert.False(edited.Equals(home));
        }
    }
}
