using System;
using System.Runtime.InteropServices;

namespace Welmelio.SimNet
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order for marshalling, so reordering or
    /// inserting fields changes the layout the native side reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NMEA_MSG_T
    {
        /// <summary>
        /// The PGN that the data is associated with
        /// </summary>
        public UInt32 PGN;
        /// <summary>
        /// The size of the data in bytes
        /// </summary>
        public UInt16 size;
        /// <summary>
        /// Pointer to the data
        /// </summary>
        public IntPtr pData;
        /// <summary>
        /// The priority of the message
        /// </summary>
        public byte priority;
        /// <summary>
        /// the address of the recipeint, typically 0 for broadcasting.
        /// </summary>
        public byte DestAddr;
        /// <summary>
        /// The source address. 
        /// </summary>
        public byte SourceAddr;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="PGN">The PGN that the data is associated with</param>
        /// <param name="size">The size of the data in bytes</param>
        /// <param name="pData">Pointer to the data</param>
        /// <param name="priority">The priority of the message</param>
        /// <param name="DestAddr">the address of the recipeint, typically 0 for broadcasting.</param>
        /// <param name="SourceAddr">The source address. </param>
        public NMEA_MSG_T(uint PGN, ushort size, IntPtr pData, byte priority, byte DestAddr, byte SourceAddr)
        {
            // pData is stored as given; this struct neither copies the memory nor frees it, so the
            // memory must stay valid for as long as the struct is in use.
            this.PGN = PGN;
            this.size = size;
            this.pData = pData;
            this.priority = priority;
            this.DestAddr = DestAddr;
            this.SourceAddr = SourceAddr;
        }
    }

    /// <summary>
    /// This is the managed form of NMEA_MSG_T, holding a byte array instead of a pointer.
    /// </summary>
    public struct NmeaMessage
    {
        /// <summary>
        /// The PGN that the data is associated with
        /// </summary>
        public UInt32 PGN;
        /// <summary>
        /// The size of the data in bytes
        /// </summary>
        public UInt16 size;
        /// <summary>
        /// The data
        /// </summary>
        public byte[] data;
        /// <summary>
        /// The priority of the message
        /// </summary>
        public byte priority;
        /// <summary>
        /// the address of the recipeint, typically 0 for broadcasting.
        /// </summary>
        public byte DestAddr;
        /// <summary>
        /// The source address. 
        /// </summary>
        public byte SourceAddr;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="PGN">The PGN that the data is associated with</param>
        /// <param name="size">The size of the data in bytes</param>
        /// <param name="data">The data</param>
        /// <param name="priority">The priority of the message</param>
        /// <param name="DestAddr">the address of the recipeint, typically 0 for broadcasting.</param>
        /// <param name="SourceAddr">The source address. </param>
        public NmeaMessage(uint PGN, ushort size, byte[] data, byte priority, byte DestAddr, byte SourceAddr)
        {
            // size is stored separately from data and is not checked against data.Length, so
            // callers must keep the two in step, as SendPgn does.
            this.PGN = PGN;
            this.size = size;
            // The array reference is stored, not copied, so later writes to the caller's buffer
            // show through here.
            this.data = data;
            this.priority = priority;
            this.DestAddr = DestAddr;
            this.SourceAddr = SourceAddr;
        }
    }
}
