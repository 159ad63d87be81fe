// Stand-in for OxyPlot.Wpf (not the library's code): a plot element whose series and axes elements build an
// OxyPlot.Core PlotModel. Plain: the model is kept and updated, nothing is drawn.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public abstract class Series : FrameworkElement
    {
        public OxyPlot.Series.Series InternalSeries { get; protected set; }

        public abstract OxyPlot.Series.Series CreateModel();

        protected virtual void SynchronizeProperties(OxyPlot.Series.Series series)
        {
            series.Title = Name;
            series.IsVisible = Visibility == Visibility.Visible;
        }

        protected static void AppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var plot = FindPlot(d);
            if (plot != null) plot.InvalidatePlot();
        }

        internal static Plot FindPlot(DependencyObject d)
        {
            var element = d as FrameworkElement;
            while (element != null && !(element is Plot))
                element = element.Parent as FrameworkElement;
            return (Plot)element;
        }
    }

    public class LineSeries : Series
    {
        public LineSeries()
        {
            InternalSeries = new OxyPlot.Series.LineSeries();
        }

        public override OxyPlot.Series.Series CreateModel()
        {
            SynchronizeProperties(InternalSeries);
            return InternalSeries;
        }
    }

    public abstract class Axis : FrameworkElement
    {
        public OxyPlot.Axes.Axis InternalAxis { get; protected set; }

        public OxyPlot.Axes.Axis CreateModel()
        {
            SynchronizeProperties();
            return InternalAxis;
        }

        protected virtual void SynchronizeProperties()
        {
            InternalAxis.Key = Name;
        }

        protected static void AppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var plot = Series.FindPlot(d);
            if (plot != null) plot.InvalidatePlot();
        }
    }

    public class LinearAxis : Axis
    {
        public LinearAxis()
        {
            InternalAxis = new OxyPlot.Axes.LinearAxis();
        }
    }

    public class Plot : Control
    {
        private readonly PlotController _defaultController = new PlotController();

        public Plot()
        {
            Series = new ObservableCollection<Series>();
            Axes = new ObservableCollection<Axis>();
            ActualModel = new PlotModel();
        }

        public ObservableCollection<Series> Series { get; private set; }
        public ObservableCollection<Axis> Axes { get; private set; }
        public PlotModel ActualModel { get; private set; }
        public IPlotController Controller { get; set; }
        public IPlotController ActualController { get { return Controller ?? _defaultController; } }

        /// <summary>Rebuilds the model from the series and axes elements.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            var model = ActualModel;
            model.Axes.Clear();
            model.Series.Clear();
            foreach (var axis in Axes) model.Axes.Add(axis.CreateModel());
            foreach (var series in Series.Where(s => s.Visibility == Visibility.Visible)) model.Series.Add(series.CreateModel());
            ((IPlotModel)model).Update(updateData);
        }

        public void ResetAllAxes()
        {
            ActualModel.ResetAllAxes();
        }
    }
}
