/*
 * Draws a ProgressBase as a row of Border cells in progressPanel, rebuilding the whole row on load
 * and whenever Progress changes. Because the base constructor registers its Loaded handler first,
 * the sizes and corner radii are computed before this control's Loaded rebuild reads them.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Controls
{
    public partial class ProgressControl : ProgressBase
    {
        #region Dependency Properties
        public static readonly DependencyProperty ProgressProperty = DependencyProperty
            .Register("Progress", typeof(int),
                      typeof(ProgressControl), new PropertyMetadata(0, OnProgressChanged));

        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as ProgressControl)).BuildPanel();
        }
        #endregion

        public ProgressControl()
        {
            InitializeComponent();
            Loaded += ProgressControl_Loaded;
        }

        void ProgressControl_Loaded(object sender, RoutedEventArgs e)
        {
            BuildPanel();
        }

        protected override void BuildPanel()
        {
            if (progressPanel.Children.Count > 0) progressPanel.Children.Clear();

            // A single segment is one fully rounded bar that turns active only when Progress
            // equals 1.
            if (Segments == 1)
            {
                progressPanel.Children.Add(new Border
                    {
                        Width = CELL_WIDTH,
                        Height = CELL_HEIGHT,
                        Background = (Progress == Segments ? activeBrush : inactiveBrush),
                        CornerRadius = bothRadius
                    });
            }
            else
            {
                for (int i = 0; i < Segments; ++i)
                {
                    // Cell i is active while Progress > i, so with 5 segments and Progress 3 the
                    // first three are active. Only cells after the first get the left margin, and
                    // only the first and last get rounded outer corners.
                    var border = new Border { Width = CELL_WIDTH, Height = CELL_HEIGHT, Margin = (i == 0 ? new Thickness() : margin), Background = (Progress > i ? activeBrush : inactiveBrush) };
                    if (i == 0) border.CornerRadius = leftRadius;
                    else if (i == Segments - 1) border.CornerRadius = rightRadius;
                    progressPanel.Children.Add(border);
                }
            }
        }
    }
}
