using System;
using System.Collections.Generic;
using System.IO;

namespace alroVel.Device.PedalData
{
    /// <summary>
    /// The raw frames of one pedal stroke as received, kept for the activity's pedal data file.
    /// </summary>
    public class dravivioBlePedalDataPacket
    {
        public dravivioBlePedalDataPacket(List<byte[]> frames, DateTime receivedTime)
        {
            Frames = new List<byte[]>(frames);
            ReceivedTime = receivedTime;
        }

        public IReadOnlyList<byte[]> Frames { get; private set; }

        public DateTime ReceivedTime { get; private set; }

        /// <summary>
        /// Training time in ms at which the stroke was received.
        /// </summary>
        public uint ElapsedTime { get; private set; }

        public bool ElapsedTimeValid { get; private set; }

        /// <summary>
        /// Takes the training's elapsed time now and moves it back by the packet's age. A packet
        /// older than the training itself gets no valid time.
        /// </summary>
        public void SetElapsedTime(uint elapsedNowMs)
        {
            double age = Math.Max(0, DateTime.Now.Subtract(ReceivedTime).TotalMilliseconds);
            ElapsedTimeValid = elapsedNowMs >= age;
            ElapsedTime = ElapsedTimeValid ? (uint)(elapsedNowMs - age) : 0;
        }

        /// <summary>
        /// Elapsed time, frame count, then each frame prefixed by its length.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(ElapsedTime);
            writer.Write((byte)Frames.Count);
            foreach (var frame in Frames)
            {
                writer.Write((byte)frame.Length);
                writer.Write(frame);
            }
        }
    }
}
