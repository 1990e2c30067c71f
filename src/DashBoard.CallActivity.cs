/*
 * Keeps the dashboard's call panel in step with the telephony state and lays out the dialler
 * column. A timer tick queues one batch that refills the incoming and active grids, calls the
 * urgent and parked refreshers, shows the first held call when nobody is talking, resets the call
 * buttons when no calls remain, and updates the parked-calls button colour. The grids are pools of
 * rows that already exist: each refill hides every row, then reuses rows by index, colours each
 * one by call type and computes its duration from epoch strings through the SIP stack helper. The
 * incoming call popup moves itself onto the UI thread before touching the form. Most methods catch
 * and log their own exceptions rather than passing them to the caller.
 */
using log4net;
using MaterialSkin;
using MaterialSkin.Controls;
using Newtonsoft.Json;
using pjsua2xamarin;

using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// Places the dialler at the right edge with the web view filling the rest, and puts the
        /// shortcut panel just under the dialler. The two branches differ in margins: Normal keeps
        /// an 8 px gap on the right and takes 110 px off the height, while every other state,
        /// Minimized included, sits flush and takes off 80 px.
        /// </summary>
        private void DashBoard_Resize(object sender, EventArgs e)
        {
            if(this.WindowState == FormWindowState.Normal)
            {
                // Example: a 1200 px wide client with a 300 px dialler puts the dialler at x =
                // 1200 - 300 - 8 = 892.
                Dailer.Location = new Point(this.ClientSize.Width - Dailer.Width - 8, 0);
                Dailer.Size = new Size(Dailer.Width, (this.ClientSize.Height - 30 - 80));
                // The web view is resized only when the role is not ROLE_OCADMIN, so for that role
                // it keeps whatever size it already had.
                if (Login.loginUserRole != "ROLE_OCADMIN")
                {
                    webView21.Size = new Size(this.ClientSize.Width - Dailer.Width - 10, this.ClientSize.Height - 10);
                    
                }
                // Anchoring to Dailer.Bottom depends on the dialler height set above, so this line
                // must stay after the resize.
                shortcutPanel.Location = new Point(Dailer.Location.X, Dailer.Bottom);
            }
            else
            {
                Dailer.Location = new Point(this.ClientSize.Width - Dailer.Width, 0);
                Dailer.Size = new Size(Dailer.Width, (this.ClientSize.Height - 80));
                // The panel is undocked so that the explicit size on the next line takes effect;
                // while docked, the dock layout would decide its size.
                panel2.Dock = DockStyle.None;
                panel2.Size = new Size(this.ClientSize.Width, this.ClientSize.Height);
                if (Login.loginUserRole != "ROLE_OCADMIN")
                {
                    webView21.Size = new Size(this.ClientSize.Width - Dailer.Width, this.ClientSize.Height);
                }
                shortcutPanel.Location = new Point(Dailer.Location.X, Dailer.Bottom);
                // Only this branch moves focus, and it moves it to the shortcut panel.
                this.ActiveControl = shortcutPanel;
            }
           
         

        }


        /// <summary>
        /// Brings the form forward for a ringing call. It can be called from any thread: off the UI
        /// thread it re-posts itself with BeginInvoke and returns at once, without waiting for the
        /// UI update.
        /// </summary>
        public void incomingcallPopup()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    // Invoke the method on the GUI thread
                    this.BeginInvoke(new Action(incomingcallPopup));
                    return;
                }

                // Only a minimized window is changed, and it is maximized rather than restored. A
                // window in the Normal state is left at its current size.
                if (this.WindowState == FormWindowState.Minimized)
                {
                    this.WindowState = FormWindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                log.Error("error in function incomingcallPopup:  Error:" + ex.ToString());
            }
        }

       

        /// <summary>
        /// Timer handler that hands one lambda to EnqueueGRIDGUIUpdate, so every grid refresh and
        /// the button styling for a tick travel together in a single queued item.
        /// </summary>
        private void onTimer(object sender, EventArgs eventArgs)
        {
            try
            {
                EnqueueGRIDGUIUpdate(() =>
                {
                    // The order matters for the shared labels: the active grid and then the
                    // held-call view can both write duration, and CleanGirdonNoCalls clears them
                    // afterwards when no calls remain.
                    fillIncomingCallGrid();
                    fillActiveCallGrid();
                    FillUrgentCallGrid();
                    getHoldsofLastCallData();
                    CleanGirdonNoCalls();
                    showParkedCallsData();



                    // totalparkedCallsCount is read after showParkedCallsData has run in the same
                    // batch. While calls are parked and the panel is hidden, the colour alternates
                    // on each tick: yellow, then light sky blue, then yellow again, which makes
                    // the button blink.
                    if (totalparkedCallsCount > 0 && tabParkedCallsgridPanel.Visible == false)
                    {
                        if (buttonShowParkedCalls.BackColor == Color.Yellow)
                        {
                            buttonShowParkedCalls.BackColor = Color.LightSkyBlue;
                        }
                        else
                        {
                            buttonShowParkedCalls.BackColor = Color.Yellow;
                        }

                        buttonShowParkedCalls.ForeColor = Color.Black;
                    }
                    else if (tabParkedCallsgridPanel.Visible == true)
                    {
                        buttonShowParkedCalls.BackColor = Color.Green;
                        buttonShowParkedCalls.ForeColor = Color.White;

                    }
                    else
                    {
                        buttonShowParkedCalls.BackColor = Color.LightSkyBlue;
                        buttonShowParkedCalls.ForeColor = Color.Black;
                    }

                });
            }
            catch (Exception ex)
            {
                log.Error("error in function onTimer:  Error:" + ex.ToString());
            }

        }

        #region Call Activity

        /// <summary>
        /// Rebuilds the ringing-calls grid from the ringing rows of the shared call table, then
        /// refreshes the counter labels. Rows are never added here, so the grid must already hold
        /// at least as many rows as there are ringing calls; row count is reused starting at index
        /// 0.
        /// </summary>
        public void fillIncomingCallGrid()
        {
            try
            {

                DataRow[] ringingData = TelephonyApplication.activeCallData.getRinginCallsData();

                // Rows for calls that have stopped ringing are hidden rather than removed. Rows
                // shown again below are overwritten, so stale values remain only in rows that stay
                // hidden.
                foreach (DataGridViewRow row in incomingCallGrid.Rows)
                {
                    row.Visible = false;
                }


                if (ringingData != null && ringingData.Length != 0)
                {
                    int count = 0;
                    foreach (DataRow dr in ringingData)
                    {

                        incomingCallGrid.Rows[count].Visible = true;
                        incomingCallGrid.Rows[count].Cells["Number"].Value = dr["RemotePartyNumber"];
                        incomingCallGrid.Rows[count].Cells["Name"].Value = dr["RemotePartyName"];
                        incomingCallGrid.Rows[count].Cells["Status"].Value = dr["CallState"];
                        // RingEpoch is stored as a string and must parse as a long. Otherwise
                        // long.Parse throws, the catch logs it, and the rows after this one are
                        // left hidden for this tick.
                        incomingCallGrid.Rows[count].Cells["Duration"].Value = TelephonyApplication.sipStackUpdate.GetDurationFromEpoch(long.Parse((string)dr["RingEpoch"]));
                        incomingCallGrid.Rows[count].Cells["ChannelID"].Value = dr["ChannelID"];
                        incomingCallGrid.Rows[count].Cells["CallID"].Value = dr["CallID"];
                        incomingCallGrid.Rows[count].Cells["Acd"].Value = dr["CallType"];


                        // Equals(object, object) compares the cell value to the string by value.
                        // Only an exact, case-sensitive "AV", "AT" or "AB" picks a colour, and any
                        // other type falls to light cyan.
                        if (Equals(incomingCallGrid.Rows[count].Cells["Acd"].Value, "AV"))
                        {
                            incomingCallGrid.Rows[count].DefaultCellStyle.BackColor = Color.OrangeRed;
                            incomingCallGrid.Rows[count].DefaultCellStyle.ForeColor = Color.Black;

                            // Setting the selection colours to the row colours keeps a selected
                            // row from changing colour, so the type colour stays visible while the
                            // row is selected.
                            incomingCallGrid.Rows[count].DefaultCellStyle.SelectionBackColor = Color.OrangeRed;
                            incomingCallGrid.Rows[count].DefaultCellStyle.SelectionForeColor = Color.Black;
                        }
                        else if (Equals(incomingCallGrid.Rows[count].Cells["Acd"].Value, "AT"))
                        {
                            incomingCallGrid.Rows[count].DefaultCellStyle.BackColor = Color.BurlyWood;
                            incomingCallGrid.Rows[count].DefaultCellStyle.ForeColor = Color.Black;

                            incomingCallGrid.Rows[count].DefaultCellStyle.SelectionBackColor = Color.BurlyWood;
                            incomingCallGrid.Rows[count].DefaultCellStyle.SelectionForeColor = Color.Black;
                        }
                        else if (Equals(incomingCallGrid.Rows[count].Cells["Acd"].Value, "AB"))
                        {
                            incomingCallGrid.Rows[count].DefaultCellStyle.BackColor = Color.Salmon;
                            incomingCallGrid.Rows[count].DefaultCellStyle.ForeColor = Color.Black;

                            incomingCallGrid.Rows[count].DefaultCellStyle.SelectionBackColor = Color.Salmon;
                            incomingCallGrid.Rows[count].DefaultCellStyle.SelectionForeColor = Color.Black;
                        }
                        else
                        {
                            incomingCallGrid.Rows[count].DefaultCellStyle.BackColor = Color.LightCyan;
                            incomingCallGrid.Rows[count].DefaultCellStyle.ForeColor = Color.Black;

                            incomingCallGrid.Rows[count].DefaultCellStyle.SelectionBackColor = Color.LightCyan;
                            incomingCallGrid.Rows[count].DefaultCellStyle.SelectionForeColor = Color.Black;
                        }


                        count++;

                    }
                }

                incomingCallGrid.Refresh();
                // Both branches write the same five counters from TelephonyApplication and the
                // parked total. They differ only in the bracketed ringing count, so those labels
                // update even when nothing is ringing.
                if(ringingData.Length > 0)
                {
                    ascntlabl.Text = string.Format("{0}",TelephonyApplication.AS);
                    avcntlabl.Text = string.Format("{0}",TelephonyApplication.AV);
                    atcntlabl.Text = string.Format("{0}",TelephonyApplication.AT);
                    abcntlabl.Text = string.Format("{0}",TelephonyApplication.AB);
                    parkedcntlabl.Text = string.Format("{0}",totalparkedCallsCount);

                    // The bracketed count appears only for two or more ringing calls. With 3
                    // ringing the label reads "(3)"; with 1 it is blank, because the single call
                    // is already visible.
                    if (ringingData.Length > 1)
                    {
                        receiveCountLebel.Text = string.Format("({0})",ringingData.Length);
                    }
                    else
                    {
                        receiveCountLebel.Text = "";
                    }
                }
                else
                {

                    ascntlabl.Text = string.Format("{0}", TelephonyApplication.AS);
                    avcntlabl.Text = string.Format("{0}", TelephonyApplication.AV);
                    atcntlabl.Text = string.Format("{0}", TelephonyApplication.AT);
                    abcntlabl.Text = string.Format("{0}", TelephonyApplication.AB);
                    parkedcntlabl.Text = string.Format("{0}", totalparkedCallsCount);

                    receiveCountLebel.Text ="";
                }
                
            }
            catch (Exception ex)
            {
                log.Error("Error while loading incoming calls data:" + ex);
            }
        }


        /// <summary>
        /// Rebuilds the active-calls grid from the active rows of the shared call table, reusing
        /// rows by index as the incoming grid does. Colours follow the same rules. Status and
        /// Duration depend on the call state, and the shared duration label follows the talking
        /// call.
        /// </summary>
        public void fillActiveCallGrid()
        {
            try
            {
                DataRow[] activeData = TelephonyApplication.activeCallData.getActiveCallsData();


                foreach (DataGridViewRow row in activeCallGrid.Rows)
                {
                    row.Visible = false;
                }

                if (activeData != null && activeData.Length != 0)
                {
                    int count = 0;
                    foreach (DataRow dr in activeData)
                    {

                        activeCallGrid.Rows[count].Cells["Name"].Value = dr["RemotePartyName"];
                        activeCallGrid.Rows[count].Cells["Number"].Value = dr["RemotePartyNumber"];
                        activeCallGrid.Rows[count].Cells["ChannelID"].Value = dr["ChannelID"];
                        activeCallGrid.Rows[count].Cells["CallID"].Value = dr["CallID"];
                        activeCallGrid.Rows[count].Cells["Acd"].Value = dr["CallType"];

                        if (Equals(activeCallGrid.Rows[count].Cells["Acd"].Value, "AV"))
                        {
                            activeCallGrid.Rows[count].DefaultCellStyle.BackColor = Color.OrangeRed;
                            activeCallGrid.Rows[count].DefaultCellStyle.ForeColor = Color.Black;

                            activeCallGrid.Rows[count].DefaultCellStyle.SelectionBackColor = Color.OrangeRed;
                            activeCallGrid.Rows[count].DefaultCellStyle.SelectionForeColor = Color.Black;
                        }
                        else if (Equals(activeCallGrid.Rows[count].Cells["Acd"].Value, "AT"))
                        {
                            activeCallGrid.Rows[count].DefaultCellStyle.BackColor = Color.BurlyWood;
                            activeCallGrid.Rows[count].DefaultCellStyle.ForeColor = Color.Black;

                            activeCallGrid.Rows[count].DefaultCellStyle.SelectionBackColor = Color.BurlyWood;
                            activeCallGrid.Rows[count].DefaultCellStyle.SelectionForeColor = Color.Black;
                        }
                        else if (Equals(activeCallGrid.Rows[count].Cells["Acd"].Value, "AB"))
                        {
                            activeCallGrid.Rows[count].DefaultCellStyle.BackColor = Color.Salmon;
                            activeCallGrid.Rows[count].DefaultCellStyle.ForeColor = Color.Black;

                            activeCallGrid.Rows[count].DefaultCellStyle.SelectionBackColor = Color.Salmon;
                            activeCallGrid.Rows[count].DefaultCellStyle.SelectionForeColor = Color.Black;
                        }
                        else
                        {
                            activeCallGrid.Rows[count].DefaultCellStyle.BackColor = Color.LightCyan;
                            activeCallGrid.Rows[count].DefaultCellStyle.ForeColor = Color.Black;

                            activeCallGrid.Rows[count].DefaultCellStyle.SelectionBackColor = Color.LightCyan;
                            activeCallGrid.Rows[count].DefaultCellStyle.SelectionForeColor = Color.Black;
                        }


                        // A held call shows "Hold" as its status and counts from HoldEpoch. If
                        // HoldEpoch is empty, the Duration cell is not written and keeps the value
                        // it last had.
                        if (Equals(dr["CallState"], "Talking") && Equals(dr["CallStatus"], "Hold"))
                        {
                            activeCallGrid.Rows[count].Cells["Status"].Value = dr["CallStatus"];
                            if (!string.IsNullOrEmpty((string)dr["HoldEpoch"]))
                            {
                                activeCallGrid.Rows[count].Cells["Duration"].Value = TelephonyApplication.sipStackUpdate.GetDurationFromEpoch(long.Parse((string)dr["HoldEpoch"]));
                            }

                        }
                        else if (Equals(dr["CallState"], "Ringing"))
                        {
                            activeCallGrid.Rows[count].Cells["Status"].Value = dr["CallState"];
                            activeCallGrid.Rows[count].Cells["Duration"].Value = TelephonyApplication.sipStackUpdate.GetDurationFromEpoch(long.Parse((string)dr["RingEpoch"]));
                        }
                        else if (Equals(dr["CallState"], "Connecting") || Equals(dr["CallState"], "Media"))
                        {
                            activeCallGrid.Rows[count].Cells["Status"].Value = dr["CallState"];
                            if (long.Parse((string)dr["RingEpoch"]) > 0)
                            {
                                activeCallGrid.Rows[count].Cells["Duration"].Value = TelephonyApplication.sipStackUpdate.GetDurationFromEpoch(long.Parse((string)dr["RingEpoch"]));
                            }
                            else if (long.Parse((string)dr["CallEpoch"]) > 0)
                            {
                                activeCallGrid.Rows[count].Cells["Duration"].Value = TelephonyApplication.sipStackUpdate.GetDurationFromEpoch(long.Parse((string)dr["CallEpoch"]));
                            }


                        }
                        else
                        {
                            activeCallGrid.Rows[count].Cells["Status"].Value = dr["CallState"];
                            if (!string.IsNullOrEmpty((string)dr["AnswerEpoch"]))
                            {
                                activeCallGrid.Rows[count].Cells["Duration"].Value = TelephonyApplication.sipStackUpdate.GetDurationFromEpoch(long.Parse((string)dr["AnswerEpoch"]));
                            }


                        }
                        // The shared duration label follows whichever talking row comes last in
                        // the list, with the same empty check as above.
                        if (Equals(activeCallGrid.Rows[count].Cells["Status"].Value, "Talking") && !string.IsNullOrEmpty((string)dr["AnswerEpoch"]))
                        {
                            duration.Text = TelephonyApplication.sipStackUpdate.GetDurationFromEpoch(long.Parse((string)dr["AnswerEpoch"]));
                        }



                        // The row is made visible only after all its cells are filled.
                        activeCallGrid.Rows[count].Visible = true;
                        count++;

                    }
                    // Refresh runs only when there are active rows. With none, the rows hidden
                    // above are left for the normal repaint.
                    activeCallGrid.Refresh();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error while loading active calls data:" + ex);
            }
        }


        /// <summary>
        /// When no call is actually talking, shows the first held call in the call bar. The bar
        /// gets its hold duration, a "Name(Number)" caption and the mute, unhold and end buttons.
        /// Nothing is done while a talking call exists, or when the held call is no longer known to
        /// ActiveCallManager.
        /// </summary>
        private void getHoldsofLastCallData()
        {
            try
            {
                string callId = "";

                DataRow[] talkingData = TelephonyApplication.activeCallData.getActualTalkingCall();
                if (talkingData.Length == 0)
                {
                    DataRow[] holdData = TelephonyApplication.activeCallData.getHoldCallsData();

                    if (holdData != null && holdData.Length > 0)
                    {
                        // Only the first held row is shown, whatever order
                        // getHoldsofLastCallData's source returns them in.
                        callId = holdData[0]["CallID"].ToString();

                        if (!string.IsNullOrEmpty(callId))
                        {

                            ActiveCall ac = ActiveCallManager.Instance.GetCall(callId);
                            if (ac != null)
                            {
                                if (!string.IsNullOrEmpty((string)holdData[0]["HoldEpoch"]))
                                    duration.Text = TelephonyApplication.sipStackUpdate.GetDurationFromEpoch(long.Parse((string)holdData[0]["HoldEpoch"]));
                                // Example: name "Front Desk" and number 1001 give "Front
                                // Desk(1001)".
                                lableContactName.Text = string.Format("{0}({1})", holdData[0]["RemotePartyName"], holdData[0]["RemotePartyNumber"]);

                                btnMute.Location = new System.Drawing.Point(108, 0);
                                btnMute.Show();
                                // Unhold takes x = 158, the same slot CleanGirdonNoCalls gives
                                // Hold, so hiding Hold on the next line stops the two buttons from
                                // overlapping.
                                btnUnHold.Location = new System.Drawing.Point(158, 0);
                                btnUnHold.Show();
                                btnHold.Hide();
                                btnEndcall.Location = new System.Drawing.Point(208, 0);
                                btnEndcall.Show();

                            }
                        }

                    }

                }


            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in getHoldsofLastCallData Error:{0}", ex));
            }
        }

        /// <summary>
        /// Resets the call bar once the call summary reports zero active calls. It hides every
        /// call-control button, moves each back to its idle position and clears the contact and
        /// duration labels.
        /// </summary>
        private void CleanGirdonNoCalls()
        {
            try
            {


                if (TelephonyApplication.callSummary.getActiveCalls() == 0)
                {
                    // The reset is skipped while textBox1 holds text. The buttons and labels then
                    // stay exactly as the last call left them.
                    if (string.IsNullOrEmpty(textBox1.Text))
                    {
                        buttonAnswer.Hide();
                        btnEndcall.Location = new System.Drawing.Point(176, 0);
                        btnEndcall.Hide();
                        // Hold and Unhold share x = 158 and Mute returns to 108, matching the
                        // positions used by the held-call view.
                        btnHold.Location = new System.Drawing.Point(158, 0);
                        btnHold.Hide();
                        btnvideocall.Location = new System.Drawing.Point(136, 0);
                        btnvideocall.Hide();
                        btnUnHold.Location = new System.Drawing.Point(158, 0);
                        btnUnHold.Hide();
                        btnCall.Location = new System.Drawing.Point(186, 0);
                        btnCall.Hide();
                        btnMute.Location = new System.Drawing.Point(108, 0);
                        btnMute.Hide();
                        btnattendTxfr.Hide();
                        btnblindTxfr.Hide();
                        panel16.Hide();

                        labelContact.Text = "";
                        duration.Text = "";
                        lableContactName.Text = "";

                    
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error on CleanGirdonNoCalls Error:{0}", ex));
            }
        }


        #endregion

        #region Dialler

        /// <summary>
        /// Sizes the dialler column and moves its number pad, text box, call buttons and sound
        /// sliders according to the login role and the video-call setting. Each offset is added to
        /// a control's current position, so every call moves the controls again. The method should
        /// run once, after the designer layout is in place.
        /// </summary>
        private void showDailer()
        {
            try
            {

                // This branch covers every role except ROLE_OCADMIN and ROLE_AGENT. The next
                // covers ROLE_AGENT, so the final else handles ROLE_OCADMIN alone.
                if (Login.loginUserRole != "ROLE_OCADMIN" && Login.loginUserRole != "ROLE_AGENT")
                {
                    int moveUp = 50;
                    Dailer.Size = new System.Drawing.Size(Dailer.Width, screenHeight);
                    // The number pad is centred horizontally. Example: a 300 px dialler and a 240
                    // px pad give x = 30. It is also raised by moveUp.
                    paneldailerNumbers.Location = new System.Drawing.Point((Dailer.Width - paneldailerNumbers.Width) / 2, paneldailerNumbers.Location.Y - moveUp);
                    paneldailerTextbox.Location = new System.Drawing.Point(paneldailerNumbers.Left, paneldailerTextbox.Location.Y - moveUp);
                    // The call buttons start a third of the way into the free width, not at its
                    // centre. Example: 300 px and 240 px give x = 20.
                    paneldailerCallbuttons.Location = new System.Drawing.Point((Dailer.Width - paneldailerCallbuttons.Width) / 3, paneldailerCallbuttons.Location.Y - moveUp);
                    log.Info("paneldailer location x =" + ((Dailer.Width - paneldailerCallbuttons.Width) / 3).ToString());
                    log.Info("paneldailer location y =" + (paneldailerCallbuttons.Location.Y).ToString());
                    // The sliders and their icons move down by panel16.Height minus moveUp.
                    // Example: with a 70 px panel16 they drop by 20 px.
                    trackBar1Speaker.Location = new System.Drawing.Point(trackBar1Speaker.Location.X, trackBar1Speaker.Location.Y + panel16.Height - moveUp);
                    trackBarMicrophone.Location = new System.Drawing.Point(trackBarMicrophone.Location.X, trackBarMicrophone.Location.Y + panel16.Height - moveUp);
                    trackBarRinger.Location = new System.Drawing.Point(trackBarRinger.Location.X, trackBarRinger.Location.Y + panel16.Height - moveUp);

                    pictureBoxMic.Location = new System.Drawing.Point(pictureBoxMic.Location.X, pictureBoxMic.Location.Y + panel16.Height - moveUp);
                    pictureBoxRinger.Location = new System.Drawing.Point(pictureBoxRinger.Location.X, pictureBoxRinger.Location.Y + panel16.Height - moveUp);
                    pictureBoxSpeaker.Location = new System.Drawing.Point(pictureBoxSpeaker.Location.X, pictureBoxSpeaker.Location.Y + panel16.Height - moveUp);

                    Dailer.AutoScroll = true;
                }
                else if (Login.loginUserRole == "ROLE_AGENT")
                {
                    int moveUp = 0;
                    Dailer.BorderStyle = BorderStyle.Fixed3D;
                    // The width grows by 5 px here, before the centring lines below read
                    // Dailer.Width, so those lines use the widened value.
                    Dailer.Size = new System.Drawing.Size(Dailer.Width + 5, screenHeight - moveUp);
                    // Only the exact lower-case string "true" enables the video layout.
                    // string.Equals is ordinal and case-sensitive, so "True" takes the other
                    // branch.
                    if (string.Equals(ConfigureProperties.showVideoCall, "true"))
                    {
                        paneldailerNumbers.Location = new System.Drawing.Point((Dailer.Width - paneldailerNumbers.Width) / 2, paneldailerNumbers.Location.Y - moveUp);
                        paneldailerCallbuttons.Location = new System.Drawing.Point((Dailer.Width - paneldailerCallbuttons.Width) / 3, paneldailerCallbuttons.Location.Y - moveUp);
                        paneldailerTextbox.Location = new System.Drawing.Point(paneldailerNumbers.Left, paneldailerTextbox.Location.Y - moveUp);

                        //sound sliders
                        trackBar1Speaker.Location = new System.Drawing.Point(trackBar1Speaker.Location.X, trackBar1Speaker.Location.Y + panel16.Height);
                        trackBarMicrophone.Location = new System.Drawing.Point(trackBarMicrophone.Location.X, trackBarMicrophone.Location.Y + panel16.Height);
                        trackBarRinger.Location = new System.Drawing.Point(trackBarRinger.Location.X, trackBarRinger.Location.Y + panel16.Height);

                        pictureBoxMic.Location = new System.Drawing.Point(pictureBoxMic.Location.X, pictureBoxMic.Location.Y + panel16.Height);
                        pictureBoxRinger.Location = new System.Drawing.Point(pictureBoxRinger.Location.X, pictureBoxRinger.Location.Y + panel16.Height);
                        pictureBoxSpeaker.Location = new System.Drawing.Point(pictureBoxSpeaker.Location.X, pictureBoxSpeaker.Location.Y + panel16.Height);

                        Dailer.AutoScroll = true;
                    }
                    else
                    {
                        // Without video, the dial panels are raised by panel16's height instead,
                        // and the sliders keep their designer positions.
                        paneldailerNumbers.Location = new System.Drawing.Point((Dailer.Width - paneldailerNumbers.Width) / 2, paneldailerNumbers.Location.Y - panel16.Height);
                        paneldailerCallbuttons.Location = new System.Drawing.Point((Dailer.Width - paneldailerCallbuttons.Width) / 3, paneldailerCallbuttons.Location.Y - panel16.Height);
                        paneldailerTextbox.Location = new System.Drawing.Point(paneldailerNumbers.Left, paneldailerTextbox.Location.Y - panel16.Height);
                        Dailer.AutoScroll = true;
                    }
                }
                else
                {
                    // For ROLE_OCADMIN the dialler is 100 px shorter than the screen height. The
                    // pad is centred 10 px to the right of the other roles' position.
                    int moveUp = 100;
                    Dailer.BorderStyle = BorderStyle.Fixed3D;
                    Dailer.Size = new System.Drawing.Size(Dailer.Width + 5, screenHeight - moveUp);
                    if (string.Equals(ConfigureProperties.showVideoCall, "true"))
                    {
                        paneldailerTextbox.Location = new System.Drawing.Point(paneldailerNumbers.Left,paneldailerTextbox.Location.Y);
                        paneldailerNumbers.Location = new System.Drawing.Point((Dailer.Width - paneldailerNumbers.Width) / 2 + 10, paneldailerNumbers.Location.Y);
                        paneldailerCallbuttons.Location = new System.Drawing.Point((Dailer.Width - paneldailerCallbuttons.Width) / 3, paneldailerCallbuttons.Location.Y);
                        //sound sliders
                        trackBar1Speaker.Location = new System.Drawing.Point(trackBar1Speaker.Location.X, trackBar1Speaker.Location.Y +  panel16.Height);
                        trackBarMicrophone.Location = new System.Drawing.Point(trackBarMicrophone.Location.X, trackBarMicrophone.Location.Y +  panel16.Height);
                        trackBarRinger.Location = new System.Drawing.Point(trackBarRinger.Location.X, trackBarRinger.Location.Y + panel16.Height);

                        pictureBoxMic.Location = new System.Drawing.Point(pictureBoxMic.Location.X, pictureBoxMic.Location.Y + panel16.Height);
                        pictureBoxRinger.Location = new System.Drawing.Point(pictureBoxRinger.Location.X, pictureBoxRinger.Location.Y + panel16.Height);
                        pictureBoxSpeaker.Location = new System.Drawing.Point(pictureBoxSpeaker.Location.X, pictureBoxSpeaker.Location.Y + panel16.Height);
                        Dailer.AutoScroll = true;
                    }
                    else
                    {
                        paneldailerNumbers.Location = new System.Drawing.Point((Dailer.Width - paneldailerNumbers.Width) / 2 + 10, paneldailerNumbers.Location.Y - panel16.Height);
                        paneldailerCallbuttons.Location = new System.Drawing.Point((Dailer.Width - paneldailerCallbuttons.Width) / 3, paneldailerCallbuttons.Location.Y - panel16.Height);
                        paneldailerTextbox.Location = new System.Drawing.Point(paneldailerNumbers.Left, paneldailerTextbox.Location.Y - panel16.Height);
                        Dailer.AutoScroll = true;
                    }

                    // Only the ROLE_OCADMIN layout sets up the dial-pad text box context menu.
                    InitDialPadTextBoxContextMenu();
                }

                // For every role, this overrides the text box x set in each branch and places it
                // 15 px right of the number pad's left edge.
                paneldailerTextbox.Left = paneldailerNumbers.Left + 15;
                // Forces an immediate layout pass so that the dialler's children, and its
                // AutoScroll range, reflect the new sizes and positions.
                Dailer.PerformLayout();

            }
            catch (Exception ex)
            {
                log.Error("error in function showDailer:  Error:" + ex.ToString());
            }
        }

        #endregion
    }
}
