using System;
using System.IO;
using System.Threading;
using Selnevel.AdminTool.PresetFix;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests.PresetFix
{
    /// <summary>
    /// The presets and the tour read from and written to the camera stand-in, in the requests PresetFix sends.
    /// </summary>
    public class PresetFixCameraTests
    {
        /// <summary>
        /// The items of one preset (MainPage.PRESET_INFO_PARAM).
        /// </summary>
        private const string PRESET_INFO_PARAM = "ea00-{0},ea01-{0},ea02-{0},ea03-{0},ea04-{0},ea05-{0},ea06-{0}";

        /// <summary>
        /// The presets of the camera are read item by item into PTZCropInfo values, the home position into HomeInfo.
        /// </summary>
        [Fact]
        public void PresetsAreReadFromTheCameraItems()
        {
            using (var camera = new TestCamera())
            {
                File.AppendAllText(Path.Combine(camera.StateFolder, "settings.txt"), "ea00-2=1\nea01-2=Gate\nea04-2=-12.50\nea05-2=3.00\nea06-2=40.00\n");
                var admin = Open(camera);

                var presetList = new PresetFixCommon.PTZCropInfo[int.Parse(Request(admin, "ra04", null)[0])];
                for (int i = 0; i < presetList.Length; i++)
                {
                    presetList[i] = PresetFixCommon.PTZCropInfo.Parse(Request(admin, string.Format(PRESET_INFO_PARAM, i), null));
                }

                var home = PresetFixCommon.HomeInfo.Parse(Request(admin, "db11-0,db12-0,db13-0", null));
                admin.Close(true);

                Assert.Equal(20, presetList.Length);
                Assert.True(presetList[2].IsApply);
                Assert.Equal("Gate", presetList[2].PresetName);
                Assert.Equal(new[] { -1250, 300, 4000 }, new[] { presetList[2].Pan, presetList[2].Tilt, presetList[2].Zoom });
                Assert.True(presetList[0].Equals(new PresetFixCommon.PTZCropInfo()));
                Assert.Equal(new[] { 0, 0, 8000 }, new[] { home.Pan, home.Tilt, home.Zoom });
            }
        }

        /// <summary>
        /// A preset set and saved as MainPage.SavePresetSetting writes it reads back equal in a new session.
        /// </summary>
        [Fact]
        public void PresetIsRegisteredAndReadBack()
        {
            using (var camera = new TestCamera())
            {
                var info = new PresetFixCommon.PTZCropInfo { IsApply = true, PresetName = "Door, west", Pan = -1234, Tilt = 300, Zoom = 4000 };
                string[] values =
                {
                    info.IsApply ? "1" : "0",
                    info.PresetName,
                    info.PresetNameML,
                    "0",
                    DoubleForVBAdminTools.ConvertString(info.Pan / 100.0, true),
                    DoubleForVBAdminTools.ConvertString(info.Tilt / 100.0, true),
                    DoubleForVBAdminTools.ConvertString(info.Zoom / 100.0, true)
                };

                var admin = Open(camera);
                Assert.True(info.Equals(PresetFixCommon.PTZCropInfo.Parse(Request(admin, string.Format(PRESET_INFO_PARAM, 5), values))));
                Save(admin);
                admin.Close(true);

                admin = Open(camera);
                Assert.True(info.Equals(PresetFixCommon.PTZCropInfo.Parse(Request(admin, string.Format(PRESET_INFO_PARAM, 5), null))));
                admin.Close(true);
            }
        }

        /// <summary>
        /// The tour written as ec10 and ec11 (MainPage.SavePresetTourSetting) reads back as the same members.
        /// </summary>
        [Fact]
        public void TourIsWrittenAndParsedBack()
        {
            using (var camera = new TestCamera())
            {
                var admin = Open(camera);
                Request(admin, "ec10,ec11", new[] { "2", "1:0:10,20:0:120,3:0:1" });
                Save(admin);
                admin.Close(true);

                admin = Open(camera);
                var tour = PresetFixTourInfo.Parse(Request(admin, "ec10,ec11", null));
                admin.Close(true);

                Assert.Equal(2, tour.PresetTour);
                Assert.Equal(new[] { 1, 20, 3 }, Array.ConvertAll(tour.TourSchedule, member => member.PresetNumber));
                Assert.Equal(new[] { 10, 120, 1 }, Array.ConvertAll(tour.TourSchedule, member => member.PauseTime));
                Assert.DoesNotContain(tour.TourSchedule, member => member.IsRound || member.DoChangeMoveSpeed);
            }
        }

        /// <summary>
        /// Opens an admin session on the camera as the administrator.
        /// </summary>
        private static AdminSetManager Open(TestCamera camera)
        {
            var admin = new AdminSetManager(new ConnectionData { HostName = camera.HostName, UserName = "root", Password = "camera" });
            var code = (AdminSetManager.Code)(-1);
            var done = new ManualResetEventSlim();
            admin.OpenCompleted += result => { code = result; done.Set(); };
            admin.Open();
            Assert.True(done.Wait(10000));
            Assert.Equal(AdminSetManager.Code.Normal, code);
            return admin;
        }

        /// <summary>
        /// Gets (values null) or sets items; returns the values of the answer.
        /// </summary>
        private static string[] Request(AdminSetManager admin, string items, string[] values)
        {
            var code = (AdminSetManager.Code)(-1);
            string[] answer = null;
            var done = new ManualResetEventSlim();
            AdminSetManager.AdminGetSetCompletedDelegate completed = (result, answerItems, answerValues) =>
            {
                code = result;
                answer = string.Join(",", answerItems) == items ? answerValues : null;
                done.Set();
            };
            admin.GetCompleted += completed;
            admin.SetCompleted += completed;
            if (values == null)
            {
                admin.Get(items.Split(','));
            }
            else
            {
                admin.Set(items.Split(','), values);
            }

            Assert.True(done.Wait(10000));
            admin.GetCompleted -= completed;
            admin.SetCompleted -= completed;
            Assert.Equal(AdminSetManager.Code.Normal, code);
            return answer;
        }

        /// <summary>
        /// Saves the items set in the session.
        /// </summary>
        private static void Save(AdminSetManager admin)
        {
            var code = (AdminSetManager.Code)(-1);
            var done = new ManualResetEventSlim();
            admin.SaveCompleted += result => { code = result; done.Set(); };
            admin.Save();
            Assert.True(done.Wait(10000));
            Assert.Equal(AdminSetManager.Code.Normal, code);
        }
    }
}
