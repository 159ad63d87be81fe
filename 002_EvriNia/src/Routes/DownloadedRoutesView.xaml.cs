using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes
{
    /// <summary>
    /// Routes with a downloaded video; the right bar imports real life videos (RLV) and opens
    /// the download manager.
    /// </summary>
    public partial class DownloadedRoutesView : UserControl, IHasRightBar
    {
        private readonly DownloadedRoutesRightBarView _rightBar = new DownloadedRoutesRightBarView();

        public DownloadedRoutesView()
        {
            InitializeComponent();
            this.GetBindModel<RoutesViewModel>().SetData(_rightBar.Filter.GetBindModel<RouteFilterViewModel>());
        }

        public FrameworkElement RightBar => _rightBar;
    }
}
