/*
 * Cdecl callback type that receives an intHandler copy by value, not by reference.
 */
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.GPIOComponent
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SafeInterruptHandlerDelegate(intHandler intHand);
}
