using System.Threading;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Lets one instance of each tool run on the PC: a started tool holds a named mutex until it ends,
    /// and the launcher sees it by that name.
    /// </summary>
    public class ExclusiveStartControl
    {
        /// <summary>
        /// The prefix of the mutex names.
        /// </summary>
        private const string MUTEX_NAME_PREFIX = @"Global\Selnevel.VBAdminTools.";

        /// <summary>
        /// The mutex held while the tool runs.
        /// </summary>
        private Mutex mutex;

        /// <summary>
        /// The tools. The setting tools (mask, preset, ...) share one name.
        /// </summary>
        public enum AdminToolsNames
        {
            /// <summary>The setting tools</summary>
            AdminTools = 0,

            /// <summary>The log viewer</summary>
            LogViewer = 1,

            /// <summary>The log viewer</summary>
            Log = 1,

            /// <summary>The recorded video utility</summary>
            RecordEditor = 2,

            /// <summary>The recorded video utility</summary>
            RecordedVideoUtility = 2
        }

        /// <summary>
        /// Starts a setting tool.
        /// </summary>
        /// <returns>False when one is running already.</returns>
        public bool Start()
        {
            return this.Start(AdminToolsNames.AdminTools);
        }

        /// <summary>
        /// Starts a tool.
        /// </summary>
        /// <param name="tool">The tool.</param>
        /// <returns>False when it is running already.</returns>
        public bool Start(AdminToolsNames tool)
        {
            bool createdNew;
            Mutex created = new Mutex(true, MUTEX_NAME_PREFIX + (int)tool, out createdNew);
            if (!createdNew)
            {
                created.Close();
                return false;
            }

            this.mutex = created;
            return true;
        }

        /// <summary>
        /// Gets whether a tool may start, that is whether it is not running.
        /// </summary>
        /// <param name="tool">The tool.</param>
        /// <returns>True when it is not running.</returns>
        public bool CheckConflict(AdminToolsNames tool)
        {
            Mutex running;
            if (Mutex.TryOpenExisting(MUTEX_NAME_PREFIX + (int)tool, out running))
            {
                running.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ends the tool started by this instance.
        /// </summary>
        public void End()
        {
            if (this.mutex != null)
            {
                this.mutex.ReleaseMutex();
                this.mutex.Close();
                this.mutex = null;
            }
        }
    }
}
