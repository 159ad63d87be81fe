/*
 * Turns the base chart into a scrolling close-up that keeps the local user's position pinned under
 * an icon near the left edge. SetSizeSnap enlarges the virtual size so one distance unit maps to
 * one horizontal unit and altitude is scaled by 3.97. It also pads a full control width on the
 * right and half the height above and below. When LocalUserDistance changes, the chart canvas is
 * moved with a TranslateTransform instead of being rebuilt. Dashed slope-change lines are virtual
 * children that get visuals only while inside the visible distance window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using alroVel.Training.Member;
using EvriNia.Helper;
using EvriNia.Training.CurrentDataPanel;

namespace EvriNia.Routes.Training
{
    public class AltitudeChartDetailView : AltitudeChartBaseView
    {
        /// <summary>
        /// Hides the base property with a cast, so DataContext must be an
        /// AltitudeChartDetailViewModel or null; any other base view model makes this cast throw.
        /// </summary>
        protected AltitudeChartDetailViewModel ViewModel { get { return (AltitudeChartDetailViewModel)base.ViewModel; } }

        private const double _leftIconOffset = 10;
        /// <summary>
        /// Vertical units per altitude unit. Horizontal mapping is one unit per distance unit, so
        /// an altitude range of 50 makes the profile 198.5 units tall.
        /// </summary>
        private const double _altitudeScale = 3.97;
        private Path _userIcon;
        private TextBlock _slopeText;
        private double _slopeTextHeight;
        private TextBlock _userNameText;
        private CurrentGearsSimpleView _gearsText;
        private TranslateTransform _translateTransform;
        /// <summary>
        /// Distance range currently on screen, recomputed by every ShiftChart and read later by
        /// ShowVirtualChildren.
        /// </summary>
        private MinMax<double> _visibleDistanceRange;
        /// <summary>
        /// Slope-change lines in the order SlopeChanges yields them. ShowVirtualChildren's single
        /// pass treats this order as ascending distance.
        /// </summary>
        private List<AltitudeChartVirtualChild> _virtualChildren = new List<AltitudeChartVirtualChild>(32);
        /// <summary>
        /// Remembers which view model Load was called on. The base Unloaded handler runs first and
        /// sets ViewModel to null, so Unload must go through this field.
        /// </summary>
        private AltitudeChartDetailViewModel _loadedViewModel;

        public AltitudeChartDetailView()
        {
            // The mask fades the top of the control, as set out in CreateOpacityMask.
            OpacityMask = CreateOpacityMask();
            _translateTransform = new TranslateTransform();
            _chart.RenderTransform = _translateTransform;
            // One zero-depth white blur shared by the icon and the slope text, giving both a halo
            // that stays readable over the coloured fill.
            Effect effect = new DropShadowEffect()
            {
                ShadowDepth = 0,
                BlurRadius = 4,
                Color = Colors.White
            };
            _userIcon = UIImageHelper.GetPathIcon("vt_bike_arrow_down", true);
            _userIcon.Fill = Brushes.Black;
            _userIcon.Height = 36;
            _userIcon.Effect = effect;
            Canvas.SetLeft(_userIcon, _leftIconOffset);
            _staticCanvas.Children.Add(_userIcon);

            _slopeTextHeight = 36;
            _slopeText = new TextBlock
            {
                FontSize = _slopeTextHeight,
                Foreground = _userIcon.Fill,
                FontWeight = FontWeights.Bold,
                Effect = effect
            };
            Canvas.SetLeft(_slopeText, _leftIconOffset + _userIcon.Width + 2);
            _staticCanvas.Children.Add(_slopeText);

            _userNameText = CreateChartTextBlock(null);
            Canvas.SetLeft(_userNameText, 12);
            Canvas.SetBottom(_userNameText, 3);
            _staticCanvas.Children.Add(_userNameText);

            _gearsText = new CurrentGearsSimpleView();
            var textBlock = _gearsText.TextBlock;
            textBlock.Foreground = _chartTextBrush;
            textBlock.FontSize = EvriNia.Helper.UIHelper.GetResource<double>("VTBigFontSize");
            textBlock.FontWeight = FontWeights.Bold;
            Canvas.SetRight(_gearsText, 3);
            Canvas.SetBottom(_gearsText, 3);
            _staticCanvas.Children.Add(_gearsText);
            
            // Left padding puts the user's mapped distance under the icon's horizontal centre, at
            // 10 + width/2. Top is overwritten later by SetSizeSnap.
            _chartPadding.Top = _userIcon.Height;
            _chartPadding.Left = _userIcon.Width / 2 + _leftIconOffset;

            // This runs after the base Loaded handler, so ViewModel has already been read from
            // DataContext.
            Loaded += (s, e) => { if (ViewModel != null) { ViewModel.Load(); _loadedViewModel = ViewModel; } };
            Unloaded += (s, e) => { if (_loadedViewModel != null) { _loadedViewModel.Unload(); _loadedViewModel = null; } };
        }

        /// <summary>
        /// The overlays are refreshed before the base subscribes and rebuilds. LocalUser is cast to
        /// dravivioITrainingMember only when ShowUserName is true.
        /// </summary>
        protected override void OnViewModelChanged(AltitudeChartBaseViewModel oldBaseViewModel, AltitudeChartBaseViewModel baseViewModel)
        {
            AltitudeChartDetailViewModel viewModel = ViewModel;
            AltitudeChartDetailViewModel oldViewModel = (AltitudeChartDetailViewModel)oldBaseViewModel;

            _userNameText.Text = viewModel != null && viewModel.ShowUserName ? ((dravivioITrainingMember)viewModel.LocalUser).MemberName : null;
            _gearsText.DataContext = viewModel == null ? null : viewModel.GearsData;

            base.OnViewModelChanged(oldBaseViewModel, baseViewModel);
        }

        /// <summary>
        /// Example: actual size 800×200, distance 0..5000, left padding 28 and altitude 100..150.
        /// Right = 800, Top = Bottom = 100 and the icon top is 64. Width becomes 5000 + 800 + 28 =
        /// 5828 and height 50·3.97 + 200 = 398.5. Padding is computed from the actual size before
        /// the snapshot is enlarged.
        /// </summary>
        protected override void SetSizeSnap()
        {
            base.SetSizeSnap();

            _chartPadding.Right = SizeSnap.Width;
            _chartPadding.Top = SizeSnap.Height / 2;
            _chartPadding.Bottom = SizeSnap.Height / 2;
            // position icon
            double iconTop = SizeSnap.Height / 2 - _userIcon.Height;
            Canvas.SetTop(_userIcon, iconTop);
            // The slope text is raised by a quarter of its font size relative to the icon top.
            Canvas.SetTop(_slopeText, iconTop - 0.25 * _slopeTextHeight);

            double w = DistanceBounds.Max - DistanceBounds.Min + _chartPadding.Right + _chartPadding.Left;
            SetSizeSnapWidth(w);

            double h = (AltitudeBounds.Max - AltitudeBounds.Min) * _altitudeScale + _chartPadding.Top + _chartPadding.Bottom;
            SetSizeSnapHeight(h);
        }

        /// <summary>
        /// Position updates only move the chart. Every other property falls through to a full
        /// rebuild.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LocalUserDistance")
            {
                ShiftChart();
                return;
            }

            base.ViewModel_PropertyChanged(sender, e);
        }

        protected override void ClearChart()
        {
            base.ClearChart();
            _virtualChildren.Clear();
        }

        /// <summary>
        /// The virtual lines and the shift happen only when the base actually drew a polygon, so an
        /// empty or missing view model stops here.
        /// </summary>
        protected override void BuildChart()
        {
            base.BuildChart();
            if (!IsChartBuilt())
                return;
            BuildVirtualSlopeLines();
            ShiftChart();
        }

        /// <summary>
        /// Translates the canvas so the user's point lands at (Left, Top), the bottom centre of the
        /// icon. With Left = 28 and distance 1000, x0 = 1028 and X = −1000, so the visible range is
        /// 972..1772 for an 800-wide control. The format gives "+2.5 %" or "−1.0 %", and zero gives
        /// "+0.0 %".
        /// </summary>
        private void ShiftChart()
        {
            double distance = ViewModel.LocalUserDistance;
            double altitude = ViewModel.LocalUserAltitude;

            double x0 = NormalizeX(distance);
            double y0 = NormalizeY(altitude);
            _translateTransform.X = -x0 + _chartPadding.Left;
            _translateTransform.Y = -y0 + _chartPadding.Top;
            _visibleDistanceRange.Min = DenormalizeX(-_translateTransform.X);
            _visibleDistanceRange.Max = DenormalizeX(-_translateTransform.X + this.ActualWidth);

            double slope = ViewModel.LocalUserSlope;
            string slopeText = string.Format("{0:+0.0;-0.0} %", slope);
            _slopeText.Text = slopeText;

            // Visual creation is deferred to background priority, so frequent position updates
            // don't block input and rendering.
            Dispatcher.BeginInvoke(new Action(() => ShowVirtualChildren()), DispatcherPriority.Background);
        }

        /// <summary>
        /// One pass over the ordered children: phase 0 is before the window, phase 1 inside it and
        /// phase 2 past it. Children in phase 1 get a visual if they lack one. Children in the
        /// other phases lose theirs, so only lines near the user exist as elements.
        /// </summary>
        private void ShowVirtualChildren()
        {
            if (_virtualChildren.Count <= 0)
                return;

            double minX = _visibleDistanceRange.Min;
            double maxX = _visibleDistanceRange.Max;
            int phase = 0;
            foreach (var virtualChild in _virtualChildren)
            {
                if (phase == 0 && virtualChild.Distance >= minX) { phase = 1; }
                if (phase == 1 && virtualChild.Distance > maxX) { phase = 2; }

                UIElement visual = virtualChild.Visual;
                if (phase == 1)
                {
                    if (visual == null)
                    {
                        visual = virtualChild.CreateVisual();
                        _chart.Children.Add(visual);
                    }
                }
                else
                {
                    if (visual != null)
                    {
                        _chart.Children.Remove(visual);
                        virtualChild.DisposeVisual();
                    }
                }
            }
        }

        /// <summary>
        /// The list is cleared by ClearChart before each build, so it holds one child per slope
        /// change of the current view model.
        /// </summary>
        private void BuildVirtualSlopeLines()
        {
            var changePoints = ViewModel.SlopeChanges;
            int n = changePoints.Count;
            if (n <= 0)
                return;
            if (_virtualChildren.Capacity < n)
                _virtualChildren.Capacity = n;

            foreach (double distance in changePoints)
                _virtualChildren.Add(new VirtualSlopeLine(distance, this));
        }

        /// <summary>
        /// CreateVisual stores its line in Visual, so later passes see that it already exists and
        /// can remove it.
        /// </summary>
        private class VirtualSlopeLine : AltitudeChartVirtualChild
        {
            private AltitudeChartDetailView _parent;

            internal VirtualSlopeLine(double distance, AltitudeChartDetailView parent)
                : base(distance)
            {
                _parent = parent;
            }

            public override UIElement CreateVisual()
            {
                return Visual = _parent.CreateDistanceLine(Distance, 1);
            }
        }

        /// <summary>
        /// Relative to the control, full opacity runs from 10% of the height downward and fades
        /// toward the top edge. At y = 0 the gradient is already 80% of the way to transparent.
        /// </summary>
        private Brush CreateOpacityMask()
        {
            return new LinearGradientBrush()
            {
                StartPoint = new Point(0.0, 0.1),
                EndPoint = new Point(0.0, -0.025),
                GradientStops =
                {
                    new GradientStop(Colors.Black, 0.0),
                    new GradientStop(Colors.Transparent, 1.0)
                }
            };
        }
    }
}
