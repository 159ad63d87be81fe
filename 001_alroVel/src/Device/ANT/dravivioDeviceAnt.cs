using System;
using System.Collections.Generic;
using System.Linq;
using ANT_Managed_Library;
using System.Xml.Serialization;
using System.Windows;
using System.Reflection;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// Jedna grupa podataka koja je pristigla sa hardwera
    /// </summary>
    public abstract class dravivioDeviceAnt : dravivioDevice
    {
        /// <summary>
        /// Named from the declaring type, so every log line from this class shares one logger.
        /// </summary>
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        /// <summary>
        /// glavni komunikacioni kanal hardwera
        /// </summary>
        protected ANT_Channel mainChannel;

        /// <summary>
        /// poslednje primljene poruke na glavnom kanalu, ako ga i nema, da se uzme to kao vreme na kome je uspostavljena veza
        /// </summary>
        protected DateTime lastMainChannelMessageRecieve = DateTime.MinValue;

        /// <summary>
        /// procitati bilo sta sa glavnog kanala
        /// </summary>
        protected DateTime lastMainChannelConnectAtemp = DateTime.MinValue;

        /// <summary>
        /// Channels handed to this device by the hardware source, capped at RequiredChannels by
        /// AllocateChannel.
        /// </summary>
        protected List<dravivioDeviceAntHWSource.dravivioAntChannel> allocatedChannels = new List<dravivioDeviceAntHWSource.dravivioAntChannel>();

        /// <summary>
        /// Set when the main channel drops back to search; cleared by the next data packet on the
        /// main channel.
        /// </summary>
        bool inSearch = false;

        public dravivioDeviceAnt()
        {

        }

        public override dravivioDeviceConnectionStatus ConnectionStatus
        {
            get
            {
                // Without channels the device cannot be anything but Disconnected, whatever the
                // timestamps say.
                if (allocatedChannels.Count == 0)
                    return dravivioDeviceConnectionStatus.Disconnected;


                if (inSearch)
                    return dravivioDeviceConnectionStatus.Connecting;

                // Connected only if a main-channel packet arrived in the last 15 s; the
                // non-negative check treats a timestamp in the future, such as after a clock
                // change, as not connected.
                if (DateTime.Now.Subtract(lastMainChannelMessageRecieve).TotalSeconds >= 0 &&
                    DateTime.Now.Subtract(lastMainChannelMessageRecieve).TotalSeconds < 15)
                    return dravivioDeviceConnectionStatus.Connected;
                else
                    return dravivioDeviceConnectionStatus.Connecting;

            }
        }


        /// <summary>
        /// svaki kanal naknadno prosledjuje svoje adekvatan podatke u ovu rutinu kako bi se ovde obavilo komunikaciono
        /// dekodiranje podataka
        /// </summary>
        /// <param name="data"></param>
        /// <param name="channel"></param>
        protected virtual void RecieveRawData(byte[] data, ANT_Channel channel)
        {

        }

        /// <summary>
        /// Tekstualni ID uredjaja
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            //ako postoji korisnicko ime uredjaja to zamjenjuje id
            if (!string.IsNullOrEmpty(devInfo.UserDefinedName)) 
                return devInfo.UserDefinedName;
            // Falls back to the word "device" when no trainer info is set.
            string tName = devInfo.RepresentedTrainerInfo?.GetFullName(true) ?? "device";
            //inace vidit stvarni id kako se to nebi potpuno izgubilo
            return string.Format("ANT+ {0} [{1}]", tName, ((dravivioDeviceAntID)devInfo.DeviceID).DeviceID);
        }

        public virtual int RequiredChannels { get { return 1; } }
        

        /// <summary>
        /// prosledjeni uredjaj
        /// </summary>
        /// <param name="antInfo"></param>
        public dravivioDeviceAnt(dravivioDeviceAntInfo antInfo)
        {
            // Both checks run before devInfo is set, so a device never exists without an ID;
            // ToString relies on this when it casts the ID.
            if (antInfo == null)
                throw new InvalidOperationException("cannot create device without info");
            if (antInfo.DeviceID == null)
                throw new InvalidOperationException("cannot create device without ID");
            
            devInfo = antInfo;

        }

        /// <summary>
        /// Releasing a channel this device does not hold does nothing.
        /// </summary>
        internal virtual void DeallocChannel(dravivioDeviceAntHWSource.dravivioAntChannel channel)
        {
            if (!allocatedChannels.Contains(channel))
                return;

            allocatedChannels.Remove(channel);
            channel.Channel.channelResponse -= Channel_channelResponse;
            if (channel.Channel == mainChannel)
                mainChannel = null;

            // Both timestamps are reset so the next Connect tries again at once instead of waiting
            // out the 10 s retry window.
            lastMainChannelConnectAtemp = DateTime.MinValue;
            lastMainChannelMessageRecieve = DateTime.MinValue;

            // Close and unassign are each retried once with a 200 ms timeout; a second failure is
            // ignored.
            if (!channel.Channel.closeChannel(200))
                channel.Channel.closeChannel(200);

            if (!channel.Channel.unassignChannel(200))
                channel.Channel.unassignChannel(200);

            OnPropertyChanged("ConnectionStatus");
            CallEvent(_ConnectionStatusChanged, this);
        }

        /// <summary>
        /// korisste alocirane channel-e, njihove podesava a i korisiti za sopstevene potrebe
        /// </summary>
        protected virtual void AssociateLocalChannels()
        {
            // Subclasses using more channels must still keep index 0 as the main channel, which
            // the connection timers track.
            mainChannel = allocatedChannels[0].Channel;
        }

        /// <summary>
        /// RUN TO CONNECT
        /// </summary>
        protected virtual void ConectToChannels()
        {
            //pokusaj za glavni kanal
            if (DateTime.Now.Subtract(lastMainChannelMessageRecieve).TotalSeconds >= 0 &&
                DateTime.Now.Subtract(lastMainChannelMessageRecieve).TotalSeconds <=15)
                return;
            // At most one connect attempt per 10 s; a CLOSE_CHANNEL response clears the timestamp
            // to allow an immediate retry.
            if (DateTime.Now.Subtract(lastMainChannelConnectAtemp).TotalSeconds >= 0 &&
                DateTime.Now.Subtract(lastMainChannelConnectAtemp).TotalSeconds <= 10)
                return;

             lastMainChannelConnectAtemp = DateTime.Now;
             
                ConnectToMainChannel();
           
        }

        protected virtual void SetMainChannelSearchTimeouts()
        {
            // Both branches set the same 4 search timeout; only the low-priority search timeout
            // differs, 4 without trainer info and 0 with it.
            if (this.devInfo.RepresentedTrainerInfo == null)
            {
                if (!this.mainChannel.setChannelSearchTimeout(4, 200))
                {
                    log.Error("setChannelSearchTimeout fail");
                    return;
                }
                mainChannel.setLowPrioritySearchTimeout(4);
            }
            else
            {
                if (!this.mainChannel.setChannelSearchTimeout(4, 200))
                {
                    log.Error("setChannelSearchTimeout fail");
                    return;
                }
                mainChannel.setLowPrioritySearchTimeout(0);
            }
        }

        /// <summary>
        /// konektuje se na glavni kanal
        /// </summary>
        protected virtual void ConnectToMainChannel()
        {

        }

        public override void Connect()
        {
            base.Connect();

            // Connects only once all RequiredChannels are allocated, so AssociateLocalChannels can
            // index allocatedChannels[0] without a range check.
            if (this.AllocatedChannels.Count() != RequiredChannels)
                return;//ne mogu se skenirati bez potrebnih resursa

            AssociateLocalChannels();
            ConectToChannels();

        }

        protected bool PrepareChannel(ANT_Channel channel)
        {
            if (channel == null)
                return false;
            // set channel state to search to use it
            if (channel.requestStatus(200).BasicStatus != ANT_ReferenceLibrary.BasicChannelStatusCode.UNASSIGNED_0x0)
            {	// either searching or tracking, free up channel resource
                channel.closeChannel(200);
                if (!channel.unassignChannel(200))
                    return false;
            }

            return true;
        }

        internal virtual bool AllocateChannel(dravivioDeviceAntHWSource.dravivioAntChannel channel)
        {
            // Refuses once the device holds RequiredChannels, so extra channels stay free for
            // other devices.
            if (this.allocatedChannels.Count >= RequiredChannels)
                return false;

            allocatedChannels.Add(channel);

            // Every allocated channel reports through the same handler, which separates the main
            // channel by comparing response.sender.
            channel.Channel.channelResponse += new dChannelResponseHandler(Channel_channelResponse);
            OnPropertyChanged("ConnectionStatus");
            CallEvent(_ConnectionStatusChanged, this);
            return true;
        }

        public override dravivioDeviceMainType MainType
        {
            get { return dravivioDeviceMainType.ANT; }
        }

        protected virtual void Channel_channelResponse(ANT_Response response)
        {
            //svaki put kada se odgovor vrati na nekom kanalu, svi akanali
            //ovde se poziva recieveRawData sa podacima ANT poruke

            switch (response.responseID)
            {

                case (byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
                    {
                        //ovo govori kakvo je stanje svih kanala
                        if (response.messageContents[2] == (byte)ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08
                            && mainChannel == response.sender)
                        {
                            //glavni kanal je izgubio vezu i vratio se u search
                            dravivioDeviceConnectionStatus oldState = ConnectionStatus;
                            inSearch = true;
                            if (oldState != ConnectionStatus)
                            {
                                OnPropertyChanged("ConnectionStatus");
                                CallEvent(_ConnectionStatusChanged, this);
                            }
                        }
                    }
                    break;

                // All three data message kinds are handled the same; bytes 1 to 8 of
                // messageContents are the 8-byte payload, byte 0 being skipped.
                case (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E:
                case (byte)ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F:
                case (byte)ANT_ReferenceLibrary.ANTMessageID.BURST_DATA_0x50:
                    {
                        
                        if (mainChannel == response.sender)
                        {
                            // Only main-channel data counts for connection status; data on other
                            // channels does not keep the device Connected.
                            lastMainChannelMessageRecieve = DateTime.Now;
                            inSearch = false; 
                        }
                        
                        byte[] data = new byte[8];
                        data[0] = response.messageContents[1];
                        data[1] = response.messageContents[2];
                        data[2] = response.messageContents[3];
                        data[3] = response.messageContents[4];
                        data[4] = response.messageContents[5];
                        data[5] = response.messageContents[6];
                        data[6] = response.messageContents[7];
                        data[7] = response.messageContents[8];

                        //realna komunikacija unutar dravivioDevice
                        dravivioDeviceConnectionStatus oldState = ConnectionStatus;
                        RecieveRawData(data, (ANT_Channel)response.sender);
                        //ovde opet semotri da li je promenjen status konekcije, ako jeste obavestava se
                        if (oldState != ConnectionStatus)
                        {
                            OnPropertyChanged("ConnectionStatus");
                            CallEvent(_ConnectionStatusChanged, this);
                        }

                    }
                    break;

                // This uses mainChannel even when the timeout came from another channel.
                case (byte)ANT_ReferenceLibrary.ANTMessageID.CHANNEL_SEARCH_TIMEOUT_0x44:
                    {
                        //istekao search timeout, zatvara se glavni kanal
                        mainChannel.closeChannel();
                    }
                    break;
                case (byte)ANT_ReferenceLibrary.ANTMessageID.CLOSE_CHANNEL_0x4C:
                    {
                        //kanal zatvoren, dozvoljen je novi pokusaj konekcije
                        lastMainChannelConnectAtemp = DateTime.MinValue;
                    }
                    break;

            }

        }

        [XmlIgnore]
        public virtual dravivioDeviceAntHWSource.dravivioAntChannel[] AllocatedChannels { get { return allocatedChannels.ToArray(); } }



    }
}
