/*
 * Provides a six-field date-and-time editor made of text boxes for year, month, day, hour, minute
 * and second, kept in zero-padded text form and read back as a formatted string or a DateTime.
 * Input comes from up/down repeat buttons, arrow keys, Enter and lost focus. Each path parses the
 * text of the box concerned, steps or keeps the number, and passes it to FormatYearToString,
 * FormatDateToString or FormatTimeToString. Those three wrap or clamp the value into range and may
 * also lower the day box to fit the chosen month and year. TimePreviewKeyDown limits typed keys to
 * unshifted digits and editing keys, and IsNumber/IsNumberKey are the shared checks behind these
 * paths.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Selnevel.RecordedVideoUtility.UI
{
    public partial class YearsDateTimeEditSpinControl : UserControl
    {
        #region Declaration of Variable Definitions

        /// <summary>
        /// Instance field, so it holds the year current when the control is built, for example
        /// "2024"; it is used both as the initial year and as the fallback whenever the year text
        /// is not numeric.
        /// </summary>
        private readonly string IDS_YEAR_DEFVAL = DateTime.Now.Year.ToString();
        /// <summary>
        /// Reset text for hour, minute and second, and for any box reset by OnUpDownKeyPressed when
        /// its text is not numeric.
        /// </summary>
        private const string IDS_MINVAL = "00";
        /// <summary>
        /// Reset text for month and day, which have no zero value.
        /// </summary>
        private const string IDS_DATE_MINVAL = "01";

        #endregion

        #region Constant Fields

        /// <summary>
        /// Year/month/day hour:minute:second order used by Text, for example "2024/03/05 09:07:00".
        /// </summary>
        private const string DATE_TIME_FORMAT = "{0}/{1}/{2} {3}:{4}:{5}";
        private const int SPIN_UP = -1;
        private const int SPIN_DOWN = 1;
        private const int SPIN_RESET = 0;
        /// <summary>
        /// Year bounds applied by FormatYearToString; MIN_YEAR is also the base added to one- or
        /// two-digit years.
        /// </summary>
        private const int MAX_YEAR = 9999;
        private const int MIN_YEAR = 2000;
        private const int MAX_MONTH = 12;
        private const int MAX_DAY_31 = 31;
        private const int MAX_DAY_30 = 30;
        private const int MAX_DAY_FEBRUARY = 28;
        private const int MAX_DAY_FEBRUARY_LEAP_YEAR = 29;
        /// <summary>
        /// Used as exclusive upper bounds: hours run 0 to MAX_HOUR - 1 (23), and minutes and
        /// seconds run 0 to MAX_MINSEC - 1 (59).
        /// </summary>
        private const int MAX_HOUR = 24;
        private const int MAX_MINSEC = 60;
        private const int ZERO = 0;
        private const int ONE = 1;

        #endregion

        #region Properties

        public string Year
        {
            get
            {
                return txtYear.Text;
            }
            set
            {
                txtYear.Text = value;
            }
        }

        public string Month
        {
            get
            {
                return txtMonth.Text;
            }
            set
            {
                txtMonth.Text = value;
            }
        }

        public string Day
        {
            get
            {
                return txtDay.Text;
            }
            set
            {
                txtDay.Text = value;
            }
        }

        public string Hour
        {
            get
            {
                return txtHour.Text;
            }
            set
            {
                txtHour.Text = value;
            }
        }

        public string Minute
        {
            get
            {
                return txtMinute.Text;
            }
            set
            {
                txtMinute.Text = value;
            }
        }

        public string Seconds
        {
            get
            {
                return txtSeconds.Text;
            }
            set
            {
                txtSeconds.Text = value;
            }
        }
        /// <summary>
        /// Joins the six box texts as they stand, with no parsing, so whatever padding or partial
        /// input is in the boxes shows up unchanged.
        /// </summary>
        public string Text
        {
            get
            {
                return String.Format(DATE_TIME_FORMAT, txtYear.Text, txtMonth.Text, txtDay.Text, txtHour.Text, txtMinute.Text, txtSeconds.Text);
            }
        }

        public DateTime DateTime
        {
            get
            {
                // Convert.ToInt32 throws FormatException on non-numeric text, and the DateTime
                // constructor throws ArgumentOutOfRangeException for an impossible combination.
                // Callers therefore depend on the boxes having been normalised first.
                DateTime dateTime = new DateTime(Convert.ToInt32(this.Year),
                                                Convert.ToInt32(this.Month),
                                                Convert.ToInt32(this.Day),
                                                Convert.ToInt32(this.Hour),
                                                Convert.ToInt32(this.Minute),
                                                Convert.ToInt32(this.Seconds)
                                                );
                return dateTime;
            }
        }
        #endregion

        #region Constructor of YearsDateTimeEditSpinControl Class

        /// <summary>
        /// Constructor
        /// </summary>
        public YearsDateTimeEditSpinControl()
            : base()
        {
            InitializeComponent();
            // Starts at January 1 of the current year, 00:00:00; InitializeComponent must run
            // first because it creates the text boxes.
            txtYear.Text = IDS_YEAR_DEFVAL;
            txtMonth.Text = IDS_DATE_MINVAL;
            txtDay.Text = IDS_DATE_MINVAL;
            txtHour.Text = IDS_MINVAL;
            txtMinute.Text = IDS_MINVAL;
            txtSeconds.Text = IDS_MINVAL;
        }

        #endregion
        #region RoutedEvent Handler

        #region Control_RepeatButton_Up_Click

        /// <summary>
        /// Key Up button event
        /// </summary>
        /// <param name="sender">
        /// sender of the event
        /// </param>
        /// <param name="e">
        /// route event arguments
        /// </param>
        private void Control_RepeatButton_Up_Click(object sender, RoutedEventArgs e)
        {
            // If any one of the six boxes is not numeric, no step is taken. Only the focused box
            // is reset to its default, and the press ends there.
            if (!CheckValues())
            {
                if (txtSeconds.IsFocused == true)
                {
                    txtSeconds.Text = IDS_MINVAL;
                }
                else if (txtMinute.IsFocused == true)
                {
                    txtMinute.Text = IDS_MINVAL;
                }
                else if (txtHour.IsFocused == true)
                {
                    txtHour.Text = IDS_MINVAL;
                }
                else if (txtDay.IsFocused == true)
                {
                    txtDay.Text = IDS_DATE_MINVAL;
                }
                else if (txtMonth.IsFocused == true)
                {
                    txtMonth.Text = IDS_DATE_MINVAL;
                }
                else
                {
                    // Reached when none of the other five boxes has focus, so a click with no box
                    // focused acts on the year.
                    txtYear.Text = IDS_YEAR_DEFVAL;
                }
                return;
            }

            // The chain tests focus from seconds up to month, and the year is the fallback, so
            // exactly one field is stepped per click.
            int iValue;
            if (txtSeconds.IsFocused == true)
            {
                if (int.TryParse(txtSeconds.Text, out iValue))
                {
                    // The incremented value wraps past 59 back to 0, so "59" becomes "00" and "08"
                    // becomes "09".
                    txtSeconds.Text = FormatTimeToString(++iValue, false);
                }
                txtSeconds.SelectAll();
            }
            else if (txtMinute.IsFocused == true)
            {
                if (int.TryParse(txtMinute.Text, out iValue))
                {
                    txtMinute.Text = FormatTimeToString(++iValue, false);
                }
                txtMinute.SelectAll();
            }
            else if (txtHour.IsFocused == true)
            {
                if (int.TryParse(txtHour.Text, out iValue))
                {
                    // Hours wrap at 24: "23" steps to "00".
                    txtHour.Text = FormatTimeToString(++iValue, true);
                }
                txtHour.SelectAll();
            }
            else if (txtDay.IsFocused == true)
            {
                if (int.TryParse(txtDay.Text, out iValue))
                {
                    // The day wraps against the current month's length, so "31" in month "04"
                    // exceeds 30 and becomes "01".
                    txtDay.Text = FormatDateToString(++iValue, false);
                }
                txtDay.SelectAll();
            }
            else if (txtMonth.IsFocused == true)
            {
                if (int.TryParse(txtMonth.Text, out iValue))
                {
                    // The month wraps from 13 to 1. FormatDateToString may also lower the day box,
                    // for example to "30" when moving from March 31 into April.
                    txtMonth.Text = FormatDateToString(++iValue, true);
                }
                // Focus is set again on the month and year paths before selecting, so the box
                // shows its text selected after the button press.
                txtMonth.Focus();
                txtMonth.SelectAll();
            }
            else
            {
                if (int.TryParse(txtYear.Text, out iValue))
                {
                    // Stepping at the bounds stays put: 9999 + 1 is clamped back to 9999, and 2000
                    // - 1 is raised back to 2000.
                    txtYear.Text = FormatYearToString(++iValue);

                }
                txtYear.Focus();
                txtYear.SelectAll();
            }
        }

        #endregion

        #region Control_RepeatButton_Down_Click

        /// <summary>
        /// Key Down button event
        /// </summary>
        /// <param name="sender">
        /// sender of the event
        /// </param>
        /// <param name="e">
        /// route event arguments
        /// </param>
        private void Control_RepeatButton_Down_Click(object sender, RoutedEventArgs e)
        {
            // Same reset-only rule as the up button: a non-numeric box anywhere blocks stepping,
            // and only the focused field is reset.
            if (!CheckValues())
            {
                if (txtSeconds.IsFocused == true)
                {
                    txtSeconds.Text = IDS_MINVAL;
                }
                else if (txtMinute.IsFocused == true)
                {
                    txtMinute.Text = IDS_MINVAL;
                }
                else if (txtHour.IsFocused == true)
                {
                    txtHour.Text = IDS_MINVAL;
                }
                else if (txtDay.IsFocused == true)
                {
                    txtDay.Text = IDS_DATE_MINVAL;
                }
                else if (txtMonth.IsFocused == true)
                {
                    txtMonth.Text = IDS_DATE_MINVAL;
                }
                else
                {
                    txtYear.Text = IDS_YEAR_DEFVAL;
                }
                return;
            }

            int iValue;
            if (txtSeconds.IsFocused == true)
            {
                if (int.TryParse(txtSeconds.Text, out iValue))
                {
                    // Decrementing below 0 wraps to 59, so "00" becomes "59".
                    txtSeconds.Text = FormatTimeToString(--iValue, false);
                }
                txtSeconds.SelectAll();
            }
            else if (txtMinute.IsFocused == true)
            {
                if (int.TryParse(txtMinute.Text, out iValue))
                {
                    txtMinute.Text = FormatTimeToString(--iValue, false);
                }
                txtMinute.SelectAll();
            }
            else if (txtHour.IsFocused == true)
            {
                if (int.TryParse(txtHour.Text, out iValue))
                {
                    // Hours wrap downward from "00" to "23".
                    txtHour.Text = FormatTimeToString(--iValue, true);
                }
                txtHour.SelectAll();
            }
            else if (txtDay.IsFocused == true)
            {
                if (int.TryParse(txtDay.Text, out iValue))
                {
                    // Day 1 minus one wraps to the last day of the month shown, for example "29"
                    // for month "02" in a leap year.
                    txtDay.Text = FormatDateToString(--iValue, false);
                }
                txtDay.SelectAll();
            }
            else if (txtMonth.IsFocused == true)
            {
                if (int.TryParse(txtMonth.Text, out iValue))
                {
                    // Month "01" minus one wraps to "12"; the day is then checked against
                    // December's 31 days.
                    txtMonth.Text = FormatDateToString(--iValue, true);
                }
                txtMonth.Focus();
                txtMonth.SelectAll();
            }
            else
            {
                if (int.TryParse(txtYear.Text, out iValue))
                {
                    // With the year at 2000, the decrement gives 1999, which is below MIN_YEAR and
                    // is raised back to 2000.
                    txtYear.Text = FormatYearToString(--iValue);

                }
                txtYear.Focus();
                txtYear.SelectAll();
            }
        }

        #endregion

        #endregion

        #region Method

        #region CheckValues

        /// <summary>
        /// Check TextBox Values is Number
        /// </summary>
        private bool CheckValues()
        {
            // Requires all six boxes to be non-empty and made only of numeric characters; a single
            // empty box makes the whole check fail.
            if (IsNumber(txtYear.Text) && IsNumber(txtMonth.Text) && IsNumber(txtDay.Text) && IsNumber(txtHour.Text) && IsNumber(txtMinute.Text) && IsNumber(txtSeconds.Text))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region FormatTimeToString

        /// <summary>
        /// Transform the TextBox value by time scope.
        /// </summary>
        /// <param name="value">The value of TextBox.</param>
        private string FormatTimeToString(int value, bool isHour)
        {
            // For hours, 24 or more wraps to 0; a value already in 0..23 then passes through the
            // minute/second check below without change.
            if (isHour && value > MAX_HOUR - 1)
            {
                value = 0;
            }

            // Only a negative hour takes this branch; every other value, hours included, falls
            // into the 0..59 wrap.
            if (isHour && value < 0)
            {
                value = MAX_HOUR - 1;
            }
            else
            {
                // Minutes and seconds: 60 or more wraps to 0 and negatives wrap to 59, so a typed
                // "75" normalises to "00", not "15".
                if (value > MAX_MINSEC - 1)
                {
                    value = 0;
                }
                if (value < 0)
                {
                    value = MAX_MINSEC - 1;
                }
            }

            // Pads single digits to two characters, for example 7 becomes "07".
            if (value < 10)
            {
                return String.Concat(ZERO.ToString(), value.ToString());
            }
            else
            {
                return value.ToString();
            }
        }
        #endregion

        #region FormatDateToString

        /// <summary>
        /// Transform the TextBox value by date 
        /// </summary>
        /// <param name="value">The value of TextBox.</param>
        private string FormatDateToString(int value, bool isMonth)
        {
            #region get max day of this month

            // February's limit comes from the year box, 29 in a leap year such as 2024 and 28
            // otherwise, or 28 when the year text does not parse.
            int iMaxDay = MAX_DAY_FEBRUARY;
            int iYear = 0;
            // DateTime.IsLeapYear throws ArgumentOutOfRangeException for years outside 1..9999, so
            // this relies on the year box holding a normalised year.
            if (int.TryParse(this.txtYear.Text, out iYear))
            {
                if (DateTime.IsLeapYear(iYear))
                {
                    iMaxDay = MAX_DAY_FEBRUARY_LEAP_YEAR;
                }
            }

            #endregion

            if (isMonth)
            {
                #region Mouth
                // The month wraps at both ends: 13 becomes 1 and 0 becomes 12.
                if (value > MAX_MONTH)
                {
                    value = 1;
                }

                if (value < 1)
                {
                    value = MAX_MONTH;
                }

                int day = 0;
                // After a month change, the existing day is lowered to fit the new month. For
                // example, day 31 moved to month 2 in a non-leap year becomes "28". Shorter days
                // are left as they are.
                if (int.TryParse(this.txtDay.Text, out day))
                {
                    // April, June, September and November have 30 days, February uses iMaxDay, and
                    // every other month keeps the 31-day cap.
                    switch (value)
                    {
                        case 2:
                            if (day > iMaxDay)
                            {
                                this.txtDay.Text = iMaxDay.ToString();
                            }
                            break;
                        case 4:
                        case 6:
                        case 9:
                        case 11:
                            if (day > MAX_DAY_30)
                            {
                                this.txtDay.Text = MAX_DAY_30.ToString();
                            }
                            break;
                        default:
                            if (day > MAX_DAY_31)
                            {
                                this.txtDay.Text = MAX_DAY_31.ToString();
                            }
                            break;
                    }
                }
                else
                {
                    // A non-numeric day is replaced with "01" as a side effect of editing the
                    // month.
                    this.txtDay.Text = IDS_DATE_MINVAL;
                }
                #endregion
            }
            else
            {
                #region day
                int dayValue = 0;
                // The month is matched by its exact text, so the zero-padded forms written by this
                // control pick February and the 30-day months; any other text gets 31 days.
                if (this.txtMonth.Text == "02")
                {
                    dayValue = iMaxDay;
                }
                else if (this.txtMonth.Text == "04"
                  || this.txtMonth.Text == "06"
                  || this.txtMonth.Text == "09"
                  || this.txtMonth.Text == "11")
                {
                    dayValue = MAX_DAY_30;
                }
                else
                {
                    dayValue = MAX_DAY_31;
                }

                // The day wraps within the month: one past the last day becomes 1, so 32 in a
                // 31-day month becomes 1.
                if (value > dayValue)
                {
                    value = 1;
                }

                // Zero or a negative day wraps to the month's last day, so 0 in February of a leap
                // year becomes 29.
                if (value < 1)
                {
                    value = dayValue;
                }
                #endregion
            }
            if (value < 10)
            {
                return String.Concat(ZERO.ToString(), value.ToString());
            }
            else
            {
                return value.ToString();
            }
        }
        #endregion

        #region FormatYearToString

        /// <summary>
        /// Transform the TextBox value by year 
        /// </summary>
        /// <param name="value">The value of TextBox.</param>
        private string FormatYearToString(int value)
        {
            int month = 0;
            int day = 0;
            int iMaxDay = MAX_DAY_FEBRUARY;

            // One- or two-digit years are read as offsets from 2000, so "24" becomes 2024 and "0"
            // becomes 2000. Negative values and 100..1999 fall to the next branch and become 2000.
            if (value >= 0 && value < 100)
            {
                value = value + MIN_YEAR;
            }
            else if (value < MIN_YEAR)
            {
                value = MIN_YEAR;
            }
            else if (value > MAX_YEAR)
            {
                value = MAX_YEAR;
            }

            // The leap-year test uses the clamped year, so changing the year from 2024 to 2025 can
            // lower a February 29 to 28 below.
            if (DateTime.IsLeapYear(value))
            {
                iMaxDay = MAX_DAY_FEBRUARY_LEAP_YEAR;
            }

            // The day is clamped to the month only when both month and day parse; a non-numeric
            // day is reset to "01", and a non-numeric month leaves the day untouched.
            if (int.TryParse(this.txtMonth.Text, out month))
            {
                if (int.TryParse(this.txtDay.Text, out day))
                {
                    switch (month)
                    {
                        case 2:
                            if (day > iMaxDay)
                            {
                                this.txtDay.Text = iMaxDay.ToString();
                            }
                            break;
                        case 4:
                        case 6:
                        case 9:
                        case 11:
                            if (day > MAX_DAY_30)
                            {
                                this.txtDay.Text = MAX_DAY_30.ToString();
                            }
                            break;
                        default:
                            if (day > MAX_DAY_31)
                            {
                                this.txtDay.Text = MAX_DAY_31.ToString();
                            }
                            break;
                    }
                }
                else
                {
                    this.txtDay.Text = IDS_DATE_MINVAL;
                }

            }

            // Returned without padding, as the value is always in 2000..9999 here.
            return value.ToString();
        }
        #endregion

        #region OnGotKeyboardFocus

        /// <summary>
        /// when focus textbox will set select all text,set focus textbox text all selected.
        /// </summary>
        /// <param name="sender">
        /// sender of the event
        /// </param>
        /// <param name="e">
        /// route event arguments
        /// </param>
        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
        #endregion

        #region ControlPreviewKeyDown

        /// <summary>
        /// Keyboard input events
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">route event arguments</param>
        private void TimePreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // With an IME active, WPF reports Key.ImeProcessed, and the physical key is in
            // ImeProcessedKey, so digits and arrows still work in that mode.
            Key key = System.Windows.Input.Key.None;
            if (e.Key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }
            else
            {
                key = e.Key;
            }

            switch (key)
            {
                // Up、Down key
                case Key.Up:
                case Key.Down:
                    // Steps the value first, then normalises. The order matters because the step
                    // works on the raw typed text.
                    this.OnUpDownKeyPressed(sender, key);
                    TextBox tb = sender as TextBox;
                    if (tb != null)
                    {
                        // Raising LostFocusEvent runs the box's LostFocus handlers without moving
                        // focus, so a handler such as TimeLostFocus can normalise the stepped text
                        // in place.
                        tb.RaiseEvent(new RoutedEventArgs(TextBox.LostFocusEvent));
                        tb.SelectAll();
                        // Marked handled so the arrow key does not also move the caret or focus
                        // after the value has been replaced.
                        e.Handled = true;
                    }
                    break;

                // Enter、Return key input，
                case Key.Return:
                    TextBox txtBox = sender as TextBox;
                    if (txtBox != null)
                    {
                        // Enter normalises the current text the same way as leaving the box, but
                        // without stepping.
                        txtBox.RaiseEvent(new RoutedEventArgs(TextBox.LostFocusEvent));
                        txtBox.SelectAll();
                        e.Handled = true;
                    }
                    break;

                // Backspace、Delete、Insert、LeftArrow、RightArrow(Home，End，Tab，ESC) key input
                case Key.Back:
                case Key.Left:
                case Key.Right:
                case Key.Tab:
                case Key.Escape:
                case Key.End:
                case Key.Home:
                case Key.Insert:
                case Key.Delete:
                // Navigation and editing keys, and Shift itself, pass through to the text box
                // untouched.
                case Key.LeftShift:
                case Key.RightShift:
                    break;

                default:
                    //Disable input for the Key of Capital
                    bool IsCapital = ((Keyboard.IsKeyDown(Key.LeftShift) == true) || (Keyboard.IsKeyDown(Key.RightShift) == true));

                    // Any key other than a main-row or keypad digit is swallowed. A digit is also
                    // swallowed while either Shift is held, since Shift with a top-row digit types
                    // a symbol.
                    if ((YearsDateTimeEditSpinControl.IsNumberKey(key) == false) || ((IsCapital == true) && (YearsDateTimeEditSpinControl.IsNumberKey(key) == true)))
                    {
                        e.Handled = true;
                    }

                    break;
            }
        }
        #endregion

        #region OnUpDownKeyPressed

        /// <summary>
        /// Increment or decrement the TextBox value 
        /// </summary>
        ///<param name="sender">
        /// sender of the event
        /// </param>
        /// <param name="key">the key pressed</param>
        private void OnUpDownKeyPressed(object sender, Key key)
        {
            TextBox txtBox = sender as TextBox;
            if (txtBox != null)
            {
                // A non-numeric box becomes "00" whatever the field. After the LostFocus
                // normalisation in TimePreviewKeyDown, that reads as year 2000, month 12 (0
                // wraps), a day equal to the month's last day, or time 00.
                if (IsNumber(txtBox.Text))
                {
                    int value = 0;
                    // The parse result is ignored. Text that passes IsNumber but does not fit an
                    // int leaves value at 0, so the step starts from 0.
                    int.TryParse(txtBox.Text, out value);

                    // when up key is pressed
                    if (key == Key.Up)
                    {
                        // Boxes are identified by reference. Any box that is not year, month, day
                        // or hour is treated as minute or second with the 0..59 range.
                        if (txtBox.Equals(this.txtYear))
                        {
                            txtBox.Text = FormatYearToString(++value);
                        }
                        else if (txtBox.Equals(this.txtMonth))
                        {
                            txtBox.Text = FormatDateToString(++value, true);
                        }
                        else if (txtBox.Equals(this.txtDay))
                        {
                            txtBox.Text = FormatDateToString(++value, false);
                        }
                        else if (txtBox.Equals(this.txtHour))
                        {
                            txtBox.Text = FormatTimeToString(++value, true);
                        }
                        else
                        {
                            txtBox.Text = FormatTimeToString(++value, false);
                        }
                    }
                    // when down key is pressed
                    else if (key == Key.Down)
                    {
                        if (txtBox.Equals(this.txtYear))
                        {
                            txtBox.Text = FormatYearToString(--value);
                        }
                        else if (txtBox.Equals(this.txtMonth))
                        {
                            txtBox.Text = FormatDateToString(--value, true);
                        }
                        else if (txtBox.Equals(this.txtDay))
                        {
                            txtBox.Text = FormatDateToString(--value, false);
                        }
                        else if (txtBox.Equals(this.txtHour))
                        {
                            txtBox.Text = FormatTimeToString(--value, true);
                        }
                        else
                        {
                            txtBox.Text = FormatTimeToString(--value, false);
                        }
                    }
                }
                else
                {
                    txtBox.Text = IDS_MINVAL;
                }
            }
        }
        #endregion

        #region TimeLostFocus

        /// <summary>
        /// when focus textbox will set select all text,set focus textbox text all selected.
        /// </summary>
        /// <param name="sender">
        /// sender of the event
        /// </param>
        /// <param name="e">
        /// route event arguments
        /// </param>
        private void TimeLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            if (txtBox != null)
            {
                // Normalises the typed value without stepping: year "5" becomes "2005", month "13"
                // becomes "01", hour "7" becomes "07", and day "31" in month "02" becomes "01".
                if (IsNumber(txtBox.Text))
                {
                    int iValue = 0;
                    // As in OnUpDownKeyPressed, digit text too long for an int leaves iValue at 0
                    // and is normalised as 0.
                    int.TryParse(txtBox.Text, out iValue);

                    if (txtBox.Equals(this.txtYear))
                    {
                        txtBox.Text = FormatYearToString(iValue);
                    }
                    else if (txtBox.Equals(this.txtMonth))
                    {
                        txtBox.Text = FormatDateToString(iValue, true);
                    }
                    else if (txtBox.Equals(this.txtDay))
                    {
                        txtBox.Text = FormatDateToString(iValue, false);
                    }
                    else if (txtBox.Equals(this.txtHour))
                    {
                        txtBox.Text = FormatTimeToString(iValue, true);
                    }
                    else
                    {
                        txtBox.Text = FormatTimeToString(iValue, false);
                    }
                }
                else
                {
                    // Non-numeric or empty text falls back per field: the current year, "01" for
                    // month and day, and "00" for time fields.
                    if (txtBox.Equals(this.txtYear))
                    {
                        txtBox.Text = IDS_YEAR_DEFVAL;
                    }
                    else if (txtBox.Equals(this.txtMonth) || txtBox.Equals(this.txtDay))
                    {
                        txtBox.Text = IDS_DATE_MINVAL;
                    }
                    else
                    {
                        txtBox.Text = IDS_MINVAL;
                    }
                }

            }
        }
        #endregion

        #region IsNumberKey
        /// <summary>
        /// judge whether input key is number[0..9]
        /// </summary>
        ///<param name="key">
        /// The pressed char.
        /// </param>
        public static bool IsNumberKey(Key key)
        {
            // Relies on the Key enum placing D0..D9 and NumPad0..NumPad9 as two runs of
            // consecutive values; anything below D0, between D9 and NumPad0, or above NumPad9 is
            // not a digit.
            int iKeyValue = (int)key;
            if (((iKeyValue < (int)Key.D0)
                || ((iKeyValue > (int)Key.D9) && (iKeyValue < (int)Key.NumPad0))
                || (iKeyValue > (int)Key.NumPad9)))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region IsNumber
        /// <summary>
        /// judge whether string is number string
        /// </summary>
        ///<param name="strNum">
        /// The string value to test.
        /// </param>
        public static bool IsNumber(string strNum)
        {
            // Null and empty strings are not numbers, which is why an emptied box counts as
            // invalid in CheckValues and the LostFocus handler.
            if (string.IsNullOrEmpty(strNum) == false)
            {
                //if not empty,then test each charater
                for (int i = 0; i < strNum.Length; i++)
                {
                    // char.IsNumber accepts any Unicode numeric character, not only ASCII 0-9, so
                    // such text can pass here and still fail int.TryParse later.
                    if (char.IsNumber(strNum, i) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        #endregion
        #endregion
    }
}
