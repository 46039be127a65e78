/*
 * Internal sequential struct with six fixed 32-element single-byte character fields, laid out so
 * native code can fill all six text values as one marshalled block.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Bradatec.LibQxt.GPIOComponent {
    // Structure used when retrieving device information.
    // Copied from bradatec_api.h.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct hw_inventory_marshal {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.U1)]
        public char[] target_id, driver_product, driver_version, library_product, library_version, log_fw_version;
    }
}
