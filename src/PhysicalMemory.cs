/*
 * Declares the native qxt_get_bios call, which reads into a caller buffer, as internal to this
 * assembly.
 */
using System;
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt
{
    public class PhysicalMemory
    {
        const string DLL_NAME = "libqxt.dll";

        /* Physical Memory */
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        internal static extern uint qxt_get_bios(byte[] in_buffer, uint offset, uint size);
    }
}
