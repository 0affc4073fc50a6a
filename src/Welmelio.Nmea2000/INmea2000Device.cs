namespace Welmelio.Nmea2000
{
    /// <summary>
    /// A device on the NMEA 2000 network.
    /// </summary>
    public interface INmea2000Device
    {
        /// <summary>
        /// The device's NAME as hyphen-separated hex bytes, e.g. "01-02-03-04-05-06-07-08"
        /// </summary>
        string Nmea2000Name { get; }

        /// <summary>
        /// The network address the device holds
        /// </summary>
        byte Nmea2000Address { get; }

        /// <summary>
        /// The kinds of data the device has been seen to send
        /// </summary>
        DataSources DataSource { get; }
    }
}
