using System;
using System.Runtime.Serialization;
using Welmelio.Nmea2000;
using Welmelio.Pgn;

namespace Welmelio.SimNet
{
    /// <summary>
    /// Data Source Mismatch Exception - this will be thrown is validation of the Datasource pre set to decode a PGN does not match
    /// and attempt to decode a mismatched PGN is attempted.
    /// </summary>
    [Serializable]
    public class DataSourceMismatchException : Nmea2000Exception
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DataSourceMismatchException()
        {
        }


        /// <summary>
        /// String based constructor
        /// </summary>
        /// <param name="message">String exception message</param>
        public DataSourceMismatchException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Inner Exception constructor
        /// </summary>
        /// <param name="message"><see cref="Exception"/> message</param>
        /// <param name="innerException">Inner <see cref="Exception"/></param>
        public DataSourceMismatchException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialiazble <see cref="Exception"/> constructor
        /// </summary>
        /// <param name="info">Seriazble <see cref="Exception"/> information</param>
        /// <param name="context">Streaming Context</param>
        protected DataSourceMismatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
