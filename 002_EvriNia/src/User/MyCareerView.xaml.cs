using System.Windows.Controls;
using alroVel.User;
using Caliburn.Micro;

namespace EvriNia.User
{
    /// <summary>
    /// The logged user's career: the level reached and the next one.
    /// </summary>
    public partial class MyCareerView : UserControl
    {
        public MyCareerView()
        {
            InitializeComponent();
            DataContext = IoC.Get<dravivioUsersManager>().LoggedUser;
        }
    }
}
