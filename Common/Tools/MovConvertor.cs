using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Writes a QuickTime (.mov) file of one video track from JPEG images or H.264 frames.
    /// The movie atom stands before the media data, as in the camera's recordings: the samples are
    /// gathered in a data file beside the movie and joined to it on Close.
    /// </summary>
    public class MovConvertor
    {
        /// <summary>
        /// The largest file written, so that 32-bit offsets and sizes of every player hold (2 GiB).
        /// </summary>
        private const long MaxFileSize = int.MaxValue;

        /// <summary>
        /// The bytes of the movie atom besides the sample tables.
        /// </summary>
        private const long MovieHeaderSize = 4096;

        /// <summary>
        /// The most bytes the sample tables take a sample (size, offset, duration and key-frame entries).
        /// </summary>
        private const long SampleEntrySize = 20;

        /// <summary>
        /// The time scale of the movie (units a second).
        /// </summary>
        private const uint MovieTimeScale = 1000;

        /// <summary>
        /// The time scale of the video media (units a second).
        /// </summary>
        private const uint MediaTimeScale = 90000;

        /// <summary>
        /// The origin of the QuickTime times (seconds since 1904-01-01).
        /// </summary>
        private static readonly DateTime BaseDate = new DateTime(1904, 1, 1, 0, 0, 0);

        /// <summary>
        /// The sizes of the samples.
        /// </summary>
        private readonly List<uint> sampleSizes = new List<uint>();

        /// <summary>
        /// The durations of the samples in media units.
        /// </summary>
        private readonly List<uint> sampleDurations = new List<uint>();

        /// <summary>
        /// The numbers (from 1) of the key frames.
        /// </summary>
        private readonly List<uint> keyFrames = new List<uint>();

        /// <summary>
        /// The path of the movie.
        /// </summary>
        private string filePath;

        /// <summary>
        /// The data file that gathers the samples until Close.
        /// </summary>
        private FileStream dataStream;

        /// <summary>
        /// The kind of images.
        /// </summary>
        private VideoType videoType;

        /// <summary>
        /// The sum of the sample durations in milliseconds.
        /// </summary>
        private double totalMilliseconds;

        /// <summary>
        /// The sum of the sample durations in media units.
        /// </summary>
        private ulong totalDuration;

        /// <summary>
        /// The time of the first image (UTC).
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// The time-zone offset of the first image in minutes (local = UTC + offset).
        /// </summary>
        private double timeZoneOffset;

        /// <summary>
        /// The camera that recorded the images.
        /// </summary>
        private string hostName;

        /// <summary>
        /// The coding of the images: frame size and H.264 configuration.
        /// </summary>
        private H264DataExtractor.CodecInformation codecInformation;

        /// <summary>
        /// The kinds of images a movie holds.
        /// </summary>
        public enum VideoType
        {
            /// <summary>JPEG images (Photo-JPEG).</summary>
            JPEG,

            /// <summary>H.264 frames (length-prefixed NAL units).</summary>
            H264,
        }

        /// <summary>
        /// Gets the size of the movie written so far, in bytes.
        /// </summary>
        public long FileSize
        {
            get
            {
                return (this.dataStream == null ? 0 : this.dataStream.Length) + MovieHeaderSize + (this.sampleSizes.Count * SampleEntrySize);
            }
        }

        /// <summary>
        /// Starts a movie.
        /// </summary>
        /// <param name="path">The movie's path (overwritten).</param>
        /// <param name="videoType">The kind of images.</param>
        /// <returns>true when the movie was started.</returns>
        public bool CreateVideoFile(string path, VideoType videoType)
        {
            this.Close();
            this.filePath = path;
            this.videoType = videoType;
            this.sampleSizes.Clear();
            this.sampleDurations.Clear();
            this.keyFrames.Clear();
            this.totalMilliseconds = 0;
            this.totalDuration = 0;
            this.codecInformation = null;
            this.dataStream = new FileStream(path + ".mdat", FileMode.Create, FileAccess.ReadWrite);
            return true;
        }

        /// <summary>
        /// Gets how many bytes an image may have to be added without passing the size limit.
        /// </summary>
        /// <returns>The bytes.</returns>
        public long GetAddMaxSize()
        {
            return MaxFileSize - this.FileSize - SampleEntrySize;
        }

        /// <summary>
        /// Adds an image at the end of the movie.
        /// </summary>
        /// <param name="data">A JPEG image, or an H.264 sample (NAL units after 4-byte lengths).</param>
        /// <param name="codecInformation">The H.264 coding of the frame (null for JPEG).</param>
        /// <param name="time">The time of the image (UTC); the first one is the movie's time.</param>
        /// <param name="timeZoneOffset">The camera's time-zone offset in minutes.</param>
        /// <param name="duration">The display duration in milliseconds.</param>
        /// <param name="isKeyFrame">Whether an H.264 frame is a key frame (every JPEG image is one).</param>
        /// <param name="hostName">The camera's host name.</param>
        /// <returns>true when the image was added.</returns>
        public bool AddImage(byte[] data, H264DataExtractor.CodecInformation codecInformation, DateTime time, double timeZoneOffset, double duration, bool isKeyFrame, string hostName)
        {
            if (this.dataStream == null || data == null || data.Length == 0)
            {
                return false;
            }

            if (this.sampleSizes.Count == 0)
            {
                this.startTime = time;
                this.timeZoneOffset = timeZoneOffset;
                this.hostName = hostName;
                this.codecInformation = this.videoType == VideoType.JPEG ? ReadJpegSize(data) : codecInformation;
                if (this.codecInformation == null)
                {
                    return false;
                }
            }

            this.dataStream.Write(data, 0, data.Length);
            this.sampleSizes.Add((uint)data.Length);
            this.totalMilliseconds += duration;
            ulong end = (ulong)Math.Round(this.totalMilliseconds * MediaTimeScale / 1000.0);
            this.sampleDurations.Add((uint)(end - this.totalDuration));
            this.totalDuration = end;
            if (this.videoType == VideoType.H264 && isKeyFrame)
            {
                this.keyFrames.Add((uint)this.sampleSizes.Count);
            }

            return true;
        }

        /// <summary>
        /// Ends the movie: writes the movie atom, then the media data.
        /// </summary>
        public void Close()
        {
            if (this.dataStream == null)
            {
                return;
            }

            try
            {
                long headerSize = 20 + this.BuildMovie(0).Length;
                using (var file = new FileStream(this.filePath, FileMode.Create, FileAccess.Write))
                {
                    Write(file, Atom("ftyp", Text("qt  "), UInt32(0x20050300), Text("qt  ")));
                    Write(file, this.BuildMovie(headerSize + 8));
                    Write(file, UInt32((uint)(8 + this.dataStream.Length)), Text("mdat"));
                    this.dataStream.Position = 0;
                    this.dataStream.CopyTo(file);
                }
            }
            finally
            {
                this.dataStream.Dispose();
                this.dataStream = null;
                File.Delete(this.filePath + ".mdat");
            }
        }

        /// <summary>
        /// Reads the frame size of a JPEG image from its start-of-frame marker.
        /// </summary>
        /// <param name="data">The image.</param>
        /// <returns>The coding, or null when the image has no frame marker.</returns>
        private static H264DataExtractor.CodecInformation ReadJpegSize(byte[] data)
        {
            int position = 2;
            while (position + 9 < data.Length && data[position] == 0xFF)
            {
                byte marker = data[position + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    return new H264DataExtractor.CodecInformation { Height = (data[position + 5] << 8) | data[position + 6], Width = (data[position + 7] << 8) | data[position + 8] };
                }

                position += 2 + ((data[position + 2] << 8) | data[position + 3]);
            }

            return null;
        }

        /// <summary>
        /// Builds the movie atom.
        /// </summary>
        /// <param name="dataOffset">The file offset of the first sample.</param>
        /// <returns>The atom.</returns>
        private byte[] BuildMovie(long dataOffset)
        {
            uint time = (uint)(this.startTime - BaseDate).TotalSeconds;
            uint movieDuration = (uint)(((this.totalDuration * MovieTimeScale) + MediaTimeScale - 1) / MediaTimeScale);
            byte[] matrix = Concat(UInt32(0x00010000), UInt32(0), UInt32(0), UInt32(0), UInt32(0x00010000), UInt32(0), UInt32(0), UInt32(0), UInt32(0x40000000));
            bool jpeg = this.videoType == VideoType.JPEG;
            H264DataExtractor.CodecInformation codec = this.codecInformation ?? new H264DataExtractor.CodecInformation();

            // Sample description: one entry (Photo-JPEG, or avc1 with its avcC configuration).
            string compressor = jpeg ? "Photo - JPEG" : "H.264";
            byte[] compressorName = new byte[32];
            compressorName[0] = (byte)compressor.Length;
            Encoding.ASCII.GetBytes(compressor, 0, compressor.Length, compressorName, 1);
            byte[] entry = Atom(
                jpeg ? "jpeg" : "avc1",
                new byte[6],
                UInt16(1),
                UInt32(0),
                Text("appl"),
                UInt32(0),
                UInt32(0x200),
                UInt16(codec.Width),
                UInt16(codec.Height),
                UInt32(0x00480000),
                UInt32(0x00480000),
                UInt32(0),
                UInt16(1),
                compressorName,
                UInt16(24),
                UInt16(0xFFFF),
                jpeg || codec.Configuration == null ? new byte[0] : Atom("avcC", codec.Configuration));

            // Time-to-sample runs.
            var timeRuns = new List<byte[]>();
            for (int i = 0; i < this.sampleDurations.Count;)
            {
                int count = 1;
                while (i + count < this.sampleDurations.Count && this.sampleDurations[i + count] == this.sampleDurations[i])
                {
                    ++count;
                }

                timeRuns.Add(Concat(UInt32((uint)count), UInt32(this.sampleDurations[i])));
                i += count;
            }

            // One sample a chunk: the chunk offsets are the sample offsets.
            var offsets = new List<byte[]>();
            long offset = dataOffset;
            foreach (uint size in this.sampleSizes)
            {
                offsets.Add(UInt32((uint)offset));
                offset += size;
            }

            byte[] sampleTable = Atom(
                "stbl",
                Atom("stsd", UInt32(0), UInt32(1), entry),
                Atom("stts", UInt32(0), UInt32((uint)timeRuns.Count), Concat(timeRuns.ToArray())),
                jpeg ? new byte[0] : Atom("stss", UInt32(0), UInt32((uint)this.keyFrames.Count), Concat(this.keyFrames.Select(UInt32).ToArray())),
                Atom("stsc", UInt32(0), UInt32(1), UInt32(1), UInt32(1), UInt32(1)),
                Atom("stsz", UInt32(0), UInt32(0), UInt32((uint)this.sampleSizes.Count), Concat(this.sampleSizes.Select(UInt32).ToArray())),
                Atom("stco", UInt32(0), UInt32((uint)offsets.Count), Concat(offsets.ToArray())));

            // User data: the local recording time with its zone, and the camera.
            DateTime local = this.startTime.AddMinutes(this.timeZoneOffset);
            TimeSpan zone = TimeSpan.FromMinutes(Math.Abs(this.timeZoneOffset));
            string day = local.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + (this.timeZoneOffset < 0 ? "-" : "+") + zone.ToString("hh\\:mm", CultureInfo.InvariantCulture);

            return Atom(
                "moov",
                Atom("mvhd", UInt32(0), UInt32(time), UInt32(time), UInt32(MovieTimeScale), UInt32(movieDuration), UInt32(0x00010000), UInt16(0x0100), new byte[10], matrix, new byte[24], UInt32(2)),
                Atom(
                    "trak",
                    Atom("tkhd", UInt32(0x0000000F), UInt32(time), UInt32(time), UInt32(1), UInt32(0), UInt32(movieDuration), new byte[8], UInt16(0), UInt16(0), UInt16(0), UInt16(0), matrix, UInt32((uint)codec.Width << 16), UInt32((uint)codec.Height << 16)),
                    Atom(
                        "mdia",
                        Atom("mdhd", UInt32(0), UInt32(time), UInt32(time), UInt32(MediaTimeScale), UInt32((uint)this.totalDuration), UInt16(0), UInt16(0)),
                        Atom("hdlr", UInt32(0), Text("mhlr"), Text("vide"), UInt32(0), UInt32(0), UInt32(0), new byte[1]),
                        Atom(
                            "minf",
                            Atom("vmhd", UInt32(1), UInt16(0x40), UInt16(0x8000), UInt16(0x8000), UInt16(0x8000)),
                            Atom("hdlr", UInt32(0), Text("dhlr"), Text("alis"), UInt32(0), UInt32(0), UInt32(0), new byte[1]),
                            Atom("dinf", Atom("dref", UInt32(0), UInt32(1), Atom("alis", UInt32(1)))),
                            sampleTable))),
                Atom("udta", UserText("\u00A9day", day), UserText("\u00A9hst", this.hostName ?? string.Empty)));
        }

        /// <summary>
        /// Builds a QuickTime user-data text item.
        /// </summary>
        private static byte[] UserText(string type, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return Atom(type, UInt16(bytes.Length), UInt16(0), bytes);
        }

        /// <summary>
        /// Builds an atom from its type and content.
        /// </summary>
        private static byte[] Atom(string type, params byte[][] content)
        {
            byte[] body = Concat(content);
            return Concat(UInt32((uint)(8 + body.Length)), Text(type), body);
        }

        /// <summary>
        /// Joins byte arrays.
        /// </summary>
        private static byte[] Concat(params byte[][] parts)
        {
            var result = new byte[parts.Sum(part => part.Length)];
            int position = 0;
            foreach (byte[] part in parts)
            {
                Buffer.BlockCopy(part, 0, result, position, part.Length);
                position += part.Length;
            }

            return result;
        }

        /// <summary>
        /// Writes byte arrays to a stream.
        /// </summary>
        private static void Write(Stream stream, params byte[][] parts)
        {
            foreach (byte[] part in parts)
            {
                stream.Write(part, 0, part.Length);
            }
        }

        /// <summary>
        /// Encodes a four-character code (one byte a character).
        /// </summary>
        private static byte[] Text(string code)
        {
            return code.Select(c => (byte)c).ToArray();
        }

        /// <summary>
        /// Encodes a big-endian 16-bit value.
        /// </summary>
        private static byte[] UInt16(int value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// Encodes a big-endian 32-bit value.
        /// </summary>
        private static byte[] UInt32(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
