/*
 * Code-behind for an about control: it passes hyperlink clicks to OpenUriHelper and a button click
 * to its view model, and reports a scroll bar configuration with horizontal scrolling off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using EvriNia.Helper;
using EvriNia.Main;

namespace EvriNia.Settings
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl, IHasScrollBarConfig
    {
        private ScrollBarConfig _scrollBarConfig;

        public AboutView()
        {
            InitializeComponent();
            _scrollBarConfig = new ScrollBarConfig
            {
                HorizontalScrollBar = false
            };
        }

        /// <summary>
        /// The cast fails with InvalidCastException if the DataContext is another type.
        /// </summary>
        private AboutViewModel ViewModel => (AboutViewModel)DataContext;

        public ScrollBarConfig ScrollBarConfig => _scrollBarConfig;

        private void Navigate(object sender, RequestNavigateEventArgs e)
        {
            // AbsoluteUri throws for a relative URI, while the two handlers below pass
            // OriginalString, the link text as written.
            OpenUriHelper.Open(e.Uri.AbsoluteUri);
        }

        private void NavigateVTWeb(object sender, RequestNavigateEventArgs e)
        {
            OpenUriHelper.OpenVTWeb(e.Uri.OriginalString);
        }

        private void NavigateVTMyWeb(object sender, RequestNavigateEventArgs e)
        {
            OpenUriHelper.OpenVTMyWeb(e.Uri.OriginalString);
        }

        private void OpenOss(object sender, RoutedEventArgs e)
        {
            ViewModel.OpenOss();
        }
    }
}
