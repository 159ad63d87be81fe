/*
 * Draws the altitude chart of the whole route and keeps one round marker per rider on it. The view
 * listens to MemberDistanceChanged on its current AltitudeChartViewModel; each event moves,
 * creates or removes that rider's marker on the UI thread. The _markers dictionary mirrors what is
 * on the canvas, so ClearChart empties it and BuildChart places every rider again.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;
using Caliburn.Micro;
using alroVel.Training.Profile;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// The whole route's altitude chart with a marker for every rider at their distance.
    /// </summary>
    public class AltitudeChartView : AltitudeChartBaseView
    {
        private readonly Dictionary<dravivioITrainingProfileMember, Ellipse> _markers = new Dictionary<dravivioITrainingProfileMember, Ellipse>();

        protected override void OnViewModelChanged(AltitudeChartBaseViewModel oldViewModel, AltitudeChartBaseViewModel viewModel)
        {
            // The subscription moves from the old view model to the new one before the base class
            // handles the change.
            var oldChart = oldViewModel as AltitudeChartViewModel;
            if (oldChart != null)
                oldChart.MemberDistanceChanged -= ViewModel_MemberDistanceChanged;
            var chart = viewModel as AltitudeChartViewModel;
            if (chart != null)
                chart.MemberDistanceChanged += ViewModel_MemberDistanceChanged;
            base.OnViewModelChanged(oldViewModel, viewModel);
        }

        protected override void ClearChart()
        {
            base.ClearChart();
            _markers.Clear();
        }

        protected override void BuildChart()
        {
            base.BuildChart();
            var chart = ViewModel as AltitudeChartViewModel;
            // Markers are placed only once the base chart exists, so their positions have a chart
            // to map onto.
            if (chart == null || !IsChartBuilt())
                return;
            foreach (var member in chart.Members)
                PlaceMarker(member, member == chart.LocalUser);
        }

        private void ViewModel_MemberDistanceChanged(object sender, MemberDistanceChangedEventArgs e)
        {
            Execute.OnUIThread(() =>
            {
                Ellipse marker;
                if (e.Removed)
                {
                    // A removed rider loses its marker from both the canvas and the dictionary;
                    // removing an unknown rider does nothing.
                    if (_markers.TryGetValue(e.Member, out marker))
                        _chart.Children.Remove(marker);
                    _markers.Remove(e.Member);
                }
                else if (ViewModel != null && IsChartBuilt())
                    PlaceMarker(e.Member, e.Member == ((AltitudeChartViewModel)ViewModel).LocalUser);
            });
        }

        private void PlaceMarker(dravivioITrainingProfileMember member, bool localUser)
        {
            Ellipse marker;
            if (!_markers.TryGetValue(member, out marker))
            {
                marker = new Ellipse { Width = 10, Height = 10, Fill = localUser ? Brushes.OrangeRed : Brushes.SteelBlue, Stroke = Brushes.White };
                _markers[member] = marker;
                _chart.Children.Add(marker);
            }
            // Subtracting 5, half the marker's 10-pixel size, centres the marker on the profile
            // point: a rider mapped to x 200 gets left 195.
            CanvasPosition(marker, NormalizeX(member.Distance) - 5, NormalizeY(ViewModel.GetAltitudeInDistance(member.Distance)) - 5);
        }
    }
}
