using System.Windows.Controls;
using EvriNia.Activities.Messages;
using EvriNia.Controls;

namespace EvriNia.Activities
{
    /// <summary>
    /// Heart rate and power zones and the laps of an activity.
    /// </summary>
    public partial class ZonesLapsView : UserControl
    {
        public ZonesLapsView()
        {
            InitializeComponent();
            VTBind.BindModel(this, new ActivityTabViewModel<SetZonesLapsMessage>("zones"));
        }
    }
}
