using pjsua2xamarin;
using pjsua2xamarin.pjsua2;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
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

        // Job 2: a refused REGISTER turns the name red and starts the retry timer, whose next forced registration
        // succeeds once the PBX accepts again; network down shows "Network Down", network up registers again.
        [Fact]
        public void RegistrationRetriesAndRecoversFromNetworkLoss()
        {
            var password = typeof(Account).GetField("password", App.Any);
            int every = ConfigureProperties.RE_REGISTRATION_SECONDS;
            try
            {
                ConfigureProperties.RE_REGISTRATION_SECONDS = 1;
                password.SetValue(TelephonyApplication.acc, "wrong");
                TelephonyApplication.ForcceRegistration(true);
                Assert.True(App.Wait(() => Text(App.Dash, "userName").Color == Color.Red));
                Assert.True(App.Field<bool>(typeof(TelephonyApplication), "_retryRunning"));
                password.SetValue(TelephonyApplication.acc, ConfigureProperties.sippassword);
                Assert.True(App.Wait(() => Text(App.Dash, "userName").Color == Color.Green && !App.Field<bool>(typeof(TelephonyApplication), "_retryRunning")));

                App.Call(typeof(TelephonyApplication), "NetworkStatusChanged", false);
                Assert.True(App.Wait(() => Text(App.Dash, "userStatus") == ("Network Down", Color.Red) && Text(App.Dash, "userName").Color == Color.Red));
                App.Call(typeof(TelephonyApplication), "NetworkStatusChanged", true);
                Assert.True(App.Wait(() => Text(App.Dash, "userStatus").Text == "Available" && Text(App.Dash, "userName").Color == Color.Green));
            }
            finally
            {
                ConfigureProperties.RE_REGISTRATION_SECONDS = every;
                password.SetValue(TelephonyApplication.acc, ConfigureProperties.sippassword);
            }
        }

        // Job 4: the agent's avatar menu sets Manual Dial, Break/Pause (a reason of the break list its login loads)
        // and Start Call; the server stores each (Start Call is followed by Auto Dial) and the dial box opens.
        [Fact]
        public void AgentSetsWorkModeFromTheAvatarMenu()
        {
            AsAgent(ag =>
            {
                Assert.False(App.Ui(() => App.Field<TextBox>(ag, "textBox1").Enabled));
                Menu(ag, "Manual Dial");
                Assert.True(App.Wait(() => ServerStatus() == "Manual Dial"));
                Assert.True(DashBoard.isManualDialPressed && App.Ui(() => App.Field<TextBox>(ag, "textBox1").Enabled));

                ag.btnbreakpause_Click1();
                Assert.True(App.Wait(() => TelephonyApplication.breakList.Contains("Lunch")));
                Menu(ag, "Break/Pause", "Lunch");
                Assert.True(App.Wait(() => ServerStatus() == "Break"));
                Assert.True(DashBoard.isBreakPausePressed && !DashBoard.isManualDialPressed);

                Menu(ag, "Start Call");
                Assert.True(App.Wait(() => ServerStatus() == "Auto Dial"));
                Assert.True(DashBoard.isStartCallPressed && !DashBoard.isBreakPausePressed);
            });
        }

        // Job 6: once a mode is chosen, the agent's status label follows what the server holds for the agent, in
        // yellow; when the back end cannot be reached it says so in red.
        [Fact]
        public void AgentSeesLiveStatus()
        {
            string domain = ConfigureProperties.domain;
            AsAgent(ag =>
            {
                Menu(ag, "Manual Dial");
                Assert.True(App.Wait(() => Text(ag, "userStatus") == ("Manual Dial", Color.Yellow)));
                App.Post("/services/api/v2/agentStatus/create", new { status = "Wrap Up" }, Login.token);
                Assert.True(App.Wait(() => Text(ag, "userStatus") == ("Wrap Up", Color.Yellow)));
                try
                {
                    StopStatusPolling();
                    ConfigureProperties.domain = "127.0.0.1:1";
                    Menu(ag, "Manual Dial");
                    Assert.True(App.Wait(() => Text(ag, "userStatus") == ("Network Unreachable", Color.Red)));
                }
                finally
                {
                    ConfigureProperties.domain = domain;
                }
            });
        }

        // Job 5: Set Status in the operator's avatar menu: each choice is stored on the server and shown in a box and
        // the status label; only Break opens the queue boxes; in Manual an incoming call is declined with 603.
        // While the network monitor reports the network down the menu refuses.
        [Fact]
        public void OperatorSetsWorkModeFromTheAvatarMenu()
        {
            App.HangupAll();
            try
            {
                Menu(App.Dash, "Set Status", "Manual");
                Assert.True(App.SawBox("operator is on Manual Mode"));
                Assert.True(App.Wait(() => ServerStatus() == "Manual Dial"));
                Assert.Equal("Manual", Text(App.Dash, "userStatus").Text);
                string id = App.PbxCall("5550101", "Mode Caller");
                Assert.True(App.Wait(() => App.PbxCalls().Any(c => (string)c["callId"] == id && (string)c["reason"] == "Decline")));

                Menu(App.Dash, "Set Status", "Break");
                Assert.True(App.SawBox("operator is on Break"));
                Assert.True(App.Wait(() => ServerStatus() == "Break"));
                Assert.Equal("Break", Text(App.Dash, "userStatus").Text);
                Assert.True(QueueBoxes(b => b.Enabled));

                App.SetField(NetworkMonitor.Instance, "isNetworkUp", false);
                Menu(App.Dash, "Set Status", "Available");
                Assert.True(App.SawBox("network down"));
                Assert.Equal("Break", Text(App.Dash, "userStatus").Text);
                App.SetField(NetworkMonitor.Instance, "isNetworkUp", true);

                Menu(App.Dash, "Set Status", "Available");
                Assert.True(App.SawBox("operator is on Available"));
                Assert.True(App.Wait(() => ServerStatus() == "Auto Dial", 5000));
                Assert.Equal("Available", Text(App.Dash, "userStatus").Text);
                Assert.True(QueueBoxes(b => !b.Enabled));
            }
            finally
            {
                App.SetField(NetworkMonitor.Instance, "isNetworkUp", true);
                Available();
            }
        }

        // Job 7: on Break the queue boxes post the ticked queues to operatorTiers/add and the server lists only those
        // as active; without a queue map the boxes refuse ("Not Supported!!") and all untick.
        [Fact]
        public void OperatorChoosesQueuesOnBreak()
        {
            var map = TelephonyApplication.queueStatusMap;
            var saved = map.ToList();
            try
            {
                Menu(App.Dash, "Set Status", "Break");
                Assert.True(App.Wait(() => QueueBoxes(b => b.Enabled)));
                App.Ui(() => App.Field<CheckBox>(App.Dash, "atChkBox").Checked = false);
                Assert.True(App.Wait(() => ActiveQueues() == "q_1_AS q_1_AV"));
                App.Ui(() => App.Field<CheckBox>(App.Dash, "atChkBox").Checked = true);
                Assert.True(App.Wait(() => ActiveQueues() == "q_1_AS q_1_AT q_1_AV"));

                map.Clear();
                App.Ui(() => App.Field<CheckBox>(App.Dash, "asChkBox").Checked = false);
                Assert.True(App.SawBox("Not Supported!!"));
                Assert.True(QueueBoxes(b => !b.Checked));
            }
            finally
            {
                foreach (var kv in saved) map[kv.Key] = kv.Value;
                Available();
                App.Dash.fetchOperatorQueueStatus();
                App.Wait(() => QueueBoxes(b => b.Checked));
            }
        }

        // WebApi's 401 path: with a token the server refuses, a mode change still reaches the server, through the
        // refresh token and a new token pair; an EI code asked for with a refused token is stored from the retried
        // reply.
        [Fact]
        public void RefusedTokenIsRefreshedAndTheRequestRetried()
        {
            Assert.True(App.Wait(() => ServerStatus() == "Auto Dial"));   // the login's own status chain is done
            string token = Login.token, refresh = Login.refreshToken;
            try
            {
                Login.token = "expired";
                Menu(App.Dash, "Set Status", "Manual");
                Assert.True(App.Wait(() => ServerStatus() == "Manual Dial"));
                Assert.NotEqual(token, Login.token);
                Assert.NotEqual(refresh, Login.refreshToken);

                WebApi.ibe = "";
                Login.token = "expired";
                TelephonyApplication.webApi.loadActionableCode();
                Assert.True(App.Wait(() => WebApi.ibe == "*44"));
            }
            finally
            {
                Available();
            }
        }

        static DashBoard agent;

        /// <summary>Runs body against an agent dashboard shown the way the agent's login shows it, then puts the
        /// operator's dashboard, role, break list, agent-status poller and mode back. The agent dashboard is built once
        /// and only hidden: every dashboard's GUI thread serves the one static update queue.</summary>
        static void AsAgent(Action<DashBoard> body)
        {
            DashBoard oc = TelephonyApplication.dashBoard;
            var breaks = TelephonyApplication.breakList.ToList();
            try
            {
                Login.loginUserRole = "ROLE_AGENT";
                agent = agent ?? App.Ui(() => new DashBoard());
                TelephonyApplication.dashBoard = agent;
                TelephonyApplication.showDashBoard();
                body(agent);
            }
            finally
            {
                StopStatusPolling();
                Login.loginUserRole = "ROLE_OCADMIN";
                TelephonyApplication.dashBoard = oc;
                TelephonyApplication.breakList.Clear();
                TelephonyApplication.breakList.AddRange(breaks);
                App.Ui(() => agent?.Hide());
                DashBoard.isStartCallPressed = false;
                Available();
            }
        }

        /// <summary>Stops and drops the agent-status poller, which only a first mode choice starts.</summary>
        static void StopStatusPolling()
        {
            App.Ui(() =>
            {
                App.Field<Timer>(typeof(WebApi), "apiTimer")?.Stop();
                App.SetField(typeof(WebApi), "apiTimer", null);
            });
            App.Wait(() => !App.Field<bool>(typeof(WebApi), "isRequestRunning"));
        }

        /// <summary>Puts the operator back in Available mode through the menu and waits for the server to follow.</summary>
        static void Available()
        {
            Menu(App.Dash, "Set Status", "Available");
            App.Wait(() => ServerStatus() == "Auto Dial");
        }

        /// <summary>Opens the avatar menu of the dashboard and clicks the item at the end of the path.</summary>
        internal static void Menu(DashBoard d, params string[] path)
        {
            App.Ui(() =>
            {
                App.Call(d, "userdp_Click", null, EventArgs.Empty);
                var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", App.Any).GetValue(null);
                var menu = strips.Select(w => w.Target).OfType<ContextMenuStrip>().Last(m => m.Visible);
                ToolStripMenuItem item = null;
                var items = menu.Items;
                foreach (string p in path)
                {
                    item = items.OfType<ToolStripMenuItem>().First(i => i.Text == p);
                    items = item.DropDownItems;
                }
                menu.Close();
                item.PerformClick();
            });
        }

        internal static (string Text, Color Color) Text(DashBoard d, string label)
        {
            return App.Ui(() => (App.Field<Label>(d, label).Text, App.Field<Label>(d, label).ForeColor));
        }

        /// <summary>The work status the back end holds for the logged-in user.</summary>
        internal static string ServerStatus()
        {
            return (string)App.Post("/services/api/v2/agent/" + Login.loginUserName, null, Login.token)["data"]["status"];
        }

        static string ActiveQueues()
        {
            var all = App.Post("/services/api/v2/operatorTiers/listAll", null, Login.token)["data"];
            return string.Join(" ", all.Where(q => (bool)q["active"]).Select(q => (string)q["queue"]).OrderBy(q => q));
        }

        static bool QueueBoxes(Func<CheckBox, bool> test)
        {
            return App.Ui(() => new[] { "asChkBox", "atChkBox", "avChkBox" }.All(n => test(App.Field<CheckBox>(App.Dash, n))));
        }
    }
}
