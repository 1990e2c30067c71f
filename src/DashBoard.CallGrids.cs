/*
 * Builds the dashboard's call area inside panel2: a header strip of counter labels above the
 * incoming-call grid, an active-call grid, a block of shortcut buttons and a panel of three queue
 * checkboxes. Both grids are DataGridViews with one pre-created row per possible call (maxCalls),
 * all hidden at start. Their hidden ChannelID and CallID columns carry the identifiers that the
 * double-click handlers pass to ActiveCallManager and TelephonyApplication. Double-clicking
 * answers an incoming call or toggles hold on an active one, unless the static break-pause flag is
 * set. Layout is positional, so the active grid must be placed after urgentCallGrid, and every
 * setup method here subscribes its event handlers with += each time it runs.
 */
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using pjsua2xamarin;
using System.Net.Http;
using log4net.Repository.Hierarchy;
using log4net;
using log4net.Core;
using System.Collections;

namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        #region Incoming-Active-Call Grid and controlls
        /// <summary>
        /// Adds callgridPanel to panel2 and fills its top 30 pixels with a flow-layout header: the
        /// title, AS, AV, AT, AB and P label/count pairs, then the receive count. It then places
        /// the incoming grid directly beneath the header. Any exception is logged and not rethrown,
        /// so a failure part way leaves the header or grid only partly built.
        /// </summary>
        private void showIncomingCallGrid()
        {
            try
            {
                panel2.Controls.Add(callgridPanel);
                // With AutoSize and WrapContents off, the header stays a single 30-pixel row, and
                // labels that do not fit are clipped instead of moving onto a second line.
                incomingpaneltext.AutoSize = false;
                incomingpaneltext.WrapContents = false;
                incomingpaneltext.FlowDirection = FlowDirection.LeftToRight;
                incomingpaneltext.BackColor = Color.SlateBlue;
                // The header takes the title label's current position before that label is moved
                // inside it.
                incomingpaneltext.Location = incomingCallGridLabel.Location;
                incomingCallGridLabel.Text = "Incoming Call";
                incomingCallGridLabel.ForeColor = Color.White;
                incomingCallGridLabel.TextAlign = ContentAlignment.MiddleCenter;
                incomingCallGridLabel.AutoSize = true;
                incomingCallGridLabel.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                incomingCallGridLabel.Height = 30;

                // Each pair is a pink prefix label followed by a count label that starts with
                // empty text and has its own colour.
                aslabl.Text = "AS:"; aslabl.ForeColor = Color.Pink; aslabl.TextAlign = ContentAlignment.MiddleCenter; aslabl.AutoSize = true; aslabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                ascntlabl.Text = ""; ascntlabl.ForeColor = Color.LightCyan; ascntlabl.TextAlign = ContentAlignment.MiddleCenter; ascntlabl.AutoSize = true; ascntlabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                avlabl.Text = "AV:"; avlabl.ForeColor = Color.Pink; avlabl.TextAlign = ContentAlignment.MiddleCenter; avlabl.AutoSize = true; avlabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                avcntlabl.Text = ""; avcntlabl.ForeColor = Color.OrangeRed; avcntlabl.TextAlign = ContentAlignment.MiddleCenter; avcntlabl.AutoSize = true; avcntlabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                atlabl.Text = "AT:"; atlabl.ForeColor = Color.Pink; atlabl.TextAlign = ContentAlignment.MiddleCenter; atlabl.AutoSize = true; atlabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                atcntlabl.Text = ""; atcntlabl.ForeColor = Color.BurlyWood; atcntlabl.TextAlign = ContentAlignment.MiddleCenter; atcntlabl.AutoSize = true; atcntlabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                ablabl.Text = "AB:"; ablabl.ForeColor = Color.Pink; ablabl.TextAlign = ContentAlignment.MiddleCenter; ablabl.AutoSize = true; ablabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                abcntlabl.Text = ""; abcntlabl.ForeColor = Color.Salmon; abcntlabl.TextAlign = ContentAlignment.MiddleCenter; abcntlabl.AutoSize = true; abcntlabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                parkedlabl.Text = "P:"; parkedlabl.ForeColor = Color.Pink; parkedlabl.TextAlign = ContentAlignment.MiddleCenter; parkedlabl.AutoSize = true; parkedlabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                parkedcntlabl.Text = ""; parkedcntlabl.ForeColor = Color.Salmon; parkedcntlabl.TextAlign = ContentAlignment.MiddleCenter; parkedcntlabl.AutoSize = true; parkedcntlabl.Font = new Font("Nirmala UI", 12, FontStyle.Bold);

                receiveCountLebel.Text = ""; receiveCountLebel.ForeColor = Color.GreenYellow; receiveCountLebel.AutoSize = true; receiveCountLebel.Font = new Font("Nirmala UI", 12, FontStyle.Bold);

                // Zero padding and margin on every counter label let the Layout handler below work
                // out the row's total width from preferred sizes alone; that handler later
                // overwrites each top margin.
                aslabl.Padding = new Padding(0);
                ascntlabl.Padding = new Padding(0);
                avlabl.Padding = new Padding(0);
                avcntlabl.Padding = new Padding(0);
                atlabl.Padding = new Padding(0);
                atcntlabl.Padding = new Padding(0);
                ablabl.Padding = new Padding(0);
                abcntlabl.Padding = new Padding(0);
                parkedlabl.Padding = new Padding(0);
                parkedcntlabl.Padding = new Padding(0);

                aslabl.Margin = new Padding(0);
                ascntlabl.Margin = new Padding(0);
                avlabl.Margin = new Padding(0);
                avcntlabl.Margin = new Padding(0);
                atlabl.Margin = new Padding(0);
                atcntlabl.Margin = new Padding(0);
                ablabl.Margin = new Padding(0);
                abcntlabl.Margin = new Padding(0);
                parkedlabl.Margin = new Padding(0);
                parkedcntlabl.Margin = new Padding(0);

                // The order of these Add calls is the left-to-right display order in the header.
                incomingpaneltext.Controls.Add(incomingCallGridLabel);
                incomingpaneltext.Controls.Add(aslabl);
                incomingpaneltext.Controls.Add(ascntlabl);
                incomingpaneltext.Controls.Add(avlabl);
                incomingpaneltext.Controls.Add(avcntlabl);
                incomingpaneltext.Controls.Add(atlabl);
                incomingpaneltext.Controls.Add(atcntlabl);
                incomingpaneltext.Controls.Add(ablabl);
                incomingpaneltext.Controls.Add(abcntlabl);
                incomingpaneltext.Controls.Add(parkedlabl);
                incomingpaneltext.Controls.Add(parkedcntlabl);
                incomingpaneltext.Controls.Add(receiveCountLebel);

                callgridPanel.Controls.Add(incomingpaneltext);

                int panelPadding = 0;
                // The height is panel2's height minus the shortcut panel's height at the moment
                // this runs, so the result depends on whether the shortcut panel has already been
                // sized. The width is one third of panel2, e.g. 1200 gives 400.
                callgridPanel.Height = this.panel2.Height - shortcutPanel.Height;
                callgridPanel.Width = panel2.Width / 3;
                incomingCallGridLabel.Width = callgridPanel.Width;
                callgridPanel.Padding = new Padding(panelPadding);
                incomingpaneltext.Width = callgridPanel.Width;
                incomingpaneltext.Height = 30;
                incomingpaneltext.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                // Runs on every layout pass of the header. It adds up each child's preferred width
                // plus its horizontal margin and pads the left side by half of the space left
                // over. For example, a client width of 400 with children totalling 300 gives a
                // left padding of 50. Math.Max keeps the padding at 0 when the children are wider
                // than the strip, so they then start at the left edge.
                incomingpaneltext.Layout += (s, e) =>
                {
                    // center panels inside FlowLayoutPanel
                    int totalControlWidth = incomingpaneltext.Controls
                        .Cast<Control>()
                        .Sum(c => c.PreferredSize.Width + c.Margin.Horizontal);

                    int leftPadding = Math.Max(0, (incomingpaneltext.ClientSize.Width - totalControlWidth) / 2);
                    incomingpaneltext.Padding = new Padding(leftPadding, 0, 0, 0); // add centering here

                    // Each child's top margin becomes half the gap between the strip height and
                    // the child's height, which centres it vertically. For example, a 30-pixel
                    // strip and a 22-pixel label give (30 - 22) / 2 = 4.
                    foreach (Control ctrl in incomingpaneltext.Controls)
                    {
                        ctrl.Margin = new Padding(
                            ctrl.Margin.Left,
                            (incomingpaneltext.ClientSize.Height - ctrl.Height) / 2,
                            ctrl.Margin.Right,
                            ctrl.Margin.Bottom
                        );
                    }
                };

                // The grid sits directly under the 30-pixel header, since panelPadding is 0, and
                // takes its height from GetEqualGridHeight.
                incomingCallGrid.Height = GetEqualGridHeight();
                incomingCallGrid.Width = callgridPanel.Width;
                incomingCallGrid.Location = new Point(0, panelPadding + incomingpaneltext.Height + 0);
                incomingCallGrid.BackgroundColor = Color.LightGray;
                incomingCallGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
                incomingCallGrid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
                incomingCallGrid.RowsDefaultCellStyle.BackColor = Color.FromArgb(26, 32, 53);
                incomingCallGrid.RowsDefaultCellStyle.ForeColor = Color.White;
                incomingCallGrid.AllowUserToResizeRows = false;
                incomingCallGrid.AllowUserToResizeColumns = false;
                callgridPanel.Controls.Add(this.incomingCallGrid);
                this.incomingCallGrid.Visible = true;
                this.incomingCallGrid.RowTemplate.Height = 20;
                // Pre-creates one row for each of maxCalls calls. The reset at the end hides them
                // all, so the slots exist from the start but show nothing. AllowUserToAddRows is
                // switched off below so that no blank entry row follows them.
                this.incomingCallGrid.RowCount = pjsua2xamarin.TelephonyApplication.maxCalls;
                this.incomingCallGrid.Font = new System.Drawing.Font("Nirmala UI", 9, FontStyle.Bold);
                this.incomingCallGrid.Font = new System.Drawing.Font("Nirmala UI", 9, FontStyle.Bold);
                this.incomingCallGrid.BorderStyle = BorderStyle.Fixed3D;
                // Seven columns: five visible and two hidden. ChannelID and CallID stay hidden but
                // are read by name in the double-click handlers, so renaming either of them breaks
                // call lookup.
                this.incomingCallGrid.ColumnCount = 7;
                incomingCallGrid.Columns[0].Name = "Name";
                incomingCallGrid.Columns[1].Name = "Number";
                incomingCallGrid.Columns[2].Name = "Duration";
                incomingCallGrid.Columns[3].Name = "Status";
                incomingCallGrid.Columns[4].Name = "Acd";
                incomingCallGrid.Columns[5].Name = "ChannelID";
                incomingCallGrid.Columns[6].Name = "CallID";
                incomingCallGrid.Columns[5].Visible = false;
                incomingCallGrid.Columns[6].Visible = false;
                this.incomingCallGrid.RowHeadersVisible = false;
                int colPadding = 0;
                int totalWidth = this.incomingCallGrid.Width - (colPadding * 4);
                // The visible widths are 30, 25, 15, 15 and 15 percent of the grid width, using
                // integer division. A width of 400 gives 120, 100, 60, 60 and 60. A width of 401
                // gives the same values and leaves one pixel spare. colPadding is 0, so totalWidth
                // equals the grid width.
                int col0Width = (totalWidth * 30) / 100;
                int col1Width = (totalWidth * 25) / 100;
                int col2Width = (totalWidth * 15) / 100;
                int col3Width = (totalWidth * 15) / 100;
                int col4Width = (totalWidth * 15) / 100;
                incomingCallGrid.Columns[0].Width = col0Width;
                incomingCallGrid.Columns[1].Width = col1Width;
                incomingCallGrid.Columns[2].Width = col2Width;
                incomingCallGrid.Columns[3].Width = col3Width;
                incomingCallGrid.Columns[4].Width = col4Width;
                this.incomingCallGrid.AllowUserToAddRows = false;
                this.incomingCallGrid.RowCount = pjsua2xamarin.TelephonyApplication.maxCalls;
                this.incomingCallGrid.ScrollBars = ScrollBars.Vertical;
                this.incomingCallGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                this.incomingCallGrid.ReadOnly = false;
                this.incomingCallGrid.Enabled = true;
                // Handlers are attached with +=, so running this method a second time would make
                // every click fire each handler twice.
                this.incomingCallGrid.CellClick += new DataGridViewCellEventHandler(this.DataGridViewContents_CellClick);
                this.incomingCallGrid.CellMouseDown += new DataGridViewCellMouseEventHandler(this.incomingCallGrid_CellMouseDown);
                this.incomingCallGrid.CellDoubleClick += new DataGridViewCellEventHandler(this.incomingCallGrid_CellDoubleClick);
                // Hides every pre-created row, then builds the grid's context menu.
                resetincomingCallGridView();
                InitIncomingCallContextMenu();
            }
            catch (Exception e)
            {
                log.Error("error in function showIncomingCallGrid:  Error:" + e.ToString());
            }
        }

        /// <summary>
        /// Deselects every incomingCallGrid row whose index differs from the clicked row, so at
        /// most the clicked row stays selected. The active grid attaches this same handler, but it
        /// always walks the rows of incomingCallGrid.
        /// </summary>
        private void DataGridViewContents_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                foreach (DataGridViewRow row in incomingCallGrid.Rows)
                {
                    if (row.Index != e.RowIndex)
                    {
                        row.Selected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error in function DataGridViewContents_CellClick:  Error:" + ex.ToString());
            }

        }

        /// <summary>
        /// Answers the call in the double-clicked row. The static break-pause flag blocks this
        /// entirely. Double-clicking a column header reports RowIndex -1, which is ignored. The
        /// row's hidden CallID value, converted to a string, is used to fetch the ActiveCall and is
        /// then passed along with it to AnswerCallonBtn.
        /// </summary>
        private void incomingCallGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (DashBoard.isBreakPausePressed == true)
                {
                    log.Info("Could not continue process due to in breaking mod on incomingCallGrid_CellDoubleClick");
                    return;
                }
                // If the CallID cell holds no value, ToString throws; this inner catch only logs
                // the failure, and the call is not answered.
                try
                {
                    if (e.RowIndex >= 0)
                    {
                        log.Info("On PickUP incomingCallGrid_CellDoubleClick Row: " + e.RowIndex + " Number:" + incomingCallGrid.Rows[e.RowIndex].Cells["Number"].Value + " ChannelID:" + incomingCallGrid.Rows[e.RowIndex].Cells["ChannelID"].Value + " CallID:" + incomingCallGrid.Rows[e.RowIndex].Cells["CallID"].Value + "");

                        ActiveCall activeCall = ActiveCallManager.Instance.GetCall(incomingCallGrid.Rows[e.RowIndex].Cells["CallID"].Value.ToString());
                        TelephonyApplication.AnswerCallonBtn(activeCall, incomingCallGrid.Rows[e.RowIndex].Cells["CallID"].Value.ToString());
                    }

                }
                catch (Exception ex_)
                {
                    log.Error("error in function incomingCallGrid_CellDoubleClick:  Error:" + ex_.ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error("error in function incomingCallGrid_CellDoubleClick:  Error:" + ex.ToString());
            }

        }

        /// <summary>
        /// Hides rows without removing them, so RowCount stays at maxCalls and each row index keeps
        /// its meaning.
        /// </summary>
        private void resetincomingCallGridView()
        {
            try
            {
                foreach (DataGridViewRow item in incomingCallGrid.Rows)
                {
                    item.Visible = false;
                }
            }
            catch (Exception e)
            {
                log.Error("error in function resetincomingCallGridView:  Error:" + e.ToString());
            }
        }

        /// <summary>
        /// Builds the active-call section below urgentCallGrid. A 30-pixel title label sits two
        /// pixels under urgentCallGrid's bottom edge, and the grid sits two pixels under the label.
        /// urgentCallGrid must already be placed, because its Bottom is read once here and these
        /// positions are never recomputed.
        /// </summary>
        private void showActiveCallGrid()
        {
            try
            {
                activeCallGridLabel.Text = "Active Call";
                activeCallGridLabel.Font = new System.Drawing.Font("Nirmala UI", 12, FontStyle.Bold);
                activeCallGridLabel.TextAlign = ContentAlignment.MiddleCenter;
                activeCallGridLabel.Height = 30;
                activeCallGridLabel.BackColor = Color.SlateBlue;
                activeCallGridLabel.ForeColor = Color.White;

                callgridPanel.Controls.Add(activeCallGridLabel);
                activeCallGridLabel.Location = new Point(
                    0,
                    urgentCallGrid.Bottom + 2
                );

                activeCallGrid.Height = GetEqualGridHeight();
                activeCallGrid.Width = callgridPanel.Width;
                activeCallGridLabel.Width = callgridPanel.Width;
                activeCallGrid.BackgroundColor = Color.LightGray;
                activeCallGrid.Location = new Point(0, activeCallGridLabel.Bottom + 2);
                callgridPanel.Controls.Add(this.activeCallGrid);
                this.activeCallGrid.Visible = true;
                this.activeCallGrid.RowTemplate.Height = 20;
                this.activeCallGrid.RowCount = pjsua2xamarin.TelephonyApplication.maxCalls;
                this.activeCallGrid.Font = new System.Drawing.Font("Nirmala UI", 9, FontStyle.Bold);
                this.activeCallGrid.Font = new System.Drawing.Font("Nirmala UI", 9, FontStyle.Bold);
                this.activeCallGrid.BorderStyle = BorderStyle.Fixed3D;
                this.activeCallGrid.RowsDefaultCellStyle.BackColor = Color.FromArgb(26, 32, 53);
                this.activeCallGrid.RowsDefaultCellStyle.ForeColor = Color.White;
                activeCallGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
                activeCallGrid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
                activeCallGrid.AllowUserToResizeRows = false;
                activeCallGrid.AllowUserToResizeColumns = false;
                // Uses the same seven columns and the same 30/25/15/15/15 percent width split as
                // the incoming grid, so the two grids line up column for column when their widths
                // match.
                this.activeCallGrid.ColumnCount = 7;
                activeCallGrid.Columns[0].Name = "Name";
                activeCallGrid.Columns[1].Name = "Number";
                activeCallGrid.Columns[2].Name = "Duration";
                activeCallGrid.Columns[3].Name = "Status";
                activeCallGrid.Columns[4].Name = "Acd";
                activeCallGrid.Columns[5].Name = "ChannelID";
                activeCallGrid.Columns[6].Name = "CallID";
                activeCallGrid.Columns[5].Visible = false;
                activeCallGrid.Columns[6].Visible = false;
                this.activeCallGrid.RowHeadersVisible = false;
                int colPadding = 0;
                int totalWidth = this.activeCallGrid.Width - (colPadding * 4);
                int col0Width = (totalWidth * 30) / 100;
                int col1Width = (totalWidth * 25) / 100;
                int col2Width = (totalWidth * 15) / 100;
                int col3Width = (totalWidth * 15) / 100;
                int col4Width = (totalWidth * 15) / 100;
                activeCallGrid.Columns[0].Width = col0Width;
                activeCallGrid.Columns[1].Width = col1Width;
                activeCallGrid.Columns[2].Width = col2Width;
                activeCallGrid.Columns[3].Width = col3Width;
                activeCallGrid.Columns[4].Width = col4Width;
                this.activeCallGrid.AllowUserToAddRows = false;
                this.activeCallGrid.ScrollBars = ScrollBars.Vertical;
                this.activeCallGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                // Shares the incoming grid's CellClick handler; mouse-down and double-click use
                // handlers specific to this grid.
                this.activeCallGrid.CellClick += new DataGridViewCellEventHandler(this.DataGridViewContents_CellClick);
                this.activeCallGrid.CellMouseDown += new DataGridViewCellMouseEventHandler(this.activeCallGrid_CellMouseDown);
                this.activeCallGrid.CellDoubleClick += new DataGridViewCellEventHandler(this.activeCallGrid_CellDoubleClick);
                resetActivecallGridView();
                InitActiveCallContextMenu();
            }
            catch (Exception e)
            {
                log.Error("error in function showActiveCallGrid:  Error:" + e.ToString());
            }
        }

        /// <summary>
        /// Hides rows instead of removing them, so the grid keeps maxCalls rows and stable row
        /// indexes.
        /// </summary>
        private void resetActivecallGridView()
        {
            try
            {
                foreach (DataGridViewRow item in activeCallGrid.Rows)
                {
                    item.Visible = false;
                }
            }
            catch (Exception e)
            {
                log.Error("error in function resetActivecallGridView:  Error:" + e.ToString());
            }
        }

        /// <summary>
        /// Toggles hold on the double-clicked call, based on the text in its Status cell. For
        /// "Hold", any other current call is put on hold first, and then the clicked call is taken
        /// off hold. For "Talking", the clicked call is put on hold. Any other status, a header
        /// double-click (RowIndex -1) or the break-pause flag leads to no action.
        /// </summary>
        private void activeCallGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (DashBoard.isBreakPausePressed == true)
                {
                    log.Info("Could not continue process due to in breaking mod on activeCallGrid_CellDoubleClick");
                    return;
                }
                try
                {
                    if (e.RowIndex >= 0)
                    {
                        log.Info("On PickUP activeCallGrid_CellDoubleClick Row: " + e.RowIndex + " Number:" + activeCallGrid.Rows[e.RowIndex].Cells["Number"].Value + " ChannelID:" + activeCallGrid.Rows[e.RowIndex].Cells["ChannelID"].Value + " CallID:" + activeCallGrid.Rows[e.RowIndex].Cells["CallID"].Value + " CallStatus:" + activeCallGrid.Rows[e.RowIndex].Cells["Status"].Value + "");

                        // Object.Equals compares the cell value with the literal by string
                        // content, so this branch matches only when the cell holds exactly "Hold",
                        // with the same case.
                        if (Object.Equals(activeCallGrid.Rows[e.RowIndex].Cells["Status"].Value, "Hold"))
                        {
                            // The extra hold is sent only when some call is current and it differs
                            // from the ActiveCall returned for this row's CallID.
                            if (TelephonyApplication.currentActiveCall != null && ActiveCallManager.Instance.GetCall(activeCallGrid.Rows[e.RowIndex].Cells["CallID"].Value.ToString()) != TelephonyApplication.currentActiveCall)
                            {
                                TelephonyApplication.HoldCallonBtn(TelephonyApplication.currentActiveCall, activeCallGrid.Rows[e.RowIndex].Cells["CallID"].Value.ToString());
                            }
                            ActiveCall activeCall = ActiveCallManager.Instance.GetCall(activeCallGrid.Rows[e.RowIndex].Cells["CallID"].Value.ToString());
                            TelephonyApplication.UnHoldCallonBtn(activeCall, activeCallGrid.Rows[e.RowIndex].Cells["CallID"].Value.ToString());
                        }
                        else if (Object.Equals(activeCallGrid.Rows[e.RowIndex].Cells["Status"].Value, "Talking"))
                        {
                            ActiveCall activeCall = ActiveCallManager.Instance.GetCall(activeCallGrid.Rows[e.RowIndex].Cells["CallID"].Value.ToString());
                            TelephonyApplication.HoldCallonBtn(activeCall, activeCallGrid.Rows[e.RowIndex].Cells["CallID"].Value.ToString());
                        }

                    }
                }
                catch (Exception ex_)
                {
                    log.Error("error in function activeCallGrid_CellDoubleClick   Error:" + ex_?.ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error("error in function activeCallGrid_CellDoubleClick:  Error:" + ex.ToString());
            }
        }
        #endregion

        #region Shortcut Keys controlls
        /// <summary>
        /// Creates one flat green button per shortcut label inside shortcutPanel, starting a new
        /// row after every "columns" buttons. It then sizes and places the panel and routes the
        /// form's key presses to Form_KeyDown. ROLE_AGENT gets six 60x60 buttons laid out across
        /// the dialer's width. Every other role gets fourteen 80x60 buttons across panel2's width
        /// plus 5. Each button is also added to shortcutButtons.
        /// </summary>
        public void showShortcutKeys()
        {
            string[] shortcutLabels;
            int buttonWidth, buttonHeight, panelWidth;
            int startX = 6, startY = 20;
            if (Login.loginUserRole == "ROLE_AGENT")
            {
                shortcutLabels = new string[] {
                    "Dial\n(Enter)", "End Call\n(Escape)", "Transfer\n(F4)", "3 Party Conf\n(F7)", "Answer\n(F9)", "Hold/Unhold\n(F10)" };
                buttonWidth = 60;
                buttonHeight = 60;
                panelWidth = Dailer.Width;
            }
            else
            {
                shortcutLabels = new string[] {
                "Dial Call\n(Enter)", "End Call\n(Escape)", "Clear\n(F1)", "Dialer\n(F2)", "Search\n(F3)", "Transfer\n(F4)", "Retrieve\n(F5)", "Hold\n(F6)", "3 Party Conference\n(F7)", "EI \n(F8)", "Answer Call\n(F9)", "Call Toggle Hold\n(F10)", "Park Call\n(F11)", "Ringer On\n(F12)" };
                panelWidth = this.panel2.Width + 5;
                buttonWidth = 80;
                buttonHeight = 60;
                startX = 4;
            }
            

            int spacing = 1;
            // The number of buttons per row. A dialer 370 wide gives (370 - 1) / (60 + 1) = 6, so
            // all six agent buttons share one row. A panel2 1200 wide gives (1205 - 1) / 81 = 14,
            // so all fourteen share one row. columns must be at least 1, meaning the panel must be
            // wider than one button plus spacing, because it is used as a modulus below.
            int columns = (panelWidth - spacing) / (buttonWidth + spacing);
            int rowY = 10;
            // rowY is the y position of the current button row and grows by
            // one button height plus spacing on each wrap.
            if (Login.loginUserRole != "ROLE_OCADMIN")
            {
                rowY = 5;
            } else
            {
                rowY = 10;
            }
            for (int i = 0; i < shortcutLabels.Length; i++)
            {
                Button btn = new Button();
                btn.Text = shortcutLabels[i];
                if (Login.loginUserRole == "ROLE_AGENT")
                {
                    btn.Font = new System.Drawing.Font("Segoe UI", 8, FontStyle.Bold);
                } else
                {
                    btn.Font = new System.Drawing.Font("Segoe UI", 9, FontStyle.Bold);
                }
                btn.TextAlign = ContentAlignment.MiddleCenter;
                btn.Size = new System.Drawing.Size(buttonWidth, buttonHeight);
                btn.Location = new Point(startX, rowY);
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderSize = 0;
                btn.BackColor = Color.MediumSeaGreen;
                btn.ForeColor = System.Drawing.Color.Black;
                btn.FlatAppearance.MouseOverBackColor = Color.SeaGreen;
                btn.FlatAppearance.MouseDownBackColor = Color.ForestGreen;
                shortcutButtons.Add(btn);
                shortcutPanel.Controls.Add(btn);
                // After each button, x advances by the button width plus 1. When i + 1 is a
                // multiple of columns, the next row starts at x 10 and one button height plus one
                // pixel lower, e.g. from y 5 to y 66.
                startX += buttonWidth + spacing;
                if ((i + 1) % columns == 0)
                {
                    startX = 10;
                    rowY += buttonHeight + spacing;
                }
            }

            // Roles other than ROLE_OCADMIN get a fixed 80-pixel strip as wide as the dialer, at
            // the dialer's x and at y = screenHeight minus the dialer's bottom edge. ROLE_OCADMIN
            // gets a scrollable gray panel directly under callgridPanel. Its height is the screen
            // height left below callgridPanel, less startY (20).
            if (Login.loginUserRole != "ROLE_OCADMIN")
            {
                shortcutPanel.Size = new Size(Dailer.Width, 80);
                shortcutPanel.Location = new Point(Dailer.Location.X, screenHeight - Dailer.Bottom);
                shortcutPanel.BackColor = Color.FromArgb(26, 32, 53);
                shortcutPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            } else
            {
                shortcutPanel.AutoScroll = true;
                shortcutPanel.Size = new Size(panelWidth - Dailer.Width - 12, screenHeight - callgridPanel.Bottom - startY);
                shortcutPanel.Location = new Point(0, callgridPanel.Bottom);
                shortcutPanel.BackColor = Color.Gray;
                shortcutPanel.BorderStyle = BorderStyle.None;
            }
            panel2.Controls.Add(shortcutPanel);


            // KeyPreview lets the form see key presses before the focused control does, so the
            // shortcut keys reach Form_KeyDown even while a grid has focus. Calling this method a
            // second time would add a second KeyDown handler and a second set of buttons.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(Form_KeyDown);
        }

        /// <summary>
        /// Shows the AS, AT and AV checkboxes in three equal columns of a one-row table that fills
        /// checkboxPanel. The panel sits two pixels below the dialer and is the screen height minus
        /// the dialer's height minus 25 tall. Controls.Clear drops any earlier table before the new
        /// one is added, but the CheckedChanged handlers are attached again on every call.
        /// </summary>
        private void showcheckboxPanel()
        {
            checkboxPanel.Size = new Size(Dailer.Width + 5, screenHeight - Dailer.Height - 25);
            checkboxPanel.Location = new Point(Dailer.Location.X, Dailer.Bottom + 2);
            checkboxPanel.BackColor = Color.Gray;
            checkboxPanel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            checkboxPanel.Controls.Clear();
            TableLayoutPanel tableLayout = new TableLayoutPanel();
            tableLayout.Dock = DockStyle.Fill;
            tableLayout.BackColor = Color.Gray;
            tableLayout.ColumnCount = 3;
            tableLayout.RowCount = 1;
            tableLayout.ColumnStyles.Clear();
            tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            asChkBox.Text = "AS";
            asChkBox.Font = new System.Drawing.Font("Segoe UI", 14, FontStyle.Bold);
            asChkBox.AutoSize = true;
            // Anchor None centres each checkbox within its table cell.
            asChkBox.Anchor = AnchorStyles.None;
            // The boxes are unchecked before their handlers are attached, so on the first call
            // this reset raises none of the handlers below.
            asChkBox.Checked = false;
            asChkBox.ForeColor = Color.DarkBlue;

            atChkBox.Text = "AT";
            atChkBox.Font = new System.Drawing.Font("Segoe UI", 14, FontStyle.Bold);
            atChkBox.AutoSize = true;
            atChkBox.Anchor = AnchorStyles.None;
            atChkBox.Checked = false;
            atChkBox.ForeColor = Color.DarkBlue;

            avChkBox.Text = "AV";
            avChkBox.Font = new System.Drawing.Font("Segoe UI", 14, FontStyle.Bold);
            avChkBox.AutoSize = true;
            avChkBox.Anchor = AnchorStyles.None;
            avChkBox.Checked = false;
            avChkBox.ForeColor = Color.DarkBlue;

            tableLayout.Controls.Add(asChkBox, 0, 0);
            tableLayout.Controls.Add(atChkBox, 1, 0);
            tableLayout.Controls.Add(avChkBox, 2, 0);

            tableLayout.Padding = new Padding(10, 10, 10, 10);
            checkboxPanel.Controls.Add(tableLayout);
            panel2.Controls.Add(checkboxPanel);

            asChkBox.CheckedChanged += new EventHandler(asChkBox_CheckedChanged);
            atChkBox.CheckedChanged += new EventHandler(atChkBox_CheckedChanged);
            avChkBox.CheckedChanged += new EventHandler(avChkBox_CheckedChanged);
        }

        /// <summary>
        /// When queueStatusMap has entries, the change goes straight to HandleCheckboxChanged.
        /// Otherwise it shows a not-supported warning and unchecks all three boxes.
        /// suppressCheckEvent is set around the unchecking so that the CheckedChanged events it
        /// raises on these boxes return early instead of showing the warning again, as long as the
        /// map is still empty.
        /// </summary>
        private void avChkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (pjsua2xamarin.TelephonyApplication.queueStatusMap.Count > 0)
            {
                HandleCheckboxChanged();
                return;
            }
            // The flag is tested only after the map check, so a suppressed change still reaches
            // HandleCheckboxChanged whenever the map has entries.
            if (suppressCheckEvent) return;
            MessageBox.Show("Not Supported!!\n\nCurrently System not support this feature.", "Changing Queue..", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            suppressCheckEvent = true;
            avChkBox.Checked = false;
            atChkBox.Checked = false;
            asChkBox.Checked = false;
            suppressCheckEvent = false;
        }

        /// <summary>
        /// Follows the same steps as the AV handler, for the AT box: delegate when queue status is
        /// known, otherwise warn and uncheck all three boxes under the suppress flag.
        /// </summary>
        private void atChkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (pjsua2xamarin.TelephonyApplication.queueStatusMap.Count > 0)
            {
                HandleCheckboxChanged();
                return;
            }
            if (suppressCheckEvent) return;
            MessageBox.Show("Not Supported!!\n\nCurrently System not support this feature.", "Changing Queue..", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            suppressCheckEvent = true;
            avChkBox.Checked = false;
            atChkBox.Checked = false;
            asChkBox.Checked = false;
            suppressCheckEvent = false;
        }
        #endregion
    }
}
