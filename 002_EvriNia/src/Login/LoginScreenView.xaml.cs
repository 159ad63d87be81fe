using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Login
{
    /// <summary>
    /// The login screen: the users saved on this machine beside the login and sign-up forms. A
    /// saved user picked in the list signs in through the login form.
    /// </summary>
    public partial class LoginScreenView : UserControl
    {
        public LoginScreenView()
        {
            InitializeComponent();
            var model = (LoginScreenViewModel)VTBind.GetBindModel(this);
            ((UsersOnMachineViewModel)VTBind.GetBindModel(usersOnMachine)).LoginAction = model.AutoLogin;
        }
    }
}
