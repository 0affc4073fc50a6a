using System;
using Welmelio.Pgn;

namespace Welmelio.Nmea2000
{
    /// <summary>
    /// A connection to an NMEA 2000 network that sends PGNs and reports those sent and received.
    /// </summary>
    public interface INmea2000DataSource
    {
        /// <summary>
        /// Event that is fired when a single packet is sent
        /// </summary>
        event EventHandler<Nmea2000PgnEventArgs> SinglePacketSent;

        /// <summary>
        /// Event that is fired when a single packet is received
        /// </summary>
        event EventHandler<Nmea2000PgnEventArgs> SinglePacketReceived;

        /// <summary>
        /// Event that is fired when a multi packet is sent
        /// </summary>
        event EventHandler<Nmea2000PgnEventArgs> MultiPacketSent;

        /// <summary>
        /// Event that is fired when a multi packet is received
        /// </summary>
        event EventHandler<Nmea2000PgnEventArgs> MultiPacketReceived;

        /// <summary>
        /// Event that is fired when a fast packet is sent
        /// </summary>
        event EventHandler<Nmea2000PgnEventArgs> FastPacketSent;

        /// <summary>
        /// Event that is fired when a fast packet is received
        /// </summary>
        event EventHandler<Nmea2000PgnEventArgs> FastPacketReceived;

        /// <summary>
        /// Event that is fired when the NMEA2000 address is changed
        /// </summary>
        event EventHandler Nmea2000AddressChanged;

        /// <summary>
        /// Gets the current NMEA2000 source address
        /// </summary>
        byte Nmea2000Address { get; }

        /// <summary>
        /// Send a PGN over the network
        /// </summary>
        /// <param name="pgnToSend">PGN to send</param>
        /// <param name="destinationAddress">Destination Address</param>
        void SendPgn(IPgn pgnToSend, byte destinationAddress);
    }
}
