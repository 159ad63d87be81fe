// Stand-in for the ANT_Managed_Library (the ANT USB stick driver), which the registry does not serve.
// Written from the backend's callers: only the members it calls. No stick is ever present here
// (ANT_Common.getNumAvailableDevices() is 0), so the ANT device layer idles.
using System;

namespace ANT_Managed_Library
{
    public delegate void dChannelResponseHandler(ANT_Response response);

    public static class ANT_Common
    {
        public static uint getNumAvailableDevices()
        {
            return 0;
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

        public ANT_ChannelStatus requestStatus(uint responseWaitTime)
        {
            return new ANT_ChannelStatus { BasicStatus = status };
        }

        public bool closeChannel(uint responseWaitTime)
        {
            if (status == ANT_ReferenceLibrary.BasicChannelStatusCode.SEARCHING_0x2 || status == ANT_ReferenceLibrary.BasicChannelStatusCode.TRACKING_0x3)
                status = ANT_ReferenceLibrary.BasicChannelStatusCode.ASSIGNED_0x1;
            channelResponse?.Invoke(new ANT_Response { sender = this, responseID = (byte)ANT_ReferenceLibrary.ANTMessageID.CLOSE_CHANNEL_0x4C });
            return true;
        }

        public void closeChannel()
        {
            closeChannel(0);
        }

        public bool unassignChannel(uint responseWaitTime)
        {
            status = ANT_ReferenceLibrary.BasicChannelStatusCode.UNASSIGNED_0x0;
            return true;
        }

        public bool setChannelSearchTimeout(byte searchTimeout, uint responseWaitTime)
        {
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
            return channels.Length;
        }

        public ANT_Channel getChannel(int num)
        {
            return channels[num];
        }
    }
}
