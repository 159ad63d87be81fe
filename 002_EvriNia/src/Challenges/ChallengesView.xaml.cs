/*
 * Code-behind for a challenges control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace EvriNia.Challenges
{
    public partial class ChallengesView : UserControl
    {
        public ChallengesView()
        {
            InitializeComponent();
        }
    }
}
