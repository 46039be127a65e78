/*
 * Sixteen intrusion inputs, Intrusion0 through Intrusion15 in that order, each a uint-backed
 * INTRUSION_SETUP_MODE, making 64 bytes that are passed by value to qxtLpDefineIntrusions. A
 * default instance sets every input to NotConnected, because that member is 0.
 */
namespace Bradatec.LibQxt.LPComponent
{
    /// <summary>
    /// Intrusion definitions.
    /// </summary>
    public struct INTRUSION_DEFINITIONS
    {
        public INTRUSION_SETUP_MODE Intrusion0;
        public INTRUSION_SETUP_MODE Intrusion1;
        public INTRUSION_SETUP_MODE Intrusion2;
        public INTRUSION_SETUP_MODE Intrusion3;
        public INTRUSION_SETUP_MODE Intrusion4;
        public INTRUSION_SETUP_MODE Intrusion5;
        public INTRUSION_SETUP_MODE Intrusion6;
        public INTRUSION_SETUP_MODE Intrusion7;
        public INTRUSION_SETUP_MODE Intrusion8;
        public INTRUSION_SETUP_MODE Intrusion9;
        public INTRUSION_SETUP_MODE Intrusion10;
        public INTRUSION_SETUP_MODE Intrusion11;
        public INTRUSION_SETUP_MODE Intrusion12;
        public INTRUSION_SETUP_MODE Intrusion13;
        public INTRUSION_SETUP_MODE Intrusion14;
        public INTRUSION_SETUP_MODE Intrusion15;
    }
}
