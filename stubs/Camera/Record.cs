// STAND-IN (part of the camera stand-in): the SD-card recordings that RecordedVideoUtility (007) reads,
// downloads and deletes, and the WV-HTTP session they go through. Answers from the state folder:
//   sdcard/NN_NNN.jpg              stream-recording JPEGs (exmem), camera JPEG header: 0-1 FFD8, 2-3 FFE0,
//                                  6-7 "VB", 18-21 u32 UTC seconds since 1970, 22-23 i16 zone offset (min),
//                                  36-37 width, 38-39 height, 40-41 ms (big-endian)
//   sdcard/[UEMT]NN_NNN.jpg|.mov   upload/event/manual/timer recordings; a .mov's time is its mdhd
//                                  modification time (UTC seconds since 1904)
//   card.txt                       sdst (0 no card, 1 mounting, 2 mounted), sdac, sdmi, sdcc (bytes), sddr
//   sessions.txt                   WV-HTTP sessions: id=user ("" once closed)
//   exmem.txt                      lock=<session id>, expires=<UTC ticks>
//
// The requests (GET, text answers with LF line ends):
//   -wvhttp-01-/open.cgi?priority=5&v=null   any user; "s:=<session id>"
//   -wvhttp-01-/session.cgi?&s=<id>          "s:=<id>"; a closed or unknown session: Livescope-Status 501
//   -wvhttp-01-/close.cgi?s=<id>             closes the session and frees its exmem lock
//   -wvhttp-01-/exmem.cgi?command=<c>&s=<id> unknown session: Livescope-Status 501; not root: 508
//     lock&timeout=<s>   result=100 locked for <s> seconds (default 60); result=201 another session holds it
//     ack                result=100 lock renewed for 60 s; result=204 this session holds no lock
//     unlock             result=100 freed; result=204 this session holds no lock
//     enum               result=100, then "NN_NNN yyyyMMddHHmmss 0" a stream JPEG (UTC, oldest first)
//     data&iid=NN_NNN    the JPEG (image/jpeg); else text result=410 (no such image)
//     rpdel&type=date&date=<from14>:<to14>   deletes the stream JPEGs of that UTC range; result=100
//     enum/data/rpdel renew the lock for 60 s as ack does (the tool sends no ack while it reads);
//     enum/data/rpdel without the lock: result=201 (another holds it) or 204; no card: result=304
//     (data: 321), card not mounted: result=310 (data: 321)
//   -wvdata-/ExFileList?type=U|E|M|T[&date=<from14>:<to14>]   root; "<id> JPEG|H264 <yyyyMMddHHmmss> 0"
//                                            a recording (UTC, oldest first); nothing without a mounted card
//   -wvdata-/ExFileData?ID=<id>              root; the .jpg (image/jpeg) or .mov (application/octet-stream); 404
//   -wvdata-/ExFileDelete?type=U|E|M|T&date=<from14>:<to14>   root; deletes that type's recordings of the range
//   cgi-bin/cardctrl?i=1                     any user; lines "sdst <v>", "sdac", "sdmi", "sdcc", "sduc" (bytes
//                                            of the recordings), "sddr"
//   admin/-set-?em=2&el=<item>[,<item>...]   root; "Status=0", then "<item>=<value>" from settings.txt
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Selnevel.Stubs.Camera
{
    /// <summary>
    /// The camera stand-in: SD-card recordings, exmem and the WV-HTTP session.
    /// </summary>
    public partial class Camera
    {
        /// <summary>
        /// The SD card's folder in the state folder.
        /// </summary>
        private const string CardFolder = "sdcard";

        /// <summary>
        /// The names of the stream-recording JPEGs.
        /// </summary>
        private static readonly Regex StreamImageName = new Regex(@"^[0-9]{2}_[0-9]{3}\.jpg$");

        /// <summary>
        /// The names of the other recordings.
        /// </summary>
        private static readonly Regex RecordingName = RecordingsOf("UEMT");

        /// <summary>
        /// Registers the requests of the recordings.
        /// </summary>
        partial void RegisterRecordHandlers()
        {
            this.routes["/-wvhttp-01-/open.cgi"] = this.OpenSession;
            this.routes["/-wvhttp-01-/session.cgi"] = this.CheckSession;
            this.routes["/-wvhttp-01-/close.cgi"] = this.CloseSession;
            this.routes["/-wvhttp-01-/exmem.cgi"] = this.Exmem;
            this.routes["/-wvdata-/ExFileList"] = this.ExFileList;
            this.routes["/-wvdata-/ExFileData"] = this.ExFileData;
            this.routes["/-wvdata-/ExFileDelete"] = this.ExFileDelete;
            this.routes["/cgi-bin/cardctrl"] = this.CardControl;
            this.routes["/admin/-set-"] = this.AdminGet;
        }

        /// <summary>
        /// open.cgi: opens a session for the user.
        /// </summary>
        /// <param name="context">The request.</param>
        private void OpenSession(HttpListenerContext context)
        {
            var user = this.Authorize(context, false);
            if (user != null)
            {
                var id = Guid.NewGuid().ToString("N");
                this.WriteItems("sessions.txt", new Dictionary<string, string> { { id, user } });
                this.WriteText(context, "s:=" + id + "\n");
            }
        }

        /// <summary>
        /// session.cgi: tells whether the session is open.
        /// </summary>
        /// <param name="context">The request.</param>
        private void CheckSession(HttpListenerContext context)
        {
            if (this.GetSessionUser(context) == null)
            {
                this.WriteLivescopeStatus(context, 501);
                return;
            }

            this.WriteText(context, "s:=" + context.Request.QueryString["s"] + "\n");
        }

        /// <summary>
        /// close.cgi: closes the session and frees its lock.
        /// </summary>
        /// <param name="context">The request.</param>
        private void CloseSession(HttpListenerContext context)
        {
            var id = context.Request.QueryString["s"];
            if (this.GetSessionUser(context) != null)
            {
                this.WriteItems("sessions.txt", new Dictionary<string, string> { { id, string.Empty } });
                this.ChangeExmemLock(id, "unlock", 0);
            }

            this.WriteText(context, string.Empty);
        }

        /// <summary>
        /// exmem.cgi: the stream recordings of the SD card.
        /// </summary>
        /// <param name="context">The request.</param>
        private void Exmem(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var id = query["s"];
            var user = this.GetSessionUser(context);
            if (user == null)
            {
                this.WriteLivescopeStatus(context, 501);
                return;
            }

            if (user != "root")
            {
                this.WriteLivescopeStatus(context, 508);
                return;
            }

            var command = query["command"];
            int timeout;
            if (command == "lock" || command == "unlock" || command == "ack")
            {
                this.WriteText(context, "result=" + this.ChangeExmemLock(id, command, int.TryParse(query["timeout"], out timeout) ? timeout : 60) + "\n");
                return;
            }

            var result = this.ChangeExmemLock(id, "check", 60);
            var mount = this.ReadItems("card.txt")["sdst"];
            if (result == 100 && mount != "2")
            {
                result = mount == "1" ? 310 : 304;
            }

            if (command == "data")
            {
                var file = this.StatePath(CardFolder + "/" + query["iid"] + ".jpg");
                if (result == 100 && StreamImageName.IsMatch(query["iid"] + ".jpg") && File.Exists(file))
                {
                    this.WriteBytes(context, File.ReadAllBytes(file), "image/jpeg");
                    return;
                }

                result = result == 100 ? 410 : result == 310 || result == 304 ? 321 : result;
            }

            var text = new StringBuilder();
            if (result == 100 && command == "enum")
            {
                foreach (var image in this.GetRecordings(StreamImageName, DateTime.MinValue, DateTime.MaxValue))
                {
                    text.Append(Path.GetFileNameWithoutExtension(image.Key) + " " + image.Value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + " 0\n");
                }
            }
            else if (result == 100 && command == "rpdel")
            {
                DateTime from, to;
                if (!ParseRange(query["date"], out from, out to))
                {
                    result = 400;
                }
                else
                {
                    this.GetRecordings(StreamImageName, from, to).ForEach(image => File.Delete(image.Key));
                }
            }

            this.WriteText(context, "result=" + result + "\n" + text);
        }

        /// <summary>
        /// ExFileList: the recordings of one type.
        /// </summary>
        /// <param name="context">The request.</param>
        private void ExFileList(HttpListenerContext context)
        {
            if (this.Authorize(context, true) == null)
            {
                return;
            }

            var text = new StringBuilder();
            DateTime from, to;
            var type = context.Request.QueryString["type"];
            if (!ParseRange(context.Request.QueryString["date"], out from, out to))
            {
                context.Response.StatusCode = 400;
                return;
            }

            if (this.ReadItems("card.txt")["sdst"] == "2")
            {
                foreach (var recording in this.GetRecordings(RecordingsOf(type), from, to))
                {
                    text.Append(Path.GetFileNameWithoutExtension(recording.Key) + (recording.Key.EndsWith(".mov") ? " H264 " : " JPEG ") + recording.Value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + " 0\n");
                }
            }

            this.WriteText(context, text.ToString());
        }

        /// <summary>
        /// ExFileData: one recording.
        /// </summary>
        /// <param name="context">The request.</param>
        private void ExFileData(HttpListenerContext context)
        {
            if (this.Authorize(context, true) == null)
            {
                return;
            }

            var id = context.Request.QueryString["ID"];
            foreach (var extension in new[] { ".jpg", ".mov" })
            {
                var file = this.StatePath(CardFolder + "/" + id + extension);
                if (RecordingName.IsMatch(id + extension) && File.Exists(file) && this.ReadItems("card.txt")["sdst"] == "2")
                {
                    this.WriteBytes(context, File.ReadAllBytes(file), extension == ".jpg" ? "image/jpeg" : "application/octet-stream");
                    return;
                }
            }

            context.Response.StatusCode = 404;
        }

        /// <summary>
        /// ExFileDelete: deletes the recordings of one type and time range.
        /// </summary>
        /// <param name="context">The request.</param>
        private void ExFileDelete(HttpListenerContext context)
        {
            if (this.Authorize(context, true) == null)
            {
                return;
            }

            DateTime from, to;
            var type = context.Request.QueryString["type"];
            if (!ParseRange(context.Request.QueryString["date"], out from, out to))
            {
                context.Response.StatusCode = 400;
                return;
            }

            this.GetRecordings(RecordingsOf(type), from, to).ForEach(recording => File.Delete(recording.Key));
            this.WriteText(context, string.Empty);
        }

        /// <summary>
        /// cardctrl: the SD card's state.
        /// </summary>
        /// <param name="context">The request.</param>
        private void CardControl(HttpListenerContext context)
        {
            if (this.Authorize(context, false) == null)
            {
                return;
            }

            var card = this.ReadItems("card.txt");
            var folder = this.StatePath(CardFolder);
            card["sduc"] = (card["sdst"] == "2" && Directory.Exists(folder) ? Directory.GetFiles(folder).Sum(file => new FileInfo(file).Length) : 0).ToString();
            this.WriteText(context, string.Concat(new[] { "sdst", "sdac", "sdmi", "sdcc", "sduc", "sddr" }.Select(key => key + " " + card[key] + "\n")));
        }

        /// <summary>
        /// admin/-set-: reads admin setting items.
        /// </summary>
        /// <param name="context">The request.</param>
        private void AdminGet(HttpListenerContext context)
        {
            if (this.Authorize(context, true) == null)
            {
                return;
            }

            var settings = this.ReadItems("settings.txt");
            var text = new StringBuilder("Status=0\n");
            foreach (var item in (context.Request.QueryString["el"] ?? string.Empty).Split(','))
            {
                string value;
                if (settings.TryGetValue(item, out value))
                {
                    text.Append(item + "=" + value + "\n");
                }
            }

            this.WriteText(context, text.ToString());
        }

        /// <summary>
        /// Gets the user of the request's open WV-HTTP session ("s").
        /// </summary>
        /// <param name="context">The request.</param>
        /// <returns>The user, or null.</returns>
        private string GetSessionUser(HttpListenerContext context)
        {
            string user;
            var id = context.Request.QueryString["s"];
            return id != null && this.ReadItems("sessions.txt").TryGetValue(id, out user) && user != string.Empty ? user : null;
        }

        /// <summary>
        /// Locks, renews, frees or checks the exmem lock for a session.
        /// </summary>
        /// <param name="id">The session.</param>
        /// <param name="command">lock, ack, unlock or check.</param>
        /// <param name="timeout">The lock's time (s).</param>
        /// <returns>100 done (check: the session holds the lock, renewed as by ack), 201 another session holds it, 204 the session holds no lock.</returns>
        private int ChangeExmemLock(string id, string command, int timeout)
        {
            lock (this.stateLock)
            {
                var exmem = this.ReadItems("exmem.txt");
                string holder, expires, user;
                exmem.TryGetValue("lock", out holder);
                exmem.TryGetValue("expires", out expires);
                if (string.IsNullOrEmpty(holder) || long.Parse(expires) < DateTime.UtcNow.Ticks || !this.ReadItems("sessions.txt").TryGetValue(holder, out user) || user == string.Empty)
                {
                    holder = null;
                }

                if (holder != null && holder != id)
                {
                    return 201;
                }

                if (command == "lock" || ((command == "ack" || command == "check") && holder == id))
                {
                    this.WriteItems("exmem.txt", new Dictionary<string, string> { { "lock", id }, { "expires", DateTime.UtcNow.AddSeconds(timeout).Ticks.ToString() } });
                    return 100;
                }

                if (command == "unlock" && holder == id)
                {
                    this.WriteItems("exmem.txt", new Dictionary<string, string> { { "lock", string.Empty } });
                }

                return holder == id ? 100 : 204;
            }
        }

        /// <summary>
        /// Gets the recordings on the card whose names match and whose times are in a range, oldest first.
        /// </summary>
        /// <param name="names">The file names.</param>
        /// <param name="from">The earliest time (UTC).</param>
        /// <param name="to">The latest time (UTC).</param>
        /// <returns>The files and their times (UTC).</returns>
        private List<KeyValuePair<string, DateTime>> GetRecordings(Regex names, DateTime from, DateTime to)
        {
            var folder = this.StatePath(CardFolder);
            return (Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0])
                .Where(file => names.IsMatch(Path.GetFileName(file)))
                .Select(file => new KeyValuePair<string, DateTime>(file, GetRecordingTime(file)))
                .Where(recording => recording.Value >= from && recording.Value <= to)
                .OrderBy(recording => recording.Value).ThenBy(recording => recording.Key, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Gets the pattern of the names of the recordings of some types.
        /// </summary>
        /// <param name="types">The type letters (U, E, M, T).</param>
        /// <returns>The pattern.</returns>
        private static Regex RecordingsOf(string types)
        {
            return new Regex("^[" + types + @"][0-9]{2}_[0-9]{3}\.(jpg|mov)$");
        }

        /// <summary>
        /// Reads a recording's time: the camera JPEG header's, or the .mov's first mdhd modification time.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The time (UTC).</returns>
        private static DateTime GetRecordingTime(string file)
        {
            var data = File.ReadAllBytes(file);
            int offset = 18;
            var start = new DateTime(1970, 1, 1);
            if (file.EndsWith(".mov"))
            {
                offset = Encoding.ASCII.GetString(data).IndexOf("mdhd", StringComparison.Ordinal) + 12;
                start = new DateTime(1904, 1, 1);
            }

            return start.AddSeconds(((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3]);
        }

        /// <summary>
        /// Parses a "yyyyMMddHHmmss:yyyyMMddHHmmss" range (UTC); no range is all time.
        /// </summary>
        /// <param name="range">The range, or null.</param>
        /// <param name="from">The start.</param>
        /// <param name="to">The end.</param>
        /// <returns>False when it is malformed.</returns>
        private static bool ParseRange(string range, out DateTime from, out DateTime to)
        {
            from = DateTime.MinValue;
            to = DateTime.MaxValue;
            var parts = (range ?? ":").Split(':');
            return parts.Length == 2
                && (parts[0] == string.Empty || DateTime.TryParseExact(parts[0], "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
                && (parts[1] == string.Empty || DateTime.TryParseExact(parts[1], "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out to));
        }
    }
}
