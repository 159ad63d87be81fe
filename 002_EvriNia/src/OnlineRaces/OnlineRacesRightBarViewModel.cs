/*
 * Right-bar action that opens the web page for creating an online race, for the user who was
 * logged in when this view model was built.
 */
using Caliburn.Micro;
using alroVel.User;
using EvriNia.Helper;

namespace EvriNia.OnlineRaces
{
    public class OnlineRacesRightBarViewModel : PropertyChangedBase
    {
        dravivioUser _user;

        public OnlineRacesRightBarViewModel(dravivioUsersManager usersManager)
        {
            _user = usersManager.LoggedUser;
        }

        public void CreateOnlineRace()
        {
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForCreateOnlineRace(_user.UserName));
        }
    }
}
