/*
 * Code-behind that forwards button clicks to the view model: each handler takes the clicked
 * element's DataContext as a UsersOnMachineItem and passes it to the UsersOnMachineViewModel held
 * in this control's DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Login
{
    public partial class UsersOnMachineView : UserControl
    {
        public UsersOnMachineView()
        {
            this.InitializeComponent();
        }

        private UsersOnMachineViewModel Model
        {
            // A hard cast, so a DataContext of another type throws InvalidCastException rather
            // than returning null.
            get { return (UsersOnMachineViewModel)DataContext; }
        }

        private void LogIn_Click(object sender, RoutedEventArgs e)
        {
            Model.LogIn((UsersOnMachineItem)((FrameworkElement)sender).DataContext);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Model.Delete((UsersOnMachineItem)((FrameworkElement)sender).DataContext);
        }
    }
}
