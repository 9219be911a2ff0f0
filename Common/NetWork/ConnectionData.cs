using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Selnevel.Common.Tools;

namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// The connection to the camera: address, protocol, credentials and camera type.
    /// The launcher stores it in the registry (HKCU, the tools' own key; the passwords encrypted for the
    /// current user); each tool reads it back.
    /// </summary>
    public class ConnectionData
    {
        /// <summary>
        /// The registry key (under the tools' own key) that holds the stored connection.
        /// </summary>
        private const string REGISTRY_SUB_KEY = RegistryControlForVBAdminTools.REGISTRY_SUB_KEY + @"\ConnectionData";

        /// <summary>
        /// The camera types. The message-debug modes of the tools share one value.
        /// </summary>
        public enum CameraType
        {
            /// <summary>VB-H41 (fixed camera)</summary>
            SelnevelVBH41 = 0,

            /// <summary>VB-H610VE (PTZ camera)</summary>
            SelnevelVBH610VE = 1,

            /// <summary>PTZ camera</summary>
            TypePTZ = 1,

            /// <summary>Message-debug mode (launcher)</summary>
            LiveUpdate = 2,

            /// <summary>Message-debug mode (Log)</summary>
            R20 = 2,

            /// <summary>Message-debug mode (Mask)</summary>
            TypeMsgDebug = 2,

            /// <summary>Message-debug mode (PresetFix)</summary>
            CameraB = 2,

            /// <summary>Message-debug mode (RecordedVideoUtility)</summary>
            WebVersion = 2,

            /// <summary>IP4000j (set by Log)</summary>
            IP4000j = 3,

            /// <summary>VB-WB (set by PresetFix)</summary>
            VBWB = 4
        }

        /// <summary>
        /// The protocols.
        /// </summary>
        public enum ConnectionType
        {
            /// <summary>HTTP</summary>
            HTTP = 0,

            /// <summary>HTTP</summary>
            Http = 0,

            /// <summary>HTTP</summary>
            USHA_CONNECTION_NONSSL = 0,

            /// <summary>HTTPS</summary>
            HTTPS = 1,

            /// <summary>HTTPS</summary>
            Https = 1,

            /// <summary>HTTPS</summary>
            USHA_CONNECTION_SSL = 1
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionData"/> class with the connection stored in the registry.
        /// </summary>
        public ConnectionData()
        {
            this.HostName = this.Read("HostName");
            this.UserName = this.Read("UserName");
            // The password decrypts only for the Windows user who stored it
            // (DataProtectionScope.CurrentUser).
            this.Password = Unprotect(this.Read("Password"));
            this.ProxyUserName = this.Read("ProxyUserName");
            this.ProxyPassword = Unprotect(this.Read("ProxyPassword"));
            int value;
            // A missing or non-numeric value falls back to HTTP; any other integer is cast as it
            // stands, even one that no member names.
            this.ConnectType = int.TryParse(this.Read("ConnectType"), out value) ? (ConnectionType)value : ConnectionType.HTTP;
            // A missing or non-numeric value falls back to SelnevelVBH41 (0). Names sharing a
            // value compare equal, so a stored 2 matches every message-debug name.
            this.CamType = int.TryParse(this.Read("CamType"), out value) ? (CameraType)value : CameraType.SelnevelVBH41;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionData"/> class as a copy of another.
        /// </summary>
        /// <param name="source">The connection to copy.</param>
        public ConnectionData(ConnectionData source)
        {
            // Strings are immutable, so sharing them is enough: setting a property on either
            // instance later leaves the other unchanged.
            this.HostName = source.HostName;
            this.ConnectType = source.ConnectType;
            this.CamType = source.CamType;
            this.UserName = source.UserName;
            this.Password = source.Password;
            this.ProxyUserName = source.ProxyUserName;
            this.ProxyPassword = source.ProxyPassword;
        }

        /// <summary>
        /// Gets or sets the camera's address, "host[:port]".
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Gets the camera's address as the window title shows it.
        /// </summary>
        public string HostNameForWindowTitle
        {
            get { return this.HostName; }
        }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        public ConnectionType ConnectType { get; set; }

        /// <summary>
        /// Gets or sets the camera type.
        /// </summary>
        public CameraType CamType { get; set; }

        /// <summary>
        /// Gets or sets the camera user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the camera password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the proxy user name.
        /// </summary>
        public string ProxyUserName { get; set; }

        /// <summary>
        /// Gets or sets the proxy password.
        /// </summary>
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Gets the camera's root address, "http(s)://host[:port]/" (an IPv6 address in brackets).
        /// </summary>
        internal string RootUri
        {
            get
            {
                string host = this.HostName ?? string.Empty;
                string[] parts = host.Split(':');
                // Only a host with two or more colons is taken as IPv6, and one already in
                // brackets is left alone: "cam:80" stays as it is, "fe80::1" becomes "[fe80::1]".
                // A port is split off only after nine parts: "1:2:3:4:5:6:7:8:80" gives
                // "[1:2:3:4:5:6:7:8]:80".
                if (parts.Length > 2 && !host.StartsWith("["))
                {
                    // IPv6: eight groups, then the port if there is one
                    host = parts.Length > 8 ? "[" + string.Join(":", parts, 0, parts.Length - 1) + "]:" + parts[parts.Length - 1] : "[" + host + "]";
                }

                // Only HTTPS selects https; every other value, named or not, gives http.
                return (this.ConnectType == ConnectionType.HTTPS ? "https://" : "http://") + host + "/";
            }
        }

        /// <summary>
        /// Stores the connection in the registry.
        /// </summary>
        public void SetConnectionData()
        {
            // Opens the key when it exists, so each value is overwritten in place.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_SUB_KEY))
            {
                // Null is stored as "", so an instance read back holds "" rather than null.
                key.SetValue("HostName", this.HostName ?? string.Empty);
                // Stored as decimal text because the constructor reads it back with int.TryParse.
                key.SetValue("ConnectType", ((int)this.ConnectType).ToString());
                key.SetValue("CamType", ((int)this.CamType).ToString());
                key.SetValue("UserName", this.UserName ?? string.Empty);
                key.SetValue("Password", Protect(this.Password));
                key.SetValue("ProxyUserName", this.ProxyUserName ?? string.Empty);
                key.SetValue("ProxyPassword", Protect(this.ProxyPassword));
            }
        }

        /// <summary>
        /// Gets whether a connection is stored in the registry.
        /// </summary>
        /// <returns>True when one is stored.</returns>
        public bool IsConnectionData()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_SUB_KEY))
            {
                // An existing key counts even when some or all of its values are missing; each
                // missing one then reads as "".
                return key != null;
            }
        }

        /// <summary>
        /// Removes the stored connection from the registry.
        /// </summary>
        public void ClearConnectionData()
        {
            // With false, nothing is thrown when no connection is stored.
            Registry.CurrentUser.DeleteSubKeyTree(REGISTRY_SUB_KEY, false);
        }

        /// <summary>
        /// Encrypts a password for the current user (DPAPI) as it is stored.
        /// </summary>
        /// <param name="value">The password, or null.</param>
        /// <returns>The encrypted password in Base64, or "" for none.</returns>
        private static string Protect(string value)
        {
            // Null and "" are both stored as "", and Unprotect turns "" back into "", so a null
            // password reads back as "".
            return string.IsNullOrEmpty(value) ? string.Empty : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Decrypts a stored password; one stored unencrypted is read as it is.
        /// </summary>
        /// <param name="value">The stored value.</param>
        /// <returns>The password, or "" for none.</returns>
        private static string Unprotect(string value)
        {
            try
            {
                // The value is never null here, since Read maps a missing value to "".
                return value.Length == 0 ? string.Empty : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                // Text that is not Base64, or that this user's key cannot decrypt, comes back
                // unchanged and is used as the password.
                return value;
            }
        }

        /// <summary>
        /// Reads one stored value.
        /// </summary>
        /// <param name="name">The value name.</param>
        /// <returns>The value, or "" when none is stored.</returns>
        private string Read(string name)
        {
            // A value of a non-string registry kind reads as "", the same as a missing one.
            return RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY, name) as string ?? string.Empty;
        }
    }
}
