/*
 * Keeps the dashboard's dial pad and call-control strip in step with the telephony state, and
 * handles keypad input. showdail reads textBox1 and the call counters from
 * TelephonyApplication.callSummary, along with the form flags isStartCallPressed,
 * isBreakPausePressed and isManualDialPressed and the login role. From these it chooses which call
 * buttons are visible and where they sit in the strip. Each keypad handler appends its symbol to
 * textBox1 and, while a connected call exists, sends the same symbol as DTMF. The other members
 * start and stop durationTimer, queue a mute update, post data into webView21, and swap panels.
 */
using log4net;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using pjsua2xamarin;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// Chooses one layout from a fixed-order if/else chain, so the first matching condition
        /// wins. Buttons a branch does not touch keep their previous visibility and position. The
        /// calling argument only matters in the final else block. For example, with no active
        /// calls, textBox1 holding "123" and enabled, no start-call or break flag set, and
        /// showVideoCall equal to "true", the second branch puts the video button at x 136 and the
        /// call button at x 186.
        /// </summary>
        private void showdail(int calling)
        {
            // Idle pad with nothing typed: every call-control button is hidden.
            if (String.IsNullOrEmpty(textBox1.Text) && pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() == 0)
            {
                btnCall.Hide();
                btnEndcall.Hide();
                btnMute.Hide();
                btnHold.Hide();
                btnUnHold.Hide();
                btn3partyconf.Hide();
                btnblindTxfr.Hide();
                btnattendTxfr.Hide();
                buttonAnswer.Hide();
                btnvideocall.Hide();
            }
            else if (pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() == 0 && !String.IsNullOrEmpty(textBox1.Text) && textBox1.Enabled && !isStartCallPressed && !isBreakPausePressed)
            {
                // The call button moves right when the video button takes the slot to its left.
                // Without video it sits alone at x 166.
                if (string.Equals(ConfigureProperties.showVideoCall, "true"))
                {
                    btnvideocall.Location = new Point(136, 0);
                    btnvideocall.Show();
                    btnCall.Location = new Point(186, 0);
                }
                else
                {
                    btnCall.Location = new Point(166, 0);
                }
                // Reduces to "role is not ROLE_AGENT, or isManualDialPressed": non-agents can
                // always dial a typed number, while agents need the manual-dial flag.
                if (Login.loginUserRole != "ROLE_AGENT" || (Login.loginUserRole == "ROLE_AGENT" && isManualDialPressed))
                { btnCall.Show(); }
                
            }
            else if (pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() > 0 && !String.IsNullOrEmpty(textBox1.Text) && !isBreakPausePressed)
            {
                if (string.Equals(ConfigureProperties.showVideoCall, "true"))
                {
                    btnvideocall.Location = new Point(10, 0);
                    btnvideocall.Show();
                }
                
                // A new call is ringing while another is already answered. The strip offers dial,
                // mute, hold, blind transfer and end, but not conference or attended transfer.
                if (pjsua2xamarin.TelephonyApplication.callSummary.getRingingCalls() > 0 && pjsua2xamarin.TelephonyApplication.callSummary.answeredCalls() > 0)
                {
                    btnCall.Location = new Point(60, 0);
                    btnCall.Show();
                    btnMute.Location = new Point(110, 0);
                    btnMute.Show();
                    btnHold.Location = new Point(160, 0);
                    btnHold.Show();
                    btnUnHold.Location = new Point(160, 0);
                    btnUnHold.Show();
                    btnblindTxfr.Location = new Point(208, 0);
                    btnblindTxfr.Show();
                    btnEndcall.Location = new Point(258, 0);
                    btnEndcall.Show();
                    btnattendTxfr.Hide();
                    btn3partyconf.Hide();
                }
                else if (pjsua2xamarin.TelephonyApplication.callSummary.getRingingCalls() > 0 && pjsua2xamarin.TelephonyApplication.callSummary.answeredCalls() == 0 && !isStartCallPressed)
                {
                    btnCall.Location = new Point(110, 0);
                    btnCall.Show();
                    buttonAnswer.Location = new Point(160, 0);
                    buttonAnswer.Show();
                    btnMute.Hide();
                    btnHold.Hide();
                    btnUnHold.Hide();
                    btnblindTxfr.Hide();
                    btnEndcall.Location = new Point(208, 0);
                    btnEndcall.Show();
                    btnattendTxfr.Hide();
                    btn3partyconf.Hide();
                }
                else if (pjsua2xamarin.TelephonyApplication.callSummary.getRingingCalls() > 0 && pjsua2xamarin.TelephonyApplication.callSummary.answeredCalls() == 0 && isStartCallPressed)
                {
                    btnCall.Hide();
                    buttonAnswer.Location = new Point(160, 0);
                    buttonAnswer.Show();
                    btnMute.Hide();
                    btnHold.Hide();
                    btnUnHold.Hide();
                    btnblindTxfr.Hide();
                    btnEndcall.Hide();
                    btnattendTxfr.Hide();
                    btn3partyconf.Hide();
                }
                else if (pjsua2xamarin.TelephonyApplication.callSummary.answeredCalls() > 0 && pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() > 0 && pjsua2xamarin.TelephonyApplication.callSummary.getCallsOnHold() > 0)
                {
                    btnCall.Location = new Point(10, 0);
                    btnCall.Show();
                    btn3partyconf.Location = new Point(60, 0);
                    btn3partyconf.Show();
                    btnattendTxfr.Location = new Point(110, 0);
                    btnattendTxfr.Show();
                    btnMute.Location = new Point(160, 0);
                    btnMute.Show();
                    btnHold.Location = new Point(208, 0);
                    btnHold.Show();
                    btnUnHold.Hide();
                    btnblindTxfr.Location = new Point(258, 0);
                    btnblindTxfr.Show();
                    btnEndcall.Location = new Point(308, 0);
                    btnEndcall.Show();
                }
                else if (pjsua2xamarin.TelephonyApplication.callSummary.answeredCalls() > 0 && pjsua2xamarin.TelephonyApplication.callSummary.getCallsOnHold() == 0)
                {
                    btnCall.Location = new Point(60, 0);
                    btnCall.Show();
                    btnMute.Location = new Point(110, 0);
                    btnMute.Show();
                    btnHold.Location = new Point(160, 0);
                    btnHold.Show();
                    btnblindTxfr.Location = new Point(210, 0);
                    btnblindTxfr.Show();
                    btnEndcall.Location = new Point(260, 0);
                    btnEndcall.Show();
                }
                else if (pjsua2xamarin.TelephonyApplication.callSummary.answeredCalls() == 0 && pjsua2xamarin.TelephonyApplication.callSummary.getCallsOnHold() > 0)
                {
                    btnCall.Location = new Point(60, 0);
                    btnCall.Show();
                    btnMute.Location = new Point(110, 0);
                    btnMute.Show();
                    btnUnHold.Location = new Point(160, 0);
                    btnUnHold.Show();
                    btnHold.Hide();
                    btnblindTxfr.Location = new Point(210, 0);
                    btnblindTxfr.Show();
                    btnEndcall.Location = new Point(260, 0);
                    btnEndcall.Show();

                }
            }
            else
            {
                // One call that is still being set up, or any positive calling argument with
                // exactly one active call, gives the outgoing layout: only end call, centred at x
                // 166.
                if ((pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() == 1 && (pjsua2xamarin.TelephonyApplication.callSummary.getInProgressCalls() == 1 || calling > 0)))
                {
                    btnEndcall.Location = new Point(166, 0);
                    btnEndcall.Show();
                    btnCall.Hide();
                    btnvideocall.Hide();
                    btnMute.Hide();
                    btnHold.Hide();
                    btnattendTxfr.Hide();
                    btn3partyconf.Hide();
                    btnvideocall.Hide();
                    btnCall.Hide();
                    btnblindTxfr.Hide();
                }
                else if ((pjsua2xamarin.TelephonyApplication.callSummary.answeredCalls() == 1) && String.IsNullOrEmpty(textBox1.Text))
                {
                    btnCall.Hide();
                    btnMute.Location = new Point(108, 0);
                    btnMute.Show();
                    btnHold.Location = new Point(158, 0);
                    btnHold.Show();
                    // Conference and attended transfer appear only when more than one call is
                    // active and at least one is held. End call then moves to x 258 to make room.
                    if ((pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() > 1) && (pjsua2xamarin.TelephonyApplication.callSummary.getCallsOnHold() > 0))
                    {
                        // Once the conference button has been pressed, it stays hidden for this
                        // layout.
                        if (isbtn3partyconfPressed) { btn3partyconf.Hide(); }
                        else
                        {
                            btn3partyconf.Location = new Point(62, 0);
                            btn3partyconf.Show();
                        }
                        btnattendTxfr.Location = new Point(208, 0);
                        btnattendTxfr.Show();
                        btnEndcall.Location = new Point(258, 0);
                        btnvideocall.Hide();
                    }
                    else
                    {
                        btnEndcall.Location = new Point(208, 0);
                        btnattendTxfr.Hide();
                        btn3partyconf.Hide();
                        btnCall.Hide();
                        btnvideocall.Hide();
                        btnblindTxfr.Hide();
                    }
                    btnEndcall.Show();
                    buttonAnswer.Hide();
                }
                else if ((pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() == 1) && (pjsua2xamarin.TelephonyApplication.callSummary.getRingingCalls() == 1))
                {
                    btnEndcall.Location = new Point(176, 0);
                    // Agents get only the answer button, at x 166. Other roles get answer at x 126
                    // and end call beside it at x 176.
                    if (Login.loginUserRole == "ROLE_AGENT")
                    {
                        buttonAnswer.Location = new Point(166, 0);
                        btnEndcall.Hide();
                    }
                    else
                    {
                        buttonAnswer.Location = new Point(126, 0);
                        btnEndcall.Show();
                    }
                    buttonAnswer.Show();
                    btnMute.Hide();
                    btnHold.Hide();
                    btnattendTxfr.Hide();
                    btn3partyconf.Hide();
                    btnvideocall.Hide();
                    btnCall.Hide();
                    btnblindTxfr.Hide();
                }
                else if ((pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() == 1) && (pjsua2xamarin.TelephonyApplication.callSummary.getCallsOnHold() == 0))
                {
                    btnMute.Location = new Point(108, 0);
                    btnMute.Show();
                    btnHold.Location = new Point(158, 0);
                    btnHold.Show();

                    btnEndcall.Location = new Point(208, 0);
                    btnattendTxfr.Hide();
                    btn3partyconf.Hide();
                    btnCall.Hide();
                    btnattendTxfr.Hide();
                    btnvideocall.Hide();
                    btnblindTxfr.Hide();
                    btn3partyconf.Hide();
                }
                else if ((pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() == 1) && (pjsua2xamarin.TelephonyApplication.callSummary.getCallsOnHold() == 1))
                {
                    if (!String.IsNullOrEmpty(textBox1.Text) )
                    {
                        btnCall.Location = new Point(60, 0);
                        btnCall.Show(); 
                    }
                    else
                    {
                        btnCall.Hide();
                    }
                    btnMute.Location = new Point(108, 0);
                    btnMute.Show();
                    btnHold.Hide();
                    btnUnHold.Location = new Point(158, 0);
                    btnUnHold.Show();
                    btnEndcall.Location = new Point(208, 0);
                    btnattendTxfr.Hide();
                    btn3partyconf.Hide();
                    btnCall.Hide();
                    btnattendTxfr.Hide();
                    btnvideocall.Hide();
                    btnblindTxfr.Hide();
                    btn3partyconf.Hide();
                }
                else if ((pjsua2xamarin.TelephonyApplication.callSummary.getActiveCalls() > 0) && (pjsua2xamarin.TelephonyApplication.callSummary.getCallsOnHold() > 0) && String.IsNullOrEmpty(textBox1.Text) && (pjsua2xamarin.TelephonyApplication.callSummary.answeredCalls() == 0))
                {
                    btnMute.Location = new Point(108, 0);
                    btnMute.Show();
                    btnEndcall.Location = new Point(208, 0);

                    // An agent with exactly two held calls is offered unhold. Every other case
                    // gets hold in the same x 158 slot.
                    if ((Login.loginUserRole == "ROLE_AGENT") &&  (pjsua2xamarin.TelephonyApplication.callSummary.getCallsOnHold() == 2))
                    {
                        btnUnHold.Location = new Point(158, 0);
                        btnUnHold.Show();
                        btnattendTxfr.Hide();
                    }
                    else
                    {
                        btnattendTxfr.Hide();
                        btnHold.Location = new Point(158, 0);
                        btnHold.Show();
                        
                    }
                    btn3partyconf.Hide();
                    btnCall.Hide();
                    btnvideocall.Hide();
                    btnblindTxfr.Hide();
                    btn3partyconf.Hide();
                }
            }
        }
        /// <summary>
        /// Serialises the argument with Json.NET and runs it as a postMessage call inside the
        /// WebView2 page, so the page's message listener receives it as an object.
        /// </summary>
        private async void dispositionFormOpen(dynamic DataToReceive)

        {

            // The method is async void, so this catch is the only place errors from serialisation
            // or from the awaited script call are handled. They are shown to the user in a message
            // box.
            try

            {
                // The JSON text is spliced directly into the script as a JavaScript object
                // literal, not as a quoted string.
                string DataToForm = JsonConvert.SerializeObject(DataToReceive);



                // Ensure WebView2 is ready

                if (webView21.CoreWebView2 != null)

                {

                    // The '*' target origin lets the message be delivered whatever origin the page
                    // has.
                    string script = "window.parent.postMessage(" + DataToForm + ", '*');";



                    // Execute the JavaScript

                    await webView21.CoreWebView2.ExecuteScriptAsync(script);
                }

                else

                {

                    // CoreWebView2 stays null until the control's WebView2 environment has
                    // finished initialising, so a call made earlier does nothing except show this
                    // message.
                    MessageBox.Show("WebView2 is not initialized.");

                }

            }

            catch (Exception ex)

            {

                MessageBox.Show("Failed to send data to the web app: " + ex.Message);

            }

        }
        /// <summary>
        /// Starts the call timer and records connectionStartTime, which durationTimer's tick
        /// handler can measure against.
        /// </summary>
        private void startDuration()
        {
            try
            {
                // The Enabled guard means a repeated call during the same connection keeps the
                // original start time instead of resetting it.
                if (!durationTimer.Enabled)
                {
                    connectionStartTime = DateTime.Now;
                    durationTimer.Start();
                }
            }
            catch (Exception ex) { log.Error("Error in StartDuration thread Error:" + ex); }
            


        }
        /// <summary>
        /// Stops the timer and blanks the duration label. Because Enabled is false afterwards, the
        /// next startDuration records a fresh start time.
        /// </summary>
        private void stopDuration()
        {
            try
            {
                durationTimer.Enabled = false;
                durationTimer.Stop();
                duration.Text = "";
            }

            catch (Exception ex) { log.Error("Error in StopDuration thread Error:" + ex); }
           

        }
        /// <summary>
        /// Passes a delegate to EnqueueGUIUpdate instead of calling updateMute directly. The two
        /// log lines mark when the request is queued and when it runs.
        /// </summary>
        internal void muteUpdate(bool muteStatus)
        {
            
            log.Info("initiate muteUpdate");
            EnqueueGUIUpdate(() =>
            {
                log.Info("Execute muteUpdate");
                pjsua2xamarin.TelephonyApplication.callSummary.updateMute(muteStatus);
            });
        }
        /// <summary>
        /// Attaches panel16 to the Dailer container and hands its window handle to the telephony
        /// layer as the display window. It then draws the idle button layout with no outgoing call
        /// pending.
        /// </summary>
        private void DashBoard_Load(object sender, EventArgs e)
        {
            Dailer.Controls.Add(panel16);
            // Reading Handle forces the panel's native window to exist, so the telephony layer
            // receives a valid handle before any call starts.
            TelephonyApplication.displayWindow = panel16.Handle;
            showdail(0);
        }
        /// <summary>
        /// Swaps the right-hand area from dsspanal to the contacts panel.
        /// </summary>
        private void Contactsall_Click(object sender, EventArgs e)
        {
            dsspanal.Hide();
            contactspanal.Show();
        }

        // Define an event handler for the button click
        private void DynamicButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Button clicked!");
        }

        /// <summary>
        /// Runs on every repaint of panel1, so the contacts panel is hidden each time panel1 is
        /// drawn.
        /// </summary>
        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            contactspanal.Hide();
        }

        #region btndailbuttonfunctions
        //These are the buttons in dialing end
        private void btndail1_Click(object sender, EventArgs e)
        {
            // The digit is appended before the DTMF attempt, so the typed number grows even if
            // there is no call or dialDtmf throws. DTMF is sent only when a current call exists
            // and its isDisconnected value is 0. Failures are logged, not shown.
            textBox1.Text = textBox1.Text + "1";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("1"); }
            }
            catch (Exception ex) { log.Error("On btndail1_Click Error:" + ex); }
        }

        /// <summary>
        /// Same as btndail1_Click with "2": appends to textBox1, then sends DTMF to a connected
        /// call.
        /// </summary>
        private void btndail2_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "2";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("2"); }
            }
            catch (Exception ex) { log.Error("On btndail2_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "3".
        /// </summary>
        private void btndail3_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "3";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("3"); }
            }
            catch (Exception ex) { log.Error("On btndail3_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "4".
        /// </summary>
        private void btndail4_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "4";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("4"); }
            }
            catch (Exception ex) { log.Error("On btndail4_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "5".
        /// </summary>
        private void btndail5_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "5";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("5"); }
            }
            catch (Exception ex) { log.Error("On btndail5_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "6".
        /// </summary>
        private void btndail6_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "6";
            try                                 
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("6"); }
            }
            catch (Exception ex) { log.Error("On btndail6_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "7".
        /// </summary>
        private void btndail7_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "7";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("7"); }
            }
            catch (Exception ex) { log.Error("On btndail7_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "8".
        /// </summary>
        private void btndail8_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "8";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("8"); }
            }
            catch (Exception ex) { log.Error("On btndail8_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "9".
        /// </summary>
        private void btndail9_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "9";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("9"); }
            }
            catch (Exception ex) { log.Error("On btndail9_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "*", which is sent as a DTMF star tone to a connected call.
        /// </summary>
        private void btndailStar_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "*";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("*"); }
            }
            catch (Exception ex) { log.Error("On btndailStar_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "0".
        /// </summary>
        private void btndailZero_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "0";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("0"); }
            }
            catch (Exception ex) { log.Error("On btndailZero_Click Error:" + ex); }
        }

        /// <summary>
        /// Same pattern for "#", which is sent as a DTMF pound tone while a call is connected.
        /// </summary>
        private void btndailHash_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text + "#";
            try
            {
                if ((TelephonyApplication.currentActiveCall != null) && (TelephonyApplication.currentActiveCall.isDisconnected == 0))
                { TelephonyApplication.currentActiveCall.dialDtmf("#"); }
            }
            catch (Exception ex) { log.Error("On btndailHash_Click Error:" + ex); }
        }
        #endregion
    }
}
