/*
 * Exception type derived from Nmea2000Exception that SetSelectedDataSource throws when the given
 * id matches no verified device; each of the four constructors passes its arguments straight to
 * the base.
 */
using Welmelio.Nmea2000;
using System;
using System.Runtime.Serialization;

namespace Welmelio.SimNet
{
    [Serializable]
    public class DataSourceNotFoundException : Nmea2000Exception
    {
        public DataSourceNotFoundException()
            : base()
        {
        }

        public DataSourceNotFoundException(String message)
            : base(message)
        {
        }

        public DataSourceNotFoundException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DataSourceNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
