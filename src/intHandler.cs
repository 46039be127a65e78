/*
 * Sequential struct that native code passes by ref to InterruptHandlerDelegate and
 * BatteryDelegate. It ends in a 255-byte inline buffer.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Bradatec.LibQxt {
    [StructLayout(LayoutKind.Sequential)]
    public struct intHandler {
        public uint interrupt, count, value, value2, actual1, actual2;
        public ushort time;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] buffer;
    }
}
