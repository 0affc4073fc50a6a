using System;

namespace Welmelio.Nmea2000
{
    /// <summary>
    /// Event arguments carrying a PGN sent or received on the network.
    /// </summary>
    public class Nmea2000PgnEventArgs : EventArgs
    {
        private readonly INmea2000Pgn _pgn;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pgn">The PGN sent or received</param>
        public Nmea2000PgnEventArgs(INmea2000Pgn pgn)
        {
            _pgn = pgn;
        }

        /// <summary>
        /// The PGN sent or received
        /// </summary>
        public INmea2000Pgn Pgn
        {
            get { return _pgn; }
        }
    }
}
