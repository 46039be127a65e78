/*
 * Eight one-byte input types taking INTRUSION_* values, passed by value to
 * qxt_int_defineintrusions.
 */
namespace Bradatec.LibQxt.LPComponent
{
    public struct sIntrusionSetup
    {
        public byte intrusion0_type;
        public byte intrusion1_type;
        public byte intrusion2_type;
        public byte intrusion3_type;
        public byte intrusion4_type;
        public byte intrusion5_type;
        public byte intrusion6_type;
        public byte intrusion7_type;
    }
}
