using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// The tools' message box: modal, top-most and modeless messages, a message with its error detail
    /// behind a button, and the H.264 licence; every open one can be closed at once.
    /// </summary>
    public class MessageBoxEx
    {
        /// <summary>
        /// The licence text of the H.264 decoder, shown before in-app H.264 playback is enabled.
        /// </summary>
        private const string H264LicenseText =
            "THIS PRODUCT IS LICENSED UNDER THE AVC PATENT PORTFOLIO LICENSE FOR THE PERSONAL USE OF A CONSUMER "
            + "OR OTHER USES IN WHICH IT DOES NOT RECEIVE REMUNERATION TO (i) ENCODE VIDEO IN COMPLIANCE WITH THE "
            + "AVC STANDARD (\"AVC VIDEO\") AND/OR (ii) DECODE AVC VIDEO THAT WAS ENCODED BY A CONSUMER ENGAGED IN A "
            + "PERSONAL ACTIVITY AND/OR WAS OBTAINED FROM A VIDEO PROVIDER LICENSED TO PROVIDE AVC VIDEO. NO LICENSE "
            + "IS GRANTED OR SHALL BE IMPLIED FOR ANY OTHER USE. ADDITIONAL INFORMATION MAY BE OBTAINED FROM MPEG LA, "
            + "L.L.C. SEE HTTP://WWW.MPEGLA.COM\n\nDo you accept this license?";

        /// <summary>
        /// The message windows open now.
        /// </summary>
        private readonly List<Window> windows = new List<Window>();

        /// <summary>
        /// The modeless message window open now, or null.
        /// </summary>
        private Window modelessWindow;

        /// <summary>
        /// The title of the message windows.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Shows a message and waits for its answer.
        /// </summary>
        public MessageBoxResult Show(string text, MessageBoxButton button, MessageBoxImage image)
        {
            // Shown on the calling thread, or on the application's thread when called from
            // elsewhere; the caller blocks until a button is pressed or the window is closed.
            return this.Invoke(() => this.ShowDialog(this.CreateWindow(text, button, image, null, null, null), false));
        }

        /// <summary>
        /// Shows a message above every other window and waits for its answer.
        /// </summary>
        public MessageBoxResult ShowTopMost(string text, MessageBoxButton button, MessageBoxImage image)
        {
            return this.Invoke(() => this.ShowDialog(this.CreateWindow(text, button, image, null, null, null), true));
        }

        /// <summary>
        /// Shows a message without waiting; it replaces the modeless message shown before.
        /// </summary>
        public MessageBoxResult ShowModeless(string text, MessageBoxButton button, MessageBoxImage image)
        {
            // Runs on the application's thread, so the Closed handler and the modelessWindow field
            // are only touched from that thread.
            return this.Invoke(() =>
            {
                // Closes the earlier modeless window first, so at most one is open at a time.
                this.HideModeless();
                Window window = this.CreateWindow(text, button, image, null, null, null);
                window.Closed += (sender, e) =>
                {
                    // A window whose close comes late must not clear the window that replaced it,
                    // so only the current one resets the field.
                    if (this.modelessWindow == window)
                    {
                        this.modelessWindow = null;
                    }
                };
                this.modelessWindow = window;
                window.Show();
                // The answer is never reported, because the call does not wait for the user.
                return MessageBoxResult.None;
            });
        }

        /// <summary>
        /// Shows an error message with its detail behind a button.
        /// </summary>
        public void ShowExcept(string text, MessageBoxImage image, string errorInfo)
        {
            this.ShowExcept(text, image, errorInfo, "Details", "OK");
        }

        /// <summary>
        /// Shows an error message with its detail behind a button, with the given button texts.
        /// </summary>
        public void ShowExcept(string text, MessageBoxImage image, string errorInfo, string showExceptionButtonText, string okButtonText)
        {
            this.Invoke(() => this.ShowDialog(this.CreateWindow(text, MessageBoxButton.OK, image, errorInfo, showExceptionButtonText, okButtonText), false));
        }

        /// <summary>
        /// Shows the H.264 licence and asks whether the user accepts it (Yes or No).
        /// </summary>
        public MessageBoxResult ShowH264EULA()
        {
            return this.Invoke(() => this.ShowDialog(this.CreateWindow(H264LicenseText, MessageBoxButton.YesNo, MessageBoxImage.Information, null, null, null), false));
        }

        /// <summary>
        /// Closes every open message window.
        /// </summary>
        public void HideAll()
        {
            this.Invoke(() =>
            {
                // The copy is needed because Close raises Closed, which removes the window from
                // the list during the loop.
                foreach (Window window in this.windows.ToArray())
                {
                    window.Close();
                }
                return MessageBoxResult.None;
            });
        }

        /// <summary>
        /// Closes the modeless message window.
        /// </summary>
        public void HideModeless()
        {
            this.Invoke(() =>
            {
                if (this.modelessWindow != null)
                {
                    this.modelessWindow.Close();
                }
                return MessageBoxResult.None;
            });
        }

        /// <summary>
        /// Runs the action on the application's thread.
        /// </summary>
        private MessageBoxResult Invoke(Func<MessageBoxResult> action)
        {
            Application application = Application.Current;
            // Without an application, or already on its thread, the action runs directly;
            // otherwise Dispatcher.Invoke blocks until it finishes and returns its result as an
            // object.
            if (application != null && !application.Dispatcher.CheckAccess())
            {
                return (MessageBoxResult)application.Dispatcher.Invoke(action);
            }
            return action();
        }

        /// <summary>
        /// Shows the window modally and returns the button pressed.
        /// </summary>
        private MessageBoxResult ShowDialog(Window window, bool topMost)
        {
            window.Topmost = topMost;
            window.ShowDialog();
            // Tag holds the pressed button's result, or the default set in CreateWindow when the
            // window was closed another way.
            return (MessageBoxResult)window.Tag;
        }

        /// <summary>
        /// Creates a message window: icon, text, the buttons and, given errorInfo, the detail button.
        /// Its Tag holds the button pressed.
        /// </summary>
        private Window CreateWindow(string text, MessageBoxButton button, MessageBoxImage image, string errorInfo, string showExceptionButtonText, string okButtonText)
        {
            Window window = new Window();
            window.Title = this.Caption ?? string.Empty;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.NoResize;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowInTaskbar = false;
            // Caps the width so that SizeToContent lets long text wrap instead of growing the
            // window.
            window.MaxWidth = 640;
            // The result when the window is closed without a button: OK for OK, No for YesNo,
            // Cancel for every other choice.
            window.Tag = button == MessageBoxButton.OK ? MessageBoxResult.OK
                : button == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
            Application application = Application.Current;
            // Owned by the main window only while it is visible, so the message centres on it and
            // stays above it; otherwise it centres on the screen.
            if (application != null && application.MainWindow != null && application.MainWindow != window && application.MainWindow.IsVisible)
            {
                window.Owner = application.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(12);
            DockPanel message = new DockPanel();
            // Only Error, Warning and Information get an icon; any other image shows the text
            // alone.
            string icon = image == MessageBoxImage.Error ? "\u26D4" : image == MessageBoxImage.Warning ? "\u26A0"
                : image == MessageBoxImage.Information ? "\u2139" : null;
            if (icon != null)
            {
                TextBlock iconBlock = new TextBlock();
                iconBlock.Text = icon;
                iconBlock.FontSize = 28;
                iconBlock.Margin = new Thickness(0, 0, 12, 0);
                message.Children.Add(iconBlock);
            }
            TextBlock textBlock = new TextBlock();
            textBlock.Text = text;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            message.Children.Add(textBlock);
            panel.Children.Add(message);

            TextBox detail = null;
            if (errorInfo != null)
            {
                detail = new TextBox();
                detail.Text = errorInfo;
                detail.IsReadOnly = true;
                detail.TextWrapping = TextWrapping.Wrap;
                detail.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                detail.MaxHeight = 240;
                detail.Margin = new Thickness(0, 12, 0, 0);
                // Starts collapsed, so the window first sizes to the message only; showing it
                // grows the window, with a scroll bar past 240.
                detail.Visibility = Visibility.Collapsed;
                panel.Children.Add(detail);
            }

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(0, 12, 0, 0);
            if (detail != null)
            {
                Button detailButton = new Button();
                detailButton.Content = showExceptionButtonText;
                detailButton.MinWidth = 80;
                detailButton.Margin = new Thickness(0, 0, 8, 0);
                // The button only reveals the detail; pressing it again changes nothing.
                detailButton.Click += (sender, e) => detail.Visibility = Visibility.Visible;
                buttons.Children.Add(detailButton);
            }
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    this.AddButton(window, buttons, "OK", MessageBoxResult.OK);
                    this.AddButton(window, buttons, "Cancel", MessageBoxResult.Cancel);
                    break;
                case MessageBoxButton.YesNo:
                    this.AddButton(window, buttons, "Yes", MessageBoxResult.Yes);
                    this.AddButton(window, buttons, "No", MessageBoxResult.No);
                    break;
                case MessageBoxButton.YesNoCancel:
                    this.AddButton(window, buttons, "Yes", MessageBoxResult.Yes);
                    this.AddButton(window, buttons, "No", MessageBoxResult.No);
                    this.AddButton(window, buttons, "Cancel", MessageBoxResult.Cancel);
                    break;
                // Covers OK and any other value: a single button that uses the caller's text when
                // given.
                default:
                    this.AddButton(window, buttons, okButtonText ?? "OK", MessageBoxResult.OK);
                    break;
            }
            panel.Children.Add(buttons);
            window.Content = panel;

            // Tracked until closed, so HideAll reaches every message window made here, modal or
            // not.
            this.windows.Add(window);
            window.Closed += (sender, e) => this.windows.Remove(window);
            return window;
        }

        /// <summary>
        /// Adds a button that closes the window with the given result.
        /// </summary>
        private void AddButton(Window window, StackPanel buttons, string text, MessageBoxResult result)
        {
            Button button = new Button();
            button.Content = text;
            button.MinWidth = 80;
            button.Margin = new Thickness(8, 0, 0, 0);
            // Enter presses OK or Yes; Esc presses Cancel or No, so YesNoCancel has two cancel
            // buttons.
            button.IsDefault = result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
            button.IsCancel = result == MessageBoxResult.Cancel || result == MessageBoxResult.No;
            button.Click += (sender, e) =>
            {
                // The result must be stored before Close, because ShowDialog reads Tag as soon as
                // the window has closed.
                window.Tag = result;
                window.Close();
            };
            buttons.Children.Add(button);
        }
    }
}
