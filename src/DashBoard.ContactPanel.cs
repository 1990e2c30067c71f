/*
 * Runs the side panels of the dashboard form next to the call grid: a call-record grid with search
 * and a right-click copy, a contacts grid with a search toolbar, a DSS panel, parked-call and
 * scratch-pad panels, and CSV import and export of PDC contacts. Each tab button hides the other
 * panels, shows its own, and colours its button green with white text while the rest go light sky
 * blue with black text. showContactPanelGrid builds the contact toolbar and grid, and
 * reCustomizeContactGrid then splits the columns by width. Import checks the CSV header first and
 * then hands the file to importPDC_CSVData, which passes a delegate to EnqueueGUIUpdate; export
 * writes contactlist entries whose DirectoryType is "PDC" through EscapeCsv.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using log4net;


namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// Only a right-button click on a real cell opens the menu; header cells report a row or
        /// column index of -1 and are skipped, and other buttons do nothing here. Any exception is
        /// logged and not rethrown.
        /// </summary>
        private void dataGridViewCdrs_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {

            try
            {
                if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
                {
                    // e.X and e.Y are measured from the clicked cell's corner, so the cell's
                    // display rectangle (with any cut-off part counted, because of true) gives the
                    // offset. Example: a cell at (120, 48) clicked at (10, 5) puts the menu at
                    // (130, 53) in the grid.
                    Rectangle rect = this.dataGridViewCdrs.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);

                    // Calculate the mouse click location relative to the DataGridView
                    Point mouseLocation = new Point(rect.Left + e.X, rect.Top + e.Y);

                    // Call the function with the calculated mouse location
                    showcdrsrightclickstrip(mouseLocation);

                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in dataGridViewContacts_CellMouseClick Error:{0}", ex));

            }
        }
        /// <summary>
        /// The point must be in dataGridViewCdrs client coordinates, because Show below is given
        /// dataGridViewCdrs as the control to place the menu against.
        /// </summary>
        private void showcdrsrightclickstrip(Point mouseLocation)
        {
            try
            {
                // A new strip and item are built on every right-click, and the previous strip is
                // disposed. Because the item is new, the -= before += has nothing to remove.
                contextCdrsMenuStrip1?.Dispose();
                contextCdrsMenuStrip1 = new ContextMenuStrip();

                // The handler copies the Number cell of the selected row, whatever the label says.
                option1CdrsToolStripMenuItem = new ToolStripMenuItem("Copy Contact");
                option1CdrsToolStripMenuItem.Click -= option1CdrsToolStripMenuItem_Click;
                option1CdrsToolStripMenuItem.Click += option1CdrsToolStripMenuItem_Click;

                contextCdrsMenuStrip1.Items.Add(option1CdrsToolStripMenuItem);
                // Show the ContextMenuStrip at the current mouse cursor position
                contextCdrsMenuStrip1.Show(dataGridViewCdrs, mouseLocation);
            }
            catch (Exception ex)
            {
                log.Error("error in function showcontactrightclickstrip:  Error:" + ex.ToString());

            }
        }
        /// <summary>
        /// Copies from the first selected row, not from the cell that was right-clicked, so the
        /// value is whichever row is selected when the item is clicked. Nothing is copied when no
        /// row is selected.
        /// </summary>
        private void option1CdrsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Get the currently selected row in your DataGridView
                if (dataGridViewCdrs.SelectedRows == null || dataGridViewCdrs.SelectedRows.Count == 0)
                {
                    return;
                }
                string contact = "";
                if (this.dataGridViewCdrs.SelectedRows != null)
                {
                    // When the Number cell's Value is null, ToString throws, and the catch below
                    // logs it, so nothing reaches the clipboard.
                    contact = this.dataGridViewCdrs.Rows[this.dataGridViewCdrs.SelectedRows[0].Index].Cells["Number"].Value.ToString();
                }
                // Clipboard.SetText rejects an empty string, so an empty number is skipped instead
                // of being passed on.
                if (!string.IsNullOrEmpty(contact))
                {
                    Clipboard.SetText(contact);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in option3ContactsToolStripMenuItem_Click (removecontact) Error:{0}", ex));
            }
        }
        /// <summary>
        /// Hides call-record rows whose Name and Number cells both lack the typed text, ignoring
        /// case, and selects the first row that still shows. An empty box matches every row, since
        /// any string contains "", so clearing the box shows all rows again.
        /// </summary>
        private void txtCdrsSearch_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Get the search term from the TextBox
                string searchTerm = txtCdrsSearch.Text.ToLower();

                // Track if the first matching row has been selected
                bool firstMatchSelected = false;

                // Iterate through the DataGridView rows
                foreach (DataGridViewRow row in dataGridViewCdrs.Rows)
                {
                    // Reset for each row, so a row hidden by an earlier term shows again once it
                    // matches the new one. Example: the term "sm" keeps a row named "Smith" and
                    // hides a row with Name "Jones" and Number "5551234".
                    bool isVisible = false;

                    // Check if the row is not a new row and has cells
                    if (!row.IsNewRow)
                    {
                        // Check the value to be searched in the Name and Number cells
                        if (row.Cells["Name"].Value != null && row.Cells["Name"].Value.ToString().ToLower().Contains(searchTerm))
                        {
                            // A Name match is enough; Number is checked only when Name is null or
                            // does not match.
                            isVisible = true;
                        }
                        else if (row.Cells["Number"].Value != null && row.Cells["Number"].Value.ToString().ToLower().Contains(searchTerm))
                        {
                            isVisible = true;
                        }

                        // Set the visibility of the row based on the search result
                        row.Visible = isVisible;

                        // Select the first matching row if not already selected
                        if (isVisible && !firstMatchSelected)
                        {
                            // Only the first visible match is selected by this loop; later matches
                            // stay visible and unselected.
                            row.Selected = true;
                            firstMatchSelected = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in txtCdrsSearch_TextChanged Error:{0}", ex));
            }
        }
        /// <summary>
        /// Puts tabDSSPanel in panel2 between the call grid and the dialer, then places
        /// dssStatusPanel inside it. Example: with panel2 1200 wide, callgridPanel 300 and Dailer
        /// 250, the DSS panel is 1200 − 300 − 250 − 8 = 642 wide and panel2's height minus 135
        /// tall. The status panel is then 10 narrower and 5 shorter, and sits 8 pixels from the
        /// left.
        /// </summary>
        private void showDSSPanel()
        {
            try
            {
                this.panel2.Controls.Add(this.tabDSSPanel);
                this.tabDSSPanel.AutoScroll = true;
                // Subtract any adjustments as needed
                this.tabDSSPanel.Size = new Size(this.panel2.Width - this.callgridPanel.Width - this.Dailer.Width - 8, this.panel2.Height - 135);
                // It sits just right of the call grid and 3 pixels below the tabs row.
                this.tabDSSPanel.Location = new Point(this.callgridPanel.Width + 2, tabsPanel.Height + 3);
                this.tabDSSPanel.BackColor = Color.DarkSlateGray;

                // Subtract any adjustments as needed
                this.dssStatusPanel.Width = this.tabDSSPanel.Width - 10;
                this.dssStatusPanel.Height = this.tabDSSPanel.Height - 5;
                this.dssStatusPanel.AutoScroll = true;
                this.dssStatusPanel.Location = new Point(8, 0);
                this.tabDSSPanel.Controls.Add(this.dssStatusPanel);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in showDSSPanel Error:{0}", ex));
            }
        }
        /// <summary>
        /// Same pattern as the other tab handlers: hide the other four panels, show this one, and
        /// recolour all five buttons. Adding another tab means updating every one of these
        /// handlers.
        /// </summary>
        private void buttonShowParkedCalls_Click(object sender, EventArgs e)
        {
            try
            {
                this.tabContactgridPanel.Hide();
                this.tabDSSPanel.Hide();
                this.tabCdrsgridPanel.Hide();
                this.tabScratchPadPanel.Hide();
                this.tabParkedCallsgridPanel.Show();
                this.buttonShowParkedCalls.BackColor = Color.Green;
                this.buttonShowParkedCalls.ForeColor = Color.White;
                this.buttonShowCdrs.BackColor = Color.LightSkyBlue;
                this.buttonShowCdrs.ForeColor = Color.Black;
                this.buttonShowDss.BackColor = Color.LightSkyBlue;
                this.buttonShowDss.ForeColor = Color.Black;
                this.buttonShowContacts.BackColor = Color.LightSkyBlue;
                this.buttonShowContacts.ForeColor = Color.Black;
                this.buttonScratchPad.BackColor = Color.LightSkyBlue;
                this.buttonScratchPad.ForeColor = Color.Black;


            }
            catch (Exception ex)
            {
                log.Error("error in function buttonShowParkedCalls_Click:  Error:" + ex.ToString());

            }

        }

        /// <summary>
        /// Unlike the other tab handlers, this one refreshes first through btnRefreshClick and has
        /// no try/catch, so an exception here goes on to the WinForms event dispatch.
        /// </summary>
        private void ButtonShowContacts_Click(object sender, EventArgs e)
        {
            this.btnRefreshClick();
            this.tabContactgridPanel.Show();
            // The label is rebuilt from totalContactCount after btnRefreshClick has run.
            this.contactcount.Text = $"Count: {this.totalContactCount}";
            this.tabCdrsgridPanel.Hide();
            this.tabDSSPanel.Hide();
            this.tabParkedCallsgridPanel.Hide();
            this.tabScratchPadPanel.Hide();
            this.buttonShowContacts.BackColor = Color.Green;
            this.buttonShowContacts.ForeColor = Color.White;
            this.buttonShowParkedCalls.BackColor = Color.LightSkyBlue;
            this.buttonShowParkedCalls.ForeColor = Color.Black;
            this.buttonShowCdrs.BackColor = Color.LightSkyBlue;
            this.buttonShowCdrs.ForeColor = Color.Black;
            this.buttonShowDss.BackColor = Color.LightSkyBlue;
            this.buttonShowDss.ForeColor = Color.Black;
            this.buttonScratchPad.BackColor = Color.LightSkyBlue;
            this.buttonScratchPad.ForeColor = Color.Black;
        }
        /// <summary>
        /// showCdrsData runs before the panel is shown, so the grid is refilled on each visit. If
        /// it throws, Show and the recolouring are skipped and the other panels stay hidden.
        /// </summary>
        private void buttonShowCdrs_Click(object sender, EventArgs e)
        {
            try
            {
                this.tabContactgridPanel.Hide();
                this.tabDSSPanel.Hide();
                this.tabParkedCallsgridPanel.Hide();
                this.tabScratchPadPanel.Hide();
                showCdrsData();
                this.tabCdrsgridPanel.Show();
                this.buttonShowCdrs.BackColor = Color.Green;
                this.buttonShowCdrs.ForeColor = Color.White;
                this.buttonShowParkedCalls.BackColor = Color.LightSkyBlue;
                this.buttonShowParkedCalls.ForeColor = Color.Black;
                this.buttonShowDss.BackColor = Color.LightSkyBlue;
                this.buttonShowDss.ForeColor = Color.Black;
                this.buttonShowContacts.BackColor = Color.LightSkyBlue;
                this.buttonShowContacts.ForeColor = Color.Black;
                this.buttonScratchPad.BackColor = Color.LightSkyBlue;
                this.buttonScratchPad.ForeColor = Color.Black;
            }
            catch (Exception ex)
            {
                log.Error("error in function buttonShowCdrs_Click:  Error:" + ex.ToString());

            }
        }
        /// <summary>
        /// Visible = true has the same effect as Show. GenerateButtons runs on every visit, after
        /// the other panels are hidden.
        /// </summary>
        private void buttonShowDss_Click(object sender, EventArgs e)
        {
            try
            {
                this.tabContactgridPanel.Hide();
                this.tabDSSPanel.Visible = true;
                this.tabCdrsgridPanel.Hide();
                this.tabScratchPadPanel.Hide();
                this.tabParkedCallsgridPanel.Hide();
                GenerateButtons();
                this.buttonShowDss.BackColor = Color.Green;
                this.buttonShowDss.ForeColor = Color.White;
                this.buttonShowParkedCalls.BackColor = Color.LightSkyBlue;
                this.buttonShowParkedCalls.ForeColor = Color.Black;
                this.buttonShowContacts.BackColor = Color.LightSkyBlue;
                this.buttonShowContacts.ForeColor = Color.Black;
                this.buttonShowCdrs.BackColor = Color.LightSkyBlue;
                this.buttonShowCdrs.ForeColor = Color.Black;
                this.buttonScratchPad.BackColor = Color.LightSkyBlue;
                this.buttonScratchPad.ForeColor = Color.Black;

            }
            catch (Exception ex)
            {
                log.Error("error in function buttonShowDss_Click:  Error:" + ex.ToString());

            }
        }

        /// <summary>
        /// Builds the contacts tab: sizes tabContactgridPanel between the call grid and the dialer,
        /// fills a one-row toolbar (search box, refresh, add, CSV, count) and places the grid under
        /// it. Every Controls.Add is guarded by Contains, and every handler is removed before it is
        /// added. That lets the method run again to restyle and re-lay-out without duplicate
        /// children or handlers that fire twice.
        /// </summary>
        private void showContactPanelGrid()
        {
            try
            {
                this.panel2.Controls.Add(this.tabContactgridPanel);
                // The height leaves the tabsPanel height plus 70 pixels free below the panel.
                this.tabContactgridPanel.Size = new Size(this.panel2.Width - this.callgridPanel.Width - this.Dailer.Width, this.panel2.Height - this.tabsPanel.Height - 70);
                this.tabContactgridPanel.Location = new Point(this.callgridPanel.Width, 0);
                this.tabContactgridPanel.Visible = true;

                // The toolbar strip is fixed at 28 pixels high and 40 wider than the tab panel,
                // and sits just below the tabs row.
                this.contactSearchPanel.Size = new Size(this.tabContactgridPanel.Width + 40, 28);
                this.contactSearchPanel.Location = new Point(0, this.tabsPanel.Height);

                this.txtContactSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.txtContactSearch.Location = new Point(69, 6);
                this.txtContactSearch.Name = "txtContactSearch";
                // The search box gets the toolbar width minus the other four toolbar controls and
                // 5. Example: a 640-wide strip, three 37-wide buttons and a 150-wide label give
                // 640 − (37 + 37 + 37 + 150 + 5) = 374. contactcount.Width is set to 150 only
                // further down, so on a first call the label's earlier width is used.
                this.txtContactSearch.Size = new Size(this.contactSearchPanel.Width - (this.btnRefresh.Width + this.btnPDCAdd.Width + this.btnImportExportCsvFile.Width + this.contactcount.Width + 5), 10);
                this.txtContactSearch.TabIndex = 1;
                this.txtContactSearch.Multiline = false;
                this.txtContactSearch.Font = new Font("Nirmala UI", 8F, FontStyle.Regular);
                this.txtContactSearch.Height = 30;
                // Removing before adding keeps exactly one subscription however many times this
                // method runs.
                this.txtContactSearch.TextChanged -= txtContactSearch_TextChanged;
                this.txtContactSearch.TextChanged += txtContactSearch_TextChanged;
                this.txtContactSearch.KeyPress -= txtContactSearch_KeyPress;
                this.txtContactSearch.KeyPress += txtContactSearch_KeyPress;

                this.btnRefresh.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                this.btnRefresh.FlatStyle = FlatStyle.Flat;
                this.btnRefresh.ForeColor = Color.FromArgb(26, 32, 53);
                this.btnRefresh.Image = global::TaldeLia.Properties.Resources.icons8_refresh_20__2_;
                // Inside the FlowLayoutPanel, child positions come from the flow order, so the
                // Location values given to toolbar controls are replaced by the layout.
                this.btnRefresh.Location = new Point(567, 0);
                this.btnRefresh.Name = "btnRefresh";
                this.btnRefresh.Size = new Size(37, 20);
                this.btnRefresh.TabIndex = 2;
                this.btnRefresh.UseVisualStyleBackColor = true;
                this.btnRefresh.Click -= btnRefresh_click;
                this.btnRefresh.Click += btnRefresh_click;
                toolTip.SetToolTip(this.btnRefresh, "Refresh Contact List");

                this.btnPDCAdd.FlatStyle = FlatStyle.Flat;
                this.btnPDCAdd.ForeColor = Color.FromArgb(26, 32, 53);
                this.btnPDCAdd.Image = global::TaldeLia.Properties.Resources.icons8_plus_20;
                this.btnPDCAdd.Location = new Point(0, 0);
                this.btnPDCAdd.Name = "btnpdcAdd";
                this.btnPDCAdd.Size = new Size(37, 20);
                this.btnPDCAdd.TabIndex = 0;
                this.btnPDCAdd.UseVisualStyleBackColor = true;
                toolTip.SetToolTip(this.btnPDCAdd, "Add PDC Contact");
                this.btnPDCAdd.Click -= btnPDCAdd_click;
                this.btnPDCAdd.Click += btnPDCAdd_click;

                this.btnImportExportCsvFile.FlatStyle = FlatStyle.Flat;
                this.btnImportExportCsvFile.ForeColor = Color.FromArgb(26, 32, 53);
                this.btnImportExportCsvFile.Image = global::TaldeLia.Properties.Resources.icons8_import_csv_17;
                this.btnImportExportCsvFile.Location = new Point(0, 0);
                this.btnImportExportCsvFile.Name = "btnpdcAdd";
                this.btnImportExportCsvFile.Size = new Size(37, 20);
                this.btnImportExportCsvFile.TabIndex = 0;
                this.btnImportExportCsvFile.UseVisualStyleBackColor = true;
                toolTip.SetToolTip(this.btnImportExportCsvFile, "Import CSV File");
                this.btnImportExportCsvFile.Click -= btnImportExportCsvFile_click;
                this.btnImportExportCsvFile.Click += btnImportExportCsvFile_click;

                // Shows totalContactCount as it is when the tab is built; ButtonShowContacts_Click
                // rewrites the same text.
                this.contactcount.Text = $"Count: {this.totalContactCount}";
                this.contactcount.Font = new Font("Nirmala UI", 10F, FontStyle.Bold);
                this.contactcount.TextAlign = ContentAlignment.MiddleLeft;
                this.contactcount.Height = 25;
                this.contactcount.Width = 150;
                this.contactcount.BackColor = Color.FromArgb(26, 32, 53);
                this.contactcount.ForeColor = Color.White;

                // The flow panel fills contactSearchPanel and, with wrapping off, keeps all five
                // controls on one row; anything past the right edge is clipped.
                this.flowLayout.Dock = DockStyle.Fill;
                this.flowLayout.FlowDirection = FlowDirection.LeftToRight;
                this.flowLayout.WrapContents = false;

                // Add controls to FlowLayoutPanel
                if (!this.flowLayout.Controls.Contains(this.txtContactSearch))
                {
                    // The order of these adds sets the left-to-right order: search box, refresh,
                    // add, CSV, count.
                    this.flowLayout.Controls.Add(this.txtContactSearch);
                }
                if (!this.flowLayout.Controls.Contains(this.btnRefresh))
                {
                    this.flowLayout.Controls.Add(this.btnRefresh);
                }
                if (!this.flowLayout.Controls.Contains(this.btnPDCAdd))
                {
                    this.flowLayout.Controls.Add(this.btnPDCAdd);
                }
                if (!this.flowLayout.Controls.Contains(this.btnImportExportCsvFile))
                {
                    this.flowLayout.Controls.Add(this.btnImportExportCsvFile);
                }
                if (!this.flowLayout.Controls.Contains(this.contactcount))
                {
                    this.flowLayout.Controls.Add(this.contactcount);
                }

                // Add FlowLayoutPanel to the contactSearchPanel
                if (!this.contactSearchPanel.Controls.Contains(this.flowLayout))
                {
                    this.contactSearchPanel.Controls.Add(this.flowLayout);
                }

                // Add contactSearchPanel to the tabContactgridPanel
                if (!this.tabContactgridPanel.Controls.Contains(this.contactSearchPanel))
                {
                    this.tabContactgridPanel.Controls.Add(this.contactSearchPanel);
                }

                // Subtract any adjustments as needed
                int widthMargin = 10;
                // The grid starts 30 pixels below the 28-pixel toolbar, so its height is the tab
                // height minus 58. Example: a tab 600 high gives a grid 542 high at y = 58, 10
                // pixels narrower than the tab.
                int gridheight = this.tabContactgridPanel.Height - this.contactSearchPanel.Height - 30;

                this.dataGridViewContacts.Size = new System.Drawing.Size(this.tabContactgridPanel.Width - widthMargin, gridheight);
                this.dataGridViewContacts.Location = new Point(2, this.contactSearchPanel.Height + 30);
                this.dataGridViewContacts.BackgroundColor = Color.FromArgb(229, 228, 226);
                this.dataGridViewContacts.ForeColor = Color.Black;
                this.dataGridViewContacts.BorderStyle = BorderStyle.Fixed3D;
                this.dataGridViewContacts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                this.dataGridViewContacts.AllowUserToResizeRows = false;
                this.dataGridViewContacts.AllowUserToResizeColumns = false;
                // With AllowUserToAddRows false and ReadOnly below, the grid has no new-row
                // placeholder and no cell editing.
                this.dataGridViewContacts.AllowUserToAddRows = false;
                this.dataGridViewContacts.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(26, 32, 53);
                this.dataGridViewContacts.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
                this.dataGridViewContacts.RowTemplate.Height = 24;
                this.dataGridViewContacts.RowsDefaultCellStyle.BackColor = Color.FromArgb(229, 228, 226);
                this.dataGridViewContacts.RowsDefaultCellStyle.ForeColor = Color.Black;
                this.dataGridViewContacts.ScrollBars = ScrollBars.Both;
                this.dataGridViewContacts.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
                this.dataGridViewContacts.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
                this.dataGridViewContacts.ColumnHeadersHeight = 25;
                this.dataGridViewContacts.DefaultCellStyle.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
                this.dataGridViewContacts.ReadOnly = true;
                this.dataGridViewContacts.RowHeadersVisible = false;

                if (!this.tabContactgridPanel.Controls.Contains(this.dataGridViewContacts))
                {
                    this.tabContactgridPanel.Controls.Add(this.dataGridViewContacts);
                }

                // Force layout update
                this.tabContactgridPanel.Show();
                this.tabContactgridPanel.PerformLayout();
                this.tabContactgridPanel.Invalidate();

                // Setting ColumnCount adds or removes columns to reach five. The names set by
                // index let other code look up cells by "Name", "Contact", "Department",
                // "DirectoryType" or "DSS".
                dataGridViewContacts.ColumnCount = 5;
                dataGridViewContacts.Columns[0].Name = "Name";
                dataGridViewContacts.Columns[1].Name = "Contact";
                dataGridViewContacts.Columns[2].Name = "Department";
                dataGridViewContacts.Columns[3].Name = "DirectoryType";
                dataGridViewContacts.Columns[4].Name = "DSS";

                // Must come after the grid's Size is set above, because the column widths are
                // taken from dataGridViewContacts.Width.
                reCustomizeContactGrid();
                dataGridViewContacts.RowHeadersVisible = false;
                dataGridViewContacts.MultiSelect = false;
                dataGridViewContacts.CellDoubleClick -= dataGridViewContacts_CellDoubleClick;
                dataGridViewContacts.CellDoubleClick += dataGridViewContacts_CellDoubleClick;
                dataGridViewContacts.CellMouseClick -= dataGridViewContacts_CellMouseClick;
                dataGridViewContacts.CellMouseClick += dataGridViewContacts_CellMouseClick;

            }
            catch (Exception ex)
            {
                log.Error(string.Format("error in function dataGridViewContacts ButtonShowContacts_Click Error:{0}", ex));
            }

        }
        /// <summary>
        /// Gives the five columns fixed integer shares of the grid width: 35, 17, 21, 15 and 10
        /// percent, 98 in all. Example: a width of 630 gives 220, 107, 132, 94 and 63, a total of
        /// 616, so 14 pixels stay unassigned. AutoSizeColumnsMode is set to None first so these
        /// widths are not overridden. With fewer than five columns the indexer throws, and the
        /// error is logged.
        /// </summary>
        private void reCustomizeContactGrid()
        {
            try
            {
                dataGridViewContacts.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                int totalWidth = dataGridViewContacts.Width;
                int column1Width = totalWidth * 35 / 100; // 35% width for Column_1
                int column2Width = totalWidth * 17 / 100; // 17% width for Column_2
                int column3Width = totalWidth * 21 / 100; // 21% width for Column_3
                int column4Width = totalWidth * 15 / 100; // 15% width for Column_4
                int column5Width = totalWidth * 10 / 100; // 10% width for Column_5

                dataGridViewContacts.Columns[0].Width = column1Width;
                dataGridViewContacts.Columns[1].Width = column2Width;
                dataGridViewContacts.Columns[2].Width = column3Width;
                dataGridViewContacts.Columns[3].Width = column4Width;
                dataGridViewContacts.Columns[4].Width = column5Width;


            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in function reCustomizeContactGrid Error:{0}", ex));
            }
        }
        /// <summary>
        /// The menu is rebuilt on each click and shown under the button's left edge, at y equal to
        /// the button height.
        /// </summary>
        private void btnImportExportCsvFile_click(object sender, EventArgs e)
        {
            showcontactImportExportCSVclickstrip();
            if (importExportCSvContactsMenuStrip1 != null)
            {
                importExportCSvContactsMenuStrip1.Show(this.btnImportExportCsvFile, new Point(0, btnImportExportCsvFile.Height));
            }
        }
        /// <summary>
        /// Creates a fresh strip with the Import CSV and Export CSV items each time it is called.
        /// Because the items are new, the -= lines have nothing to remove, and the += lines wire
        /// each item once.
        /// </summary>
        private void showcontactImportExportCSVclickstrip()
        {
            try
            {
                importExportCSvContactsMenuStrip1 = new ContextMenuStrip();
                importCSVContactsToolStripMenuItem = new ToolStripMenuItem("Import CSV");

                exportCSVContactsToolStripMenuItem = new ToolStripMenuItem("Export CSV");

                importCSVContactsToolStripMenuItem.Click -= importCSVContactsToolStripMenuItem_Click;
                exportCSVContactsToolStripMenuItem.Click -= exportCSVContactsToolStripMenuItem_Click;

                importCSVContactsToolStripMenuItem.Click += importCSVContactsToolStripMenuItem_Click;
                exportCSVContactsToolStripMenuItem.Click += exportCSVContactsToolStripMenuItem_Click;

                importExportCSvContactsMenuStrip1.Items.Add(importCSVContactsToolStripMenuItem);
                importExportCSvContactsMenuStrip1.Items.Add(exportCSVContactsToolStripMenuItem);

            }
            catch (Exception ex)
            {
                log.Error("error in function showcontactrightclickstrip:  Error:" + ex.ToString());

            }
        }
        /// <summary>
        /// Exports only contacts whose DirectoryType is exactly "PDC", with case counting. With
        /// none, a warning box is shown and no dialog opens. Cancelling the save dialog writes
        /// nothing and shows no message. Any exception, including one from the filter, is logged
        /// and reported in an error box.
        /// </summary>
        private void exportCSVContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Filter only PDC contacts
                List<ContactInfo> pdcContacts = contactlist
                    .Where(c => c.DirectoryType != null && c.DirectoryType == "PDC")
                    .ToList();

                if (pdcContacts.Count == 0)
                {
                    MessageBox.Show("No contacts available to export.", "Export PDC", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV file (*.csv)|*.csv",
                    Title = "Export PDC Contacts to CSV",
                    FileName = "PDC_ContactsExport.csv"
                };

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // append is false, so an existing file at the chosen path is overwritten.
                    // Encoding.UTF8 makes the writer start the file with a UTF-8 byte order mark.
                    using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName, false, Encoding.UTF8))
                    {
                        // Write CSV header
                        writer.WriteLine("Name,ContactNumber,Department,DirectoryType");

                        foreach (var contact in pdcContacts)
                        {
                            // Each field goes through EscapeCsv, so a null Name or Department
                            // becomes an empty field between commas.
                            string line =
                                $"{EscapeCsv(contact.Name)}," +
                                $"{EscapeCsv(contact.Contact)}," +
                                $"{EscapeCsv(contact.Department)}," +
                                $"{EscapeCsv(contact.DirectoryType)}";

                            writer.WriteLine(line);
                        }
                    }

                    MessageBox.Show("PDC contacts exported successfully.", "Export PDC", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                log.Error($"Error exporting PDC contacts to CSV: {ex}");
                MessageBox.Show("Failed to export PDC contacts.", "Export PDC", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Returns "" for null or empty input; other values come back unchanged unless they need
        /// quoting. Example: "Sales" is returned as is, while "Sales, East" comes back wrapped in
        /// double quotes.
        /// </summary>
        private static string EscapeCsv(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value)) return "";
                // A value is quoted only when it holds a comma, a double quote or a line break.
                // Inner quotes are doubled, so a"b,c becomes "a""b,c".
                if (value.Contains(",") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
                {
                    value = "\"" + value.Replace("\"", "\"\"") + "\"";
                }
            }
            catch (Exception ex)
            {
                log.Error($"Error in EscapeCsv value:{value} Error:{ex}");
            }
            return value;
        }
        /// <summary>
        /// Does the import work inside a delegate handed to EnqueueGUIUpdate instead of running it
        /// inline. When DatabaseHelper.Instance.ImportCSVData returns true, contactlist is fetched
        /// again for Login.loginUserName and the user is told to reopen the contacts tab, since the
        /// grid itself is not touched here. On false an error box is shown; exceptions are only
        /// logged.
        /// </summary>
        public void importPDC_CSVData(string csvFile)
        {
            EnqueueGUIUpdate(async () =>
            {
                try
                {
                    log.Info("Execution of import CSV FileName:" + csvFile);
                    if (DatabaseHelper.Instance.ImportCSVData(csvFile))
                    {
                        // The fetch is awaited, so the success message appears only after
                        // contactlist has been replaced.
                        contactlist = await DatabaseHelper.Instance.FetchContacts(Login.loginUserName);
                        MessageBox.Show("CSV contacts imported successfully.\nClick the contacts button again to see the updates.", "Import Success...", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    }
                    else
                    {
                        MessageBox.Show("CSV contacts imported Failed...", "Import Fail..", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"Error in btnImportCsvFile_click: {ex}");
                }
            });
        }
        /// <summary>
        /// Asks for a CSV file and checks only its first line before importing; the data rows are
        /// not read here. The header must split on commas into exactly three fields that, once
        /// trimmed, are "Name", "Contact" and "Department" in that order, with case counting.
        /// Example: "Name, Contact ,Department" passes, while "name,Contact,Department" fails at
        /// position 1.
        /// </summary>
        private void importCSVContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {

            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv",
                    Title = "Import Contacts CSV File"
                };

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {

                    bool IsFileFormatWrong = false;
                    // Validate the CSV header
                    int expectedColumnCount = 3;
                    string[] expectedHeaders = { "Name", "Contact", "Department" };

                    // The reader is closed when this block ends, before importPDC_CSVData opens
                    // the same file.
                    using (var reader = new StreamReader(openFileDialog.FileName))
                    {
                        string headerLine = reader.ReadLine();
                        // ReadLine returns null only for a file with no content. A file whose
                        // first line is blank gives "", which splits into one field and fails the
                        // count check.
                        if (headerLine == null)
                        {
                            MessageBox.Show($"CSV Contacts File is Empty", "Import Fail..", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            IsFileFormatWrong = true;
                        }
                        else
                        {
                            string[] headers = headerLine.Split(',');
                            if (headers.Length != expectedColumnCount)
                            {
                                MessageBox.Show($"Invalid header column count. Expected {expectedColumnCount}, but found {headers.Length}...", "Import Fail..", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                IsFileFormatWrong = true;
                            }
                            // The loop stops at the shorter of the two lengths so a short header
                            // cannot index past its array. Each bad field shows its own box, so
                            // "Name,Phone" produces a count error and then a position-2 error.
                            for (int i = 0; i < expectedColumnCount && i < headers.Length; i++)
                            {
                                if (headers[i].Trim() != expectedHeaders[i])
                                {
                                    MessageBox.Show($"Invalid column name at position {i + 1}. Expected '{expectedHeaders[i]}', but found '{headers[i]}'", "Import Fail..", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    IsFileFormatWrong = true;
                                }
                            }
                        }
                    }
                    // Any failed check blocks the import; only a header that passes every check
                    // reaches importPDC_CSVData.
                    if (!IsFileFormatWrong)
                    {
                        importPDC_CSVData(openFileDialog.FileName);//  import csv data.
                    }

                }
            }
            catch (Exception ex)
            {
                // Log exception
                log.Error($"Error in btnImportCsvFile_click: {ex}");
                // Errors from the dialog, the reader or the header checks are logged and shown
                // here. Errors raised inside importPDC_CSVData's queued delegate are caught in
                // that delegate instead.
                MessageBox.Show("An error occurred while importing the CSV file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    
    }
}
