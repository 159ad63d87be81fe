using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for CurrentView.xaml
    /// </summary>
    public partial class CurrentView : UserControl
    {
        public CurrentView()
        {
            InitializeComponent();
        }
    }
}
