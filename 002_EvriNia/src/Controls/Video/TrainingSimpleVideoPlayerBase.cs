using Caliburn.Micro;
using System;
using EvriNia.Main;
using EvriNia.Workouts;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace EvriNia.Controls.Video
{
    /// <summary>
    /// Implementaion of MediaUriPlayer to wrap exception for audio renderer including notification message into the screen.
    /// </summary>
    public class TrainingSimpleVideoPlayerBase : MediaUriPlayer
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly log4net.ILog log = alroVel.dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Creates new instance of TrainingSimpleVideoPlayerBase.
        /// </summary>
        public TrainingSimpleVideoPlayerBase()
            : base()
        {
        }

        /// <summary>
        /// Try to insert audio redner but if exception is occurred, notification message is printed onto screen.
        /// <see cref="MediaUriPlayer.InsertAudioRenderer(string)"/>
        /// </summary>
        /// <param name="audioDeviceName">See MediaUriPlayer.</param>
        protected override void InsertAudioRenderer(string audioDeviceName)
        {
            // A failure to add the audio renderer is logged and shown to the rider instead of
            // being thrown, so the video can still play without sound.
            try
            {
                base.InsertAudioRenderer(audioDeviceName);
            }
            catch (Exception exp)
            {
                log.Warn("cannot render sound", exp);
                // Published on the UI thread, because the renderer may be set up on another
                // thread.
                IoC.Get<IEventAggregator>().PublishOnUIThread(NotificationMessage.Warn("Cannot play sound:" + exp.Message));
            }
        }
    }
}
