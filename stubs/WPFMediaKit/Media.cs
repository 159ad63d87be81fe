// Stand-in for WPFMediaKit (not the library's code): a video element and its player. Plain: it keeps the state it is
// told (playing, paused, position) but decodes and shows nothing.
using System;
using System.Windows;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public enum MediaState
    {
        Manual, Play, Stop, Close, Pause
    }

    public abstract class MediaPlayerBase
    {
        public long MediaPosition { get; set; }
        public virtual void Play() { }
        public virtual void Pause() { }
        public virtual void Stop() { }
        public virtual void Close() { }
    }

    public class MediaUriPlayer : MediaPlayerBase
    {
        public Uri Source { get; set; }
        public string AudioRenderer { get; set; }

        public override void Play()
        {
            if (AudioRenderer != null)
                InsertAudioRenderer(AudioRenderer);
        }

        /// <summary>
        /// The body is empty here, so the name given is ignored. In the library this method adds
        /// the named DirectShow audio renderer to the player's graph.
        /// </summary>
        protected virtual void InsertAudioRenderer(string audioDeviceName)
        {
        }
    }
}

namespace WPFMediaKit.DirectShow.Controls
{
    using WPFMediaKit.DirectShow.MediaPlayers;

    public class MediaUriElement : FrameworkElement
    {
        public static readonly RoutedEvent MediaOpenedEvent =
            EventManager.RegisterRoutedEvent("MediaOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaUriElement));

        private MediaPlayerBase _player;

        public event RoutedEventHandler MediaOpened
        {
            add { AddHandler(MediaOpenedEvent, value); }
            remove { RemoveHandler(MediaOpenedEvent, value); }
        }

        public MediaState LoadedBehavior { get; set; }
        public MediaState UnloadedBehavior { get; set; }
        public bool IsPlaying { get; private set; }
        public Uri Source { get; set; }
        public double Volume { get; set; } = 1;

        protected MediaPlayerBase MediaPlayer
        {
            get { return _player ?? (_player = OnRequestMediaPlayer()); }
        }

        public long MediaPosition
        {
            get { return MediaPlayer.MediaPosition; }
            set { MediaPlayer.MediaPosition = value; }
        }

        protected virtual MediaPlayerBase OnRequestMediaPlayer()
        {
            return new MediaUriPlayer();
        }

        public void Play() { MediaPlayer.Play(); IsPlaying = true; }
        public void Pause() { MediaPlayer.Pause(); IsPlaying = false; }
        public void Stop() { MediaPlayer.Stop(); IsPlaying = false; }
        public void Close() { MediaPlayer.Close(); IsPlaying = false; }
    }
}
