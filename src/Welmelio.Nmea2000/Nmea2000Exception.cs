using System;
using System.Runtime.Serialization;

namespace Welmelio.Nmea2000
{
    /// <summary>
    /// Base of the exceptions raised by the NMEA 2000 classes.
    /// </summary>
    [Serializable]
    public class Nmea2000Exception : Exception
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public Nmea2000Exception()
        {
        }

        /// <summary>
        /// String based constructor
        /// </summary>
        /// <param name="message">String exception message</param>
        public Nmea2000Exception(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Inner Exception constructor
        /// </summary>
        /// <param name="message"><see cref="Exception"/> message</param>
        /// <param name="innerException">Inner <see cref="Exception"/></param>
        public Nmea2000Exception(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor required for the exception to be serializable.
        /// </summary>
        protected Nmea2000Exception(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
