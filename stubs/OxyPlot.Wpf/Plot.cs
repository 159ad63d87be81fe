// Stand-in for OxyPlot.Wpf (not the library's code): a plot element whose series and axes elements build an
// OxyPlot.Core PlotModel. Plain: the model is kept and updated, nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(Series), new PropertyMetadata(null, AppearanceChanged));

        static Series()
        {
            // a series shown or hidden (a view's switch) rebuilds the plot's model
            VisibilityProperty.OverrideMetadata(typeof(Series), new PropertyMetadata(Visibility.Visible, AppearanceChanged));
        }

        public OxyPlot.Series.Series InternalSeries { get; protected set; }

        /// <summary>The points of the series (DataPoint items).</summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public abstract OxyPlot.Series.Series CreateModel();

        protected virtual void SynchronizeProperties(OxyPlot.Series.Series series)
        {
            // The series title comes from the element's Name in this stub. OxyPlot.Wpf copies it
            // from a Title property, which this stub does not declare.
            series.Title = Name;
            series.IsVisible = Visibility == Visibility.Visible;
            var items = series as OxyPlot.Series.ItemsSeries;
            if (items != null)
                items.ItemsSource = ItemsSource;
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
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, AppearanceChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, AppearanceChanged));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Axes.AxisPosition), typeof(Axis), new PropertyMetadata(Axes.AxisPosition.Left, AppearanceChanged));

        public OxyPlot.Axes.Axis InternalAxis { get; protected set; }

        /// <summary>The lowest value shown; NaN: from the data.</summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>The highest value shown; NaN: from the data.</summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public Axes.AxisPosition Position
        {
            get { return (Axes.AxisPosition)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public OxyPlot.Axes.Axis CreateModel()
        {
            SynchronizeProperties();
            return InternalAxis;
        }

        protected virtual void SynchronizeProperties()
        {
            // The axis key comes from the element's Name in this stub. OxyPlot.Wpf takes it from a
            // separate Key property.
            InternalAxis.Key = Name;
            InternalAxis.Minimum = Minimum;
            InternalAxis.Maximum = Maximum;
            InternalAxis.Position = Position;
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
        /// <summary>A view model bumps it to have the plot read its data again.</summary>
        public static readonly DependencyProperty InvalidateFlagProperty = DependencyProperty.Register(
            "InvalidateFlag", typeof(int), typeof(Plot), new PropertyMetadata(0, (d, e) => ((Plot)d).InvalidatePlot()));

        private readonly PlotController _defaultController = new PlotController();

        public Plot()
        {
            Series = new ObservableCollection<Series>();
            Axes = new ObservableCollection<Axis>();
            ActualModel = new PlotModel();
            // series and axes are the plot's logical children, so their bindings read its data context
            Series.CollectionChanged += ElementsChanged;
            Axes.CollectionChanged += ElementsChanged;
        }

        public ObservableCollection<Series> Series { get; }
        public ObservableCollection<Axis> Axes { get; }
        public PlotModel ActualModel { get; private set; }
        public IPlotController Controller { get; set; }
        public IPlotController ActualController { get { return Controller ?? _defaultController; } }

        public int InvalidateFlag
        {
            get { return (int)GetValue(InvalidateFlagProperty); }
            set { SetValue(InvalidateFlagProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return Series.Cast<object>().Concat(Axes).GetEnumerator(); }
        }

        private void ElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in e.OldItems ?? new object[0]) RemoveLogicalChild(item);
            foreach (var item in e.NewItems ?? new object[0]) AddLogicalChild(item);
            InvalidatePlot();
        }

        /// <summary>Rebuilds the model from the series and axes elements.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            // Each call rebuilds and updates the model at once, on the calling thread, and renders
            // nothing. OxyPlot.Wpf also schedules a redraw of the control.
            var model = ActualModel;
            model.Axes.Clear();
            model.Series.Clear();
            foreach (var axis in Axes) model.Axes.Add(axis.CreateModel());
            foreach (var series in Series.Where(s => s.Visibility == Visibility.Visible)) model.Series.Add(series.CreateModel());
            ((IPlotModel)model).Update(updateData);
        }

        public void ResetAllAxes()
        {
            // Only the model's axes are reset in this stub. OxyPlot.Wpf then also calls
            // InvalidatePlot(false) to refresh the plot.
            ActualModel.ResetAllAxes();
        }
    }
}
