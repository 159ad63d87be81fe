using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Login
{
    /// <summary>
    /// The login form; the password box cannot be bound, so it hands its text over here.
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)DataContext).Password = password.Password;
        }
    }
}
