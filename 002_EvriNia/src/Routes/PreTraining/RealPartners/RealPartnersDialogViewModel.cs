/*
 * UserRealPartner turns a user into a real partner whose screen is always ScreenInfo.Selected, so
 * PretrainingViewModel compares it with the selected screen. The dialog view model connects a
 * login view model so that a successful login closes the dialog with the logged-in user. BuildUp
 * must run before InfoWindow is set, because the InfoWindow setter writes to _login.
 */
using System.Windows;
using alroVel.User;
using Caliburn.Micro;
using EvriNia.Helper;
using EvriNia.Controls;
using EvriNia.Login;

namespace EvriNia.Routes.PreTraining.RealPartners
{
    public class UserRealPartner : IPartnerHolder, IRealPartner
    {
        private dravivioUser _user;
        public UserRealPartner(dravivioUser user)
        {
            _user = user;
        }

        public dravivioUser User
        {
            get { return _user; }
        }

        public ScreenInfo Screen
        {
            get { return ScreenInfo.Selected; }
        }

        public object GetPartner()
        {
            return this;
        }
    }

    public class RealPartnersDialogViewModel
    {
        private LoginViewModel _login;
        private IInfoWindow _infoWindow;

        public IInfoWindow InfoWindow
        {
            get { return _infoWindow; }
            set
            {
                this._infoWindow = value;
                _login.InfoWindow = value;
            }
        }

        
        public void CloseWithResult(dravivioUser user)
        {
            this.InfoWindow.CloseWithResult(user);
        }

        public void BuildUp(UsersOnMachineViewModel usersOnMachine, LoginViewModel login)
        {
            usersOnMachine.LoginAction = login.AutoLogin;
            this._login = login;

            // Remember-me is turned off for partner logins.
            login.UseRememberMe = false;
            login.InfoWindow = InfoWindow;
            login.LoginAction = CloseWithResult;
        }
    }
}
