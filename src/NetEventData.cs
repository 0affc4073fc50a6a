/*
 * Sequential layout keeps the field order fixed for the event record passed by reference to
 * EventFromNetCallback; uwEventId selects the handling case.
 */
using System.Runtime.InteropServices;

namespace Welmelio.SimNet
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NetEventData
    {
        public ushort uwEventId;
        public byte ubCtrlAddr;
        public byte ubCtrlInst;
        public byte ubDestAddr;
        public byte ubDestInst;
        public byte ubUserGroup;
    }
}
