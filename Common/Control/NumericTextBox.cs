namespace Selnevel.Common.Control
{
    /// <summary>
    /// A text box that takes only the digits 0-9.
    /// </summary>
    public class NumericTextBox : InputLimitationTextBox
    {
        /// <summary>
        /// Whether the text holds only digits.
        /// </summary>
        protected override bool IsAllowedText(string text)
        {
            foreach (char c in text)
            {
                if (c < '0' || '9' < c)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
