/*
 * Turns a left-button release on a challenge element into navigation. The element's DataContext is
 * read as the challenge, a ChallengeDetailView is built for it, and the view is published in a
 * MainNavigateMessage on the UI thread through the aggregator taken from IoC at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Caliburn.Micro;
using alroVel.Challenge;

using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for ChallengeScreen.xaml
    /// </summary>
    public partial class ChallengeScreen : UserControl
    {
        private IEventAggregator _messenger;

        public ChallengeScreen()
        {
            InitializeComponent();

            _messenger = IoC.Get<IEventAggregator>();
        }

        private void ChallengeScreen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var challenge = this.DataContext as dravivioChallengeInfo;

            // A DataContext that is null or not a challenge makes the click a no-op.
            if (challenge == null)
            {
                return;
            }
            else
            {
                OpenDetail(challenge);
            }

        }


        public void OpenDetail(dravivioChallengeInfo challenge)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new ChallengeDetailView(challenge)));
        }



    }
}
