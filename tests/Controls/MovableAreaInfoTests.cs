using Selnevel.Common.Control;
using Xunit;

namespace Selnevel.Tests.Controls
{
    /// <summary>
    /// The panorama's area: the movable area widened by the widest 16:9 view, as the mask panorama draws and drags in it.
    /// </summary>
    public class MovableAreaInfoTests
    {
        /// <summary>
        /// Known limits give the visible area the mask's camera angle rectangles fit in; partly known limits give none.
        /// </summary>
        [Fact]
        public void VisibleAreaWidensTheLimitsByHalfTheWidestView()
        {
            MovableAreaInfo info = new MovableAreaInfo();
            info.PanMin = -17000;
            info.PanMax = 17000;
            info.TiltMin = -9000;
            info.TiltMax = 1000;
            info.ZoomMin = 300;
            Assert.False(info.IsFill);
            // While any limit is unknown, VisibleArea has no area, and Left shows int.MinValue.
            Assert.Equal(int.MinValue, info.VisibleArea.Left);

            info.ZoomMax = 6040;
            Assert.True(info.IsFill);
            VisibleAreaInfo area = info.VisibleArea;
            // The pan limits widen by half of ZoomMax: 6040 / 2 = 3020, and 17000 + 3020 = 20020.
            Assert.Equal(-20020, area.Left);
            Assert.Equal(20020, area.Right);
            // Tilt widens by that half-width at 16:9: 3020 * 9 / 16 = 1698.75, which comes out as
            // 1699.
            Assert.Equal(1000 + 1699, area.Top);
            Assert.Equal(-9000 - 1699, area.Bottom);
        }
    }
}
