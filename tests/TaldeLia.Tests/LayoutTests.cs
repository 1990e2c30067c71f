using System;
using System.Windows.Forms;
using Xunit;

namespace TaldeLia.Tests
{
    [Collection("App")]
    public class LayoutTests
    {
        // Each role's layout as DashBoard's constructor builds it: the agent gets the dial pad, the portal beside it and
        // six shortcut keys; a manager without showDialer the portal alone at full width; a manager with it and any
        // other role the dial pad and the portal.
        [Theory]
        [InlineData("ROLE_AGENT", false, true, 6)]
        [InlineData("ROLE_MANAGER", false, false, 0)]
        [InlineData("ROLE_MANAGER", true, true, 0)]
        [InlineData("ROLE_USERS", false, true, 0)]
        public void EachRoleGetsItsLayout(string role, bool showDialer, bool dialPad, int shortcutKeys)
        {
            App.HangupAll();
            string was = Login.loginUserRole;
            bool dialer = ConfigureProperties.showDialer;
            DashBoard d = null;
            try
            {
                Login.loginUserRole = role;
                ConfigureProperties.showDialer = showDialer;
                d = App.Ui(() => new DashBoard());
                // The portal loads first, so that nothing of it is left running once the dashboard is gone.
                Assert.True(App.Wait(() => App.Ui(() => App.Field<TextBox>(App.Field<Control>(d, "webView21"), "scriptLog").Text.Contains("postMessage("))));
                App.Ui(() =>
                {
                    var panel = App.Field<Panel>(d, "panel2");
                    var pad = App.Field<Panel>(d, "Dailer");
                    var web = App.Field<Control>(d, "webView21");
                    var keys = App.Field<Panel>(d, "shortcutPanel");
                    Assert.True(panel.Controls.Contains(web));
                    Assert.Equal(dialPad, panel.Controls.Contains(pad));
                    if (dialPad) Assert.True(web.Right <= pad.Left); else Assert.Equal(panel.Size, web.Size);
                    Assert.Equal(shortcutKeys > 0, panel.Controls.Contains(keys));
                    Assert.Equal(shortcutKeys, keys.Controls.Count);
                    Assert.False(panel.Controls.Contains(App.Field<Panel>(d, "callgridPanel")));
                });
            }
            finally
            {
                Login.loginUserRole = was;
                ConfigureProperties.showDialer = dialer;
                if (d != null) App.Ui(d.Dispose);
            }
        }
    }
}
