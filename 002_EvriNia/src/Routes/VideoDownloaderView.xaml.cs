/*
 * Code-behind that ties a download view model's Load and Unload to the control's lifetime and data
 * context, and forwards the buttons to that model.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Routes
{
    /// <summary>
    /// Progress and controls of a route video download (its data context); hidden without one.
    /// </summary>
    public partial class VideoDownloaderView : UserControl
    {
        public VideoDownloaderView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                // The previous model is unloaded when the context changes. The new one loads at
                // once only if the control is already loaded and the model is not; otherwise the
                // Loaded handler loads it.
                var old = e.OldValue as VideoDownloaderViewModel;
                if (old != null)
                    old.Unload();
                Visibility = Model == null ? Visibility.Collapsed : Visibility.Visible;
                if (Model != null && IsLoaded && !Model.IsLoaded)
                    Model.Load();
            };
            Loaded += (s, e) => { if (Model != null && !Model.IsLoaded) Model.Load(); };
            Unloaded += (s, e) => Model?.Unload();
        }

        private VideoDownloaderViewModel Model => DataContext as VideoDownloaderViewModel;

        /// <summary>
        /// The view is collapsed when there is no model, so these buttons act only when one is set.
        /// </summary>
        private void Start_Click(object sender, RoutedEventArgs e) => Model.Start();

        private void Pause_Click(object sender, RoutedEventArgs e) => Model.Pause();

        private void Cancel_Click(object sender, RoutedEventArgs e) => Model.Cancel();

        private void Redownload_Click(object sender, RoutedEventArgs e) => Model.Redownload();
    }
}
