/*
 * Reads Internet Explorer's tabbed-browsing popup setting from the registry and maps it onto an
 * enum.
 */
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.AdminCommon
{
    public class BrowserSettingStatus
    {
        const string REGISTRY_SUB_KEY_NAME_TABBROWSING = @"SOFTWARE\Microsoft\Internet Explorer\TabbedBrowsing";
        const string REGISTRY_KEY_NAME_POPUPWINDOW = "PopupsUseNewWindow";

        public enum WindowPopupType
        {
            Auto = 0,
            Window = 1,
            /// <summary>
            /// This shares the value 1 with Window, so both names describe the same stored value.
            /// </summary>
            SeparateWindow = 1,
            Tab = 2,
            BlockedMenu = 3
        }

        public static WindowPopupType GetPopupsUseNewWindow()
        {
            // A missing value or one that is not an int becomes null through "as", and the method
            // then reports Auto.
            int? val = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_SUB_KEY_NAME_TABBROWSING, REGISTRY_KEY_NAME_POPUPWINDOW) as int?;
            if (val != null)
            {
                return (WindowPopupType)val.Value;
            }
            return WindowPopupType.Auto;
        }
    }


}
