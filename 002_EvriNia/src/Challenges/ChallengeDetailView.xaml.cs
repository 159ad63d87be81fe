/*
 * Builds the detail page for one challenge by creating a right-bar view and a view model from the
 * same challenge object. RightBar then hands that bar to whatever reads IHasRightBar.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Main;
using alroVel.Challenge;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for ChallengeDetailView.xaml
    /// </summary>
    public partial class ChallengeDetailView : UserControl, IHasRightBar
    {
        private FrameworkElement _rightBar;


        public ChallengeDetailView(dravivioChallengeInfo challenge)
        {
            _rightBar = new ChallengeRightBarView(challenge);
            // The model is bound before InitializeComponent runs.
            this.BindModel(new ChallengeDetailViewModel(challenge));
            InitializeComponent();
        }

        public FrameworkElement RightBar { get { return _rightBar; } }
    }
}
