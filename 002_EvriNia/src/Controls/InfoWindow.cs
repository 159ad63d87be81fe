using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Controls
{
    /// <summary>
    /// A dialog window over the main window that hosts any content, can show progress over it
    /// and closes with a result.
    /// </summary>
    public class InfoWindow : Window, IInfoWindow
    {
        private readonly ContentControl _content = new ContentControl { Margin = new Thickness(10) };
        private readonly ProgressBar _progress = new ProgressBar { IsIndeterminate = true, Height = 8, Visibility = Visibility.Collapsed, VerticalAlignment = VerticalAlignment.Top };
        private object _result;

        public InfoWindow()
        {
            var owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (owner != null && owner != this && owner.IsVisible)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            var grid = new Grid();
            grid.Children.Add(_content);
            grid.Children.Add(_progress);
            Content = grid;
        }

        public object MainContent
        {
            get { return _content.Content; }
            set { _content.Content = value; }
        }

        public bool ProgressVisible
        {
            get { return _progress.Visibility == Visibility.Visible; }
            set
            {
                _progress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                _content.IsEnabled = !value;
            }
        }

        /// <summary>Name of the icon the window shows beside its title.</summary>
        public string IconPath { get; private set; }

        public void SetIconPath(string iconName)
        {
            IconPath = iconName;
        }

        public void CloseWithResult(object result)
        {
            _result = result;
            Close();
        }

        /// <summary>Shows the window modally; the result given to CloseWithResult, else null.</summary>
        public object ShowDialogWithResult()
        {
            _result = null;
            ShowDialog();
            return _result;
        }
    }
}
