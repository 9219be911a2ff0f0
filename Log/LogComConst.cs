/*
 * Shared string constants for the log screens: the level strings that FilterInfo matches, icon
 * resource names, and log file names.
 */
namespace Selnevel.AdminTool.Log
{
    public class LogComConst
    {
        /// <summary>
        /// These must equal the level text in parsed log entries, since GetLevelByte matches them
        /// exactly.
        /// </summary>
        public const string LEVEL_INFO    = "Inf";
        public const string LEVEL_WARN    = "War";
        public const string LEVEL_ERR     = "Err";
        public const string LEVEL_UNDEF   = "Undef";
        
        public const string ICON_RESOURCE_NAME_INFO = "Icon_LogInfo";
        public const string ICON_RESOURCE_NAME_WARN = "Icon_LogWarning";
        public const string ICON_RESOURCE_NAME_ERR  = "Icon_LogError";
        /// <summary>
        /// File names read from the RAM log directory and from the SD card.
        /// </summary>
        public const string LOG_FILE_NAME_FROM_RAM
            = "messages";
        public const string LOG_FILE_NAME_FROM_RAM_OLD
            = "messages.old";
        public const string LOG_FILE_NAME_FROM_SD
            = "MSG";
    }
}
