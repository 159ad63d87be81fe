/*
 * Code-behind for the real-partner dialog: it turns off both scroll bars, then connects its view
 * model to the models of its embedded user list and login views. Once the dialog is loaded, it
 * passes the hosting window to the view model as an IInfoWindow.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Login;
using EvriNia.Main;

namespace EvriNia.Routes.PreTraining.RealPartners
{
    public partial class RealPartnersDialogView : IHasScrollBarConfig
    {
        readonly ScrollBarConfig _scrollBarConfig;

        public RealPartnersDialogView()
        {
            _scrollBarConfig = new ScrollBarConfig() { HorizontalScrollBar = false, VerticalScrollBar = false };
            InitializeComponent();

            // InitializeComponent sets the named child views, so their bound models can only be
            // read after that call.
            var model = (RealPartnersDialogViewModel)VTBind.GetBindModel(this);
            model.BuildUp((UsersOnMachineViewModel)VTBind.GetBindModel(this.UsersOnMachineView),
                          (LoginViewModel)VTBind.GetBindModel(this.LoginView));
            // the login closes the dialog's window with the chosen user
            Loaded += (s, e) => model.InfoWindow = Window.GetWindow(this) as IInfoWindow;
        }

        public ScrollBarConfig ScrollBarConfig
        {
            get { return _scrollBarConfig; }
        }
    }
}
