// Stand-in for BGLib, the API library of the Bluegiga BLE dongle, which the registry does not serve. Written
// from the backend's callers (namespaces as the backend names them): only the commands and events it uses.
// Packets are BGAPI-like: a 4-byte header (0x00 command/response or 0x80 event, payload length, class,
// id) followed by the little-endian payload. The class and id numbers are this stand-in's own.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using alroVel.Device.BlueGiga.BLE.Events.ATTClient;
using alroVel.Device.BlueGiga.BLE.Events.Connection;
using alroVel.Device.BlueGiga.BLE.Events.GAP;
using alroVel.Device.BlueGiga.BLE.Events.SM;
using alroVel.Device.BlueGiga.BLE.Responses.System;

namespace alroVel.Device.BlueGiga.BLE.Events
{
    public static class Constants
    {
        public const byte gap_non_discoverable = 0;
        public const byte gap_non_connectable = 0;
        public const byte gap_discover_limited = 0;
        public const byte gap_discover_generic = 1;
    }

    public class BGLib
    {
        public const byte CLASS_SYSTEM = 0, CLASS_CONNECTION = 3, CLASS_ATTCLIENT = 4, CLASS_SM = 5, CLASS_GAP = 6;

        public event ScanResponseEventHandler BLEEventGAPScanResponse;
        public event StatusEventHandler BLEEventConnectionStatus;
        public event DisconnectedEventHandler BLEEventConnectionDisconnected;
        public event GroupFoundEventHandler BLEEventATTClientGroupFound;
        public event FindInformationFoundEventHandler BLEEventATTClientFindInformationFound;
        public event ProcedureCompletedEventHandler BLEEventATTClientProcedureCompleted;
        public event AttributeValueEventHandler BLEEventATTClientAttributeValue;
        public event GetConnectionsEventHandler BLEResponseSystemGetConnections;
        public event PasskeyRequestEventHandler BLEEventSMPasskeyRequest;
        public event BondingFailEventHandler BLEEventSMBondingFail;

        private readonly List<byte> rx = new List<byte>();
        private DateTime busySince = DateTime.MinValue;

        private static byte[] Command(byte cls, byte id, params object[] fields)
        {
            return Packet(0x00, cls, id, fields);
        }

        /// <summary>
        /// A packet: header, then bytes, little-endian words, length-prefixed arrays and bytes as
        /// they are (an address, given as an ArraySegment).
        /// </summary>
        internal static byte[] Packet(byte type, byte cls, byte id, object[] fields)
        {
            var payload = new List<byte>();
            foreach (var f in fields)
            {
                if (f is byte) payload.Add((byte)f);
                else if (f is ushort) { payload.Add((byte)(ushort)f); payload.Add((byte)((ushort)f >> 8)); }
                else if (f is uint) payload.AddRange(BitConverter.GetBytes((uint)f));
                else if (f is byte[]) { payload.Add((byte)((byte[])f).Length); payload.AddRange((byte[])f); }
                else if (f is ArraySegment<byte>) payload.AddRange((ArraySegment<byte>)f);
            }
            var packet = new List<byte> { type, (byte)payload.Count, cls, id };
            packet.AddRange(payload);
            return packet.ToArray();
        }

        public byte[] BLECommandSystemHello() { return Command(CLASS_SYSTEM, 1); }
        public byte[] BLECommandSystemGetConnections() { return Command(CLASS_SYSTEM, 6); }
        public byte[] BLECommandConnectionDisconnect(byte connection) { return Command(CLASS_CONNECTION, 0, connection); }
        public byte[] BLECommandATTClientReadByGroupType(byte connection, ushort start, ushort end, byte[] uuid) { return Command(CLASS_ATTCLIENT, 1, connection, start, end, uuid); }
        public byte[] BLECommandATTClientFindInformation(byte connection, ushort start, ushort end) { return Command(CLASS_ATTCLIENT, 3, connection, start, end); }
        public byte[] BLECommandATTClientReadByHandle(byte connection, ushort chrhandle) { return Command(CLASS_ATTCLIENT, 4, connection, chrhandle); }
        public byte[] BLECommandATTClientAttributeWrite(byte connection, ushort atthandle, byte[] data) { return Command(CLASS_ATTCLIENT, 5, connection, atthandle, data); }
        public byte[] BLECommandATTClientWriteCommand(byte connection, ushort atthandle, byte[] data) { return Command(CLASS_ATTCLIENT, 6, connection, atthandle, data); }
        public byte[] BLECommandSMEncryptStart(byte handle, byte bonding) { return Command(CLASS_SM, 0, handle, bonding); }
        public byte[] BLECommandSMSetBondableMode(byte bondable) { return Command(CLASS_SM, 1, bondable); }
        public byte[] BLECommandSMDeleteBonding(byte handle) { return Command(CLASS_SM, 2, handle); }
        public byte[] BLECommandSMSetParameters(byte mitm, byte min_key_size, byte io_capabilities) { return Command(CLASS_SM, 3, mitm, min_key_size, io_capabilities); }
        public byte[] BLECommandSMPasskeyEntry(byte handle, uint passkey) { return Command(CLASS_SM, 4, handle, passkey); }
        public byte[] BLECommandGAPSetMode(byte discover, byte connect) { return Command(CLASS_GAP, 1, discover, connect); }
        public byte[] BLECommandGAPDiscover(byte mode) { return Command(CLASS_GAP, 2, mode); }
        public byte[] BLECommandGAPConnectDirect(byte[] address, byte addr_type, ushort conn_interval_min, ushort conn_interval_max, ushort timeout, ushort latency)
        {
            return Command(CLASS_GAP, 3, new ArraySegment<byte>(address), addr_type, conn_interval_min, conn_interval_max, timeout, latency);
        }
        public byte[] BLECommandGAPEndProcedure() { return Command(CLASS_GAP, 4); }
        public byte[] BLECommandGAPSetScanParameters(ushort scan_interval, ushort scan_window, byte active) { return Command(CLASS_GAP, 7, scan_interval, scan_window, active); }

        /// <summary>
        /// True from a command until its response, at most one second.
        /// </summary>
        public bool IsBusy()
        {
            return DateTime.Now.Subtract(busySince).TotalSeconds < 1;
        }

        public void SendCommand(SerialPort port, byte[] cmd)
        {
            busySince = DateTime.Now;
            port.Write(cmd, 0, cmd.Length);
        }

        /// <summary>
        /// Collects bytes until a whole packet is there, then raises its event.
        /// </summary>
        public void Parse(byte ch)
        {
            rx.Add(ch);
            // Only the second header byte is read as the length, so a payload is limited to 255
            // bytes. The BGAPI header also carries length bits in the first byte.
            if (rx.Count < 4 || rx.Count < 4 + rx[1])
                return;
            var p = new Reader(rx.ToArray());
            rx.Clear();
            // A response only clears the busy mark, and GetConnections is the only response that
            // raises an event here. The library has a response event for each command.
            if ((p.Type & 0x80) == 0)
            {
                busySince = DateTime.MinValue;
                if (p.Class == CLASS_SYSTEM && p.Id == 6)
                    BLEResponseSystemGetConnections?.Invoke(this, new GetConnectionsEventArgs(p.U8()));
                return;
            }
            // Only the events listed below are raised and any other class and id is dropped
            // silently, where the library raises an event for each one it defines.
            switch (p.Class * 256 + p.Id)
            {
                case CLASS_GAP * 256 + 0:
                    BLEEventGAPScanResponse?.Invoke(this, new ScanResponseEventArgs((sbyte)p.U8(), p.U8(), p.Bytes(6), p.U8(), p.U8(), p.Array()));
                    break;
                case CLASS_CONNECTION * 256 + 0:
                    BLEEventConnectionStatus?.Invoke(this, new StatusEventArgs(p.U8(), p.U8(), p.Bytes(6), p.U8(), p.U16(), p.U16(), p.U16(), p.U8()));
                    break;
                case CLASS_CONNECTION * 256 + 4:
                    BLEEventConnectionDisconnected?.Invoke(this, new DisconnectedEventArgs(p.U8(), p.U16()));
                    break;
                case CLASS_ATTCLIENT * 256 + 1:
                    BLEEventATTClientProcedureCompleted?.Invoke(this, new ProcedureCompletedEventArgs(p.U8(), p.U16(), p.U16()));
                    break;
                case CLASS_ATTCLIENT * 256 + 2:
                    BLEEventATTClientGroupFound?.Invoke(this, new GroupFoundEventArgs(p.U8(), p.U16(), p.U16(), p.Array()));
                    break;
                case CLASS_ATTCLIENT * 256 + 4:
                    BLEEventATTClientFindInformationFound?.Invoke(this, new FindInformationFoundEventArgs(p.U8(), p.U16(), p.Array()));
                    break;
                case CLASS_ATTCLIENT * 256 + 5:
                    BLEEventATTClientAttributeValue?.Invoke(this, new AttributeValueEventArgs(p.U8(), p.U16(), p.U8(), p.Array()));
                    break;
                case CLASS_SM * 256 + 1:
                    BLEEventSMBondingFail?.Invoke(this, new BondingFailEventArgs(p.U8(), p.U16()));
                    break;
                case CLASS_SM * 256 + 2:
                    BLEEventSMPasskeyRequest?.Invoke(this, new PasskeyRequestEventArgs(p.U8()));
                    break;
            }
        }

        private class Reader
        {
            private readonly byte[] data;
            private int pos = 4;
            public Reader(byte[] data) { this.data = data; }
            public byte Type => data[0];
            public byte Class => data[2];
            public byte Id => data[3];
            public byte U8() { return data[pos++]; }
            public ushort U16() { pos += 2; return (ushort)(data[pos - 2] | data[pos - 1] << 8); }
            public byte[] Bytes(int n) { var r = new byte[n]; global::System.Array.Copy(data, pos, r, 0, n); pos += n; return r; }
            public byte[] Array() { return Bytes(U8()); }
        }
    }
}

namespace alroVel.Device.BlueGiga.BLE.Events.GAP
{
    public delegate void ScanResponseEventHandler(object sender, ScanResponseEventArgs e);

    public class ScanResponseEventArgs : EventArgs
    {
        public readonly sbyte rssi;
        public readonly byte packet_type;
        public readonly byte[] sender;
        public readonly byte address_type;
        public readonly byte bond;
        public readonly byte[] data;

        public ScanResponseEventArgs(sbyte rssi, byte packet_type, byte[] sender, byte address_type, byte bond, byte[] data)
        {
            this.rssi = rssi; this.packet_type = packet_type; this.sender = sender; this.address_type = address_type; this.bond = bond; this.data = data;
        }
    }
}

namespace alroVel.Device.BlueGiga.BLE.Events.Connection
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
    public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);

    public class StatusEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly byte flags;
        public readonly byte[] address;
        public readonly byte address_type;
        public readonly ushort conn_interval;
        public readonly ushort timeout;
        public readonly ushort latency;
        public readonly byte bonding;

        public StatusEventArgs(byte connection, byte flags, byte[] address, byte address_type, ushort conn_interval, ushort timeout, ushort latency, byte bonding)
        {
            this.connection = connection; this.flags = flags; this.address = address; this.address_type = address_type;
            this.conn_interval = conn_interval; this.timeout = timeout; this.latency = latency; this.bonding = bonding;
        }
    }

    public class DisconnectedEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort reason;

        public DisconnectedEventArgs(byte connection, ushort reason)
        {
            this.connection = connection; this.reason = reason;
        }
    }
}

namespace alroVel.Device.BlueGiga.BLE.Events.ATTClient
{
    public delegate void GroupFoundEventHandler(object sender, GroupFoundEventArgs e);
    public delegate void FindInformationFoundEventHandler(object sender, FindInformationFoundEventArgs e);
    public delegate void ProcedureCompletedEventHandler(object sender, ProcedureCompletedEventArgs e);
    public delegate void AttributeValueEventHandler(object sender, AttributeValueEventArgs e);

    public class GroupFoundEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort start;
        public readonly ushort end;
        public readonly byte[] uuid;

        public GroupFoundEventArgs(byte connection, ushort start, ushort end, byte[] uuid)
        {
            this.connection = connection; this.start = start; this.end = end; this.uuid = uuid;
        }
    }

    public class FindInformationFoundEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort chrhandle;
        public readonly byte[] uuid;

        public FindInformationFoundEventArgs(byte connection, ushort chrhandle, byte[] uuid)
        {
            this.connection = connection; this.chrhandle = chrhandle; this.uuid = uuid;
        }
    }

    public class ProcedureCompletedEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort result;
        public readonly ushort chrhandle;

        public ProcedureCompletedEventArgs(byte connection, ushort result, ushort chrhandle)
        {
            this.connection = connection; this.result = result; this.chrhandle = chrhandle;
        }
    }

    public class AttributeValueEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort atthandle;
        public readonly byte type;
        public readonly byte[] value;

        public AttributeValueEventArgs(byte connection, ushort atthandle, byte type, byte[] value)
        {
            this.connection = connection; this.atthandle = atthandle; this.type = type; this.value = value;
        }
    }
}

namespace alroVel.Device.BlueGiga.BLE.Events.SM
{
    public delegate void PasskeyRequestEventHandler(object sender, PasskeyRequestEventArgs e);
    public delegate void BondingFailEventHandler(object sender, BondingFailEventArgs e);

    public class PasskeyRequestEventArgs : EventArgs
    {
        public readonly byte handle;

        public PasskeyRequestEventArgs(byte handle)
        {
            this.handle = handle;
        }
    }

    public class BondingFailEventArgs : EventArgs
    {
        public readonly byte handle;
        public readonly ushort result;

        public BondingFailEventArgs(byte handle, ushort result)
        {
            this.handle = handle; this.result = result;
        }
    }
}

namespace alroVel.Device.BlueGiga.BLE.Responses.System
{
    public delegate void GetConnectionsEventHandler(object sender, GetConnectionsEventArgs e);

    public class GetConnectionsEventArgs : EventArgs
    {
        public readonly byte maxconn;

        public GetConnectionsEventArgs(byte maxconn)
        {
            this.maxconn = maxconn;
        }
    }
}

namespace alroVel.Device.BlueGiga.BLE.Responses.Connection
{
    /// <summary>
    /// Nothing in this stub raises these arguments; the library delivers them through its
    /// disconnect response event.
    /// </summary>
    public class DisconnectEventArgs : EventArgs
    {
        public readonly byte connection;
        public readonly ushort result;

        public DisconnectEventArgs(byte connection, ushort result)
        {
            this.connection = connection; this.result = result;
        }
    }
}

namespace alroVel.Device.BlueGiga.BLE.Responses.GAP
{
    /// <summary>
    /// Likewise never raised here; the library delivers them through its discover response event.
    /// </summary>
    public class DiscoverEventArgs : EventArgs
    {
        public readonly ushort result;

        public DiscoverEventArgs(ushort result)
        {
            this.result = result;
        }
    }
}
