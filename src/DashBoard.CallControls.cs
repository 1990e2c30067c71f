/*
 * Drives the dashboard's call controls: one handler maps each call-state string to button
 * visibility, labels and the window title, and button handlers end, answer, hold, resume, transfer
 * or dial calls through TelephonyApplication. Calls are chosen by looking up rows in
 * TelephonyApplication.activeCallData and resolving each row's CallID through
 * ActiveCallManager.Instance. Ringback playback is guarded by _RBTlock and a cancellation token
 * shared by PlayRingBack, stopRingback and MonitorPlaybackAsync, while a WinForms timer shows
 * elapsed talk time from connectionStartTime. Most handlers first check isBreakPausePressed, and
 * isbtn3partyconfPressed routes end and attended transfer through conference handling. The file
 * also filters the contact grid, calls a resync endpoint, sets up the embedded WebView2 page once,
 * and builds the user's initials.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using pjsua2xamarin;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using System.Net.Http;
using System.IO;
using System.Collections.Concurrent;
using System.Text;
using TaldeLia.Properties;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using System.Threading;
using MaterialSkin;
using MaterialSkin.Controls;
using System.Linq;
using System.Diagnostics.Eventing.Reader;
using System.Media;
using log4net;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Timer = System.Windows.Forms.Timer;

namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// The duration timer's tick shows elapsed time only while this list has at least one
        /// entry, and blanks the duration label when it is empty.
        /// </summary>
        private List<ActiveCall> activeCallList = new List<ActiveCall>();
        /// <summary>
        /// A WinForms timer, so its Tick runs on the UI thread and can write labels directly; the
        /// CONFIRMED branch of updateDataGridRows replaces it for each connected call.
        /// </summary>
        private Timer callDurationTimer = new Timer();

        /// <summary>
        /// Chooses a branch by exact, case-sensitive comparison of _state, so each state string
        /// must match its producer character for character. Within this method only _number (title
        /// while calling), _state and the SIP status code are read, and the INCOMING branch takes
        /// its number and name from the remoteNumber and remoteName fields.
        /// </summary>
        private void updateDataGridRows(int _channelId, string _uuid, string _number, string _state, string _name, string _stateEpoch, int status)
        {
            if (_state.Equals("DISCONNCTD"))
            {
                // The timer is stopped and disposed here only when the call summary still reports
                // an active call; the duration label is cleared again further down either way.
                if (TelephonyApplication.callSummary.getActiveCalls() > 0)
                {
                    duration.Text = "";
                    callDurationTimer.Stop();
                    callDurationTimer.Dispose();
                }
                stopRingback();
                buttonAnswer.Hide();
                // The end button goes back to x 176 before it is hidden; the CONFIRMED branch
                // moves it to x 208 while mute and hold are shown.
                btnEndcall.Location = new Point(176, 0);
                btnEndcall.Hide();
                btnMute.Hide();
                btnHold.Hide();
                btnvideocall.Hide();
                btnUnHold.Hide();
                btnblindTxfr.Hide();
                btnattendTxfr.Hide();
                btnCall.Hide();

                // With exactly one held call, currentCall switches to oldHoldCall and that call's
                // controls come back; the count is tested before being reset to zero below, so the
                // reset must stay after this check.
                if (DashBoard.HoldCallCount == 1)
                {
                    TelephonyApplication.currentCall = TelephonyApplication.oldHoldCall;
                    btnblindTxfr.Show();
                    btnCall.Hide();
                    btnMute.Show();
                    btnUnHold.Show();
                }

                this.Text = ConfigureProperties.appName;
                labelContact.Text = "";
                duration.Text = "";
                lableContactName.Text = "";
                DashBoard.HoldCallCount = 0;
                // Stopping the incoming ring here covers a call that is dropped before it is
                // answered.
                incomingRingPlayer.Stop();
                panel16.Hide();
                // Clearing this flag means a later "Call Active" state no longer shows the end
                // button until the flag is set again.
                RecordingAnnouncement = false;

            }
            else if (_state.Equals("Call on Hold (Local)"))
            {
                // A local hold shows "Held" and offers resume; a hold from the remote side shows
                // "Hold" and only hides the transfer buttons.
                labelContact.Text = "Held";
                buttonAnswer.Hide();
                btnUnHold.Show();
            }
            else if (_state.Equals("Call on Hold (Remote)"))
            {
                labelContact.Text = "Hold";
                btnattendTxfr.Hide();
                btnblindTxfr.Hide();
            }
            else if (_state.Equals("Call Active"))
            {
                labelContact.Text = "Talking";
                // The end button is shown on "Call Active" only while RecordingAnnouncement is
                // set.
                if (RecordingAnnouncement)
                {
                    btnEndcall.Show();
                }
            }
            else if (_state.Equals("INCOMING"))
            {
                try
                {
                    // Any exception from the ring player or label updates is logged, leaving the
                    // rest of the UI in whatever state the earlier lines set.
                    incomingRingPlayer.Play();
                    buttonAnswer.Show();
                    this.Text = "Incoming Call from.." + remoteNumber;
                    labelContact.Text = "Incoming Call: " + remoteNumber;
                    lableContactName.Text = remoteNumber + "(" + remoteName + ")";
                }
                catch (Exception ex)
                {
                    log.Error("exception incoming:" + ex.Message);
                }
                
            }
            else if (_state.Equals("EARLY") || _state.Equals("CALLING") || _state.Equals("CONNECTING") || _state.Equals("CONFIRMED"))
            {
                // Of these four states only CONFIRMED reaches the timer setup: CALLING updates the
                // title and returns, EARLY updates the label and returns, and CONNECTING falls
                // into the return below without any change.
                if (_state.Equals("CALLING"))
                {
                    this.Text = "Connecting..." + _number;
                    return;
                }
                else if (_state.Equals("EARLY"))
                {
                    // SIP 180 shows "Ringing" and 183 shows "Connecting", restores the title and
                    // stops ringback; any other status leaves the label as it was but still shows
                    // the end button.
                    if (status == 180)
                    {
                        labelContact.Text = "Ringing";
                    }
                    else if (status == 183)
                    {
                        labelContact.Text = "Connecting";
                        this.Text = ConfigureProperties.appName;
                        stopRingback();
                    }
                    btnEndcall.Show();
                    return;
                }
                else if (!_state.Equals("CONFIRMED"))
                {
                    return;
                }


                incomingRingPlayer.Stop();
                // The start time is a single field, so a second confirmed call restarts the shown
                // duration from zero.
                connectionStartTime = DateTime.Now;
                // A new timer is created for each confirmed call and replaces the field; the one
                // it replaces is stopped and disposed first.
                callDurationTimer.Dispose();
                callDurationTimer = new Timer();
                callDurationTimer.Interval = (1000);
                // Each tick shows the time since connectionStartTime, for example 3725 elapsed
                // seconds displays as "01:02:05" through ChangeSecInTimeFormat.
                callDurationTimer.Tick += new EventHandler((object sender, EventArgs e) =>
                {
                    TimeSpan res = (DateTime.Now - connectionStartTime);
                    if (!activeCallList.Any())
                    {
                        duration.Text = "";
                    }
                    else
                    {
                        duration.Text = ChangeSecInTimeFormat((long)res.TotalSeconds);
                    }
                });
                callDurationTimer.Start();
                stopRingback();
                buttonAnswer.Hide();
                btnMute.Show();
                btnHold.Show();
                // Hold is shown but left disabled when the call connects.
                btnHold.Enabled = false;
                btnEndcall.Location = new Point(208, 0);
                btnEndcall.Show();
            }
        }

        /// <summary>
        /// The check of IsPlaying and IsMute and the setting of IsPlaying happen together under
        /// _RBTlock, so of two overlapping calls at most one starts playback, and a muted ringer
        /// never starts. The method then awaits MonitorPlaybackAsync, which clears IsPlaying once
        /// one file length has passed.
        /// </summary>
        private async Task PlayRingBack()
        {
            try
            {
                lock (_RBTlock)
                {
                    if (IsPlaying || IsMute)
                    {
                        return;
                    }
                    IsPlaying = true;
                    _ringbackCts = new CancellationTokenSource();
                }

                // Rewinding the reader makes each ringback start from the beginning of the sound
                // file.
                if (ringdeviceReader != null) ringdeviceReader.Position = 0;
                ringdeviceOutput.Play();
                await MonitorPlaybackAsync(_ringbackCts.Token);

            }
            catch (Exception ex)
            {
                log.Error("Exception on PlayRingBack error: " + ex);
            }
        }

        /// <summary>
        /// The slider value is saved only when it is above zero, so muting twice does not overwrite
        /// it with zero. Example: slider at 40, mute stores 40 and sets 0, a second mute keeps 40,
        /// unmute restores 40. Muting also stops ringback, and PlayRingBack refuses to start while
        /// IsMute is set.
        /// </summary>
        private void SetMute(bool mute)
        {
            IsMute = mute;
            if (mute)
            {
                if (trackBarRinger.Value > 0)
                {
                    previousRingerValue = trackBarRinger.Value;
                }
                stopRingback();
                trackBarRinger.Value = 0;
                pictureBoxRinger.Image = Resources.icons8_speaker_off_30__3_;
            }
            else
            {
                trackBarRinger.Value = previousRingerValue;
                pictureBoxRinger.Image = Resources.icons8_speaker_30__5_;
            }
        }


        /// <summary>
        /// Clears IsPlaying under the lock and returns at once when nothing is playing, so repeated
        /// calls do nothing. The token is cancelled before the output stops so the waiting
        /// MonitorPlaybackAsync ends early, then the reader is rewound and the token source is
        /// disposed and cleared for the next PlayRingBack.
        /// </summary>
        private void stopRingback()
        {
            lock (_RBTlock)
            {
                if (!IsPlaying)
                {
                    return;
                }

                IsPlaying = false;
            }

            try
            {
                _ringbackCts?.Cancel();
                ringdeviceOutput.Stop();
                if (ringdeviceReader != null)
                    ringdeviceReader.Position = 0;

                _ringbackCts?.Dispose();
                _ringbackCts = null;
            }
            catch (Exception ex)
            {
                log.Error("Exception on StopRingback error: " + ex);
            }
        }
        /// <summary>
        /// Runs the timing half of PlayRingBack: it waits one length of the ringback file, and any
        /// exception other than cancellation reaches PlayRingBack's catch and is logged there.
        /// </summary>
        private async Task MonitorPlaybackAsync(CancellationToken token)
        {
            try
            {
                // Waits for the length of the ringback file. Cancelling from stopRingback throws
                // TaskCanceledException, which ends the wait early; stopRingback has cleared
                // IsPlaying then, so the finally block clears it only when the file played to its
                // end, and never for a newer ringback.
                await Task.Delay(ringdeviceReader.TotalTime, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            finally
            {
                lock (_RBTlock)
                {
                    if (!token.IsCancellationRequested) IsPlaying = false;
                }
            }
        }

        /// <summary>
        /// Opens the file only to read its length and returns it in whole milliseconds, with the
        /// fraction dropped by the cast; the reader is disposed by the using block, and a missing
        /// or unreadable file throws to the caller.
        /// </summary>
        private int GetSoundDuration(string soundFilePath)
        {
            using (AudioFileReader reader = new AudioFileReader(soundFilePath))
            {
                return (int)reader.TotalTime.TotalMilliseconds;
            }
        }

        /// <summary>
        /// Splits a count of seconds into zero-padded hours, minutes and seconds. Example: 3725
        /// gives 1 hour ("01") leaving 125, then 2 minutes ("02") leaving 5, then "05", so
        /// "01:02:05". Hours are not capped, so 360000 seconds gives "100:00:00".
        /// </summary>
        private string ChangeSecInTimeFormat(long Secnds)
        {
            try
            {
                string str_H = "";
                string str_M = "";
                string str_S = "";
                long val = 0;

                val = Secnds / 3600;
                if (val < 10)
                    str_H = "0" + val;
                else
                    str_H = val.ToString();

                if (val > 0)
                    Secnds = Secnds - (3600 * val);

                val = Secnds / 60;
                if (val < 10)
                    str_M = "0" + val;
                else
                    str_M = val.ToString();

                if (val > 0)
                    Secnds = Secnds - (60 * val);

                val = Secnds;
                if (val < 10)
                    str_S = "0" + val;
                else
                    str_S = val.ToString();

                return str_H + ":" + str_M + ":" + str_S;
            }
            catch (Exception ex)
            {
                log.Error("Error in ChangeSecInTimeFormat() Function...Error:" + ex.ToString());
                return "";
            }
        }
        /// <summary>
        /// Matches the typed text anywhere in Name, Contact or Department. The regex wraps [, ], *
        /// and % in brackets so the DataView LIKE treats them literally, and single quotes are
        /// doubled for the filter string: typing 50% filters on LIKE '%50[%]%'. If the grid's
        /// source is not a DataTable, the cast yields null and the resulting exception is logged.
        /// </summary>
        private void textBox2_TextChanged(object sender, EventArgs e)
        {
            try
            {
                (contactgrid.DataSource as DataTable).DefaultView.RowFilter =
            string.Format("Name LIKE '%{0}%' OR Contact LIKE '%{0}%' OR Department LIKE '%{0}%'", System.Text.RegularExpressions.Regex.Replace(textBox2.Text, @"[\[\]*%]", "[$0]").Replace("'", "''"));
            }
            catch(Exception ex)
            {
                log.Error(ex);
            }
        }


        private void button2_Click(object sender, EventArgs e)
        {
            // A new one-item menu is built on every click and shown under the button.
            ContextMenuStrip contextMenuStrip1 = new ContextMenuStrip
            {
                Items = { "Resync" }
            };

            // Show the ContextMenuStrip at the specified position
            contextMenuStrip1.Show(button2, new Point(0, button2.Height));
            // Subscribe to the Click event
            contextMenuStrip1.Click += ContextMenuStrip1_Click;
        }

        /// <summary>
        /// The returned task is not awaited; ResyncApiAsync logs its own request failures.
        /// </summary>
        private void ContextMenuStrip1_Click(object sender, EventArgs e)
        {
            ResyncApiAsync();
        }
        /// <summary>
        /// Sends a GET to the realtime configure endpoint on the configured domain over plain HTTP
        /// and logs the response body. A new HttpClient is created and disposed for each call.
        /// </summary>
        private async Task ResyncApiAsync()
        {
            using (HttpClient client = new HttpClient())
            {
                string url = "http://" + ConfigureProperties.domain + "/api/v2/realtime/configure/";
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    // Non-success status codes throw HttpRequestException; it and any other failure,
                    // such as a timeout, are logged below.
                    response.EnsureSuccessStatusCode();
                    string result = await response.Content.ReadAsStringAsync();
                    log.Info("resyncAPIAsync response:" + result);
                }
                catch (Exception e)
                {
                    log.Error("resyncAPIAsync error:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Needs at least two conference rows and ends only the first two, even if more rows exist.
        /// It returns true and clears the conference flag only when both rows resolve to an
        /// ActiveCall; otherwise it returns false so btnEndcall_Click falls back to its normal
        /// search.
        /// </summary>
        private bool conferenceCallEnd()
        {
            try
            {
                //get conference calls data from global conf calls list collection
                DataRow[] confCallsData = TelephonyApplication.activeCallData.getConferenceCallsData();

                //if conference calls data is not null and its length is >= 2
                if (confCallsData != null && confCallsData.Length >= 2)
                {
                    //access the first ActiveCall
                    ActiveCall FirstActivecall = ActiveCallManager.Instance.GetCall(confCallsData[0]["CallID"].ToString());
                    //access the second ActiveCall
                    ActiveCall SecondActivecall = ActiveCallManager.Instance.GetCall(confCallsData[1]["CallID"].ToString());

                    //if first active call and second active call are not null
                    if (FirstActivecall != null && SecondActivecall != null)
                    {
                        log.Info("Fisrt ConfCall: " + FirstActivecall.Number + " secondconfcall: " + SecondActivecall.Number);
                        //terminate the first conference call
                        TelephonyApplication.TerminateCall(FirstActivecall, confCallsData[0]["CallID"].ToString());
                        //terminate the second conference call
                        TelephonyApplication.TerminateCall(SecondActivecall, confCallsData[1]["CallID"].ToString());
                        isbtn3partyconfPressed = false;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error in holding the conference call. reason: " + ex);
            }
            return false;
        }

        private void btnEndcall_Click(object sender, EventArgs e)
        {
            try
            {
                // In break mode the button is ignored only when no call is active, so a call still
                // in progress can be ended.
                if (isBreakPausePressed && TelephonyApplication.callSummary.getActiveCalls() == 0)
                {
                    log.Info("Could not continue process due to in breaking mod btnEndcall_Click");
                    return;
                }

                // When conference mode is set and conferenceCallEnd succeeds, nothing else is
                // ended; if it fails, the normal search below still runs.
                if (isbtn3partyconfPressed)
                {
                    if (conferenceCallEnd())
                    {
                        log.Info("Execute to completion of delete conferenceCallEnd function");
                        return;
                    }
                }
                
                DataRow[] rows = null;
                string callId = "";
                
                log.Info("on btnEndcall_Click finding any Talking call data");
                // Searches talking calls first, then held calls, then ringing calls, and ends only
                // the first row of the first category that has any rows. For example, with one
                // talking and one held call, only the talking call ends.
                rows = TelephonyApplication.activeCallData.getTalkingCallsData();
                if (rows != null && rows.Length > 0)
                {
                    string remoteNumber = rows[0]["RemotePartyNumber"].ToString();
                    string status = rows[0]["CallStatus"].ToString();
                    log.Info($"On btnEndcall_Click Getting talking call id:{rows[0]["CallID"]} Holdcallsdata number:{remoteNumber},status:{status}");
                    callId = rows[0]["CallID"].ToString();
                    ActiveCall call = ActiveCallManager.Instance.GetCall(callId);
                    if (call != null)
                    {
                        TelephonyApplication.TerminateCall(call, callId);
                    }
                    else
                    {
                        log.Info("on btnEndcall_Click finding any talking/outgoing is null so can't execute this");
                    }
                }
                else
                {
                    log.Info("on btnEndcall_Click finding any hold call data");
                    rows = TelephonyApplication.activeCallData.getHoldCallsData();
                    if (rows != null && rows.Length > 0)
                    {

                        string remoteNumber = rows[0]["RemotePartyNumber"].ToString();
                        string status = rows[0]["CallStatus"].ToString();
                        log.Info($"On btnEndcall_Click Holdcallsdata number:{remoteNumber},status:{status} callid:{rows[0]["CallID"]}");


                        callId = rows[0]["CallID"].ToString();
                        ActiveCall call = ActiveCallManager.Instance.GetCall(callId);
                        if (call != null)
                        {
                            TelephonyApplication.TerminateCall(call, callId);
                        }
                        else
                        {
                            log.Info("on btnEndcall_Click finding any hold is null so can't execute this");
                        }
                    }
                    else
                    {
                        log.Info("on btnEndcall_Click finding any Ringing call data");
                        rows = TelephonyApplication.activeCallData.getRinginCallsData();
                        if (rows != null && rows.Length > 0)
                        {

                            string remoteNumber = rows[0]["RemotePartyNumber"].ToString();
                            string status = rows[0]["CallStatus"].ToString();
                            log.Info($"On btnEndcall_Click RingingCall number:{remoteNumber},status:{status} callid:{rows[0]["CallID"]}");


                            callId = rows[0]["CallID"].ToString();
                            ActiveCall call = ActiveCallManager.Instance.GetCall(callId);
                            if (call != null)
                            {
                                TelephonyApplication.TerminateCall(call, callId);
                            }
                            else
                            {
                                log.Info("on btnEndcall_Click finding any Ringing is null so can't execute this");
                            }
                        }
                        else
                        {
                            // When no row of any kind is found, the last resort is ending
                            // currentCall directly through TerminateActiveCall.
                            if(TelephonyApplication.currentCall!= null)
                            {
                                log.Info("Relese Current call");
                                TelephonyApplication.TerminateActiveCall(TelephonyApplication.currentCall);
                            }
                            else
                            {
                                log.Info("on btnEndcall_Click No Data found either active / outgoing or hold call ");
                            }

                            
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                log.Error($"on btnEndcall_Click Error:{ex}");
            }
            
        }
        /// <summary>
        /// Asks for a disconnect of currentCall by its uuid and hides panel16, which the dial and
        /// answer handlers show.
        /// </summary>
        private void btnEndcall2_Click(object sender, EventArgs e)
        {
            if(TelephonyApplication.currentCall != null)
            {
                TelephonyApplication.RequestDisconnect(TelephonyApplication.currentCall.uuid);
                panel16.Hide();
            }
        }
        /// <summary>
        /// Flips the mute of the whole microphone endpoint through the Core Audio API, then reads
        /// the value back to choose the icon and colour, so the button follows the device's real
        /// state.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            if (isBreakPausePressed)
            {
                log.Info("Could not continue process due to in breaking mod button3_Click mute/unmute");
                return;
            }

            try
            {
                microphonedevice.AudioEndpointVolume.Mute = !microphonedevice.AudioEndpointVolume.Mute;
                if (microphonedevice.AudioEndpointVolume.Mute)
                {
                    btnMute.Icon = Resources.icons8_mute_unmute_30__1_1;
                    btnMute.BackColor = Color.DarkGray;
                }
                else
                {
                    btnMute.Icon = Resources.icons8_mike_301;
                    btnMute.BackColor = Color.LightGray;
                }
            }
            catch(Exception ex)
            {
                log.Error("button3_Click mute/unmute called Error:" + ex);
            }
            
        }
        /// <summary>
        /// Dials the number in textBox1 with true as the second argument and the display name built
        /// as "number(number)". The input is then cleared, panel16 is shown and the microphone is
        /// unmuted so a mute left from an earlier call does not carry over.
        /// </summary>
        private void btnvideocall_Click(object sender, EventArgs e)
        {
            if (isBreakPausePressed)
            {
                log.Info("Could not continue process due to in btnvideocall_Click");
                return;
            }

            try
            {
                String dial_number = textBox1.Text;
                String dial_name = textBox1.Text + "(" + textBox1.Text + ")";
                TelephonyApplication.MakeCall(dial_number, true, null, null, "", dial_name);
                textBox1.Text = "";
                panel16.Show();
                microphonedevice.AudioEndpointVolume.Mute = false;
                btnMute.Icon = Resources.icons8_mike_301;
            }
            catch (Exception ex)
            {
                log.Error("btnvideocall_Click  called Error:" + ex);
            }
        }

        private void buttonAnswer_Click(object sender, EventArgs e)
        {
            if (isBreakPausePressed)
            {
                log.Info("Could not continue process due to in buttonAnswer_Click");
                return;
            }
            try
            {
                // Answers the first ringing row's call; when there is no ringing row, or its
                // CallID has no ActiveCall, currentCall is answered with an empty id instead.
                DataRow[] rows = TelephonyApplication.activeCallData.getRinginCallsData();
                if (rows != null && rows.Length > 0)
                {
                    ActiveCall activeCall = ActiveCallManager.Instance.GetCall(rows[0]["CallID"].ToString());
                    if (activeCall != null)
                    {
                        TelephonyApplication.AnswerCallonBtn(activeCall, rows[0]["CallID"].ToString());

                    }
                    else
                    {
                        TelephonyApplication.AnswerCallonBtn(TelephonyApplication.currentCall, "");

                    }
                }
                else
                {
                    TelephonyApplication.AnswerCallonBtn(TelephonyApplication.currentCall, "");
                }
                
                panel16.Show();
                // The microphone is unmuted on answer, and the icon is set to match.
                microphonedevice.AudioEndpointVolume.Mute = false;
                btnMute.Icon = Resources.icons8_mike_301;
            }
            catch (Exception ex)
            {
                log.Error("buttonAnswer_Click  called Error:" + ex);
            }
        }

        /// <summary>
        /// Holds currentActiveCall with an empty id and swaps hold for resume; this handler has no
        /// try block, so a failure in HoldCallonBtn leaves the buttons unchanged.
        /// </summary>
        private void buttonHold_Click(object sender, EventArgs e)
        {
            if (isBreakPausePressed)
            {
                log.Info("Could not continue process due to in buttonHold_Click");
                return;
            }

            TelephonyApplication.HoldCallonBtn(TelephonyApplication.currentActiveCall, "");
            btnHold.Hide();
            btnUnHold.Show();
        }

        private void buttonUnHold_Click(object sender, EventArgs e)
        {
            if (isBreakPausePressed)
            {
                log.Info("Could not continue process due to in buttonUnHold_Click");
                return;
            }

            try
            {
                DataRow[] rows = TelephonyApplication.activeCallData.getHoldCallsData();
                if (rows != null && rows.Length > 0)
                {

                    string remoteNumber = rows[0]["RemotePartyNumber"].ToString();
                    string status = rows[0]["CallStatus"].ToString();
                    log.Info($"On buttonUnHold_Click Holdcallsdata number:{remoteNumber},status:{status} callid:{rows[0]["CallID"]}");


                    string callIdStr = rows[0]["CallID"].ToString();
                    ActiveCall call = ActiveCallManager.Instance.GetCall(callIdStr);
                    // The first held call is resumed only when there is no current active call or
                    // when that call is the held one itself; in any other case only a log line is
                    // written.
                    if (call != null && (TelephonyApplication.currentActiveCall == null || TelephonyApplication.currentActiveCall == call))
                    {
                        TelephonyApplication.UnHoldCallonBtn(call, callIdStr);
                    }
                    else
                    {
                        log.Info("on buttonUnHold_Click no hold data found");
                    }
                }
            }
            
            catch (Exception ex)
            {
                log.Error($"Error buttonUnhold_Click Error:{ex}");
            }
            // The buttons switch back to hold after the catch, so they change even when nothing
            // was resumed or an exception was logged.
            btnHold.Show();
            btnUnHold.Hide();

        }

        private void btn3_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// method to handle attendent transfer btn pressed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn2_Click(object sender, EventArgs e)
        {
            try
            {
                
                // The target number is taken from the dial box and kept in transferNumber before
                // either transfer path runs.
                transferNumber = textBox1.Text;

                //this code acts for ocapi login credentails
                if (Login.loginUserRole == "ROLE_OCADMIN")
                {
                    TelephonyApplication.AttendentTransferBtn(TelephonyApplication.currentActiveCall, transferNumber);
                }
                else
                {
                    //case 1 if isbtn3partyconfPressed is True call the method do the attendent transfer if anything wrong happens call the below method
                    if (isbtn3partyconfPressed && transferConferenceCall())
                    {
                        log.Info("attendent transfer on 3party conference is done succefully");
                    }
                    //Case 2 if isbtn3partyconfPressed is False call the below method so that it invokes the exception if required
                    else
                    {
                        TelephonyApplication.AttendentTransferBtn(TelephonyApplication.currentActiveCall, transferNumber);
                    }
                }
                
                textBox1.Text = "";
            }
            catch(Exception ex)
            {
                log.Error($"Error in handling btn2_Click attendad trnafer Error:{ex}");
            }
            
        }

        private void btnblindTxfr_Click(object sender, EventArgs e)
        {
            // The number typed in textBox1 is passed on unchanged as the blind-transfer target.
            transferNumber = textBox1.Text;
            blindTransfer(transferNumber);
        }


        private void blindTransfer(string transferNumber)
        {
            try
            {
                if (isBreakPausePressed)
                {
                    log.Info("Could not continue process due to in blindTransfer");
                    return;
                }
                //this code acts for ocapi login credentails
                if (Login.loginUserRole == "ROLE_OCADMIN" && TelephonyApplication.callSummary.getActiveCalls() > 0)
                {
                    TelephonyApplication.BlindTransferBtn(TelephonyApplication.currentActiveCall, transferNumber);
                }
                else
                {
                    TelephonyApplication.BlindTransferBtn(TelephonyApplication.currentCall, transferNumber);
                }
                
                textBox1.Text = "";
                // panel16 is hidden after a blind transfer only when the video flag on
                // TelephonyApplication is set.
                if (TelephonyApplication.isvideoCallPressed)
                { panel16.Hide(); }
            }
            catch (Exception ex)
            {
                log.Error($"Error in handling btn1_Click blind trnafer Error:{ex}");
            }
        }

        #region Three party conference

        private void btn3partyconf_CLick(object sender, EventArgs e)
        {
            // The conference is started before the flag is set; btnEndcall_Click and btn2_Click
            // read this flag to choose the conference path.
            threepartyConference();
            isbtn3partyconfPressed = true;
            showdail(0);
        }

        /// <summary>
        /// initialize the Web api url
        /// </summary>
        private async void webView21_webview()
        {
            // The method is async void, so every failure must be caught here; a failure is shown
            // in a message box as well as logged.
            try
            {
                if (isWebView21Initialized)
                {
                    return; // Prevent further initialization if already done
                }

                
                // The flag is set before the first await, so a second call made while setup is
                // still awaiting returns at once instead of creating a second environment.
                isWebView21Initialized = true;

                if(webViewSetupCount == 0)
                {
                    // Each setup uses a new randomly named folder under the temp path as the
                    // WebView2 user data folder, so no browser profile is shared with earlier
                    // runs.
                    string userDataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
                    System.IO.Directory.CreateDirectory(userDataFolder);
                    var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);

                    // The environment must be attached before CoreWebView2 is used; every later
                    // line relies on it being ready.
                    await webView21.EnsureCoreWebView2Async(env);
                    // The script runs in every new document, so pages can check window.isWebView21
                    // to know they are inside this app.
                    webView21.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("window.isWebView21 = true;");
                    // The scheme follows the ssl setting, and the page follows the role:
                    // ROLE_OCADMIN opens the conference calendar login path, every other role
                    // opens /embedded/.
                    if (ConfigureProperties.ssl == "on")
                    {
                        if (Login.loginUserRole != "ROLE_OCADMIN")
                        {
                            webView21.CoreWebView2.Navigate("https://" + ConfigureProperties.domain + "/embedded/");
                        }
                        else
                        {
                            webView21.CoreWebView2.Navigate("https://" + ConfigureProperties.domain + "/loginwithkey/uc.conference.calendar");
                        }
                    }
                    else
                    {
                        if (Login.loginUserRole != "ROLE_OCADMIN")
                        {
                            webView21.CoreWebView2.Navigate("http://" + ConfigureProperties.domain + "/embedded/");
                        }
                        else
                        {
                            webView21.CoreWebView2.Navigate("http://" + ConfigureProperties.domain + "/loginwithkey/uc.conference.calendar");
                        }
                    }

                    webView21.CoreWebView2.Settings.IsWebMessageEnabled = true;
                    // Messages posted by the page arrive in CoreWebView2_WebMessageReceived; web
                    // messaging is enabled in the settings line just above.
                    webView21.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

                    // Handle navigation completion
                    webView21.CoreWebView2.NavigationCompleted += (sender, args) =>
                    {
                        // Dispatcher and manager roles get a zoom of 0.8, applied again on every
                        // completed navigation.
                        if (Login.loginUserRole == "ROLE_RAILWAY_DISPATCHER" || Login.loginUserRole == "ROLE_MANAGER")
                        {
                            webView21.ZoomFactor = 0.8;
                        }

                        if (args.IsSuccess)
                        {
                            log.Info("Navigation completed successfully.");
                        }
                        else
                        {
                            log.Error("Navigation failed.");
                        }
                        // Login.DataToSend is sent after every navigation, whether it succeeded or
                        // failed.
                        SendDataToWebApp(Login.DataToSend);
                    };

                    // webViewSetupCount and the initialized flag both block a second setup.
                    webViewSetupCount += 1;
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("WebView2 initialization failed: " + ex.Message);
                log.Error("WebView2 initialization failed:" + ex);

            }
        }

        #endregion

        /// <summary>
        /// Shows the full name with the extension and builds the initials from the first letter of
        /// each space-separated word. Empty pieces from repeated spaces are skipped, so "Ab  Cd Ef"
        /// gives "ACE". With no name the label reads "NA(extension)" and the initials label is left
        /// as it was.
        /// </summary>
        private void userinitial()
        {
            // Check if loginApiFullName is null or empty
            if (!string.IsNullOrEmpty(Login.loginApiFullName))
            {
                userName.Text = $"{Login.loginApiFullName} ({Login.loginExtension})";

                // Calculate user initial
                string[] names = Login.loginApiFullName.Split(' ');
                StringBuilder userInitial = new StringBuilder();
                foreach (string name in names)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        userInitial.Append(name[0]);
                    }
                }
                userdp.Text = userInitial.ToString();
            }
            else
            {
                userName.Text = $"NA({Login.loginExtension})";
            }
        }
    }
}
