using pjsua2xamarin;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace TaldeLia.Tests
{
    [Collection("App")]
    [Trait("Category", "Exit")]
    public class LogoutTests
    {
        readonly App app;

        public LogoutTests(App app)
        {
            this.app = app;
        }

        // Job 3: the operator logs out from the avatar menu. A wrong password is refused; the right one saves the
        // scratch pad, deletes the user's parked calls, stores "Logout" on the server, hangs up the calls and shows
        // "Logout Successful". That box is left open, since closing it ends the process.
        [Fact]
        public async Task OperatorLogsOutFromTheAvatarMenu()
        {
            string pad = Path.Combine(AppPaths.GetAppDataRoot(), "operator_notepad.txt");
            File.Delete(pad);
            await DatabaseHelper.Instance.ParkCall("Parked Caller", "5550111", "park-1");
            string id = App.PbxCall("5550112", "Last Caller");
            Assert.True(App.Wait(() => TelephonyApplication.activeCallData.getRinginCallsData().Length == 1));
            // Job 12 in a fresh program: the first call answered after log-in reaches the sound devices, with no error box.
            var call = ActiveCallManager.Instance.GetCall((string)TelephonyApplication.activeCallData.getRinginCallsData()[0]["CallID"]);
            App.Call(App.Dash, "buttonAnswer_Click", null, EventArgs.Empty);
            Assert.True(App.Wait(() => call.audioMedia.Sinks.Contains(TelephonyApplication.audMgr.getPlaybackDevMedia())));
            Assert.DoesNotContain(App.Boxes, b => b.Contains("Media device"));
            App.Ui(() => App.Field<Control>(App.Dash, "scratchPad").Text = "call back 5550112");

            SessionTests.Menu(App.Dash, "Logout");
            Assert.True(App.Ui(() => App.Field<Panel>(App.Dash, "logoutPanel").Visible));
            Submit("op12");
            Assert.True(App.SawBox("Invalid Credentials!"));

            App.SetField(app, "closing", true);
            Thread.Sleep(200);
            App.Dash.BeginInvoke((Action)(() => Submit("op123")));
            Assert.True(App.Wait(() => OpenBox().Contains("Logout Successful")));
            Assert.True(App.Wait(() => SessionTests.ServerStatus() == "Logout"));
            Assert.True(App.Wait(() => App.PbxCalls().Any(c => (string)c["callId"] == id && (string)c["state"] == "ended")));
            Assert.Empty(await DatabaseHelper.Instance.FetchParkedCalls());
            Assert.Equal("call back 5550112", File.ReadAllText(pad));
        }

        static void Submit(string password)
        {
            App.Ui(() =>
            {
                App.Field<TextBox>(App.Dash, "txtLogoutPassword").Text = password;
                App.Field<Button>(App.Dash, "btnLogoutSubmit").PerformClick();
            });
        }

        static string OpenBox()
        {
            return App.Ui(() => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm")
                .Select(f => (string)f.GetType().GetField("msgbox_text", App.Any).GetValue(f)).FirstOrDefault() ?? "");
        }
    }
}
