/*
 * Draws a row of SegmentProgress cells, one per value in SegmentsInfo, each cell showing that
 * value as its progress. The row is rebuilt when the control loads and whenever SegmentsInfo is
 * replaced. Sizes, corner radii, spacing, brushes and Segments come from ProgressBase.
 */
using System.Collections.Generic;
using System.Windows;
using EvriNia.Controls;

namespace EvriNia.Challenges
{
    /// <summary>
    /// Interaction logic for ChallengeProgressPanel.xaml
    /// </summary>
    public partial class ChallengeProgressPanel : ProgressBase
    {
        /// <summary>
        /// The default is a single-element array holding 0, so an unbound panel shows one empty
        /// cell; this one array instance is the default for every panel.
        /// </summary>
        public static readonly DependencyProperty SegmentsInfoProperty =
            DependencyProperty.Register("SegmentsInfo", typeof(IList<float>), typeof(ChallengeProgressPanel), new PropertyMetadata(
                new float[1],
                new PropertyChangedCallback(SegmentsInfoPropertyChanged))
            );

        private static void SegmentsInfoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Reference comparison: assigning the same list again does not rebuild, and changing
            // items inside the list does not raise this callback.
            if (e.OldValue == e.NewValue)
                return;
            // The property is registered with ChallengeProgressPanel as owner, so d is always of
            // this type here.
            var panel = d as ChallengeProgressPanel;
            panel.BuildPanel();
        }

        public ChallengeProgressPanel()
        {
            InitializeComponent();
            this.Loaded += ChallengeProgressPanel_Loaded;
        }

        public IList<float> SegmentsInfo
        {
            get { return (IList<float>)GetValue(SegmentsInfoProperty); }
            set { SetValue(SegmentsInfoProperty, value); }
        }

        void ChallengeProgressPanel_Loaded(object sender, RoutedEventArgs e)
        {
            BuildPanel();
        }

        protected override void BuildPanel()
        {
            // Clearing first keeps a rebuild from adding cells next to the old ones.
            panel.Children.Clear();
            for (int i = 0; i < SegmentsInfo.Count; i++)
            {
                panel.Children.Add(new SegmentProgress()
                {
                    Width = CELL_WIDTH,
                    Height = CELL_HEIGHT,
                    Radius = Segments == 1 ? bothRadius : i == 0 ? leftRadius : i == Segments - 1 ? rightRadius : new CornerRadius(),
                    Margin = i == 0 ? new Thickness() : margin,
                    Progress = SegmentsInfo[i],
                    ActiveBrush = activeBrush,
                    InactiveBrush = inactiveBrush
                });
            }
        }
    }
}
