using System;
using System.Collections.Generic;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Reads the video track of a whole QuickTime (.mov) file: its start and end times, the H.264
    /// parameter sets (SPS, PPS) and its frames.
    /// </summary>
    public class H264DataExtractor : IDisposable
    {
        /// <summary>
        /// The highest frame rate (frames a second) of the camera's recordings in scanning mode.
        /// </summary>
        public static readonly double MaxScanningFramerate = 30.0;

        /// <summary>
        /// The origin of the QuickTime times (seconds since 1904-01-01).
        /// </summary>
        private static readonly DateTime BaseDate = new DateTime(1904, 1, 1, 0, 0, 0);

        /// <summary>
        /// The first sequence parameter set (without start code), or null.
        /// </summary>
        private byte[] sps;

        /// <summary>
        /// The first picture parameter set (without start code), or null.
        /// </summary>
        private byte[] pps;

        /// <summary>
        /// The frames of the video track, or null before a successful analysis.
        /// </summary>
        private Frame[] frames;

        /// <summary>
        /// Gets the time of the first frame (the media's modification time, UTC by convention).
        /// </summary>
        public DateTime VideoStartTime { get; private set; }

        /// <summary>
        /// Gets the time at which the last frame ends.
        /// </summary>
        public DateTime VideoEndTime { get; private set; }

        /// <summary>
        /// Gets the number of frames of the video track.
        /// </summary>
        public uint TotalVideoFrameCount { get; private set; }

        /// <summary>
        /// Parses a whole .mov file: the first video track's times, parameter sets and frames.
        /// </summary>
        /// <param name="data">The whole file.</param>
        /// <returns>true when a video track was read.</returns>
        public bool AnalyzeMoov(byte[] data)
        {
            this.Dispose();
            try
            {
                int[] moov = Child(data, 0, data.Length, "moov");
                if (moov == null)
                {
                    return false;
                }

                foreach (int[] trak in Children(data, moov[0], moov[1], "trak"))
                {
                    int[] mdia = Child(data, trak[0], trak[1], "mdia");
                    int[] hdlr = mdia == null ? null : Child(data, mdia[0], mdia[1], "hdlr");
                    if (hdlr != null && Type(data, hdlr[0] + 8) == "vide")
                    {
                        return this.ReadTrack(data, mdia);
                    }
                }
            }
            catch (Exception)
            {
                this.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Gets the parameter sets of the video track; both stay null when the track has none.
        /// </summary>
        /// <param name="sps">The sequence parameter set.</param>
        /// <param name="pps">The picture parameter set.</param>
        public void GetSPSPPS(ref byte[] sps, ref byte[] pps)
        {
            if (this.sps != null && this.pps != null)
            {
                sps = this.sps;
                pps = this.pps;
            }
        }

        /// <summary>
        /// Gets the frames of the video track, in a new array the caller may change.
        /// </summary>
        /// <param name="frames">The frames.</param>
        /// <returns>false when no file was analysed.</returns>
        public bool GetVideoFrame(ref Frame[] frames)
        {
            if (this.frames == null)
            {
                return false;
            }

            frames = new Frame[this.frames.Length];
            for (int i = 0; i < frames.Length; ++i)
            {
                Frame frame = this.frames[i];
                frames[i] = new Frame { Data = frame.Data, Duration = frame.Duration, IsKeyFrame = frame.IsKeyFrame, CodecInformation = frame.CodecInformation };
            }

            return true;
        }

        /// <summary>
        /// Releases the analysed data.
        /// </summary>
        public void Dispose()
        {
            this.sps = null;
            this.pps = null;
            this.frames = null;
            this.TotalVideoFrameCount = 0;
        }

        /// <summary>
        /// Reads the times, the sample description and the sample table of a video track.
        /// </summary>
        /// <param name="data">The whole file.</param>
        /// <param name="mdia">The content of the track's media atom.</param>
        /// <returns>true when the track was read.</returns>
        private bool ReadTrack(byte[] data, int[] mdia)
        {
            // Media header (version 0: 32-bit times).
            int[] mdhd = Child(data, mdia[0], mdia[1], "mdhd");
            int[] minf = Child(data, mdia[0], mdia[1], "minf");
            int[] stbl = minf == null ? null : Child(data, minf[0], minf[1], "stbl");
            if (mdhd == null || stbl == null)
            {
                return false;
            }

            uint modificationTime = ReadUInt32(data, mdhd[0] + 8);
            uint timeScale = ReadUInt32(data, mdhd[0] + 12);

            // Sample description: the frame size and the H.264 configuration (avcC).
            int[] stsd = Child(data, stbl[0], stbl[1], "stsd");
            int entry = stsd[0] + 8;
            var codecInformation = new CodecInformation { Width = ReadUInt16(data, entry + 32), Height = ReadUInt16(data, entry + 34) };
            int[] avcC = Child(data, entry + 86, entry + (int)ReadUInt32(data, entry), "avcC");
            if (avcC != null)
            {
                codecInformation.Configuration = Slice(data, avcC[0], avcC[1] - avcC[0]);
                int position = avcC[0] + 5;
                for (int set = 0; set < 2; ++set)
                {
                    int count = data[position++] & (set == 0 ? 0x1F : 0xFF);
                    for (int i = 0; i < count; ++i)
                    {
                        int length = ReadUInt16(data, position);
                        if (i == 0)
                        {
                            if (set == 0)
                            {
                                this.sps = Slice(data, position + 2, length);
                            }
                            else
                            {
                                this.pps = Slice(data, position + 2, length);
                            }
                        }

                        position += 2 + length;
                    }
                }
            }

            // Sample sizes, then their offsets from the chunk offsets and the sample-to-chunk runs.
            int[] stsz = Child(data, stbl[0], stbl[1], "stsz");
            uint uniformSize = ReadUInt32(data, stsz[0] + 4);
            int sampleCount = (int)ReadUInt32(data, stsz[0] + 8);
            int[] stco = Child(data, stbl[0], stbl[1], "stco");
            int chunkCount = (int)ReadUInt32(data, stco[0] + 4);
            int[] stsc = Child(data, stbl[0], stbl[1], "stsc");
            int runCount = (int)ReadUInt32(data, stsc[0] + 4);
            var frames = new Frame[sampleCount];
            int sample = 0;
            int run = 0;
            for (int chunk = 1; chunk <= chunkCount && sample < sampleCount; ++chunk)
            {
                while (run + 1 < runCount && ReadUInt32(data, stsc[0] + 8 + ((run + 1) * 12)) <= chunk)
                {
                    ++run;
                }

                long offset = ReadUInt32(data, stco[0] + 4 + (chunk * 4));
                uint samplesPerChunk = ReadUInt32(data, stsc[0] + 12 + (run * 12));
                for (uint i = 0; i < samplesPerChunk && sample < sampleCount; ++i)
                {
                    int size = (int)(uniformSize != 0 ? uniformSize : ReadUInt32(data, stsz[0] + 12 + (sample * 4)));
                    frames[sample++] = new Frame { Data = Slice(data, (int)offset, size), IsKeyFrame = true, CodecInformation = codecInformation };
                    offset += size;
                }
            }

            if (sample < sampleCount)
            {
                return false;
            }

            // Durations from the time-to-sample runs.
            int[] stts = Child(data, stbl[0], stbl[1], "stts");
            ulong totalDuration = 0;
            sample = 0;
            for (int i = 0; i < ReadUInt32(data, stts[0] + 4); ++i)
            {
                uint count = ReadUInt32(data, stts[0] + 8 + (i * 8));
                uint delta = ReadUInt32(data, stts[0] + 12 + (i * 8));
                for (uint j = 0; j < count && sample < sampleCount; ++j)
                {
                    frames[sample++].Duration = delta * 1000.0 / timeScale;
                    totalDuration += delta;
                }
            }

            // Key frames: every frame is one when the track has no sync-sample table.
            int[] stss = Child(data, stbl[0], stbl[1], "stss");
            if (stss != null)
            {
                foreach (Frame frame in frames)
                {
                    frame.IsKeyFrame = false;
                }

                for (int i = 0; i < ReadUInt32(data, stss[0] + 4); ++i)
                {
                    frames[ReadUInt32(data, stss[0] + 8 + (i * 4)) - 1].IsKeyFrame = true;
                }
            }

            this.frames = frames;
            this.TotalVideoFrameCount = (uint)sampleCount;
            this.VideoStartTime = BaseDate.AddSeconds(modificationTime);
            this.VideoEndTime = this.VideoStartTime.AddTicks((long)(totalDuration * 10000000.0 / timeScale));
            return true;
        }

        /// <summary>
        /// Finds the child atoms of one type in a range of atoms.
        /// </summary>
        /// <param name="data">The file.</param>
        /// <param name="start">The first atom.</param>
        /// <param name="end">The end of the range.</param>
        /// <param name="type">The atom type.</param>
        /// <returns>The start and end of each atom's content.</returns>
        private static List<int[]> Children(byte[] data, int start, int end, string type)
        {
            var children = new List<int[]>();
            int position = start;
            while (position + 8 <= end)
            {
                long size = ReadUInt32(data, position);
                if (size < 8 || position + size > end)
                {
                    break;
                }

                if (Type(data, position + 4) == type)
                {
                    children.Add(new[] { position + 8, (int)(position + size) });
                }

                position += (int)size;
            }

            return children;
        }

        /// <summary>
        /// Finds the first child atom of one type in a range of atoms.
        /// </summary>
        /// <param name="data">The file.</param>
        /// <param name="start">The first atom.</param>
        /// <param name="end">The end of the range.</param>
        /// <param name="type">The atom type.</param>
        /// <returns>The start and end of the atom's content, or null.</returns>
        private static int[] Child(byte[] data, int start, int end, string type)
        {
            List<int[]> children = Children(data, start, end, type);
            return children.Count == 0 ? null : children[0];
        }

        /// <summary>
        /// Reads a four-character code.
        /// </summary>
        private static string Type(byte[] data, int offset)
        {
            return new string(new[] { (char)data[offset], (char)data[offset + 1], (char)data[offset + 2], (char)data[offset + 3] });
        }

        /// <summary>
        /// Reads a big-endian 16-bit value.
        /// </summary>
        private static int ReadUInt16(byte[] data, int offset)
        {
            return (data[offset] << 8) | data[offset + 1];
        }

        /// <summary>
        /// Reads a big-endian 32-bit value.
        /// </summary>
        private static uint ReadUInt32(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }

        /// <summary>
        /// Copies a part of the file.
        /// </summary>
        private static byte[] Slice(byte[] data, int offset, int length)
        {
            var slice = new byte[length];
            Array.Copy(data, offset, slice, 0, length);
            return slice;
        }

        /// <summary>
        /// The coding of a video track: the frame size and, for H.264, the decoder configuration.
        /// </summary>
        public class CodecInformation
        {
            /// <summary>
            /// Gets or sets the frame width in pixels.
            /// </summary>
            public int Width { get; set; }

            /// <summary>
            /// Gets or sets the frame height in pixels.
            /// </summary>
            public int Height { get; set; }

            /// <summary>
            /// Gets or sets the AVC decoder configuration record (the content of the avcC atom), or null.
            /// </summary>
            public byte[] Configuration { get; set; }
        }

        /// <summary>
        /// One frame (sample) of the video track.
        /// </summary>
        public class Frame : IDisposable
        {
            /// <summary>
            /// Gets or sets the sample: NAL units, each after its 4-byte big-endian length.
            /// </summary>
            public byte[] Data { get; set; }

            /// <summary>
            /// Gets or sets the display duration in milliseconds.
            /// </summary>
            public double Duration { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the frame is a key (sync) frame.
            /// </summary>
            public bool IsKeyFrame { get; set; }

            /// <summary>
            /// Gets or sets the coding of the track the frame belongs to.
            /// </summary>
            public CodecInformation CodecInformation { get; set; }

            /// <summary>
            /// Releases the frame's data.
            /// </summary>
            public void Dispose()
            {
                this.Data = null;
            }
        }
    }
}
