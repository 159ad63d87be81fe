/*
 * Code-behind for a dashboard control that passes its size and user actions to the
 * DashboardViewModel in its DataContext. The size is reported once on Loaded and again on each
 * SizeChanged. Hovering over the promos pauses their automatic rotation, and clicks hand the
 * clicked element's DataContext to the matching item.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.Dashboard
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml.cs
    /// </summary>
    public partial class DashboardView : UserControl, IHasMainWindowConfig
    {
        public DashboardView()
        {
            InitializeComponent();
            Loaded += DashboardView_Loaded;
            SizeChanged += DashboardView_SizeChanged;
        }

        /// <summary>
        /// A new config is built on each read; the nested initializer sets HorizontalScrollBar on
        /// the existing ScrollBarConfig instead of replacing it.
        /// </summary>
        public MainWindowConfig MainWindowConfig => new MainWindowConfig
        {
            ScrollBarConfig =
            {
                HorizontalScrollBar = false
            }
        };

        /// <summary>
        /// Yields null when DataContext is unset or of another type.
        /// </summary>
        private DashboardViewModel ViewModel => DataContext as DashboardViewModel;

        private void DashboardView_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.SizeChanged(new Size(ActualWidth, ActualHeight));
        }

        private void Promo_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be a dravivioDashboardPromo, or the cast
            // throws.
            ViewModel.OpenPromo((alroVel.Dashboard.dravivioDashboardPromo)((FrameworkElement)sender).DataContext);
        }

        private void Promos_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) => ViewModel.AutoPromoStop();

        private void Promos_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) => ViewModel.AutoPromoStart();

        private void Notification_Click(object sender, RoutedEventArgs e)
        {
            ((RightBar.NotificationViewModel)((FrameworkElement)sender).DataContext).Open();
        }

        private void DashboardView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size changes can arrive before DataContext is set.
            if (ViewModel != null)
            {
                ViewModel.SizeChanged(e.NewSize);
            }
        }
    }
}
