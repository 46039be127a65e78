/*
 * Declares the native authentication calls, each returning a uint status: login, status query, key
 * change and error limit.
 */
using System.Runtime.InteropServices;

namespace Bradatec.LibQxt.Authentication
{
    public class Auth
    {
        private const string LIB_NAME = "libqxt.dll";

        /// <summary>
        /// The key goes as a pointer with no length, so the native side decides how many bytes it
        /// reads.
        /// </summary>
        [DllImport(LIB_NAME, EntryPoint = "qxtAuthLogin", CharSet = CharSet.Ansi)]
        public static extern uint qxtAuthLogin(byte[] key, out AuthenticationStatus authStatus);

        [DllImport(LIB_NAME, EntryPoint = "qxtAuthGetStatus", CharSet = CharSet.Ansi)]
        public static extern uint qxtAuthGetStatus(out AuthenticationStatus authStatus);

        [DllImport(LIB_NAME, EntryPoint = "qxtAuthChangeKey", CharSet = CharSet.Ansi)]
        public static extern uint qxtAuthChangeKey(byte[] newKey);

        [DllImport(LIB_NAME, EntryPoint = "qxtAuthSetMaxErrors", CharSet = CharSet.Ansi)]
        public static extern uint qxtAuthSetMaxErrors(byte maxAuthErrors);
    }
}
