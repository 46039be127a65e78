using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Bradatec.LibQxt.LPComponent
{
    public class LoggingProcessor
    {
        private const int STRING_SIZE = 30; // Defined in the cs newAPI library definition

        #region Annotations

        #region Constants declaration

        /** Logging Processor Constant Declaration **/
        public const byte QXT_BAT_WARNING = (byte)0x00;	/* Used in qxt_open_qxt calls */
        public const byte QXT_BAT_ALERT = (byte)0x01;	/* Used in qxt_open_qxt calls */
        public const byte QXT_INTRUSION_OPEN = (byte)0x02;	/* Used in qxt_open_qxt calls */
        public const byte QXT_INTRUSION_CLOSED = (byte)0x03; /* Used in qxt_open_qxt calls */
        public const byte QXT_EVENT_LOG_FULL = (byte)0x04;	/* Used in qxt_open_qxt calls */
        public const byte QXT_ALARM_ACTIVE = (byte)0x05;	/* Used in qxt_open_qxt calls */
        public const byte QXT_EVENT_LOG = (byte)0x06;		/* Used in qxt_open_qxt calls */
        public const byte QXT_WD_EXPIRE = (byte)0x07;		/* Used in qxt_open_qxt calls */
        public const byte QXT_BATT_CHECKED = (byte)0x0E;	/* Used in qxt_open_qxt calls */

        public const byte QXT_RUNTIME_WATCHDOG = (byte)0x00; /* Used in qxt_wd_enable calls */
        public const byte QXT_STARTUP_WATCHDOG = (byte)0xAA; /* Used in qxt_wd_enable calls */

        public const byte QXT_WATCHDOG_SECONDS = (byte)0x00;	/* Used in qxt_wd_enable calls */
        public const byte QXT_WATCHDOG_MINUTES = (byte)0x01;	/* Used in qxt_wd_enable calls */
        public const byte QXT_WATCHDOG_HOURS = (byte)0x02;	/* Used in qxt_wd_enable calls */

        public const byte INTRUSION_NOT_CONNECTED = (byte)0x00;	/* Used in qxt_intdefine... functions */
        public const byte INTRUSION_NORMALLY_OPEN = (byte)0x01;	/* Used in qxt_intdefine... functions */
        public const byte INTRUSION_NORMALLY_CLOSED = (byte)0x02;	/* Used in qxt_intdefine... functions */
        public const byte INTRUSION_OPTO = (byte)0x03;	/* Used in qxt_intdefine... functions */
        public const byte INTRUSION_POWER_ON_NO = (byte)0x04;	/* Used in qxt_intdefine... functions */
        public const byte INTRUSION_POWER_ON_NC = (byte)0x05;	/* Used in qxt_intdefine... functions */
        public const byte MAX_NUM_EVENT_LP = (byte)0x40; /* Used in qxt_int_defineintrusions */

        public const byte QXT_REALTIME_CLOCK = 1; /* Used in qxt_rtc_setdate */
        public const byte QXT_SYSTEM_CLOCK = 2; /* Used in qxt_rtc_setdate */
        public const byte QXT_ALARM_CLOCK = 4; /* Used in qxt_rtc_setdate */

        public const byte BATTERY_CHECK_WARNING = 0x01;
        public const byte BATTERY_CHECK_ALARM = 0x02;
        public const byte BATTERY_CHECK_GOOD = 0x03;

        public const byte QXT_FORCE_BATTERY_READING = 1;
        public const byte QXT_REUSE_BATTERY_VALUES = 0;

        public const byte QXT_BATTERY0 = 0x00;
        public const byte QXT_BATTERY1 = 0x01;
        public const byte QXT_BATTERY2 = 0x02;

        public const byte BRADATEC_HASH_SHA_1 = 0x01;  /* Hash Mode to Use */
        public const byte BRADATEC_HASH_HMAC_SHA = 0x02;  /* Hash Mode to Use */
        public const byte BRADATEC_HASH_CRC16 = 0x03;  /* Hash Mode to Use */
        public const byte BRADATEC_HASH_CRC32 = 0x04;  /* Hash Mode to Use */
        public const byte BRADATEC_HASH_DO_NOTHING = 0xFF;  /* Hash Mode to Use */

        public const byte BRADATEC_RELOAD = 0x01;  /* OPTION Reload the Key Memory */
        public const byte BRADATEC_USE_PREVIOUS = 0x00;  /* OPTION Does not reload the Key memory */

        public const byte QXT_PKEY_OK = 0xAA; // Encryption Key Valid
        public const byte QXT_PKEY_MANUALREVOKE = 0x55; // Enc Key Invalid: Manual Revoke
        public const byte QXT_PKEY_TAMPERREVOKE = 0xA5; // Ecn Key Invalid: Tamper Revoke
        public const byte QXT_PKEY_CRCERROR = 0x5A; // Enc Key Invalid: CRC Error

        #endregion

        #region Dll imports
        /** Logging Processor Method Definition **/
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_getfirmware(out uint firmware);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_wd_enable(byte time, byte units, byte watchdog, byte action);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_wd_disable(byte device);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_wd_reset(byte watchdog, byte Blocking);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_int_defineintrusions(sIntrusionSetup intrusion);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_int_readintrusion(out byte intrusion, byte bitmask);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_int_readevents();
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_getbatlimits(ref sBatSetup bat);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_battery_check(byte frequency, BatteryDelegate BatteryCallback);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_setbatlimits(ref sBatSetup bat);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_readbatteries(out uint battery_0_lvl, out uint battery_1_lvl, out uint battery_2_lvl, byte force_reading);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_std_readbat(byte battery, out ushort batteryLevel);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_int_getevent(ref sEventRTC inevent);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_int_GetEvCounters(ref sEventCounters EvCnt);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_int_fault_insertion(uint IntrusionDoorsChanged, uint IntrusionDoorsStatus, uint Battery_0, uint Battery_1, uint Battery_2);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxt_hash(HashTarget device, HashMode mode, uint startAddress, uint stopAddress, byte[] seed, byte[] digest, bool forceReload);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_set(byte[] Data, byte numbytes, byte keynumber);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_unset(byte keynumber);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_status(byte keynumber, ref byte keystatus);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_protect(byte TamperBitMap);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern byte qxt_key_get(byte[] Data, out byte keystatus, byte keynumber);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtLpReadIntrusionRecord(out uint result);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtLpClearIntrusionRecord();
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtLpReadIntrusionStatus(out uint result);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtLpDefineIntrusions(INTRUSION_DEFINITIONS intrusionSetup);
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtLpGetEventCounters(out LP_EVENT_COUNTERS counters);

        /// <summary>
        /// Determines whether an intrusion or watchdog reset event has occurred
        /// </summary>
        /// <param name="result">Unsigned 32 bit integer with a value of 1 if an event has occurred,
        /// else 0.</param>
        /// <returns>0 if successful, else non zero</returns>
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtLpReadResetRecord(out uint result);

        /// <summary>
        /// IntPtr native qxt_LP_Event(byte Event_Number);
        /// </summary>
        /// <param name="Event_Number"></param>
        /// <returns>string - A string describing the event that occurred</returns>
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi, EntryPoint = "qxt_LP_Event")]
        internal static extern IntPtr native_qxt_LP_Event(byte Event_Number);
        
        /// <summary>
        /// byte native_qxt_std_getmanufacturer(byte[] manufacturer);
        /// </summary>
        /// <param name="manufacturer"></param>
        /// <returns>Unsigned 8 bit integer holding the library error status code as #defined in
        /// bradatec_api.h, including QXT_OK on success.</returns>
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi, EntryPoint = "qxt_std_getmanufacturer")]
        internal static extern byte native_qxt_std_getmanufacturer(byte[] manufacturer);

        /// <summary>
        /// byte native_qxt_std_getmodel(byte[] model);
        /// </summary>
        /// <param name="model"></param>
        /// <returns>Unsigned 8 bit integer holding the library error status code as #defined in
        /// bradatec_api.h, including QXT_OK on success.</returns>
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi, EntryPoint = "qxt_std_getmodel")]
        internal static extern byte native_qxt_std_getmodel(byte[] model);

        /// <summary>
        /// byte qxt_rtc_setdate(ref sEventRTC inevent, byte device);
        /// </summary>
        /// <param name="inevent"></param>
        /// <param name="device"></param>
        /// <returns>Unsigned 8 bit integer holding the library error status code as #defined in
        /// bradatec_api.h, including QXT_OK on success.</returns>
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        internal static extern byte qxt_rtc_setdate(ref sEventRTC inevent, byte device);

        /// <summary>
        /// byte qxt_rtc_getdate(ref sEventRTC inevent, byte device);
        /// </summary>
        /// <param name="inevent"></param>
        /// <param name="device"></param>
        /// <returns>Unsigned 8 bit integer holding the library error status code as #defined in
        /// bradatec_api.h, including QXT_OK on success.</returns>
        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        internal static extern byte qxt_rtc_getdate(ref sEventRTC inevent, byte device);
        #endregion
        #endregion
        
        #region Public API call implementation

        #region Logging Processors

        /// <summary>
        /// Query a string description for a particular qxt event number.
        /// </summary>
        /// <param name="Event_Number">Unsigned 8 bit integer holding an event number from list of ones predefined library</param>
        /// <returns>String containing the event name</returns>
        public static string qxt_LP_Event(byte Event_Number)
        {
            return Marshal.PtrToStringAnsi(native_qxt_LP_Event(Event_Number));
        }

        /// <summary>
        /// Attempts to set a specified date on the logger set by device
        /// </summary>
        /// <param name="dateTime">DateTime structure containing the expected date</param>
        /// <param name="device">Byte mapping to a ClockType. Determines which logger the date will be set on</param>
        /// <returns>True if successful, else false</returns>
        /// <remarks>Calls the overriden method with ClockType cast from the device parameter.</remarks>
        /// <exception cref="ArgumentException">If device does not hold a value in ClockType</exception>
        public static bool qxt_rtc_setdate(DateTime dateTime, byte device)
        {
            if (!Enum.IsDefined(typeof(ClockType), device))
            {
                throw new ArgumentException("device must map to a value in ClockType enum", "device");
            }

            return qxt_rtc_setdate(dateTime, (ClockType)device);
        }

        /// <summary>
        /// Attempts to set a specified date on the logger set by device
        /// </summary>
        /// <param name="dateTime">DateTime structure containing the expected date</param>
        /// <param name="device">Byte mapping to a ClockType. Determines which logger the date will be set on</param>
        /// <returns>True if successful, else false</returns>
        /// <remarks>Clocks may not support setting of all dates, for example Realtime Clock will fail
        /// if year is set below 2000.</remarks>
        /// <exception cref="ArgumentException">If dateTime encodes a date prior to Jan 1st, 2000.</exception>
        public static bool qxt_rtc_setdate(DateTime dateTime, ClockType device)
        {
            if (dateTime.Year < 2000)
            {
                throw new ArgumentException("Unable to set a date prior to Jan 01, 2000 00:00:00", "dateTime");
            }

            sEventRTC eventTime = new sEventRTC();
            eventTime.year = (byte)(dateTime.Year - 2000);
            eventTime.month = (byte)dateTime.Month;
            eventTime.day = (byte)dateTime.Day;
            eventTime.hour = (byte)dateTime.Hour;
            eventTime.min = (byte)dateTime.Minute;
            eventTime.sec = (byte)dateTime.Second;

            return qxt_rtc_setdate(ref eventTime, (byte)device) == 0;
        }

        /// <summary>
        /// Attempts to get a specified date on the logger set by device
        /// </summary>
        /// <param name="dateTime">DateTime structure returned containing the date on success, else it will be invalid.</param>
        /// <param name="device">Byte mapping to a ClockType. Determines which logger the date will be set on</param>
        /// <returns>True if successful, else false</returns>
        /// <remarks>Calls the overriden method with ClockType cast from the device parameter.</remarks>
        /// <exception cref="ArgumentException">If device does not hold a value in ClockType</exception>
        public static bool qxt_rtc_getdate(out DateTime dateTime, byte device)
        {
            if (!Enum.IsDefined(typeof(ClockType), device))
            {
                throw new ArgumentException("device must map to a value in ClockType enum", "device");
            }

            return qxt_rtc_getdate(out dateTime, (ClockType)device);
        }

        /// <summary>
        /// Attempts to get a specified date on the logger set by device
        /// </summary>
        /// <param name="dateTime">DateTime structure returned containing the date on success, else it will be invalid.</param>
        /// <param name="device">ClockType to set the date on</param>
        /// <returns>True if successful, else false</returns>
        public static bool qxt_rtc_getdate(out DateTime dateTime, ClockType device)
        {
            sEventRTC eventStruct = new sEventRTC();
            byte success = qxt_rtc_getdate(ref eventStruct, (byte)device);

            try
            {
                dateTime = new DateTime(eventStruct.year + 2000, eventStruct.month, eventStruct.day, eventStruct.hour, eventStruct.min, eventStruct.sec);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Catch error relating to where date time returned from getdate does not parse
                // Pass back a known bad value, which can be check for
                dateTime = DateTime.MinValue;

                // There is an argument that could be made here about normalising and returning
                // min/max values if the date overflowed, but given the nature of the qxt function
                // set it is more likely to be uninitialised memory, than for example an increasing
                // time.
            }

            return success == 0;
        }

        /// <summary>
        /// Attempts to get the manufacturer from the firmwares API
        /// </summary>
        /// <param name="manufacturer"></param>
        /// <returns>Unsigned 8 bit integer holding the library error status code as #defined in
        /// bradatec_api.h, including QXT_OK on success.</returns>
        public static byte qxt_std_getmanufacturer(out string manufacturer)
        {
            byte[] buffer = new byte[STRING_SIZE];
            byte success = native_qxt_std_getmanufacturer(buffer);

            manufacturer = Encoding.ASCII.GetString(buffer).TrimEnd('\0');
            return success;
        }

        /// <summary>
        /// Attempts to get the model from the firmwares API
        /// </summary>
        /// <param name="model"></param>
        /// <returns>Unsigned 8 bit integer holding the library error status code as #defined in
        /// bradatec_api.h, including QXT_OK on success.</returns>
        public static byte qxt_std_getmodel(out string model)
        {
            byte[] buffer = new byte[STRING_SIZE];
            byte success = native_qxt_std_getmodel(buffer);

            model = Encoding.ASCII.GetString(buffer).TrimEnd('\0');
            return success;
        }
        #endregion

        #endregion
    }
}
