using System;

namespace Welmelio.Nmea2000
{
    /// <summary>
    /// A device that claimed an address on the network, as the device manager keeps it.
    /// </summary>
    public class Nmea2000Device : INmea2000Device
    {
        private readonly string _nmea2000Name;
        private byte _nmea2000Address;
        private DataSources _dataSource;
        private DateTime _lastHeard;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nmea2000Name">The device's NAME</param>
        /// <param name="nmea2000Address">The address it claimed</param>
        public Nmea2000Device(string nmea2000Name, byte nmea2000Address)
        {
            _nmea2000Name = nmea2000Name;
            _nmea2000Address = nmea2000Address;
            _lastHeard = DateTime.UtcNow;
        }

        /// <summary>
        /// The device's NAME as hyphen-separated hex bytes
        /// </summary>
        public string Nmea2000Name
        {
            get { return _nmea2000Name; }
        }

        /// <summary>
        /// The network address the device holds
        /// </summary>
        public byte Nmea2000Address
        {
            get { return _nmea2000Address; }
            internal set { _nmea2000Address = value; }
        }

        /// <summary>
        /// The kinds of data the device has been seen to send
        /// </summary>
        public DataSources DataSource
        {
            get { return _dataSource; }
            internal set { _dataSource = value; }
        }

        /// <summary>
        /// When the device was last heard from, in UTC
        /// </summary>
        internal DateTime LastHeard
        {
            get { return _lastHeard; }
            set { _lastHeard = value; }
        }
    }
}
