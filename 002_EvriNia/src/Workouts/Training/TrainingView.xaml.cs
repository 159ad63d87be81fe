using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Workouts.Training
{
    /// <summary>
    /// The training window's content for a workout (and an FTP test): load, values, graph or video.
    /// </summary>
    public partial class TrainingView : UserControl
    {
        public TrainingView(TrainingViewModel model)
        {
            InitializeComponent();
            videoPlayer.Source = model.HasVideo ? model.WorkoutVideoURL : null;
            model.VideoPlayer = videoPlayer;
            VTBind.BindModel(this, model);
        }
    }
}
