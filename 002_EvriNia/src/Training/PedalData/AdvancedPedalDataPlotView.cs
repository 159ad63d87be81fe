/*
 * Draws pedal force as a polar plot on a canvas: a unit circle with a cross, plus one line per
 * angular sample showing the tangential and radial power at that crank angle. The view follows its
 * DataContext while loaded and subscribes to that view model's property changes. It redraws fully
 * whenever the tangential power, the view model or the size changes. SetSizeSnap must run before a
 * redraw, because it sets the centre, the circle radius and the power-to-pixel scale used by every
 * drawing step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using alroVel;
using System;
using alroVel.Collections;
using EvriNia.Helper;

namespace EvriNia.Training.PedalData
{
    public class AdvancedPedalDataPlotView : UserControl
    {
        /// <summary>
        /// The power that a vector line needs to span the whole gap between the unit circle and the
        /// shorter edge of the control.
        /// </summary>
        private const double MAX_TOP_POWER = 500d;
        /// <summary>
        /// The unit circle takes 70% of half the shorter side. The remaining 30% is room for the
        /// force lines.
        /// </summary>
        private const double UNIT_CIRCLE_RATIO= 0.7;

        protected Canvas _plot;

        private Point _center;
        private double _unitRadius;
        private double _forcePowerScale;

        private AdvancedPedalDataPlotViewModel _viewModel;

        protected readonly Brush _unitCircleBrush = UIHelper.GetResource<Brush>("VTGrayBrush");
        protected readonly Brush _darkBrush = UIHelper.GetResource<Brush>("VTFontBaseBrush");
        protected readonly Brush _purpleBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0x00, 0xFF));

        public AdvancedPedalDataPlotView()
        {
            _plot = new Canvas();
            AddChild(_plot);

            Loaded += Control_Loaded;
            Unloaded += Control_Unloaded;

            DataContextChanged += Control_DataContextChanged;
            SizeChanged += Control_SizeChanged;
        }

        /// <summary>
        /// Swapping the view model moves the PropertyChanged handler from the old instance to the
        /// new one, then redraws. Setting it to null clears the plot while loaded.
        /// </summary>
        private AdvancedPedalDataPlotViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (_viewModel == value) return;
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }

                _viewModel = value;
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                }

                RebuildPlot();
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only TangentialPower is watched. The view model sets both arrays before raising that
            // one notification.
            if (e.PropertyName == "TangentialPower")
            {
                RebuildPlot();
            }
        }

        /// <summary>
        /// Example: 300×200 gives a centre of (150, 100), a shorter half-side of 100, a unit radius
        /// of 70 and a scale of 30/500 = 0.06 pixels per unit of power. The radius never drops
        /// below 10.
        /// </summary>
        private void SetSizeSnap()
        {
            _center.X = ActualWidth / 2d;
            _center.Y = ActualHeight / 2d;

            var minRadius = Math.Min(_center.X, _center.Y);
            _unitRadius = Math.Max(minRadius * UNIT_CIRCLE_RATIO, 10);

            _forcePowerScale = (minRadius - _unitRadius) / MAX_TOP_POWER;
        }

        private void ClearPlot()
        {
            _plot.Children.Clear();
        }

        private void RebuildPlot()
        {
            // Nothing is drawn before Loaded. The Loaded handler assigns the view model, and that
            // triggers the first build.
            if (!IsLoaded) return;
            ClearPlot();

            if (ViewModel == null || ViewModel.IsEmpty)
            {
                return;
            }
            
            BuildPlot();
        }

        private void BuildPlot()
        {
            AddCrossToPlot();
            AddVectorPlot();
        }

        /// <summary>
        /// The cross and the circle are built around (0, 0). Positioning the path at the centre
        /// through Canvas.Left and Canvas.Top moves them into place.
        /// </summary>
        private void AddCrossToPlot()
        {
            var r = _unitRadius;
            var geometryGroup = new GeometryGroup();
            geometryGroup.Children.Add(new LineGeometry(new Point(-r, 0), new Point(r, 0)));
            geometryGroup.Children.Add(new LineGeometry(new Point(0, -r), new Point(0, r)));
            geometryGroup.Children.Add(new EllipseGeometry(new Point(), _unitRadius, _unitRadius));
            geometryGroup.Freeze();

            var path = new Path
            {
                Stroke = _unitCircleBrush,
                StrokeThickness = 1,
                Data = geometryGroup
            };

            AddToPlot(path, _center.X, _center.Y);
        }

        /// <summary>
        /// Sample i sits at angle i × AngleStep, measured clockwise from the top. Positive radial
        /// power points toward the centre. Positive tangential power points clockwise along the
        /// circle: at the top, tang 10 and rad 0 draw a line to the right. Non-negative tangential
        /// samples go into the dark group and negative ones into the purple group.
        /// </summary>
        private void AddVectorPlot()
        {
            var topPower = new GeometryGroup();
            var bottomPower = new GeometryGroup();

            double ang = 0;
            for (var i = 0; i < ViewModel.Count; i++)
            {
                var tang = ArrayHelper.GetCircular(ViewModel.TangentialPower, i);
                var rad = ArrayHelper.GetCircular(ViewModel.RadialPower, i);
                var vectorValue = Math.Sqrt(Math.Pow(tang, 2) + Math.Pow(rad, 2));
                var angOffset = Math.Atan2(tang, rad);

                var powerGroup = tang >= 0 ? topPower : bottomPower;
                var vectorAngle = ang - angOffset;

                Point unityStart = PointOnUnityCircle(ang);
                var len = vectorValue * _forcePowerScale;
                Point forceEnd = new Point(unityStart.X - Math.Sin(vectorAngle) * len,
                    unityStart.Y + Math.Cos(vectorAngle) * len);
                powerGroup.Children.Add(new LineGeometry(unityStart, forceEnd));

                ang += ViewModel.AngleStep;
            }

            topPower.Freeze();
            var topPath = new Path
            {
                Stroke = _darkBrush,
                StrokeThickness = 2,
                Data = topPower
            };

            // The vector lines use absolute canvas coordinates from PointOnUnityCircle, so their
            // paths are placed at (0, 0).
            AddToPlot(topPath, 0, 0);

            bottomPower.Freeze();
            var bottomPath = new Path
            {
                Stroke = _purpleBrush,
                StrokeThickness = 2,
                Data = bottomPower
            };

            AddToPlot(bottomPath, 0, 0);
        }

        private void AddToPlot(UIElement elem, double left = 0, double top = 0)
        {
            CanvasPosition(elem, left, top);
            _plot.Children.Add(elem);
        }
        
        private static void CanvasPosition(UIElement elem, double left, double top)
        {
            Canvas.SetLeft(elem, left);
            Canvas.SetTop(elem, top);
        }

        /// <summary>
        /// Angle 0 is the top of the circle, and angles grow clockwise because canvas Y grows
        /// downward: π/2 gives (centre X + r, centre Y).
        /// </summary>
        public Point PointOnUnityCircle(double rad, double offset = 0)
        {
            var r = _unitRadius + offset;
            return new Point(_center.X + (Math.Sin(rad) * r), _center.Y - (Math.Cos(rad) * r));
        }
        
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel = DataContext as AdvancedPedalDataPlotViewModel;
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            // The plot is cleared directly because RebuildPlot only clears while IsLoaded is true.
            ViewModel = null;
            ClearPlot();
        }

        private void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // DataContext changes before Loaded are ignored, because Control_Loaded reads the
            // DataContext anyway.
            if (!IsLoaded) return;
            ViewModel = DataContext as AdvancedPedalDataPlotViewModel;
        }

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSizeSnap();
            RebuildPlot();
        }
    }
}
