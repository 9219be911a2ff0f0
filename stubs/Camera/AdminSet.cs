// STAND-IN: the camera's admin session (admin_set.cgi), as AdminSetManager uses it. Only the
// administrator may send it (401 / 403 otherwise). The items are those of settings.txt; one admin session
// is open at a time, kept in adminset.txt (session=<id>, and set.<item>=<value> for the items set in it).
//
//   admin/admin_set.cgi?cmd=open                        Status=0 + "session=<id>"; another open: Status=1:ServerError=5
//   admin/admin_set.cgi?cmd=get&session=<id>&el=<item>,<item>,...
//                                                       Status=0 + "<item>=<value>" a line, in the asked order
//                                                       (the session's set values over settings.txt)
//   admin/admin_set.cgi?cmd=set&session=<id>&<item>=<value>&...   (values URL-encoded, may hold commas)
//                                                       Status=0 + the items as set, for the session only
//   admin/admin_set.cgi?cmd=save&session=<id>           Status=0: the session's set values go to settings.txt
//   admin/admin_set.cgi?cmd=close[&session=<id>]        Status=0: closes the open session, whoever holds it
// A get/set/save whose session isn't the open one: Status=1:ServerError=5. An unknown item: Status=2.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Selnevel.Stubs.Camera
{
    /// <summary>
    /// The camera stand-in: the admin session.
    /// </summary>
    public partial class Camera
    {
        /// <summary>
        /// Registers the admin session request.
        /// </summary>
        partial void RegisterAdminSetHandlers()
        {
            this.routes["/admin/admin_set.cgi"] = this.AdminSet;
        }

        /// <summary>
        /// Gets the query items of a request in their order, decoded.
        /// </summary>
        /// <param name="context">The request.</param>
        /// <returns>The items.</returns>
        private static List<KeyValuePair<string, string>> GetQueryItems(HttpListenerContext context)
        {
            return context.Request.Url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .Select(pair => new KeyValuePair<string, string>(Uri.UnescapeDataString(pair[0]), pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : string.Empty))
                .ToList();
        }

        /// <summary>
        /// Answers an admin session request.
        /// </summary>
        /// <param name="context">The request.</param>
        private void AdminSet(HttpListenerContext context)
        {
            if (this.Authorize(context, true) == null)
            {
                return;
            }

            var command = context.Request.QueryString["cmd"];
            var session = context.Request.QueryString["session"];
            lock (this.stateLock)
            {
                var admin = this.ReadItems("adminset.txt");
                string openSession;
                admin.TryGetValue("session", out openSession);
                openSession = openSession ?? string.Empty;
                var settings = this.ReadItems("settings.txt");
                switch (command)
                {
                    case "open":
                        if (openSession.Length != 0)
                        {
                            this.WriteText(context, "Status=1:ServerError=5\n");
                            return;
                        }

                        session = Guid.NewGuid().ToString("N");
                        File.WriteAllText(this.StatePath("adminset.txt"), "session=" + session + "\n");
                        this.WriteText(context, "Status=0\nsession=" + session + "\n");
                        return;
                    case "close":
                        File.WriteAllText(this.StatePath("adminset.txt"), string.Empty);
                        this.WriteText(context, "Status=0\n");
                        return;
                }

                if (openSession.Length == 0 || session != openSession)
                {
                    this.WriteText(context, "Status=1:ServerError=5\n");
                    return;
                }

                switch (command)
                {
                    case "get":
                        var items = (context.Request.QueryString["el"] ?? string.Empty).Split(',');
                        if (items.Any(item => !settings.ContainsKey(item)))
                        {
                            this.WriteText(context, "Status=2\n");
                            return;
                        }

                        this.WriteText(context, "Status=0\n" + string.Concat(items.Select(item =>
                        {
                            string value;
                            return item + "=" + (admin.TryGetValue("set." + item, out value) ? value : settings[item]) + "\n";
                        })));
                        return;
                    case "set":
                        var changes = GetQueryItems(context).Where(item => item.Key != "cmd" && item.Key != "session").ToList();
                        if (changes.Any(item => !settings.ContainsKey(item.Key)))
                        {
                            this.WriteText(context, "Status=2\n");
                            return;
                        }

                        this.WriteItems("adminset.txt", changes.ToDictionary(item => "set." + item.Key, item => item.Value));
                        this.WriteText(context, "Status=0\n" + string.Concat(changes.Select(item => item.Key + "=" + item.Value + "\n")));
                        return;
                    case "save":
                        this.WriteItems("settings.txt", admin.Where(item => item.Key.StartsWith("set.")).ToDictionary(item => item.Key.Substring(4), item => item.Value));
                        File.WriteAllText(this.StatePath("adminset.txt"), "session=" + session + "\n");
                        this.WriteText(context, "Status=0\n");
                        return;
                }
            }
        }
    }
}
