using System.Windows;
using System.Windows.Controls;
using alroVel.OnlineRace;
using alroVel.User;
using Caliburn.Micro;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// The races of a race list view model (its data context); a race opens its detail over the
    /// list, next to the race, and its ride button its pre-training.
    /// </summary>
    public partial class RaceListView : UserControl
    {
        public RaceListView()
        {
            InitializeComponent();
        }

        private void Detail_Click(object sender, RoutedEventArgs e)
        {
            var item = (FrameworkElement)sender;
            var point = item.TranslatePoint(new Point(item.ActualWidth / 2, item.ActualHeight), host);
            for (int i = host.Children.Count - 1; i > 0; i--)
                host.Children.RemoveAt(i);
            host.Children.Add(new OnlineRaceDetailView((dravivioOnlineRace)item.DataContext, point) { VerticalAlignment = VerticalAlignment.Top });
        }

        private void StartRace_Click(object sender, RoutedEventArgs e)
        {
            ((OnlineRaceListViewModelBase)DataContext).StartRace((dravivioOnlineRace)((FrameworkElement)sender).DataContext, IoC.Get<dravivioUsersManager>().LoggedUser);
        }
    }
}
