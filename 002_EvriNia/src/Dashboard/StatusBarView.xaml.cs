using System.Windows.Controls;

namespace EvriNia.Dashboard
{
    /// <summary>
    /// The bikes and the trainer of the logged user, under the dashboard.
    /// </summary>
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
