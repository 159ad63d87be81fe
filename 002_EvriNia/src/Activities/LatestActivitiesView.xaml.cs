using System.Windows;
using System.Windows.Controls;
using alroVel.Activity;

namespace EvriNia.Activities
{
    /// <summary>
    /// The latest activities in the right bar; a click rides the activity's route or workout again.
    /// </summary>
    public partial class LatestActivitiesView : UserControl
    {
        public LatestActivitiesView()
        {
            InitializeComponent();
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            ((LatestActivitiesViewModel)DataContext).Start((dravivioActivityInfo)((FrameworkElement)sender).DataContext);
        }
    }
}
