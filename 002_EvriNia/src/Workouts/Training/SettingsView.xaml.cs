using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Workouts.Training
{
    /// <summary>
    /// Settings panel of a workout ride; its model comes as the data context from the ride view.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => { if (e.NewValue != null) VTBind.BindModel(this, e.NewValue); };
        }
    }
}
