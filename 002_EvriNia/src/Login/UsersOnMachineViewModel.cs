/*
 * Lists the accounts saved on the machine, leaving out the one currently logged in, sorted by user
 * name, and lets the user pick one to log in or edit the list. Picking one resolves its id through
 * the users manager and hands the user to LoginAction, and picks are ignored while in edit mode.
 * Delete only changes the in-memory collection; EditDone passes the remaining ids to KeepUsers,
 * while CancelEdit calls Load and leaves edit mode without saving.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using alroVel.User;

namespace EvriNia.Login
{
    /// <summary>
    /// Display row for one saved account, filled by AutoMapper from a dravivioUser.
    /// </summary>
    public class UsersOnMachineItem
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string CareerLevelCurrentNameUpperCase { get; set; }
        public string AvatarURL { get; set; }
    }


    public class UsersOnMachineViewModel : ViewModelBase
    {
        private bool _editMode;
        private ObservableCollection<UsersOnMachineItem> _usersOnMachine;

        private readonly dravivioUsersManager _usersManager;

        public UsersOnMachineViewModel(dravivioUsersManager usersManager)
        {
            _usersManager = usersManager;
        }
        #region Properties

        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                _editMode = value;
                NotifyOfPropertyChange(() => EditMode);
            }
        }

        public ObservableCollection<UsersOnMachineItem> UsersOnMachine
        {
            get
            {
                return _usersOnMachine;
            }
            private set
            {
                _usersOnMachine = value;
                NotifyOfPropertyChange(() => UsersOnMachine);
            }
        }

        /// <summary>
        /// The callback that receives the chosen user; when it is null, picking a user has no
        /// effect.
        /// </summary>
        public System.Action<dravivioUser> LoginAction { get; set; }
        #endregion

        protected override void DoLoad()
        {
            IEnumerable<dravivioUser> users = _usersManager.Users;
            // A null id means nobody is logged in, so no account is filtered out.
            var loggedUserId = alroVel.Synchronization.dravivioSynchronizationIdObject.GetIdOrNull(_usersManager.LoggedUser);
            if (loggedUserId.HasValue)
            {
                users = users.Where(u => u.Id != loggedUserId.Value);
            }

            // Sorting uses the source user's UserName before each user is mapped to a display row.
            var usersItems =users.OrderBy(u=>u.UserName).Select(u => AutoMapper.Mapper.Map<UsersOnMachineItem>(u));
            // The collection is replaced rather than updated, and the setter raises the change
            // notification.
            UsersOnMachine = new ObservableCollection<UsersOnMachineItem>(usersItems);

        }

        private void Save()
        {
            // Only the ids still in the list are passed, so accounts removed with Delete are left
            // out.
            _usersManager.KeepUsers(UsersOnMachine.Select(u => u.Id));
        }

        public void LogIn(UsersOnMachineItem userItem)
        {
            if (EditMode)
            {
                // While editing, a tap on a row is meant to select it for deletion, not to log in.
                return;
            }

            var user = _usersManager.GetUserById(userItem.Id);
            if (user == null)
            {
                // Thrown when the id no longer resolves through the manager.
                throw new System.InvalidOperationException("user not found in backend" + userItem.Id);                
            }
            
            if (LoginAction != null)
            {
                LoginAction(user);
            }
        }

        //  Commands: Edit, OK, Cancel

        public void Edit()
        {
            EditMode = true;
        }

        public void EditDone()
        {
            Save();
            EditMode = false;
        }

        public void CancelEdit()
        {
            Load();
            EditMode = false;
        }

        public void Delete(UsersOnMachineItem item)
        {
            // Removal is by reference and does nothing if the item is not in the list.
            UsersOnMachine.Remove(item);

        }
    }
}
