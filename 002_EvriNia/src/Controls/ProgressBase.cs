/*
 * Base UserControl for segmented progress bars that holds the segment count, cell size, brushes
 * and corner radii a derived BuildPanel uses to draw. On Loaded it clamps Segments to at least 1,
 * takes the cell height from the actual height and splits the actual width among the segments. It
 * also derives rounded ends from half the height. Changing Segments recomputes the width once the
 * control is loaded and always calls BuildPanel, so derived classes must override it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriNia.Controls
{
    public class ProgressBase : UserControl
    {
        #region DependencyProperties
        public static readonly DependencyProperty SegmentsProperty = DependencyProperty
			.Register("Segments", typeof (int),
					  typeof (ProgressBase), new PropertyMetadata(1, OnSegmentsChanged));

        public int Segments
        {
            get { return (int)GetValue(SegmentsProperty); }
            set { SetValue(SegmentsProperty, value); }
        }

        private static void OnSegmentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = d as ProgressBase;
            // Width per cell is the share of ActualWidth minus the margin. With integer arithmetic
            // the margin term is 2 for any Segments above 1 and 0 for exactly 1, so 100 wide with
            // 4 segments gives 25 - 2 = 23.
            if (p.IsLoaded && p.Segments >= 1 && p.ActualWidth != 0 && !double.IsNaN(p.ActualWidth))
                p.CELL_WIDTH = p.ActualWidth / p.Segments - (p.Segments - 1) * MARGIN / (p.Segments > 1 ? p.Segments - 1 : p.Segments);
            p.BuildPanel();
        }
        #endregion

        #region Non-dependency properties
        protected double CELL_WIDTH = 20;
        protected double CELL_HEIGHT = 5;
        protected const int MARGIN = 2;

        /// <summary>
        /// Both brushes are looked up in application resources once, when the control is
        /// constructed.
        /// </summary>
        protected readonly SolidColorBrush activeBrush = (SolidColorBrush)Application.Current.Resources["VTOrangeBrush"];
        protected readonly SolidColorBrush inactiveBrush = (SolidColorBrush)Application.Current.Resources["VTGrayBrush"];
        protected readonly Thickness margin = new Thickness(MARGIN, 0, 0, 0);

        protected CornerRadius leftRadius;
        protected CornerRadius rightRadius;
        protected CornerRadius bothRadius;

        #endregion

        public ProgressBase()
        {
            Loaded += ProgressBase_Loaded;
        }

        void ProgressBase_Loaded(object sender, RoutedEventArgs e)
        {
            Segments = System.Math.Max(1, Segments);
            if (ActualHeight != 0 && !double.IsNaN(ActualHeight)) CELL_HEIGHT = ActualHeight;
            if (ActualWidth != 0 && !double.IsNaN(ActualWidth))
                CELL_WIDTH = ActualWidth / Segments - (Segments - 1) * MARGIN / (Segments > 1 ? Segments - 1 : Segments);

            leftRadius = new CornerRadius(CELL_HEIGHT / 2, 0, 0, CELL_HEIGHT / 2);
            rightRadius = new CornerRadius(0, CELL_HEIGHT / 2, CELL_HEIGHT / 2, 0);
            bothRadius = new CornerRadius(CELL_HEIGHT / 2);
        }

        protected virtual void BuildPanel()
        {
            throw new System.NotImplementedException("this method has to be implemented in derived class");
        }
    }
}
