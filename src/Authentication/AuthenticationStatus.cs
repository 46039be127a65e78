/*
 * Byte-sized login state that the Auth calls report through out parameters.
 */
namespace Bradatec.LibQxt.Authentication
{
    public enum AuthenticationStatus : byte
    {
        Disabled = 0x00,
        NotDone = 0x5A,
        Ok = 0xA5,
        MaxError = 0xFF
    }
}
