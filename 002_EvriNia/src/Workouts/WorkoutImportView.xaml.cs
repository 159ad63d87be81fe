using System.Windows.Controls;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Imports a workout file (.mrc, .erg) into the user's workouts.
    /// </summary>
    public partial class WorkoutImportView : UserControl
    {
        public WorkoutImportView()
        {
            InitializeComponent();
        }
    }
}
