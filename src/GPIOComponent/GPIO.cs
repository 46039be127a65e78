/*
 * Interop types for the GPIO component: a sequential inventory struct, two cdecl delegates that
 * native code can invoke with ref arguments, and a managed-only delegate that takes intHandler by
 * value.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Bradatec.LibQxt.GPIOComponent {
    // Structure used when retrieving device information.
    // Copied from bradatec_api.h.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    struct QXT_CORE_INVENTORY {
        public byte platformId, platformSpecial, capabilities, backplaneInfo;
        public uint fpgaVersion, driverVersion, libraryVersion, loggingProcessorVersion;
        /// <summary>
        /// SizeConst = 32 applies to both fields on the next line, so each one occupies 32
        /// single-byte elements inline in the struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.U1)]
        public char[] driverProductName, libraryProductName;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InterruptHandlerDelegate(ref intHandler intHand);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DioDelegate(ref int param);

    public delegate void SafeInterruptHandlerDelegate(intHandler intHand);
}
