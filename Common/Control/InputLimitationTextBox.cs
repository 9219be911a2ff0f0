using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// A text box that takes only the characters the camera's setting items take: printable ASCII.
    /// </summary>
    public class InputLimitationTextBox : TextBox
    {
        /// <summary>
        /// Creates the text box with the input method off and a check on pasted text.
        /// </summary>
        public InputLimitationTextBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            DataObject.AddPastingHandler(this, this.OnPasting);
        }

        /// <summary>
        /// Whether the text holds only the characters this text box takes.
        /// </summary>
        protected virtual bool IsAllowedText(string text)
        {
            foreach (char c in text)
            {
                if (c < 0x20 || 0x7E < c)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Drops typed characters that are not taken.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!this.IsAllowedText(e.Text))
            {
                e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Cancels pasting text that holds characters not taken.
        /// </summary>
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (text == null || !this.IsAllowedText(text))
            {
                e.CancelCommand();
            }
        }
    }
}
