using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Main
{
    /// <summary>
    /// Interaction logic for AppMenuView.xaml
    /// </summary>
    public partial class AppMenuView : UserControl
    {
        public AppMenuView()
        {
            // Loads the companion markup; without it the panel stays empty.
            InitializeComponent();
        }
    }
}
