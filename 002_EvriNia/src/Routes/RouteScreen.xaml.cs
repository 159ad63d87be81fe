using System.Windows;
using System.Windows.Controls;
using alroVel.Route;

namespace EvriNia.Routes
{
    /// <summary>
    /// Shows visually a route.
    /// </summary>
    public partial class RouteScreen
    {
        /// <summary>
        /// Set if the icons should be shown.
        /// </summary>
		public bool ShowIcons
        {
            // Defaults to true through the property metadata, so icons show unless set to false.
            // XAML and bindings set the dependency property without calling this wrapper, so keep
            // it limited to GetValue and SetValue.
            get { return (bool)GetValue(ShowIconsProperty); }
            set { SetValue(ShowIconsProperty, value); }
        }

        /// <summary>
        /// Set if the name should be shown.
        /// </summary>
        public bool ShowName
        {
            // Also defaults to true through its metadata.
            get { return (bool)GetValue(ShowNameProperty); }
            set { SetValue(ShowNameProperty, value); }
        }

        /// <summary>
        /// DependencyProperty to set ShowIcons
        /// </summary>
		public static readonly DependencyProperty ShowIconsProperty =
            DependencyProperty.Register("ShowIcons", typeof(bool), typeof(RouteScreen), new PropertyMetadata(true));

        /// <summary>
        /// DependencyProperty to set ShowName
        /// </summary>
        public static readonly DependencyProperty ShowNameProperty =
            DependencyProperty.Register("ShowName", typeof(bool), typeof(RouteScreen), new PropertyMetadata(true));

        /// <summary>
        /// Resource key of image to be shown when no screen is available
        /// </summary>
        private const string _NoScreenResourceKey = "NoScreen";

        /// <summary>
        /// Create UI element to show visual presentation (screen) of a route.
        /// </summary>
        public RouteScreen()
        {
            // Loading the XAML hooks the image's ImageFailed event. The placeholder is then read
            // from this control's own Resources under "NoScreen", not from ancestor resources.
            InitializeComponent();
        }

        /// <summary>
        /// If a screen fails to be shown substitute it with screen not available such that a user knows no screen is available.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Screen_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ((Image)sender).Source = (System.Windows.Media.ImageSource)Resources[_NoScreenResourceKey];
        }
    }
}
