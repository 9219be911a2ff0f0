using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// A month/day hour:minute:second editor with spin buttons; the spin buttons change the field last focused.
    /// </summary>
    public class DateTimeEditSpinControl : UserControl
    {
        /// <summary>
        /// The lowest value of each field: month, day, hour, minute, second.
        /// </summary>
        private static readonly int[] MinValues = { 1, 1, 0, 0, 0 };

        /// <summary>
        /// The highest value of each field (the day's depends on the month).
        /// </summary>
        private static readonly int[] MaxValues = { 12, 31, 23, 59, 59 };

        /// <summary>
        /// The text boxes of the fields.
        /// </summary>
        private NumericTextBox[] fields = new NumericTextBox[5];

        /// <summary>
        /// The values of the fields.
        /// </summary>
        private int[] values;

        /// <summary>
        /// The field the spin buttons change.
        /// </summary>
        private int selectedField;

        /// <summary>
        /// Creates the editor showing the current date and time.
        /// </summary>
        public DateTimeEditSpinControl()
        {
            DateTime now = DateTime.Now;
            this.values = new int[] { now.Month, now.Day, now.Hour, now.Minute, now.Second };
            string[] separators = { "/", " ", ":", ":", null };

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            for (int i = 0; i < this.fields.Length; i++)
            {
                int index = i;
                NumericTextBox field = new NumericTextBox();
                field.MaxLength = 2;
                field.Width = 24;
                field.VerticalContentAlignment = VerticalAlignment.Center;
                field.GotKeyboardFocus += (sender, e) =>
                {
                    this.selectedField = index;
                    field.SelectAll();
                };
                field.LostFocus += (sender, e) => this.TakeValue(index, field.Text);
                this.fields[i] = field;
                panel.Children.Add(field);
                if (separators[i] != null)
                {
                    TextBlock separator = new TextBlock();
                    separator.Text = separators[i];
                    separator.Margin = new Thickness(2, 0, 2, 0);
                    separator.VerticalAlignment = VerticalAlignment.Center;
                    panel.Children.Add(separator);
                }
            }

            StackPanel spin = new StackPanel();
            RepeatButton up = new RepeatButton();
            up.Content = "\u25B2";
            up.FontSize = 6;
            up.Click += (sender, e) => this.Spin(1);
            RepeatButton down = new RepeatButton();
            down.Content = "\u25BC";
            down.FontSize = 6;
            down.Click += (sender, e) => this.Spin(-1);
            spin.Children.Add(up);
            spin.Children.Add(down);
            panel.Children.Add(spin);
            this.Content = panel;
            this.ShowValues();
        }

        /// <summary>
        /// The date and time as "MM/dd HH:mm:ss", the form the log lines are compared in.
        /// </summary>
        public string Text
        {
            get
            {
                return string.Format("{0:00}/{1:00} {2:00}:{3:00}:{4:00}", this.values[0], this.values[1], this.values[2], this.values[3], this.values[4]);
            }
        }

        /// <summary>
        /// The highest value of the field (the day's follows the month; February has 29).
        /// </summary>
        private int GetMaxValue(int index)
        {
            return index == 1 ? DateTime.DaysInMonth(2000, this.values[0]) : MaxValues[index];
        }

        /// <summary>
        /// Steps the selected field up or down, round from its highest value to its lowest.
        /// </summary>
        private void Spin(int step)
        {
            this.TakeValue(this.selectedField, this.fields[this.selectedField].Text);
            int index = this.selectedField;
            int value = this.values[index] + step;
            if (value > this.GetMaxValue(index))
            {
                value = MinValues[index];
            }
            else if (value < MinValues[index])
            {
                value = this.GetMaxValue(index);
            }
            this.values[index] = value;
            this.ShowValues();
        }

        /// <summary>
        /// Takes the typed value of a field, kept in the field's range; an empty or bad entry keeps the old value.
        /// </summary>
        private void TakeValue(int index, string text)
        {
            int value;
            if (int.TryParse(text, out value))
            {
                this.values[index] = Math.Max(MinValues[index], Math.Min(value, this.GetMaxValue(index)));
            }
            this.ShowValues();
        }

        /// <summary>
        /// Shows the values in the fields, the day kept within the month.
        /// </summary>
        private void ShowValues()
        {
            this.values[1] = Math.Min(this.values[1], this.GetMaxValue(1));
            for (int i = 0; i < this.fields.Length; i++)
            {
                this.fields[i].Text = this.values[i].ToString("00");
            }
        }
    }
}
