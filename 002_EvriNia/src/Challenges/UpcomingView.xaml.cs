using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for UpcomingView.xaml
    /// </summary>
    public partial class UpcomingView : UserControl
    {
        public UpcomingView()
        {
            InitializeComponent();

        }
    }
}
