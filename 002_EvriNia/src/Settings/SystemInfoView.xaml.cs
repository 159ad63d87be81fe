/*
 * Code-behind for the system information control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Settings
{
    public partial class SystemInfoView : UserControl
    {
        public SystemInfoView()
        {
            InitializeComponent();
        }
    }
}
