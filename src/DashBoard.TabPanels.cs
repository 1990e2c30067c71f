/*
 * Builds and drives the right-hand tab area of the dashboard: a strip of five tab buttons and the
 * notepad, parked-calls and CDR panels it switches between, plus the hold and unhold actions bound
 * to keys. The panels share one layout rule: the usable width is panel2 minus the call grid and
 * the dialer, and each panel sits just right of the call grid, below tabsPanel. showTabs therefore
 * has to size tabsPanel before the show*Panel methods read its height. Grid rows are later read
 * back by column name, in the search filter and the double-click handlers. Those handlers pass the
 * chosen number to TelephonyApplication.MakeCall, either to resume a parked session or to redial.
 */
using NAudio.Wave;
using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TaldeLia;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using NAudio.CoreAudioApi;
using pjsua2xamarin;
using System.Linq;
using MaterialSkin.Controls;

namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// Puts the call that is talking now on hold. The first row from getActualTalkingCall
        /// supplies a CallID, which is looked up in the ActiveCallManager singleton. Both the
        /// ActiveCall and its id are then passed to HoldCallonBtn. If there are no rows or the
        /// lookup returns null, it only logs. Any exception is caught and logged, so a key press
        /// never lets an error escape.
        /// </summary>
        private void setholdCall()
        {
            try
            {
                log.Error("On preseing Hold key initiate to find Active call");
                // Null and an empty array are both treated as having no talking call.
                DataRow[] callsdata = TelephonyApplication.activeCallData.getActualTalkingCall();
                if (callsdata != null && callsdata.Length > 0)
                {

                    // Only the first row is used; any further talking rows are ignored.
                    string callId = callsdata[0]["CallID"].ToString();
                    ActiveCall currentActiveCall = ActiveCallManager.Instance.GetCall(callId);
                    if (currentActiveCall != null)
                    {
                        TelephonyApplication.HoldCallonBtn(currentActiveCall, callId);

                    }
                    else
                    {
                        log.Error("On preseing Hold key there is no Active call found for callid:" + callId);

                    }
                }
                else
                {
                    log.Error("On preseing Hold key there is no Active call found");

                }

            }
            catch (Exception ex)
            {

                log.Error("An error occurred on setholdCall Error:" + ex);
            }
        }
        /// <summary>
        /// Swaps between the held call and the live one. If a held row exists and no other call is
        /// live, or the held call is already the current one, it only resumes the held call.
        /// Otherwise it holds the current call, resumes the held one and records the held one as
        /// current. With no held rows it holds whatever call is current.
        /// </summary>
        private void toggleHoldUnhold()
        {
            try
            {
                // Only the first held row is acted on, so with several held calls the same one is
                // picked each time.
                DataRow[] callsdata = TelephonyApplication.activeCallData.getHoldCallsData();

                if (callsdata != null && callsdata.Length > 0)
                {
                    string Calleridnumber = callsdata[0]["RemotePartyNumber"].ToString();
                    string Callstatus = callsdata[0]["CallStatus"].ToString();
                    log.Info("On Key Press Getting Holdcallsdata number:" + Calleridnumber + ",status:" + Callstatus);
                    string callId = callsdata[0]["CallID"].ToString();
                    ActiveCall holdingCall = ActiveCallManager.Instance.GetCall(callId);
                    // Example: call A is live and B is held. The else branch holds A, resumes B
                    // and sets B as current. On the next press A is the held row, so B is held and
                    // A resumed.
                    if (TelephonyApplication.currentActiveCall == null || TelephonyApplication.currentActiveCall == holdingCall)
                    {
                        TelephonyApplication.UnHoldCallonBtn(holdingCall, callId);
                    }
                    else
                    {
                        // The steps run in this order: hold the current call, resume the held
                        // call, then update currentActiveCall. Updating it last means the next
                        // toggle sees the swapped state.
                        TelephonyApplication.HoldCallonBtn(TelephonyApplication.currentActiveCall, callId);
                        TelephonyApplication.UnHoldCallonBtn(holdingCall, callId);
                        TelephonyApplication.currentActiveCall = holdingCall;
                    }
                }
                else
                {
                    // No held row means there is no id to supply, so an empty id is passed with
                    // the current call.
                    TelephonyApplication.HoldCallonBtn(TelephonyApplication.currentActiveCall, "");
                }

            }
            catch (Exception ex)
            {
                log.Error("An error occurred on toggleHoldUnhold Error:" + ex);

            }
        }
        /// <summary>
        /// Lays out tabsPanel at the top of panel2, right of the call grid, and fills it with five
        /// 70x28 buttons placed edge to edge. The buttons are Contacts, DSS, CDR, Parked and
        /// Notepad. All of them start in the unselected LightSkyBlue style; the click handlers turn
        /// the chosen one green.
        /// </summary>
        private void showTabs()
        {
            try
            {
			// Yposition is 0, so the Y coordinate is 0 and the Yposition * 2 term below subtracts
			// nothing from the width.
			int Yposition = 0;

                // The panel layouts read tabsPanel.Height to place themselves below the strip, so
                // their positions depend on this height being set first.
                tabsPanel.Height = 30;
                tabsPanel.Location = new System.Drawing.Point(callgridPanel.Width + 2, Yposition);
                // Width is the gap between the call grid and the dialer. Example: panel2 1200,
                // callgridPanel 400 and Dailer 300 give a 500 px strip.
                tabsPanel.Size = new System.Drawing.Size((panel2.Width - callgridPanel.Width - Dailer.Width - Yposition * 2), 30);
                panel2.Controls.Add(tabsPanel);

                buttonShowContacts.Text = "Contacts";
                buttonShowContacts.Size = new System.Drawing.Size(70, 28);
                buttonShowContacts.Font = new System.Drawing.Font("Nirmala UI", 8, FontStyle.Bold);
                buttonShowContacts.BackColor = Color.LightSkyBlue;
                buttonShowContacts.ForeColor = Color.Black;
                buttonShowContacts.FlatStyle = FlatStyle.Flat;
                buttonShowContacts.FlatAppearance.BorderSize = 1;
                buttonShowContacts.Cursor = Cursors.Hand;
                // Each button gets its own handler; the handler is what shows its panel and hides
                // the others.
                buttonShowContacts.Click += new EventHandler(ButtonShowContacts_Click);
                buttonShowContacts.Location = new System.Drawing.Point(0, 2);
                tabsPanel.Controls.Add(buttonShowContacts);

                buttonShowDss.Text = "DSS";
                buttonShowDss.Size = new System.Drawing.Size(70, 28);
                buttonShowDss.Font = new System.Drawing.Font("Nirmala UI", 8, FontStyle.Bold);
                buttonShowDss.BackColor = Color.LightSkyBlue;
                buttonShowDss.ForeColor = Color.Black;
                buttonShowDss.FlatStyle = FlatStyle.Flat;
                buttonShowDss.FlatAppearance.BorderSize = 1;
                buttonShowDss.Cursor = Cursors.Hand;
                buttonShowDss.Click += new EventHandler(buttonShowDss_Click);
                // X offsets step by the 70 px button width, so the five buttons span 0 to 350 px
                // with no gaps.
                buttonShowDss.Location = new System.Drawing.Point(70, 2);
                tabsPanel.Controls.Add(buttonShowDss);

                buttonShowCdrs.Text = "CDR";
                buttonShowCdrs.Size = new System.Drawing.Size(70, 28);
                buttonShowCdrs.Font = new System.Drawing.Font("Nirmala UI", 8, FontStyle.Bold);
                buttonShowCdrs.BackColor = Color.LightSkyBlue;
                buttonShowCdrs.ForeColor = Color.Black;
                buttonShowCdrs.FlatStyle = FlatStyle.Flat;
                buttonShowCdrs.FlatAppearance.BorderSize = 1;
                buttonShowCdrs.Cursor = Cursors.Hand;
                buttonShowCdrs.Click += new EventHandler(buttonShowCdrs_Click);
                buttonShowCdrs.Location = new System.Drawing.Point(140, 2);
                tabsPanel.Controls.Add(buttonShowCdrs);

                buttonShowParkedCalls.Text = "Parked";
                buttonShowParkedCalls.Size = new System.Drawing.Size(70, 28);
                buttonShowParkedCalls.Font = new System.Drawing.Font("Nirmala UI", 8, FontStyle.Bold);
                buttonShowParkedCalls.BackColor = Color.LightSkyBlue;
                buttonShowParkedCalls.ForeColor = Color.Black;
                buttonShowParkedCalls.FlatStyle = FlatStyle.Flat;
                buttonShowParkedCalls.FlatAppearance.BorderSize = 1;
                buttonShowParkedCalls.Cursor = Cursors.Hand;
                buttonShowParkedCalls.Click += new EventHandler(buttonShowParkedCalls_Click);
                buttonShowParkedCalls.Location = new System.Drawing.Point(210, 2);
                tabsPanel.Controls.Add(buttonShowParkedCalls);


                buttonScratchPad.Text = "Notepad";
                buttonScratchPad.Size = new System.Drawing.Size(70, 28);
                buttonScratchPad.Font = new System.Drawing.Font("Nirmala UI", 8, FontStyle.Bold);
                buttonScratchPad.BackColor = Color.LightSkyBlue;
                buttonScratchPad.ForeColor = Color.Black;
                buttonScratchPad.FlatStyle = FlatStyle.Flat;
                buttonScratchPad.FlatAppearance.BorderSize = 1;
                buttonScratchPad.Cursor = Cursors.Hand;
                // The Notepad button opens the scratch pad panel built by showScratchPadPanel.
                buttonScratchPad.Click += new EventHandler(buttonScratchPad_Click);
                buttonScratchPad.Location = new System.Drawing.Point(280, 2);
                tabsPanel.Controls.Add(buttonScratchPad);
            }
            catch (Exception ex)
            {
                log.Error("error in function showTabs:  Error:" + ex);
            }
        }

        /// <summary>
        /// Fills the scratch pad from a per-user text file under the app data root, named after the
        /// login user name. A missing file leaves the current text unchanged; read errors are
        /// logged, not shown.
        /// </summary>
        private void LoadScratchPadFromFile()
        {
            try
            {
                // Including the login user name gives each user a separate notepad file.
                string NotepadPath = Path.Combine(AppPaths.GetAppDataRoot(), Login.loginUserName + "_notepad.txt");
                if (File.Exists(NotepadPath))
                {
                    scratchPad.Text = File.ReadAllText(NotepadPath);
                }
            }
            catch (Exception ex)
            {
                log.Error($"Error loading ScratchPad file: {ex}");
            }

        }

        /// <summary>
        /// Adds the notepad panel to panel2 in the tab area and styles the scratch pad text box
        /// inside it. It then loads the saved text and attaches the Copy/Paste menu. Errors during
        /// setup are logged.
        /// </summary>
        private void showScratchPadPanel()
        {
            try
            {
                panel2.Controls.Add(tabScratchPadPanel);
                tabScratchPadPanel.AutoScroll = true;
                // Same width rule as the other panels, less 5 px; height is what remains below the
                // tab strip.
                tabScratchPadPanel.Size = new System.Drawing.Size((panel2.Width - callgridPanel.Width - Dailer.Width - 5), panel2.Height - tabsPanel.Height);
                // Offsets of 3 and 5 px leave a small gap from the call grid and the tab strip.
                tabScratchPadPanel.Location = new System.Drawing.Point(callgridPanel.Width + 3, tabsPanel.Height + 5);


                scratchPad.Multiline = true;
                // Word wrap is off, so long lines scroll sideways using the horizontal bar enabled
                // below.
                scratchPad.WordWrap = false;
                scratchPad.Font = new Font("Consolas", 15);
                scratchPad.BorderStyle = BorderStyle.FixedSingle;
                // AcceptsTab and AcceptsReturn make Tab and Enter insert text instead of moving
                // focus or pressing a default button.
                scratchPad.AcceptsTab = true;
                scratchPad.AcceptsReturn = true;
                scratchPad.Width = tabScratchPadPanel.Width;
                // The text box is 107 px shorter than its panel.
                scratchPad.Height = (tabScratchPadPanel.Height - 107);
                scratchPad.ScrollBars = ScrollBars.Both;
                scratchPad.Location = new System.Drawing.Point(2, 0);
                scratchPad.BackColor = System.Drawing.Color.LightYellow;

                tabScratchPadPanel.Controls.Add(scratchPad);

                // The saved text is loaded after the box is added and styled, then the context
                // menu is attached.
                LoadScratchPadFromFile();
                InitScratchPadContextMenu();
            }
            catch (Exception ex)
            {
                log.Error($"Error in showScratchPadPanel Error:{ex}");
            }
        }

        /// <summary>
        /// Replaces the scratch pad's right-click menu with Copy and Paste items. Each click
        /// handler catches and logs its own clipboard errors.
        /// </summary>
        private void InitScratchPadContextMenu()
        {
            var menu = new ContextMenuStrip();

            var copyItem = new ToolStripMenuItem("Copy");
            var pasteItem = new ToolStripMenuItem("Paste");

            copyItem.Click += (s, e) =>
            {
                try
                {
                    // Copy is skipped when nothing is selected, because Clipboard.SetText rejects
                    // an empty string.
                    if (!string.IsNullOrEmpty(scratchPad.SelectedText))
                        Clipboard.SetText(scratchPad.SelectedText);
                }
                catch (Exception ex)
                {
                    log.Error($"Error in InitScratchPadContextMenu Copy: {ex}");
                }
            };

            pasteItem.Click += (s, e) =>
            {
                try
                {
                    // Paste runs only when the clipboard holds text, so other clipboard formats
                    // are never pasted into the notepad.
                    if (Clipboard.ContainsText())
                        scratchPad.Paste();
                }
                catch (Exception ex)
                {
                    log.Error($"Error in InitScratchPadContextMenu Paste: {ex}");
                }
            };

            menu.Items.Add(copyItem);
            menu.Items.Add(pasteItem);

            scratchPad.ContextMenuStrip = menu;
            scratchPad.ShortcutsEnabled = true; // Ctrl+C/Ctrl+V already work

        }


        /// <summary>
        /// Gives the dial pad text box the same Copy/Paste right-click menu as the scratch pad,
        /// with the same guards and logging.
        /// </summary>
        private void InitDialPadTextBoxContextMenu()
        {
            var menu = new ContextMenuStrip();
            var copyItem = new ToolStripMenuItem("Copy");
            var pasteItem = new ToolStripMenuItem("Paste");

            copyItem.Click += (s, e) =>
            {
                try
                {
                    // An empty selection is skipped for the same reason as in the scratch pad
                    // menu.
                    if (!string.IsNullOrEmpty(textBox1.SelectedText))
                        Clipboard.SetText(textBox1.SelectedText);
                }
                catch (Exception ex)
                {
                    log.Error($"Error in InitDialPadTextBoxContextMenu Copy: {ex}");
                }

            };

            pasteItem.Click += (s, e) =>
            {
                try
                {
                    // Pastes only when text is on the clipboard.
                    if (Clipboard.ContainsText())
                        textBox1.Paste();
                }
                catch (Exception ex)
                {
                    log.Error($"Error in InitDialPadTextBoxContextMenu Paste: {ex}");
                }

            };
            menu.Items.Add(copyItem);
            menu.Items.Add(pasteItem);

            textBox1.ContextMenuStrip = menu;
            textBox1.ShortcutsEnabled = true; // Ctrl+C/Ctrl+V already work
        }


        /// <summary>
        /// Switches to the Notepad tab. The notepad panel is shown and focused, and the other four
        /// tab panels are hidden. Every other button is reset to the unselected colours, so only
        /// Notepad looks active.
        /// </summary>
        private void buttonScratchPad_Click(object sender, EventArgs e)
        {
            // Show the Scratch Pad panel
            tabScratchPadPanel.Show();
            // Focus puts the cursor in the notepad, so typing starts there at once.
            scratchPad.Focus();
            tabCdrsgridPanel.Hide();
            tabParkedCallsgridPanel.Hide();
            tabDSSPanel.Hide();
            tabContactgridPanel.Hide();

            buttonScratchPad.BackColor = Color.Green;
            buttonScratchPad.ForeColor = Color.White;

            buttonShowContacts.BackColor = Color.LightSkyBlue;
            buttonShowContacts.ForeColor = Color.Black;
            buttonShowParkedCalls.BackColor = Color.LightSkyBlue;
            buttonShowParkedCalls.ForeColor = Color.Black;

            buttonShowCdrs.BackColor = Color.LightSkyBlue;
            buttonShowCdrs.ForeColor = Color.Black;
            buttonShowDss.BackColor = Color.LightSkyBlue;
            buttonShowDss.ForeColor = Color.Black;
        }

        /// <summary>
        /// Builds the parked-calls tab: a search row with a count label above a read-only grid. The
        /// grid has five columns, the last a hidden session id. A double-click on a row picks up
        /// that parked call. The Contains checks keep the search panel and grid from being added to
        /// the panel twice.
        /// </summary>
        private void showParkedCallsPanel()
        {
            try
            {
                panel2.Controls.Add(tabParkedCallsgridPanel);
                // The panel spans the full gap between the call grid and the dialer and sits
                // directly under the tab strip.
                tabParkedCallsgridPanel.Size = new System.Drawing.Size((panel2.Width - callgridPanel.Width - Dailer.Width), panel2.Height - tabsPanel.Height);
                tabParkedCallsgridPanel.Location = new System.Drawing.Point(callgridPanel.Width, tabsPanel.Height);
                tabParkedCallsgridPanel.Visible = true;

                ParkedCallsSearchPanel.Size = new System.Drawing.Size(tabParkedCallsgridPanel.Width - 5, 28);
                ParkedCallsSearchPanel.Location = new System.Drawing.Point(3, 0);

                txtParkedCallsSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                txtParkedCallsSearch.Location = new System.Drawing.Point(0, 2);
                txtParkedCallsSearch.Name = "txtParkedCallsSearch";
                // The search box is 242 px narrower than the search row, leaving room on the right
                // for the count label.
                txtParkedCallsSearch.Size = new System.Drawing.Size((ParkedCallsSearchPanel.Width - 242), 10);
                txtParkedCallsSearch.TabIndex = 1;
                txtParkedCallsSearch.Multiline = false;
                txtParkedCallsSearch.Font = new System.Drawing.Font("Nirmala UI", 9.0f, FontStyle.Regular);
                txtParkedCallsSearch.Height = 30;
                // Each keystroke in the search box re-runs the row filter below.
                txtParkedCallsSearch.TextChanged += new System.EventHandler(this.txtParkedCallsSearch_TextChanged);

                // The count is read once here, so the label shows totalparkedCallsCount as it was
                // when the panel was built.
                parkedCallCount.Text = $"Count: {totalparkedCallsCount}";
                parkedCallCount.Font = new System.Drawing.Font("Nirmala UI", 10.0f, FontStyle.Bold);
                parkedCallCount.Location = new System.Drawing.Point(txtParkedCallsSearch.Width + 50, 2);
                parkedCallCount.TextAlign = ContentAlignment.MiddleLeft;
                parkedCallCount.Height = 25;
                // Docking to the right places the label at the row's right edge. Docking controls
                // its position, so the Location set above does not apply while it is docked.
                parkedCallCount.Dock = DockStyle.Right;
                parkedCallCount.BackColor = Color.FromArgb(26, 32, 53);
                parkedCallCount.BackColor = Color.FromArgb(26, 32, 53);
                parkedCallCount.BackColor = Color.FromArgb(26, 32, 53);
                parkedCallCount.ForeColor = System.Drawing.Color.White;

                ParkedCallsSearchPanel.Controls.Add(txtParkedCallsSearch);
                ParkedCallsSearchPanel.Controls.Add(parkedCallCount);

                if (!tabParkedCallsgridPanel.Controls.Contains(ParkedCallsSearchPanel))
                    tabParkedCallsgridPanel.Controls.Add(ParkedCallsSearchPanel);

                // Grid height is the panel height less the 28 px search row, the 30 px tab strip
                // and 65 px. For a 600 px panel: 600 - 28 - 30 - 65 = 477.
                int parkedGridHeight = tabParkedCallsgridPanel.Height - ParkedCallsSearchPanel.Height - tabsPanel.Height - 65;
                dataGridViewParkedCalls.Size = new System.Drawing.Size(tabParkedCallsgridPanel.Width - 5, parkedGridHeight);
                // Y = 28 + 30 - 30 = 28, which puts the grid directly below the search row.
                dataGridViewParkedCalls.Location = new System.Drawing.Point(3, (ParkedCallsSearchPanel.Height + tabsPanel.Height - 30));

                // Configure column headers
                dataGridViewParkedCalls.ColumnHeadersHeight = 28;

                // Configure cell styles
                dataGridViewParkedCalls.BackgroundColor = Color.FromArgb(229, 228, 226);
                dataGridViewParkedCalls.ForeColor = Color.Black;
                dataGridViewParkedCalls.BorderStyle = BorderStyle.Fixed3D;
                dataGridViewParkedCalls.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dataGridViewParkedCalls.AllowUserToResizeRows = false;
                dataGridViewParkedCalls.AllowUserToResizeColumns = false;
                dataGridViewParkedCalls.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                dataGridViewParkedCalls.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(26, 32, 53);
                dataGridViewParkedCalls.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
                dataGridViewParkedCalls.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font("Segoe UI", 9, FontStyle.Bold);
                dataGridViewParkedCalls.RowTemplate.Height = 18;
                dataGridViewParkedCalls.RowsDefaultCellStyle.BackColor = Color.FromArgb(229, 228, 226);
                dataGridViewParkedCalls.RowsDefaultCellStyle.ForeColor = Color.Black;
                dataGridViewParkedCalls.ScrollBars = ScrollBars.Vertical;
                dataGridViewParkedCalls.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
                dataGridViewParkedCalls.Font = new System.Drawing.Font("Nirmala UI", 10, FontStyle.Bold);

                // Set up columns
                dataGridViewParkedCalls.ReadOnly = true;
                dataGridViewParkedCalls.AllowUserToAddRows = false;
                // The search filter and the double-click handler read these column names as keys,
                // so renaming a column breaks both.
                dataGridViewParkedCalls.ColumnCount = 5;
                dataGridViewParkedCalls.Columns[0].Name = "Caller Name";
                dataGridViewParkedCalls.Columns[1].Name = "Caller Number";
                dataGridViewParkedCalls.Columns[2].Name = "Parked Time";
                dataGridViewParkedCalls.Columns[3].Name = "Duration";
                // The session id column stays hidden but is read on double-click and passed to
                // MakeCall.
                dataGridViewParkedCalls.Columns[4].Name = "sessionuuid";
                dataGridViewParkedCalls.Columns[4].Visible = false;
                dataGridViewParkedCalls.RowHeadersVisible = false;
                // Each visible column gets a quarter of the grid width, e.g. 150 px each on a 600
                // px grid.
                dataGridViewParkedCalls.Columns[0].Width = dataGridViewParkedCalls.Width / 4;
                dataGridViewParkedCalls.Columns[1].Width = dataGridViewParkedCalls.Width / 4;
                dataGridViewParkedCalls.Columns[2].Width = dataGridViewParkedCalls.Width / 4;
                dataGridViewParkedCalls.Columns[3].Width = dataGridViewParkedCalls.Width / 4;

                if (!tabParkedCallsgridPanel.Controls.Contains(dataGridViewParkedCalls))
                    tabParkedCallsgridPanel.Controls.Add(dataGridViewParkedCalls);

                tabParkedCallsgridPanel.Show();
                tabParkedCallsgridPanel.PerformLayout();
                tabParkedCallsgridPanel.Invalidate();

                // Configure selection mode
                dataGridViewParkedCalls.MultiSelect = false;
                // No row starts selected, and the double-click handler needs a selected row before
                // it acts.
                dataGridViewParkedCalls.ClearSelection();

                dataGridViewParkedCalls.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridViewParkedCalls_CellDoubleClick);
            }
            catch (Exception ex)
            {
                log.Error($"error in function CDRS showParkedCallsPanel Error:{ex}");
            }
        }

        /// <summary>
        /// Filters the parked-calls grid as the user types. A row stays visible when its name or
        /// its number contains the search text, compared case-insensitively. The first visible
        /// match is then selected. An empty search matches every row that has a name or a number,
        /// since Contains("") is true.
        /// </summary>
        private void txtParkedCallsSearch_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Example: typing "55" keeps a row whose number is "0155123" and hides one with
                // "0166".
                string search = txtParkedCallsSearch.Text.ToLower();
                bool firstMatchSelected = false;
                foreach (DataGridViewRow row in dataGridViewParkedCalls.Rows)
                {
                    // A row whose name and number are both null never matches and is hidden.
                    bool isMatch = false;

                    // Skip the new row (empty row)
                    if (!row.IsNewRow)
                    {
                        // Check Caller Name column
                        if (row.Cells["Caller Name"].Value != null &&
                            row.Cells["Caller Name"].Value.ToString().ToLower().Contains(search))
                        {
                            isMatch = true;
                        }
                        // Check Caller Number column
                        else if (row.Cells["Caller Number"].Value != null &&
                                 row.Cells["Caller Number"].Value.ToString().ToLower().Contains(search))
                        {
                            isMatch = true;
                        }

                        // Set visibility and track first match
                        row.Visible = isMatch;
                        // MultiSelect is false, so selecting the first match replaces any earlier
                        // selection.
                        if (isMatch && !firstMatchSelected)
                        {
                            row.Selected = true;
                            firstMatchSelected = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error($"Error in txtParkedCallsSearch_TextChanged Error:{ex}");

            }

        }

        /// <summary>
        /// Picks up a parked call from a double-clicked row. It does nothing while break or pause
        /// mode is on. Otherwise it reads the name, number and hidden session id from the row and
        /// calls MakeCall in "connectcall" mode with that session id. A null cell makes ToString
        /// throw, and that error is caught and logged.
        /// </summary>
        private void dataGridViewParkedCalls_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (isBreakPausePressed)
            {
                log.Info("Could not continue process due to in breaking mod dataGridViewParkedCalls_CellDoubleClick");
                return;
            }

            try
            {
                // Header double-clicks give RowIndex -1 and are ignored, and a row must also be
                // selected.
                if (e.RowIndex >= 0 && dataGridViewParkedCalls.SelectedRows.Count > 0)
                {
                    string callerNumber = dataGridViewParkedCalls.Rows[e.RowIndex].Cells["Caller Number"].Value.ToString();
                    string callerName = dataGridViewParkedCalls.Rows[e.RowIndex].Cells["Caller Name"].Value.ToString();
                    string sessionuuid = dataGridViewParkedCalls.Rows[e.RowIndex].Cells["sessionuuid"].Value.ToString();
                    log.Info("On UnarkedCalls_CellDoubleClick hit Unpark for Number:" + callerNumber + "-" + callerName + "-" + sessionuuid);
                    // The session id and the "connectcall" mode set this call apart from a plain
                    // redial, which the CDR handler makes with null for both.
                    TelephonyApplication.MakeCall(callerNumber, false, sessionuuid, "connectcall", callerName, callerName);
                    // Clearing the selection means a new double-click must select a row again
                    // before it acts.
                    dataGridViewParkedCalls.ClearSelection();
                }
            }
            catch (Exception ex)
            {
                log.Error($"Error dataGridViewParkedCalls_CellDoubleClick Error:{ex}");

            }

        }

        /// <summary>
        /// Builds the call-history (CDR) tab: a search row with a count label above a read-only
        /// grid. The grid has four text columns and an image column for call direction.
        /// Double-click and mouse-click handlers are attached to it. Contains checks keep the
        /// search panel and grid from being added twice.
        /// </summary>
        private void showCdrsPanel()
        {
            try
            {
                panel2.Controls.Add(tabCdrsgridPanel);
                int widthOffset = 10;
                // Unlike the parked-calls panel, its height is panel2 less a fixed 130 px.
                tabCdrsgridPanel.Size = new System.Drawing.Size((panel2.Width - callgridPanel.Width - Dailer.Width), panel2.Height - 130);
                tabCdrsgridPanel.Location = new System.Drawing.Point(callgridPanel.Width, tabsPanel.Height);
                tabCdrsgridPanel.Visible = true;

                cdrsSearchPanel.Size = new System.Drawing.Size(tabCdrsgridPanel.Width - 10, 28);
                cdrsSearchPanel.Location = new System.Drawing.Point(3, 0);

                txtCdrsSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                txtCdrsSearch.Location = new System.Drawing.Point(0, 2);
                txtCdrsSearch.Name = "txtCdrsSearch";
                // The search box is 241 px narrower than its row, leaving room for the count label
                // docked at the right.
                txtCdrsSearch.Size = new System.Drawing.Size((cdrsSearchPanel.Width - 241), 20);
                txtCdrsSearch.TabIndex = 1;
                txtCdrsSearch.Multiline = false;
                txtCdrsSearch.Font = new System.Drawing.Font("Nirmala UI", 9.0f, FontStyle.Regular);
                txtCdrsSearch.Height = 30;
                txtCdrsSearch.TextChanged += new System.EventHandler(this.txtCdrsSearch_TextChanged);

                // The count is read once, at build time.
                cdrsCallCount.Text = $"Count: {totalCdrsCount}";
                cdrsCallCount.Font = new System.Drawing.Font("Nirmala UI", 10.0f, FontStyle.Bold);
                cdrsCallCount.Location = new System.Drawing.Point(txtCdrsSearch.Width + 50, 2);
                cdrsCallCount.TextAlign = ContentAlignment.MiddleLeft;
                cdrsCallCount.Height = 25;
                cdrsCallCount.Dock = DockStyle.Right;
                cdrsCallCount.BackColor = Color.FromArgb(26, 32, 53);
                cdrsCallCount.BackColor = Color.FromArgb(26, 32, 53);
                cdrsCallCount.BackColor = Color.FromArgb(26, 32, 53);
                cdrsCallCount.ForeColor = System.Drawing.Color.White;

                cdrsSearchPanel.Controls.Add(txtCdrsSearch);
                cdrsSearchPanel.Controls.Add(cdrsCallCount);

                if (!tabCdrsgridPanel.Controls.Contains(cdrsSearchPanel))
                    tabCdrsgridPanel.Controls.Add(cdrsSearchPanel);

                // The grid is 10 px narrower and 30 px shorter than its panel.
                dataGridViewCdrs.Size = new System.Drawing.Size((tabCdrsgridPanel.Width - widthOffset), (tabCdrsgridPanel.Height - 30));
                // Y = 28 + 30 - 30 = 28, so the grid starts just under the search row.
                dataGridViewCdrs.Location = new System.Drawing.Point(3, (cdrsSearchPanel.Height + tabsPanel.Height - 30));

                // Configure cell styles
                dataGridViewCdrs.BackgroundColor = Color.FromArgb(229, 228, 226);
                dataGridViewCdrs.ForeColor = Color.Black;
                dataGridViewCdrs.BorderStyle = BorderStyle.Fixed3D;
                dataGridViewCdrs.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dataGridViewCdrs.AllowUserToResizeRows = false;
                dataGridViewCdrs.AllowUserToResizeColumns = false;
                dataGridViewCdrs.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                dataGridViewCdrs.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(26, 32, 53);
                dataGridViewCdrs.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
                dataGridViewCdrs.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font("Segoe UI", 9, FontStyle.Bold);
                dataGridViewCdrs.RowTemplate.Height = 18;
                dataGridViewCdrs.RowsDefaultCellStyle.BackColor = Color.FromArgb(229, 228, 226);
                dataGridViewCdrs.RowsDefaultCellStyle.ForeColor = Color.Black;
                dataGridViewCdrs.ScrollBars = ScrollBars.Both;
                dataGridViewCdrs.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
                dataGridViewCdrs.Font = new System.Drawing.Font("Nirmala UI", 10, FontStyle.Bold);

                // Set up columns - ensure correct order
                dataGridViewCdrs.ReadOnly = true;
                // The double-click handler reads the Name and Number columns by name.
                dataGridViewCdrs.ColumnCount = 4;
                dataGridViewCdrs.Columns[0].Name = "Name";
                dataGridViewCdrs.Columns[1].Name = "Number";
                dataGridViewCdrs.Columns[2].Name = "Call Start Time";
                dataGridViewCdrs.Columns[3].Name = "Duration";
                dataGridViewCdrs.RowHeadersVisible = false;

                // The direction icon column is appended as the fifth column, index 4. Its key is
                // "In/Out" while its header shows "I/O", and Zoom scales the icon to fit the cell.
                var incomingOutgoingIconColumn = new DataGridViewImageColumn
                {
                    Name = "In/Out",
                    HeaderText = "I/O",
                    ImageLayout = DataGridViewImageCellLayout.Zoom
                };

                dataGridViewCdrs.AllowUserToAddRows = false;
                dataGridViewCdrs.Columns.Add(incomingOutgoingIconColumn);
                // Width fractions are 1/4, 1/5, 1/3 and 1/7 for the four text columns. For a 700
                // px grid these are 175, 140, 233 and 100.
                dataGridViewCdrs.Columns[0].Width = dataGridViewCdrs.Width / 4; // Set Name column width
                dataGridViewCdrs.Columns[1].Width = dataGridViewCdrs.Width / 5; // Set Number column width
                dataGridViewCdrs.Columns[2].Width = dataGridViewCdrs.Width / 3; // Set Time column width
                dataGridViewCdrs.Columns[3].Width = dataGridViewCdrs.Width / 7; // Set Duration column width

                if (!tabCdrsgridPanel.Controls.Contains(dataGridViewCdrs))
                    tabCdrsgridPanel.Controls.Add(dataGridViewCdrs);

                tabCdrsgridPanel.Show();
                tabCdrsgridPanel.PerformLayout();
                tabCdrsgridPanel.Invalidate();

                // Configure selection mode
                dataGridViewCdrs.MultiSelect = false;
                dataGridViewCdrs.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridViewCdrs_CellDoubleClick);
                dataGridViewCdrs.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridViewCdrs_CellMouseClick);

            }
            catch (Exception ex)
            {
                log.Error($"error in function CDRS showCdrsPanel Error:{ex}");
            }
        }

        /// <summary>
        /// Redials the number from a double-clicked CDR row. It does nothing while break or pause
        /// mode is on. The caller id passed to MakeCall is the number followed by the name in
        /// parentheses. After dialling it clears the selection in the contact and CDR grids and
        /// empties both search boxes. Errors here are shown in a message box, not logged.
        /// </summary>
        private void dataGridViewCdrs_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {

            if (isBreakPausePressed)
            {
                log.Info("Could not continue process due to in breaking mod dataGridViewCdrs_CellDoubleClick");
                return;
            }
            try
            {
                if (e.RowIndex >= 0)
                {
                    string number = dataGridViewCdrs.Rows[e.RowIndex].Cells["Number"].Value.ToString();
                    string name = dataGridViewCdrs.Rows[e.RowIndex].Cells["Name"].Value.ToString();
                    // Example: number "1001" with name "Front Desk" gives "1001(Front Desk)".
                    string callerId = number + "(" + name + ")";
                    // Null is passed for both the session id and the mode, which makes this a
                    // plain outgoing call rather than a parked-call pickup.
                    TelephonyApplication.MakeCall(number, false, null, null, "", callerId);
                    dataGridViewContacts.ClearSelection();
                    dataGridViewCdrs.ClearSelection();
                    // Emptying a search box that held text raises its TextChanged event, so its
                    // filter handler runs again.
                    txtContactSearch.Text = "";
                    txtCdrsSearch.Text = "";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
    }
}
