// Stand-in for the ANT_Managed_Library (the ANT USB stick driver), which the registry does not serve.
// Written from the backend's callers: only the members it calls. No stick is ever present here
// unless a test plugs one in through ANT_Simulation, which also plays an ANT+ remote control
// pressing its buttons on the channel the program opens for it.
using System;

namespace ANT_Managed_Library
{
    public delegate void dChannelResponseHandler(ANT_Response response);

    public static class ANT_Common
    {
        public static uint getNumAvailableDevices()
        {
            return ANT_Simulation.Sticks;
        }
    }

    /// <summary>
    /// Not part of the library: the simulated hardware of this stand-in.
    /// </summary>
    public static class ANT_Simulation
    {
        /// <summary>Number of USB sticks plugged in.</summary>
        public static uint Sticks;

        internal static readonly System.Collections.Generic.List<ANT_Channel> OpenChannels = new System.Collections.Generic.List<ANT_Channel>();

        /// <summary>
        /// A remote control (device type 16) sends a generic command page to the master channel
        /// opened for it; false while no such channel is open.
        /// </summary>
        public static bool PressRemote(ushort command)
        {
            ANT_Channel channel;
            lock (OpenChannels)
                channel = OpenChannels.Find(c => c.DeviceType == 16);
            if (channel == null)
                return false;
            channel.Receive((byte)ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F, new byte[] { 0x49, 0xFF, 0xFF, 0, 0, 0, (byte)command, (byte)(command >> 8) });
            return true;
        }
    }

    public class ANT_Response
    {
        public object sender;
        public byte responseID;
        public byte[] messageContents = new byte[9];
    }

    public class ANT_ChannelStatus
    {
        public ANT_ReferenceLibrary.BasicChannelStatusCode BasicStatus;
    }

    public static class ANT_ReferenceLibrary
    {
        public enum ANTMessageID : byte
        {
            RESPONSE_EVENT_0x40 = 0x40,
            CHANNEL_SEARCH_TIMEOUT_0x44 = 0x44,
            CLOSE_CHANNEL_0x4C = 0x4C,
            BROADCAST_DATA_0x4E = 0x4E,
            ACKNOWLEDGED_DATA_0x4F = 0x4F,
            BURST_DATA_0x50 = 0x50
        }

        public enum ANTEventID : byte
        {
            EVENT_RX_FAIL_GO_TO_SEARCH_0x08 = 0x08
        }

        public enum ChannelType : byte
        {
            BASE_Slave_Receive_0x00 = 0x00,
            BASE_Master_Transmit_0x10 = 0x10
        }

        public enum BasicChannelStatusCode : byte
        {
            UNASSIGNED_0x0 = 0,
            ASSIGNED_0x1 = 1,
            SEARCHING_0x2 = 2,
            TRACKING_0x3 = 3
        }
    }

    /// <summary>
    /// One channel of a stick: it only keeps its assigned/open state.
    /// </summary>
    public class ANT_Channel
    {
        private ANT_ReferenceLibrary.BasicChannelStatusCode status;

        public event dChannelResponseHandler channelResponse;

        internal byte DeviceType;

        internal void Receive(byte messageId, byte[] payload)
        {
            var contents = new byte[9];
            Array.Copy(payload, 0, contents, 1, 8);
            channelResponse?.Invoke(new ANT_Response { sender = this, responseID = messageId, messageContents = contents });
        }

        /// <summary>
        /// Every responseWaitTime in this stub is ignored and nothing waits: the state changes at
        /// once. The library sends each command to the stick and waits up to that time for its
        /// reply.
        /// </summary>
        public ANT_ChannelStatus requestStatus(uint responseWaitTime)
        {
            return new ANT_ChannelStatus { BasicStatus = status };
        }

        public bool closeChannel(uint responseWaitTime)
        {
            if (status == ANT_ReferenceLibrary.BasicChannelStatusCode.SEARCHING_0x2 || status == ANT_ReferenceLibrary.BasicChannelStatusCode.TRACKING_0x3)
                status = ANT_ReferenceLibrary.BasicChannelStatusCode.ASSIGNED_0x1;
            lock (ANT_Simulation.OpenChannels)
                ANT_Simulation.OpenChannels.Remove(this);
            channelResponse?.Invoke(new ANT_Response { sender = this, responseID = (byte)ANT_ReferenceLibrary.ANTMessageID.CLOSE_CHANNEL_0x4C });
            return true;
        }

        public void closeChannel()
        {
            closeChannel(0);
        }

        public bool assignChannel(ANT_ReferenceLibrary.ChannelType channelType, byte networkNumber, uint responseWaitTime)
        {
            if (status != ANT_ReferenceLibrary.BasicChannelStatusCode.UNASSIGNED_0x0)
                return false;
            status = ANT_ReferenceLibrary.BasicChannelStatusCode.ASSIGNED_0x1;
            return true;
        }

        public bool setChannelID(ushort deviceNumber, bool pairingEnabled, byte deviceTypeID, byte transmissionTypeID, uint responseWaitTime)
        {
            DeviceType = deviceTypeID;
            return status != ANT_ReferenceLibrary.BasicChannelStatusCode.UNASSIGNED_0x0;
        }

        public bool setChannelPeriod(ushort messagePeriod, uint responseWaitTime)
        {
            return status != ANT_ReferenceLibrary.BasicChannelStatusCode.UNASSIGNED_0x0;
        }

        public bool setChannelFreq(byte RFFreqOffset, uint responseWaitTime)
        {
            return status != ANT_ReferenceLibrary.BasicChannelStatusCode.UNASSIGNED_0x0;
        }

        public bool openChannel(uint responseWaitTime)
        {
            if (status != ANT_ReferenceLibrary.BasicChannelStatusCode.ASSIGNED_0x1)
                return false;
            // A channel stays SEARCHING until it is closed, because nothing here ever sets
            // TRACKING. In the library, the channel moves to TRACKING once a sensor is found.
            status = ANT_ReferenceLibrary.BasicChannelStatusCode.SEARCHING_0x2;
            lock (ANT_Simulation.OpenChannels)
                ANT_Simulation.OpenChannels.Add(this);
            return true;
        }

        public bool sendBroadcastData(byte[] data)
        {
            // The data is discarded, unlike in the library, which transmits it; only the channel
            // state decides the result.
            return status == ANT_ReferenceLibrary.BasicChannelStatusCode.SEARCHING_0x2 || status == ANT_ReferenceLibrary.BasicChannelStatusCode.TRACKING_0x3;
        }

        public bool unassignChannel(uint responseWaitTime)
        {
            status = ANT_ReferenceLibrary.BasicChannelStatusCode.UNASSIGNED_0x0;
            return true;
        }

        public bool setChannelSearchTimeout(byte searchTimeout, uint responseWaitTime)
        {
            // Search timeouts are accepted and ignored, so a search never ends on its own or
            // raises CHANNEL_SEARCH_TIMEOUT.
            return true;
        }

        public bool setLowPrioritySearchTimeout(byte searchTimeout)
        {
            return true;
        }
    }

    public class ANT_Device
    {
        public enum serialErrorCode
        {
            SerialWriteError,
            SerialReadError,
            DeviceConnectionLost
        }

        public delegate void dSerialErrorHandler(ANT_Device sender, serialErrorCode error, bool isCritical);

        public event dSerialErrorHandler serialError;

        private readonly ANT_Channel[] channels = { new ANT_Channel(), new ANT_Channel(), new ANT_Channel(), new ANT_Channel(), new ANT_Channel(), new ANT_Channel(), new ANT_Channel(), new ANT_Channel() };

        public ANT_Device()
        {
            if (ANT_Common.getNumAvailableDevices() == 0)
                throw new InvalidOperationException("no ANT USB stick found");
        }

        public bool setNetworkKey(byte netNumber, byte[] networkKey, uint responseWaitTime)
        {
            return networkKey != null && networkKey.Length == 8;
        }

        public int getNumChannels()
        {
            // Always eight channels here, whatever the stick, while the library reports the count
            // the attached stick supports.
            return channels.Length;
        }

        public ANT_Channel getChannel(int num)
        {
            return channels[num];
        }
    }
}
