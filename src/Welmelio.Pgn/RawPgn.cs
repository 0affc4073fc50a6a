namespace Welmelio.Pgn
{
    /// <summary>
    /// A PGN number with its data as bytes.
    /// </summary>
    public sealed class RawPgn : IPgn
    {
        /// <summary>
        /// The priority NMEA 2000 gives a message by default.
        /// </summary>
        private const byte DefaultPriority = 6;

        /// <summary>
        /// The most data one CAN frame carries.
        /// </summary>
        private const int SingleFrameBytes = 8;

        private readonly uint _pgn;
        private readonly byte[] _data;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pgn">The PGN number</param>
        /// <param name="data">The data bytes</param>
        public RawPgn(uint pgn, byte[] data)
        {
            _pgn = pgn;
            _data = data;
        }

        /// <summary>
        /// The PGN number
        /// </summary>
        public uint Pgn
        {
            get { return _pgn; }
        }

        /// <summary>
        /// The NMEA 2000 default priority
        /// </summary>
        public byte NmeaPriority
        {
            get { return DefaultPriority; }
        }

        /// <summary>
        /// True when the data is longer than one CAN frame
        /// </summary>
        public bool IsFastPackage
        {
            get { return _data.Length > SingleFrameBytes; }
        }

        /// <summary>
        /// The data bytes
        /// </summary>
        public byte[] GetBuffer()
        {
            return _data;
        }
    }
}
