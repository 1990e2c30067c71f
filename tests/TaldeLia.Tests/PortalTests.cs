using log4net;
using log4net.Appender;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using pjsua2xamarin;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TaldeLia.Tests
{
    [Collection("App")]
    public class PortalTests
    {
        readonly App app;

        public PortalTests(App app) { this.app = app; }

        // The start form shares the dashboards' UI thread and keeps its handle while another role's dashboard is in place.
        T Ui<T>(Func<T> f) => (T)App.OnUi(app.LoginForm, f);
        void Ui(Action a) => App.OnUi(app.LoginForm, a);

        static Control Web(DashBoard d) => App.Field<Control>(d, "webView21");

        /// <summary>What the stand-in browser keeps: the address, the page text and the log of scripts run in the page.</summary>
        string Browser(DashBoard d, string box) => Ui(() => App.Field<TextBox>(Web(d), box).Text);

        /// <summary>The page posts a message (window.chrome.webview.postMessage): typed into the stand-in's box, Enter sends it.</summary>
        void PagePosts(DashBoard d, string json) => Ui(() =>
        {
            var box = App.Field<TextBox>(Web(d), "message");
            box.Text = json.Replace('\'', '"');
            // A key goes first to the focused control's ProcessCmdKey, then up to the form's (WM_KEYDOWN).
            var enter = Message.Create(box.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
            box.PreProcessMessage(ref enter);
        });

        /// <summary>The operator's portal: the web view the conference page shows, set up as the toggle sets it up.</summary>
        DashBoard OperatorPortal()
        {
            if (Ui(() => App.Field<object>(Web(App.Dash), "CoreWebView2")) == null) App.Call(App.Dash, "webView21_webview");
            Assert.True(App.Wait(() => Browser(App.Dash, "scriptLog").Contains("postMessage(")));
            return App.Dash;
        }

        /// <summary>Another role's dashboard, built and given its audio devices as Login does, in place of the operator's
        /// where the telephony code looks for it; afterwards the calls, the operator's dashboard and the role are put back.</summary>
        void AsRole(string role, Action<DashBoard> test)
        {
            App.HangupAll();
            DashBoard oc = App.Dash, d = null;
            string was = Login.loginUserRole;
            try
            {
                Login.loginUserRole = role;
                d = Ui(() => new DashBoard());
                Ui(() => d.FetchAvailableDefaultAudioDevice());
                TelephonyApplication.dashBoard = d;
                Assert.True(App.Wait(() => Browser(d, "scriptLog").Contains("postMessage(")), "the portal did not load");
                test(d);
            }
            finally
            {
                App.HangupAll();
                TelephonyApplication.dashBoard = oc;
                Login.loginUserRole = was;
                if (d != null) Ui(d.Dispose);
            }
        }

        /// <summary>The program's own side of its latest call to that number, as the PBX saw it.</summary>
        static JToken OwnLeg(string number) =>
            App.PbxCalls().LastOrDefault(c => (string)c["extension"] == Login.loginExtension && (string)c["peerNumber"] == number);

        static JToken Leg(string callId) => App.PbxCalls().First(c => (string)c["callId"] == callId);

        // Job 40: a non-operator role's portal opens http://domain/embedded/ (a manager's at 0.8 zoom) and, once the
        // page is loaded, gets the login reply's data posted to it.
        [Fact]
        public void PortalOpensTheEmbeddedPageAndGetsTheLoginData()
        {
            AsRole("ROLE_MANAGER", d =>
            {
                Assert.Equal($"http://{ConfigureProperties.domain}/embedded/", Browser(d, "address"));
                Assert.Contains("Agent portal", Browser(d, "page"));
                Assert.Contains("window.parent.postMessage(" + JsonConvert.SerializeObject(Login.DataToSend) + ", '*');", Browser(d, "scriptLog"));
                Assert.Equal(0.8, Ui(() => App.Field<double>(Web(d), "ZoomFactor")));
            });
        }

        // Job 40 (operator): the conference toggle swaps the call grids for the conference calendar and back.
        [Fact]
        public void ConferenceToggleSwapsTheGridsForTheCalendar()
        {
            App.HangupAll();
            var d = App.Dash;
            Func<string, bool> shown = name => Ui(() => App.Field<Panel>(d, "panel2").Controls.Contains(App.Field<Control>(d, name)));
            try
            {
                App.Call(d, "showConferncePage_click", null, EventArgs.Empty);
                Assert.True(shown("webView21"));
                Assert.False(shown("callgridPanel"));
                Assert.True(App.Wait(() => Browser(d, "page").Contains("Conference calendar")));
                Assert.Equal($"http://{ConfigureProperties.domain}/loginwithkey/uc.conference.calendar", Browser(d, "address"));

                App.Call(d, "showConferncePage_click", null, EventArgs.Empty);
                Assert.True(shown("callgridPanel"));
                Assert.True(shown("tabContactgridPanel"));
                Assert.False(shown("webView21"));
            }
            finally
            {
                if (App.Field<bool>(d, "isConferencePage")) App.Call(d, "showConferncePage_click", null, EventArgs.Empty);
            }
        }

        // Job 40 rule: with the ssl setting on, the operator's conference calendar is asked for over https too. The
        // second operator dashboard is only hidden afterwards, as its threads serve the shared update queues.
        [Fact]
        public void WithSslTheOperatorsCalendarIsAskedForOverHttps()
        {
            string ssl = ConfigureProperties.ssl;
            DashBoard d = null;
            try
            {
                ConfigureProperties.ssl = "on";
                d = Ui(() => new DashBoard());
                App.Call(d, "webView21_webview");
                Assert.True(App.Wait(() => Browser(d, "address") == $"https://{ConfigureProperties.domain}/loginwithkey/uc.conference.calendar"));
            }
            finally
            {
                ConfigureProperties.ssl = ssl;
                if (d != null) Ui(d.Hide);
            }
        }

        // Job 41: each portal message becomes a call whose INVITE carries the SIP headers getPRM adds for its kind.
        [Theory]
        [InlineData("{'EventType':'DSS Call','Data':'5550142'}", "5550142")]
        [InlineData("{'EventType':'GroupCall','Data':{'Number':'5550143','Name':'Yard'}}", "5550143", "X-DISPATCHER: true")]
        [InlineData("{'EventType':'Broadcast Call','Data':{'BroadcastNumber':'5550144','UserList':'1002,1003'}}", "5550144", "X-Pa-Broadcast: true", "X-Pa-List: 1002,1003")]
        [InlineData("{'EventType':'PublicEmergency','Data':'5550145'}", "5550145", "X-Public-Emergency: 5550145")]
        [InlineData("{'EventType':'RecordingAnnouncement','Data':{'Number':'5550146','Name':'Sales','Type':'department'}}", "5550146", "X-Ec-Broadcast: true", "X-Dept: Sales", "X-BrodcastRecordUUID: {uuid}")]
        [InlineData("{'EventType':'Conference Call','Data':{'Number':'5550147','Name':'Board','accessCode':'4321','isVideoCall':'false'}}", "5550147", "X-Conferencecall: 4321")]
        public void PortalMessagePlacesACallWithItsHeaders(string message, string number, params string[] headers)
        {
            App.HangupAll();
            var d = OperatorPortal();
            try
            {
                PagePosts(d, message);
                JToken leg = null;
                Assert.True(App.Wait(() => (leg = OwnLeg(number)) != null), "no INVITE for " + number);
                string uuid = TelephonyApplication.currentCall.uuid;
                Assert.Equal(headers.Select(h => h.Replace("{uuid}", uuid)), leg["headers"].Select(h => (string)h).Where(h => h.StartsWith("X-")));
            }
            finally { App.HangupAll(); }
        }

        // Job 41: "Drag and Drop Call" blind-transfers the current call to the dropped number.
        [Fact]
        public void DragAndDropTransfersTheCurrentCall()
        {
            App.HangupAll();
            var d = OperatorPortal();
            try
            {
                PagePosts(d, "{'EventType':'DSS Call','Data':'5550151'}");
                Assert.True(App.Wait(() => (bool)OwnLeg("5550151")["answered"], 10000));
                string own = (string)OwnLeg("5550151")["callId"];
                PagePosts(d, "{'EventType':'Drag and Drop Call','Data':'5550152'}");
                Assert.True(App.Wait(() => (string)Leg(own)["reason"] == "transferred"));
                Assert.Contains(App.PbxCalls(), c => (string)c["number"] == "5550151" && (string)c["peerNumber"] == "5550152");
            }
            finally { App.HangupAll(); }
        }

        // Job 41 rule: an agent's portal "Call" is dialled only in Manual mode, and the dial is posted back to the page.
        [Fact]
        public void AgentDialsFromThePortalOnlyInManualMode()
        {
            bool manual = DashBoard.isManualDialPressed;
            AsRole("ROLE_AGENT", d =>
            {
                try
                {
                    DashBoard.isManualDialPressed = false;
                    PagePosts(d, "{'EventType':'Call','Data':'5550181'}");
                    DashBoard.isManualDialPressed = true;
                    PagePosts(d, "{'EventType':'Call','Data':'5550182'}");
                    Assert.True(App.Wait(() => OwnLeg("5550182") != null));
                    Assert.Null(OwnLeg("5550181"));
                    Assert.True(App.Wait(() => Browser(d, "scriptLog").Contains("{\"EventType\":\"dialCallData\",\"Data\":{\"Item1\":true,\"Item2\":\"5550182\"}}")));
                }
                finally { DashBoard.isManualDialPressed = manual; }
            });
        }

        // Job 42: an agent's incoming call pops the page's form (openPopup, incomingCallData), the hang-up tells it
        // (disconnectCallData), and the form's save in Start Call mode sets the agent available at the server.
        [Fact]
        public void AgentScreenPopAndDisposition()
        {
            bool startCall = DashBoard.isStartCallPressed;
            AsRole("ROLE_AGENT", d =>
            {
                try
                {
                    string far = App.PbxCall("5550161", "Sam");
                    Assert.True(App.Wait(() => Browser(d, "scriptLog").Contains("{\"EventType\":\"incomingCallData\",\"Data\":{\"Item1\":true,\"Item2\":\"5550161")));
                    Assert.Contains("{\"EventType\":\"openPopup\",\"Data\":{\"Item1\":true,\"Item2\":\"5550161", Browser(d, "scriptLog"));
                    App.PbxHangup(far);
                    Assert.True(App.Wait(() => Browser(d, "scriptLog").Contains("{\"EventType\":\"disconnectCallData\",\"Data\":{\"Value\":false}}")));

                    App.Post("/services/api/v2/agentStatus/create", new { status = "Break" }, Login.token);
                    DashBoard.isStartCallPressed = true;
                    PagePosts(d, "{'EventType':'disposition form save','Data':{}}");
                    Assert.True(App.Wait(() => (string)App.Post("/services/api/v2/agent/" + Login.loginUserName, null, Login.token)["data"]["status"] == "Auto Dial", 8000));
                }
                finally { DashBoard.isStartCallPressed = startCall; }
            });
        }

        // Job 43: a manager's ConnectBarging dials the agent with X-operatordialinbargin and sends the Type as DTMF
        // once answered; DisConnectBarging ends the call and the page is told the session ended.
        [Fact]
        public void ManagerBargesInAndOut()
        {
            AsRole("ROLE_MANAGER", d =>
            {
                PagePosts(d, "{'EventType':'ConnectBarging','Data':{'ContactNumber':'5550171','SessionUuid':'sess-71','Type':'2'}}");
                Assert.True(App.Wait(() => OwnLeg("5550171") != null));
                var leg = OwnLeg("5550171");
                Assert.Contains("X-operatordialinbargin: 5550171", leg["headers"].Select(h => (string)h));
                Assert.True(App.Wait(() => ((string)Leg((string)leg["callId"])["dtmf"]).StartsWith("2"), 10000));

                PagePosts(d, "{'EventType':'DisConnectBarging','Data':'sess-71'}");
                Assert.True(App.Wait(() => (string)Leg((string)leg["callId"])["state"] == "ended"));
                Assert.True(App.Wait(() => Browser(d, "scriptLog").Contains("{\"EventType\":\"DisConnectBargingCall\",\"Data\":{\"Value\":\"sess-71\"}}")));
            });
        }

        // Job 44: the Activity button shows and hides the activity list.
        [Fact]
        public void ActivityButtonTogglesTheActivityList()
        {
            App.HangupAll();
            var list = App.Ui(() => App.Field<ListBox>(App.Dash, "listBox1"));
            Func<bool> click = () => App.Ui(() => { App.Field<Button>(App.Dash, "userActivity").PerformClick(); return list.Visible; });
            Assert.True(click());
            Assert.False(click());
        }

        // Job 45: the old panel's Contacts and DSS buttons swap their panels, and its Resync menu has the back end
        // reload its configuration.
        [Fact]
        public void OldPanelButtonsAndResync()
        {
            App.HangupAll();
            var d = App.Dash;
            Func<string, bool> visible = name => App.Field<Panel>(d, name).Visible;
            try
            {
                Assert.True(App.Ui(() => { App.Field<Button>(d, "Contactsall").PerformClick(); return visible("contactspanal") && !visible("dsspanal"); }));
                Assert.True(App.Ui(() => { App.Field<Button>(d, "btnDSS").PerformClick(); return visible("dsspanal"); }));
            }
            finally { App.Ui(() => { App.Field<Panel>(d, "contactspanal").Hide(); App.Field<Panel>(d, "dsspanal").Hide(); }); }

            string log = ((FileAppender)LogManager.GetRepository().GetAppenders().First(a => a is FileAppender)).File;
            Func<int> reloads = () =>
            {
                using (var r = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return r.ReadToEnd().Split('\n').Count(l => l.Contains("resyncAPIAsync response:") && l.Contains("Configuration reloaded"));
            };
            int before = reloads();
            // The Resync item of the menu button2 opens: the menu's click runs the handler below.
            App.Call(d, "ContextMenuStrip1_Click", null, EventArgs.Empty);
            Assert.True(App.Wait(() => reloads() > before));
        }
    }
}
