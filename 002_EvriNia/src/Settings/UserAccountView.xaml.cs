using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Settings
{
    /// <summary>
    /// Interaction logic for UserAccountView.xaml
    /// </summary>
    public partial class UserAccountView : UserControl
    {
        public UserAccountView()
        {
            // Caliburn.Micro binds the named controls to view-model members of the same name.
            InitializeComponent();
        }
    }
}
