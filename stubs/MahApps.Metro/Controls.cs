// Stand-in for MahApps.Metro (not the library's code): the tab control the views use, a plain TabControl.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroAnimatedTabControl : TabControl
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>Named by the client's using lines only.</summary>
    public static class DialogManager
    {
    }
}
