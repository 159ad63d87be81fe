/*
 * Collects one leg's pedal data packets in a concurrent stack and serializes them in arrival order
 * as a gzip-compressed, base64 string. Add pushes packets; GetStringEncoded takes a snapshot, puts
 * it oldest-first and writes each packet through a BinaryWriter.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using alroVel.Collections;
using alroVel.Device.PedalData;
using alroVel.IO;

namespace alroVel.Activity
{
    public class dravivioActivityPedalDataLeg
    {
        private ConcurrentStack<dravivioBlePedalDataPacket> Data { get; }
            = new ConcurrentStack<dravivioBlePedalDataPacket>();

        public bool IsEmpty
        {
            get
            {
                return Data.IsEmpty;
            }
        }

        public void Add(dravivioBlePedalDataPacket packet)
        {
            Data.Push(packet);
        }

        public string GetStringEncoded()
        {
            dravivioBlePedalDataPacket[] packets = GetData();
            // An empty leg gives null rather than an encoded empty stream.
            if (packets.Length == 0)
            {
                return null;
            }

            return dravivioEncoder.ToBase64GzipString(gzipStream =>
            {
                WriteData(packets, gzipStream);
            });
        }

        private void WriteData(dravivioBlePedalDataPacket[] packets, System.IO.Compression.GZipStream gzipStream)
        {
            // Disposing the writer also disposes the gzip stream under it.
            using (BinaryWriter stream = new BinaryWriter(gzipStream, Encoding.ASCII))
            {
                foreach (var packet in packets)
                {
                    packet.WriteTo(stream);
                }
            }
        }

        private dravivioBlePedalDataPacket[] GetData()
        {
            dravivioBlePedalDataPacket[] packets = Data.ToArray();
            // A stack snapshot lists the newest packet first; reversing restores push order, so
            // pushes A, B, C come out as C, B, A and are written as A, B, C.
            packets = packets.Reverse().ToArray(packets.Length);
            return packets;
        }
    }
}
