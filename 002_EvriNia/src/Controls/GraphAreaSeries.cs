/*
 * Exposes the project's own AreaSeries to XAML through OxyPlot's WPF LineSeries wrapper and adds a
 * FillOpacity dependency property, default 1.0, whose changes go through AppearanceChanged.
 * CreateModel copies the WPF-side properties onto the single internal series created in the
 * constructor and returns that same instance each time.
 */
using System.Windows;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using EvriNia.Controls.Graph;
using AreaSeries = EvriNia.Controls.Graph.AreaSeries;
using LineSeries = OxyPlot.Wpf.LineSeries;
using Series = OxyPlot.Series.Series;

namespace EvriNia.Controls
{
    public class GraphAreaSeries : LineSeries
    {
        public static readonly DependencyProperty FillOpacityProperty = DependencyProperty.Register(
            "FillOpacity", typeof (double), typeof (GraphAreaSeries), new PropertyMetadata(1.0, AppearanceChanged));

        public double FillOpacity
        {
            get { return (double) GetValue(FillOpacityProperty); }
            set { SetValue(FillOpacityProperty, value); }
        }

        public GraphAreaSeries()
        {
            InternalSeries = new AreaSeries();
        }

        protected override void SynchronizeProperties(Series series)
        {
            base.SynchronizeProperties(series);

            ((AreaSeries) series).FillOpacity = FillOpacity;
        }

        public override Series CreateModel()
        {
            SynchronizeProperties(InternalSeries);
            return InternalSeries;
        }
    }
}
