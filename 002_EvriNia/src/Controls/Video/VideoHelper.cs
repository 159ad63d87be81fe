using WPFMediaKit.DirectShow.Controls;

namespace EvriNia.Controls.Video
{
    public static class VideoHelper
    {
        /// <summary>Silences or restores a training video; without a player nothing happens.</summary>
        public static void Mute(MediaUriElement player, bool mute)
        {
            if (player != null)
                player.Volume = mute ? 0 : 1;
        }
    }
}
