/*
 * Cdecl callback type that receives the native intHandler record by reference.
 */
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.GPIOComponent
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InterruptHandlerDelegate(ref intHandler intHand);
}
