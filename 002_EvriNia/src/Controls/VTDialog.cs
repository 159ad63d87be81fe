using System.Windows;

namespace EvriNia.Controls
{
    /// <summary>
    /// A modal window centred over the main window; its content is set by the caller.
    /// </summary>
    public class VTDialog : Window
    {
        public VTDialog()
        {
            var owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (owner != null && owner != this && owner.IsVisible)
                Owner = owner;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
        }
    }
}
