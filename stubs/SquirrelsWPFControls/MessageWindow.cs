// Stand-in for the maker's SquirrelsWPFControls library: a modal message window with one or two buttons.
using System.Windows;
using System.Windows.Controls;

namespace SquirrelsWPFControls
{
    /// <summary>
    /// The first button closes with DialogResult true, the second with false; closing the window gives null.
    /// </summary>
    public class MessageWindow : Window
    {
        #region Properties
        public static string OkButtonDefaultText { get; set; } = "OK";
        #endregion

        #region Constructors
        public MessageWindow(string message) : this(message, "", OkButtonDefaultText, null)
        {
        }

        public MessageWindow(string message, string title, string okButtonText) : this(message, title, okButtonText, null)
        {
        }

        public MessageWindow(string message, string title, string yesButtonText, string noButtonText)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button yesButton = new Button { Content = yesButtonText, IsDefault = true, MinWidth = 80, Margin = new Thickness(5, 0, 0, 0) };
            yesButton.Click += (sender, e) => DialogResult = true;
            buttonPanel.Children.Add(yesButton);
            if (noButtonText != null)
            {
                // IsCancel closes a dialog with DialogResult false, also on Escape.
                buttonPanel.Children.Add(new Button { Content = noButtonText, IsCancel = true, MinWidth = 80, Margin = new Thickness(5, 0, 0, 0) });
            }

            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(0, 0, 0, 20) });
            panel.Children.Add(buttonPanel);
            Content = panel;
        }
        #endregion

        #region Methods
        public static bool? ShowDialog(string message, Window owner)
        {
            MessageWindow messageWindow = new MessageWindow(message);
            messageWindow.Owner = owner;
            return messageWindow.ShowDialog();
        }
        #endregion
    }
}
