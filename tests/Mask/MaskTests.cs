using System;
using System.Threading;
using Selnevel.AdminTool.Mask;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests.Mask
{
    /// <summary>
    /// The mask tool's jobs below its screen: masks loaded from the camera, masks saved, the pixel/degree converter.
    /// </summary>
    public class MaskTests
    {
        /// <summary>
        /// The converter with the image stabiliser on (1.2 x) at another camera position (known values; the load
        /// and save tests below run it both ways with the stabiliser off).
        /// </summary>
        [Fact]
        public void ConverterAppliesTheImageStabiliser()
        {
            var converter = new MaskParamConverter();
            converter.SetCamParam(1000, -500, 3000);
            // On1 is the 1.2 x stabiliser; the expected pixels hold only with it set, so a
            // converter that ignored SetIS would fail here.
            converter.SetIS((int)MaskInfo.ISMode.On1);
            converter.SetMaskParamDeg(800, -400, 300, 200);
            Assert.True(converter.ConvertDegToPixels());
            Assert.Equal(new[] { 404, 155, 115, 76 }, Pixels(converter));
        }

        /// <summary>
        /// A wide-angle maximum set after the constructor is the one whose in-view limit the pixels-to-degrees search uses.
        /// </summary>
        [Fact]
        public void ConverterUsesTheWideMaximumSetLater()
        {
            var converter = new MaskParamConverter();
            // Set before the camera position and the pixels; the search has to read the maximum
            // when it converts, not a value fixed in the constructor.
            converter.SetWideMax(12000);
            converter.SetCamParam(0, 0, 6040);
            converter.SetMaskParamPixels(0, 0, 100, 100);
            Assert.True(converter.ConvertPixelsToDeg());
            Assert.Equal(new[] { -2999, 918 }, new[] { converter.GetMaskPan(), converter.GetMaskTilt() });
        }

        /// <summary>
        /// A mask of no width at the right edge grows to one pixel that stays inside the picture.
        /// </summary>
        [Fact]
        public void MaskOfNoWidthAtTheRightEdgeStaysInThePicture()
        {
            // Left 960 with width 0 becomes 959 with width 1, so 959 + 1 = 960 is the right edge;
            // the height of 10 is untouched.
            Assert.Equal(new[] { 959, 0, 1, 10 }, new MaskInfo().GetRoundMaskSize(new[] { 960, 0, 0, 10 }));
        }

        /// <summary>
        /// The first converter of a program already has its in-view limit (its table is filled before the limit).
        /// </summary>
        [Fact]
        public void FirstConverterOfAProgramKeepsTheMaskInView()
        {
            // A new domain runs the converter's static setup afresh, so this converter is the
            // first of its program even after other tests made converters here.
            AppDomain domain = AppDomain.CreateDomain("mask", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback is static and returns its result as domain data; the int array is
                // copied across the domain boundary.
                domain.DoCallBack(ConvertWideViewCorner);
                Assert.Equal(new[] { -5959, 1212 }, (int[])domain.GetData("degrees"));
            }
            finally
            {
                // Unloaded in finally so a failed assertion does not leave the domain behind.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// The camera's mask items load into the masks the panorama shows: degrees to pixels at the camera position.
        /// </summary>
        [Fact]
        public void MasksLoadFromTheCameraItems()
        {
            using (var cam = new TestCamera())
            {
                var manager = Open(cam);
                string[] values = Get(manager, MaskSettingItems.MASK_ITEMS);
                manager.Close(true);

                MaskInfo first = LoadMask(values, 0);
                Assert.True(first.IsApply);
                Assert.Equal(new[] { 401, 31, 158, 158 }, new[] { first.Left, first.Top, first.Width, first.Height });
                Assert.Equal(new[] { 0, 0, 6040 }, new[] { first.Pan, first.Tilt, first.Zoom });
            }
        }

        /// <summary>
        /// A mask set in pixels is saved to the camera as degrees and read back as the same degrees.
        /// </summary>
        [Fact]
        public void MaskSetInPixelsIsSavedAndReadBackInDegrees()
        {
            // Only masks 0 and 3 are set; the null entries must save as empty masks, as in
            // NoMasksSetEveryMaskEmpty.
            var masks = new MaskInfo[MaskSettingItems.MASK_COUNT];
            masks[0] = new MaskInfo() { IsApply = true, Left = 400, Top = 200, Width = 160, Height = 160, Pan = 0, Tilt = 0, Zoom = 6040 };
            // Mask 3 is set but not applied, so its flag reads back as 0.
            masks[3] = new MaskInfo() { IsApply = false, Left = 100, Top = 50, Width = 200, Height = 100, Pan = 1000, Tilt = -500, Zoom = 3000 };
            string[] items;
            string[] values;
            // -1 means no mask is out of the picture; at 131 the result is the index of the mask
            // that is.
            Assert.Equal(-1, MaskSettingItems.GetSetValues(masks, MaskInfo.ColorType.Red, (int)MaskInfo.ISMode.Off, out items, out values));

            using (var cam = new TestCamera())
            {
                var manager = Open(cam);
                Wait(done => { manager.SetCompleted += (code, i, v) => done(code); manager.Set(items, values); });
                Wait(done => { manager.SaveCompleted += code => done(code); manager.Save(); });
                string[] color = Get(manager, new[] { MaskSettingItems.COLOR_ITEM });
                string[] saved = Get(manager, MaskSettingItems.MASK_ITEMS);
                manager.Close(true);

                Assert.Equal(((int)MaskInfo.ColorType.Red).ToString(), color[0]);
                // Degrees x 100 of mask 0: 400,200 at 160 x 160 with pan 0, tilt 0, zoom 6040
                // saves as -505,-570 at 1007 x 1007.
                Assert.Equal(new[] { -505, -570, 1007, 1007, 0, 0, 6040 }, SavedDegrees(saved, 0));
                // The first item holds the apply flags, one per mask: only mask 0 is on.
                Assert.Equal(new[] { "1", "0", "0", "0", "0", "0", "0", "0" }, saved[0].Split(','));
            }
        }

        /// <summary>
        /// A mask whose frame is not in the picture stops the save and names the mask.
        /// </summary>
        [Fact]
        public void MaskOutOfThePictureIsNotSaved()
        {
            var masks = new MaskInfo[MaskSettingItems.MASK_COUNT];
            masks[0] = new MaskInfo() { Left = 400, Top = 200, Width = 160, Height = 160, Pan = 0, Tilt = 0, Zoom = 6040 };
            // Left 900 + width 100 = 1000 passes the right edge of 960 (see the no-width test),
            // while mask 0 ends at 560, so 2 comes back.
            masks[2] = new MaskInfo() { Left = 900, Top = 0, Width = 100, Height = 10, Pan = 0, Tilt = 0, Zoom = 6040 };
            string[] items;
            string[] values;
            Assert.Equal(2, MaskSettingItems.GetSetValues(masks, MaskInfo.ColorType.Black, (int)MaskInfo.ISMode.Off, out items, out values));
        }

        /// <summary>
        /// No masks array (allowed for no mask) sets every mask empty.
        /// </summary>
        [Fact]
        public void NoMasksSetEveryMaskEmpty()
        {
            string[] items;
            string[] values;
            Assert.Equal(-1, MaskSettingItems.GetSetValues(null, MaskInfo.ColorType.Black, (int)MaskInfo.ISMode.Off, out items, out values));
            // values[1] carries one zero per mask.
            Assert.Equal("0,0,0,0,0,0,0,0", values[1]);
        }

        /// <summary>
        /// Turns one mask of the items' values into a MaskInfo as the panorama does (GetMaskInfosFromCameraReply).
        /// </summary>
        private static MaskInfo LoadMask(string[] values, int mask)
        {
            int[] degrees = SavedDegrees(values, mask);
            var converter = new MaskParamConverter();
            converter.SetCamParam(degrees[4], degrees[5], degrees[6]);
            converter.SetIS((int)MaskInfo.ISMode.Off);
            converter.SetMaskParamDeg(degrees[0], degrees[1], degrees[2], degrees[3]);
            converter.ConvertDegToPixels();
            // The first item holds the apply flags, one per mask, as "1" or "0".
            var info = new MaskInfo() { IsApply = values[0].Split(',')[mask] == "1", Pan = degrees[4], Tilt = degrees[5], Zoom = degrees[6] };
            // Rounded and kept in the picture as the panorama does before the pixels are shown.
            int[] pixels = info.GetRoundMaskSize(Pixels(converter));
            info.Left = pixels[0];
            info.Top = pixels[1];
            info.Width = pixels[2];
            info.Height = pixels[3];
            return info;
        }

        /// <summary>
        /// The degrees (x 100) of one mask in the values of ma12-ma15 and ma17-ma19.
        /// </summary>
        private static int[] SavedDegrees(string[] values, int mask)
        {
            // The first item is the flags, so the degrees start at item 1; indexes 4 to 6 of the
            // result are pan, tilt and zoom.
            var degrees = new int[values.Length - 1];
            for (int item = 1; item < values.Length; item++)
            {
                // Rounded, not cast: a parsed value times 100 can land just below a whole number,
                // and a cast would lose one.
                degrees[item - 1] = (int)Math.Round(DoubleForVBAdminTools.Parse(values[item].Split(',')[mask]) * 100);
            }
            return degrees;
        }

        /// <summary>
        /// Converts a mask in the left top corner of a very wide view, with the first converter of the domain.
        /// </summary>
        private static void ConvertWideViewCorner()
        {
            var converter = new MaskParamConverter();
            converter.SetCamParam(0, 0, 20000);
            converter.SetMaskParamPixels(0, 0, 100, 100);
            converter.ConvertPixelsToDeg();
            AppDomain.CurrentDomain.SetData("degrees", new[] { converter.GetMaskPan(), converter.GetMaskTilt() });
        }

        private static int[] Pixels(MaskParamConverter converter)
        {
            return new[] { converter.GetMaskX(), converter.GetMaskY(), converter.GetMaskWidth(), converter.GetMaskHeight() };
        }

        /// <summary>
        /// Opens the camera's admin settings as the administrator.
        /// </summary>
        private static AdminSetManager Open(TestCamera cam)
        {
            var manager = new AdminSetManager(new ConnectionData() { HostName = cam.HostName, UserName = "root", Password = "camera" });
            Wait(done => { manager.OpenCompleted += code => done(code); manager.Open(); });
            return manager;
        }

        /// <summary>
        /// Gets items and returns their values.
        /// </summary>
        private static string[] Get(AdminSetManager manager, string[] items)
        {
            string[] values = null;
            // Kept so it can be removed: Get runs more than once on one manager, and an old
            // handler would later set a disposed event and overwrite values.
            AdminSetManager.AdminGetSetCompletedDelegate handler = null;
            Wait(done =>
            {
                handler = (code, i, v) => { values = v; done(code); };
                manager.GetCompleted += handler;
                manager.Get(items);
            });
            manager.GetCompleted -= handler;
            return values;
        }

        /// <summary>
        /// Starts a request and waits until its completion reports OK.
        /// </summary>
        private static void Wait(Action<Action<AdminSetManager.Code>> start)
        {
            // A timeout fails at WaitOne before this value is looked at.
            var result = AdminSetManager.Code.OK;
            using (var completed = new ManualResetEvent(false))
            {
                // start must subscribe before it starts the request, so the completion cannot fire
                // before the handler exists.
                start(code => { result = code; completed.Set(); });
                Assert.True(completed.WaitOne(10000));
            }
            Assert.Equal(AdminSetManager.Code.OK, result);
        }
    }
}
