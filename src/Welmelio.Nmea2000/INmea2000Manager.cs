using System;

namespace Welmelio.Nmea2000
{
    /// <summary>
    /// Follows the devices on an NMEA 2000 network.
    /// </summary>
    public interface INmea2000Manager : IDisposable
    {
        /// <summary>
        /// Fired when a device claims an address, or is seen to send a kind of data it had not sent yet
        /// </summary>
        event EventHandler<Nmea2000DeviceEventArgs> DeviceVerified;

        /// <summary>
        /// Fired when a verified device has not been heard from for too long and is removed
        /// </summary>
        event EventHandler<Nmea2000DeviceEventArgs> DeviceTimeout;

        /// <summary>
        /// Starts following the network
        /// </summary>
        void Connect();

        /// <summary>
        /// The devices verified so far
        /// </summary>
        INmea2000Device[] GetDevicesVerified();
    }
}
