using System;
using System.Threading;
using Bradatec.LibQxt.GPIOComponent;
using Bradatec.LibQxt.LPComponent;
using Xunit;
using LP = Bradatec.LibQxt.LPComponent.LoggingProcessor;

namespace Bradatec.LibQxt.Tests
{
    public class ClockTests
    {
        public ClockTests() { GPIO.qxt_device_initEx(); }

        internal static void DrainEvents()
        {
            var e = new sEventRTC();
            while (LP.qxt_int_readevents() > 0)
                LP.qxt_int_getevent(ref e);
        }

        [Fact]
        public void FirmwareIsTheInventoryLpVersionAndNamesAreText()
        {
            var inventory = new CoreInventory();
            GPIO.QxtCoreGetFullInventory(inventory);
            Assert.Equal(0, LP.qxt_std_getfirmware(out uint firmware));
            Assert.True(inventory.LoggingProcessorVersion.Equals(firmware));
            Assert.Equal(0, LP.qxt_std_getmanufacturer(out string manufacturer));
            Assert.Equal(0, LP.qxt_std_getmodel(out string model));
            Assert.Matches("^[ -~]+$", manufacturer);
            Assert.Matches("^[ -~]+$", model);
        }

        [Fact]
        public void ClocksKeepWhatWasSet()
        {
            var when = new DateTime(2031, 5, 17, 8, 30, 15);
            Assert.True(LP.qxt_rtc_setdate(when, LP.QXT_REALTIME_CLOCK));
            Thread.Sleep(1100);
            Assert.True(LP.qxt_rtc_getdate(out DateTime now, ClockType.RealtimeClock));
            Assert.InRange(now - when, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3));
            Assert.True(LP.qxt_rtc_setdate(when, ClockType.AlarmClock));
            Assert.True(LP.qxt_rtc_getdate(out DateTime alarm, LP.QXT_ALARM_CLOCK));
            Assert.Equal(when, alarm);
            Assert.Throws<ArgumentException>(() => LP.qxt_rtc_setdate(when, (byte)3));
            Assert.Throws<ArgumentException>(() => LP.qxt_rtc_setdate(new DateTime(1999, 12, 31), ClockType.SystemClock));
            LP.qxt_rtc_setdate(DateTime.UtcNow, ClockType.RealtimeClock);
        }

        [Fact]
        public void AWatchdogResetInTimeHoldsAndOneLeftAloneExpires()
        {
            DrainEvents();
            LP.qxtLpClearIntrusionRecord();
            Assert.Equal(0, LP.qxt_wd_enable(1, LP.QXT_WATCHDOG_SECONDS, LP.QXT_RUNTIME_WATCHDOG, 0));
            for (int i = 0; i < 3; i++, Thread.Sleep(500))
                Assert.Equal(0, LP.qxt_wd_reset(LP.QXT_RUNTIME_WATCHDOG, 0));
            Assert.Equal(0, LP.qxt_int_readevents());
            Thread.Sleep(1200);
            Assert.Equal(1, LP.qxt_int_readevents());
            var e = new sEventRTC();
            Assert.Equal(0, LP.qxt_int_getevent(ref e));
            LP.qxt_rtc_getdate(out DateTime now, ClockType.RealtimeClock);
            Assert.Equal(LP.QXT_WD_EXPIRE, e.eventcode);
            Assert.InRange(now - new DateTime(e.year + 2000, e.month, e.day, e.hour, e.min, e.sec), TimeSpan.Zero, TimeSpan.FromSeconds(3));
            Assert.Equal("Watchdog expired", LP.qxt_LP_Event(e.eventcode));
            Assert.Equal("Unknown event", LP.qxt_LP_Event(0xEE));
            Assert.Equal(0u, LP.qxtLpReadResetRecord(out uint reset));
            Assert.Equal(1u, reset);
            Assert.Equal(5, LP.qxt_wd_reset(LP.QXT_RUNTIME_WATCHDOG, 0));
            Assert.Equal(4, LP.qxt_int_getevent(ref e));
            Assert.Equal(2, LP.qxt_wd_enable(1, 3, LP.QXT_RUNTIME_WATCHDOG, 0));
            LP.qxtLpClearIntrusionRecord();
            LP.qxtLpReadResetRecord(out reset);
            Assert.Equal(0u, reset);
        }
    }
}
