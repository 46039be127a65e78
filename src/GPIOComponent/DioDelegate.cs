/*
 * Cdecl callback type for native code, which passes an int by reference.
 */
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.GPIOComponent
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DioDelegate(ref int param);
}
