/*
 * Input types backed by uint, so each slot in INTRUSION_DEFINITIONS takes four bytes; the numbers
 * 0 to 5 equal the INTRUSION_* byte constants, so the same codes fit the one-byte slots of
 * sIntrusionSetup.
 */
namespace Bradatec.LibQxt.LPComponent
{
    public enum INTRUSION_SETUP_MODE : uint
    {
        /// <summary>
        /// Not connected.
        /// </summary>
        NotConnected = 0,
        /// <summary>
        /// Normally open.
        /// </summary>
        NormallyOpen = 1,
        /// <summary>
        /// Normally closed.
        /// </summary>
        NormallyClosed = 2,
        /// <summary>
        /// Opto.
        /// </summary>
        Opto = 3,
        /// <summary>
        /// Power on - normally open.
        /// </summary>
        PowerOnNormallyOpen = 4,
        /// <summary>
        /// Power on - normally closed
        /// </summary>
        PowerOnNormallyClosed = 5
    }
}
