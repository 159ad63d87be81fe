/*
 * Hosts a side bar for one challenge: the constructor wraps the challenge info in a view model,
 * loads the XAML and binds the view to it, and invite clicks go to that model.
 */
using System.Windows.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for ChallengeRightBarView.xaml
    /// </summary>
    public partial class ChallengeRightBarView : UserControl
    {
        public ChallengeRightBarView(alroVel.Challenge.dravivioChallengeInfo challenge)
        {
            DataContext = new ChallengeRightBarViewModel(challenge);
            InitializeComponent();
            EvriNia.Controls.VTBind.BindModel(this, DataContext);
        }

        /// <summary>
        /// The clicked element's DataContext must be a friend info object, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private void Invite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((ChallengeRightBarViewModel)DataContext).Invite((alroVel.Challenge.dravivioChallengeFriendInfo)((System.Windows.FrameworkElement)sender).DataContext);
        }
    }
}
