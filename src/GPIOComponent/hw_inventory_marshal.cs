/*
 * Internal record of six fixed 32-byte fields, 192 bytes in declaration order; even the version
 * fields are raw bytes, unlike the UInt32 versions in QXT_CORE_INVENTORY.
 */
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.GPIOComponent
{
    struct hw_inventory_marshal
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] target_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] driver_product;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] driver_version;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] library_product;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] library_version;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] log_fw_version;
    }
}
