/*
 * Code-behind for a WPF user control whose content comes entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace EvriNia.Routes.Created
{
    public partial class RightBarView : UserControl
    {
        public RightBarView()
        {
            InitializeComponent();
        }
    }
}
