/*
 * Declares the native authentication calls in libqxt.dll, which callers use directly with no
 * managed wrapper. It also declares the byte-sized status enum that the login and status calls
 * write back through their out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.Authentication {
    #region Structure and Enum declaration

    /// <summary>
    /// Backed by byte to match the single byte the native calls write. NotDone and Ok are bitwise
    /// complements of each other (0x5A ^ 0xFF = 0xA5).
    /// </summary>
    public enum AuthenticationStatus : byte {
        Disabled = 0x00,
        NotDone = 0x5A, // Authentication Required
        Ok = 0xA5, // Authentication Successful
        MaxError = 0xFF // Max authentication error reached
    }

    #endregion

    public class Auth {
        #region External calls

        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtAuthLogin(byte[] key, out AuthenticationStatus authStatus);

        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtAuthGetStatus(out AuthenticationStatus authStatus);

        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtAuthChangeKey(byte[] newKey);

        [DllImport("libqxt.dll", CharSet = CharSet.Ansi)]
        public static extern uint qxtAuthSetMaxErrors(byte maxAuthErrors);

        #endregion
    }
}
