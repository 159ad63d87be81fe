using System.Windows;
using System.Windows.Controls;
using EvriNia.Helper;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// The small view beside the training: it shows the map while the video is the main view,
    /// and the video while the map is.
    /// </summary>
    public partial class SecondaryView : UserControl
    {
        private FrameworkElement _map;
        private FrameworkElement _video;

        public SecondaryView()
        {
            InitializeComponent();
        }

        public bool HasSwappableContent => _map != null && _video != null;

        public void SetSwappableContent(FrameworkElement map, FrameworkElement video)
        {
            _map = map;
            _video = video;
        }

        public void SetViewMode(TrainingViewMode mode)
        {
            FrameworkElement other = mode == TrainingViewMode.Video ? _map : mode == TrainingViewMode.Map ? _video : null;
            if (host.Content == other)
                return;
            host.Content = null;
            if (other == null)
                return;
            other.RemoveFromParent();
            host.Content = other;
        }
    }
}
