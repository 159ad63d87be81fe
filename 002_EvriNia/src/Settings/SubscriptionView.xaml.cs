/*
 * Code-behind for the subscription control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Settings
{
    public partial class SubscriptionView : UserControl
    {
        public SubscriptionView()
        {
            InitializeComponent();
        }
    }
}
