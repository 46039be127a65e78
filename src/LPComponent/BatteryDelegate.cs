/*
 * Cdecl callback type that qxt_battery_check passes to native code.
 */
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.LPComponent
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void BatteryDelegate(ref intHandler intHand);
}
