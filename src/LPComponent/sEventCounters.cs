/*
 * Eight-intrusion counterpart of LP_EVENT_COUNTERS for qxt_int_GetEvCounters: two 8-entry UInt16
 * arrays and four totals, 40 bytes in declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.LPComponent
{
    public struct sEventCounters
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public UInt16[] intrusion_open;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public UInt16[] intrusion_close;
        public UInt16 PowerStateChange;
        public UInt16 BatteriesErrors;
        public UInt16 BatteriesWarnings;
        public UInt16 EvWatchDog;
    }
}
