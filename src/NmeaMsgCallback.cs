namespace Welmelio.SimNet
{
    /// <summary>
    /// Callback function declaration used when a new NMEA 2000 message is received via the Simnet DLL. 
    /// </summary>
    /// <param name="frame">The NMEA 2000 message being received.</param>
    public delegate void NmeaMsgCallback(ref NMEA_MSG_T frame);
}
