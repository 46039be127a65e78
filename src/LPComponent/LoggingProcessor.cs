/*
 * Exposes the native hardware library as static calls for firmware, watchdog, intrusion, battery,
 * event log, protected key, event counter and clock functions, with named byte codes for those
 * areas alongside. Most members are direct P/Invoke declarations, and managed wrappers exist only
 * where native data needs converting. Text results come either from a fixed buffer the native side
 * fills (ASCII, trailing NULs trimmed) or up to the NUL at a returned pointer. qxt_hash
 * stages its arrays in unmanaged memory around the native call, and the RTC wrappers translate
 * between DateTime and the sEventRTC record. The class keeps no state of its own, so calls need no
 * order beyond what the native library requires.
 */
using System;
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.LPComponent
{
    /// <summary>
    /// All members are static, so the class is used without an instance; each import binds to
    /// LIB_NAME the first time it is called.
    /// </summary>
    public class LoggingProcessor
    {
        /// <summary>
        /// Auth declares the same library name separately, so a change here must also be made
        /// there.
        /// </summary>
        private const string LIB_NAME = "libqxt.dll";
        /// <summary>
        /// Buffer length for the manufacturer and model wrappers; the native side gets no length,
        /// so it must not write more than 30 bytes.
        /// </summary>
        private const int STRING_SIZE = 30;

        #region BATTERY_FIELDS
        /// <summary>
        /// The battery, intrusion and event log codes below form one run from 0x00 to 0x07 across
        /// three regions, with QXT_BATT_CHECKED set apart at 0x0E.
        /// </summary>
        public const byte QXT_BAT_WARNING = 0x00;
        public const byte QXT_BAT_ALERT = 0x01;

        public const byte QXT_BATT_CHECKED = 0x0E;
        #endregion

        #region INTRUSION_FIELDS
        public const byte QXT_INTRUSION_OPEN = 0x02;
        public const byte QXT_INTRUSION_CLOSED = 0x03;
        public const byte QXT_EVENT_LOG_FULL = 0x04;
        public const byte QXT_ALARM_ACTIVE = 0x05;
        public const byte QXT_EVENT_LOG = 0x06;
        #endregion

        #region EVENT_LOG_FIELDS
        public const byte QXT_WD_EXPIRE = 0x07;
        #endregion

        #region WATCHDOG_MODES
        /// <summary>
        /// Values overlap those of other regions, such as 0x00 here and among the battery codes, so
        /// a bare byte does not show which group it came from.
        /// </summary>
        public const byte QXT_RUNTIME_WATCHDOG = 0x00;
        public const byte QXT_STARTUP_WATCHDOG = 0xAA;
        #endregion

        #region WATCHDOG_TIME_UNITS
        public const byte QXT_WATCHDOG_SECONDS = 0x00;
        public const byte QXT_WATCHDOG_MINUTES = 0x01;
        public const byte QXT_WATCHDOG_HOURS = 0x02;
        #endregion

        #region INTRUSION_DEFINITIONS
        /// <summary>
        /// Same numbers, 0 to 5, as INTRUSION_SETUP_MODE, so the byte and enum forms carry the same
        /// codes.
        /// </summary>
        public const byte INTRUSION_NOT_CONNECTED = 0x00;
        public const byte INTRUSION_NORMALLY_OPEN = 0x01;
        public const byte INTRUSION_NORMALLY_CLOSED = 0x02;
        public const byte INTRUSION_OPTO = 0x03;
        public const byte INTRUSION_POWER_ON_NO = 0x04;
        public const byte INTRUSION_POWER_ON_NC = 0x05;
        #endregion

        #region EVENT_LP_DEFINITION
        public const byte MAX_NUM_EVENT_LP = 64;
        #endregion

        #region CLOCK_DEVICES
        /// <summary>
        /// Single-bit values 1, 2 and 4, equal to the ClockType members that the RTC wrappers check
        /// device bytes against.
        /// </summary>
        public const byte QXT_REALTIME_CLOCK = 0x01;
        public const byte QXT_SYSTEM_CLOCK = 0x02;
        public const byte QXT_ALARM_CLOCK = 0x04;
        #endregion

        #region BATTERY_CHECK
        public const byte BATTERY_CHECK_WARNING = 0x01;
        public const byte BATTERY_CHECK_ALARM = 0x02;
        public const byte BATTERY_CHECK_GOOD = 0x03;
        #endregion

        #region READ_BATTERIES
        /// <summary>
        /// Values for the force_reading argument of qxt_std_readbatteries.
        /// </summary>
        public const byte QXT_FORCE_BATTERY_READING = 0x01;
        public const byte QXT_REUSE_BATTERY_VALUES = 0x00;

        public const byte QXT_BATTERY0 = 0x00;
        public const byte QXT_BATTERY1 = 0x01;
        public const byte QXT_BATTERY2 = 0x02;
        #endregion

        #region HASH_TARGET
        /// <summary>
        /// These four codes supply HashMode's members; BRADATEC_HASH_DO_NOTHING has no HashMode
        /// counterpart, so qxt_hash cannot pass it.
        /// </summary>
        public const byte BRADATEC_HASH_SHA_1 = 0x01;
        public const byte BRADATEC_HASH_HMAC_SHA = 0x2;
        public const byte BRADATEC_HASH_CRC16 = 0x03;
        public const byte BRADATEC_HASH_CRC32 = 0x04;
        public const byte BRADATEC_HASH_DO_NOTHING = 0xFF;
        public const byte BRADATEC_RELOAD = 0x01;
        public const byte BRADATEC_USE_PREVIOUS = 0x00;
        #endregion
        #region SINGLE_PKEY_STATUS
        /// <summary>
        /// Four distinct status bytes, none of them 0x00, so a zeroed keystatus matches none of
        /// them.
        /// </summary>
        public const byte QXT_PKEY_OK = 0xAA;
        public const byte QXT_PKEY_MANUALREVOKE = 0x55;
        public const byte QXT_PKEY_TAMPERREVOKE = 0xA5;
        public const byte QXT_PKEY_CRCERROR = 0x5A;
        #endregion

        /// <summary>
        /// The byte result is the native status; the firmware number arrives through the out
        /// parameter.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_getfirmware(out uint firmware);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_wd_enable(byte time, byte units, byte watchdog, byte action);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_wd_disable(byte device);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_wd_reset(byte watchdog, byte Blocking);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        [Obsolete("Use qxtLpDefineIntrusions() instead")]
        public static extern byte qxt_int_defineintrusions(sIntrusionSetup intrusion);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        [Obsolete("Use qxtLpReadIntrusions() instead")]
        public static extern byte qxt_int_readintrusion(out byte intrusion, byte bitmask);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_int_readevents();

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_getbatlimits(ref sBatSetup bat);

        /// <summary>
        /// The delegate is marshaled as a cdecl function pointer; if native code calls it after
        /// this returns, the caller must keep a reference to the delegate, because unmanaged code
        /// does not keep it alive.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_battery_check(byte frequency, BatteryDelegate BatteryCallback);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_setbatlimits(ref sBatSetup bat);

        /// <summary>
        /// Each level comes back through its own out parameter, and force_reading takes
        /// QXT_FORCE_BATTERY_READING or QXT_REUSE_BATTERY_VALUES.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_readbatteries(out uint battery_0_lvl, out uint battery_1_lvl, out uint battery_2_lvl, byte force_reading);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_readbat(byte battery, out ushort batteryLevel);

        /// <summary>
        /// The native side fills the caller's sEventRTC in place.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_int_getevent(ref sEventRTC inevent);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        [Obsolete("Use qxtLpGetEventCounters() instead")]
        public static extern byte qxt_int_GetEvCounters(ref sEventCounters EvCnt);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_int_fault_insertion(uint IntrusionDoorsChanged, uint IntrusionDoorsStatus, uint Battery_0, uint Battery_1, uint Battery_2);

        /// <summary>
        /// numbytes is a byte, so one call can describe at most 255 bytes of Data.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_set(byte[] Data, byte numbytes, byte keynumber);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_unset(byte keynumber);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_status(byte keynumber, ref byte keystatus);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_protect(byte TamperBitMap);

        /// <summary>
        /// Data goes as a pointer to the pinned array with no length, so the caller sizes it
        /// beforehand; native writes land in the array because byte arrays are blittable.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_get(byte[] Data, out byte keystatus, byte keynumber);

        /// <summary>
        /// This qxtLp group returns a uint status, where the older qxt_ entries return a byte.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern uint qxtLpReadIntrusionRecord(out uint result);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern uint qxtLpClearIntrusionRecord();

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern uint qxtLpReadIntrusionStatus(out uint result);

        /// <summary>
        /// The struct is passed by value, so nothing the native side changes in it comes back.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern uint qxtLpDefineIntrusions(INTRUSION_DEFINITIONS intrusionSetup);

        /// <summary>
        /// The marshaler builds the result, both 16-entry arrays included, so the caller allocates
        /// nothing.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern uint qxtLpGetEventCounters(out LP_EVENT_COUNTERS counters);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        public static extern uint qxtLpReadResetRecord(out uint result);

        #region DllImports in extern method
        /// <summary>
        /// Reads the NUL-terminated name at the returned pointer (null for a null pointer); the
        /// pointer is not freed here.
        /// </summary>
        [Obsolete("Do not use this event. Refer to event table in documentation instead")]
        public static string qxt_LP_Event(byte Event_Number)
        {
            return Marshal.PtrToStringAnsi(native_qxt_LP_Event(Event_Number));
        }

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, EntryPoint = "qxt_LP_Event")]
        internal static extern IntPtr native_qxt_LP_Event(byte Event_Number);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, EntryPoint = "qxt_std_getmanufacturer")]
        internal static extern byte native_qxt_std_getmanufacturer(byte[] manufacturer);

        public static byte qxt_std_getmanufacturer(out string manufacturer)
        {
            // A new zero-filled buffer for each call, which the native side writes into through
            // the pinned array.
            byte[] manufBuffer = new byte[STRING_SIZE];
            byte val = native_qxt_std_getmanufacturer(manufBuffer);
            // GetString decodes all 30 bytes; the '\0' characters of unused positions are trimmed.
            manufacturer = System.Text.Encoding.ASCII.GetString(manufBuffer).TrimEnd('\0');
            return val;
        }

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, EntryPoint = "qxt_std_getmodel")]
        internal static extern byte native_qxt_std_getmodel(byte[] model);

        public static byte qxt_std_getmodel(out string model)
        {
            // Same pattern and 30-byte limit as qxt_std_getmanufacturer.
            byte[] modelBuffer = new byte[STRING_SIZE];
            byte val = native_qxt_std_getmodel(modelBuffer);
            model = System.Text.Encoding.ASCII.GetString(modelBuffer).TrimEnd('\0');
            return val;
        }

        /// <summary>
        /// The bool is marshaled as a four-byte Win32 BOOL by default; seed and digest are raw
        /// pointers, so the native side gets no lengths and relies on the blocks the wrapper
        /// allocates.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, EntryPoint = "qxt_hash")]
        internal static extern uint qxt_hash_internal(HashTarget device,
                                                      HashMode mode,
                                                      uint startAddress,
                                                      uint stopAddress,
                                                      IntPtr seed,
                                                      IntPtr digest,
                                                      bool forceReload);

        /// <summary>
        /// Both arrays travel in both directions: their contents are copied to unmanaged memory,
        /// and whatever the native call leaves there is copied back, so the caller sizes them
        /// beforehand. A null array goes as a null pointer and is skipped afterwards. Example: a
        /// 20-byte digest array gets a 20-byte block, which is filled, passed, read back into the
        /// array and freed.
        /// </summary>
        public static uint qxt_hash(HashTarget device,
                                    HashMode mode,
                                    uint startAddress,
                                    uint stopAddress,
                                    byte[] seed,
                                    byte[] digest,
                                    bool forceReload)
        {
            IntPtr seedPtr = IntPtr.Zero;
            IntPtr digestPtr = IntPtr.Zero;
            if (seed != null)
            {
                seedPtr = Marshal.AllocHGlobal(seed.Length);
                Marshal.Copy(seed, 0, seedPtr, seed.Length);
            }
            if (digest != null)
            {
                digestPtr = Marshal.AllocHGlobal(digest.Length);
                Marshal.Copy(digest, 0, digestPtr, digest.Length);
            }
            uint value = qxt_hash_internal(device, mode, startAddress, stopAddress, seedPtr, digestPtr, forceReload);
            // Copying back happens before freeing, and both arrays are updated whatever status the
            // native call returned.
            if (seedPtr != IntPtr.Zero)
            {
                Marshal.Copy(seedPtr, seed, 0, seed.Length);
                Marshal.FreeHGlobal(seedPtr);
            }
            if (digestPtr != IntPtr.Zero)
            {
                Marshal.Copy(digestPtr, digest, 0, digest.Length);
                Marshal.FreeHGlobal(digestPtr);
            }
            return value;
        }
        #endregion

        #region RTC
        /// <summary>
        /// Raw internal forms; the public overloads below share these names and are told apart by
        /// the first parameter, ref sEventRTC or DateTime.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        internal static extern byte qxt_rtc_setdate(ref sEventRTC inevent, byte device);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi)]
        internal static extern byte qxt_rtc_getdate(ref sEventRTC inevent, byte device);

        /// <summary>
        /// Only bytes equal to a ClockType member, 1, 2 or 4, get through; 0 or 3 throws
        /// ArgumentException before any native call.
        /// </summary>
        public static bool qxt_rtc_setdate(DateTime dateTime, byte device)
        {
            if (!Enum.IsDefined(typeof(ClockType), device))
                throw new ArgumentException("device must map to a value in ClockType enum", "device");
            return qxt_rtc_setdate(dateTime, (ClockType)device);
        }

        public static bool qxt_rtc_setdate(DateTime dateTime, ClockType device)
        {
            // Earlier years are rejected because the record stores the year as an offset from 2000
            // in a single byte.
            if (dateTime.Year < 2000)
                throw new ArgumentException("Unable to set a date prior to Jan 01, 2000 00:00:00", "dateTime");

            sEventRTC inevent = new sEventRTC();
            // Example: year 2024 is stored as 24. In the default unchecked context the byte cast
            // keeps only the low eight bits, so 2300 would be stored as 44.
            inevent.year = (byte)(dateTime.Year - 2000);
            inevent.month = (byte)dateTime.Month;
            inevent.day = (byte)dateTime.Day;
            inevent.hour = (byte)dateTime.Hour;
            inevent.min = (byte)dateTime.Minute;
            inevent.sec = (byte)dateTime.Second;

            // eventcode stays 0 in the fresh struct, and only a native status of 0 is reported as
            // true.
            return LoggingProcessor.qxt_rtc_setdate(ref inevent, (byte)device) == 0;
        }

        public static bool qxt_rtc_getdate(out DateTime dateTime, byte device)
        {
            // Same device check as the setter: only 1, 2 or 4 pass.
            if (!Enum.IsDefined(typeof(ClockType), device))
                throw new ArgumentException("device must map to a value in ClockType enum", "device");
            return qxt_rtc_getdate(out dateTime, (ClockType)device);
        }

        /// <summary>
        /// The bool reflects only the native status, so it can be true while dateTime is
        /// DateTime.MinValue. Example: a year byte of 24 gives year 2024.
        /// </summary>
        public static bool qxt_rtc_getdate(out DateTime dateTime, ClockType device)
        {
            byte result;
            sEventRTC inevent = new sEventRTC();
            result = LoggingProcessor.qxt_rtc_getdate(ref inevent, (byte)device);

            // The record is converted even if the native call failed; a record left at zero has
            // month 0 and day 0, falls into the catch and yields MinValue.
            try
            {
                dateTime = new DateTime(inevent.year + 2000, inevent.month, inevent.day, inevent.hour, inevent.min, inevent.sec);
            }
            catch (ArgumentOutOfRangeException)
            {
                dateTime = DateTime.MinValue;
            }

            return (result == 0);
        }
        #endregion
    }
}
