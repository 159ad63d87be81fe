using System.Windows.Controls;

namespace EvriNia.Routes
{
    /// <summary>
    /// Right bar of the downloaded routes: filter, download manager and RLV import.
    /// </summary>
    public partial class DownloadedRoutesRightBarView : UserControl
    {
        public DownloadedRoutesRightBarView()
        {
            InitializeComponent();
        }
    }
}
