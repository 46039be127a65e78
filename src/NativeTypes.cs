/*
 * Shared native-facing types, including intHandler, the record given to the interrupt and battery
 * callbacks, with a fixed 255-byte buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt
{
    public enum NativeArchitecture
    {
        Win32 = 0,
        amd64 = 1,
    }

    public struct intHandler
    {
        public uint interrupt;
        public uint count;
        public uint value;
        public uint value2;
        public uint actual1;
        public uint actual2;
        public UInt16 time;

        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] buffer;
    }
}
