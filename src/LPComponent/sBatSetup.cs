/*
 * Six uint values exchanged by reference with qxt_std_getbatlimits and qxt_std_setbatlimits.
 */
namespace Bradatec.LibQxt.LPComponent
{
    public struct sBatSetup
    {
        public uint bat0_lvlw;
        public uint bat1_lvlw;
        public uint bat2_lvlw;
        public uint bat0_lvla;
        public uint bat1_lvla;
        public uint bat2_lvla;
    }
}
