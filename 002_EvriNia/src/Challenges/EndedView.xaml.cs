using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for EndedView.xaml
    /// </summary>
    public partial class EndedView : UserControl
    {
        public EndedView()
        {
            InitializeComponent();

        }
    }
}
