using alroVel.Activity;
using alroVel.User;
using Caliburn.Micro;

namespace EvriNia.Activities
{
    /// <summary>
    /// Result of an FTP test in the activity summary; a successful new value can be taken as the
    /// user's FTP.
    /// </summary>
    public class FtpTestResultViewModel : PropertyChangedBase
    {
        private readonly dravivioActivityFTPResult _result;

        public FtpTestResultViewModel(dravivioActivityFTPResult result)
        {
            _result = result;
        }

        public bool Success { get { return _result.Success; } }
        public int OldValue { get { return _result.OldValue; } }
        public int NewValue { get { return _result.NewValue; } }

        public bool CanSaveFtp
        {
            get { return _result.Success && IoC.Get<dravivioUsersManager>().LoggedUser.FTP != _result.NewValue; }
        }

        public void SaveFtp()
        {
            var user = IoC.Get<dravivioUsersManager>().LoggedUser;
            user.FTP = _result.NewValue;
            user.Save();
            NotifyOfPropertyChange(() => CanSaveFtp);
        }
    }
}
