using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Bradatec.LibQxt.GPIOComponent;
using Xunit;

namespace Bradatec.LibQxt.Tests
{
    public class InterruptTests
    {
        public InterruptTests()
        {
            GPIO.qxt_device_initEx();
            GPIO.qxt_dio_writedword(0, 0);
            GPIO.qxt_dio_writedword(4, 0);
        }

        [Fact]
        public void DioInterruptsReachTheHandlerOnTheirEdges()
        {
            var recs = new List<intHandler>();
            InterruptHandlerDelegate h = (ref intHandler r) => recs.Add(r);
            Assert.Equal(0u, GPIO.qxt_std_interrupts(GPIO.QXT_DIO_INPUT, 0, 0x4, GPIO.QXT_RISING, h));
            GPIO.qxt_dio_writedword(4, 0x5);
            GPIO.qxt_dio_writedword(4, 0x1);
            var r = Assert.Single(recs);
            Assert.Equal(GPIO.DIO_INTERRUPT, r.interrupt);
            Assert.Equal(new uint[] { 0, 5, 0, 4 }, new[] { r.value, r.value2, r.actual1, r.actual2 });
            Assert.InRange((ushort)(GPIO.GET_THE_TIME_FROM_REGISTER() - r.time), 0, 1000);

            Assert.Equal(0u, GPIO.qxt_din_interrupts(0, 0x4, GPIO.QXT_DUALEDGE, h));
            GPIO.qxt_dio_writedword(4, 0x5);
            GPIO.qxt_dio_writedword(4, 0x1);
            GPIO.qxt_din_interrupts(0, 0, 0, null);
            GPIO.qxt_dio_writedword(4, 0x5);
            GC.KeepAlive(h);
            Assert.Equal(3, recs.Count);
            Assert.Equal(new uint[] { r.count + 1, r.count + 2 }, new[] { recs[1].count, recs[2].count });
            Assert.Equal(1u, recs[2].value2);
            Assert.Equal(0x80000002u, GPIO.qxt_std_interrupts(GPIO.QXT_DIO_INPUT, 1, 0, GPIO.QXT_PULSECASE, h));
            Assert.Equal(0x80000006u, GPIO.qxt_std_interrupts(GPIO.QXT_SAS, 1, 0, GPIO.QXT_RISING, h));
        }

        [Fact]
        public void WithNoHandlerTheRecordIsQueuedForWaitInterrupt()
        {
            GPIO.qxt_din_interrupts(0x2, 0, GPIO.QXT_RISING, null);
            GPIO.qxt_dio_writebyte(0, 0x2);
            GPIO.qxt_din_interrupts(0, 0, 0, null);
            var rec = new intHandler { time = 100 };
            Assert.Equal(0u, GPIO.qxt_io_waitinterrupt(ref rec));
            Assert.Equal(new uint[] { GPIO.DIO_INTERRUPT, 2 }, new[] { rec.interrupt, rec.actual1 });
            rec.time = 50;
            var clock = Stopwatch.StartNew();
            Assert.Equal(0x80000004u, GPIO.qxt_io_waitinterrupt(ref rec));
            Assert.InRange(clock.ElapsedMilliseconds, 45, 1000);
        }

        [Fact]
        public void ATimeInterruptRepeatsUntilSetToZero()
        {
            int fired = 0;
            InterruptHandlerDelegate h = (ref intHandler r) => fired += r.interrupt == GPIO.TIME_INTERRUPT ? 1 : 100;
            uint start = GPIO.GET_THE_TIME_FROM_REGISTER();
            Assert.Equal(0u, GPIO.qxt_settime_interrupt(20, h));
            Thread.Sleep(200);
            GPIO.qxt_std_interrupts(GPIO.QXT_TIME_INT, 0, 0, 0, h);
            int seen = fired;
            Thread.Sleep(60);
            GC.KeepAlive(h);
            Assert.InRange(seen, 3, 11);
            Assert.Equal(seen, fired);
            Assert.InRange(GPIO.GET_THE_TIME_FROM_REGISTER() - start, 200u, 5000u);
        }
    }
}
