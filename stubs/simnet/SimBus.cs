// Stand-in's bus side: the C# declarations of the two entry points of stubs/simnet/simnet.c that
// play the other devices on the bus. Compiled into the example and the tests, not the library.
using System.Runtime.InteropServices;

namespace Welmelio.SimNet
{
    /// <summary>
    /// The other devices on the stand-in's bus.
    /// </summary>
    public static class SimBus
    {
        private const string SimNetDll = "DllSimNetTest.dll";

        /// <summary>
        /// A message from another device arrives at the stack.
        /// </summary>
        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SimBusReceive(ref NMEA_MSG_T message);

        /// <summary>
        /// Another device raises a SimNet network event.
        /// </summary>
        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SimBusEvent(ushort eventId);

        /// <summary>
        /// Another device at sourceAddress sends that PGN and data to all.
        /// </summary>
        public static void Receive(byte sourceAddress, uint pgn, byte[] data)
        {
            NMEA_MSG_T message = SimNetDllImport.MarshalNmeaMessage(new NmeaMessage(pgn, (ushort)data.Length, data, 6, SimNetDllImport.NMEA_GLOBAL, sourceAddress));
            try
            {
                SimBusReceive(ref message);
            }
            finally
            {
                Marshal.FreeHGlobal(message.pData);
            }
        }
    }
}
