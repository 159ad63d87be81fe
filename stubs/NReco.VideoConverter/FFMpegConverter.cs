// Stand-in for NReco.VideoConverter (not the library's code): takes one frame of a video as JPEG by running the ffmpeg
// program found on the PATH, passing its log lines on.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace NReco.VideoConverter
{
    public class FFMpegLogEventArgs : EventArgs
    {
        public FFMpegLogEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; private set; }
    }

    public class FFMpegConverter
    {
        private Process _process;

        public event EventHandler<FFMpegLogEventArgs> LogReceived;

        /// <summary>Writes the frame at frameTime seconds (the first when null) to output; nothing when there is none.</summary>
        public void GetVideoThumbnail(string inputFile, Stream outputJpegStream, float? frameTime)
        {
            string seek = frameTime.HasValue ? "-ss " + frameTime.Value.ToString(CultureInfo.InvariantCulture) + " " : "";
            var info = new ProcessStartInfo("ffmpeg", seek + "-i \"" + inputFile + "\" -vframes 1 -f image2pipe -vcodec mjpeg -")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true
            };
            using (_process = Process.Start(info))
            {
                _process.ErrorDataReceived += (s, e) => { if (e.Data != null) LogReceived?.Invoke(this, new FFMpegLogEventArgs(e.Data)); };
                _process.BeginErrorReadLine();
                _process.StandardOutput.BaseStream.CopyTo(outputJpegStream);
                _process.WaitForExit();
            }
            _process = null;
        }

        public void Abort()
        {
            var process = _process;
            if (process != null && !process.HasExited)
                process.Kill();
        }
    }
}
