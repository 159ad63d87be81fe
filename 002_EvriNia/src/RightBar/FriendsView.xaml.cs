using System.Windows.Controls;
using alroVel.User;
using Caliburn.Micro;

namespace EvriNia.RightBar
{
    /// <summary>
    /// The logged user's friends in the right bar.
    /// </summary>
    public partial class FriendsView : UserControl
    {
        public FriendsView()
        {
            InitializeComponent();
            friends.ItemsSource = IoC.Get<dravivioUsersManager>().LoggedUser.Friends;
        }
    }
}
