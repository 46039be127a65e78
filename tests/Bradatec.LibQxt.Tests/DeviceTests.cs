using System;
using Bradatec.LibQxt.GPIOComponent;
using Xunit;

// The native state is one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bradatec.LibQxt.Tests
{
    public class DeviceTests
    {
        static uint Packed(VersionInfo v) => (uint)(v.Major << 24 | v.Minor << 16 | v.Build << 8 | v.Revision);

        [Fact]
        public void InventoriesAgreeAndShowDriverAndLpOnlyWhileOpen()
        {
            GPIO.qxt_device_initEx();
            var core = new CoreInventory();
            var hw = new hw_inventory();
            Assert.Equal(0u, GPIO.QxtCoreGetFullInventory(core));
            Assert.Equal(0u, GPIO.qxt_hw_inventory(hw));
            Assert.NotEmpty(core.DriverProductName);
            Assert.NotEmpty(core.LibraryProductName);
            Assert.True(core.IsLoggingProcessorOnline);
            Assert.Equal(core.DriverProductName, hw.driver_product);
            Assert.Equal(core.LibraryProductName, hw.library_product);
            Assert.Equal(core.DriverVersion.ToString(), hw.driver_version);
            Assert.Equal(core.LibraryVersion.ToString(), hw.library_version);
            Assert.Equal(core.LoggingProcessorVersion.ToString(), hw.log_fw_version);
            uint fpga = 0, platform = 0, caps = 0, lp = 0;
            GPIO.qxt_get_system_info(ref fpga, ref platform, ref caps, ref lp);
            Assert.True(core.FpgaVersion.Equals(GPIO.qxt_get_fpga_version()) && core.FpgaVersion.Equals(fpga));
            Assert.Equal(core.PlatformId, platform);
            Assert.True(core.LoggingProcessorVersion.Equals(lp));

            GPIO.qxt_device_shutdown();
            GPIO.QxtCoreGetFullInventory(core);
            GPIO.qxt_hw_inventory(hw);
            GPIO.qxt_device_initEx();
            Assert.Empty(core.DriverProductName);
            Assert.Empty(hw.driver_product);
            Assert.True(core.DriverVersion.Equals(0) && core.LoggingProcessorVersion.Equals(0u));
            Assert.False(core.IsLoggingProcessorOnline);
            Assert.Equal("0.0.0.0", hw.log_fw_version);
            Assert.NotEmpty(core.LibraryProductName);
        }

        [Fact]
        public void VersionsCompareByTheirPackedValue()
        {
            GPIO.qxt_device_initEx();
            var core = new CoreInventory();
            GPIO.QxtCoreGetFullInventory(core);
            var versions = new[] { core.FpgaVersion, core.DriverVersion, core.LibraryVersion, core.LoggingProcessorVersion };
            foreach (var v in versions) {
                uint raw = Packed(v);
                Assert.True(v.Equals(raw) && v.Equals((int)raw) && v.GetHashCode() == raw.GetHashCode());
                Assert.Equal(0, v.CompareTo(raw));
                Assert.Equal(-1, v.CompareTo(raw + 1));
                Assert.Equal(1, v.CompareTo((int)raw - 1));
                foreach (var w in versions)
                    Assert.Equal(Math.Sign(raw.CompareTo(Packed(w))), v.CompareTo(w));
            }
            Assert.False(core.FpgaVersion.Equals("1.2.3.4"));
            Assert.Throws<ArgumentException>(() => core.FpgaVersion.CompareTo("1.2.3.4"));
        }

        [Fact]
        public void FpgaRegistersHoldTheVersionAndThePorts()
        {
            GPIO.qxt_device_initEx();
            uint fpga = GPIO.qxt_get_fpga_version();
            for (byte r = 0; r < 4; r++)
                Assert.Equal((byte)(fpga >> 8 * r), GPIO.qxt_read_free(r));
            GPIO.qxt_dio_writedword(0, 0x8001FF7E);
            GPIO.qxt_dio_writedword(4, 0x12345678);
            for (byte p = 0; p < 8; p++) {
                Assert.Equal(GPIO.qxt_dio_readbyte(p), GPIO.qxt_read_free((byte)(0x10 + p)));
                Assert.Equal(GPIO.qxt_dio_readbyte_fb(p), GPIO.qxt_read_free((byte)(0x20 + p)));
            }
            Assert.Equal(0x56, GPIO.qxt_read_free(0x25));
            Assert.Equal(0, GPIO.qxt_read_free(0x30));
        }

        [Fact]
        public void ACallWhileClosedFailsAndIsNamed()
        {
            GPIO.qxt_device_shutdown();
            Assert.Equal(0, GPIO.qxt_read_free(0x00));
            var err = GPIO.qxt_get_last_errorEx();
            GPIO.qxt_device_initEx();
            Assert.Equal(0x80000001u, err.ResultCode);
            Assert.Equal(err.ResultCode, GPIO.qxt_get_last_error());
            Assert.Equal("qxt_read_free", err.CallingFunction.TrimEnd('\0'));
        }
    }
}
