using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.Workouts.Tp
{
    /// <summary>
    /// The TrainingPeaks workouts of the day; riding one imports it and opens its pre-training.
    /// </summary>
    public partial class TpWodListView : UserControl, IHasRightBar
    {
        public TpWodListView()
        {
            InitializeComponent();
        }

        public FrameworkElement RightBar
        {
            get { return new TpWodListRightBarView(); }
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            ((WorkoutDetailViewModel)((FrameworkElement)sender).DataContext).Start();
        }
    }
}
