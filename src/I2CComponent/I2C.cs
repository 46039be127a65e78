/*
 * Declares the libqxt.dll I2C calls as static P/Invoke methods with no managed logic. They cover
 * register access for the prescaler, control, status and command, byte and block transfers with an
 * 8-bit address, and I2CWA variants that take a 16-bit address.
 */
using System.Runtime.InteropServices; 
namespace Bradatec.LibQxt.I2CComponent
{
    public class I2C
    {
        const string DLL_NAME = "libqxt.dll";

        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_writeprescaler(
            byte value);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_readprescaler();
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_writecontrol(
            byte value);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_readcontrol();
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_readbyte(
            byte address);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_writebyte(
            byte address,
            byte value);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_readstatus();
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_writecommand(
            byte value);
        /// <summary>
        /// The caller allocates chunk, which must hold at least length bytes; the byte length caps
        /// a single transfer at 255 bytes.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_readblock(
            byte address,
            byte length,
            byte[] chunk);
        /// <summary>
        /// Same buffer rule as qxt_i2c_readblock: chunk must hold at least length bytes.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_writeblock(
            byte address,
            byte length,
            byte[] chunk);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern void qxt_i2c_SetDevice(
            byte Device);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern void qxt_i2c_init();
        /// <summary>
        /// Unlike the block calls, the buffer comes before its length here.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_i2c_WriteDevice(
            byte[] chunk,
            byte length);
        /// <summary>
        /// The ushort address spans 0 to 65535, against 0 to 255 for the byte-addressed calls
        /// above.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_I2CWA_readbyte(
            ushort address);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_I2CWA_readblock(
            ushort address,
            byte length,
            byte[] chunk);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_I2CWA_writebyte(
            ushort address,
            byte value);
        [DllImport(DLL_NAME, CharSet = CharSet.Ansi)]
        public static extern byte qxt_I2CWA_writeblock(
            ushort address,
            byte length,
            byte[] chunk);
    }  
}
