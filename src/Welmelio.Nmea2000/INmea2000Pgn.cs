using Welmelio.Pgn;

namespace Welmelio.Nmea2000
{
    /// <summary>
    /// A PGN as it travels on the NMEA 2000 network, with its addresses.
    /// </summary>
    public interface INmea2000Pgn
    {
        /// <summary>
        /// Source Address
        /// </summary>
        byte SourceAddress { get; }

        /// <summary>
        /// Destination Address
        /// </summary>
        byte DestinationAddress { get; }

        /// <summary>
        /// PGN data
        /// </summary>
        IPgn PgnData { get; }
    }
}
