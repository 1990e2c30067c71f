/*
 * Runs the dialer and DSS (speed-dial) side of the dashboard form. Dial-pad handlers build a
 * number in textBox1, look up a "number(name)" label in contactlist and pass both to
 * TelephonyApplication.MakeCall, while the mode buttons set three exclusive agent-state flags and
 * call the web API. Contact-grid edits go through updateDSSList, which merges the row into
 * cachedBuddy and rewrites dss.json. GenerateButtons then reconciles cachedBuddy against listBuddy
 * and the DSS controls in dssStatusPanel, adding or removing buttons and buddy records, and
 * ArrangeDSSByCachedBuddyOrder lays the buttons out again. Button colours come from
 * UpdateButtonColor or from the GetBLFStatus polling thread, which reads the buddies string, and a
 * successful registration starts the one-time loadDss build for ROLE_OCADMIN.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Net.Http;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using TaldeLia.Properties;
using MaterialSkin.Controls;
using System.Text.RegularExpressions;
using System.Data.SQLite;
using System.Net;
using System.Timers;
using System.ComponentModel.Design;
using static pjsua2xamarin.TelephonyApplication;
using pjsua2xamarin.pjsua2;
using System.Net.Http.Headers;
using NAudio.CoreAudioApi;

namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// Redials TelephonyApplication.lastdialed and does nothing at all when that value is null
        /// or empty. The display label is built the same way btnCall_Click builds it, but the call
        /// is placed only under the role/mode gate below.
        /// </summary>
        private void btndailR_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(pjsua2xamarin.TelephonyApplication.lastdialed))
            {
                // Label format is "number(name)": with lastdialed "2001" and a contact named
                // "Desk" it becomes "2001(Desk)". When no contact matches, the number is repeated,
                // giving "2001(2001)".
                string contactNameFromCall = "";
                try
                {
                    ContactInfo contactInfo = null;
                    if (contactlist != null && contactlist.Count > 0)
                    {
                        // Matching uses exact string equality on Contact, so the first entry in
                        // list order wins when there are duplicates. The lookup is skipped when
                        // contactlist is null or empty, which leaves contactInfo null.
                        contactInfo = contactlist.FirstOrDefault(c => c.Contact == pjsua2xamarin.TelephonyApplication.lastdialed);
                    }
                    if (contactInfo != null)
                    {
                        log.Info("Finding Contact on makecall Name: " + contactInfo.Name + ", Contact: " + contactInfo.Contact + ", Department: " + contactInfo.Department);
                        contactNameFromCall = pjsua2xamarin.TelephonyApplication.lastdialed + "(" + contactInfo.Name + ")";
                    }
                    else
                    {
                        contactNameFromCall = pjsua2xamarin.TelephonyApplication.lastdialed + "(" + pjsua2xamarin.TelephonyApplication.lastdialed + ")";
                    }
                }
                catch (Exception ex)
                {
                    // If the lookup throws, the label falls back to "number(number)" so that the
                    // redial can still go ahead.
                    log.Error("Error in finding contact from name:" + pjsua2xamarin.TelephonyApplication.lastdialed + " Error:" + ex);
                    contactNameFromCall = pjsua2xamarin.TelephonyApplication.lastdialed + "(" + pjsua2xamarin.TelephonyApplication.lastdialed + ")";
                }

                // The call is placed, and the dial buttons hidden, only for ROLE_OCADMIN or while
                // manual-dial mode is on.
                if (Login.loginUserRole == "ROLE_OCADMIN" || isManualDialPressed)
                {
                    btnCall.Hide();
                    btnvideocall.Hide();
                    pjsua2xamarin.TelephonyApplication.MakeCall(pjsua2xamarin.TelephonyApplication.lastdialed, false, null, null, "", contactNameFromCall);
                    // Each outgoing call clears the microphone mute and resets the mute icon, so a
                    // new call always starts unmuted.
                    this.microphonedevice.AudioEndpointVolume.Mute = false;
                    btnMute.Icon = Resources.icons8_mike_301;
                }
            }
        }

        /// <summary>
        /// Setting Text directly does not raise KeyPress, so textBox1_KeyPress never filters this
        /// input. It does raise TextChanged, which calls showdail(0).
        /// </summary>
        private void btndailPlus_Click(object sender, EventArgs e)
        {
            this.textBox1.Text += "+";

        }

        /// <summary>
        /// Clearing the number also raises TextChanged and therefore calls showdail(0).
        /// </summary>
        private void btndailC_Click(object sender, EventArgs e)
        {
            this.textBox1.Text = "";
        }

        /// <summary>
        /// Switches the agent to manual dial. isStartCallPressed, isManualDialPressed and
        /// isBreakPausePressed are kept mutually exclusive, and registrationStatus reads them to
        /// pick the status text. btndailR_Click also reads isManualDialPressed to decide whether a
        /// redial may go ahead.
        /// </summary>
        private void btnmanualdial_Click(object sender, EventArgs e)
        {
            textBox1.Enabled = true;
            isStartCallPressed = false;
            isManualDialPressed = true;
            isBreakPausePressed = false;
            pjsua2xamarin.TelephonyApplication.webApi.setManualDialMode();
            pjsua2xamarin.TelephonyApplication.webApi.GetAgentStatus();

            Task.Delay(1000);

            // When WebApi.errorMessage is non-empty after the two API calls, the user sees a
            // warning and the manual flag is cleared, which leaves all three mode flags false.
            if (!string.IsNullOrEmpty(WebApi.errorMessage))
            {
                System.Windows.Forms.MessageBox.Show(WebApi.errorMessage, "API Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                isManualDialPressed = false;
            }
        }

        /// <summary>
        /// Puts the agent back in available mode. The dial box is enabled again, and because
        /// neither the manual nor the break flag is set, registrationStatus will show "Available".
        /// </summary>
        private void btnstartcall_Click(object sender, EventArgs e)
        {
            isStartCallPressed = true;
            isManualDialPressed = false;
            isBreakPausePressed = false;
            textBox1.Enabled = true;

            pjsua2xamarin.TelephonyApplication.webApi.setAvailableMode();
            pjsua2xamarin.TelephonyApplication.webApi.GetAgentStatus();
            log.Info("startcall_click()");
        }

        /// <summary>
        /// Copies the clicked history menu item's text into the dial box. This raises TextChanged,
        /// so showdail(0) runs just as it does for typed input.
        /// </summary>
        public void ContextMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem clickedItem = sender as ToolStripMenuItem;
            textBox1.Text = clickedItem.Text;
        }

        /// <summary>
        /// Puts the agent on break. The flags change only after both API calls return; if either
        /// throws, the flags keep their previous values and only the error is logged.
        /// </summary>
        public void ContextMenuItem_Click2(object sender, EventArgs e)
        {
            try
            {
                log.Info("Execute breakin mode of agent");
                pjsua2xamarin.TelephonyApplication.webApi.setbreakInMode();
                pjsua2xamarin.TelephonyApplication.webApi.GetAgentStatus();
                isBreakPausePressed = true;
                isManualDialPressed = false;
                isStartCallPressed = false;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in ContextMenuItem_Click2 Error:{0}", ex));
            }
        }

        /// <summary>
        /// Toggles the dial-history menu under dropDownbtn. TelephonyApplication.SetupContextMenu
        /// runs first, and the strip is shown before the open/closed flag is checked, so the flag
        /// decides only whether it ends up hidden again.
        /// </summary>
        private void dropDownbtn_Click(object sender, EventArgs e)
        {
            try
            {
                pjsua2xamarin.TelephonyApplication.SetupContextMenu();
                contextMenuStrip.Show(dropDownbtn, new Point(textBox1.Left - 148, dropDownbtn.Height));
                contextMenuStrip.AutoSize = false;
                contextMenuStrip.Width = 148;
                // Height is fixed at 30 px per item once there are two or more items; with 4 items
                // the strip is 120 px tall. With a single item the height is left as it was.
                if (contextMenuStrip.Items.Count > 1)
                {
                    int itemHeight = 30;
                    contextMenuStrip.Height = contextMenuStrip.Items.Count * itemHeight;
                }

                if (isContextMenuOpen)
                {
                    contextMenuStrip.Hide();
                }
                else
                {
                    // An empty strip gets an "empty history" item so the menu is never blank. That
                    // item then stays in Items like any other entry.
                    if (contextMenuStrip.Items.Count == 0)
                    {
                        ToolStripMenuItem emptyMenuItem = new ToolStripMenuItem("empty history");
                        contextMenuStrip.Items.Add(emptyMenuItem);
                    }
                    contextMenuStrip.Show();
                }

                // The flag flips on every click whichever branch ran, so it counts clicks on this
                // button only.
                isContextMenuOpen = !isContextMenuOpen;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in dropDownbtn_Click error:{0}", ex));
            }
        }

        /// <summary>
        /// Dials the number in textBox1. It unmutes first, builds the same "number(name)" label as
        /// the redial handler, places the call, and then resets the dial box, both search boxes and
        /// both grid selections.
        /// </summary>
        private void btnCall_Click(object sender, EventArgs e)
        {
            this.microphonedevice.AudioEndpointVolume.Mute = false;
            btnMute.Icon = Resources.icons8_mike_301;
            string contactNameFromCall = "";
            try
            {
                try
                {
                    ContactInfo contactInfo = null;
                    if (contactlist != null && contactlist.Count > 0)
                    {
                        // Exact match on Contact against the typed text; the first matching entry
                        // wins.
                        contactInfo = contactlist.FirstOrDefault(c => c.Contact == textBox1.Text);
                    }
                    if (contactInfo != null)
                    {
                        log.Info("Finding Contact on makecall Name: " + contactInfo.Name + ", Contact: " + contactInfo.Contact + ", Department: " + contactInfo.Department);
                        contactNameFromCall = textBox1.Text + "(" + contactInfo.Name + ")";
                    }
                    else
                    {
                        contactNameFromCall = textBox1.Text + "(" + textBox1.Text + ")";
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error in finding contact from name:" + textBox1.Text + " Error:" + ex);
                    contactNameFromCall = textBox1.Text + "(" + textBox1.Text + ")";
                }

                // The clearing steps after this call run only when MakeCall returns without
                // throwing.
                pjsua2xamarin.TelephonyApplication.MakeCall(textBox1.Text, false, null, null, "", contactNameFromCall);
                textBox1.Text = "";
                txtContactSearch.Text = "";
                txtCdrsSearch.Text = "";
                dataGridViewContacts.ClearSelection();
                dataGridViewCdrs.ClearSelection();

            }
            catch (Exception ex)
            {
                log.Error("Error in btnCall_Click to dial :" + textBox1.Text + " Error:" + ex);
            }
            // The dial box is cleared again here, outside the try, so it is empty after a failed
            // attempt as well.
            textBox1.Text = "";
        }

        /// <summary>
        /// Replaces activeCallList under _callListLock, waiting at most one second for the lock. If
        /// the lock is not obtained in time, the new list is dropped and the old reference stays.
        /// Only the reference is stored, so later changes to the caller's list show through
        /// activeCallList.
        /// </summary>
        public void updateCallList(List<ActiveCall> activeCalls)
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.TryEnter(_callListLock, TimeSpan.FromSeconds(1), ref lockTaken);
                if (lockTaken)
                {
                    activeCallList = activeCalls;
                }
            }
            finally
            {
                // lockTaken is set by TryEnter itself, so Exit runs only when the lock was
                // actually acquired.
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_callListLock);
                }
            }
        }

        private ActiveBuddy addBuddyInfo(string user, string buddyType, string buddyName, DSS buddyButton)
        {
            ActiveBuddy buddy = null;
            try
            {
                buddy = new ActiveBuddy();
                buddy.buddyNumber = user;
                buddy.buddyName = buddyName;
                buddy.buddyType = buddyType;
                buddy.buddyDSS = buddyButton;
                if (ConfigureProperties.DSS_API)
                {
                    log.Info("API DSS Created for " + user + " ");
                }
                if (ConfigureProperties.DSS_BLF)
                {
                    log.Info("PRESENCE DSS Created for " + user + " ");
                    pjsua2xamarin.pjsua2.BuddyConfig buddyconfig = new pjsua2xamarin.pjsua2.BuddyConfig();
                    buddyconfig.uri = "sip:" + user + "@" + ConfigureProperties.domain;
                    buddyconfig.subscribe = true;
                    buddy.create(pjsua2xamarin.TelephonyApplication.acc, buddyconfig);
                }
            }
            catch (Exception ex)
            {
                // On an exception the object is returned as built so far, and null comes back only
                // if the constructor itself threw.
                log.Error(string.Format("Error in addBuddyInfo:{0} Error:{1}", user, ex));
            }
            return buddy;
        }

        /// <summary>
        /// Removes the activeBuddy entry for every contact in cachedBuddy. One try wraps the whole
        /// loop, so the first exception stops the remaining removals.
        /// </summary>
        private void removeBuddy()
        {
            try
            {
                foreach (var item in cachedBuddy)
                {
                    log.Info("On Closing Application removing subscription:" + item.Contact);
                    pjsua2xamarin.TelephonyApplication.activeBuddy.RemoveBuddy(item.Contact);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in removeBuddy from listBuddy Error:{0}", ex));
            }
        }

        /// <summary>
        /// Attaching any DataError handler stops DataGridView from showing its default error
        /// dialog, so grid data errors are silently ignored here.
        /// </summary>
        private void Contactgrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Each committed cell change is saved straight to cachedBuddy and dss.json.
        /// </summary>
        private void Contactgrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            updateDSSList(e.RowIndex);
        }

        /// <summary>
        /// Check-box and combo-box edits normally commit only when the cell loses focus. Committing
        /// on the dirty state makes CellValueChanged fire the moment the box is toggled.
        /// </summary>
        private void Contactgrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (contactgrid.CurrentCell is DataGridViewCheckBoxCell ||
                contactgrid.CurrentCell is DataGridViewComboBoxCell)
            {
                contactgrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void Contactgrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // The column index >= 0 and row index >= 0 checks leave header cells to default
            // painting. Each of the four icon columns draws its icon centred in place of the cell
            // content.
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && e.ColumnIndex == registrationColumnIndex)
            {
                // Clear the cell background
                e.PaintBackground(e.CellBounds, true);

                // Calculate the position to center the image
                Image image = Resources.icons8_square_15__1_;
                // Centring uses integer division: a 60x30 cell at (100,40) with a 15x15 icon gives
                // x = 100 + 45/2 = 122 and y = 40 + 15/2 = 47.
                int imageX = e.CellBounds.Left + (e.CellBounds.Width - image.Width) / 2;
                int imageY = e.CellBounds.Top + (e.CellBounds.Height - image.Height) / 2;

                // Draw the image at the calculated position
                e.Graphics.DrawImage(image, new Point(imageX, imageY));

                // Handled = true stops the grid from painting the cell's own content over the
                // icon.
                e.Handled = true;
            }
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && e.ColumnIndex == speakerColumnIndex)
            {
                // Clear the cell background
                e.PaintBackground(e.CellBounds, true);

                // Calculate the position to center the image
                Image image = Resources.icons8_speaker_15__2_;
                int imageX = e.CellBounds.Left + (e.CellBounds.Width - image.Width) / 2;
                int imageY = e.CellBounds.Top + (e.CellBounds.Height - image.Height) / 2;

                // Draw the image at the calculated position
                e.Graphics.DrawImage(image, new Point(imageX, imageY));

                e.Handled = true;
            }
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && e.ColumnIndex == arrowColumnIndex)
            {
                // Clear the cell background
                e.PaintBackground(e.CellBounds, true);

                // Calculate the position to center the image
                Image image = Resources.icons8_enter_15;
                int imageX = e.CellBounds.Left + (e.CellBounds.Width - image.Width) / 2;
                int imageY = e.CellBounds.Top + (e.CellBounds.Height - image.Height) / 2;

                // Draw the image at the calculated position
                e.Graphics.DrawImage(image, new Point(imageX, imageY));

                e.Handled = true;
            }
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && e.ColumnIndex == towerColumnIndex)
            {
                // Clear the cell background
                e.PaintBackground(e.CellBounds, true);

                // Calculate the position to center the image
                Image image = Resources.icons8_signal_15;
                int imageX = e.CellBounds.Left + (e.CellBounds.Width - image.Width) / 2;
                int imageY = e.CellBounds.Top + (e.CellBounds.Height - image.Height) / 2;

                // Draw the image at the calculated position
                e.Graphics.DrawImage(image, new Point(imageX, imageY));

                e.Handled = true;
            }
        }

        /// <summary>
        /// A plain click also calls updateDSSList, so dss.json is rewritten even when nothing
        /// changed. A click on the header (row -1) is ignored by the range check.
        /// </summary>
        private void Contactgrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            updateDSSList(e.RowIndex);
        }

        /// <summary>
        /// Upserts one grid row into cachedBuddy, keyed by Contact, and then writes the whole list
        /// to dss.json in the process's current working directory. The grid's DSS column is stored
        /// inverted as hideDss.
        /// </summary>
        private void updateDSSList(int rowIndex)
        {
            if (rowIndex >= 0 && rowIndex < contactgrid.Rows.Count)
            {
                // The cast requires the grid to be bound to a DataTable or DataView; any other
                // data source throws here.
                var row = ((DataRowView)contactgrid.Rows[rowIndex].DataBoundItem).Row;
                string contact = row["Contact"].ToString();
                // bool.Parse accepts only "True" or "False" (case-insensitive). A DBNull cell
                // turns into "" and throws out of this method, since there is no try here.
                bool dss = bool.Parse(row["DSS"].ToString());

                // Check if the item already exists in cachedBuddy
                BuddyDssInfo existingBuddy = null;
                // Linear search by exact Contact; the first match is updated.
                foreach (var buddy in cachedBuddy)
                {
                    if (buddy.Contact == contact)
                    {
                        existingBuddy = buddy;
                        break;
                    }
                }

                // If the item exists, update its properties
                if (existingBuddy != null)
                {
                    existingBuddy.Name = row["Name"].ToString();
                    existingBuddy.Department = row["Department"].ToString();
                    existingBuddy.DTMF = bool.Parse(row["DTMF"].ToString());
                    existingBuddy.hideDss = !dss;
                    existingBuddy.DSSGroup = row["DSS Group"].ToString();
                    existingBuddy.ExtensionType = row["ExtensionType"].ToString();
                    // The entire list is serialised, not just the changed entry, so the file
                    // always mirrors cachedBuddy.
                    string dssJsonStr = JsonConvert.SerializeObject(cachedBuddy, Formatting.Indented);
                    System.IO.File.WriteAllText("dss.json", dssJsonStr);
                }
                else
                {
                    // If the item does not exist, add a new one
                    cachedBuddy.Add(new BuddyDssInfo
                    {
                        Contact = contact,
                        Name = row["Name"].ToString(),
                        Department = row["Department"].ToString(),
                        DTMF = bool.Parse(row["DTMF"].ToString()),
                        hideDss = !dss,
                        DSSGroup = row["DSS Group"].ToString(),
                        ExtensionType = row["ExtensionType"].ToString(),
                    });
                    {
                        // New entries are appended at the end of cachedBuddy, so they are placed
                        // last when ArrangeDSSByCachedBuddyOrder lays the buttons out.
                        string dssJsonStr = JsonConvert.SerializeObject(cachedBuddy, Formatting.Indented);
                        System.IO.File.WriteAllText("dss.json", dssJsonStr);
                    }
                }
            }
        }


        /// <summary>
        /// Shows the DSS panel and reconciles its buttons with the current cachedBuddy.
        /// </summary>
        private void btnDSS_Click(object sender, EventArgs e)
        {
            dsspanal.Show();
            GenerateButtons();
        }

        private void contactspanal_Paint_1(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Reconciles dssStatusPanel with cachedBuddy. Each visible contact not yet in listBuddy
        /// gets a button and an activeBuddy record, and each listed contact that is now hidden, or
        /// no longer in contactlist, loses its button. After any change the buttons are re-laid
        /// out.
        /// </summary>
        private void GenerateButtons()
        {
            bool isNew = false;
            int buttonHeight;
            int buttonWidth;
            int spacing = 10;
            // Size choice: both settings empty gives 125x75. Width under 360 and height under 200
            // uses them as set, so "200" and "100" give 200x100. Otherwise, for example width
            // "400", the size is 140x140. If only one setting is empty, int.Parse throws before
            // any button is processed.
            if (ConfigureProperties.dssWidth.Equals("") && ConfigureProperties.dssHeight.Equals(""))
            {
                buttonWidth = 125;
                buttonHeight = buttonWidth - 50; // Set button Height
            }
            else if (int.Parse(ConfigureProperties.dssWidth) < 360 && int.Parse(ConfigureProperties.dssHeight) < 200)
            {
                buttonWidth = int.Parse(ConfigureProperties.dssWidth);
                buttonHeight = int.Parse(ConfigureProperties.dssHeight);
            }
            else
            {
                buttonWidth = 140;
                buttonHeight = 140;
            }

            // Include all IDs in cachedBuddy in listBuddy
            foreach (var item in cachedBuddy)
            {
                try
                {
                    // dssButtonColumn and yaxis are fields that survive between calls, so new
                    // buttons continue from the last placed position. That position is
                    // provisional, because a layout pass follows whenever isNew is set.
                    if (!listBuddy.Contains(item.Contact) && !item.hideDss)
                    {
                        var btn = new DSS();
                        log.Info("Adding New DSS :" + item.Contact);
                        // Wraps to a new row once the next button's right edge would reach the
                        // panel width; the counter dssButtonColumn is 1-based, so the first button on a row sits
                        // at x = 0. With width 125 and spacing 10, the 6th button on a row needs
                        // 135 * 6 = 810 pixels.
                        if (((buttonWidth + spacing) * dssButtonColumn) >= tabDSSPanel.Width)
                        {
                            yaxis = yaxis + buttonHeight + spacing;
                            dssButtonColumn = 1;
                        }
                        int xaxis = (buttonWidth + spacing) * (dssButtonColumn - 1);

                        // A null or "Phone" extension type becomes "DTMF" or "VOIP" depending on
                        // the DTMF flag; any other type, such as "Group", is used as it is.
                        if (item.ExtensionType == null || item.ExtensionType == "Phone")
                        {
                            btn.DSSType = item.DTMF ? "DTMF" : "VOIP";
                        }
                        else
                            btn.DSSType = item.ExtensionType;
                        btn.DSSName = item.Name;
                        btn.DSSNumber = item.Contact;
                        btn.DSSStatus = "Idle";
                        btn.DSSTalkingTo = "Available";
                        // The Tag carries the BuddyDssInfo that Btn_Click and UpdateButtonColor
                        // read back later.
                        btn.Tag = item; // Set the Tag property to the corresponding BuddyDssInfo item
                        btn.Size = new Size(buttonWidth, buttonHeight);
                        btn.Location = new Point(xaxis, yaxis);
                        btn.Click += new EventHandler(this.Btn_Click);
                        // Contacts starting with "pplot_" get no visible button, but they are
                        // still added to listBuddy and activeBuddy. With no control in the panel,
                        // the removal branch below never finds them.
                        if (!item.Contact.StartsWith("pplot_"))
                            dssStatusPanel.Controls.Add(btn);
                        isNew = true;
                        listBuddy.Add(item.Contact);
                        pjsua2xamarin.TelephonyApplication.activeBuddy.Add(addBuddyInfo(item.Contact, btn.DSSType, item.Name, btn));
                        dssButtonColumn++;
                    }
                    else if ((listBuddy.Contains(item.Contact) && item.hideDss) || updateDssPanel(item.Contact))
                    {
                        // Find the button to remove
                        DSS buttonToRemove = null;
                        // Reached for hidden contacts already in listBuddy, or whenever
                        // updateDssPanel reports the contact missing from contactlist. A contact
                        // that has no button simply falls through without any change.
                        foreach (var control in dssStatusPanel.Controls)
                        {
                            var button = control as DSS;
                            if (button != null && button.DSSNumber == item.Contact)
                            {
                                buttonToRemove = button;
                                break;
                            }
                        }

                        // Remove the button if found
                        if (buttonToRemove != null && dssStatusPanel.Controls.Contains(buttonToRemove))
                        {
                            // Removals also set isNew, so the remaining buttons are compacted by
                            // the layout pass.
                            isNew = true;
                            log.Info("Removing DSS :" + item.Contact);
                            dssStatusPanel.Controls.Remove(buttonToRemove);
                            listBuddy.Remove(item.Contact);
                            pjsua2xamarin.TelephonyApplication.activeBuddy.RemoveBuddy(item.Contact);
                            RemoveDssData(item.Contact);
                        }
                    }
                }

                catch (Exception ex)
                {
                    log.Error("Error in adding/remving new DSS :" + item.Contact + ", Error:" + ex.Message);
                }
            }

            // The buddies string is refreshed after every pass; the GetBLFStatus thread posts it
            // on each poll.
            buddies = pjsua2xamarin.TelephonyApplication.activeBuddy.getBuddies();

            if (isNew)
            {
                ArrangeDSSByCachedBuddyOrder(buttonWidth, buttonHeight, spacing);
            }
            // Runs after every pass, whether or not any button was added or removed.
            loadDssDataTocacheBuddy();
        }

        /// <summary>
        /// Removes one contact's DSS button. The listBuddy check runs on a worker thread, while the
        /// panel search, removal, unsubscription, reload and GenerateButtons are queued through
        /// EnqueueGUIUpdate. Nothing is queued when the contact is not in listBuddy.
        /// </summary>
        public async Task removeandUpdateDSSDataAsync(string contact)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Check if listBuddy contains the contact
                    if (listBuddy.Contains(contact))
                    {
                        // Find the button to remove on the UI thread
                        DSS dssToRemove = null;

                        // Queue the removal operation on the UI thread
                        EnqueueGUIUpdate(() =>
                        {
                            foreach (var control in dssStatusPanel.Controls)
                            {
                                var dssView = control as DSS;
                                if (dssView != null && dssView.DSSNumber == contact)
                                {
                                    dssToRemove = dssView;
                                    break;
                                }
                            }

                            // Remove the button if found
                            if (dssToRemove != null && dssStatusPanel.Controls.Contains(dssToRemove))
                            {
                                log.Info("Removing DSS :" + contact);
                                dssStatusPanel.Controls.Remove(dssToRemove);
                                listBuddy.Remove(contact);
                                pjsua2xamarin.TelephonyApplication.activeBuddy.RemoveBuddy(contact);

                                // Perform the rest of the operations on the UI thread
                                unsubcribeDSS(contact);
                                loadDssDataTocacheBuddy();
                                GenerateButtons();
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in removeandUpdateDSSData for dss:{0} Error:{1}", contact, ex));
                }
            });
        }

        /// <summary>
        /// Returns false only when contactNumber equals some Contact in contactlist. It returns
        /// true otherwise, including when contactlist is null, because the foreach then throws
        /// NullReferenceException, which is logged here. A true result makes GenerateButtons
        /// consider the contact for removal.
        /// </summary>
        private bool updateDssPanel(String contactNumber)
        {
            try
            {
                foreach (var contactInfo in contactlist)
                {
                    if (contactInfo.Contact == contactNumber)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in updateDssPanel, Error:" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Refresh the grid based on data from dbcache "cachedBuddy"
        /// </summary>
        private void ArrangeDSSByCachedBuddyOrder(int dssWidth, int dssHeight, int spacing)
        {
            // Places each button in cachedBuddy order, left to right, wrapping when its right edge
            // would pass dssStatusPanel.Width. It uses local coordinates starting at 0 and leaves
            // the yaxis and dssButtonColumn fields unchanged. Buttons whose contact is not in
            // cachedBuddy keep their old position.
            try
            {
                int xaxis = 0;
                int yaxis = 0;
                int panelWidth = dssStatusPanel.Width; // Get the width of the panel containing the buttons

                foreach (var item in cachedBuddy)
                {
                    foreach (var control in dssStatusPanel.Controls)
                    {
                        var button = control as DSS;
                        if (button != null && button.DSSNumber == item.Contact)
                        {
                            // Check if there's enough space on the current line
                            if (xaxis + dssWidth > panelWidth)
                            {
                                // Move to the next line
                                xaxis = 0;
                                yaxis += dssHeight + spacing;
                            }

                            // Set the button's location
                            button.Location = new Point(xaxis, yaxis);
                            button.Size = new Size(dssWidth, dssHeight);

                            // Update xaxis for the next button
                            xaxis += dssWidth + spacing;
                            break; // Found the corresponding button, break the inner loop
                        }
                    }
                }
            }
            catch (Exception ex) { log.Error("Error in ArrangeDSSByCachedBuddyOrder DSS " + ex); }
        }

        /// <summary>
        /// Returns the first DSS control whose DSSNumber equals the given number, or null when
        /// there is none.
        /// </summary>
        private DSS GetExistingDSS(string contactNumber)
        {
            foreach (var control in dssStatusPanel.Controls)
            {
                var dssView = control as DSS;
                if (dssView != null && dssView.DSSNumber == contactNumber)
                {
                    return dssView;
                }
            }
            return null;
        }

        /// <summary>
        /// Dials from a DSS button using the BuddyDssInfo in its Tag. A "Group" button places one
        /// MakeCall for each cachedBuddy member whose DSSGroup equals the group's Contact, in list
        /// order, so an empty group places no call. Single calls label with a space, "2001 (Desk)",
        /// while group member calls use "2001(Desk)".
        /// </summary>
        private void Btn_Click(object sender, EventArgs e)
        {
            Button clickedButton = (Button)sender;
            BuddyDssInfo dssInfo = (BuddyDssInfo)clickedButton.Tag;
            if (dssInfo.ExtensionType == "Group")
            {
                cachedBuddy.ForEach(member =>
                {
                    if (member.DSSGroup != null && member.DSSGroup.Equals(dssInfo.Contact))
                    {
                        pjsua2xamarin.TelephonyApplication.MakeCall(member.Contact, false, null, null, "", member.Contact + "(" + member.Name + ")");
                    }
                });
            }
            else
            {
                pjsua2xamarin.TelephonyApplication.MakeCall(dssInfo.Contact, false, null, null, "", dssInfo.Contact + " (" + dssInfo.Name + ")");
            }
        }

        /// <summary>
        /// Colours the button for a presence update: statusText containing "Unregister" gives red,
        /// "Available" gives green, and anything else orange. Matching is by substring, so the
        /// first button in control order whose contact appears anywhere in info.uri is chosen.
        /// </summary>
        public void UpdateButtonColor(BuddyInfo info)
        {
            // Find the button with the specific URL
            foreach (var control in dssStatusPanel.Controls)
            {
                if (control is Button button)
                {
                    BuddyDssInfo tag = button.Tag as BuddyDssInfo;
                    if (tag != null && info.uri.Contains(tag.Contact))
                    {
                        if (info.presStatus.statusText.Contains("Unregister"))
                        {
                            button.BackColor = System.Drawing.Color.Red;
                        }
                        else if (info.presStatus.statusText.Contains("Available"))
                        {
                            button.BackColor = System.Drawing.Color.Green;
                        }
                        else
                        {
                            button.BackColor = System.Drawing.Color.Orange;
                        }
                        // info is disposed only after a button has been coloured, and the loop
                        // then stops.
                        info.Dispose();
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Logs the registration result and queues the UI changes. The exact text "PJSIP_SC_OK"
        /// turns the user name green; any other value turns it red and plays the configured failure
        /// tone. Only ROLE_OCADMIN gets a status label and the DSS load, while other roles just get
        /// a yellow status colour.
        /// </summary>
        public void registrationStatus(string isRegistered)
        {
            log.Info("Registration Status : " + isRegistered);
            EnqueueGUIUpdate(() =>
            {
                if (isRegistered.Equals("PJSIP_SC_OK"))
                {
                    userName.ForeColor = Color.Green;
                    if (Login.loginUserRole == "ROLE_OCADMIN")
                    {
                        userStatus.ForeColor = Color.DarkMagenta;
                        // With neither manual nor break set the label is "Available", whatever the
                        // start flag. Manual alone shows "Manual" and break alone shows "Break".
                        // Any other combination leaves the text unchanged.
                        if (!isManualDialPressed && !isBreakPausePressed)
                            userStatus.Text = "Available";
                        else if (!isStartCallPressed && isManualDialPressed && !isBreakPausePressed)
                            userStatus.Text = "Manual";
                        else if (!isStartCallPressed && !isManualDialPressed && isBreakPausePressed)
                            userStatus.Text = "Break";
                        // Called on every successful registration, but the dssLoaded guard in
                        // loadDss makes only the first call build anything.
                        loadDss();
                    }
                    else
                        userStatus.ForeColor = Color.Yellow;
                }
                else
                {
                    userName.ForeColor = Color.Red;
                    // Sound Alert on registration failure
                    System.Media.SoundPlayer player = new System.Media.SoundPlayer(ConfigureProperties.TONES_REGISTRATION_FAILURE);
                    player.Play();
                }
            });
        }
        /// <summary>
        /// Builds the DSS buttons once per form. Off the UI thread it re-posts itself with
        /// BeginInvoke and returns. dssLoaded is set before the await, so a registration callback
        /// arriving during the load returns early; if the load throws, the flag stays set and no
        /// retry happens.
        /// </summary>
        private async Task loadDss()
        {
            try
            {
                if (dssLoaded)
                {
                    return;
                }
                if (InvokeRequired)
                {
                    BeginInvoke(new Func<Task>(() => loadDss()));
                    return;
                }

                dssLoaded = true;
                log.Info("Loading started dss to cacheBuddy");
                await loadinitialDSSTocacheBuddy();
                log.Info("Loading completed dss to cacheBuddy");
                GenerateButtons();
                log.Info("Loading Custom BLF Subscription");
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in loading loadDss on registrationStatus Error:{0}", ex));
            }
        }

        /// <summary>
        /// Lays out the agent view on each paint, and only for ROLE_AGENT. With a 1200x800 client
        /// area and a 300 px dialer, the Normal state gives the dialer (892,0) at 300x690 and the
        /// webview 890x790. Any other state places the dialer at (900,0) with height 720, undocks
        /// panel2 to fill the client area, and moves focus to shortcutPanel.
        /// </summary>
        private void Dailer_Paint(object sender, PaintEventArgs e)
        {
            if (Login.loginUserRole == "ROLE_AGENT")
            {
                if (WindowState == FormWindowState.Normal)
                {
                    // Dialer Panel
                    Dailer.Location = new Point(this.ClientSize.Width - Dailer.Width - 8, 0);
                    Dailer.Size = new System.Drawing.Size(Dailer.Width, this.ClientSize.Height - 30 - 80);

                    // Webview
                    webView21.Size = new System.Drawing.Size(this.ClientSize.Width - Dailer.Width - 10, this.ClientSize.Height - 10);

                    // Dailer shortcut Panel
                    shortcutPanel.Location = new Point(Dailer.Location.X, Dailer.Bottom);
                }
                else
                {
                    // Dialer Panel
                    Dailer.Location = new Point(this.ClientSize.Width - Dailer.Width, 0);
                    Dailer.Size = new System.Drawing.Size(Dailer.Width, this.ClientSize.Height - 80);

                    // Container Panel
                    panel2.Dock = DockStyle.None;
                    panel2.Size = new System.Drawing.Size(this.ClientSize.Width, this.ClientSize.Height);

                    // Webview
                    webView21.Size = new System.Drawing.Size(this.ClientSize.Width - Dailer.Width - 10, this.ClientSize.Height - 10);

                    // Dailer shortcut Panel
                    shortcutPanel.Location = new Point(Dailer.Location.X, Dailer.Bottom);

                    ActiveControl = shortcutPanel;
                }
            }
        }

        /// <summary>
        /// Accepts only digits, '*', '#', '+' and control characters such as backspace. The filter
        /// sees typed characters only, not text set from code.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '*' && e.KeyChar != '#' && e.KeyChar != '+')
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in textBox1_KeyPress Error:{0}", ex));
            }
        }

        /// <summary>
        /// The first position, and any typing with the caret at 0, accepts only letters and digits.
        /// Further positions also accept space and hyphen: "-ab" cannot be started, but "ab-c" can
        /// be typed.
        /// </summary>
        private void txtContactSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Allow control characters (e.g., backspace)
                if (char.IsControl(e.KeyChar))
                {
                    return;
                }

                string searchText = txtContactSearch.Text;
                int cursorPosition = txtContactSearch.SelectionStart;

                // Allow letters and digits at the beginning of the string
                if (string.IsNullOrEmpty(searchText) || cursorPosition == 0)
                {
                    if (!char.IsLetterOrDigit(e.KeyChar))
                    {
                        e.Handled = true; // Prevent the character from being added
                    }
                }
                // Allow letters, digits, spaces, and hyphens in the middle of the string
                else
                {
                    if (!char.IsLetterOrDigit(e.KeyChar) && e.KeyChar != ' ' && e.KeyChar != '-')
                    {
                        e.Handled = true; // Prevent the character from being added
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in txtContactSearch_KeyPress Error:{0}", ex));
            }
        }

        /// <summary>
        /// Fires for typed and programmatic changes alike, so every clear or fill of the dial box
        /// calls showdail(0).
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            showdail(0);
        }

        private void btnCross_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Re-applies the grid's white background and fill docking on every paint of this panel.
        /// </summary>
        private void panel8_Paint(object sender, PaintEventArgs e)
        {
            contactgrid.BackgroundColor = System.Drawing.Color.White;
            contactgrid.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Starts a background polling thread that runs while DSS_API is true; the flag is checked
        /// once per cycle, so clearing it ends the loop after the current pass. IsBackground keeps
        /// the thread from holding the process open.
        /// </summary>
        private void GetBLFStatus()
        {
            new Thread(() =>
            {
                while (ConfigureProperties.DSS_API)
                {
                    try
                    {
                        // 1. Make a Request  
                        if (!String.IsNullOrEmpty(buddies))
                        {
                            // Each cycle with a non-empty buddies string POSTs it URL-escaped as
                            // the form field blfList and passes each returned BLFDataModel to
                            // activeBuddy.updateStatus. An empty string skips the request.
                            WebRequest request = WebRequest.Create("http://" + ConfigureProperties.domain + "/api/v2/realtime/getBLF");
                            request.Method = "POST";
                            request.ContentType = "application/x-www-form-urlencoded";
                            string posData = "blfList=" + Uri.EscapeDataString(buddies);

                            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                            {
                                streamWriter.Write(posData);
                                streamWriter.Flush();
                                streamWriter.Close();

                                using (var response = (HttpWebResponse)request.GetResponse())
                                {
                                    // 3. Store response as a String  
                                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                    {
                                        var dataList = JsonConvert.DeserializeObject<List<BLFDataModel>>(reader.ReadToEnd());
                                        foreach (var item in dataList)
                                        {
                                            pjsua2xamarin.TelephonyApplication.activeBuddy.updateStatus(item);
                                        }
                                    }
                                }
                            }       // 5. Close response  
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged, including a network error or a JSON body of null
                        // that leaves dataList null, and polling continues.
                        log.Error("Error while fetching BLF Data", ex);
                    }

                    // The loop waits 1500 ms after every cycle, whether it succeeded, failed or
                    // skipped the request.
                    Thread.Sleep(1500);
                }
            }
            )
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Hangs up every call through TelephonyApplication.
        /// </summary>
        private void disconnect_Click_1(object sender, EventArgs e)
        {
            log.Info("Requesting all call hangup");
            pjsua2xamarin.TelephonyApplication.HangupAllCalls();

        }

        private void panel10_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Deletes the character before the caret and puts the caret back, because assigning Text
        /// resets SelectionStart. For "12345" with the caret at 3 the result is "1245" with the
        /// caret at 2. With the caret at 0, the last character goes instead, so "123" becomes "12".
        /// </summary>
        private void buttonBackspace_Click(object sender, EventArgs e)
        {
            // Check if the TextBox has any text
            if (textBox1.Text.Length > 0 && textBox1 != null && textBox1.Text.Length > 0)
            {
                int cursorPosition = textBox1.SelectionStart;
                if (cursorPosition > 0)
                {
                    // Remove the character before the cursor and update SelectionStart
                    textBox1.Text = textBox1.Text.Remove(cursorPosition - 1, 1);
                    textBox1.SelectionStart = cursorPosition - 1;
                }
                else
                {
                    // Remove the last character of the text
                    textBox1.Text = textBox1.Text.Remove(textBox1.Text.Length - 1, 1);
                }
            }
        }

        private void panel15_Paint(object sender, PaintEventArgs e)
        {
        }

        private void panel14_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Flips userActivityPanel between shown and hidden on each click.
        /// </summary>
        private void userActivity_Click(object sender, EventArgs e)
        {
            if (userActivityPanel.Visible == true)
            {
                userActivityPanel.Visible = false;
            }
            else
            {
                userActivityPanel.Visible = true;
            }
        }


    }
}
