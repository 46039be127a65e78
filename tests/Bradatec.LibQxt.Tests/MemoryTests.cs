using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Bradatec.LibQxt.GPIOComponent;
using Xunit;
using static Bradatec.LibQxt.PhysicalMemory;

namespace Bradatec.LibQxt.Tests
{
    public class MemoryTests
    {
        public MemoryTests() { GPIO.qxt_device_initEx(); }

        [Fact]
        public void TheBiosRomReadsBackInRanges()
        {
            Assert.Equal(0, qxt_get_bios_info(out uint start, out uint size));
            Assert.Equal((0xF0000u, 0x10000u), (start, size));
            var rom = new byte[size];
            var part = new byte[16];
            Assert.Equal(0u, qxt_get_bios64(rom, start, size));
            Assert.Equal(0u, qxt_get_bios64(part, start + 0x100, 16));
            Assert.Equal(rom.Skip(0x100).Take(16), part);
            Assert.NotEqual(rom.Min(), rom.Max());
            Assert.Equal(0x80000002u, qxt_get_bios64(part, start + size - 8, 16));
        }

        [Fact]
        public void EachFpgaImageReadsWithItsGauge()
        {
            var buffer = new byte[1 << 16];
            foreach (var fpga in new[] { FpgaSelector.FPGA1, FpgaSelector.FPGA2 }) {
                var steps = new List<int>();
                FpgaAdvancementNotificationHandler gauge = (advancement, msg) => steps.Add(advancement);
                Assert.Equal(0u, qxt_get_fpga64(fpga, buffer, (ulong)buffer.Length, out ulong read, gauge));
                GC.KeepAlive(gauge);
                Assert.InRange(read, 2048ul, 16384ul);
                Assert.Equal((int)(read + 1023) / 1024, steps.Count);
                Assert.Equal(steps.OrderBy(s => s), steps);
                Assert.Equal(100, steps[^1]);
                Assert.Equal(0u, qxt_get_fpga64(fpga, buffer, 100, out read, null));
                Assert.Equal(100ul, read);
            }
            Assert.Equal(0x80000002u, qxt_get_fpga64((FpgaSelector)0x40, buffer, 10, out _, null));
        }

        static ushort Crc16Arc(byte[] data)
        {
            ushort crc = 0;
            foreach (var b in data) {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data) {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        [Fact]
        public void HashesOfARomRangeMatchTheirDefinitions()
        {
            uint start = 0xF0100, length = 0x300;
            var data = new byte[length];
            var key = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            qxt_get_bios64(data, start, length);
            Assert.Equal(SHA1.HashData(data), qxt_io_hash(HashMode.SHA_1, start, length, null));
            Assert.Equal(HMACSHA1.HashData(key, data), qxt_io_hash(HashMode.HMAC_SHA_1, start, length, key));
            Assert.Equal(BitConverter.GetBytes(Crc16Arc(data)), qxt_io_hash(HashMode.CRC16, start, length, null));
            Assert.Equal(BitConverter.GetBytes(Crc32(data)), qxt_io_hash(HashMode.CRC32, start, length, null));
        }

        [Fact]
        public void AFailedHashThrowsWithItsCode()
        {
            var e = Assert.Throws<CoreException>(() => qxt_io_hash(HashMode.SHA_1, 0xFFF00, 0x200, null));
            Assert.Equal(0x80000002u, e.ErrorCode);
            Assert.EndsWith("80000002", e.Message);
            Assert.Throws<CoreException>(() => qxt_io_hash(HashMode.HMAC_SHA_1, 0xF0000, 0x10, null));
        }
    }
}
