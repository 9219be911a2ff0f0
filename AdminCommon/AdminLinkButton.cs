/*
 * A button and a hidden hyperlink act as one link control. A click first raises PreviewClick, then
 * tries to open the URI in a new browser tab through page script, and otherwise falls back to the
 * hyperlink's own navigation. The public properties read and write the inner controls directly, so
 * NavigateUri and TargetName set here drive the click path.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.AdminCommon
{
    public partial class AdminLinkButton : UserControl
    {
        public event RoutedEventHandler PreviewClick;

        public AdminLinkButton()
        {
            this.InitializeComponent();
        }

        private void Control_Button_Link_Click(object sender, RoutedEventArgs e)
        {
            // Without a URI the click is ignored entirely, so PreviewClick subscribers are not
            // notified either.
            if (this.Control_HyperLink_Link.NavigateUri == null)
            {
                return ;
            }

            if (PreviewClick != null)
            {
                PreviewClick(sender, e);
            }


            // The script route is tried only for "_blank" targets when the registry setting says
            // popups open in tabs; every other case goes straight to the hyperlink.
            if (this.TargetName == "_blank" && BrowserSettingStatus.GetPopupsUseNewWindow() == BrowserSettingStatus.WindowPopupType.Tab)
            {
                // Any exception from either script route is swallowed, and control falls through
                // to the plain hyperlink click.
                try
                {
                    // On runtime 4 or later, the helper assembly is loaded from the entry
                    // assembly's folder and its static OpenWindow is called late-bound with the
                    // URI string.
                    if (CLRInfo.GetRuntimeMajorVersion() >= 4)
                    {
                        Assembly entryAssembly = Assembly.GetEntryAssembly();
                        Assembly objAssembly = Assembly.LoadFrom(entryAssembly.Location.Substring(0, entryAssembly.Location.LastIndexOf('\\')) + "/JsXbapIF40.dll");
                        Type type = objAssembly.GetType("JsXbapIF40.CallJSFunction");
                        type.InvokeMember("OpenWindow", BindingFlags.Default | BindingFlags.InvokeMethod, null, null, new object[] { this.Control_HyperLink_Link.NavigateUri.ToString() });
                        return;
                    }
                    else
                    {
                        // On older runtimes the host browser window is reached through COM, and
                        // OpenWindow is called on its document's script object; a null host window
                        // falls through to DoClick.
                        object cHostWindow = XbapFTHelper.GetHostWindow();
                        if (cHostWindow != null)
                        {
                            Type type = Type.GetTypeFromProgID("mhtmlfile");
                            object cDocument = type.InvokeMember("document", System.Reflection.BindingFlags.GetProperty, null, cHostWindow, null);
                            object cScript = type.InvokeMember("Script", System.Reflection.BindingFlags.GetProperty, null, cDocument, null);
                            cScript.GetType().InvokeMember("OpenWindow", BindingFlags.Default | BindingFlags.InvokeMethod, null, cScript, new object[] { this.Control_HyperLink_Link.NavigateUri.ToString() });
                            return;
                        }

                    }
                }
                catch { }
            }

            this.Control_HyperLink_Link.DoClick();
        }


        #region Proeprty
        public String ButtonText
        {
            get
            {
                // The cast assumes the button's content is a string; other content throws
                // InvalidCastException.
                return (String)this.Control_Button_Link.Content;
            }
            set
            {
                this.Control_Button_Link.Content = value;
            }
        }

        public Uri NavigateUri
        {
            get
            {
                return this.Control_HyperLink_Link.NavigateUri;
            }
            set
            {
                this.Control_HyperLink_Link.NavigateUri = value;
            }
        }


        public String TargetName
        {
            get
            {
                return this.Control_HyperLink_Link.TargetName;
            }
            set
            {
                this.Control_HyperLink_Link.TargetName = value;
            }
        }

        #endregion
    }
}
