using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.NetWork.AdminSet
{
    /// <summary>
    /// Reads and writes the camera's admin setting items in an admin session (admin_set.cgi):
    /// Open, Get, Set, Save, Close. Only one admin session is open on a camera at a time.
    /// The results reach the caller on the thread that made the call where it has a dispatcher.
    /// </summary>
    public class AdminSetManager
    {
        /// <summary>
        /// The request of the admin session.
        /// </summary>
        private const string URI_ADMIN_SET = "admin/admin_set.cgi?cmd={0}";

        /// <summary>
        /// The connection.
        /// </summary>
        private readonly ConnectionData connectionData;

        /// <summary>
        /// Whether each Get, Set and Save opens and closes its own session.
        /// </summary>
        private readonly bool isAutoSession;

        /// <summary>
        /// The request settings.
        /// </summary>
        private readonly RequestSettings requestSettings = new RequestSettings();

        /// <summary>
        /// Serialises the requests, so that they reach the camera in the order they were made.
        /// </summary>
        private readonly object requestLock = new object();

        /// <summary>
        /// The open session, or null.
        /// </summary>
        private string sessionId;

        /// <summary>
        /// Counts the closes: a request made before a close is answered with Canceled.
        /// </summary>
        private int closeCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdminSetManager"/> class.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        public AdminSetManager(ConnectionData connectionData)
            : this(connectionData, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdminSetManager"/> class.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        /// <param name="isAutoSession">True: each Get, Set and Save opens and closes its own session (no Open needed).</param>
        public AdminSetManager(ConnectionData connectionData, bool isAutoSession)
        {
            this.connectionData = connectionData;
            this.isAutoSession = isAutoSession;
        }

        /// <summary>
        /// Called when an open, save or close request ends, or a request fails.
        /// </summary>
        /// <param name="code">The result.</param>
        public delegate void AdminTransactionCompletedDelegate(Code code);

        /// <summary>
        /// Called when a get or set request ends.
        /// </summary>
        /// <param name="code">The result.</param>
        /// <param name="items">The items, as asked.</param>
        /// <param name="values">The values, in the order of the items.</param>
        public delegate void AdminGetSetCompletedDelegate(Code code, string[] items, string[] values);

        /// <summary>
        /// Raised when Open is answered (Normal, Confilict, ...).
        /// </summary>
        public event AdminTransactionCompletedDelegate OpenCompleted;

        /// <summary>
        /// Raised when Get is answered.
        /// </summary>
        public event AdminGetSetCompletedDelegate GetCompleted;

        /// <summary>
        /// Raised when Set is answered.
        /// </summary>
        public event AdminGetSetCompletedDelegate SetCompleted;

        /// <summary>
        /// Raised when Save is answered.
        /// </summary>
        public event AdminTransactionCompletedDelegate SaveCompleted;

        /// <summary>
        /// Raised when Close is answered.
        /// </summary>
        public event AdminTransactionCompletedDelegate CloseCompleted;

        /// <summary>
        /// Raised when a get, set or save request fails (HTTP or network error).
        /// </summary>
        public event AdminTransactionCompletedDelegate Except;

        /// <summary>
        /// Raised when opening the session fails (HTTP or network error, or an automatic open refused).
        /// </summary>
        public event AdminTransactionCompletedDelegate OpenExcept;

        /// <summary>
        /// The result of an admin request. Names that the tools use for one meaning share a value.
        /// </summary>
        public enum Code
        {
            /// <summary>Succeeded.</summary>
            Normal = 0,

            /// <summary>Succeeded.</summary>
            OK = 0,

            /// <summary>Another admin session is open.</summary>
            Confilict = 1,

            /// <summary>The camera refused the user or password (401/407).</summary>
            AdminAuthError = 2,

            /// <summary>The camera refused the user or password (401/407).</summary>
            ERR_UNAUTHORIZED_2 = 2,

            /// <summary>The user is not the administrator (403), or the camera doesn't know an item.</summary>
            WrongSpec = 3,

            /// <summary>The user is not the administrator (403), or the camera doesn't know an item.</summary>
            ERR_INSUFFICIENT_PRIVILEGE = 3,

            /// <summary>The request was made before a Close.</summary>
            Canceled = 4,

            /// <summary>Another error.</summary>
            UNKNOWN_ERROR = 5,
        }

        /// <summary>
        /// Opens the admin session; answers with OpenCompleted.
        /// </summary>
        public void Open()
        {
            int closes = this.closeCount;
            CameraRequest.Run(
                () => this.Send(closes, () => this.OpenSession()),
                code => this.OpenCompleted?.Invoke(code),
                ex => this.OpenExcept?.Invoke(GetErrorCode(ex)));
        }

        /// <summary>
        /// Reads items; answers with GetCompleted.
        /// </summary>
        /// <param name="items">The items, e.g. "ra00".</param>
        public void Get(string[] items)
        {
            this.GetOrSet("get", items, null, () => this.GetCompleted);
        }

        /// <summary>
        /// Changes items for the session (Save keeps them); answers with SetCompleted.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="values">Their new values.</param>
        public void Set(string[] items, string[] values)
        {
            this.GetOrSet("set", items, values, () => this.SetCompleted);
        }

        /// <summary>
        /// Keeps the items set in this session; answers with SaveCompleted.
        /// </summary>
        public void Save()
        {
            int closes = this.closeCount;
            bool isOpenFailed = false;
            CameraRequest.Run(
                () => this.Send(closes, () => this.InSession(ref isOpenFailed, () => GetCode(this.Request("save", string.Empty), null))),
                code => (isOpenFailed ? this.OpenExcept : this.SaveCompleted)?.Invoke(code),
                ex => (isOpenFailed ? this.OpenExcept : this.Except)?.Invoke(GetErrorCode(ex)));
        }

        /// <summary>
        /// Closes the admin session (whoever holds it); answers with CloseCompleted.
        /// </summary>
        public void Close()
        {
            this.Close(false);
        }

        /// <summary>
        /// Closes the admin session (whoever holds it).
        /// </summary>
        /// <param name="isSync">True: closes before returning (at the end of the program), without CloseCompleted.</param>
        public void Close(bool isSync)
        {
            Interlocked.Increment(ref this.closeCount);
            if (isSync)
            {
                try
                {
                    this.CloseSession();
                }
                catch (Exception)
                {
                }

                return;
            }

            CameraRequest.Run(
                () =>
                {
                    this.CloseSession();
                    return Code.Normal;
                },
                code => this.CloseCompleted?.Invoke(code),
                ex => this.Except?.Invoke(GetErrorCode(ex)));
        }

        /// <summary>
        /// Maps a failed request to a code.
        /// </summary>
        /// <param name="exception">The error.</param>
        /// <returns>The code.</returns>
        private static Code GetErrorCode(Exception exception)
        {
            HttpWebResponse response = exception is WebException ? ((WebException)exception).Response as HttpWebResponse : null;
            switch (response != null ? (int)response.StatusCode : 0)
            {
                case 401:
                case 407:
                    return Code.AdminAuthError;
                case 403:
                    return Code.WrongSpec;
                default:
                    return Code.UNKNOWN_ERROR;
            }
        }

        /// <summary>
        /// Reads the code of an answer ("Status=n[:ServerError=m]" first, then "item=value" lines).
        /// </summary>
        /// <param name="answer">The answer.</param>
        /// <param name="values">Filled with the items of the answer, or null.</param>
        /// <returns>The code.</returns>
        private static Code GetCode(string answer, Dictionary<string, string> values)
        {
            string[] lines = answer.Split('\n');
            foreach (string line in lines.Skip(1))
            {
                int i = line.IndexOf('=');
                if (values != null && i > 0)
                {
                    values[line.Substring(0, i)] = line.Substring(i + 1);
                }
            }

            switch (lines[0].Trim())
            {
                case "Status=0":
                    return Code.Normal;
                case "Status=1:ServerError=5":
                    return Code.Confilict;
                case "Status=2":
                    return Code.WrongSpec;
                default:
                    return Code.UNKNOWN_ERROR;
            }
        }

        /// <summary>
        /// Reads or changes items, in this session or in one of its own.
        /// </summary>
        /// <param name="command">"get" or "set".</param>
        /// <param name="items">The items.</param>
        /// <param name="values">The new values (set), or null.</param>
        /// <param name="completed">Gets the event that takes the answer.</param>
        private void GetOrSet(string command, string[] items, string[] values, Func<AdminGetSetCompletedDelegate> completed)
        {
            int closes = this.closeCount;
            bool isOpenFailed = false;
            string[] answerValues = new string[items.Length];
            StringBuilder query = new StringBuilder();
            if (values == null)
            {
                query.Append("&el=").Append(Uri.EscapeDataString(string.Join(",", items)));
            }
            else
            {
                for (int i = 0; i < items.Length; i++)
                {
                    query.Append('&').Append(Uri.EscapeDataString(items[i])).Append('=').Append(Uri.EscapeDataString(values[i] ?? string.Empty));
                }
            }

            CameraRequest.Run(
                () => this.Send(closes, () => this.InSession(ref isOpenFailed, () =>
                {
                    Dictionary<string, string> answer = new Dictionary<string, string>();
                    Code code = GetCode(this.Request(command, query.ToString()), answer);
                    for (int i = 0; i < items.Length; i++)
                    {
                        answer.TryGetValue(items[i], out answerValues[i]);
                    }

                    return code;
                })),
                code =>
                {
                    if (isOpenFailed)
                    {
                        this.OpenExcept?.Invoke(code);
                    }
                    else
                    {
                        completed()?.Invoke(code, items, answerValues);
                    }
                },
                ex => (isOpenFailed ? this.OpenExcept : this.Except)?.Invoke(GetErrorCode(ex)));
        }

        /// <summary>
        /// Runs one request after the earlier ones, unless a close came after it was made.
        /// </summary>
        /// <param name="closes">The close count when the request was made.</param>
        /// <param name="request">The request.</param>
        /// <returns>The code.</returns>
        private Code Send(int closes, Func<Code> request)
        {
            lock (this.requestLock)
            {
                return closes != this.closeCount ? Code.Canceled : request();
            }
        }

        /// <summary>
        /// Runs a request in the session; opens and closes one around it in the automatic mode.
        /// </summary>
        /// <param name="isOpenFailed">Set when the automatic open was refused.</param>
        /// <param name="request">The request.</param>
        /// <returns>The code.</returns>
        private Code InSession(ref bool isOpenFailed, Func<Code> request)
        {
            if (!this.isAutoSession)
            {
                return request();
            }

            isOpenFailed = true;
            Code code = this.OpenSession();
            if (code != Code.Normal)
            {
                return code;
            }

            isOpenFailed = false;
            try
            {
                return request();
            }
            finally
            {
                this.CloseSession();
            }
        }

        /// <summary>
        /// Opens the session.
        /// </summary>
        /// <returns>The code.</returns>
        private Code OpenSession()
        {
            Dictionary<string, string> answer = new Dictionary<string, string>();
            Code code = GetCode(this.Request("open", string.Empty), answer);
            if (code == Code.Normal)
            {
                this.sessionId = answer["session"];
            }

            return code;
        }

        /// <summary>
        /// Closes the session.
        /// </summary>
        private void CloseSession()
        {
            lock (this.requestLock)
            {
                this.Request("close", string.Empty);
                this.sessionId = null;
            }
        }

        /// <summary>
        /// Sends one admin request.
        /// </summary>
        /// <param name="command">open, get, set, save or close.</param>
        /// <param name="query">The rest of the query ("&amp;..."), or "".</param>
        /// <returns>The answer.</returns>
        private string Request(string command, string query)
        {
            string session = this.sessionId != null ? "&session=" + this.sessionId : string.Empty;
            return CameraRequest.GetText(this.connectionData, string.Format(URI_ADMIN_SET, command) + session + query, this.requestSettings);
        }
    }
}
