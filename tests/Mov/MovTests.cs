using System;
using System.IO;
using System.Linq;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Data;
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
        /// An H.264 recording converted to a .mov reads back with its times, parameter sets, frames and key flags,
        /// and with its time in the tool's list of downloaded files (H264Util).
        /// </summary>
        [Fact]
        public void H264FramesReadBack()
        {
            byte[] sps = { 0x67, 0x42, 0xC0, 0x1E, 0x95 };
            byte[] pps = { 0x68, 0xCE, 0x3C, 0x80 };
            // The configuration embeds the same bytes as sps and pps, each after its two-byte
            // length (5 and 4); those are what GetSPSPPS must return.
            var codec = new H264DataExtractor.CodecInformation { Width = 640, Height = 360, Configuration = new byte[] { 1, 0x42, 0xC0, 0x1E, 0xFF, 0xE1, 0, 5, 0x67, 0x42, 0xC0, 0x1E, 0x95, 1, 0, 4, 0x68, 0xCE, 0x3C, 0x80 } };
            // Each frame is a 4-byte length of 3 and three bytes; the first of those differs for
            // frames 0 and 3, the ones flagged as key frames.
            byte[][] frames = Enumerable.Range(0, 5).Select(i => new byte[] { 0, 0, 0, 3, (byte)(i == 0 || i == 3 ? 0x65 : 0x41), (byte)i, 0x80 }).ToArray();
            // Uneven durations with a fractional last one: 100 + 100 + 100 + 250 + 33.3 = 583.3
            // ms.
            double[] durations = { 100, 100, 100, 250, 33.3 };

            string folder = Path.Combine(Path.GetTempPath(), "mov-" + Guid.NewGuid().ToString("N"));
            // The name's time of day, 14:00, is 540 minutes after Start's 05:00, the value passed
            // to AddImage; Load must still give Start.
            string path = Path.Combine(folder, "20261210140000-140000-M00_001.mov");
            try
            {
                Directory.CreateDirectory(folder);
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
                    // 5833000 ticks = 583.3 ms, the sum of the durations.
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
                    // Compared at 0.1 ms, so the stored timing only has to keep 33.3 to one
                    // decimal.
                    Assert.Equal(durations, read.Select(frame => Math.Round(frame.Duration, 1)));
                    Assert.Equal(640, read[0].CodecInformation.Width);
                    Assert.Equal(codec.Configuration, read[0].CodecInformation.Configuration);
                }

                var local = new LocalMovieData { Codec = BaseMovieData.CodecType.H264 };
                Assert.True(local.Load(folder, null));
                Assert.Equal(Start, local.ImageList.Single().Date);
            }
            finally
            {
                // Removes the folder with its file whether or not an assertion failed.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// JPEG recordings converted to a .mov read back as key frames with their durations and frame size.
        /// </summary>
        [Fact]
        public void JpegImagesReadBack()
        {
            // Camera JPEG: SOI, the 'VB' APP0 header, a start-of-frame (240 x 320), EOI.
            byte[][] images = Enumerable.Range(0, 3).Select(i => new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 6, 0x56, 0x42, (byte)i, 0, 0xFF, 0xC0, 0, 11, 8, 0, 240, 1, 64, 1, 1, 0x11, 0, 0xFF, 0xD9 }).ToArray();
            // The 1 ms last frame checks that a tiny duration survives; 500 + 1000 + 1 = 1501 ms
            // gives the end time.
            double[] durations = { 500, 1000, 1 };

            // GetTempFileName already creates the file, so CreateVideoFile has to accept an
            // existing path.
            string path = Path.GetTempFileName();
            try
            {
                var convertor = new MovConvertor();
                Assert.True(convertor.CreateVideoFile(path, MovConvertor.VideoType.JPEG));
                for (int i = 0; i < images.Length; ++i)
                {
                    // No codec information is passed, and the key flag is false, yet every frame
                    // must read back as a key frame.
                    Assert.True(convertor.AddImage(images[i], null, Start, 540, durations[i], false, "127.0.0.1:80"));
                }

                convertor.Close();

                using (var extractor = new H264DataExtractor())
                {
                    Assert.True(extractor.AnalyzeMoov(File.ReadAllBytes(path)));
                    Assert.Equal(Start, extractor.VideoStartTime);
                    Assert.Equal(Start.AddMilliseconds(1501), extractor.VideoEndTime);
                    H264DataExtractor.Frame[] read = null;
                    Assert.True(extractor.GetVideoFrame(ref read));
                    Assert.Equal(images, read.Select(frame => frame.Data));
                    Assert.All(read, frame => Assert.True(frame.IsKeyFrame));
                    // Compared exactly, unlike the rounded H.264 durations.
                    Assert.Equal(durations, read.Select(frame => frame.Duration));
                    // The start-of-frame gives height before width, so Width is 320 and Height
                    // 240.
                    Assert.Equal(new[] { 320, 240 }, new[] { read[0].CodecInformation.Width, read[0].CodecInformation.Height });
                    byte[] sps = null;
                    byte[] pps = null;
                    extractor.GetSPSPPS(ref sps, ref pps);
                    // JPEG has no parameter sets, so sps stays null.
                    Assert.Null(sps);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A .mov of another writer (ffmpeg: media data before the movie atom, three frames in one chunk,
        /// key frames 1 and 3) reads with its frames where they are.
        /// </summary>
        [Fact]
        public void OtherWritersLayoutReads()
        {
            byte[] file = Convert.FromBase64String(
                "AAAAFGZ0eXBxdCAgAAACAHF0ICAAAAAId2lkZQAAA6xtZGF0AAABvmWIhDfvvXTAZEO7/wWW2ZMIi2T8LQOTqbO0cGQgE4ZW" +
                "cP1srlzS9XXUL0dvG0syX6ljM7JsG7PJcRjGUF/Yz7DBv8cODOpHd4o4dYidsha+fQokKiNlY25BnnmwQCH30LgqD5hY5qwT" +
                "kOoelyOkXUk48Z5tfFpf8Pw6rptQcdYtxNoX1NL9yivBD96cRbsjAsrAN3urRk060+a4C85fHfm3UMa1fciS/wsiF/3JI8Qd" +
                "KTvbOVz8oEDjEMUIo614pA2FM8nkufcetys9gmRB3lz1JNYz6SUe/NT1PS9d1MRgKsEZ7LjFUnaq+FZsb5hRGdXZI7xksaZF" +
                "4jByJBNBX5Hdgrw7IFfLgb/vSslFEV32EC1gAfxiPj5PlHofgh32YTRkTYhUJJSXsNyad14e+AAZJJAe4WaajsbzR/PH3LnI" +
                "VG1yA/n2u05PjJeulJMjm7CtahD4VRYwehlF7NGcQbknmQrGntuiZ1ij4E/pTGWqovF46p1z72BiDtUmy2Lce6ngawKYKSDO" +
                "ba4RASmMr/zchjtHzF45bT9Ylakd8FGxOz7MmwAg1RySAN+8dPHxrzgAMfoQ7bvklTpaBoDBAAAAPEGaOxEfTxcU/xmX/eSG" +
                "KEp3qL2LSSPOKR1HuOy5WY/3sbDJv2ouRwIqjbVHE5XjwwnMY8zyx0vsH8lWKAAAAZ5liIIFf9+9VQ+rPrH/hFcVSwmmu2P9" +
                "ClweZtD4tDsN2zVk6nmzw9f8ekN7ItffntRJ/2pgWQn8WwMmWYetB/h3Mwjk3IPPkC+EcEcXb7wnq0kaTFEu3JgoyRVsqW3R" +
                "fUxV1WiNK8taqilK7WV4Somen6YVQBJqVCwix3w+hMspp1WLmH5+6D4hWxWBcqHgADF7eSTHPFZAt6EBV51EhcVjbLySMKrL" +
                "uWWL1pboMjB2tmswK25t+w+9oiP7ZxMNoIeeZU3Jh4rJUcwQw/hZXdrC2jpMIWEPh5m+P3zoXon5+UYt1sd9NO5AxxCEjcvv" +
                "gnvzO1pmkdnRhZ8YLHBxFXb1G7GvAYvbo+WB3q/348MkqpVs1FexjSrSfpeKdYWPJSf4bFpE4AihIeMsZMQRn4uus3r4f6qD" +
                "taDbQRcgZQFZAUkN/5O7WERnfjJc645aphajuciOw6jKHLMDHbVPypY9yOAhgd1HeuTQa6BWPpQl7mEywDabbHefEu4/nd1+" +
                "ig46dAA/eLmcQKbH7PkLCXiXYx2ATSemef3+GEHT+4EAAALubW9vdgAAAGxtdmhkAAAAAAAAAAAAAAAAAAAD6AAAAlgAAQAA" +
                "AQAAAAAAAAAAAAAAAAEAAAAAAAAAAAAAAAAAAAABAAAAAAAAAAAAAAAAAABAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
                "AAAAAgAAAnp0cmFrAAAAXHRraGQAAAADAAAAAAAAAAAAAAABAAAAAAAAAlgAAAAAAAAAAAAAAAAAAAAAAAEAAAAAAAAAAAAA" +
                "AAAAAAABAAAAAAAAAAAAAAAAAABAAAAAACAAAAAgAAAAAAAkZWR0cwAAABxlbHN0AAAAAAAAAAEAAAJYAAAAAAABAAAAAAHy" +
                "bWRpYQAAACBtZGhkAAAAAAAAAAAAAAAAAAAoAAAAGAB//wAAAAAALWhkbHIAAAAAbWhscnZpZGUAAAAAAAAAAAAAAAAMVmlk" +
                "ZW9IYW5kbGVyAAABnW1pbmYAAAAUdm1oZAAAAAEAAAAAAAAAAAAAACxoZGxyAAAAAGRobHJ1cmwgAAAAAAAAAAAAAAAAC0Rh" +
                "dGFIYW5kbGVyAAAAJGRpbmYAAAAcZHJlZgAAAAAAAAABAAAADHVybCAAAAABAAABMXN0YmwAAACpc3RzZAAAAAAAAAABAAAA" +
                "mWF2YzEAAAAAAAAAAQAAAABGRk1QAAACAAAAAgAAIAAgAEgAAABIAAAAAAAAAAEMTGF2YyBsaWJ4MjY0AAAAAAAAAAAAAAAA" +
                "AAAAAAAAAAAY//8AAAAzYXZjQwFkAAr/4QAWZ2QACqyyEtgIgAAAAwCAAAAFB4kTJAEABmjrw8siwP34+AAAAAAQcGFzcAAA" +
                "AAEAAAABAAAAGHN0dHMAAAAAAAAAAQAAAAMAAAgAAAAAGHN0c3MAAAAAAAAAAgAAAAEAAAADAAAAHHN0c2MAAAAAAAAAAQAA" +
                "AAEAAAADAAAAAQAAACBzdHN6AAAAAAAAAAAAAAADAAABwgAAAEAAAAGiAAAAFHN0Y28AAAAAAAAAAQAAACQ=");

            using (var extractor = new H264DataExtractor())
            {
                Assert.True(extractor.AnalyzeMoov(file));
                // QuickTime times count from 1904; the end here is that epoch plus three 200 ms
                // frames.
                Assert.Equal(new DateTime(1904, 1, 1).AddMilliseconds(600), extractor.VideoEndTime);
                H264DataExtractor.Frame[] read = null;
                Assert.True(extractor.GetVideoFrame(ref read));
                // The sizes differ per frame, so reading three frames from one chunk needs each
                // sample's own size.
                Assert.Equal(new[] { 450, 64, 418 }, read.Select(frame => frame.Data.Length));
                Assert.Equal(new[] { true, false, true }, read.Select(frame => frame.IsKeyFrame));
                Assert.Equal(new[] { 200.0, 200.0, 200.0 }, read.Select(frame => frame.Duration));

                // Each sample is its NAL units after their lengths, up to its end.
                foreach (H264DataExtractor.Frame frame in read)
                {
                    int position = 0;
                    while (position < frame.Data.Length)
                    {
                        // A big-endian 4-byte length, then that many bytes.
                        position += 4 + ((frame.Data[position] << 24) | (frame.Data[position + 1] << 16) | (frame.Data[position + 2] << 8) | frame.Data[position + 3]);
                    }

                    // Landing exactly on the end shows each frame was cut at its own sample size.
                    Assert.Equal(frame.Data.Length, position);
                }

                byte[] sps = null;
                byte[] pps = null;
                extractor.GetSPSPPS(ref sps, ref pps);
                Assert.Equal(0x67, sps[0]);
                Assert.Equal(0x68, pps[0]);
            }
        }
    }
}
