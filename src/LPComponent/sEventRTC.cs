/*
 * Seven-byte event and clock record whose field order fixes the native layout.
 */
namespace Bradatec.LibQxt.LPComponent
{
    public struct sEventRTC
    {
        public byte eventcode;
        public byte day;
        public byte month;
        public byte year;          // years since 2000
        public byte hour;
        public byte min;
        public byte sec;
    }
}
