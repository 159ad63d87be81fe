using System.Windows;
using System.Windows.Controls;
using alroVel.Workout;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Workouts.Tp;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Pre-training screen of a workout; the right bar holds calibration and the start button.
    /// </summary>
    public partial class PretrainingView : UserControl, IHasRightBar
    {
        public PretrainingView(dravivioWorkout workout)
        {
            InitializeComponent();
            VTBind.BindModel(this, new PretrainingViewModel(workout));
        }

        public FrameworkElement RightBar
        {
            get { return new TpWodListRightBarView(); }
        }
    }
}
