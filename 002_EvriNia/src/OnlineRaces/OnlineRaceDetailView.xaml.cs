/*
 * Shows one online race's details next to a screen point. The race constructor binds a view model
 * for the race, then moves the view down to the point's Y and slides its Pointer element to the
 * point's X.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.OnlineRace;
using EvriNia.Controls;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    ///     Interaction logic for OnlineRaceDetailView.xaml
    /// </summary>
    public partial class OnlineRaceDetailView : DetailViewBase
    {
        public OnlineRaceDetailView()
        {
            InitializeComponent();
        }

        public OnlineRaceDetailView(dravivioOnlineRace race, Point pointerPosition) : this()
        {
            VTBind.BindModel(this, new OnlineRaceDetailViewModel(race));

            var margin = this.Margin;
            margin.Top = pointerPosition.Y;
            this.Margin = margin;

            var pointerMargin = this.Pointer.Margin;
            // Subtracting half the width centres the Pointer on X: an X of 200 and a width of 20
            // give a left margin of 190.
            pointerMargin.Left = pointerPosition.X - (this.Pointer.Width / 2);
            this.Pointer.Margin = pointerMargin;
        }

        /// <summary>
        /// This is null when the DataContext is not that view model, as after the parameterless
        /// constructor.
        /// </summary>
        public dravivioOnlineRace Race => (this.DataContext as OnlineRaceDetailViewModel)?.Race;

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
