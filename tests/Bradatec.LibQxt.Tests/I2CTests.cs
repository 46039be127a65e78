using System;
using System.Text;
using Bradatec.LibQxt.GPIOComponent;
using Bradatec.LibQxt.I2CComponent;
using Xunit;

namespace Bradatec.LibQxt.Tests
{
    public class I2CTests
    {
        public I2CTests()
        {
            GPIO.qxt_device_initEx();
            I2C.qxt_i2c_init();
        }

        [Fact]
        public void BlocksReadBackThroughBothAddressWidths()
        {
            var data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            var back = new byte[8];
            Assert.Equal(0, I2C.qxt_i2c_writeblock(0x40, 8, data));
            for (int i = 0; i < 8; i++)
                Assert.Equal(data[i], I2C.qxt_i2c_readbyte((byte)(0x40 + i)));
            Assert.Equal(0, I2C.qxt_I2CWA_readblock(0x40, 8, back));
            Assert.Equal(data, back);
            Assert.Equal(0, I2C.qxt_I2CWA_writeblock(0x1234, 4, new byte[] { 9, 8, 7, 6 }));
            Assert.Equal(7, I2C.qxt_I2CWA_readbyte(0x1236));
            Assert.Equal(0, I2C.qxt_i2c_WriteDevice(new byte[] { 0x20, 0x01, 0xAB, 0xCD }, 4));
            Assert.Equal(0xCD, I2C.qxt_I2CWA_readbyte(0x2002));
            Assert.Equal(2, I2C.qxt_i2c_readblock(0xFC, 8, back));
            Assert.Equal(2, I2C.qxt_I2CWA_writeblock(0xFFFC, 8, back));
        }

        [Fact]
        public void PrescalerAndControlReadBackWhatWasWritten()
        {
            Assert.Equal(0, I2C.qxt_i2c_writeprescaler(0x2A));
            Assert.Equal(0, I2C.qxt_i2c_writecontrol(0x81));
            Assert.Equal(0x2A, I2C.qxt_i2c_readprescaler());
            Assert.Equal(0x81, I2C.qxt_i2c_readcontrol());
        }

        [Fact]
        public void ATransferNobodyAnswersSetsNoAcknowledgeUntilCleared()
        {
            I2C.qxt_i2c_SetDevice(0x51);
            Assert.Equal(3, I2C.qxt_i2c_writebyte(0x10, 1));
            Assert.Equal(0x80, I2C.qxt_i2c_readstatus() & 0x80);
            Assert.Equal(0, I2C.qxt_i2c_writecommand(0x01));
            Assert.Equal(0, I2C.qxt_i2c_readstatus());
            I2C.qxt_i2c_SetDevice(0x50);
            I2C.qxt_i2c_writecontrol(0x00);
            Assert.Equal(0, I2C.qxt_i2c_readbyte(0));
            Assert.Equal(0x80000003u, GPIO.qxt_get_last_error());
            I2C.qxt_i2c_writecontrol(0x80);
            Assert.Equal(0, I2C.qxt_i2c_writebyte(0x10, 1));
            Assert.Equal(0, I2C.qxt_i2c_readstatus() & 0x80);
        }

        [Fact]
        public void TheSerialNumberIsTheTextAtTheStartOfTheEeprom()
        {
            var sn = new byte[16];
            var start = new byte[16];
            Assert.Equal(0u, GPIO.qxt_readSN(sn));
            I2C.qxt_I2CWA_readblock(0, 16, start);
            Assert.Equal(start, sn);
            Assert.InRange(Array.IndexOf(sn, (byte)0), 1, 15);
            I2C.qxt_i2c_writeblock(0, 6, Encoding.ASCII.GetBytes("NEW-1\0"));
            GPIO.qxt_readSN(sn);
            I2C.qxt_i2c_writeblock(0, 16, start);
            Assert.Equal("NEW-1", Encoding.ASCII.GetString(sn, 0, 5));
            Assert.Equal(0, sn[5]);
        }
    }
}
