using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes.Created
{
    /// <summary>
    /// The user's created routes; a click opens the created route's detail to start it.
    /// </summary>
    public partial class CreatedRoutesView : UserControl, IHasRightBar
    {
        private readonly RightBarView _rightBar = new RightBarView();

        public CreatedRoutesView()
        {
            InitializeComponent();
            this.GetBindModel<RoutesViewModel>().SetData(_rightBar.Filter.GetBindModel<RouteFilterViewModel>());
        }

        public FrameworkElement RightBar => _rightBar;
    }
}
