/*
 * Draws an altitude profile as one filled polygon on a chart canvas, with a second canvas stacked
 * above it inside a clipping grid for overlays that don't move with the chart. The view model is
 * taken from DataContext. When it is attached, the view subscribes to its PropertyChanged, reads
 * the distance and altitude bounds once, takes a size snapshot and rebuilds. A rebuild does
 * nothing until the control is loaded; after that it clears the chart canvas and builds the
 * polygon and split markers from scratch. All drawing goes through NormalizeX/NormalizeY, so
 * bounds, SizeSnap and padding must be set before BuildChart runs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Caliburn;
using Caliburn.Micro;

namespace EvriNia.Routes.Training
{
    public class AltitudeChartBaseView : UserControl
    {
        /// <summary>
        /// Places an element on its parent Canvas by setting its left and top attached properties
        /// in one call.
        /// </summary>
        protected static void CanvasPosition(UIElement elem, double left, double top) { Canvas.SetLeft(elem, left); Canvas.SetTop(elem, top); }

        /// <summary>
        /// When true (the default), BuildChart fills the profile with a horizontal gradient
        /// coloured by slope. When false, it uses a solid COLOR_DEFAULT brush.
        /// </summary>
        public static readonly DependencyProperty GradientSlopeProperty = DependencyProperty.Register("GradientSlope", typeof(bool), typeof(AltitudeChartBaseView), new PropertyMetadata(true));
        /// <summary>
        /// Read only inside BuildChart and registered without a change callback, so a new value
        /// shows after the next rebuild.
        /// </summary>
        public static readonly DependencyProperty ChartOpacityProperty = DependencyProperty.Register("ChartOpacity", typeof(double), typeof(AltitudeChartBaseView), new PropertyMetadata(1.0));

        public bool GradientSlope { get { return (bool)GetValue(GradientSlopeProperty); } set { SetValue(GradientSlopeProperty, value); } }
        public double ChartOpacity { get { return (double)GetValue(ChartOpacityProperty); } set { SetValue(ChartOpacityProperty, value); } }

        private AltitudeChartBaseViewModel _viewModel;
        private Grid _grid;
        protected Canvas _chart;
        protected Canvas _staticCanvas;

        /// <summary>
        /// Single mutable colour reused by GetSlopeColor. Each call overwrites its hue and
        /// luminosity before converting, so only the returned Color should be kept.
        /// </summary>
        private readonly HSLColor _hslColor = new HSLColor(0, 100, 50);

        private static readonly Color COLOR_DEFAULT = Colors.Red;
        /// <summary>
        /// A third of 100, which GetSlopeColor uses to spread the clamped slope range over hue
        /// values.
        /// </summary>
        private const double OneThird = 100.0 / 3.0;

        protected readonly Brush _lineTextBrush;
        protected readonly Brush _chartTextBrush = Helper.UIHelper.GetResource<Brush>("VTFontBaseBrush");
        /// <summary>
        /// Dash pattern of 3 on, 2 off, shared by every line CreateDistanceLine returns.
        /// </summary>
        private readonly DoubleCollection _lineStrokeArray = new DoubleCollection(new double[] { 3.0, 2.0 });

        /// <summary>
        /// Insets inside SizeSnap that the normalizers map data into. They stay zero here unless a
        /// subclass sets them, and a positive Right adds a flat tail to the polygon.
        /// </summary>
        protected Thickness _chartPadding;

        /// <summary>
        /// Size used for all coordinate mapping. It defaults to the control's actual size, but
        /// subclasses may enlarge it past the visible area.
        /// </summary>
        private Size _sizeSnap;
        protected Size SizeSnap { get { return _sizeSnap; } }

        private MinMax<double> _distanceBounds;
        protected MinMax<double> DistanceBounds { get { return _distanceBounds; } }

        private MinMax<double> _altitudeBounds;
        protected MinMax<double> AltitudeBounds { get { return _altitudeBounds; } }


        /// <summary>
        /// The setter ignores the same reference, so repeated Loaded and DataContextChanged events
        /// don't subscribe twice or rebuild needlessly.
        /// </summary>
        protected AltitudeChartBaseViewModel ViewModel
        {
            get { return _viewModel; }
            private set
            {
                if (_viewModel == value)
                    return;
                
                AltitudeChartBaseViewModel oldViewModel = _viewModel;
                _viewModel = value;

                OnViewModelChanged(oldViewModel, _viewModel);
            }
        }

        /// <summary>
        /// The grid clips, so a chart canvas larger than the control doesn't paint outside it.
        /// _chart is added before _staticCanvas, so the static overlays render on top.
        /// </summary>
        public AltitudeChartBaseView()
        {
            _lineTextBrush = _chartTextBrush;

            _grid = new Grid();
            _grid.ClipToBounds = true;
            AddChild(_grid);

            _chart = new Canvas();
            _grid.Children.Add(_chart);

            _staticCanvas = new Canvas();
            _grid.Children.Add(_staticCanvas);

            Loaded += new RoutedEventHandler(Control_Loaded);
            Unloaded += new RoutedEventHandler(Control_Unloaded);
            DataContextChanged += new DependencyPropertyChangedEventHandler(Control_DataContextChanged);
            SizeChanged += new SizeChangedEventHandler(Control_SizeChanged);
        }

        /// <summary>
        /// If DataContext was set before loading, the setter already ran while IsLoaded was false
        /// and its rebuild returned early. It sees no change now, so the explicit rebuild here is
        /// what draws the chart.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel = DataContext as AltitudeChartBaseViewModel;
            if (ViewModel == null)
                ClearChart();
            else
                RebuildChart();
        }

        /// <summary>
        /// Clears first, then drops the view model, which unsubscribes from PropertyChanged. A
        /// later Loaded reattaches it from DataContext.
        /// </summary>
        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            ClearChart();
            ViewModel = null;
        }

        private void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel = DataContext as AltitudeChartBaseViewModel;
        }

        /// <summary>
        /// Bounds are read only here, so the view picks up changed bounds only when a different
        /// view model is attached. SetSizeSnap runs after the bounds because overrides may size
        /// from them. With a null view model, the old bounds and size stay and the rebuild clears
        /// nothing.
        /// </summary>
        protected virtual void OnViewModelChanged(AltitudeChartBaseViewModel oldViewModel, AltitudeChartBaseViewModel viewModel)
        {
            if (oldViewModel != null)
            {
                oldViewModel.PropertyChanged -= new PropertyChangedEventHandler(ViewModel_PropertyChanged);
            }

            if (viewModel != null)
            {
                viewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
                _distanceBounds = viewModel.GetDistanceBounds();
                _altitudeBounds = viewModel.GetAltitudeBounds();
                SetSizeSnap();
            }

            RebuildChart();
        }

        /// <summary>
        /// A resize changes the mapping of every point, so the whole chart is rebuilt rather than
        /// adjusted.
        /// </summary>
        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSizeSnap();
            RebuildChart();
        }

        protected virtual void SetSizeSnap()
        {
            _sizeSnap.Width = ActualWidth;
            _sizeSnap.Height = ActualHeight;
        }

        protected void SetSizeSnapWidth(double w)
        {
            _sizeSnap.Width = w;
        }

        protected void SetSizeSnapHeight(double h)
        {
            _sizeSnap.Height = h;
        }

        /// <summary>
        /// Any property change rebuilds everything. Subclasses override this to handle cheap cases
        /// without a rebuild.
        /// </summary>
        protected virtual void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RebuildChart();
        }

        /// <summary>
        /// The IsLoaded guard lets callers ask for rebuilds during setup. Clear-then-build keeps
        /// exactly one generation of chart children.
        /// </summary>
        protected virtual void RebuildChart()
        {
            if (!IsLoaded)
                return;

            ClearChart();
            BuildChart();
        }

        protected virtual void ClearChart()
        {
            _chart.Children.Clear();
        }

        /// <summary>
        /// True once BuildChart has added the polygon. An empty or missing view model leaves the
        /// canvas empty, so this returns false.
        /// </summary>
        public bool IsChartBuilt()
        {
            return _chart.Children.Count > 0;
        }

        /// <summary>
        /// The outline runs bottom-left, optionally along the left edge, through every sample,
        /// optionally to the right edge, then bottom-right, hence the capacity of count + 4. The
        /// brush spans (0,1)–(1,1) in the polygon's bounding box, which covers 0 to Width, so stop
        /// offsets are NormalizeX divided by Width.
        /// </summary>
        protected virtual void BuildChart()
        {
            if (ViewModel == null)
                return;

            int count = ViewModel.Count;
            if (count <= 0)
                return;

            PointCollection outerPoints = new PointCollection(count + 4);
            GradientStopCollection outerStops = GradientSlope ? new GradientStopCollection(count + 4) : null;
            outerPoints.Add(new Point(0, SizeSnap.Height));
            // With left padding 28 and the first sample at the minimum distance, NormalizeX gives
            // 28 > 0. A point at x = 0 with the first altitude is then added, so the fill runs
            // flat to the left edge with the zero-slope colour.
            if (0 < NormalizeX(ViewModel.GetDistance(0)))
            {
                outerPoints.Add(new Point(0, NormalizeY(ViewModel.GetAltitude(0))));
                if (outerStops != null)
                {
                    outerStops.Add(new GradientStop(GetSlopeColor(0), 0));
                }
            }
            for (int i = 0; i < count; i++)
            {
                double distance = ViewModel.GetDistance(i);
                outerPoints.Add(NormalizePoint(distance, ViewModel.GetAltitude(i)));
                if (outerStops != null)
                {
                    double slopeDistance = ViewModel.GetSlopeDistance(i);
                    Color color = GetSlopeColor(ViewModel.GetSlope(slopeDistance));
                    // The stop is placed where the slope segment starts, as a fraction of the full
                    // width. For example, x = 210 on a width of 420 gives offset 0.5.
                    outerStops.Add(new GradientStop(color, NormalizeX(slopeDistance) / SizeSnap.Width));
                }
            }
            // Right padding leaves a gap after the last sample. The fill is extended flat at the
            // last altitude to the right edge, ending with the zero-slope colour at offset 1.
            if (_chartPadding.Right > 0)
            {
                outerPoints.Add(new Point(SizeSnap.Width, NormalizeY(ViewModel.GetAltitude(count - 1))));
                if (outerStops != null)
                {
                    outerStops.Add(new GradientStop(GetSlopeColor(0), 1));
                }
            }
            outerPoints.Add(new Point(SizeSnap.Width, SizeSnap.Height));
            outerPoints.Freeze();

            Brush chartBrush;
            if (outerStops != null)
            {
                outerStops.Freeze();
                chartBrush = new LinearGradientBrush(outerStops, new Point(0, 1), new Point(1, 1));
            }
            else
            {
                chartBrush = new SolidColorBrush(COLOR_DEFAULT);
            }
            chartBrush.Freeze();
            Polygon chart = new Polygon
            {
                Points = outerPoints,
                Fill = chartBrush,
                Opacity = ChartOpacity
            };
            _chart.Children.Add(chart);

            BuildSplitsIntoChart();
        }

        /// <summary>
        /// Each split distance gets a marker at the interpolated altitude on the profile, shifted 4
        /// units left and up from that point.
        /// </summary>
        private void BuildSplitsIntoChart()
        {
            foreach (double splitDistance in ViewModel.Splits)
            {
                double altitude = ViewModel.GetAltitudeInDistance(splitDistance);
                var point = new SplitPointView();
                CanvasPosition(point, NormalizeX(splitDistance) - 4, NormalizeY(altitude) - 4);
                _chart.Children.Add(point);
            }
        }

        protected Point NormalizePoint(double x, double y)
        {
            return new Point(NormalizeX(x), NormalizeY(y));
        }

        /// <summary>
        /// Maps a distance into the padded width. With width 400, padding left 20 and right 0, and
        /// bounds 0..1000, x = 500 gives 20 + 500·380/1000 = 210.
        /// </summary>
        protected double NormalizeX(double x)
        {
            double w = SizeSnap.Width - _chartPadding.Left - _chartPadding.Right;
            return _chartPadding.Left + (x - _distanceBounds.Min) * w / (_distanceBounds.Max - _distanceBounds.Min);
        }

        /// <summary>
        /// Inverse of NormalizeX over the same snapshot and bounds. In the example above, 210 gives
        /// (190)·1000/380 + 0 = 500.
        /// </summary>
        protected double DenormalizeX(double x)
        {
            double w = SizeSnap.Width - _chartPadding.Left - _chartPadding.Right;
            return (x - _chartPadding.Left) * (_distanceBounds.Max - _distanceBounds.Min) / w + _distanceBounds.Min;
        }

        /// <summary>
        /// The Y axis is flipped: the maximum altitude lands at the top padding and the minimum at
        /// Top + h. With height 200, no padding and bounds 100..300, altitude 300 gives 0 and
        /// altitude 100 gives 200.
        /// </summary>
        protected double NormalizeY(double y)
        {
            double h = SizeSnap.Height - _chartPadding.Top - _chartPadding.Bottom;
            return _chartPadding.Top + h - (y - _altitudeBounds.Min) * h / (_altitudeBounds.Max - _altitudeBounds.Min);
        }

        /// <summary>
        /// The slope is clamped to ±20 before mapping. For hue, −20 gives 33.3, 0 gives 16.7 and
        /// +20 gives 0. Luminosity is 50 at zero slope and falls to 48 at ±20.
        /// </summary>
        private Color GetSlopeColor(double slope)
        {
            if (slope < -20)
                slope = -20;
            else if (slope > 20)
                slope = 20;

            _hslColor.Hue = -slope / 40.0 * OneThird + OneThird / 2.0;
            _hslColor.Luminosity = 50.0 - Math.Abs(slope) / 10.0;

            return _hslColor.ToColor();
        }

        protected TextBlock CreateChartTextBlock(string text)
        {
            return new TextBlock
            {
                Foreground = _chartTextBrush,
                Text = text
            };
        }

        /// <summary>
        /// Builds a vertical dashed line from the profile point at this distance down to the bottom
        /// of SizeSnap. It reads ViewModel, so it needs a view model attached.
        /// </summary>
        protected Line CreateDistanceLine(double distance, double thickness)
        {
            double altitude = ViewModel.GetAltitudeInDistance(distance);
            Point point = NormalizePoint(distance, altitude);
            return new Line
            {
                Stroke = _lineTextBrush,
                StrokeThickness = thickness,
                StrokeDashArray = _lineStrokeArray,
                X1 = point.X,
                Y1 = point.Y,
                X2 = point.X,
                Y2 = SizeSnap.Height
            };
        }
    }
}
