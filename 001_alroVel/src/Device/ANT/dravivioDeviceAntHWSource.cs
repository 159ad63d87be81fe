using System;
using System.Collections.Generic;
using System.Linq;
using ANT_Managed_Library;
using System.Threading;
using System.Windows;


namespace alroVel.Device.ANT
{
    /// <summary>
    /// Klasa upravlja sa svim resursima ANT+ hardvera. Setuje ga u potrebna stanja radi skupljanja podataka, 
    /// podesava channel-e itsl.
    /// Radi kao singleton
    /// </summary>
    public class dravivioDeviceAntHWSource:dravivioEventRaiser
    {
        /// <summary>
        /// Named from the declaring type, so every log line from this class shares one logger.
        /// </summary>
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
        /// <summary>
        /// Stick count seen on the previous poll; only a change in the count triggers configuration
        /// of a new stick.
        /// </summary>
        private uint lastInitCount = 0;

        private static dravivioDeviceAntHWSource mainInstance;
        /// <summary>
        /// Ant manager singleton
        /// </summary>
        public static dravivioDeviceAntHWSource MainInstance
        {
            // The null check is not locked, so two threads reading this first at the same time
            // could both try to construct, and the constructor check makes the second one throw.
            get { 
                if(mainInstance==null)
                    mainInstance = new dravivioDeviceAntHWSource();
                
                return mainInstance; 
            }
            
        }


        /// <summary>
        /// Filled by the hardware poll and emptied for a stick that reports a critical serial
        /// error.
        /// </summary>
        private List<ANT_Device> devices=new List<ANT_Device>();
         //svi ANT hardweri koji se sa nalaze u sistemu, a uredjeni kao niz kanala

        private List<dravivioAntChannel> channels = new List<dravivioAntChannel>(); 

        //svi kanali koji su dodeljeni nekom hardveru
        private Dictionary<dravivioAntChannel, dravivioDeviceAntManager> associations= 
            new Dictionary<dravivioAntChannel,dravivioDeviceAntManager>();

        #region delegates

        /// <summary>
        /// neko od ANT kanala promenio je status
        /// </summary>
        /// <param name="channel"></param>
        public delegate void dravivioAntChannelAction(dravivioAntChannel channel);

        /// <summary>
        /// Dogadjaj za kreiranje i brisanje ANT+ kanala
        /// </summary>
        public event dravivioAntChannelAction ChannelCreated
        {
            add{_ChannelCreated += value;}
            remove{_ChannelCreated -= value;}
        }
        /// <summary>
        /// Handlers are held through dravivioWeakEvent, so subscribing alone does not keep a subscriber
        /// alive.
        /// </summary>
        private dravivioWeakEvent<dravivioAntChannelAction> _ChannelCreated = new dravivioWeakEvent<dravivioAntChannelAction>();

        public event dravivioAntChannelAction ChannelDestroyd
        {
            add { _ChannelDestroyd += value; }
            remove { _ChannelDestroyd -= value; }
        }
        private dravivioWeakEvent<dravivioAntChannelAction> _ChannelDestroyd = new dravivioWeakEvent<dravivioAntChannelAction>();

        /// <summary>
        /// Dogadjaj koji opisuje izbacivanje ANT+ stika iz sistema
        /// </summary>
        public event Action StickEjected
        {
            add { _StickEjected += value; }
            remove { _StickEjected -= value; }
        }
        private dravivioWeakEvent<Action> _StickEjected = new dravivioWeakEvent<Action>();

        /// <summary>
        /// Dogadjaj koji opisuje ubacivanje ANT+ stika u sistem
        /// </summary>
        public event Action StickInserted
        {
            add { _StickInserted += value; }
            remove { _StickInserted-= value; }
        }
        private dravivioWeakEvent<Action> _StickInserted= new dravivioWeakEvent<Action>();
        #endregion


        /// <summary>
        /// Broj slobnodnih kanala
        /// </summary>
        public int FreeChannelsCount
        {
            // A channel is free when no manager owns it; with no sticks present this is 0.
            get { return channels.Count(obj => !associations.ContainsKey(obj)); }
        }

        /// <summary>
        /// Kontruiše objekat hardwerske kontrole.
        /// </summary>
        public dravivioDeviceAntHWSource()
        {
            // Guards the singleton: any second construction throws, including one made through
            // MainInstance after a direct constructor call.
            if (mainInstance != null)
                throw new InvalidOperationException("ANT+ HW souce manager can be initialized just ONE !!!");
            // Polls for plugged-in sticks every 1000 ms, with the first poll starting at once.
            tmrChecker = new System.Threading.Timer(HardwareCheckLoop, null, 0, 1000);
           
        }
        

        /// <summary>
        /// Alocira slobodan kanal.
        /// </summary>
        /// <returns>Uspesnost alokacije</returns>
        public dravivioAntChannel GetFreeChannel()
        {
            // Shares the lock with the hardware poll, so the channel list is not read while a new
            // stick adds its channels.
            lock (this)
            {
                //kanali koji se skeniraju, u slucaju kada je bilo koji uredjaj u scan modu, svi ostali stiu random kanale
                if (scanChannel != null)
                    return null;

                // Returning null here is how callers learn that every channel is owned.
                if (FreeChannelsCount == 0)
                    return null;

                // Always returns the lowest-index free channel, so channels of the first
                // configured stick are handed out before later sticks.
                return channels.First(obj => !associations.ContainsKey(obj));

            }
        }

        /// <summary>
        /// Pridruzuje se bas kanal datom manageru
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="manager"></param>
        /// <returns></returns>
        public bool AsociateChannel(dravivioAntChannel channel, dravivioDeviceAntManager manager)
        {
            // Re-associating a channel to its current owner counts as success; a different owner
            // is refused and the existing owner is kept.
            if (associations.ContainsKey(channel))
            {
                return associations[channel] == manager;
            }

            associations.Add(channel, manager);
            return true;
        }

        /// <summary>
        /// Oslobadja kanal
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="manager"></param>
        public void DeasociateChannel(dravivioAntChannel channel, dravivioDeviceAntManager manager)
        {
            if (!associations.ContainsKey(channel))
                return;
            // Only the owning manager may release a channel, so a stale release from another
            // manager does nothing.
            if (associations[channel] != manager)
                return;

            associations.Remove(channel);
                 
        }

        ANT_Device CreateAndConfigDevice()
        {
            ANT_Device dev = null;

            try
            {
                dev = new ANT_Device();

                // Network key slot 0 is set first and slot 1 second; any failure discards the
                // whole stick.
                if (!dev.setNetworkKey(0, dravivioDeviceANTDefine.ANT_NETWORK_KEY_BRINEDEX, 200))
                {
                    log.Error("Set network key failed");
                    return null;
                }

                if (!dev.setNetworkKey(1, dravivioDeviceANTDefine.ANT_NETWORK_KEY_ANTSPORT, 200))
                {
                    log.Error("Set network key failed");
                    return null;
                }


                // Every hardware channel of the stick becomes one dravivioAntChannel; channels are
                // added to the shared list before the device is returned.
                int chnCount = dev.getNumChannels();

                for (int ch = 0; ch < chnCount; ch++)
                {
                    ANT_Channel chn = dev.getChannel(ch);
                    dravivioAntChannel dravivioCh = new dravivioAntChannel(dev, chn);
                    channels.Add(dravivioCh);
                }

                // Subscribed only after setup succeeds, so a stick that fails configuration never
                // reaches dev_serialError.
                dev.serialError += new ANT_Device.dSerialErrorHandler(dev_serialError);
                
                return dev;
            }
            catch (Exception ex)
            {
                // Any exception from the library during setup means the stick is skipped; the poll
                // retries only after the stick count changes again.
                log.Debug("CreateAndConfigDevice", ex);
                return null;
            }

        }

        /// <summary>
        /// Zavrsava sa scan modom
        /// </summary>
        public void StopScanning()
        {
            scanChannel = null;
        }

        /// <summary>
        /// Priprema se za scan ANT+ kanala
        /// </summary>
        public void PrepareScanningForChannel(dravivioAntChannel scanChannel)
        {
            // While set, GetFreeChannel hands out nothing, so no device is given a channel of the
            // stick being scanned.
            this.scanChannel = scanChannel;

            foreach (dravivioAntChannel c in channels.ToArray())
            {
                // Frees every other channel on the same stick and announces it destroyed, so its
                // owner can release it; the channels stay in the list for later reuse.
                if (c != scanChannel && c.HWDevice == scanChannel.HWDevice)
                {
                    if (associations.ContainsKey(c))
                        associations.Remove(c);
                    CallEvent(_ChannelDestroyd, c);   
                }
            }
        }

        dravivioAntChannel scanChannel;


        void dev_serialError(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical)
        {
            lock (this)
            {
            // Errors from a stick that was never added or was already removed are ignored.
            if (!devices.Contains(sender))
                return;

            // Non-critical errors leave the stick and its channels in place.
            if (isCritical)
            {

                // Iterates a copy because channels are removed inside the loop.
                foreach (dravivioAntChannel c in channels.ToArray())
                {
                    if (c.HWDevice == sender)
                    {
                        if (associations.ContainsKey(c))
                            associations.Remove(c);
                        channels.Remove(c);
                        CallEvent(_ChannelDestroyd,c);
                    }
                }
                // The stick is dropped only after every channel is destroyed, so listeners see
                // channel events before StickEjected.
                devices.Remove(sender);
                
                CallEvent(_StickEjected);

                // Unsubscribing last means a later error from the same stick is not handled twice.
                sender.serialError -= new ANT_Device.dSerialErrorHandler(dev_serialError);
            }
            }
        }

        private Timer tmrChecker;
        /// <summary>
        /// Pairs a library channel with the stick that owns it; both are fixed at construction.
        /// </summary>
        public class dravivioAntChannel
        {
            private ANT_Device _device;
            private ANT_Channel _channel;

            /// <summary>
            /// nativan objekat dobijen sa hardvera
            /// </summary>
            public ANT_Channel Channel { get{ return  _channel; } }

            /// <summary>
            /// hardware uredjaj gde pripada kanal
            /// </summary>
            public ANT_Device HWDevice 
            { get { return _device;} }

            public dravivioAntChannel(ANT_Device dev, ANT_Channel channel)
            {
                _device = dev;
                _channel = channel;
            }
        }

        private bool checking = false;
        void HardwareCheckLoop(object tmr)
        {
            // Skips a timer tick while the previous poll is still running, so slow hardware setup
            // does not queue overlapping polls.
            if (checking)
                return;
            lock (this)
            {
                checking = true;

                uint num = ANT_Common.getNumAvailableDevices();
                // Any change in count triggers setup of one new ANT_Device; a drop in count does
                // nothing beyond recording it.
                if (num != lastInitCount)
                {
                    lastInitCount = num;
                    if (lastInitCount > 0)
                    {
                        //naidjen ant stik, konfigurisi ga
                        ANT_Device antDev = CreateAndConfigDevice();
                        // On failure the count is already stored, so the same count is not retried
                        // on the next tick.
                        if (antDev == null)
                        {
                            // Reset before the early return so later polls are not blocked
                            // forever.
                            checking = false;
                            return; 
                        }
                        devices.Add(antDev);
                        
                            CallEvent(_StickInserted);
                    }
                }
                checking = false;
            }


        }


        void dev_deviceResponse(ANT_Response response)
        {

        }


        public int SticksCount
        {
            get { return devices.Count; }
        }
    }
}
