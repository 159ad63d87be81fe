/*
 * Code-behind for a firmware update control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace EvriNia.Settings.BrinedexFWUpdate
{
    public partial class BrinedexDeviceFWUpdate : UserControl
    {
        public BrinedexDeviceFWUpdate()
        {
            InitializeComponent();
        }
    }
}
