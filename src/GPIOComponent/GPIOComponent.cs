/*
 * Exposes the native libqxt.dll digital I/O, interrupt, lamp, debounce and inventory calls to .NET
 * as static P/Invoke declarations on GPIO, plus managed types for the inventory data. Most GPIO
 * members pass straight through to native code. Only the two inventory wrappers do work in managed
 * code: they fill a native-layout struct and then copy it into hw_inventory or CoreInventory
 * through their LoadFrom methods. CoreInventory keeps its 32-bit version words as VersionInfo
 * objects, which unpack four byte fields from one packed value and order versions by that value.
 * GPIO has no fields besides constants, and the wrappers return the native result code unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.GPIOComponent
{
    public class VersionInfo :IComparable
    {
        /// <summary>
        /// The packed version word. Each property below shifts one byte of it down to the bottom
        /// and masks it with 0xFF.
        /// </summary>
        internal UInt32 _version;

        public byte Major
        {
            get
            {
                return (byte)((_version>>24) & 0xFF);
            }
        }

        public byte Minor
        {
            get
            {
                return (byte)((_version >> 16) & 0xFF);
            }
        }

        public byte Build
        {
            get
            {
                return (byte)((_version >> 8) & 0xFF);
            }
        }

        public byte Revision
        {
            get
            {
                return (byte)((_version >> 0) & 0xFF);
            }
        }

        /// <summary>
        /// Internal, so callers outside this assembly get instances only from code such as
        /// CoreInventory.LoadFrom.
        /// </summary>
        internal VersionInfo(UInt32 version)
        {
            _version = version;
        }

        public override bool Equals(object obj)
        {
            // A boxed number is taken as a raw packed word, so an instance can be tested against a
            // value such as 0x01020304u without building a VersionInfo.
            if ((obj is int) || (obj is uint))
            {
                UInt32 v = (UInt32)obj;
                return (_version == v);
            }
            
            // Null and any other type compare as unequal rather than raising an error.
            if (!(obj is VersionInfo))
            {
                return false;
            }
            
            VersionInfo version = obj as VersionInfo;
            // Dispatches to the typed overload, which compares the packed words.
            return (Equals(version));
        }

        public bool Equals(VersionInfo other)
        {
            return _version == other._version;
        }

        /// <summary>
        /// Hashes the packed word, the same value Equals compares, so equal versions hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _version.GetHashCode();
        }

        public override string ToString()
        {
            // For the packed word 0x01020304 the four properties give 1, 2, 3 and 4, so this
            // returns 1.2.3.4.
            return (String.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision));
        }

        public int CompareTo(object obj)
        {
            // Equality is settled first, so the <= tests below only ever see a strictly greater
            // other value and return -1 for it.
            if (this.Equals(obj))
            {
                return 0;
            }
            
            // A boxed number is ordered against the packed word, as in Equals.
            if ((obj is uint) || (obj is int))
            {
                UInt32 v = (UInt32)obj;
                
                if (_version <= v)
                {
                    return -1;
                }
                
                return 1;
            }
            
            if (obj is VersionInfo)
            {
                VersionInfo version = (VersionInfo)obj;

                if (_version <= version._version)
                {
                    return -1;
                }
                
                return 1;
            }
            
            // Reached for null and for any type other than a number or VersionInfo, because Equals
            // has already returned false for them.
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Managed copy of the native hardware inventory, holding the identification and version values
    /// as plain strings rather than VersionInfo.
    /// </summary>
    public class hw_inventory
    {    
        public string target_id;                
        public string driver_product;           
        public string driver_version;           
        public string library_product;          
        public string library_version;  
        public string log_fw_version;
            
        /// <summary>
        /// Every field starts empty, so an object that was never loaded yields empty strings, not
        /// null.
        /// </summary>
        public hw_inventory()
        {
            target_id = string.Empty;
            driver_product = string.Empty;
            driver_version = string.Empty;
            library_product = string.Empty;
            library_version = string.Empty;
            log_fw_version = string.Empty;
        }

        /// <summary>
        /// Each character array in the native-layout struct becomes a new managed string.
        /// </summary>
        internal void LoadFrom(hw_inventory_marshal legacyStruct)
        {
            target_id = new String(legacyStruct.target_id);
            driver_product = new String(legacyStruct.driver_product);
            driver_version = new String(legacyStruct.driver_version);       
            library_product = new String(legacyStruct.library_product);          
            library_version = new String(legacyStruct.library_version);
            log_fw_version = new String(legacyStruct.log_fw_version);
        }
    }

    /// <summary>
    /// Managed copy of the core inventory, with the numeric version words wrapped in VersionInfo.
    /// </summary>
    public class CoreInventory
    {
        public byte BackplaneInfo;
        public byte Capabilities;
        public byte PlatformId;
        public byte PlatformSpecial;
        public string DriverProductName;
        public string LibraryProductName;
        public VersionInfo DriverVersion;
        public VersionInfo FpgaVersion;
        public VersionInfo LibraryVersion;
        public VersionInfo LoggingProcessorVersion;

        /// <summary>
        /// The version fields stay null until LoadFrom runs, so code that reads them before a load
        /// must handle null.
        /// </summary>
        public CoreInventory()
        {
            BackplaneInfo = 0;
            Capabilities = 0;
            PlatformId = 0;
            PlatformSpecial = 0;
            DriverProductName = string.Empty;
            LibraryProductName = string.Empty;
            DriverVersion = null;
            FpgaVersion = null;
            LibraryVersion = null;
            LoggingProcessorVersion = null;
        }

        /// <summary>
        /// Copies the byte fields as they are, turns the character arrays into strings and wraps
        /// each 32-bit version word. An fpgaVersion of 0x01020304, for example, reads back through
        /// FpgaVersion as 1.2.3.4.
        /// </summary>
        internal void LoadFrom(QXT_CORE_INVENTORY legacyStruct)
        {
            BackplaneInfo = legacyStruct.backplaneInfo;
            Capabilities = legacyStruct.capabilities;
            DriverProductName = new String(legacyStruct.driverProductName);
            DriverVersion = new VersionInfo(legacyStruct.driverVersion);
            FpgaVersion = new VersionInfo(legacyStruct.fpgaVersion);
            LibraryVersion = new VersionInfo(legacyStruct.libraryVersion);
            LibraryProductName = new String(legacyStruct.libraryProductName);
            PlatformId = legacyStruct.platformId;
            PlatformSpecial = legacyStruct.platformSpecial;
            LoggingProcessorVersion = new VersionInfo(legacyStruct.loggingProcessorVersion);
        }
    }

    /// <summary>
    /// Static entry points into libqxt.dll. Each extern binds by name to the native export unless
    /// EntryPoint renames it.
    /// </summary>
    public class GPIO
    {
        /// <summary>
        /// The runtime resolves this library on the first call to any extern below, so a library
        /// that cannot be loaded surfaces as DllNotFoundException at that call.
        /// </summary>
        const string DLL_NAME = "libqxt.dll";

        /// <summary>
        /// Access widths in bytes: 1, 2 and 4.
        /// </summary>
        public const byte QXT_BYTE = 0x01;
        public const byte QXT_WORD = 0x02;
        public const byte QXT_DOUBLE_WORD = 0x04;
        /// <summary>
        /// Port numbers 0 to 7. Input and output ports reuse the same values, so the call a number
        /// is passed to decides its direction.
        /// </summary>
        public const byte QXT_OUTPUT_PORT0 = 0x00;
        public const byte QXT_OUTPUT_PORT1 = 0x01;
        public const byte QXT_OUTPUT_PORT2 = 0x02;
        public const byte QXT_OUTPUT_PORT3 = 0x03;
        public const byte QXT_OUTPUT_PORT4 = 0x04;
        public const byte QXT_OUTPUT_PORT5 = 0x05;
        public const byte QXT_OUTPUT_PORT6 = 0x06;
        public const byte QXT_OUTPUT_PORT7 = 0x07;
        public const byte QXT_INPUT_PORT0 = 0x00;
        public const byte QXT_INPUT_PORT1 = 0x01;
        public const byte QXT_INPUT_PORT2 = 0x02;
        public const byte QXT_INPUT_PORT3 = 0x03;
        public const byte QXT_INPUT_PORT4 = 0x04;
        public const byte QXT_INPUT_PORT5 = 0x05;
        public const byte QXT_INPUT_PORT6 = 0x06;
        public const byte QXT_INPUT_PORT7 = 0x07;
        public const byte QXT_RESET_MS = 0x01;
        public const byte QXT_RESET_MINUTES = 0x02;
        public const byte QXT_RESET_SECONDS = 0x03;
        public const byte QXT_RESET_HOURS = 0x04;
        /// <summary>
        /// QXT_DIO_INPUT and QXT_TIME_INT share 0x08, so only the call they are passed to tells
        /// them apart.
        /// </summary>
        public const byte QXT_DIO_INPUT = 0x08;
        public const byte QXT_TIME_INT = 0x08;
        public const byte QXT_SAS = 0x09;
        public const byte QXT_RISING = 0x0A;
        public const byte QXT_FALLING = 0x0B;
        public const byte QXT_DUALEDGE = 0x0C;
        public const byte QXT_PULSECASE = 0x0D;
        public const byte MAX_PATTERN_DIGIT = 0x40;
        public const byte DEFAULT_DIGIT = 0x20;
        public const byte MAX_DOUT = 0x40;
        /// <summary>
        /// All 32 bits set versus no bits set.
        /// </summary>
        public const UInt32 LAMPTURN_ON = 0xFFFFFFFF;
        public const UInt32 LAMPTURN_OFF = 0x00000000;
        /// <summary>
        /// Each flag from here down is a single distinct bit (0x80, 0x10, 0x08, 0x04, 0x02, 0x01),
        /// so a status byte can be tested against each one with a bitwise AND.
        /// </summary>
        public const byte GL_INT = 0x80;
        public const byte BYTE_READY = 0x10;
        public const byte DIO_INTERRUPT = 0x08;
        public const byte TIME_INTERRUPT = 0x04;
        public const byte LOG_INTERRUPT = 0x02;
        public const byte AES_INTERRUPT = 0x01;
        /*	I/O Functions	*/
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_debounce_setup(
            byte byteoffset,
            byte bitmask);
        /// <summary>
        /// The caller allocates serial_number. No length is passed, so the array must be at least
        /// as large as whatever the native side writes.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_readSN(
            byte[] serial_number);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_debounce_setResolution(
            byte resolution);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_dio_readbyte(
            UInt32 offset); 
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern Int16 qxt_dio_readword(
            UInt32 offset); 
        /// <summary>
        /// CharSet affects only string marshalling, and none of these calls pass strings, so
        /// leaving it out here changes nothing.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern UInt32 qxt_dio_readdword(
            UInt32 offset); 
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_dio_readbyte_fb(
            UInt32 offset);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_dio_readword_fb(
            UInt32 offset);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_dio_readdword_fb(
            UInt32 offset);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_dio_writebyte(
            UInt32 offset,
            byte value);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_dio_writeword(
            UInt32 offset,
            UInt32 value);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_dio_writedword(
            UInt32 offset,
            UInt32 value);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_read_free(
            byte fpga_register);
        /// <summary>
        /// The marshaller hands native code a function pointer that stays valid only while the
        /// delegate object is alive. The caller must keep a reference to interruptHandler for as
        /// long as interrupts may fire, or garbage collection can free it.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_std_interrupts(
            byte mode,
            UInt32 value,
            UInt32 parameter,
            UInt32 extendedparameter,
            [MarshalAs(UnmanagedType.FunctionPtr)] 
                InterruptHandlerDelegate interruptHandler);
        /// <summary>
        /// Passed by ref so the native call can write the interrupt details back into the caller's
        /// variable.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_io_waitinterrupt(ref intHandler intHand);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_dio_clearbit(
            UInt32 offset,
            UInt32 bitmask);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_dio_setbit(
            UInt32 offset,
            UInt32 bitmask);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_lamp_flashing(
            UInt32 Port,
            UInt32 Action,
            UInt32 Pattern,
            UInt32 ePattern);
        /// <summary>
        /// Callback_function has no FunctionPtr attribute, but a delegate parameter is marshalled
        /// as a function pointer by default, so the same lifetime rule as qxt_std_interrupts
        /// applies.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_width_detection(
            UInt32 Signal,
            UInt32 Level,
            UInt32 Min_value,
            UInt32 Max_value,
            UInt32 Action,
            DioDelegate Callback_function);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_douts_supervision(
            UInt32 action,
            UInt32 low_bitmask,
            UInt32 high_bitmask,
            DioDelegate callbackfunction);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern void qxt_device_init();

        // Interrupt functions
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_din_interrupts(
            UInt32 value_low,
            UInt32 value_high,
            byte trigger,
            [MarshalAs(UnmanagedType.FunctionPtr)]
            InterruptHandlerDelegate interruptHandler);

        /// <summary>
        /// The delegate lifetime rule from qxt_std_interrupts applies to interruptHandler here too.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_settime_interrupt(UInt32 command,
            [MarshalAs(UnmanagedType.FunctionPtr)] InterruptHandlerDelegate interruptHandler);

        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 GET_THE_TIME_FROM_REGISTER();

        /* FPGA and PLD Registers */
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_get_fpga_version();
        /// <summary>
        /// The caller supplies four variables, passed by ref so the native call can overwrite them.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern int qxt_get_system_info(
            ref UInt32 FPGA_Version, 
            ref UInt32 PlatformId, 
            ref UInt32 Capabilitiesflags, 
            ref UInt32 LPFirmwareVersion);
        /// <summary>
        /// in_buffer must hold at least size bytes; offset and size are passed through without
        /// checks.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern UInt32 qxt_get_bios(byte[] in_buffer, uint offset, uint size);
        /// <summary>
        /// Bound to the native qxt_hw_inventory export under another name, which leaves that name
        /// free for the managed wrapper below.
        /// </summary>
        [DllImport (DLL_NAME, EntryPoint = "qxt_hw_inventory", CharSet = CharSet.Ansi)]
        internal static extern UInt32 qxt_internal_hw_inventory(
            ref hw_inventory_marshal Inventory);    
        /// <summary>
        /// Bound to the native qxtCoreGetFullInventory export, which leaves that name free for the
        /// managed wrapper below.
        /// </summary>
        [DllImport (DLL_NAME, EntryPoint = "qxtCoreGetFullInventory", CharSet = CharSet.Ansi)]
        internal static extern UInt32 qxt_internal_core_inventory(
            ref QXT_CORE_INVENTORY inventory);

        /// <summary>
        /// Fills a fresh native-layout struct, copies it into Inventory through LoadFrom and
        /// returns the native code. Inventory is loaded whatever rc is, so the caller decides from
        /// rc whether the fields are meaningful.
        /// </summary>
        public static UInt32 qxt_hw_inventory(hw_inventory Inventory)
        {
            hw_inventory_marshal tmp = new hw_inventory_marshal(); 
            UInt32 rc = qxt_internal_hw_inventory(ref tmp);
            Inventory.LoadFrom(tmp);

            return rc;
        }    
        /// <summary>
        /// Follows the same pattern as qxt_hw_inventory, but the version words come out as
        /// VersionInfo objects.
        /// </summary>
        public static UInt32 QxtCoreGetFullInventory(CoreInventory inventory)
        {
            QXT_CORE_INVENTORY tmp = new QXT_CORE_INVENTORY(); 
            UInt32 rc = qxt_internal_core_inventory(ref tmp);
            inventory.LoadFrom(tmp);
            return rc;
        }
    }

}
