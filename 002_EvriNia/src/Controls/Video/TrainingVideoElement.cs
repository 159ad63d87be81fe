using WPFMediaKit.DirectShow.MediaPlayers;

namespace EvriNia.Controls.Video
{
    /// <summary>
    /// The route video of a route training (WPFMediaKit element); its position is driven by
    /// TrainingVideoPlayerController.
    /// </summary>
    public class TrainingVideoElement : WPFMediaKit.DirectShow.Controls.MediaUriElement
    {
        protected override MediaPlayerBase OnRequestMediaPlayer()
        {
            return new TrainingSimpleVideoPlayerBase();
        }
    }
}
