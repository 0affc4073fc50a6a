using System;

namespace Welmelio.Nmea2000
{
    /// <summary>
    /// Event arguments carrying the device an event is about.
    /// </summary>
    public class Nmea2000DeviceEventArgs : EventArgs
    {
        private readonly INmea2000Device _device;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">The device the event is about</param>
        public Nmea2000DeviceEventArgs(INmea2000Device device)
        {
            _device = device;
        }

        /// <summary>
        /// The device the event is about
        /// </summary>
        public INmea2000Device Device
        {
            get { return _device; }
        }
    }
}
