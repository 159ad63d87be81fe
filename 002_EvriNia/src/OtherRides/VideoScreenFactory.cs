/*
 * Makes a preview image for a video file. It asks NReco's FFMpegConverter for a thumbnail at
 * FrameTime, written into a memory stream, and turns that stream into a BitmapImage through
 * UIImageHelper. FreeRideViewModel calls CreateScreen on a background thread.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using NReco.VideoConverter;
using EvriNia.Helper;

namespace EvriNia.OtherRides {

    public class VideoScreenFactory {

        /// <summary>
        /// The frame position passed to the converter, 5 unless FrameTime is changed.
        /// </summary>
        private float _frameTime = 5f;

        public float FrameTime {
            get { return _frameTime; }
            set { _frameTime = value; }
        }

        private void converter_LogReceived(object sender, FFMpegLogEventArgs e) {
            // No logging yet ...
        }

        private Stream GetVideoThumbnail(string videoPath) {
            FFMpegConverter converter = new FFMpegConverter();
            converter.LogReceived += this.converter_LogReceived;
            try {
                MemoryStream thumbStream = new MemoryStream();
                converter.GetVideoThumbnail(videoPath, thumbStream, _frameTime);

                // Thumb is corrupt
                if (thumbStream.Length == 0) {
                    // Retries with no frame time so the converter picks its default frame. The
                    // stream is still empty, so the two attempts don't mix.
                    converter.GetVideoThumbnail(videoPath, thumbStream, null);
                }

                // Rewinds so the image reader starts at the first byte rather than at the end of
                // what was written.
                thumbStream.Position = 0;

                return thumbStream;
            }
            catch {
                // Stops the converter before the exception propagates. The finally block still
                // removes the log handler.
                converter.Abort();
                throw;
            }
            finally {
                converter.LogReceived -= this.converter_LogReceived;
            }
        }

        public BitmapImage CreateScreen(string videoPath) {
            // Checked here so a missing file gives a clear ArgumentException naming the path
            // instead of a converter error.
            if (!File.Exists(videoPath)) {
                throw new ArgumentException($"Video file '{videoPath}' not found.", nameof(videoPath));
            }

            return UIImageHelper.CreateBitmapImage(this.GetVideoThumbnail(videoPath));
        }
    }
}
