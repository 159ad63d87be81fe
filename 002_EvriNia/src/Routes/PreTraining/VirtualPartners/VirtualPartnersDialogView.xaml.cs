/*
 * Code-behind for the virtual-partner picker dialog: it turns off both scroll bars and forwards
 * key presses in the user-name filter and partner clicks to the bound view model. On load, it
 * passes the hosting window to the view model as an IInfoWindow.
 */
using System.Windows;
using System.Windows.Input;
using alroVel.Route.RouteRecords;
using EvriNia.Controls;
using EvriNia.Login;
using EvriNia.Main;

namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    public partial class VirtualPartnersDialogView : IHasScrollBarConfig
    {
        readonly ScrollBarConfig _scrollBarConfig;

        public VirtualPartnersDialogView()
        {
            _scrollBarConfig = new ScrollBarConfig
            {
                HorizontalScrollBar = false,
                VerticalScrollBar = false
            };

            InitializeComponent();
            // the chosen record closes the dialog's window with it as the result
            Loaded += (s, e) => Model.InfoWindow = Window.GetWindow(this) as IInfoWindow;
        }

        /// <summary>
        /// The view model is read from the binding each time it is used, not cached in a field.
        /// </summary>
        private VirtualPartnersDialogViewModel Model => this.GetBindModel<VirtualPartnersDialogViewModel>();

        private void FilterUserName_KeyDown(object sender, KeyEventArgs e) => Model.FilterUserNameKeyDowm(e);

        /// <summary>
        /// The clicked element's DataContext is cast straight to the record type, so any other
        /// context throws InvalidCastException.
        /// </summary>
        private void PartnerSelected_Click(object sender, RoutedEventArgs e) => Model.PartnerSelected((dravivioRouteRecord)((FrameworkElement)sender).DataContext);

        public ScrollBarConfig ScrollBarConfig
        {
            get { return _scrollBarConfig; }
        }
    }
}
