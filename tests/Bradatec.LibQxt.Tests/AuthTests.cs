using System.Linq;
using Bradatec.LibQxt.Authentication;
using Bradatec.LibQxt.GPIOComponent;
using Xunit;

namespace Bradatec.LibQxt.Tests
{
    public class AuthTests
    {
        [Fact]
        public void LoginFollowsTheKeyAndTheErrorLimit()
        {
            GPIO.qxt_device_initEx();
            var key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var other = new byte[16];
            Assert.Equal(0u, Auth.qxtAuthGetStatus(out var status));
            Assert.Equal(AuthenticationStatus.Disabled, status);
            Assert.Equal(0u, Auth.qxtAuthLogin(other, out status));
            Assert.Equal(AuthenticationStatus.Disabled, status);

            Assert.Equal(0u, Auth.qxtAuthChangeKey(key));
            Auth.qxtAuthGetStatus(out status);
            Assert.Equal(AuthenticationStatus.NotDone, status);
            Assert.Equal(0x80000005u, Auth.qxtAuthChangeKey(other));
            Assert.Equal(0x80000005u, Auth.qxtAuthSetMaxErrors(2));
            Assert.Equal(0x80000005u, Auth.qxtAuthLogin(other, out status));
            Assert.Equal(0u, Auth.qxtAuthLogin(key, out status));
            Assert.Equal(AuthenticationStatus.Ok, status);

            Assert.Equal(0x80000002u, Auth.qxtAuthSetMaxErrors(0));
            Assert.Equal(0u, Auth.qxtAuthSetMaxErrors(2));
            Assert.Equal(0u, Auth.qxtAuthChangeKey(other));
            Assert.Equal(0x80000005u, Auth.qxtAuthLogin(key, out status));
            Assert.Equal(AuthenticationStatus.NotDone, status);
            Assert.Equal(0x80000005u, Auth.qxtAuthLogin(key, out status));
            Assert.Equal(AuthenticationStatus.MaxError, status);
            Assert.Equal(0x80000005u, Auth.qxtAuthLogin(other, out status));
            Assert.Equal(AuthenticationStatus.MaxError, status);
        }
    }
}
