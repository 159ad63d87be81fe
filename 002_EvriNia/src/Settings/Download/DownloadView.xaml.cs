/*
 * Code-behind for the download settings control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Settings.Download
{
    public partial class DownloadView : UserControl
    {
        public DownloadView()
        {
            InitializeComponent();
        }
    }
}
