/*
 * Exposes the native libqxt library to managed code through static P/Invoke declarations, plus a
 * few managed helpers that convert what the native side returns. Raw calls hand native status
 * values straight back to the caller. Only qxt_io_hash turns a status with the high bit set into a
 * CoreException. The inventory calls fill a marshalling struct by ref, then copy it into a managed
 * class: each fixed byte field is cut at its first zero byte, and each packed uint version is
 * wrapped in VersionInfo. Delegates handed to native calls become function pointers, so callers
 * must keep them referenced for as long as native code may call them.
 */
namespace Bradatec.LibQxt {
	using System;

	/// <summary>
	/// Carries the raw 32-bit status from the native library. The one-argument constructor formats
	/// it as eight uppercase hex digits, so a code of 0x80000005 gives a message ending in
	/// 80000005.
	/// </summary>
	public class CoreException : ApplicationException {
		private const string DEFAULT_MESSAGE = "Core library failed with an error code of {0:X8}";

		/// <summary>
		/// The setter is internal, so outside this assembly the code is read-only once the
		/// exception is built.
		/// </summary>
		public uint ErrorCode { get; internal set; }

		public CoreException (uint errorCode) : this(errorCode, String.Format (DEFAULT_MESSAGE, errorCode)) {
		}

		public CoreException (uint errorCode, string message) : base(message) {
			ErrorCode = errorCode;
		}
	}
}

namespace Bradatec.LibQxt {
	using System;
	using System.Runtime.InteropServices;

	public class PhysicalMemory {
		const string DLL_NAME = "libqxt.dll";

		/// <summary>
		/// This binding and the next one bind the same native entry point and differ only in the
		/// width of the address and size. Only the form whose widths match the native parameters
		/// marshals correctly. The byte[] is passed as a pointer to its contents and receives the
		/// data.
		/// </summary>
		[DllImport(DLL_NAME, EntryPoint = "qxt_get_bios")]
		public static extern uint qxt_get_bios32(byte[] in_buffer, uint start_address, uint size);

		[DllImport(DLL_NAME, EntryPoint = "qxt_get_bios")]
		public static extern uint qxt_get_bios64(byte[] in_buffer, ulong start_address, ulong size);

		/// <summary>
		/// The values are passed to the native call unchanged as the selector argument.
		/// </summary>
		public enum FpgaSelector {
			FPGA1 = 0x80,
			FPGA2 = 0x20
		}

		/// <summary>
		/// Cdecl tells the marshaller how native code calls this progress callback. The delegate
		/// must stay referenced until the FPGA read returns, or the garbage collector may reclaim
		/// it while native code still holds its pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FpgaAdvancementNotificationHandler (int advancement, byte[] msg);

		/// <summary>
		/// Like the two BIOS bindings, the 32-bit and 64-bit forms share one entry point. data_read
		/// is an out parameter, so it needs no initial value.
		/// </summary>
		[DllImport(DLL_NAME, EntryPoint = "qxt_get_fpga")]
		public static extern uint qxt_get_fpga32(FpgaSelector fpga, byte[] buffer, uint size, out uint data_read, FpgaAdvancementNotificationHandler gauge);

		[DllImport(DLL_NAME, EntryPoint = "qxt_get_fpga")]
		public static extern uint qxt_get_fpga64(FpgaSelector fpga, byte[] buffer, ulong size, out ulong data_read, FpgaAdvancementNotificationHandler gauge);

		/// <summary>
		/// The byte return is the status. The start address and ROM size come back through the out
		/// parameters.
		/// </summary>
		[DllImport(DLL_NAME, EntryPoint = "qxt_get_bios_info")]
		public static extern byte qxt_get_bios_info(out uint start_address, out uint rom_size);

		/// <summary>
		/// Device argument passed to every qxt_io_hash call, so the managed hash helper always
		/// targets this one device.
		/// </summary>
		const int BIOS_SHADOW = 1;

		/// <summary>
		/// These numbers go to the native hash call unchanged. They also decide how many digest
		/// bytes qxt_io_hash returns.
		/// </summary>
		public enum HashMode {
			SHA_1 = 1,

			HMAC_SHA_1 = 2,

			CRC16 = 3,

			CRC32 = 4
		}

		[DllImport(DLL_NAME, EntryPoint = "qxt_io_hash")]
		internal static extern uint qxt_io_hash_internal (int device, int hashMode, uint startAddress, uint stopAddress, byte[] seed, byte[] digest, byte forceReload);

		/// <summary>
		/// The range is passed as start and stop addresses, with stop equal to start plus length.
		/// For example, start 0xF0000 and length 0x10000 give a stop of 0x100000. seed is passed
		/// through as given.
		/// </summary>
		public static byte[] qxt_io_hash (HashMode mode, uint startAddress, uint length, byte[] seed) {
			uint stopAddress = startAddress + length;

			uint ret;
			// The native call always writes into a 20-byte buffer, the SHA-1 digest size, whatever
			// the mode. The result is trimmed afterwards.
			var digest = new byte[20];
			byte[] digestResult = null;

			// The last argument, forceReload, is always 0 here.
			ret = qxt_io_hash_internal (BIOS_SHADOW, (int)mode, startAddress, stopAddress, seed, digest, LPComponent.LoggingProcessor.BRADATEC_USE_PREVIOUS);

			// A set top bit marks failure. A return of 0x80000001 throws, while 0x00000001 is
			// treated as success and hashing goes on.
			if ((ret & 0x80000000) > 0) {
				throw new CoreException (ret);
			}

			// CRC16 keeps 2 bytes and CRC32 keeps 4. SHA_1, HMAC_SHA_1 and any other mode value
			// fall to the default and keep all 20.
			switch (mode) {
			case HashMode.CRC16:
				digestResult = new byte[2];
				break;
			case HashMode.CRC32:
				digestResult = new byte[4];
				break;
			case HashMode.SHA_1:
			default:
				digestResult = new byte[20];
				break;
			}

			// Copies the leading bytes of the native buffer, so a CRC32 result is digest[0] to
			// digest[3].
			Array.Copy (digest, 0, digestResult, 0, digestResult.Length);

			return digestResult;
		}
	}
}

namespace Bradatec.LibQxt.GPIOComponent {
	using System;
	using System.Text;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Wraps a version packed one byte per field into a uint, with Major in the top byte. For
	/// example, 0x01020304 reads as Major 1, Minor 2, Build 3, Revision 4 and prints as 1.2.3.4.
	/// Equality and ordering use the whole packed value, so Major outranks Minor, Minor outranks
	/// Build, and so on.
	/// </summary>
	public class VersionInfo : IComparable {
		internal uint _version;

		#region Properties 

		public byte Major {
			get {
				return (byte)((_version >> 24) & 0xFF);
			}
		}

		public byte Minor {
			get {
				return (byte)((_version >> 16) & 0xFF);
			}
		}

		public byte Build {
			get {
				return (byte)((_version >> 8) & 0xFF);
			}
		}

		public byte Revision {
			get {
				return (byte)((_version >> 0) & 0xFF);
			}
		}

		#endregion

		internal VersionInfo (uint version) {
			_version = version;
		}

		/// <summary>
		/// Accepts a raw int or uint as well as another VersionInfo. An int is reinterpreted bit
		/// for bit, so -1 equals a version of 0xFFFFFFFF. Null and every other type return false.
		/// </summary>
		public override bool Equals (object obj) {

			//int
			if (obj is int || obj is uint) {
				var intVal = (obj is int) ? (uint)(int)obj : (uint)obj;
				return (_version == intVal);
			}

			//VersionInfo
			if (!(obj is VersionInfo)) {
				return false;
			} else {
				return Equals (obj as VersionInfo);
			}
		}

		public bool Equals (VersionInfo other) {
			return _version == other._version;
		}

		/// <summary>
		/// Hashes the same packed value that Equals compares, so equal versions always give equal
		/// hash codes.
		/// </summary>
		public override int GetHashCode () {
			return _version.GetHashCode ();
		}

		public override string ToString () {
			return String.Format ("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
		}

		#region IComparable implementation

		public int CompareTo (object obj) {

			//Already-equal object
			if (this.Equals (obj))
				return 0;

			//Number object
			if (obj is uint || obj is int) {
				var objNumber = (obj is int) ? (uint)(int)obj : (uint)obj;
				if (this._version <= objNumber)
					return -1;

				return 1;
			}

			//VersionInfo object
			if (obj is VersionInfo) {
				var objVerInfo = (VersionInfo)obj;
				if (this._version <= objVerInfo._version)
					return -1;

				return 1;
			}

			throw new ArgumentException ();
		}

		#endregion
	}

	/// <summary>
	/// Managed copy of the legacy inventory strings. The constructor sets every field to an empty
	/// string, so a fresh instance never holds null.
	/// </summary>
	public class hw_inventory {
		public string target_id;
		public string driver_product;
		public string driver_version;
		public string library_product;
		public string library_version;
		public string log_fw_version;

		public hw_inventory () {
			target_id = String.Empty;
			driver_product = String.Empty;
			driver_version = String.Empty;
			library_product = String.Empty;
			library_version = String.Empty;
			log_fw_version = String.Empty;
		}

		/// <summary>
		/// All six fields go through the same steps. Find the first zero byte and decode that many
		/// bytes as ASCII, or decode the whole array when it has no zero. For example, bytes
		/// 'A','B',0,'C' give "AB", and bytes after the terminator are ignored. Bytes above 0x7F
		/// decode as '?'.
		/// </summary>
		internal void LoadFrom (hw_inventory_marshal legacyStruct) {
			int stringLength = -1;

			//target_id

			int i;
			for (i = 0; i < legacyStruct.target_id.Length; i++) {
				if (legacyStruct.target_id [i] == 0) {
					stringLength = i;
					break;
				}
			}

			// -1 survives only when no zero byte was found, so the full field is decoded.
			if (stringLength == -1)
				stringLength = legacyStruct.target_id.Length;

			target_id = System.Text.Encoding.ASCII.GetString (legacyStruct.target_id, 0, stringLength);

			//driver_product
			stringLength = -1;
			for (i = 0; i < legacyStruct.driver_product.Length; i++) {
				if (legacyStruct.driver_product [i] == 0) {
					stringLength = i;
					break;
				}
			}

			if (stringLength == -1)
				stringLength = legacyStruct.driver_product.Length;

			driver_product = System.Text.Encoding.ASCII.GetString (legacyStruct.driver_product, 0, stringLength);

			//driver_version
			stringLength = -1;
			for (i = 0; i < legacyStruct.driver_version.Length; i++) {
				if (legacyStruct.driver_version [i] == 0) {
					stringLength = i;
					break;
				}
			}
			if (stringLength == -1)
				stringLength = legacyStruct.driver_version.Length;

			driver_version = System.Text.Encoding.ASCII.GetString (legacyStruct.driver_version, 0, stringLength);

			//library_product
			stringLength = -1;
			for (i = 0; i < legacyStruct.library_product.Length; i++) {
				if (legacyStruct.library_product [i] == 0) {
					stringLength = i;
					break;
				}
			}
			if (stringLength == -1)
				stringLength = legacyStruct.library_product.Length;

			library_product = System.Text.Encoding.ASCII.GetString (legacyStruct.library_product, 0, stringLength);

			//library_version
			stringLength = -1;
			for (i = 0; i < legacyStruct.library_version.Length; i++) {
				if (legacyStruct.library_version [i] == 0) {
					stringLength = i;
					break;
				}
			}
			if (stringLength == -1)
				stringLength = legacyStruct.library_version.Length;

			library_version = System.Text.Encoding.ASCII.GetString (legacyStruct.library_version, 0, stringLength);

			//log_fw_version
			stringLength = -1;
			for (i = 0; i < legacyStruct.log_fw_version.Length; i++) {
				if (legacyStruct.log_fw_version [i] == 0) {
					stringLength = i;
					break;
				}
			}
			if (stringLength == -1)
				stringLength = legacyStruct.log_fw_version.Length;

			log_fw_version = System.Text.Encoding.ASCII.GetString (legacyStruct.log_fw_version, 0, stringLength);
		}
	}

	/// <summary>
	/// The version fields stay null until LoadFrom runs through QxtCoreGetFullInventory. The name
	/// fields start out empty.
	/// </summary>
	public class CoreInventory {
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
		public bool IsLoggingProcessorOnline;
		public byte RtcType;

		public CoreInventory () {
			BackplaneInfo = 0;
			Capabilities = 0;
			PlatformId = 0;
			PlatformSpecial = 0;
			DriverProductName = String.Empty;
			LibraryProductName = String.Empty;
			DriverVersion = null;
			FpgaVersion = null;
			LibraryVersion = null;
			LoggingProcessorVersion = null;
			IsLoggingProcessorOnline = false;
			RtcType = 0;
		}

		/// <summary>
		/// Copies the byte fields directly. It trims the two names at their first zero byte, as
		/// hw_inventory does, and wraps each packed uint version in its own VersionInfo.
		/// </summary>
		internal void LoadFrom (QXT_CORE_INVENTORY legacyStruct) {
			BackplaneInfo = legacyStruct.backplaneInfo;
			Capabilities = legacyStruct.capabilities;

			int stringLength = -1;

			//driver_product
			int i;
			for (i = 0; i < legacyStruct.driverProductName.Length; i++) {
				if (legacyStruct.driverProductName [i] == 0) {
					stringLength = i;
					break;
				}
			}

			if (stringLength == -1)
				stringLength = legacyStruct.driverProductName.Length;

			DriverProductName = System.Text.Encoding.ASCII.GetString (legacyStruct.driverProductName, 0, stringLength);

			//Versions
			DriverVersion = new VersionInfo (legacyStruct.driverVersion);
			FpgaVersion = new VersionInfo (legacyStruct.fpgaVersion);
			LibraryVersion = new VersionInfo (legacyStruct.libraryVersion);

			//library_product
			stringLength = -1;
			for (i = 0; i < legacyStruct.libraryProductName.Length; i++) {
				if (legacyStruct.libraryProductName [i] == 0) {
					stringLength = i;
					break;
				}
			}
			if (stringLength == -1)
				stringLength = legacyStruct.libraryProductName.Length;

			LibraryProductName = System.Text.Encoding.ASCII.GetString (legacyStruct.libraryProductName, 0, stringLength);

			PlatformId = legacyStruct.platformId;
			PlatformSpecial = legacyStruct.platformSpecial;
			LoggingProcessorVersion = new VersionInfo (legacyStruct.loggingProcessorVersion);
			// Any nonzero byte counts as online, for example 1 or 0xFF.
			IsLoggingProcessorOnline = legacyStruct.isLoggingProcessorOnline != 0;
			RtcType = legacyStruct.rtcType;
		}
	}

	/// <summary>
	/// Static bindings for digital I/O, interrupts, lamps, inventory and errors, plus the constants
	/// their byte and uint parameters expect.
	/// </summary>
	public class GPIO {
		const string LIB_NAME = "libqxt.dll";

		/// <summary>
		/// Access widths given in bytes: 1, 2 and 4.
		/// </summary>
		public const byte QXT_BYTE = 0x01;
		public const byte QXT_WORD = 0x02;
		public const byte QXT_DOUBLE_WORD = 0x04;

		public const byte QXT_OUTPUT_PORT0 = 0;
		public const byte QXT_OUTPUT_PORT1 = 1;
		public const byte QXT_OUTPUT_PORT2 = 2;
		public const byte QXT_OUTPUT_PORT3 = 3;
		public const byte QXT_OUTPUT_PORT4 = 4;
		public const byte QXT_OUTPUT_PORT5 = 5;
		public const byte QXT_OUTPUT_PORT6 = 6;
		public const byte QXT_OUTPUT_PORT7 = 7;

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
		/// QXT_DIO_INPUT and QXT_TIME_INT share the value 0x08, and so does DIO_INTERRUPT below, so
		/// these cannot be told apart by value alone.
		/// </summary>
		public const byte QXT_DIO_INPUT = 0x08;
		public const byte QXT_TIME_INT = 0x08;

		public const byte QXT_SAS = 0x09;

		public const byte QXT_RISING = 0x0A;
		public const byte QXT_FALLING = 0x0B;
		public const byte QXT_DUALEDGE = 0x0C;
		public const byte QXT_PULSECASE = 0x0D;

		public const byte MAX_PATTERN_DIGIT = 64;
		public const byte DEFAULT_DIGIT = 32;
		public const byte MAX_DOUT = 64;

		/// <summary>
		/// All 32 bits set, or none set.
		/// </summary>
		public const uint LAMPTURN_ON = 0XFFFFFFFF;
		public const uint LAMPTURN_OFF = 0X00000000;

		/// <summary>
		/// Single-bit flags: bit 7, then bits 4 down to 0, with bits 5 and 6 unused. They can be
		/// OR-ed together and tested with a bitwise AND.
		/// </summary>
		public const byte GL_INT = 128;
		public const byte BYTE_READY = 16;
		public const byte DIO_INTERRUPT = 8;
		public const byte TIME_INTERRUPT = 4;
		public const byte LOG_INTERRUPT = 2;
		public const byte AES_INTERRUPT = 1;

		/* DIO management function */
		[DllImport(LIB_NAME)]
		public static extern byte qxt_debounce_setup(byte byteoffset, byte bitmask);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_debounce_setupEx(byte byteoffset, byte bitmask, byte resolution);

		/* @Obsolete */
		[Obsolete ("For I2C communication, use libi2c instead", false)]
		[DllImport(LIB_NAME)]
		public static extern uint qxt_readSN(byte[] serial_number);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_debounce_setResolution(byte resolution);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_readbyte(UInt32 offset);

		/// <summary>
		/// The return type is Int16, so a word of 0x8000 comes back as -32768.
		/// </summary>
		[DllImport(LIB_NAME)]
		public static extern Int16 qxt_dio_readword(UInt32 offset);

		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_dio_readdword(UInt32 offset);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_readbyte_fb(UInt32 offset);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_readword_fb(UInt32 offset);
		
		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_readdword_fb(UInt32 offset);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_writebyte(UInt32 offset, byte value);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_writeword(UInt32 offset, UInt32 value);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_writedword(UInt32 offset, UInt32 value);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_writebyte_fast(UInt32 offset, byte value);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_writeword_fast(UInt32 offset, UInt32 value);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_writedword_fast(UInt32 offset, UInt32 value);

		/// <summary>
		/// The handler is marshalled as a function pointer. Keep a managed reference to it for as
		/// long as interrupts may fire.
		/// </summary>
		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_std_interrupts(
			byte mode,
			UInt32 value,
			UInt32 parameter,
			UInt32 extendedparameter,
			[MarshalAs (UnmanagedType.FunctionPtr)]InterruptHandlerDelegate interruptHandler
		);

		/// <summary>
		/// intHand is passed by reference, so the native call can read it and write back into it.
		/// </summary>
		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_io_waitinterrupt(ref intHandler intHand);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_clearbit(UInt32 offset, UInt32 bitmask);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_setbit(UInt32 offset, UInt32 bitmask);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_clearbit_fast(UInt32 offset, UInt32 bitmask);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_dio_setbit_fast(UInt32 offset, UInt32 bitmask);

		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_lamp_flashing(UInt32 Port, UInt32 Action, UInt32 Pattern, UInt32 ePattern);

		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_width_detection(UInt32 Signal, UInt32 Level, UInt32 Min_value,
			UInt32 Max_value, UInt32 Action, DioDelegate Callback_function);

		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_douts_supervision(UInt32 action, UInt32 low_bitmask,
			UInt32 high_bitmask, DioDelegate callbackfunction);

		[Obsolete ("This method is obsolete. Use qxt_device_initEx()/qxt_device_shutdown() instead", false)]
		[DllImport(LIB_NAME)]
		public static extern void qxt_device_init();

		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_device_initEx();

		[DllImport(LIB_NAME)]
		public static extern void qxt_device_shutdown();

		[Obsolete ("Use qxt_std_interrupts() instead")]
		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_din_interrupts(
			UInt32 value_low, 
			UInt32 value_high, 
			byte trigger, 
			[MarshalAs (UnmanagedType.FunctionPtr)]InterruptHandlerDelegate interruptHandler
		);

		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_settime_interrupt(UInt32 command, InterruptHandlerDelegate interruptHandler);

		[DllImport(LIB_NAME)]
		public static extern UInt32 GET_THE_TIME_FROM_REGISTER();

		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_get_fpga_version();

		[DllImport(LIB_NAME)]
		public static extern byte qxt_read_free(byte fpga_register);

		/// <summary>
		/// Each value comes back through a ref parameter. C# requires these to be assigned before
		/// the call, and the int return is the status.
		/// </summary>
		[DllImport(LIB_NAME)]
		public static extern int qxt_get_system_info(
			ref UInt32 FPGA_Version,
			ref UInt32 PlatformId,
			ref UInt32 Capabilitiesflags,
			ref UInt32 LPFirmwareVersion
		);

		[DllImport(LIB_NAME)]
		public static extern UInt32 qxt_get_last_error();

		[Obsolete ("Use QxtCoreGetFullInventory() instead.")]
		public static UInt32 qxt_hw_inventory(hw_inventory Inventory) {
			hw_inventory_marshal legacyStruct = new hw_inventory_marshal ();

			uint ret = qxt_internal_hw_inventory (ref legacyStruct);

			Inventory.LoadFrom (legacyStruct);

			return ret;
		}

		[DllImport(LIB_NAME, EntryPoint = "qxt_hw_inventory")]
		internal static extern UInt32 qxt_internal_hw_inventory(ref hw_inventory_marshal Inventory);

		/// <summary>
		/// Same flow as qxt_hw_inventory. The native status is returned, and inventory is loaded
		/// even when that status reports a failure.
		/// </summary>
		public static UInt32 QxtCoreGetFullInventory(CoreInventory inventory) {
			QXT_CORE_INVENTORY legacyStruct = new QXT_CORE_INVENTORY ();

			uint ret = qxt_internal_core_inventory (ref legacyStruct);

			inventory.LoadFrom (legacyStruct);

			return ret;
		}

		[DllImport(LIB_NAME, EntryPoint = "qxtCoreGetFullInventory")]
		internal static extern UInt32 qxt_internal_core_inventory(ref QXT_CORE_INVENTORY inventory);

		/// <summary>
		/// The 4096-byte buffer is handed to the native call together with its length. All 4096
		/// bytes are decoded, so CallingFunction is always 4096 characters long and is paired with
		/// the returned code.
		/// </summary>
		public static ResultData qxt_get_last_errorEx() {
			var buffer = new byte [4096];

			uint ret = qxt_get_last_errorEx_internal (buffer, (uint)buffer.Length);

			return new ResultData (
				Encoding.ASCII.GetString (buffer), 
				ret);
		}

		[DllImport(LIB_NAME, EntryPoint="qxt_get_last_errorEx")]
		internal static extern UInt32 qxt_get_last_errorEx_internal(byte[] caller, uint caller_length);
	}

	/// <summary>
	/// Plain holder that pairs decoded caller text with the native result code. Only this assembly
	/// can construct it.
	/// </summary>
	public class ResultData {
		public string CallingFunction { get; set; }
		public UInt32 ResultCode { get; set; }

		internal ResultData (string func, UInt32 res) {
			CallingFunction = func;
			ResultCode = res;
		}
	}
}

namespace Bradatec.LibQxt.I2CComponent {
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// One-to-one bindings for the I2C functions. byte[] chunks are passed as pointers to their
	/// contents, so length must not exceed chunk.Length.
	/// </summary>
	public class I2C {

		const string LIB_NAME = "libqxt.dll";

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_writeprescaler(byte value);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_readprescaler();

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_writecontrol(byte value);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_readcontrol();

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_readbyte(byte address);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_writebyte(byte address, byte value);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_readstatus();

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_writecommand(byte value);

		/* NEW FUNCTIONS */

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_readblock(byte address, byte length, byte[] chunk);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_writeblock(byte address, byte length, byte[] chunk);

		[DllImport(LIB_NAME)]
		public static extern void qxt_i2c_SetDevice(byte Device);

		[DllImport(LIB_NAME)]
		public static extern void qxt_i2c_init();

		[DllImport(LIB_NAME)]
		public static extern byte qxt_i2c_WriteDevice(byte[] chunk, byte length);

		/// <summary>
		/// The I2CWA variants take a 16-bit ushort address, reaching up to 0xFFFF, where the plain
		/// variants take a single byte.
		/// </summary>
		[DllImport(LIB_NAME)]
		public static extern byte qxt_I2CWA_readbyte(ushort address);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_I2CWA_readblock(ushort address, byte length, byte[] chunk);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_I2CWA_writebyte(ushort address, byte value);

		[DllImport(LIB_NAME)]
		public static extern byte qxt_I2CWA_writeblock(ushort address, byte length, byte[] chunk);
	}
}
