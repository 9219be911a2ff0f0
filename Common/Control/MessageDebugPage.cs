using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Tools;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// The page that lists every message of a tool and shows the one chosen (message-debug mode).
    /// </summary>
    public class MessageDebugPage : Page
    {
        /// <summary>
        /// Shows the message of the given code (the codes count from 1: code 0 is None).
        /// </summary>
        public delegate MessageBoxResult ShowMessageDelegate(MessageBoxEx msgBoxEx, int msgCode, string statusMessage);

        /// <summary>
        /// Raised to show the message chosen.
        /// </summary>
        public event ShowMessageDelegate ShowMessage;

        /// <summary>
        /// The message box the messages are shown in.
        /// </summary>
        private MessageBoxEx msgBoxEx;

        /// <summary>
        /// The list of the messages.
        /// </summary>
        private ListBox Control_ListBox_Message;

        /// <summary>
        /// The list of the status messages.
        /// </summary>
        private ComboBox Control_ComboBox_StatusMessage;

        /// <summary>
        /// Creates the page listing the messages and the status messages to show with them.
        /// </summary>
        public MessageDebugPage(MessageBoxEx msgBoxEx, string[] messageList, string[] statusMessageList)
        {
            this.msgBoxEx = msgBoxEx;
            this.Title = "Message Debug";

            DockPanel panel = new DockPanel();
            panel.Margin = new Thickness(8);
            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.Margin = new Thickness(0, 8, 0, 0);
            DockPanel.SetDock(buttons, Dock.Bottom);
            this.Control_ComboBox_StatusMessage = new ComboBox();
            this.Control_ComboBox_StatusMessage.ItemsSource = statusMessageList;
            this.Control_ComboBox_StatusMessage.MinWidth = 200;
            this.Control_ComboBox_StatusMessage.Margin = new Thickness(0, 0, 8, 0);
            buttons.Children.Add(this.Control_ComboBox_StatusMessage);
            Button showButton = new Button();
            showButton.Content = "Show";
            showButton.MinWidth = 80;
            showButton.Click += this.Control_Button_Show_Click;
            buttons.Children.Add(showButton);
            panel.Children.Add(buttons);

            this.Control_ListBox_Message = new ListBox();
            this.Control_ListBox_Message.ItemsSource = messageList;
            this.Control_ListBox_Message.MouseDoubleClick += this.Control_Button_Show_Click;
            panel.Children.Add(this.Control_ListBox_Message);
            this.Content = panel;
        }

        /// <summary>
        /// Shows the message chosen, with the status message chosen.
        /// </summary>
        private void Control_Button_Show_Click(object sender, RoutedEventArgs e)
        {
            int index = this.Control_ListBox_Message.SelectedIndex;
            if (index >= 0 && this.ShowMessage != null)
            {
                this.ShowMessage(this.msgBoxEx, index + 1, this.Control_ComboBox_StatusMessage.SelectedItem as string);
            }
        }
    }
}
