/*
 * Keeps one TCP connection per device and turns it into a stream of ASCII lines. Connect starts a
 * single background attempt; on success OnConnected stores the client and writer, calls
 * DeviceConnected, then starts a chained line reader and a timer for DoRoutine. The read chain, a
 * failed write and Disconnect all end in Drop, which clears the shared state under the lock and
 * reports the loss once. Subclasses supply the port and the parsing and routine hooks.
 */
using alroVel.Threading;
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace alroVel.Device.IP
{
    /// <summary>
    /// A device spoken to in ASCII lines over TCP. Connect opens the connection in the background;
    /// while it is open every line received goes to DataRecieve and DoRoutine runs on a timer.
    /// </summary>
    public abstract class dravivioDeviceIP : dravivioDevice
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

        /// <summary>
        /// Read once, when the routine timer is created after a successful connect, so a change
        /// takes effect on the next connection.
        /// </summary>
        protected int routinePeriod = 50;

        private TcpClient client;
        private StreamWriter writer;
        /// <summary>
        /// True from the start of an attempt until it succeeds or fails; with client, it keeps
        /// Connect from starting a second attempt.
        /// </summary>
        private bool connecting;
        private OneTickTimer timer;

        protected dravivioDeviceIP(dravivioDeviceIPInfo info)
        {
            DeviceInfo = info;
        }

        public override dravivioDeviceMainType MainType => dravivioDeviceMainType.IP;

        public override dravivioDeviceConnectionStatus ConnectionStatus
        {
            get
            {
                if (client != null && client.Connected)
                    return dravivioDeviceConnectionStatus.Connected;
                return connecting ? dravivioDeviceConnectionStatus.Connecting : dravivioDeviceConnectionStatus.Disconnected;
            }
        }

        public override void Connect()
        {
            base.Connect();
            // Check and set happen together under the lock, so concurrent calls, such as the
            // manager's periodic ones, start at most one attempt.
            lock (this)
            {
                if (connecting || client != null)
                    return;
                connecting = true;
            }
            // The ID text is used directly as the host to connect to.
            var address = DeviceInfo.DeviceID.IDValue;
            var tcp = new TcpClient();
            // The client goes to the callback through the closure, because the client field is set
            // only once the connection succeeds.
            tcp.BeginConnect(address, GetPort(), ar => OnConnected(tcp, ar), null);
        }

        private void OnConnected(TcpClient tcp, IAsyncResult ar)
        {
            try
            {
                tcp.EndConnect(ar);
                lock (this)
                {
                    client = tcp;
                    // AutoFlush sends each Write at once, so a written command does not wait in
                    // the buffer.
                    writer = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { AutoFlush = true };
                    connecting = false;
                }
                // Runs after client and writer are set, so a subclass can already send data from
                // it.
                DeviceConnected();
                var reader = new StreamReader(tcp.GetStream(), Encoding.ASCII);
                // Each finished read schedules the next one in OnLine, so lines are handled one at
                // a time in order; a faulted read is passed as null and treated as end of stream.
                reader.ReadLineAsync().ContinueWith(t => OnLine(reader, t.IsFaulted ? null : t.Result));
                timer = new OneTickTimer(Routine, routinePeriod);
                timer.Start(0);
            }
            catch (Exception ex)
            {
                // connecting is cleared below, so the next Connect call tries again.
                log.Debug("IP device connect failed", ex);
                tcp.Close();
                connecting = false;
            }
            base.Connect();
        }

        private void OnLine(StreamReader reader, string line)
        {
            // Null means the stream ended or the read failed; either way the connection is dropped
            // and the read chain stops.
            if (line == null)
            {
                Drop();
                return;
            }
            try
            {
                // Errors from the subclass parser are logged and swallowed so one bad line does
                // not end the read chain.
                DataRecieve(line);
            }
            catch (Exception ex)
            {
                log.Error("IP device data error", ex);
            }
            reader.ReadLineAsync().ContinueWith(t => OnLine(reader, t.IsFaulted ? null : t.Result));
        }

        private void Routine(object state)
        {
            try
            {
                // Caught here so an exception in the subclass routine is logged instead of
                // escaping into the timer callback.
                DoRoutine();
            }
            catch (Exception ex)
            {
                log.Error("IP device routine error", ex);
            }
        }

        /// <summary>
        /// False when the connection is not open or the write fails; a failed write drops the
        /// connection.
        /// </summary>
        protected bool WriteData(string data)
        {
            try
            {
                // Writes share the lock with Drop, so the writer cannot be cleared between the
                // null check and the write.
                lock (this)
                {
                    // Before a connection opens or after a drop this returns false without
                    // throwing.
                    if (writer == null)
                        return false;
                    writer.Write(data);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Debug("IP device write failed", ex);
                // A failed write closes the connection; a later Connect call opens a new one.
                Drop();
                return false;
            }
        }

        public override void Disconnect()
        {
            // Called before Drop so a subclass can still send a closing message while the writer
            // is open.
            if (client != null)
                CloseConnectionWithDevice();
            Drop();
        }

        private void Drop()
        {
            TcpClient old;
            // The client is swapped out under the lock, so when the read chain and Disconnect both
            // call Drop, only one gets the old client and DeviceDisconnected runs once per
            // connection.
            lock (this)
            {
                old = client;
                client = null;
                writer = null;
            }
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            if (old == null)
                return;
            old.Close();
            DeviceDisconnected();
            base.Connect();
        }

        protected virtual void DataRecieve(string data)
        {
        }

        protected virtual void DoRoutine()
        {
        }

        protected virtual void DeviceConnected()
        {
        }

        protected virtual void DeviceDisconnected()
        {
        }

        protected virtual void CloseConnectionWithDevice()
        {
        }

        /// <summary>
        /// Asked for on each connection attempt.
        /// </summary>
        protected abstract int GetPort();
    }
}
