using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Controls.Dialog
{
    /// <summary>
    /// A message with a row of buttons; the result is the text of the button pressed.
    /// </summary>
    public class InfoDialog : InfoWindow
    {
        private readonly ContentControl _message = new ContentControl { Margin = new Thickness(0, 0, 0, 10) };

        public InfoDialog(string[] buttons)
        {
            var panel = new StackPanel { MinWidth = 300, MaxWidth = 600 };
            panel.Children.Add(_message);
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var text in buttons)
            {
                var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(5, 0, 0, 0) };
                button.Click += (s, e) => CloseWithResult(text);
                row.Children.Add(button);
            }
            panel.Children.Add(row);
            MainContent = panel;
        }

        /// <summary>A text, or any element to show.</summary>
        public object Message
        {
            get { return _message.Content; }
            set { _message.Content = value is string ? new TextBlock { Text = (string)value, TextWrapping = TextWrapping.Wrap } : value; }
        }
    }

    /// <summary>
    /// Reports an error the program cannot recover from: Exit ends the program, Continue (when
    /// visible) only closes the dialog.
    /// </summary>
    public class FatalDialog : InfoDialog
    {
        private const string CONTINUE = "Continue";
        private const string EXIT = "Exit";

        public FatalDialog() : base(new[] { CONTINUE, EXIT })
        {
        }

        public bool ContinueVisible { get; set; } = true;

        public new bool? ShowDialog()
        {
            if (!ContinueVisible)
                ((Panel)((Panel)MainContent).Children[1]).Children.RemoveAt(0);
            if (Equals(ShowDialogWithResult(), EXIT) || !ContinueVisible)
                Application.Current.Shutdown(1);
            return true;
        }
    }
}
