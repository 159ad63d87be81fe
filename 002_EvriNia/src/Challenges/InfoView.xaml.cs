using System.Windows;
using System.Windows.Controls;
using alroVel.Route;
using alroVel.Workout;
using EvriNia.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Info tab of a challenge: its rules, the user's progress and the routes and workouts that
    /// count for it; its model comes as the data context from the detail.
    /// </summary>
    public partial class InfoView : UserControl
    {
        public InfoView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => { if (e.NewValue != null) VTBind.BindModel(this, e.NewValue); };
        }

        private InfoViewModel Model
        {
            get { return (InfoViewModel)VTBind.GetBindModel(this); }
        }

        private void OpenRoute_Click(object sender, RoutedEventArgs e)
        {
            Model.OpenRoute((dravivioRouteOverview)((FrameworkElement)sender).DataContext);
        }

        private void OpenWorkout_Click(object sender, RoutedEventArgs e)
        {
            Model.OpenWorkout((dravivioWorkout)((FrameworkElement)sender).DataContext);
        }
    }
}
