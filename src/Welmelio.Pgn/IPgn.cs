namespace Welmelio.Pgn
{
    /// <summary>
    /// A PGN with its data, ready to be sent or as it was received.
    /// </summary>
    public interface IPgn
    {
        /// <summary>
        /// The PGN number
        /// </summary>
        uint Pgn { get; }

        /// <summary>
        /// The NMEA 2000 priority it is sent with
        /// </summary>
        byte NmeaPriority { get; }

        /// <summary>
        /// True when the data does not fit in one CAN frame and goes as a fast packet
        /// </summary>
        bool IsFastPackage { get; }

        /// <summary>
        /// The data bytes
        /// </summary>
        byte[] GetBuffer();
    }
}
