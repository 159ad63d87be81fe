/*
 * Shows friends' results for one challenge by wrapping its info in a view model, loading the XAML
 * and binding the view to that model.
 */
using System.Windows.Controls;
namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for FriendsResultsView.xaml
    /// </summary>
    public partial class FriendsResultsView : UserControl
    {
        public FriendsResultsView(alroVel.Challenge.dravivioChallengeInfo challenge)
        {
            DataContext = new FriendsResultsViewModel(challenge);
            InitializeComponent();
            EvriNia.Controls.VTBind.BindModel(this, DataContext);
        }
    }
}
