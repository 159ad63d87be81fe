using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Login
{
    /// <summary>
    /// The sign-up form. Password boxes cannot be bound, so their texts are handed over here and
    /// checked through the view model's IDataErrorInfo, as a bound field would be.
    /// </summary>
    public partial class SignUpView : UserControl
    {
        public SignUpView()
        {
            InitializeComponent();
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var model = (SignUpViewModel)DataContext;
            var errors = (IDataErrorInfo)model;
            model.Password = password.Password;
            model.PasswordConfirm = passwordConfirm.Password;
            passwordError.Text = errors["Password"];
            passwordConfirmError.Text = errors["PasswordConfirm"];
        }
    }
}
