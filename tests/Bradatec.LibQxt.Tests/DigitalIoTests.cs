using System;
using System.Collections.Generic;
using System.Threading;
using Bradatec.LibQxt.GPIOComponent;
using Xunit;

namespace Bradatec.LibQxt.Tests
{
    public class DigitalIoTests
    {
        public DigitalIoTests() { GPIO.qxt_device_initEx(); }

        [Fact]
        public void PortsReadBackThroughTheLoopbackAndTheLatch()
        {
            GPIO.qxt_dio_writedword(0, 0);
            Assert.Equal(0, GPIO.qxt_dio_writebyte(1, 0xA5));
            Assert.Equal(0, GPIO.qxt_dio_writeword(2, 0x1234BEEF));
            Assert.Equal(0, GPIO.qxt_dio_writedword(4, 0x87654321));
            Assert.Equal(0xA5, GPIO.qxt_dio_readbyte(1));
            Assert.Equal(unchecked((short)0xBEEF), GPIO.qxt_dio_readword(2));
            Assert.Equal(0xBEEFA500u, GPIO.qxt_dio_readdword(0));
            Assert.Equal(0x87654321u, GPIO.qxt_dio_readdword(4));
            Assert.Equal(0xA5, GPIO.qxt_dio_readbyte_fb(1));
            Assert.Equal(0xEF, GPIO.qxt_dio_readword_fb(2));
            Assert.Equal(0x21, GPIO.qxt_dio_readdword_fb(4));

            Assert.Equal(0, GPIO.qxt_dio_setbit(1, 0x0102));
            Assert.Equal(0xBEEFA700u, GPIO.qxt_dio_readdword(0));
            Assert.Equal(0, GPIO.qxt_dio_clearbit(2, 0x80EF));
            Assert.Equal(0x3E00A700u, GPIO.qxt_dio_readdword(0));

            Assert.Equal(0, GPIO.qxt_dio_readword(7));
            var err = GPIO.qxt_get_last_errorEx();
            Assert.Equal("qxt_dio_readword", err.CallingFunction.TrimEnd('\0'));
            Assert.Equal(0x80000002u, err.ResultCode);
            Assert.Equal(2, GPIO.qxt_dio_writedword(5, 0));
            Assert.Equal(2, GPIO.qxt_dio_setbit(5, 0x01000000));
            Assert.Equal(0x87654321u, GPIO.qxt_dio_readdword(4));
        }

        [Fact]
        public void ADebouncedInputShowsANewLevelOnlyAfterTheResolution()
        {
            GPIO.qxt_dio_writebyte(3, 0);
            Assert.Equal(0, GPIO.qxt_debounce_setupEx(3, 0x01, 100));
            GPIO.qxt_dio_writebyte(3, 0x03);
            Assert.Equal(0x02, GPIO.qxt_dio_readbyte(3));
            Thread.Sleep(150);
            Assert.Equal(0x03, GPIO.qxt_dio_readbyte(3));
            GPIO.qxt_dio_writebyte(3, 0x02);
            Assert.Equal(0x03, GPIO.qxt_dio_readbyte(3));
            GPIO.qxt_debounce_setup(3, 0);
            Assert.Equal(2, GPIO.qxt_debounce_setup(8, 1));
        }

        static bool[] Sample(int line, int times)
        {
            var seen = new bool[2];
            for (int i = 0; i < times; i++, Thread.Sleep(20))
                seen[(GPIO.qxt_dio_readbyte((uint)line / 8) >> line % 8) & 1] = true;
            return seen;
        }

        [Fact]
        public void LampsFollowTheirPattern()
        {
            Assert.Equal(0u, GPIO.qxt_lamp_flashing(40, GPIO.LAMPTURN_ON, GPIO.LAMPTURN_ON, 0));
            Assert.Equal(new[] { false, true }, Sample(40, 15));
            GPIO.qxt_lamp_flashing(40, GPIO.LAMPTURN_ON, 0x55555555, 0);
            Assert.Equal(new[] { true, true }, Sample(40, 20));
            Assert.Equal(0u, GPIO.qxt_lamp_flashing(40, GPIO.LAMPTURN_OFF, 0, 0));
            Assert.Equal(new[] { true, false }, Sample(40, 15));
            Assert.Equal(0x80000002u, GPIO.qxt_lamp_flashing(64, GPIO.LAMPTURN_ON, GPIO.LAMPTURN_ON, 0));
            Assert.Equal(0x80000002u, GPIO.qxt_lamp_flashing(40, 1, GPIO.LAMPTURN_ON, 0));
        }

        [Fact]
        public void OnlyPulsesInsideTheLimitsReachTheCallback()
        {
            var widths = new List<int>();
            DioDelegate cb = (ref int width) => widths.Add(width);
            GPIO.qxt_dio_writebyte(6, 0);
            Assert.Equal(0u, GPIO.qxt_width_detection(48, 1, 40, 1000, 1, cb));
            GPIO.qxt_dio_setbit(6, 1);
            Thread.Sleep(60);
            GPIO.qxt_dio_clearbit(6, 1);
            GPIO.qxt_dio_setbit(6, 1);
            GPIO.qxt_dio_clearbit(6, 1);
            GPIO.qxt_width_detection(48, 1, 0, 0, 0, null);
            GC.KeepAlive(cb);
            Assert.InRange(Assert.Single(widths), 50, 1000);
        }

        [Fact]
        public void SupervisionReportsChangesOfSupervisedOutputsOnly()
        {
            var lines = new List<int>();
            DioDelegate cb = (ref int line) => lines.Add(line);
            GPIO.qxt_dio_writedword(0, 0);
            GPIO.qxt_dio_writedword(4, 0);
            Assert.Equal(0u, GPIO.qxt_douts_supervision(1, 0x08, 0x80000000, cb));
            GPIO.qxt_dio_writedword(4, 0xFF000000);
            GPIO.qxt_dio_setbit(0, 0x18);
            GPIO.qxt_douts_supervision(0, 0, 0, null);
            GPIO.qxt_dio_clearbit(0, 0x18);
            GC.KeepAlive(cb);
            Assert.Equal(new[] { 63, 3 }, lines);
        }
    }
}
