using System.Windows.Controls;
using EvriNia.Activities.Messages;
using EvriNia.Controls;

namespace EvriNia.Activities
{
    /// <summary>
    /// Power and work tab of an activity.
    /// </summary>
    public partial class PowerWorkView : UserControl
    {
        public PowerWorkView()
        {
            InitializeComponent();
            VTBind.BindModel(this, new ActivityTabViewModel<SetPowerWorkMessage>("power"));
        }
    }
}
