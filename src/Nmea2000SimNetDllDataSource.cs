/*
 * Adapts the SimNet native library to the INmea2000DataSource contract: it sends PGNs through
 * SimNetDllImport and republishes SimnetMulticastEvents traffic as typed PGN events. The
 * constructor stores delegates bound to private forwarder methods and subscribes them to the
 * static SimnetMulticastEvents. Each forwarder wraps the native NmeaMessage in a
 * Nmea2000SimNetPgn, which parses the payload through PgnFactory, and raises the matching public
 * event via FireEvent. The public event accessors and the handler snapshots share _eventLock.
 * Dispose must be called to unsubscribe from the static events, because those subscriptions keep
 * the instance reachable and active.
 */
using System;
using Welmelio.Nmea2000;
using Welmelio.Pgn;
using Welmelio.Helpers;

namespace Welmelio.SimNet
{
    /// <summary>
    /// NMEA2000 data source using the NMEA2000 DLL in Simulation mode
    /// </summary>
    public sealed class Nmea2000SimNetDllDataSource : INmea2000DataSource, IDisposable
    {
        /// <summary>
        /// Gets a new instance of the data source
        /// </summary>
        public static INmea2000DataSource SimnetDllNmea2000Interface
        {
            // Every read builds a new instance, and each one subscribes itself to the static
            // SimNet events, so callers should read it once, keep the result and dispose it when
            // finished.
            get { return new Nmea2000SimNetDllDataSource(); }
        }

        #region Implementation of INmea2000DataSource

        /// <summary>
        /// Event that is fired when a single packet is sent
        /// </summary>
        public event EventHandler<Nmea2000PgnEventArgs> SinglePacketSent
        {
            add
            {
                // Combining delegates is a read-modify-write, so the lock stops two threads
                // subscribing at once from losing one of the handlers; the same pattern is used by
                // every accessor below.
                lock (_eventLock)
                {
                    _singlePacketSent += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _singlePacketSent -= value;
                }
            }
        }

        /// <summary>
        /// Event that is fired when a single packet is received
        /// </summary>
        public event EventHandler<Nmea2000PgnEventArgs> SinglePacketReceived
        {
            add
            {
                lock (_eventLock)
                {
                    _singlePacketReceived += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _singlePacketReceived -= value;
                }
            }
        }

        /// <summary>
        /// Event that is fired when a multi packet is sent
        /// </summary>
        public event EventHandler<Nmea2000PgnEventArgs> MultiPacketSent
        {
            add
            {
                lock (_eventLock)
                {
                    _multiplePacketSent += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _multiplePacketSent -= value;
                }
            }
        }

        /// <summary>
        /// Event that is fired when a multi packet is received
        /// </summary>
        public event EventHandler<Nmea2000PgnEventArgs> MultiPacketReceived
        {
            add
            {
                lock (_eventLock)
                {
                    _multiplePacketReceived += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _multiplePacketReceived -= value;
                }
            }
        }

        /// <summary>
        /// Event that is fired when a fast packet is sent
        /// </summary>
        public event EventHandler<Nmea2000PgnEventArgs> FastPacketSent
        {
            add
            {
                lock (_eventLock)
                {
                    _fastPacketSent += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _fastPacketSent -= value;
                }
            }
        }

        /// <summary>
        /// Event that is fired when a fast packet is received
        /// </summary>
        public event EventHandler<Nmea2000PgnEventArgs> FastPacketReceived
        {
            add
            {
                lock (_eventLock)
                {
                    _fastPacketReceived += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _fastPacketReceived -= value;
                }
            }
        }

        /// <summary>
        /// Event that is fired when the NMEA2000 address is changed
        /// </summary>
        public event EventHandler Nmea2000AddressChanged
        {
            add
            {
                lock (_eventLock)
                {
                    _nmea2000SourceAddressChanged += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    // Removing a handler that was never added leaves the delegate unchanged rather
                    // than throwing.
                    _nmea2000SourceAddressChanged -= value;

                }
            }
        }

        /// <summary>
        /// Gets the current NMEA2000 source address
        /// </summary>
        public byte Nmea2000Address
        {
            // Not cached: the address is asked of the native library on each read, so after an
            // AddressChanged notification this already returns the new value.
            get { return SimNetDllImport.ubGetSimNetAddress(); }
        }

        /// <summary>
        /// Send a PGN over the network
        /// </summary>
        /// <param name="pgnToSend">PGN to send</param>
        /// <param name="destinationAddress">Destination Address, zero = broadcast</param>
        public void SendPgn(IPgn pgnToSend, byte destinationAddress)
        {
            // The payload comes from the PGN's own serialisation, and its length becomes the
            // message size field.
            byte[] buffer = pgnToSend.GetBuffer();
            // The PGN decides the transport: a fast-packet PGN goes through SendFastPacket and
            // raises FastPacketSent, and any other PGN goes out as one frame via SendFrame and
            // raises SinglePacketSent; MultiPacketSent is never raised from here.
            if (pgnToSend.IsFastPackage)
            {
                // The source address is read from the native library at send time, so the message
                // carries whatever address the stack holds at that moment; destinationAddress is
                // passed through unchanged.
                var nmeaPacket = new NmeaMessage(pgnToSend.Pgn, (ushort)buffer.Length, buffer, pgnToSend.NmeaPriority, destinationAddress, SimNetDllImport.ubGetSimNetAddress());
                
                SimNetDllImport.SendFastPacket(nmeaPacket);
                
                // Raised only after the native send returns, so a send that throws raises no
                // event. Subscribers receive a new IPgn re-parsed from the sent bytes, not the
                // pgnToSend instance.
                FireEvent(_fastPacketSent, new Nmea2000PgnEventArgs(new Nmea2000SimNetPgn(nmeaPacket)));
            }
            else
            {
                var nmeaPacket = new NmeaMessage(pgnToSend.Pgn, (ushort)buffer.Length, buffer, pgnToSend.NmeaPriority, destinationAddress, SimNetDllImport.ubGetSimNetAddress());
                
                SimNetDllImport.SendFrame(nmeaPacket);
                
                FireEvent(_singlePacketSent, new Nmea2000PgnEventArgs(new Nmea2000SimNetPgn(nmeaPacket)));
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Standard dispose pattern: the cleanup has been done, so the runtime need not run a
            // finaliser for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern - clear events and callbacks
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            // Makes a second Dispose call a no-op, so the static events are only unsubscribed
            // once.
            if (_disposed == false)
            {
                if (disposing)
                {
                    // Uses the same delegate instances stored by the constructor; until these
                    // lines run, the static events keep this object alive and keep calling its
                    // forwarders.
                    SimnetMulticastEvents.SinglePacketSent -= _simnetSinglePacketSent;
                    SimnetMulticastEvents.SinglePacketReceived -= _simnetSinglePacketReceived;
                    SimnetMulticastEvents.MultiplePacketSent -= _simnetMultiplePacketSent;
                    SimnetMulticastEvents.MultiplePacketReceived -= _simnetMultiplePacketReceived;
                    SimnetMulticastEvents.FastPacketSent -= _simnetFastPacketSent;
                    SimnetMulticastEvents.FastPacketReceived -= _simnetFastPacketReceived;
                    SimnetMulticastEvents.AddressChanged -= _simnetAddressChanged;

                    // Clearing the stored delegates drops the last references to the forwarders
                    // once they are off the static events.
                    _simnetSinglePacketSent = null;
                    _simnetSinglePacketReceived = null;
                    _simnetFastPacketSent = null;
                    _simnetFastPacketReceived = null;
                    _simnetMultiplePacketSent = null;
                    _simnetMultiplePacketReceived = null;
                    _simnetAddressChanged = null;
                }
            }
            // Set outside the disposing branch, so Dispose(false) also marks the object disposed
            // without unsubscribing.
            _disposed = true;
        }

        #endregion

        #region Local members

        /// <summary>
        /// Guards Dispose against repeated unsubscription; no other member checks it.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Shared by every public event accessor, by FireEvent and by the address forwarder, so
        /// reading a handler list never overlaps a subscription change.
        /// </summary>
        private readonly object _eventLock;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Nmea2000SimNetDllDataSource()
        {
            // Created before any subscription, because a native event may arrive as soon as a
            // handler is attached, and the forwarders lock on this object.
            _eventLock = new object();
            
            // The bound delegates are kept in fields so Dispose can remove exactly what was added
            // here.
            _simnetSinglePacketSent += SimnetMulticastEvents_SinglePacketSent;
            _simnetSinglePacketReceived += SimnetMulticastEvents_SinglePacketReceived;
            _simnetMultiplePacketSent += SimnetMulticastEvents_MultiplePacketSent;
            _simnetMultiplePacketReceived += SimnetMulticastEvents_MultiplePacketReceived;
            _simnetFastPacketSent += SimnetMulticastEvents_FastPacketSent;
            _simnetFastPacketReceived += SimnetMulticastEvents_FastPacketReceived;
            _simnetAddressChanged += SimnetMulticastEvents_AddressChanged;

            // From this point SimNet traffic on any thread can reach the forwarders below.
            SimnetMulticastEvents.SinglePacketSent += _simnetSinglePacketSent;
            SimnetMulticastEvents.SinglePacketReceived += _simnetSinglePacketReceived;
            SimnetMulticastEvents.MultiplePacketSent += _simnetMultiplePacketSent;
            SimnetMulticastEvents.MultiplePacketReceived += _simnetMultiplePacketReceived;
            SimnetMulticastEvents.FastPacketSent += _simnetFastPacketSent;
            SimnetMulticastEvents.FastPacketReceived += _simnetFastPacketReceived;
            SimnetMulticastEvents.AddressChanged += _simnetAddressChanged;
        }

        /// <summary>
        /// Private backing events; the public events add to and remove from these, and FireEvent is
        /// passed one of them.
        /// </summary>
        private event EventHandler<Nmea2000PgnEventArgs> _singlePacketSent;

        private event EventHandler<Nmea2000PgnEventArgs> _singlePacketReceived;

        private event EventHandler<Nmea2000PgnEventArgs> _multiplePacketSent;

        private event EventHandler<Nmea2000PgnEventArgs> _multiplePacketReceived;

        private event EventHandler<Nmea2000PgnEventArgs> _fastPacketSent;

        private event EventHandler<Nmea2000PgnEventArgs> _fastPacketReceived;

        private event EventHandler _nmea2000SourceAddressChanged;

        #endregion

        #region Simnet Events
        /// <summary>
        /// Each field holds the delegate subscribed to the static event of the same name, which is
        /// what Dispose unsubscribes.
        /// </summary>
        private EventHandler<NmeaMessageEventArgs> _simnetSinglePacketSent;
        private EventHandler<NmeaMessageEventArgs> _simnetSinglePacketReceived;
        private EventHandler<NmeaMessageEventArgs> _simnetFastPacketSent;
        private EventHandler<NmeaMessageEventArgs> _simnetFastPacketReceived;
        private EventHandler<NmeaMessageEventArgs> _simnetMultiplePacketSent;
        private EventHandler<NmeaMessageEventArgs> _simnetMultiplePacketReceived;
        /// <summary>
        /// Uses the native AddressChangedCallback shape, which passes only the new address byte.
        /// </summary>
        private AddressChangedCallback _simnetAddressChanged;
        #endregion

        #region Private helper

        /// <summary>
        /// Helper to fire event
        /// </summary>
        /// <param name="eventToFire">Event</param>
        /// <param name="data">Data</param>
        private void FireEvent(EventHandler<Nmea2000PgnEventArgs> eventToFire, Nmea2000PgnEventArgs data)
        {
            // Stays null when there are no subscribers, so nothing runs and no error is raised.
            Delegate[] invocationList = null;
            lock (_eventLock)
            {
                if (eventToFire != null)
                {
                    // Takes a snapshot of the handlers, so subscribing or unsubscribing during
                    // delivery does not change this round.
                    invocationList = eventToFire.GetInvocationList();
                }
            }
            if (invocationList != null)
            {
                // Handlers run one after another on the calling thread, outside the lock, so a
                // handler may subscribe or unsubscribe without deadlocking. If one throws, the
                // rest are skipped and the exception reaches the caller, either SendPgn or the
                // SimNet event raiser.
                foreach (EventHandler<Nmea2000PgnEventArgs> nextDelegate in invocationList)
                {
                    nextDelegate(this, data);
                }
            }
        }
        #endregion

        #region Event forwarder

        /// <summary>
        /// Forwarder for Simnet Address Changed Event
        /// </summary>
        /// <param name="simnetAddress"></param>
        private void SimnetMulticastEvents_AddressChanged(byte simnetAddress)
        {
            // The simnetAddress argument is not forwarded; handlers get EventArgs.Empty and must
            // read Nmea2000Address for the new value.
            EventHandler eventToFire;

            lock (_eventLock)
            {
                // Copied under the lock so later subscription changes cannot alter the list being
                // delivered.
                eventToFire = _nmea2000SourceAddressChanged;
            }

            if (eventToFire != null)
            {
                var invocationList = eventToFire.GetInvocationList();

                foreach (EventHandler nextDelegate in invocationList)
                {
                    // Unlike FireEvent, each handler goes through ThreadHelper.FireAndWait rather
                    // than being called directly.
                    ThreadHelper.FireAndWait(nextDelegate, this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Forwarder for Simnet fast Packet Received 
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void SimnetMulticastEvents_FastPacketReceived(object sender, NmeaMessageEventArgs e)
        {
            // The backing event is read when this forwarder runs, so handlers added after
            // construction are still reached.
            FireEvent(_fastPacketReceived, new Nmea2000PgnEventArgs(new Nmea2000SimNetPgn(e.Message)));
        }

        /// <summary>
        /// Forwarder for Simnet fast Packet Sent 
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void SimnetMulticastEvents_FastPacketSent(object sender, NmeaMessageEventArgs e)
        {
            FireEvent(_fastPacketSent, new Nmea2000PgnEventArgs(new Nmea2000SimNetPgn(e.Message)));
        }

        /// <summary>
        /// Forwarder for Simnet Multiple Packet Received 
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void SimnetMulticastEvents_MultiplePacketReceived(object sender, NmeaMessageEventArgs e)
        {
            // The only path that raises MultiPacketReceived, since SendPgn never produces
            // multi-packet traffic.
            FireEvent(_multiplePacketReceived, new Nmea2000PgnEventArgs(new Nmea2000SimNetPgn(e.Message)));
        }

        /// <summary>
        /// Forwarder for Simnet Multiple Packet Sent 
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void SimnetMulticastEvents_MultiplePacketSent(object sender, NmeaMessageEventArgs e)
        {
            // MultiPacketSent is raised only from here, when SimNet reports a multi-packet send
            // that did not come from SendPgn.
            FireEvent(_multiplePacketSent, new Nmea2000PgnEventArgs(new Nmea2000SimNetPgn(e.Message)));
        }

        /// <summary>
        /// Forwarder for Simnet Single Packet Received 
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void SimnetMulticastEvents_SinglePacketReceived(object sender, NmeaMessageEventArgs e)
        {
            FireEvent(_singlePacketReceived, new Nmea2000PgnEventArgs(new Nmea2000SimNetPgn(e.Message)));
        }

        /// <summary>
        /// Forwarder for Simnet Single Packet Sent
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void SimnetMulticastEvents_SinglePacketSent(object sender, NmeaMessageEventArgs e)
        {
            // A new Nmea2000SimNetPgn is parsed for every notification, so each event carries its
            // own decoded PGN.
            FireEvent(_singlePacketSent, new Nmea2000PgnEventArgs(new Nmea2000SimNetPgn(e.Message)));
        }

        #endregion
    }
}
