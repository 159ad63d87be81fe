using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Workouts;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace EvriNia.Controls.Video
{
    /// <summary>
    /// Implementation of <see cref="MediaUriElement"/> which can use <see cref="TrainingSimpleVideoPlayerBase"/> as a media player implementation.
    /// </summary>
    public class TrainingSimpleVideoElement : MediaUriElement, Caliburn.Micro.IHandle<WorkoutMediaSkipMessage>
    {
        /// <summary>
        /// Messenger.
        /// </summary>
        protected readonly IEventAggregator _messenger;

        /// <summary>
        /// Since on top of <see cref="MediaUriElement"/> there should be used <see cref="TrainingSimpleVideoPlayerBase"/>,
        /// the implementation is overriden just to return <see cref="TrainingSimpleVideoPlayerBase"/>.
        /// <see cref="MediaUriElement.OnRequestMediaPlayer"/>
        /// </summary>
        /// <returns><see cref="TrainingSimpleVideoPlayerBase"/></returns>
        protected override MediaPlayerBase OnRequestMediaPlayer()
        {
            // Every element uses the player that reports audio failures instead of throwing.
            return new TrainingSimpleVideoPlayerBase();
        }

        /// <summary>
        /// Unloaded handling - unsubscribe.
        /// </summary>
        /// <param name="sender">Sender of unloaded message.</param>
        /// <param name="e">Unload parameters.</param>
        void TrainingSimpleVideoPlayer_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing on unload stops skip messages from reaching a player that is no longer
            // shown.
            _messenger.Unsubscribe(this);
        }

        /// <summary>
        /// Loaded handling - subscribe.
        /// </summary>
        /// <param name="sender">Sender of loaded message.</param>
        /// <param name="e">Load parameters.</param>
        void TrainingSimpleVideoPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            _messenger.Subscribe(this);
        }

        /// <summary>
        /// Create new instance of TrainingSimpleVideoPlayer.
        /// </summary>
        public TrainingSimpleVideoElement()
        {
            // Subscription waits for Loaded, so a player that is built but never shown does not
            // receive skip messages.
            _messenger = IoC.Get<IEventAggregator>();
            Loaded += new RoutedEventHandler(TrainingSimpleVideoPlayer_Loaded);
            Unloaded += new RoutedEventHandler(TrainingSimpleVideoPlayer_Unloaded);
        }

        #region - IHandle -

        /// <summary>
        /// Rewind the position based on the media skip message.
        /// </summary>
        /// <param name="message">Skip message.</param>
        public void Handle(WorkoutMediaSkipMessage message)
        {
            // MediaPosition is in 100-nanosecond units, so the seconds are multiplied by
            // 10,000,000; for example 2.5 s gives 25,000,000. Any fraction of a unit is cut off by
            // the cast.
            MediaPosition =(long)(message.Time * 10000000);
        }

        #endregion
    }
}
