/*
 * Shows a localized licence text with Accept and Not Accept buttons, stores the choice as a
 * ShowEULA registry DWORD, and reports it through Closed. IsAgreement reads that stored choice
 * back, and acceptance is stored as 0, so a later run can skip the dialog.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Selnevel.Common.Tools;
using Selnevel.AdminTool.AdminCommon.Properties;

namespace Selnevel.AdminTool.AdminCommon
{
    public partial class EULAControl : UserControl
    {
        public delegate void ClosedDelegate(bool isAccept);
        public event ClosedDelegate Closed;

        public const string REGISTRY_KEY_NAME = "ShowEULA";


        public EULAControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This returns true without checking the registry when the browser source is not a local
        /// file; otherwise only a stored Int32 of 0 counts as agreement.
        /// </summary>
        public Boolean IsAgreement
        {
            get
            {
                if (BrowserInteropHelper.Source != null && !BrowserInteropHelper.Source.IsFile)
                {
                    return true;
                }

                Object val = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_NAME);
                if (val != null && val is Int32 && (Int32)val == 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// An empty argument falls back to the UI culture's two-letter code; for example "fr"
        /// becomes "FR", selects VBTools_F, and then formats the font and button resource keys with
        /// "FR". Any unlisted code is reset to "EN", so the key lookups stay on existing resources.
        /// </summary>
        public void SetDisplayLang(String langMode)
        {
            if (String.IsNullOrEmpty(langMode))
            {
                langMode = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            }

            langMode = langMode.ToUpper();

            switch (langMode)
            {
                case "JA":
                    this.Control_TextBox_EULA.Text = Properties.Resources.VBTools_J;
                    break;
                case "FR":
                    this.Control_TextBox_EULA.Text = Properties.Resources.VBTools_F;
                    break;
                case "IT":
                    this.Control_TextBox_EULA.Text = Properties.Resources.VBTools_I;
                    break;
                case "DE":
                    this.Control_TextBox_EULA.Text = Properties.Resources.VBTools_G;
                    break;
                case "ES":
                    this.Control_TextBox_EULA.Text = Properties.Resources.VBTools_S;
                    break;
                default:
                    langMode = "EN";
                    this.Control_TextBox_EULA.Text = Properties.Resources.VBTools_E;
                    break;
            }

            String keyFormat = (String)this.FindResource("Other_KeyFormat");

            FontFamily ff = new FontFamily((String)this.FindResource(String.Format(keyFormat, "Other_FontFamily", langMode)));
            this.FontFamily = ff;

            this.Control_Button_Accept.Content = (String)this.FindResource(String.Format(keyFormat, "Other_Accept", langMode));
            this.Control_Button_NotAccept.Content = (String)this.FindResource(String.Format(keyFormat, "Other_NotAccept", langMode));
        }

        private void Control_Button_Accept_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons appear to share this handler, and the sender's Name decides the result:
            // Accept writes 0, anything else writes 1.
            Boolean isAccept = sender is Button && (((Button)sender).Name.Equals(this.Control_Button_Accept.Name));
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_NAME, isAccept ? 0 : 1, Microsoft.Win32.RegistryValueKind.DWord);

            if (Closed != null)
            {
                Closed(isAccept);
            }

        }
    }
}
