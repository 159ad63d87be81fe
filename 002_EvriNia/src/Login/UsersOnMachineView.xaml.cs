using System.Windows.Controls;

namespace EvriNia.Login
{
    public partial class UsersOnMachineView : UserControl
    {
        public UsersOnMachineView()
        {
            // Loads the XAML; its x:Name values drive Caliburn.Micro convention bindings.
            this.InitializeComponent();
        }
    }
}
