/*
 * Clock selectors 1, 2 and 4, checked by the byte overloads of the RTC wrappers.
 */
namespace Bradatec.LibQxt.LPComponent
{
    public enum ClockType : byte
    {
        RealtimeClock = 1,
        AlarmClock = 4,
        SystemClock = 2
    }
}
