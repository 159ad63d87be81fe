/*
 * Code-behind for the bike list: it gives the bound BikeSelectViewModel the logged-in user, ties
 * its Load and Unload to the control's lifetime, and can host itself in a modal window.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

using alroVel;
using EvriNia.Controls;
using EvriNia.Helper;

namespace EvriNia.Settings.Bike
{
    public partial class BikeSelectView : UserControl
    {
       
        public BikeSelectView()
        {
            InitializeComponent();
            // The model is taken right after InitializeComponent, so its data is set before Loaded
            // fires.
            var model = this.GetBindModel<BikeSelectViewModel>();
            model.SetData(IoC.Get<alroVel.User.dravivioUsersManager>().LoggedUser);
            Loaded += (s, e) => model.Load();
            Unloaded += (s, e) => model.Unload();
        }

        public void ShowInDialog(bool newBike=false)
        {
            InfoWindow wnd = new InfoWindow()
            {
                Title=EvriNia.Settings.Resources.txtSettings + " "+ EvriNia.Settings.Resources.tabBike
            };
            wnd.SetIconPath("materialdesign_bike");
            wnd.MainContent = this;
            if (newBike)
            {
                // This handler is added after the constructor's Load handler, so NewBike runs once
                // the list has loaded.
                Loaded += (s, e) => {
                    ((BikeSelectViewModel)DataContext).NewBike();
                };
            }
            // ShowDialog blocks until the window is closed.
            wnd.ShowDialog();
        }

      
    }
}
