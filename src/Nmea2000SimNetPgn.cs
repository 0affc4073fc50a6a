using Welmelio.Nmea2000;
using Welmelio.Pgn;

namespace Welmelio.SimNet
{
    /// <summary>
    /// PGN for the datasource
    /// </summary>
    public sealed class Nmea2000SimNetPgn : INmea2000Pgn
    {
        #region Implementation of INmea2000Pgn

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="originalData">The original NMEA2000 data, including all headers</param>
        public Nmea2000SimNetPgn(NmeaMessage originalData)
        {
            // The addresses are copied into this object, so later changes to the message struct do
            // not alter them.
            _sourceAddress = originalData.SourceAddr;
            _destinationAddress = originalData.DestAddr;
            // The payload is parsed here in the constructor, so a parse failure is raised while
            // the message is being wrapped. The parsed result is kept and returned as-is by
            // PgnData.
            _pgnData = PgnFactory.GetPgnAndParse(originalData.PGN, originalData.data);
        }

        /// <summary>
        /// Source Address 
        /// </summary>
        public byte SourceAddress
        {
            get { return _sourceAddress; }
        }

        /// <summary>
        /// Destination Address
        /// </summary>
        public byte DestinationAddress
        {
            get { return _destinationAddress; }
        }

        /// <summary>
        /// PGN data
        /// </summary>
        public IPgn PgnData
        {
            get { return _pgnData; }
        }

        #endregion

        private readonly byte _sourceAddress;
        private readonly byte _destinationAddress;
        private readonly IPgn _pgnData;
    }
}
