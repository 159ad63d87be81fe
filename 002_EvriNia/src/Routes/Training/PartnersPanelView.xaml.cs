using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Part of the route training window; the training view sets its view model as data context.
    /// </summary>
    public partial class PartnersPanelView : UserControl
    {
        public PartnersPanelView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue != null)
                    this.BindModel(e.NewValue);
            };
        }

        private void Partner_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((PartnersPanelViewModel)DataContext).PanelClick((PartnersPanelItem)((System.Windows.FrameworkElement)sender).DataContext);
        }
    }
}
