using System.Windows;

namespace EvriNia.Main
{
    /// <summary>
    /// Asks the main window to show the content in its main area.
    /// </summary>
    public class MainNavigateMessage
    {
        public MainNavigateMessage(FrameworkElement content)
        {
            Content = content;
        }

        public FrameworkElement Content { get; private set; }
    }
}
