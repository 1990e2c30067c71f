using pjsua2xamarin;
using System.Linq;
using Xunit;

namespace TaldeLia.Tests
{
    [Collection("App")]
    public class SessionTests
    {
        // Job 1: the start form logs in against the back end, fills the statics and starts the SIP stack, which
        // registers with the PBX; the operator layout shows.
        [Fact]
        public void LogInStartsTheStackAndRegisters()
        {
            Assert.Equal("ROLE_OCADMIN", Login.loginUserRole);
            Assert.Equal("1001", Login.loginExtension);
            Assert.False(string.IsNullOrEmpty(Login.token));
            Assert.True(TelephonyApplication.acc.getInfo().regIsActive);
            Assert.True(App.Ui(() => App.Field<System.Windows.Forms.Panel>(App.Dash, "tabDSSPanel") != null));
        }
    }
}
