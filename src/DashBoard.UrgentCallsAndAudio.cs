/*
 * Runs part of the dashboard form: switching operator mode from a context menu, sending DTMF and
 * parking the talking call, a read-only grid of ranked urgent calls with live wait timers, status
 * and registration indicators, and picking and adjusting Windows audio endpoints. The urgent-call
 * path is showUrgentCallGrid to build the grid, then InitUrgentDurationTimer to create the
 * one-second timer, then FillUrgentCallGrid on each refresh. FillUrgentCallGrid removes repeated
 * caller numbers, colors rows by rank and fills urgentCallStartTimes, which the tick handler reads
 * to update the Duration column. FetchAvailableDefaultAudioDevice creates the shared
 * MMDeviceEnumerator and fills missing device names in configuration before the three Fetch
 * methods resolve ringdevice, speakerdevice and microphonedevice. The track bar handlers then set
 * the volume on those resolved devices.
 */
#nullable disable
namespace TaldeLia
{
    using log4net;
    using MaterialSkin;
    using NAudio.CoreAudioApi;
    using NAudio.Wave;
    using pjsua2xamarin;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Media;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.IO;
    using Timer = System.Windows.Forms.Timer;

    public partial class DashBoard : Form
    {
        /// <summary>
        /// Shared handler for the mode submenu items. The item whose text is exactly "Manual"
        /// selects manual dialing, and any other item text selects available mode. The three static
        /// DashBoard flags are shared with other code; initiatePark, for example, refuses to act
        /// while isBreakPausePressed is set.
        /// </summary>
        private void ContextManualSubMenuItem_Click(object sender, EventArgs e)
        {
            if ((sender as ToolStripMenuItem).Text == "Manual")
            {
                log.Info("Operator=" + Login.loginUserName + " Execute Manual Mode");
                // The flags are set before the web API call, so the local state already shows
                // manual mode even if the request fails and throws.
                DashBoard.isStartCallPressed = false;
                DashBoard.isManualDialPressed = true;
                DashBoard.isBreakPausePressed = false;
                TelephonyApplication.webApi.setManualDialMode();

                // MessageBox.Show is modal, so the status label below only changes after the
                // operator closes the dialog.
                MessageBox.Show(Login.loginUserName + " is on Manual Mode", "Manual Mode...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                DashBoard.isManualDialPressed = true;
                userStatus.Text = "Manual Mode";
            }
            else
            {
                log.Info("Operator=" + Login.loginUserName + " Execute Available Mode");
                // Available mode is the opposite combination: start-call on, manual and break off.
                DashBoard.isStartCallPressed = true;
                DashBoard.isManualDialPressed = false;
                DashBoard.isBreakPausePressed = false;
                TelephonyApplication.webApi.setAvailableMode();

                MessageBox.Show(Login.loginUserName + " is on Available Mode", "Available Mode...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                DashBoard.isStartCallPressed = true;
                userStatus.Text = "Available";
            }
        }



        /// <summary>
        /// Sends the digits in WebApi.ibe as DTMF on the current call. Nothing is sent when there
        /// is no current call or when its isDisconnected value is anything other than 0. Errors are
        /// only logged.
        /// </summary>
        private void btnintrupt_Click()
        {
            try
            {
                if (TelephonyApplication.currentActiveCall != null && TelephonyApplication.currentActiveCall.isDisconnected == 0)
                {
                    TelephonyApplication.currentActiveCall.dialDtmf(WebApi.ibe);
                }
               
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error on Intrupt Click Error:{0}",ex));
            }
        }

        

        /// <summary>
        /// Parks the first talking call by blind-transferring it to a target made of WebApi.cpp, an
        /// asterisk and the operator's own extension. The call is not parked while break mode is
        /// on.
        /// </summary>
        private void initiatePark()
        {
            if (DashBoard.isBreakPausePressed)
            {
                log.Info("Could not initiatePark call due to BreakMode");
                return;
            }
            try
            {
                // Only the first row of the talking-calls data is used; with no rows nothing
                // happens.
                var talkingcall = TelephonyApplication.activeCallData.getTalkingCallsData();
                if (talkingcall != null && talkingcall.Length > 0)
                {
                    log.Info(string.Format("Executing on initiatePark for Talking call:{0} CallState:{1}", talkingcall[0]["CallID"], talkingcall[0]["CallState"]));
                    // The lookup by CallID only checks that the call is known to ActiveCallManager
                    // before the transfer; blindTransfer is passed just the target string.
                    ActiveCall currentActiveCall = ActiveCallManager.Instance.GetCall(talkingcall[0]["CallID"].ToString());
                    log.Info(string.Format("Executing on initiatePark for Talking call:[{0}]-[{1}]",currentActiveCall?.uuid, talkingcall[0]["CallID"]));
                    if (currentActiveCall != null)
                    {
                        blindTransfer(WebApi.cpp+"*"+Login.loginExtension);
                        log.Info("Park initiate Sucessfull:" +talkingcall[0]["CallID"].ToString());
                    }
                    else
                    {
                        log.Error("Park failed to initiate for :" + talkingcall[0]["CallID"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in initiatePark Error:{0}", ex));
            }
        }

        /// <summary>
        /// Splits the call panel height among three grids after reserving three 30-pixel labels and
        /// four 2-pixel gaps. For example, a 400-pixel panel gives (400 - 90 - 8) / 3 = 100, with
        /// integer division dropping any remainder.
        /// </summary>
        private int GetEqualGridHeight()
        {
            int spacing = 2;         // vertical gap
            int labelsHeight = (30 * 3);    // label heights

            int availableHeight = callgridPanel.Height - labelsHeight - (spacing * 4);

            int oneThird = availableHeight / 3;

            return oneThird;
        }

        /// <summary>
        /// Places the urgent-call label directly under incomingCallGrid and the grid under the
        /// label, both at panel width, then styles the grid as a fixed, display-only table. Column
        /// widths and grid height come from the panel size at the time of the call, so the layout
        /// depends on the panel already having its final size.
        /// </summary>
        private void showUrgentCallGrid()
        {
            try
            {
                urgentCallGridLabel.Text = "VIP Calls In ACD (Read Only)";
                urgentCallGridLabel.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                urgentCallGridLabel.TextAlign = ContentAlignment.MiddleCenter;
                urgentCallGridLabel.Height = 30;
                urgentCallGridLabel.BackColor = Color.SlateBlue;
                urgentCallGridLabel.ForeColor = Color.White;
                urgentCallGridLabel.Width = callgridPanel.Width;

                urgentCallGridLabel.Location = new Point(0, incomingCallGrid.Bottom + 2);
                callgridPanel.Controls.Add(urgentCallGridLabel);

                // Uses the same one-third share as the other panel grids so the three stack
                // evenly.
                int gridHeight = GetEqualGridHeight();

                urgentCallGrid.Height = gridHeight;
                urgentCallGrid.Width = callgridPanel.Width;

                urgentCallGrid.Location = new Point(
                    0,
                    urgentCallGridLabel.Bottom + 2
                );

                // Same modern colors
                urgentCallGrid.BackgroundColor = Color.FromArgb(235, 235, 235);
                urgentCallGrid.GridColor = Color.FromArgb(210, 210, 210);
                urgentCallGrid.BorderStyle = BorderStyle.Fixed3D;

                urgentCallGrid.RowsDefaultCellStyle.BackColor = Color.FromArgb(245, 245, 245);
                urgentCallGrid.RowsDefaultCellStyle.ForeColor = Color.FromArgb(90, 90, 90);

                urgentCallGrid.EnableHeadersVisualStyles = false;
                urgentCallGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(220, 220, 220);
                urgentCallGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(110, 110, 110);

                urgentCallGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                urgentCallGrid.ColumnHeadersHeight = 28;

                urgentCallGrid.RowTemplate.Resizable = DataGridViewTriState.False;
                urgentCallGrid.RowHeadersVisible = false;
                urgentCallGrid.AllowUserToResizeRows = false;
                urgentCallGrid.AllowUserToResizeColumns = false;
                urgentCallGrid.AllowUserToAddRows = false;

                urgentCallGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                urgentCallGrid.ClearSelection();
                urgentCallGrid.ScrollBars = ScrollBars.Vertical;
                urgentCallGrid.RowTemplate.Height = 20;
                urgentCallGrid.Font = new Font("Nirmala UI", 9, FontStyle.Bold);

                // The column order matters: UrgentDurationTimer_Tick reads the number from column
                // 1 and writes the duration into column 2.
                urgentCallGrid.ColumnCount = 5;
                urgentCallGrid.Columns[0].Name = "Name";
                urgentCallGrid.Columns[1].Name = "Number";
                urgentCallGrid.Columns[2].Name = "Duration";
                urgentCallGrid.Columns[3].Name = "Rank";
                urgentCallGrid.Columns[4].Name = "Acd";

                // Fix width proportions
                int totalWidth = urgentCallGrid.Width;
                // The shares add up to 100 percent. For a 400-pixel grid this gives 120, 100, 60,
                // 60 and 60 pixels; integer division can leave a pixel or two unused.
                urgentCallGrid.Columns[0].Width = totalWidth * 30 / 100;
                urgentCallGrid.Columns[1].Width = totalWidth * 25 / 100;
                urgentCallGrid.Columns[2].Width = totalWidth * 15 / 100;
                urgentCallGrid.Columns[3].Width = totalWidth * 15 / 100;
                urgentCallGrid.Columns[4].Width = totalWidth * 15 / 100;

                callgridPanel.Controls.Add(urgentCallGrid);
                urgentCallGrid.Visible = true;

                urgentCallGrid.ReadOnly = true;
                urgentCallGrid.MultiSelect = false;
                // Setting the selection colors equal to the normal colors hides any highlight that
                // appears before the handlers below clear it.
                urgentCallGrid.DefaultCellStyle.SelectionBackColor = urgentCallGrid.DefaultCellStyle.BackColor;
                urgentCallGrid.DefaultCellStyle.SelectionForeColor = urgentCallGrid.DefaultCellStyle.ForeColor;
                urgentCallGrid.DefaultCellStyle.ForeColor = Color.FromArgb(90, 90, 90);
                urgentCallGrid.TabStop = false;

                #region Events Disable to manupulate any functionality
                // Each of these handlers clears the selection right away, so clicks, mouse presses
                // and focus never leave a row selected.
                urgentCallGrid.CellClick += (s, e) => urgentCallGrid.ClearSelection();
                urgentCallGrid.CellMouseDown += (s, e) => urgentCallGrid.ClearSelection();
                urgentCallGrid.SelectionChanged += (s, e) => urgentCallGrid.ClearSelection();
                urgentCallGrid.GotFocus += (s, e) => urgentCallGrid.ClearSelection();

                urgentCallGrid.AllowUserToResizeColumns = false;
                urgentCallGrid.AllowUserToResizeRows = false;
                urgentCallGrid.AllowUserToOrderColumns = false;

                foreach (DataGridViewColumn col in urgentCallGrid.Columns)
                {
                    col.Resizable = DataGridViewTriState.False;
                    col.SortMode = DataGridViewColumnSortMode.NotSortable;
                    col.ReadOnly = true;
                }
                #endregion

            }
            catch (Exception ex)
            {
                log.Error("error in function showUrgentCallGrid: " + ex);
            }
        }

        /// <summary>
        /// Parses an item's rank as an integer; a null, empty or non-numeric rank counts as 0, so
        /// such items sort below any positive rank.
        /// </summary>
        private int GetRank(AvCallItem x)
        {
            int r;
            if (!int.TryParse(x.rank, out r))
                return 0;            
            return r;
        }

        /// <summary>
        /// Keeps one item per caller number and orders the result by rank, highest first. Null
        /// items and items with a blank number are dropped. Within a group the highest rank wins,
        /// and on a tie the first item in input order is kept, because OrderByDescending is a
        /// stable sort. For example, A rank 2, A rank 5 and B rank 3 give A rank 5 followed by B
        /// rank 3. Numbers are grouped by exact string match, so "123" and " 123" stay separate.
        /// </summary>
        private List<AvCallItem> RemoveDuplicateNumbers(List<AvCallItem> input)
        {
            try
            {
                if (input == null || input.Count == 0)
                {
                    return new List<AvCallItem>();
                }

                return input
                    .Where(x => x != null && !string.IsNullOrWhiteSpace(x.cid_number))
                    .GroupBy(x => x.cid_number)
                    .Select(g => g.OrderByDescending(x => GetRank(x)).First())
                    .OrderByDescending(x => GetRank(x))
                    .ToList();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in RemoveDuplicateNumbers: {0}", ex));
                // On failure the unfiltered input is returned, so the grid may then show repeated
                // numbers rather than nothing.
                return input ?? new List<AvCallItem>();
            }
        }

        /// <summary>
        /// Rebuilds the urgent grid from TelephonyApplication.UrgentCallList. Start times are kept
        /// per number across rebuilds, so a caller's duration keeps counting instead of restarting
        /// on each refresh.
        /// </summary>
        private void FillUrgentCallGrid()
        {
            try
            {
                if (urgentCallGrid.InvokeRequired)
                {
                    // Calls from other threads are sent back to the UI thread, because the grid
                    // and the WinForms timer may only be touched there.
                    urgentCallGrid.Invoke((Action)(() => FillUrgentCallGrid()));
                    return;
                }

                List<AvCallItem> list;
                // The list is copied while holding a lock on the list itself, so code that changes
                // UrgentCallList has to lock the same object. The copy lets the grid be built
                // after the lock is released.
                lock (TelephonyApplication.UrgentCallList)
                {
                    list = TelephonyApplication.UrgentCallList.ToList();
                }

                // Remove duplicate numbers
                list = RemoveDuplicateNumbers(list);

                urgentCallGrid.SuspendLayout();
                urgentCallGrid.Rows.Clear();

                // An empty list stops the duration timer and forgets every start time, so a number
                // that reappears later gets a fresh start time.
                if (list.Count == 0)
                {
                    urgentDurationTimer?.Stop();
                    urgentCallStartTimes.Clear();
                    urgentCallGrid.ResumeLayout();
                    return;
                }

                // Calculate ranks
                var ranks = list.Select(x => int.TryParse(x.rank, out var rk) ? rk : 0).ToList();
                // The highest and lowest ranks set the ends of the color scale below.
                int maxRank = ranks.Max();
                int minRank = ranks.Min();

                // Sorting
                list = list.OrderByDescending(x => int.TryParse(x.rank, out var rk) ? rk : 0).ToList();

                Color highImpactColor = Color.OrangeRed;

                // Store active numbers
                HashSet<string> activeNumbers = new HashSet<string>(); 


                // Add rows
                foreach (var item in list)
                {
                    int r = int.TryParse(item.rank, out var ri) ? ri : 0;

                    // Maps rank onto the range 0 to 1, where the top rank gives 0 (full OrangeRed)
                    // and the lowest gives 1 (white). With max 10, min 2 and rank 6 the factor is
                    // (10-6)/(10-2) = 0.5. When every rank is equal the factor is 0, so all rows
                    // get the strongest color, and the check also avoids dividing by zero.
                    double factorColor = (maxRank == minRank) ? 0 :
                        (double)(maxRank - r) / (maxRank - minRank);

                    Color rowColor = InterpolateColor(highImpactColor, Color.White, factorColor);

                    string phone = item.cid_number;
                    activeNumbers.Add(phone);

                    // Track timer per number
                    if (!urgentCallStartTimes.ContainsKey(phone))
                    {
                        DateTime joinTime;
                        if (long.TryParse(item.joined_epoch, out long joinedEpoch))
                            joinTime = DateTimeOffset.FromUnixTimeSeconds(joinedEpoch).LocalDateTime;
                        else
                            joinTime = DateTime.Now;

                        urgentCallStartTimes[phone] = joinTime;
                    }

                    DateTime start = urgentCallStartTimes[phone];
                    TimeSpan duration = DateTime.Now - start;

                    // The mm\:ss format shows the minutes and seconds parts of the TimeSpan only;
                    // hours are not shown. The Acd column is always filled with "AV".
                    int idx = urgentCallGrid.Rows.Add(
                        item.cid_name,
                        phone,
                        duration.ToString(@"mm\:ss"),
                        item.rank,
                        "AV"
                    );

                    urgentCallGrid.Rows[idx].DefaultCellStyle.BackColor = rowColor;
                    urgentCallGrid.Rows[idx].DefaultCellStyle.ForeColor = Color.FromArgb(80, 80, 80);
                    urgentCallGrid.Rows[idx].ReadOnly = true;
                }

                // Cleanup expired timers
                var expired = urgentCallStartTimes.Keys.Where(k => !activeNumbers.Contains(k)).ToList();
                foreach (var key in expired)
                    urgentCallStartTimes.Remove(key);

                // This reads urgentDurationTimer directly, so InitUrgentDurationTimer must have
                // run before the first fill that has rows.
                if (!urgentDurationTimer.Enabled)
                    urgentDurationTimer.Start();

                urgentCallGrid.ClearSelection();
                urgentCallGrid.CurrentCell = null;
                urgentCallGrid.ResumeLayout();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in FillUrgentCallGrid Error:{0}", ex));
            }
        }

        /// <summary>
        /// Blends linearly from start to end, clamping the factor to 0 to 1, then averages each
        /// channel with 235 to soften the result. OrangeRed (255,69,0) at factor 0 becomes
        /// (245,152,117), and white at factor 1 becomes (245,245,245).
        /// </summary>
        private Color InterpolateColor(Color start, Color end, double factor)
        {
            factor = Math.Max(0, Math.Min(1, factor));

            int r = (int)(start.R + (end.R - start.R) * factor);
            int g = (int)(start.G + (end.G - start.G) * factor);
            int b = (int)(start.B + (end.B - start.B) * factor);

            // blend with light background
            r = (r + 235) / 2;
            g = (g + 235) / 2;
            b = (b + 235) / 2;

            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Creates the one-second timer that refreshes the durations. It is a WinForms timer, so
        /// Tick runs on the UI thread and can update the grid directly. The timer is not started
        /// here; FillUrgentCallGrid starts it when rows exist.
        /// </summary>
        private void InitUrgentDurationTimer()
        {
            urgentDurationTimer = new Timer();
            urgentDurationTimer.Interval = 1000; // 1 second
            urgentDurationTimer.Tick += UrgentDurationTimer_Tick;
        }

        /// <summary>
        /// Recomputes each row's elapsed time from urgentCallStartTimes. Rows whose number has no
        /// stored start time keep their old value. With no rows the timer stops itself until the
        /// next fill starts it again.
        /// </summary>
        private void UrgentDurationTimer_Tick(object sender, EventArgs e)
        {
            if (urgentCallGrid.Rows.Count == 0)
            {
                urgentDurationTimer.Stop();
                return;
            }

            foreach (DataGridViewRow row in urgentCallGrid.Rows)
            {
                if (row.IsNewRow) continue;

                string phone = row.Cells[1].Value?.ToString();
                if (!string.IsNullOrEmpty(phone) &&
                    urgentCallStartTimes.TryGetValue(phone, out DateTime start))
                {
                    TimeSpan duration = DateTime.Now - start;
                    row.Cells[2].Value = duration.ToString(@"mm\:ss");
                }
            }
        }
        /// <summary>
        /// Passes the label update to EnqueueGUIUpdate as a delegate, so the comparison with
        /// dashboardUserStatus happens when that delegate runs. A status equal to the last one
        /// recorded changes nothing and is not logged again.
        /// </summary>
        public void UpdateDashBoadUserStatus(string status, bool isError = false)
        {
          try
            {
                EnqueueGUIUpdate(() =>
                {
                    if (status == this.dashboardUserStatus)
                    {
                        return;
                    }

                    userStatus.Text = status;
                    // Because equal statuses returned above, a non-error update here always shows
                    // yellow, and an error shows red.
                    userStatus.ForeColor = isError ? System.Drawing.Color.Red : (status != this.dashboardUserStatus ? System.Drawing.Color.Yellow : userStatus.ForeColor);
                    if (!isError && status != this.dashboardUserStatus)
                    {
                        log.Info("user status: " + status);
                    }
                    // Recording the new status is what makes the next identical call a no-op.
                    this.dashboardUserStatus = status;
                });
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in UpdateDashBoadUserStatus  Error:{0}", ex));
            }
    
        }


        /// <summary>
        /// Shows SIP account registration in the header colors. A failure turns the user name red
        /// and plays the configured failure tone. For the ROLE_OCADMIN role a failure also replaces
        /// the status text with "Network Down".
        /// </summary>
        public void isAccountRegistered(bool isRegistered)
        {
            EnqueueGUIUpdate(() =>
            {
                try
                {
                    if (isRegistered)
                    {
                        this.label1.ForeColor = System.Drawing.Color.FromArgb(0, 192, 0);
                        userName.ForeColor = System.Drawing.Color.Green;
                    }
                    else
                    {
                        if (Login.loginUserRole == "ROLE_OCADMIN")
                        {
                            userStatus.Text = "Network Down";
                            userStatus.ForeColor = System.Drawing.Color.Red;
                            this.label1.ForeColor = System.Drawing.Color.Red;
                        }
                        userName.ForeColor = System.Drawing.Color.Red;
                        // SoundPlayer.Play plays the tone without blocking the caller.
                        SoundPlayer player = new SoundPlayer(ConfigureProperties.TONES_REGISTRATION_FAILURE);
                        player.Play();
                    }
                } catch(Exception ex)
                {
                     log.Error("error in function isAccountRegistered:  Error:" + ex);
                }
            });
        }


        /// <summary>
        /// Pushes one BLF status per DSS control in scrollPanel to activeBuddy. Each model is built
        /// with the control's number and no remote party. Unregistered models get an empty call
        /// status and no Direction; registered ones get Idle and "recipient".
        /// </summary>
        public void UpdateDSSStatus(bool isRegistered)
        {
            EnqueueGUIUpdate(() =>
            {
                try
                {
                    foreach (DSS dssControl in scrollPanel.Controls.OfType<DSS>())
                    {
                        BLFDataModel model = new BLFDataModel()
                        {
                            Number = dssControl.DSSNumber,
                            ExtensionType = "VOIP",
                            RemoteParty = ""
                        };
                        if (!isRegistered)
                        {
                            model.RegistrationStatus = "unregistered";
                            model.CallStatus = "";
                        }
                        else
                        {
                            model.RegistrationStatus = "registered";
                            model.Direction = "recipient";
                            model.CallStatus = "Idle";
                        }

                        TelephonyApplication.activeBuddy.updateStatus(model);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("error in function UpdateDSSStatus:  Error:" + ex);
                }

            });

        }
        /// <summary>
        /// Chooses the ring output device and prepares the ringing tone on it. An empty configured
        /// name picks the default multimedia render device. Otherwise the first active render
        /// device whose friendly name contains the configured text is used; this match is
        /// case-sensitive. If no device is set by then, the default is used. The tone file is
        /// loaded and initialized but not played here.
        /// </summary>
        private void FetchRingDevice()
        {

            try
            {
                string ringdevicetone;
                if (string.IsNullOrEmpty(ConfigureProperties.ringdevice))
                {
                    ringdevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    log.Info("On UnAvailablity of configured ringdevice Assigned default RingerDevice " + (ringdevice?.FriendlyName ?? "NONE"));
                }
                else
                {
                    log.Info("Fetch Available render devices:");
                    var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                    foreach (var device in devices)
                    {
                        log.Info("Device ID: " + device.ID + ", FriendlyName: '" + device.FriendlyName + "'");
                        if (device.FriendlyName.Contains(ConfigureProperties.ringdevice))
                        {
                            ringdevice = device;
                            log.Info("Ring Matched device: " + device.FriendlyName);
                            break;
                        }
                    }

                    if (ringdevice == null)
                    {
                        ringdevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                        log.Warn("No match found for '" + ConfigureProperties.ringdevice + "'. Falling back to default. Assigned default RingerDevice " + (ringdevice?.FriendlyName ?? "NONE"));
                    }
                }
                // longrbt selects the long ringing tone file instead of the normal outgoing one.
                ringdevicetone = ConfigureProperties.longrbt ? ConfigureProperties.LONG_TONES_RINGING : ConfigureProperties.TONES_RINGING_OUTGOING;

                if (!string.IsNullOrWhiteSpace(ringdevicetone) && File.Exists(ringdevicetone))
                {
                    // The previous output and reader are disposed first, so repeated calls do not
                    // leave an old WasapiOut holding the device.
                    ringdeviceOutput?.Dispose();
                    ringdeviceReader?.Dispose();

                    // Shared mode lets other applications keep using the device. The false
                    // argument turns off event-driven sync, and 150 is the latency in
                    // milliseconds.
                    ringdeviceOutput = new WasapiOut(ringdevice, AudioClientShareMode.Shared, false, 150);
                    ringdeviceReader = new AudioFileReader(ringdevicetone);

                    ringdeviceOutput.Init(ringdeviceReader);
                    log.Info($"Ring output ready on device '{ringdevice?.FriendlyName ?? "default"}' | Ring file: {ringdevicetone}");
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(ringdevicetone))
                    {
                        log.Warn("Outgoing ringing tone not configure");
                    }
                    // File.Exists returns false for a null or blank path, so an unconfigured tone
                    // logs both warnings.
                    if (!File.Exists(ringdevicetone))
                    {
                        log.Warn("Outgoing ringing tone file not found: " + ringdevicetone);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in FetchRingDevice  Error:{0}", ex));
            }

        }

        /// <summary>
        /// Resolves speakerdevice the same way as the ring device: the default render endpoint when
        /// nothing is configured, else the first active render device whose friendly name contains
        /// the configured text, else the default. No audio output is opened for it here.
        /// </summary>
        private void FetchSpeakerDevice()
        {
            try
            {
                if (string.IsNullOrEmpty(ConfigureProperties.speakerdevice))
                {
                    speakerdevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    log.Info("On UnAvailablity of configured speakerdevice Assigned default speakerdevice " + (speakerdevice?.FriendlyName ?? "NONE"));
                }
                else
                {
                    log.Info("Fetch Available render devices:");
                   var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                    foreach (var device in devices)
                    {
                        log.Info("Device ID: " + device.ID + ", FriendlyName: '" + device.FriendlyName + "'");
                        if (device.FriendlyName.Contains(ConfigureProperties.speakerdevice))
                        {
                            speakerdevice = device;
                            log.Info("Speaker Matched device: " + device.FriendlyName);
                            break;
                        }
                    }
                    if (speakerdevice == null)
                    {
                        speakerdevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                        log.Warn("No match found for '" + ConfigureProperties.speakerdevice + "'. Falling back to default. Assigned default SpeakerDevice " + (speakerdevice?.FriendlyName ?? "NONE"));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in FetchSpeakerDevice  Error:{0}", ex));
            }

        }

        /// <summary>
        /// Resolves microphonedevice with the same rules, but from capture endpoints instead of
        /// render endpoints.
        /// </summary>
        private void FetchMicrophoneDevice()
        {
            try
            {
                if (string.IsNullOrEmpty(ConfigureProperties.microphonedevice))
                {
                    microphonedevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                    log.Info("On UnAvailablity of configured microphonedevice Assigned default microphonedevice " + (microphonedevice?.FriendlyName ?? "NONE"));
                }
                else
                {
                    log.Info("Fetch Available capture devices:");
                    var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
                    foreach (var device in devices)
                    {
                        log.Info("Device ID: " + device.ID + ", FriendlyName: '" + device.FriendlyName + "'");
                        if (device.FriendlyName.Contains(ConfigureProperties.microphonedevice))
                        {
                            microphonedevice = device;
                            log.Info("Microphone Matched device: " + device.FriendlyName);
                            break;
                        }
                    }
                    if (microphonedevice == null)
                    {
                        microphonedevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                        log.Warn("No match found for '" + ConfigureProperties.microphonedevice + "'. Falling back to default. Assigned default microphonedevice " + (microphonedevice?.FriendlyName ?? "NONE"));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in FetchMicrophoneDevice  Error:{0}", ex));
            }

        }

        /// <summary>
        /// Creates the shared MMDeviceEnumerator that the three Fetch methods use, so it must run
        /// before them. It then resolves all devices and refreshes the buttons. The result is true
        /// only if every step completes without an exception. Because each Fetch method catches its
        /// own errors, a failed device lookup does not turn the result false.
        /// </summary>
        public bool FetchAvailableDefaultAudioDevice()
        {
            bool isSetAvailableDevice=false;
            try
            {
                string RenderDeviceSpeaker = "";
                string RenderDeviceRinger = "";
                string CaptureDeviceMicrophone = "";

                log.Info("Finding Available default Audio Device");
                enumerator = new MMDeviceEnumerator();
                microphonedevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                renderdevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                // When Windows has no default device, the text "NONE" is what gets written to
                // configuration below.
                RenderDeviceSpeaker = renderdevice?.FriendlyName ?? "NONE";
                RenderDeviceRinger = renderdevice?.FriendlyName ?? "NONE";
                CaptureDeviceMicrophone = microphonedevice?.FriendlyName ?? "NONE";
       
                log.Info("Finding Render Playback/Speaker device: " + RenderDeviceSpeaker + "/" + RenderDeviceRinger + ") ,MicroPhoneDevice:" + CaptureDeviceMicrophone);

                // Only an exactly empty value counts as missing here, and it is replaced by the
                // current default device's friendly name.
                if (String.Equals(ConfigureProperties.ringdevice, ""))
                {
                    ConfigureProperties.UpdateKeyValue("DEVICE", "ringdevice", RenderDeviceRinger);
                    log.Info("Due to missing default configuration set ringdevice:" + RenderDeviceRinger);
                }
                else
                {
                    log.Info("Get default configured ringdevice:" + ConfigureProperties.ringdevice);
                }

                if (String.Equals(ConfigureProperties.speakerdevice, ""))
                {
                    ConfigureProperties.UpdateKeyValue("DEVICE", "speakerdevice", RenderDeviceSpeaker);
                    log.Info("Due to missing default configuration set speakerdevice:" + RenderDeviceSpeaker);
                }
                else
                {
                    log.Info("Get default configured speakerdevice:" + ConfigureProperties.speakerdevice);
                }
                if (String.Equals(ConfigureProperties.microphonedevice, ""))
                {
                    ConfigureProperties.UpdateKeyValue("DEVICE", "microphonedevice", CaptureDeviceMicrophone);
                    log.Info("Due to missing default configuration set microphonedevice:" + CaptureDeviceMicrophone);
                }
                else
                {
                    log.Info("Get default configured speakemicrophonedevicerdevice:" + ConfigureProperties.microphonedevice);
                }
                // The reload runs before the Fetch calls because they read
                // ConfigureProperties.ringdevice, speakerdevice and microphonedevice.
                ConfigureProperties.reloadingINI();

                FetchRingDevice();
                FetchSpeakerDevice();
                FetchMicrophoneDevice();

                UpdateButtonStatus();
                isSetAvailableDevice = true;

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in FetchAvailableDefaultAudioDevice Error:{0}", ex));
            }
            return isSetAvailableDevice;
        }
        /// <summary>
        /// Maps the track bar value to the endpoint volume scalar, so a value of 50 becomes 0.5. A
        /// value of 0 also mutes the device and shows the mic-off icon; any other value unmutes it.
        /// The volume and mute are set on the Windows endpoint itself, so they affect every
        /// application using that microphone.
        /// </summary>
        private void trackBarMicrophone_Scroll(object sender, EventArgs e)
        {
            try
            {
                float volume = trackBarMicrophone.Value / 100f;
                microphonedevice.AudioEndpointVolume.MasterVolumeLevelScalar = volume;
                microphonedevice.AudioEndpointVolume.Mute = (trackBarMicrophone.Value == 0) ? true : false;
                if(trackBarMicrophone.Value == 0)
                {
                    pictureBoxMic.Image = global::TaldeLia.Properties.Resources.icons8_mic_off_30;
                }
                else
                {
                    pictureBoxMic.Image = global::TaldeLia.Properties.Resources.icons8_mike_30__1_1;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in TrackBar2_Scroll Error:{0}", ex));
            }
        }

        /// <summary>
        /// Sets the speaker endpoint volume the same way but never mutes it; a value of 0 only
        /// switches the icon.
        /// </summary>
        private void trackBar1Speaker_Scroll(object sender, EventArgs e)
        {
            try
            {
                float volume = trackBar1Speaker.Value / 100f;
                speakerdevice.AudioEndpointVolume.MasterVolumeLevelScalar = volume;
                if(trackBar1Speaker.Value == 0)
                {
                    pictureBoxSpeaker.Image = global::TaldeLia.Properties.Resources.icons8_no_audio_30;
                }
                else
                {
                    pictureBoxSpeaker.Image = global::TaldeLia.Properties.Resources.icons8_speaker_30__2_2;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in TrackBar1_Scroll Error:{0}", ex));
            }
        }

        /// <summary>
        /// Sets the ring device volume. A value of 0 is treated as ringer muted, and UpdateRingerUI
        /// updates the icon and the F12 button to match.
        /// </summary>
        private void trackBarRinger_Scroll(object sender, EventArgs e)
        {
            try
            {
                float volume = trackBarRinger.Value / 100f;
                ringdevice.AudioEndpointVolume.MasterVolumeLevelScalar = volume;
                bool isMute = (trackBarRinger.Value == 0);
                UpdateRingerUI(isMute);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in TrackBar1_Scroll Error:{0}", ex));
            }
        }


        /// <summary>
        /// Stores the mute state in IsMute and reflects it in the ringer icon. Only the first
        /// shortcut button whose text contains "(F12)" is relabeled. Both new labels keep "(F12)",
        /// so later calls find the same button again.
        /// </summary>
        private void UpdateRingerUI(bool isMute)
        {
            try
            {
                IsMute = isMute;
                pictureBoxRinger.Image = isMute ? global::TaldeLia.Properties.Resources.icons8_speaker_off_30__3_: global::TaldeLia.Properties.Resources.icons8_speaker_30__5_;

                foreach (Button button in shortcutButtons)
                {
                    if (button.Text.Contains("(F12)"))
                    {
                        
                        button.Text = isMute ? "Ringer Off\n(F12)" :"Ringer On\n(F12)";

                        break;
                    }
                    
                }
            }
            catch(Exception ex)
            {
                log.Error(string.Format("Error in UpdateRingerUI Error:{0}", ex));

            }
        }


        /// <summary>
        /// Releases the designer-created components container before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
