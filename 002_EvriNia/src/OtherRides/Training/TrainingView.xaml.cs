using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.OtherRides.Training
{
    /// <summary>
    /// The training window's content for a free ride; it starts a new free ride training.
    /// </summary>
    public partial class TrainingView : UserControl
    {
        public TrainingView()
        {
            InitializeComponent();
            var model = new TrainingViewModel();
            videoPlayer.Source = model.VideoUrl;
            model.VideoPlayer = videoPlayer;
            VTBind.BindModel(this, model);
        }
    }
}
