using Newtonsoft.Json.Linq;
using pjsua2xamarin;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace TaldeLia.Tests
{
    [Collection("App")]
    public class CallFeatureTests
    {
        /// <summary>A call from the outside world, answered by the program; answers the program's call and the caller's id.</summary>
        static (ActiveCall call, string outside) Answered(string from, string name)
        {
            string outside = App.PbxCall(from, name);
            DataRow row = null;
            Assert.True(App.Wait(() => (row = TelephonyApplication.activeCallData.getRinginCallsData().FirstOrDefault(r => (string)r["RemotePartyNumber"] == from)) != null));
            var call = ActiveCallManager.Instance.GetCall((string)row["CallID"]);
            App.Ui(() => TelephonyApplication.AnswerCallonBtn(call, (string)row["CallID"]));
            Assert.True(App.Wait(() => (string)Leg(outside)["state"] == "talking" && (string)Row(call)["CallState"] == "Talking"));
            return (call, outside);
        }

        static JToken Leg(string callId) => App.PbxCalls().First(c => (string)c["callId"] == callId);

        /// <summary>The PBX's side of the program's call with that far party.</summary>
        static JToken OwnLeg(string far) => App.PbxCalls().Last(c => (string)c["extension"] == "1001" && (string)c["peerNumber"] == far);

        static DataRow Row(ActiveCall call) => TelephonyApplication.activeCallData.getOperatorsCallsData(call.getInfo().callIdString).First();


        // Job 18: with one call held and one answered, the conference button takes the held call back and bridges
        // the two calls' audio both ways; both rows show Conference. The conference transfer then reports that it
        // runs, and hands the two far parties to each other.
        [Fact]
        public void ConferenceBridgesTheHeldAndTheTalkingCall()
        {
            App.HangupAll();
            var (a, ann) = Answered("5550181", "Ann");
            var b = Answered("5550182", "Ben").call;
            Assert.True(App.Wait(() => (string)Row(a)["CallStatus"] == "Hold"));

            App.Call(App.Dash, "btn3partyconf_CLick", null, EventArgs.Empty);

            Assert.True(App.Wait(() => TelephonyApplication.activeCallData.getConferenceCallsData().Length == 2, 8000));
            Assert.Equal("talking", (string)OwnLeg("5550181")["state"]);
            Assert.Contains(b.audioMedia, a.audioMedia.Sinks);
            Assert.Contains(a.audioMedia, b.audioMedia.Sinks);

            Assert.True((bool)App.Call(App.Dash, "transferConferenceCall"));
            Assert.True(App.Wait(() => (string)Leg(ann)["peerNumber"] == "5550182", 8000));
            App.PbxHangup(ann);
            App.HangupAll();
        }

        // Job 19: the Mute button toggles the mute of the chosen Windows microphone; on Break it does nothing.
        [Fact]
        public void MuteButtonTogglesTheMicrophoneExceptOnBreak()
        {
            App.HangupAll();
            var mic = App.Dash.microphonedevice.AudioEndpointVolume;
            bool before = mic.Mute;
            App.Call(App.Dash, "button3_Click", null, EventArgs.Empty);
            Assert.Equal(!before, mic.Mute);
            try
            {
                DashBoard.isBreakPausePressed = true;
                App.Call(App.Dash, "button3_Click", null, EventArgs.Empty);
                Assert.Equal(!before, mic.Mute);
            }
            finally { DashBoard.isBreakPausePressed = false; }
            App.Call(App.Dash, "button3_Click", null, EventArgs.Empty);
            Assert.Equal(before, mic.Mute);
        }

        // Job 20: pad keys during a call go into the dial box and reach the PBX as DTMF.
        [Fact]
        public void PadDigitsDuringACallAreSentAsDtmf()
        {
            App.HangupAll();
            Answered("5550201", "Dora");
            App.Ui(() => App.Field<TextBox>(App.Dash, "textBox1").Text = "");

            foreach (var pad in new[] { "btndail5_Click", "btndailStar_Click", "btndailHash_Click" })
                App.Call(App.Dash, pad, null, EventArgs.Empty);

            Assert.True(App.Wait(() => (string)OwnLeg("5550201")["dtmf"] == "5*#"));
            Assert.Equal("5*#", App.Ui(() => App.Field<TextBox>(App.Dash, "textBox1").Text));
            App.HangupAll();
        }

        // Job 21: F8 sends the EI code loaded from the back end as DTMF into the call.
        [Fact]
        public void F8SendsTheIntrusionCode()
        {
            App.HangupAll();
            Answered("5550211", "Eve");
            Assert.True(App.Wait(() => WebApi.ibe == "*44"));   // the codes load one by one after login
            App.Key(Keys.F8);
            Assert.True(App.Wait(() => (string)OwnLeg("5550211")["dtmf"] == "*44"));
            App.HangupAll();
        }

        /// <summary>Subscribes the operator's park lot as a DSS key (the hidden pplot_ key), runs the body, then removes the key.</summary>
        static void WithParkLot(Action body)
        {
            Assert.True(App.Wait(() => WebApi.cpp == "*70"));
            DatabaseHelper.Instance.addDss("Park Lot 1001", "pplot_1001", "Operator", "Phone").Wait();
            try
            {
                ((Task)App.Call(App.Dash, "loadinitialDSSTocacheBuddy")).Wait();
                App.Call(App.Dash, "GenerateButtons");
                Assert.Contains("pplot_1001", TelephonyApplication.activeBuddy.getBuddies());
                body();
            }
            finally
            {
                App.Ui(() => App.Dash.listBuddy.Remove("pplot_1001"));
                TelephonyApplication.activeBuddy.RemoveBuddy("pplot_1001");
                DatabaseHelper.Instance.removeDss("pplot_1001").Wait();
                ((Task)App.Call(App.Dash, "loadinitialDSSTocacheBuddy")).Wait();
            }
        }

        static DataGridViewRow ParkedRow(string number) => App.Ui(() => App.Field<DataGridView>(App.Dash, "dataGridViewParkedCalls").Rows
            .Cast<DataGridViewRow>().FirstOrDefault(r => (string)r.Cells["Caller Number"].Value == number));

        // Job 22: F11 transfers the talking caller to the park code and the operator's own lot; the PBX parks the
        // caller, and the park lot's Park-In shows the call in the Parked tab; when the caller leaves, the row goes.
        [Fact]
        public void F11ParksTheCallerInTheOperatorsLot()
        {
            App.HangupAll();
            WithParkLot(() =>
            {
                string outside = Answered("5550221", "Pam").outside;

                App.Key(Keys.F11);

                Assert.True(App.Wait(() => (string)Leg(outside)["state"] == "parked"));
                Assert.Equal("1001", (string)Leg(outside)["parkedIn"]);
                Assert.True(App.Wait(() => TelephonyApplication.callSummary.getActiveCalls() == 0));
                Assert.True(App.Wait(() => ParkedRow("5550221") != null, 5000));
                Assert.Equal("Pam", App.Ui(() => ParkedRow("5550221").Cells["Caller Name"].Value));

                App.PbxHangup(outside);
                Assert.True(App.Wait(() => ParkedRow("5550221") == null, 5000));
            });
        }

        // Job 23: a double-click on a parked row dials the caller's number with the parked session's id; the PBX
        // joins the caller to the operator and the lot's Park-Out takes the row away.
        [Fact]
        public void DoubleClickingAParkedRowPicksTheCallerUp()
        {
            App.HangupAll();
            WithParkLot(() =>
            {
                string outside = Answered("5550231", "Paul").outside;
                App.Call(App.Dash, "initiatePark");
                Assert.True(App.Wait(() => ParkedRow("5550231") != null, 8000));

                App.Ui(() =>
                {
                    var row = ParkedRow("5550231");
                    row.Selected = true;
                    App.Call(App.Dash, "dataGridViewParkedCalls_CellDoubleClick", row.DataGridView, new DataGridViewCellEventArgs(0, row.Index));
                });

                Assert.True(App.Wait(() => (string)Leg(outside)["state"] == "talking" && (string)Leg(outside)["peerNumber"] == "1001"));
                Assert.True(App.Wait(() => ParkedRow("5550231") == null, 5000));
                App.HangupAll();
            });
        }
    }
}
