using Newtonsoft.Json.Linq;
using pjsua2xamarin;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TaldeLia.Tests
{
    /// <summary>Jobs 8-17: placing, receiving, answering, ending, holding and transferring calls, and the rules under them.</summary>
    [Collection("App")]
    public class CallTests
    {
        static ActiveCallData Data => TelephonyApplication.activeCallData;
        static DataRow Row(string id) => Data.getOperatorsCallsData(id).FirstOrDefault();
        static string State(string id) => (string)Row(id)?["CallState"];
        static JObject Leg(string id) => (JObject)App.PbxCalls().FirstOrDefault(c => (string)c["callId"] == id);
        static string PbxState(string id) => (string)Leg(id)?["state"];
        static string Text(string control) => App.Ui(() => App.Field<Control>(App.Dash, control).Text);
        static void Click(string handler) => App.Call(App.Dash, handler, null, EventArgs.Empty);

        /// <summary>Ends every call and waits until the call table has let go of them too.</summary>
        static void Idle()
        {
            App.HangupAll();
            Assert.True(App.Wait(() => Data.GetCallCount() == 0));
        }

        /// <summary>The program's own call (its SIP Call-ID, the PBX's id of the client leg) with that party.</summary>
        static string CallWith(string number)
        {
            string id = null;
            Assert.True(App.Wait(() => (id = (string)Data.getRinginCallsData().Concat(Data.getAllCallExceptRinging())
                .FirstOrDefault(r => (string)r["RemotePartyNumber"] == number)?["CallID"]) != null && Leg(id) != null), "no call with " + number);
            return id;
        }

        static string Dial(string number)
        {
            App.Ui(() => App.Field<TextBox>(App.Dash, "textBox1").Text = number);
            Click("btnCall_Click");
            return CallWith(number);
        }

        static string Ring(string from, string queue = null)
        {
            App.PbxCall(from, "Caller " + from, "1001", queue);
            return CallWith(from);
        }

        static string Talk(string from)
        {
            string id = Ring(from);
            Click("buttonAnswer_Click");
            Assert.True(App.Wait(() => State(id) == "Talking" && PbxState(id) == "talking", 5000));
            return id;
        }

        // Job 8: digits in the dial box and the Call button send the PBX an INVITE for that number; the call reaches
        // Talking in the call table and the labels.
        [Fact]
        public void DialPadCallReachesTalking()
        {
            Idle();
            string id = Dial("5550801");
            Assert.Equal("5550801", (string)Leg(id)["peerNumber"]);
            Assert.True(App.Wait(() => State(id) == "Talking" && PbxState(id) == "talking", 6000));
            Assert.True(App.Wait(() => Text("labelContact") == "Talking" && Text("lableContactName").StartsWith("5550801(")));
            Idle();
        }

        // Job 9: R redials the last number; the drop-down lists it, and picking it puts it in the dial box. An agent
        // outside Manual Dial gets no redial, and keeps the Call button.
        [Fact]
        public void RedialAndLastDialledMenu()
        {
            Idle();
            string first = Dial("5550901");
            Idle();
            Click("btndailR_Click");
            Assert.NotEqual(first, CallWith("5550901"));   // a new call to the same number
            Idle();

            Login.loginUserRole = "ROLE_AGENT";
            try
            {
                App.Ui(() => App.Dash.btnCall.Show());
                Click("btndailR_Click");
                Assert.True(App.Ui(() => App.Dash.btnCall.Visible));
                Assert.Equal(0, Data.GetCallCount());
            }
            finally { Login.loginUserRole = "ROLE_OCADMIN"; }

            Click("dropDownbtn_Click");
            App.Ui(() => App.Dash.contextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "5550901").PerformClick());
            Assert.Equal("5550901", Text("textBox1"));
            Click("dropDownbtn_Click");
            App.Ui(() => App.Field<TextBox>(App.Dash, "textBox1").Text = "");
        }

        // Job 10: with video enabled, the video button places a video call whose remote video goes to panel16.
        [Fact]
        public void VideoCallShowsRemoteVideo()
        {
            Idle();
            string shipped = ConfigureProperties.showVideoCall;
            ConfigureProperties.showVideoCall = "true";
            try
            {
                App.Ui(() => App.Field<TextBox>(App.Dash, "textBox1").Text = "5551001");
                Click("btnvideocall_Click");
                string id = CallWith("5551001");
                Assert.True(App.Wait(() => State(id) == "Talking", 6000));
                var call = TelephonyApplication.currentActiveCall;
                Assert.True(App.Wait(() => call.hasVideo && App.Field<long>(call.getInfo().media[1].videoWindow, "Hwnd") == App.Ui(() => App.Field<Panel>(App.Dash, "panel16").Handle.ToInt64())));
            }
            finally
            {
                Idle();
                ConfigureProperties.showVideoCall = shipped;
                TelephonyApplication.isvideoCallPressed = false;
            }
        }

        // Job 11: a queue call rings in: the incoming grid shows it in its type's colour and the summary announces it.
        [Fact]
        public void IncomingQueueCallShowsInTheGrid()
        {
            Idle();
            string id = Ring("5551101", "q_1_AV");
            Assert.Equal("ringing", PbxState(id));
            Assert.True(App.Wait(() => App.Ui(() => App.Field<DataGridView>(App.Dash, "incomingCallGrid").Rows.Cast<DataGridViewRow>()
                .Any(r => r.Visible && Equals(r.Cells["Number"].Value, "5551101") && Equals(r.Cells["Acd"].Value, "AV")
                    && r.DefaultCellStyle.BackColor == System.Drawing.Color.OrangeRed))));
            Assert.True(App.Wait(() => Text("labelContact") == "Incoming Call: 5551101"));
            Idle();
        }

        // Job 12: the Answer button answers the ringing call.
        [Fact]
        public void AnswerButtonAnswers()
        {
            Idle();
            Talk("5551201");
            Assert.True(App.Wait(() => Text("labelContact") == "Talking"));
            Idle();
        }

        // Job 13: Escape ends the talking call (BYE); the End button rejects a ringing one (486).
        [Fact]
        public void EscapeEndsAndEndButtonRejects()
        {
            Idle();
            string talking = Talk("5551301");
            App.Call(App.Dash, "ProcessCmdKey", new Message(), Keys.Escape);
            Assert.True(App.Wait(() => Row(talking) == null && (string)Leg(talking)["reason"] == "BYE"));

            string ringing = Ring("5551302");
            Click("btnEndcall_Click");
            Assert.True(App.Wait(() => Row(ringing) == null && (string)Leg(ringing)["reason"] == "486"));
            Assert.Equal(0, TelephonyApplication.callSummary.getActiveCalls());
        }

        // Job 14: Hold puts the call on hold at the PBX and the active grid shows "Hold"; Unhold resumes it.
        [Fact]
        public void HoldAndUnhold()
        {
            Idle();
            string id = Talk("5551401");
            Click("buttonHold_Click");
            Assert.True(App.Wait(() => PbxState(id) == "held" && (string)Row(id)["CallStatus"] == "Hold"));
            Assert.True(App.Wait(() => App.Ui(() => App.Field<DataGridView>(App.Dash, "activeCallGrid").Rows.Cast<DataGridViewRow>()
                .Any(r => r.Visible && Equals(r.Cells["Number"].Value, "5551401") && Equals(r.Cells["Status"].Value, "Hold")))));
            Click("buttonUnHold_Click");
            Assert.True(App.Wait(() => PbxState(id) == "talking" && (string)Row(id)["CallStatus"] == "Active"));
            Idle();
        }

        // Job 15: F5 drops the consult call still in progress and resumes the held caller.
        [Fact]
        public void F5RetrievesTheHeldCaller()
        {
            Idle();
            string held = Talk("5551501");
            string consult = Dial("5551502");
            Assert.True(App.Wait(() => PbxState(held) == "held" && TelephonyApplication.callSummary.getInProgressCalls() == 1, 3000));
            App.Key(Keys.F5);
            Assert.True(App.Wait(() => Row(consult) == null && PbxState(consult) == "ended" && PbxState(held) == "talking"));
            Idle();
        }

        // Job 16: the blind-transfer button sends the caller to the number in the dial box.
        [Fact]
        public void BlindTransferJoinsTheCallerToTheTarget()
        {
            Idle();
            string id = Talk("5551601");
            string far = (string)Leg(id)["peer"];
            try
            {
                App.Ui(() => App.Field<TextBox>(App.Dash, "textBox1").Text = "5551602");
                Click("btnblindTxfr_Click");
                Assert.True(App.Wait(() => Row(id) == null && (string)Leg(far)["peerNumber"] == "5551602" && (string)Leg(id)["reason"] == "transferred"));
            }
            finally { App.PbxHangup(far); }
        }

        // Job 17: with one caller held and a second call talking, attended transfer joins the two far parties.
        [Fact]
        public void AttendedTransferJoinsHeldAndTalkingParties()
        {
            Idle();
            string held = Talk("5551701");
            string far = (string)Leg(held)["peer"];
            try
            {
                string consult = Dial("5551702");
                Assert.True(App.Wait(() => PbxState(held) == "held" && State(consult) == "Talking", 6000));
                Click("btn2_Click");
                Assert.True(App.Wait(() => (string)Leg(far)["peerNumber"] == "5551702" && Row(held) == null && Row(consult) == null));
            }
            finally { App.PbxHangup(far); }
        }

        // MakeCall refuses to dial while on Break, and refuses a number that is already being dialled.
        [Fact]
        public void MakeCallRefusesOnBreakAndRepeats()
        {
            Idle();
            int before = App.PbxCalls().Count;
            DashBoard.isBreakPausePressed = true;
            try { TelephonyApplication.MakeCall("5551801", false, null, null, "", ""); }
            finally { DashBoard.isBreakPausePressed = false; }

            Dial("5551802");
            TelephonyApplication.MakeCall("5551802", false, null, null, "", "");
            System.Threading.Thread.Sleep(500);
            var made = App.PbxCalls().Skip(before).Where(c => (string)c["direction"] == "outside").Select(c => (string)c["number"]);
            Assert.Equal(new[] { "5551802" }, made);
            Idle();
        }

        // An incoming call is declined with 603 in Manual or Break mode, and with 486 in single mode while a call is up.
        [Fact]
        public void IncomingCallDeclinedByMode()
        {
            Idle();
            bool single = ConfigureProperties.singlemode;
            try
            {
                DashBoard.isManualDialPressed = true;
                Assert.Equal("603", Declined(App.PbxCall("5551901", "Manual")));
                DashBoard.isManualDialPressed = false;
                DashBoard.isBreakPausePressed = true;
                Assert.Equal("603", Declined(App.PbxCall("5551902", "Break")));
                DashBoard.isBreakPausePressed = false;

                ConfigureProperties.singlemode = true;
                Talk("5551903");
                Assert.Equal("486", Declined(App.PbxCall("5551904", "Single")));
            }
            finally
            {
                DashBoard.isManualDialPressed = DashBoard.isBreakPausePressed = false;
                ConfigureProperties.singlemode = single;
                Idle();
            }
        }

        /// <summary>Waits for the PBX's leg to the program for the outside caller (created right after it) to end; its reason.</summary>
        static string Declined(string outsideId)
        {
            string reason = null;
            App.Wait(() =>
            {
                var all = App.PbxCalls();
                int i = all.ToList().FindIndex(c => (string)c["callId"] == outsideId);
                return (string)all[i + 1]["state"] == "ended" && (reason = (string)all[i + 1]["reason"]) != null;
            }, 5000);
            return reason;
        }

        // F9 answers the urgent AV call before an earlier plain one; answering the other (double-click on its row)
        // holds the first; the call table and the counts follow, and a held caller hanging up clears its row.
        [Fact]
        public void CallRowsFollowAnswerHoldAndHangup()
        {
            Idle();
            string plain = Ring("5552001");
            string urgent = Ring("5552002", "q_1_AV");
            Assert.Equal(new[] { plain, urgent }, Data.getRinginCallsData().Select(r => (string)r["CallID"]));
            App.Key(Keys.F9);
            Assert.True(App.Wait(() => State(urgent) == "Talking" && PbxState(urgent) == "talking"));
            Assert.Equal(plain, (string)Data.getRinginCallsData().Single()["CallID"]);

            Assert.True(App.Wait(() => App.Ui(() => App.Field<DataGridView>(App.Dash, "incomingCallGrid").Rows[0].Cells["CallID"].Value as string) == plain));
            App.Call(App.Dash, "incomingCallGrid_CellDoubleClick", null, new DataGridViewCellEventArgs(0, 0));
            Assert.True(App.Wait(() => State(plain) == "Talking" && PbxState(urgent) == "held"));
            Assert.True(App.Wait(() => (string)Data.getHoldCallsData().Single()["CallID"] == urgent));
            Assert.Equal(plain, (string)Data.getActualTalkingCall().Single()["CallID"]);
            Assert.Empty(Data.getRinginCallsData());
            Assert.True(App.Wait(() => TelephonyApplication.callSummary.answeredCalls() == 1 && TelephonyApplication.callSummary.getCallsOnHold() == 1));

            App.PbxHangup(urgent);
            Assert.True(App.Wait(() => Row(urgent) == null && Data.getHoldCallsData().Length == 0 && TelephonyApplication.callSummary.getActiveCalls() == 1));
            Idle();
        }
    }
}
