/*
 * Holds the conditions chosen in the log filter dialog and tests one log entry against them.
 * IsInFilter applies the code or type condition first, then the optional start and end times. Each
 * failed condition returns false at once, so an entry passes only if every active condition
 * accepts it.
 */
using System;

namespace Selnevel.AdminTool.Log
{
    /// <summary>
    /// LogFilterDialogで使用するフィルタ条件保管クラス
    /// </summary>
    public class FilterInfo
    {
        /// <summary>
        /// メッセージコード・タイプ選択肢項目
        /// </summary>
        public enum LogTypeEnum
        {
            /// <summary>
            /// With TypeFilterNone only the time conditions are applied.
            /// </summary>
            TypeFilterNone,
            TypeFilterType,
            TypeFilterCode
        }

        /// <summary>
        /// 警告レベルの論理和(どれかを選択)
        /// </summary>
        [Flags]
        public enum LogLevelEnum
        {
            Undefine    = 0,
            Error       = 0x1,
            Warning     = 0x2,
            Information = 0x4,
        }
        /// <summary>
        /// モジュールの論理和(どれかを選択)
        /// </summary>
        [Flags]
        public enum LogModuleEnum
        {
            Undefine    = 0,
            Application = 0x1,
            HttpServer  = 0x2,
            System      = 0x4,
        }

        public LogTypeEnum LogType { get; set; }
        public LogLevelEnum LogLevel { get; set; }
        public LogModuleEnum LogModule { get; set; }
        public string LogCode { get; set; }
        public bool HaveStartDateAndTime { get; set; }
        public string StartDateAndTime { get; set; }
        public bool HaveEndDateAndTime { get; set; }
        public string EndDateAndTime { get; set; }

        public FilterInfo()
        {
            LogType             = LogTypeEnum.TypeFilterNone;
            LogLevel            = LogLevelEnum.Undefine;
            LogModule           = LogModuleEnum.Undefine;
            LogCode             = String.Empty;
            HaveStartDateAndTime= false;
            StartDateAndTime    = String.Empty;
            HaveEndDateAndTime  = false;
            EndDateAndTime      = String.Empty;
        }

        /// <summary>
        /// 引数で渡されたログが指定したフィルタ条件に一致しているか判定
        /// </summary>
        /// <param name="logData">判定するログデータ</param>
        /// <returns>true:一致　false:不一致</returns>
        public bool IsInFilter(LogData logData)
        {
            // Entries with an empty code fail both the code and the type filter.
            if (LogType != LogTypeEnum.TypeFilterNone)
            {
                if (LogType == LogTypeEnum.TypeFilterCode)
                {
                    // Code検索
                    if (logData.LogCode.Length == 0)
                    {
                        return false;
                    }
                    int filterCodeLen = LogCode.Length;
                    // Case-insensitive prefix match on the first LogCode.Length characters: filter
                    // "a1" accepts "A123" but not "B1"; an empty filter accepts any non-empty
                    // code.
                    if (string.Compare(logData.LogCode,
                                        0,
                                        LogCode,
                                        0,
                                        filterCodeLen,
                                        true) != 0)
                    {
                        return false;
                    }
                }
                else
                {
                    // Type検索
                    if (logData.LogCode.Length == 0)
                    {
                        return false;
                    }
                    // Undefine means no level was chosen, so the level check is skipped; an entry
                    // whose level string is unknown maps to Undefine and fails any chosen level.
                    if (LogLevel != LogLevelEnum.Undefine)
                    {
                        LogLevelEnum levelCheck = GetLevelByte(logData.LogLevel);
                        if ((levelCheck & LogLevel) == 0)
                        {
                            return false;
                        }
                    }
                    if (LogModule != LogModuleEnum.Undefine)
                    {
                        // The module is taken from the first character of the log code.
                        LogModuleEnum moduleCheck = GetModuleByte(logData.LogCode.Substring(0,1));
                        if ((moduleCheck & LogModule) == 0)
                        {
                            return false;
                        }
                    }

                }
            }

            string logTimeStr = logData.LogDateAndTime;
            if (HaveStartDateAndTime)
            {
                if (logTimeStr.Length == 0)
                {
                    return false;
                }
                // The time string is passed by ref, so the format check may rewrite it before the
                // comparison.
                bool isCorrectTime = LogUtility.IsCorrectTimeFormat(ref logTimeStr);
                if (isCorrectTime == false)
                {
                    return false;
                }

                // Times are compared as strings, so the bounds must use the same format as the
                // checked time; an entry equal to the start passes.
                if (StartDateAndTime.CompareTo(logTimeStr) > 0)
                {
                    return false;
                }
            }

            // Reset because the start check may have changed logTimeStr through its ref parameter.
            logTimeStr = logData.LogDateAndTime;
            if (HaveEndDateAndTime)
            {
                if (logData.LogDateAndTime.Length == 0)
                {
                    return false;
                }
                bool isCorrectTime = LogUtility.IsCorrectTimeFormat(ref logTimeStr);
                if (isCorrectTime == false)
                {
                    return false;
                }

                // The end bound is inclusive: only entries after EndDateAndTime are rejected.
                if (EndDateAndTime.CompareTo(logTimeStr) < 0)
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Maps the level string of a log entry to its flag; the strings come from LogComConst, and
        /// any other value gives Undefine.
        /// </summary>
        private LogLevelEnum GetLevelByte(string levelStr)
        {
            switch (levelStr)
            {
                case LogComConst.LEVEL_ERR:
                    return LogLevelEnum.Error;
                case LogComConst.LEVEL_WARN:
                    return LogLevelEnum.Warning;
                case LogComConst.LEVEL_INFO:
                    return LogLevelEnum.Information;
                case LogComConst.LEVEL_UNDEF:
                default:
                    return LogLevelEnum.Undefine;
            }
        }
        /// <summary>
        /// Maps the first character of a log code to its module flag; a letter not listed gives
        /// Undefine, which fails any chosen module.
        /// </summary>
        private LogModuleEnum GetModuleByte(string moduleStr)
        {
            switch (moduleStr)
            {
                case "A":
                case "B":
                case "C":
                case "V":
                case "W":
                case "O":
                case "R":
                case "U":
                case "M":
                    return LogModuleEnum.Application;
                case "S":
                case "I":
                    return LogModuleEnum.System;
                case "H":
                    return LogModuleEnum.HttpServer;
                default:
                    return LogModuleEnum.Undefine;
            }
        }
    }
}
