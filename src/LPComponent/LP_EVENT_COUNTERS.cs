/*
 * Counter record that qxtLpGetEventCounters fills through an out parameter: two 16-entry UInt16
 * arrays indexed by intrusion number, then four UInt16 totals, 72 bytes in declaration order. The
 * marshaler creates both arrays when it fills the record, and a struct made with new has null
 * arrays until then. Each counter is 16 bits wide, so it holds at most 65535.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.LPComponent
{
    public struct LP_EVENT_COUNTERS
    {
        /// <summary>
        /// Number of Intrusion open events from 0 to 15.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public UInt16[] IntrusionOpenEvents;

        /// <summary>
        /// Number of Intrusion closed events from 0 to 15.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public UInt16[] IntrusionCloseEvents;

        /// <summary>
        /// Number of power on/off events since last reset.
        /// </summary>
        public UInt16 PowerStateChangeEvents;

        /// <summary>
        /// Number of battery alarm events since last reset.
        /// </summary>
        public UInt16 BatteryErrorEvents;

        /// <summary>
        /// Number of battery warning events since last reset.
        /// </summary>
        public UInt16 BatteryWarningEvents;

        /// <summary>
        /// Number of watchdog events since last reset.
        /// </summary>
        public UInt16 WatchdogEvents;
    }
}
