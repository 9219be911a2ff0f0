using System;
using System.IO;
using System.Linq;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests.Mov
{
    /// <summary>
    /// The .mov files: written by MovConvertor, read back by H264DataExtractor.
    /// </summary>
    public class MovTests
    {
        /// <summary>
        /// The recording time of the first frame (UTC).
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 12, 10, 5, 0, 0);

        /// <summary>
        /// An H.264 recording converted to a .mov reads back with its times, parameter sets, frames and key flags.
        /// </summary>
        [Fact]
        public void H264FramesReadBack()
        {
            byte[] sps = { 0x67, 0x42, 0xC0, 0x1E, 0x95 };
            byte[] pps = { 0x68, 0xCE, 0x3C, 0x80 };
            var codec = new H264DataExtractor.CodecInformation { Width = 640, Height = 360, Configuration = new byte[] { 1, 0x42, 0xC0, 0x1E, 0xFF, 0xE1, 0, 5, 0x67, 0x42, 0xC0, 0x1E, 0x95, 1, 0, 4, 0x68, 0xCE, 0x3C, 0x80 } };
            byte[][] frames = Enumerable.Range(0, 5).Select(i => new byte[] { 0, 0, 0, 3, (byte)(i == 0 || i == 3 ? 0x65 : 0x41), (byte)i, 0x80 }).ToArray();
            double[] durations = { 100, 100, 100, 250, 33.3 };

            string path = Path.GetTempFileName();
            try
            {
                var convertor = new MovConvertor();
                Assert.True(convertor.CreateVideoFile(path, MovConvertor.VideoType.H264));
                for (int i = 0; i < frames.Length; ++i)
                {
                    Assert.True(convertor.AddImage(frames[i], codec, Start, 540, durations[i], i == 0 || i == 3, "127.0.0.1:80"));
                }

                convertor.Close();

                using (var extractor = new H264DataExtractor())
                {
                    Assert.True(extractor.AnalyzeMoov(File.ReadAllBytes(path)));
                    Assert.Equal(Start, extractor.VideoStartTime);
                    Assert.Equal(Start.AddTicks(5833000), extractor.VideoEndTime);
                    Assert.Equal(5u, extractor.TotalVideoFrameCount);
                    byte[] readSps = null;
                    byte[] readPps = null;
                    extractor.GetSPSPPS(ref readSps, ref readPps);
                    Assert.Equal(sps, readSps);
                    Assert.Equal(pps, readPps);

                    H264DataExtractor.Frame[] read = null;
                    Assert.True(extractor.GetVideoFrame(ref read));
                    Assert.Equal(frames, read.Select(frame => frame.Data));
                    Assert.Equal(new[] { true, false, false, true, false }, read.Select(frame => frame.IsKeyFrame));
                    Assert.Equal(durations, read.Select(frame => Math.Round(frame.Duration, 1)));
                    Assert.Equal(640, read[0].CodecInformation.Width);
                    Assert.Equal(codec.Configuration, read[0].CodecInformation.Configuration);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
