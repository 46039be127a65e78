/*
 * Internal struct mirroring a native inventory record of platform bytes, version numbers and fixed
 * 32-byte name fields. Fields are laid out in declaration order, so inserting, removing or
 * reordering one shifts every later offset. With default packing, four bytes come first, then four
 * UInt32 values at offsets 4 to 19, two 32-byte arrays at 20 and 52, and two bytes at 84 and 85,
 * padded to 88 bytes. The name arrays are raw bytes that callers decode themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.GPIOComponent
{
    struct QXT_CORE_INVENTORY
    {
        public byte platformId;
        public byte platformSpecial;
        public byte capabilities; // specifies compatibility with Backplane/MG1 mode, FPGA, and Logging Processor;
        public byte backplaneInfo;
        public UInt32 fpgaVersion; // Hardware dependent. 0 if no FPGA exists. If FPGA based, returns a version number.
        public UInt32 driverVersion; // Driver version. This is only obtainable post-Initialize(). Identifier built into the driver software. Returns 0 if no driver software was registered via Initialize().
        public UInt32 libraryVersion; // Library version.This is the version identifier built into the linked library software. Returns 0 if the library code does not correspond to this version of the header file.
        public UInt32 loggingProcessorVersion; // Firmware (FW) version if Logging Processor is present. Otherwise, this returns a value of 0 if Logging Processor does not exist or comms are not established
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] driverProductName; // Driver product name. Returns empty string if no driver software was registered via Initialize()
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] libraryProductName; // Library product name. Returns code name - no error checking.
        public byte isLoggingProcessorOnline; // 0  LP offline ; 1: LP online
        public byte rtcType;
    }
}
