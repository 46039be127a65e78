/*
 * Defines the interop types used by the logging-processor calls in libqxt.dll. These are a cdecl
 * battery callback delegate, byte or uint enums whose values match the native constants, and
 * sequential structs for battery limits, event counters, clock time and intrusion setup. There are
 * two counter layouts: LP_EVENT_COUNTERS holds 16 entries per array, while sEventCounters holds 8.
 */
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.LPComponent {
    #region Structs, enums and delegates

    /// <summary>
    /// Cdecl so the native library can invoke it as a callback. The delegate instance must stay
    /// referenced for as long as native code may call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void BatteryDelegate(ref intHandler intHand);

    // Defines the type of clock on which to set a specified time.
    // Used in LoggingProcessor calls

    public enum ClockType : byte {
        /// <summary>
        /// Realtime clock
        /// </summary>
        RealtimeClock = 1,

        /// <summary>
        /// Alarm clock
        /// </summary>
        AlarmClock = 4,

        /// <summary>
        /// System clock
        /// </summary>
        SystemClock = 2
    }

    /// <summary>
    /// Values equal the BRADATEC_HASH_* constants in LoggingProcessor, except for the 0xFF
    /// do-nothing mode, which has no member here.
    /// </summary>
    public enum HashMode : byte {
        SHA1 = 0x01,
        HMAC_SHA1 = 0x02,
        CRC16 = 0x03,
        CRC32 = 0x04
    }

    /// <summary>
    /// Selects which memory qxt_hash reads between its start and stop addresses.
    /// </summary>
    public enum HashTarget : byte {
        LoggingProcessor = 0x00,
        BiosShadow = 0x01
    }

    /// <summary>
    /// Holds Constants used in the qxtLpDefineIntrusions function
    /// </summary>
    public struct INTRUSION_DEFINITIONS {
        // ReSharper disable InconsistentNaming
        public INTRUSION_SETUP_MODE Intrusion0, Intrusion1, Intrusion2, Intrusion3,
                                    Intrusion4, Intrusion5, Intrusion6, Intrusion7,
                                    Intrusion8, Intrusion9, Intrusion10, Intrusion11,
                                    Intrusion12, Intrusion13, Intrusion14, Intrusion15;

        // ReSharper restore InconsistentNaming
    }

    /// <summary>
    /// Backed by uint, so each of the sixteen INTRUSION_DEFINITIONS fields marshals as four bytes.
    /// The values equal the byte INTRUSION_* constants in LoggingProcessor.
    /// </summary>
    public enum INTRUSION_SETUP_MODE : uint {
        NotConnected = 0x00,
        NormallyOpen = 0x01,
        NormallyClosed = 0x02,
        Opto = 0x03,
        PowerOnNormallyOpen = 0x04,
        PowerOnNormallyClosed = 0x05
    }

    public struct LP_EVENT_COUNTERS {
        /// <summary>
        /// 16 ushort counts stored inline, matching the number of fields in INTRUSION_DEFINITIONS.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U2)]
        public ushort[] IntrusionOpenEvents;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U2)]
        public ushort[] IntrusionCloseEvents;

        public ushort PowerStateChangeEvents, BatteryErrorEvents, BatteryWarningEvents,
                      WatchdogEvents;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct sBatSetup {
        public uint bat0_lvlw;
        public uint bat1_lvlw;
        public uint bat2_lvlw;
        public uint bat0_lvla;
        public uint bat1_lvla;
        public uint bat2_lvla;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct sEventCounters {
        /// <summary>
        /// Only 8 entries per array here, matching the eight intrusionN_type fields of
        /// sIntrusionSetup.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U2)]
        public ushort[] intrusion_open, intrusion_close;

        public ushort PowerStateChange, BatteriesErrors, BatteriesWarnings, EvWatchDog;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct sEventRTC {
        /// <summary>
        /// One byte per field. qxt_rtc_setdate stores the year as an offset from 2000, so 2024
        /// becomes 24.
        /// </summary>
        public byte eventcode, day, month, year, hour, min, sec;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct sIntrusionSetup {
        /// <summary>
        /// One byte per input, unlike the uint INTRUSION_SETUP_MODE. The struct is passed by value
        /// to qxt_int_defineintrusions.
        /// </summary>
        public byte intrusion0_type;
        public byte intrusion1_type;
        public byte intrusion2_type;
        public byte intrusion3_type;
        public byte intrusion4_type;
        public byte intrusion5_type;
        public byte intrusion6_type;
        public byte intrusion7_type;
    }

    #endregion
}
