/*
 * Drives the contacts, call-history and parked-calls grids of the dashboard. A right-click on a
 * contacts row builds a context menu from that row's state, and its handlers copy values, add or
 * remove DSS entries, or remove or update a personal contact. The add and update contact panels
 * are laid out in code, kept hidden, and shown by the buttons and menu items that use them. The
 * field contactlist is the shared source: loading and refresh replace it, the search box filters
 * it without changing it, and each rebind of the contacts grid is followed by fillContactDssColumn
 * and reCustomizeContactGrid. The history and parked-call grids are refetched on each call and
 * filled row by row.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Timers;
using System.Windows.Forms;
using MaterialSkin;
using MaterialSkin.Controls;
using TaldeLia.Model;
using Newtonsoft.Json;
using System.IO;
using System.Data.SQLite;
using System.Collections.Concurrent;
using System.Media;
using System.Drawing;
using Microsoft.Web.WebView2.Core;
using log4net;
using System.Net.Http;
using System.Drawing.Imaging;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using pjsua2xamarin;

namespace TaldeLia
{
    public partial class DashBoard : Form
    {

        /// <summary>
        /// Builds a new menu on every right-click, so the items always match the row selected at
        /// that moment. Copy Contact and Copy Name are always added, then exactly one of Add DSS or
        /// Remove DSS, then Remove and Update only for rows whose column 3 reads "PDC". For
        /// example, a PDC row with no DSS entry gets Copy Contact, Copy Name, Add DSS, Remove
        /// Contact and Update Contact.
        /// </summary>
        private void showcontactrightclickstrip(Point mouseLocation)
        {
            try
            {
                // With no selected row there is nothing to act on, so no menu is shown.
                if (dataGridViewContacts.SelectedRows == null || dataGridViewContacts.SelectedRows.Count == 0)
                {
                    return;
                }
                // Replacing the field drops the previous strip's items, and the handlers are
                // attached again to the new items below.
                contextContactsMenuStrip1 = new ContextMenuStrip();
                string contactId = "";
                string contactDss = "";
                // contactId and selectedNumber read the same "Contact" cell. The first is used for
                // the DSS lookup; the second is matched against contactlist to find the contact's
                // DSS field.
                contactId = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells["Contact"].Value.ToString();
                // Column 3 is read by position, not by name, so this check depends on the column
                // order the grid has after binding and reCustomizeContactGrid.
                string cellValue = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells[3].Value.ToString();
                string selectedNumber = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells["Contact"]?.Value?.ToString();
                // If the grid row has no matching entry in contactlist, contactDss stays "" and
                // only existingDSS decides between Add and Remove.
                var contact = contactlist.FirstOrDefault(c => c.Contact == selectedNumber);
                if (contact != null)
                {
                    contactDss = contact.DSS;
                }
                // A null result means this lookup found no DSS entry for the contact. It is
                // combined with contactDss in the Add/Remove choice below.
                DSS existingDSS = GetExistingDSS(contactId);

                option5ContactsToolStripMenuItem = new ToolStripMenuItem("Copy Contact");
                // The item has just been created, so the -= removes nothing and the pair leaves
                // exactly one Click handler.
                option5ContactsToolStripMenuItem.Click -= option5ContactsToolStripMenuItem_Click;
                option5ContactsToolStripMenuItem.Click += option5ContactsToolStripMenuItem_Click;
                contextContactsMenuStrip1.Items.Add(option5ContactsToolStripMenuItem);

                option6ContactsToolStripMenuItem = new ToolStripMenuItem("Copy Name");
                option6ContactsToolStripMenuItem.Click -= option6ContactsToolStripMenuItem_Click;
                option6ContactsToolStripMenuItem.Click += option6ContactsToolStripMenuItem_Click;
                contextContactsMenuStrip1.Items.Add(option6ContactsToolStripMenuItem);

                // Add DSS appears only when both sources agree the contact is not in DSS. For
                // example, existingDSS null with contactDss "1" gives Remove DSS, and a non-null
                // existingDSS with contactDss "" also gives Remove DSS.
                if (existingDSS == null && !string.Equals(contactDss, "1"))
                {
                    option1ContactsToolStripMenuItem = new ToolStripMenuItem("Add DSS");
                    option1ContactsToolStripMenuItem.Click -= option1ContactsToolStripMenuItem_Click;
                    option1ContactsToolStripMenuItem.Click += option1ContactsToolStripMenuItem_Click;
                    contextContactsMenuStrip1.Items.Add(option1ContactsToolStripMenuItem);
                }
                else
                {
                    option2ContactsToolStripMenuItem = new ToolStripMenuItem("Remove DSS");
                    option2ContactsToolStripMenuItem.Click -= option2ContactsToolStripMenuItem_Click;
                    option2ContactsToolStripMenuItem.Click += option2ContactsToolStripMenuItem_Click;
                    contextContactsMenuStrip1.Items.Add(option2ContactsToolStripMenuItem);
                }
                // The comparison is ordinal and case-sensitive, so only the exact text "PDC"
                // enables the remove and update items.
                if (string.Equals(cellValue, "PDC"))
                {
                    option3ContactsToolStripMenuItem = new ToolStripMenuItem("Remove Contact");
                    option3ContactsToolStripMenuItem.Click -= option3ContactsToolStripMenuItem_Click;
                    option3ContactsToolStripMenuItem.Click += option3ContactsToolStripMenuItem_Click;
                    contextContactsMenuStrip1.Items.Add(option3ContactsToolStripMenuItem);

                    option4ContactsToolStripMenuItem = new ToolStripMenuItem("Update Contact");
                    option4ContactsToolStripMenuItem.Click -= option4ContactsToolStripMenuItem_Click;
                    option4ContactsToolStripMenuItem.Click += option4ContactsToolStripMenuItem_Click;
                    contextContactsMenuStrip1.Items.Add(option4ContactsToolStripMenuItem);
                }
                // The point is in grid client coordinates, because
                // dataGridViewContacts_CellMouseClick converts the cell-relative mouse position
                // before calling here.
                contextContactsMenuStrip1.Show(dataGridViewContacts, mouseLocation);
            }
            catch (Exception ex)
            {
                log.Error("error in function showcontactrightclickstrip:  Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Lays out the hidden update panel: a title, Name and Department boxes, and Submit and
        /// Cancel buttons at fixed pixel positions. It has no number box, because the submit
        /// handler takes the number from the selected grid row. The boxes are emptied here and
        /// nowhere else in this code, and option4ContactsToolStripMenuItem_Click does not prefill
        /// them.
        /// </summary>
        private void updatecontactPanel()
        {
            try
            {
                updateContactPnl.Size = new Size(300, 140); // (Width, Height)
                // The offsets come from the primary screen size: a 1920x1080 screen gives
                // ((1920-300)/2, (1080-140)/2) = (810, 470). The location is applied inside
                // panel2, the parent set below, so it is measured from panel2's corner.
                int centerX = (Screen.PrimaryScreen.Bounds.Width - updateContactPnl.Width) / 2;
                int centerY = (Screen.PrimaryScreen.Bounds.Height - updateContactPnl.Height) / 2;
                updateContactPnl.Location = new Point(centerX, centerY);
                updateContactPnl.BackColor = Color.DarkGray;
                updateContactPnl.BorderStyle = BorderStyle.Fixed3D;


                lblUpdateContact.Text = "Update Contact";
                lblUpdateContact.ForeColor = Color.Black;
                lblUpdateContact.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                lblUpdateContact.Location = new Point(60, 5);
                lblUpdateContact.Width = 180;
                lblUpdateContact.Height = 25;
                lblUpdateContact.TextAlign = ContentAlignment.MiddleCenter;

                lblUpdateContactName.Text = "Name:";
                lblUpdateContactName.ForeColor = Color.Black;
                lblUpdateContactName.Font = new Font("Nirmala UI", 9, FontStyle.Regular);
                lblUpdateContactName.Location = new Point(54, 35);
                lblUpdateContactName.Width = 80;
                lblUpdateContactName.Height = 20;

                UpdatecontactName.Location = new Point(140, 35);
                UpdatecontactName.Width = 140;
                UpdatecontactName.Height = 25;
                UpdatecontactName.Text = "";

                lblUpdateContactDepartment.Text = "Department:";
                lblUpdateContactDepartment.ForeColor = Color.Black;
                lblUpdateContactDepartment.Font = new Font("Nirmala UI", 9, FontStyle.Regular);
                lblUpdateContactDepartment.Location = new Point(54, 65);
                lblUpdateContactDepartment.Width = 80;
                lblUpdateContactDepartment.Height = 20;

                UpdatecontactDepartment.Location = new Point(140, 65);
                UpdatecontactDepartment.Width = 140;
                UpdatecontactDepartment.Height = 25;
                UpdatecontactDepartment.Text = "";


                btnupdateContactSubmit.Text = "Submit";
                btnupdateContactSubmit.Location = new Point(54, 95);
                btnupdateContactSubmit.ForeColor = Color.Black;
                btnupdateContactSubmit.Font = new Font("Nirmala UI", 9, FontStyle.Bold);
                btnupdateContactSubmit.Width = 80;
                btnupdateContactSubmit.Height = 30;
                btnupdateContactSubmit.FlatStyle = FlatStyle.Flat;
                btnupdateContactSubmit.FlatAppearance.BorderSize = 1;
                btnupdateContactSubmit.FlatAppearance.BorderColor = Color.Black;
                // The lambda ignores the sender and event arguments and calls the parameterless
                // submit method.
                btnupdateContactSubmit.Click += (s, ev) => btnupdateContactSubmit_click();

                btnUpdateContactCancel.Text = "Cancel";
                btnUpdateContactCancel.Location = new Point(154, 95);
                btnUpdateContactCancel.ForeColor = Color.Black;
                btnUpdateContactCancel.Font = new Font("Nirmala UI", 9, FontStyle.Bold);
                btnUpdateContactCancel.Width = 80;
                btnUpdateContactCancel.Height = 30;
                btnUpdateContactCancel.FlatStyle = FlatStyle.Flat;
                btnUpdateContactCancel.FlatAppearance.BorderSize = 1;
                btnUpdateContactCancel.FlatAppearance.BorderColor = Color.Black;
                // Removing before adding keeps a single subscription of the cancel handler if this
                // layout method runs more than once.
                btnUpdateContactCancel.Click -= btnUpdateContactCancel_click;
                btnUpdateContactCancel.Click += btnUpdateContactCancel_click;

                updateContactPnl.Controls.Add(lblUpdateContact);
                updateContactPnl.Controls.Add(lblUpdateContactName);
                updateContactPnl.Controls.Add(UpdatecontactName);
                updateContactPnl.Controls.Add(lblUpdateContactDepartment);
                updateContactPnl.Controls.Add(UpdatecontactDepartment);
                updateContactPnl.Controls.Add(btnupdateContactSubmit);
                updateContactPnl.Controls.Add(btnUpdateContactCancel);
                // Adding the panel to panel2 makes panel2 its parent, so Visible and BringToFront
                // in the menu handlers act within panel2.
                this.panel2.Controls.Add(updateContactPnl);
                updateContactPnl.BringToFront();

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in updatecontactPanel Error:{0}", ex));
            }
        }


        /// <summary>
        /// Takes the name and department from the panel and the number from the row selected when
        /// Submit is clicked, so changing the selection while the panel is open changes which
        /// contact is updated. The stored contact is updated first, then the DSS copy is refreshed.
        /// The panel is hidden and the message is shown only if both calls return without throwing.
        /// Otherwise the exception is logged and the panel stays open.
        /// </summary>
        private void btnupdateContactSubmit_click()
        {
            try
            {
                log.Info("on updating PDC contact btnupdateContactSubmit_click");
                string contactname = this.UpdatecontactName.Text;
                string contactnumber = "";
                if (dataGridViewContacts.SelectedRows != null)
                {
                    // The number comes from the grid, not from a text box, so the user cannot
                    // change a contact's number through this panel.
                    contactnumber = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells["Contact"].Value.ToString();
                }
                string contactdepartment = this.UpdatecontactDepartment.Text;
                // The update is refused when the name or the number is empty, so a stored name is
                // never overwritten with an empty one.
                if (string.IsNullOrEmpty(contactname) || string.IsNullOrEmpty(contactnumber))
                {
                    MessageBox.Show("Please enter Name/Contact to update PDC", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    updatePdcContactsData(contactnumber, contactname, contactdepartment);
                    // The DSS refresh runs after the stored contact has been updated, so the new
                    // name and department are in place before the DSS copy is rebuilt.
                    updatedssName(contactnumber, contactname, contactdepartment);
                    this.updateContactPnl.Visible = false;
                    MessageBox.Show("contact " + contactnumber + " has been updated successfully.", "pdc updated...", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in PDC Adding btnContactSubmit_click Error:{0}", ex));
            }
        }

        /// <summary>
        /// Acts only if the number belongs to a contact in cachedBuddy. For the first match it
        /// updates the stored DSS data, unsubscribes the old entry, re-adds through the same "VOIP"
        /// path as the Add DSS menu item, reloads the cache and regenerates the buttons. If nothing
        /// matches, nothing is done, and a contact outside DSS is only changed through
        /// updatePdcContactsData.
        /// </summary>
        private void updatedssName(string contactnumber, string contactname, string contactdepartment)
        {
            try
            {

                foreach (var knownContact in cachedBuddy)
                {
                    if (knownContact.Contact == contactnumber)
                    {
                        updatePdcContactsDssData(contactnumber, contactname, contactdepartment);
                        // The old subscription is dropped before the entry is added again, so the
                        // rebuilt entry carries the updated name.
                        unsubcribeDSS(contactnumber);
                        AddToDssData("VOIP");
                        loadDssDataTocacheBuddy();
                        GenerateButtons();
                        // Leaving the loop right after the rebuild means the enumeration does not
                        // go on over cachedBuddy after loadDssDataTocacheBuddy has run.
                        break;

                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in PDC Adding btnContactSubmit_click Error:{0}", ex));
            }
        }



        /// <summary>
        /// Only hides the update panel. The text boxes keep whatever was typed.
        /// </summary>
        private void btnUpdateContactCancel_click(object sender, EventArgs e)
        {

            try
            {
                updateContactPnl.Visible = false;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in btnContactCancel_click Error:{0}", ex));
            }
        }

        /// <summary>
        /// Shows the update panel that updatecontactPanel built. Its fields are not filled from the
        /// selected row here.
        /// </summary>
        private void option4ContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                log.Info("option4ContactsToolStripMenuItem_Click called");
                this.updateContactPnl.Visible = true;
                this.updateContactPnl.BringToFront();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in option4ContactsToolStripMenuItem_Click Error:{0}", ex));
            }
        }

        /// <summary>
        /// Re-reads the selected row and checks the "PDC" type again before removing the contact
        /// from storage and unsubscribing its DSS entry. Rows of any other type get a warning
        /// instead. If either cell value is empty, nothing happens and no message appears. The grid
        /// is not rebound here, so the message tells the user to reopen the contacts view.
        /// </summary>
        private void option3ContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string contactId = "";
                string cellValue = "";
                if (dataGridViewContacts.SelectedRows != null)
                {
                    contactId = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells["Contact"].Value.ToString();
                    cellValue = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells[3].Value.ToString();
                }
                if (!string.IsNullOrEmpty(contactId) && !string.IsNullOrEmpty(cellValue))
                {
                    if (string.Equals(cellValue, "PDC"))
                    {
                        removePdcContactsData(contactId);
                        // The unsubscribe runs after the stored contact is removed, so a removed
                        // PDC contact does not keep a DSS subscription.
                        unsubcribeDSS(contactId);
                        MessageBox.Show("contact " + contactId + " has been removed successfully. Please click the contacts again in order to reflect the changes", "PDC Removed...", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    }
                    else
                    {
                        MessageBox.Show("Can't Remove Global Directory", "Restrict Action...", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in option3ContactsToolStripMenuItem_Click (removecontact) Error:{0}", ex));
            }
        }

        /// <summary>
        /// Copies the selected row's Contact cell to the clipboard. Clipboard.SetText rejects null
        /// or empty text, so an empty cell is skipped.
        /// </summary>
        private void option5ContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string contactId = "";
                if (dataGridViewContacts.SelectedRows != null)
                {
                    contactId = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells["Contact"].Value.ToString();
                }
                if (!string.IsNullOrEmpty(contactId))
                {
                    Clipboard.SetText(contactId);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in option3ContactsToolStripMenuItem_Click (removecontact) Error:{0}", ex));
            }
        }

        /// <summary>
        /// Copies the selected row's Name cell, with the same empty-text guard as Copy Contact.
        /// </summary>
        private void option6ContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string cellValue = "";
                if (dataGridViewContacts.SelectedRows != null)
                {
                    cellValue = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells["Name"].Value.ToString();
                }
                if (!string.IsNullOrEmpty(cellValue))
                {
                    Clipboard.SetText(cellValue);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in option3ContactsToolStripMenuItem_Click (removecontact) Error:{0}", ex));
            }
        }

        /// <summary>
        /// Runs the add path in order: DSS data first, then the buddy cache reloaded from it, then
        /// the buttons regenerated from the cache. This handler passes no contact of its own, only
        /// the "VOIP" argument.
        /// </summary>
        private void option1ContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                AddToDssData("VOIP");
                loadDssDataTocacheBuddy();
                GenerateButtons();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in option1ContactsToolStripMenuItem_Click Error:{0}", ex));
            }
        }

        /// <summary>
        /// Only unsubscribes the selected contact. Unlike the add path, it does not reload the
        /// cache or regenerate the buttons here.
        /// </summary>
        private void option2ContactsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string contactId = "";
                if (dataGridViewContacts.SelectedRows != null)
                {
                    contactId = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells["Contact"].Value.ToString();
                }
                if (!string.IsNullOrEmpty(contactId))
                {
                    unsubcribeDSS(contactId);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in option1ContactsToolStripMenuItem_Click Error:{0}", ex));
            }

        }

        /// <summary>
        /// Reacts to right-clicks on data cells only, because header cells report a row or column
        /// index of -1. The mouse position arrives relative to the clicked cell, so the cell's
        /// display rectangle is added to it. For example, a click at (10, 5) in a cell whose
        /// rectangle starts at (120, 44) gives (130, 49) in grid coordinates.
        /// </summary>
        private void dataGridViewContacts_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
                {
                    Rectangle cellRect = dataGridViewContacts.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                    Point mouseLocation = new Point(cellRect.Left + e.X, cellRect.Top + e.Y);
                    showcontactrightclickstrip(mouseLocation);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in dataGridViewContacts_CellMouseClick Error:{0}", ex));
            }

        }

        /// <summary>
        /// Shows the add panel built by addcontactPanel and raises it above its siblings in panel2.
        /// </summary>
        private void btnPDCAdd_click(object sender, EventArgs e)
        {

            try
            {
                log.Info("btnPDCAdd_click called");

                this.addContactPnl.Visible = true;
                this.addContactPnl.BringToFront();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in btnPDCAdd_click Error:{0}", ex));
            }
        }

        /// <summary>
        /// Lays out the hidden add panel with Name, Number and Department rows at y = 35, 65 and 95
        /// and the buttons at y = 135. The panel is 40 pixels taller than the update panel to fit
        /// the extra row. On a 1920x1080 screen it is placed at (810, 450) within panel2. The text
        /// boxes are emptied only here, so values typed before a Submit or Cancel are still there
        /// when the panel is shown again.
        /// </summary>
        private void addcontactPanel()
        {
            try
            {

                addContactPnl.Size = new Size(300, 180); // (Width, Height)
                int centerX = (Screen.PrimaryScreen.Bounds.Width - addContactPnl.Width) / 2;
                int centerY = (Screen.PrimaryScreen.Bounds.Height - addContactPnl.Height) / 2;
                addContactPnl.Location = new Point(centerX, centerY);
                addContactPnl.BackColor = Color.DarkGray;
                addContactPnl.BorderStyle = BorderStyle.Fixed3D;


                lblAddContct.Text = "Add Contact";
                lblAddContct.ForeColor = Color.Black;
                lblAddContct.Font = new Font("Nirmala UI", 12, FontStyle.Bold);
                lblAddContct.Location = new Point(60, 5);
                lblAddContct.Width = 180;
                lblAddContct.Height = 25;
                lblAddContct.TextAlign = ContentAlignment.MiddleCenter;

                lblName.Text = "Name:";
                lblName.ForeColor = Color.Black;
                lblName.Font = new Font("Nirmala UI", 9, FontStyle.Regular);
                lblName.Location = new Point(54, 35);
                lblName.Width = 80;
                lblName.Height = 20;

                contactName.Location = new Point(140, 35);
                contactName.Width = 140;
                contactName.Height = 25;
                contactName.Text = "";

                lblNumber.Text = "Number:";
                lblNumber.ForeColor = Color.Black;
                lblNumber.Font = new Font("Nirmala UI", 9, FontStyle.Regular);
                lblNumber.Location = new Point(54, 65);
                lblNumber.Width = 80;
                lblNumber.Height = 20;

                contactNumber.Location = new Point(140, 65);
                contactNumber.Width = 140;
                contactNumber.Height = 25;
                contactNumber.Text = "";

                lblContactDepartment.Text = "Department:";
                lblContactDepartment.ForeColor = Color.Black;
                lblContactDepartment.Font = new Font("Nirmala UI", 9, FontStyle.Regular);
                lblContactDepartment.Location = new Point(54, 95);
                lblContactDepartment.Width = 80;
                lblContactDepartment.Height = 20;

                contactDepartment.Location = new Point(140, 95);
                contactDepartment.Width = 140;
                contactDepartment.Height = 25;
                contactDepartment.Text = "";


                btnContactSubmit.Text = "Submit";
                btnContactSubmit.Location = new Point(54, 135);
                btnContactSubmit.ForeColor = Color.Black;
                btnContactSubmit.Font = new Font("Nirmala UI", 9, FontStyle.Bold);
                btnContactSubmit.Width = 80;
                btnContactSubmit.Height = 30;
                btnContactSubmit.FlatStyle = FlatStyle.Flat;
                btnContactSubmit.FlatAppearance.BorderSize = 1;
                btnContactSubmit.FlatAppearance.BorderColor = Color.Black;
                // As in the update panel, the lambda discards the event arguments and calls the
                // parameterless submit method.
                btnContactSubmit.Click += (s, ev) => btnContactSubmit_click();

                btnContactCancel.Text = "Cancel";
                btnContactCancel.Location = new Point(154, 135);
                btnContactCancel.ForeColor = Color.Black;
                btnContactCancel.Font = new Font("Nirmala UI", 9, FontStyle.Bold);
                btnContactCancel.Width = 80;
                btnContactCancel.Height = 30;
                btnContactCancel.FlatStyle = FlatStyle.Flat;
                btnContactCancel.FlatAppearance.BorderSize = 1;
                btnContactCancel.FlatAppearance.BorderColor = Color.Black;
                // Removing before adding keeps a single subscription of the cancel handler across
                // repeated layout calls.
                btnContactCancel.Click -= btnContactCancel_click;
                btnContactCancel.Click += btnContactCancel_click;

                addContactPnl.Controls.Add(lblAddContct);
                addContactPnl.Controls.Add(lblName);
                addContactPnl.Controls.Add(contactName);
                addContactPnl.Controls.Add(lblNumber);
                addContactPnl.Controls.Add(contactNumber);
                addContactPnl.Controls.Add(lblContactDepartment);
                addContactPnl.Controls.Add(contactDepartment);
                addContactPnl.Controls.Add(btnContactSubmit);
                addContactPnl.Controls.Add(btnContactCancel);
                this.panel2.Controls.Add(addContactPnl);

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in addcontactPanel Error:{0}", ex));
            }
        }

        /// <summary>
        /// The add is refused only when both name and number are empty. For example, an empty name
        /// with number "1001" is still stored. The last argument "PDC" is the same literal that the
        /// context menu checks in column 3 to offer Remove and Update. The grid is not rebound
        /// here, which is why the message asks the user to open the contacts again.
        /// </summary>
        private void btnContactSubmit_click()
        {
            try
            {
                log.Info("on adding PDC contact btnSubmit_click");
                string contactname = this.contactName.Text;
                string contactnumber = this.contactNumber.Text;
                string contactdepartment = this.contactDepartment.Text;
                if (string.IsNullOrEmpty(contactname) && string.IsNullOrEmpty(contactnumber))
                {
                    MessageBox.Show("Please enter Name/Contact to Add PDC", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    addPdcContactsData(contactname, contactnumber, contactdepartment, "PDC");
                    this.addContactPnl.Visible = false;
                    MessageBox.Show("contact " + contactnumber + " has been created successfully. please click the contacts again in order to reflect the changes", "PDC Added...", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in PDC Adding btnContactSubmit_click Error:{0}", ex));
            }
        }


        /// <summary>
        /// Hides the add panel without clearing its boxes.
        /// </summary>
        private void btnContactCancel_click(object sender, EventArgs e)
        {

            try
            {
                addContactPnl.Visible = false;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in btnContactCancel_click Error:{0}", ex));
            }
        }

        private void btnRefresh_click(object sender, EventArgs e)
        {
            btnRefreshClick();
        }


        /// <summary>
        /// Reloads the logged-in user's contacts through EnqueueGUIUpdate, then rebinds the grid
        /// and fills the DSS column. The order matters: showContactsData clears and regenerates the
        /// columns, so filling the DSS column before the rebind would be lost. Exceptions from the
        /// fetch or the rebind are logged inside the queued lambda.
        /// </summary>
        private void btnRefreshClick()
        {
            EnqueueGUIUpdate(async () =>
            {
                try
                {

                    log.Info("btnRefresh_click Reloading local Contact called");
                    contactlist = await DatabaseHelper.Instance.FetchContacts(Login.loginUserName);
                    showContactsData();
                    fillContactDssColumn();
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in btnRefreshClick Error:{0}", ex));
                }
            });
        }

        /// <summary>
        /// Filters the in-memory contactlist with a lowercase substring match on Name, Contact,
        /// Department and DirectoryType. Null fields are skipped, and an empty filter matches every
        /// contact because every string contains "". For example, "sales" matches a Department of
        /// "Sales Team". Only the grid gets the filtered copy, so clearing the box shows the full
        /// list again. The count label shows the filtered total.
        /// </summary>
        private void txtContactSearch_TextChanged(object sender, EventArgs e)
        {
            try
            {
                string filter = txtContactSearch.Text.ToLower();
                var filteredData = contactlist.Where(c =>
                    (c.Name != null && c.Name.ToLower().Contains(filter)) ||
                    (c.Contact != null && c.Contact.ToLower().Contains(filter)) ||
                    (c.Department != null && c.Department.ToLower().Contains(filter)) ||
                    (c.DirectoryType != null && c.DirectoryType.ToLower().Contains(filter))
                ).ToList();

                // The columns are cleared before the new list is bound, so the grid regenerates
                // them from the filtered list. The DSS column is then filled and the grid
                // restyled.
                dataGridViewContacts.Columns.Clear();
                totalContactCount = filteredData.Count;
                contactcount.Text = string.Format("Count: {0}", totalContactCount);
                dataGridViewContacts.DataSource = filteredData;
                // Clearing the current cell leaves the rebound grid without a focused cell.
                if (dataGridViewContacts.CurrentCell != null)
                {
                    dataGridViewContacts.CurrentCell = null;
                }
                fillContactDssColumn();
                reCustomizeContactGrid();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in txtContactSearch_TextChanged Error:{0}", ex));
            }
        }

        /// <summary>
        /// Dials the contact in the double-clicked row unless break/pause mode is active. The
        /// number comes from the clicked row (e.RowIndex), but the display name comes from the
        /// first selected row. For number "1001" and name "Front Desk", the call label is
        /// "1001(Front Desk)". The search box is used to hold the number and is then emptied, so
        /// any TextChanged handler attached to it filters the grid down to that number and then
        /// back to the full list. Failures are shown to the user in a message box instead of being
        /// logged.
        /// </summary>
        private void dataGridViewContacts_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (isBreakPausePressed)
            {
                log.Info("Could not continue process due to in breaking mod dataGridViewContacts_CellDoubleClick");
                return;
            }
            try
            {
                string cellValue = "";
                if (dataGridViewContacts.SelectedRows != null)
                {
                    cellValue = dataGridViewContacts.Rows[dataGridViewContacts.SelectedRows[0].Index].Cells["Name"].Value.ToString();
                }
                if (e.RowIndex >= 0 && dataGridViewContacts.SelectedRows.Count > 0)
                {
                    txtContactSearch.Text = dataGridViewContacts.Rows[e.RowIndex].Cells["Contact"].Value.ToString();
                    string phoneNumber = txtContactSearch.Text;
                    string contactNameOut = phoneNumber + "(" + cellValue + ")";
                    log.Info("Dialing via dataGridViewContacts_CellDoubleClick for Number:" + phoneNumber);
                    TelephonyApplication.MakeCall(phoneNumber, false, null, null, "", contactNameOut);
                    txtContactSearch.Text = "";
                    dataGridViewContacts.ClearSelection();
                    // Both the contacts and the call-history selections are cleared after dialing,
                    // so neither grid keeps a highlighted row.
                    dataGridViewCdrs.ClearSelection();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Loads contacts only while contactlist is still null, so every later call does nothing
        /// and reloading goes through btnRefreshClick. Because the method is async void, exceptions
        /// after the await are handled only by this try block. The sidebar button is marked active
        /// and the contacts panel shown only after a successful load.
        /// </summary>
        private async void Loadingcontactlist()
        {
            try
            {
                if (contactlist == null)
                {
                    contactlist = await _contacts.LoadContactGridData();
                    totalContactCount = contactlist.Count();
                    showContactsData();
                    fillContactDssColumn();
                    // Set SideBarButton color as Active.
                    buttonShowContacts.BackColor = Color.Green;
                    buttonShowContacts.ForeColor = Color.White;
                    tabContactgridPanel.Show();
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error initial Loadingcontactlist Error:{0}", ex));
            }
        }

        /// <summary>
        /// Refetches the logged-in user's call history and rebuilds the grid row by row. Each
        /// record adds name, number, time stamp and duration, and column 4 gets an icon chosen by
        /// direction and answer. There are four cases: answered IN, unanswered IN, answered OUT and
        /// unanswered OUT. A direction other than "IN" or "OUT" leaves the icon cell unset.
        /// </summary>
        public async void showCdrsData()
        {
            try
            {
                if (cdrslist != null)
                {
                    // The previous list object is emptied before the field is replaced with the
                    // newly fetched list.
                    cdrslist.Clear();
                }
                cdrslist = await DatabaseHelper.Instance.FetchCdr(Login.loginUserName);
                totalCdrsCount = cdrslist.Count();
                cdrsCallCount.Text = string.Format("Count: {0}", totalCdrsCount);
                log.Info(string.Format("Cdr Record Found count:{0} for user:{1}", totalCdrsCount, Login.loginUserName));
                dataGridViewCdrs.Rows.Clear();
                // The four resource images are loaded once before the loop and shared by every
                // row.
                System.Drawing.Image incomingRespond = TaldeLia.Properties.Resources.incoming_call__1_;
                System.Drawing.Image outgoingRespond = TaldeLia.Properties.Resources.outgoing_call__1_;
                System.Drawing.Image incomingUnRespond = TaldeLia.Properties.Resources.missed_call__1_;
                System.Drawing.Image outgoingUnRespond = TaldeLia.Properties.Resources.missed_call;
                foreach (var cdr in cdrslist)
                {
                    int rowIndex = dataGridViewCdrs.Rows.Add(
                        cdr.remotePartyName,
                        cdr.remotePartyNumber,
                        cdr.callStamp,
                        cdr.duration);
                    if (cdr.callDirection == "IN")
                    {
                        if (cdr.isAnswer)
                        {
                            dataGridViewCdrs.Rows[rowIndex].Cells[4].Value = incomingRespond;
                        }
                        else
                        {
                            dataGridViewCdrs.Rows[rowIndex].Cells[4].Value = incomingUnRespond;
                        }
                    }
                    else if (cdr.callDirection == "OUT")
                    {
                        if (cdr.isAnswer)
                        {
                            dataGridViewCdrs.Rows[rowIndex].Cells[4].Value = outgoingRespond;
                        }
                        else
                        {
                            dataGridViewCdrs.Rows[rowIndex].Cells[4].Value = outgoingUnRespond;
                        }
                    }
                }
                // Clearing the current cell leaves the rebuilt grid without a focused cell.
                if (dataGridViewCdrs.CurrentCell != null)
                {
                    dataGridViewCdrs.CurrentCell = null;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in loadin showCdrsData Error:{0}", ex));
            }
        }

        /// <summary>
        /// Rebuilds the parked-calls grid from a fresh fetch. The grid is filled with Rows.Add, so
        /// DataSource is cleared first, because a DataGridView does not accept manually added rows
        /// while it is data-bound. Each row holds the caller name, number, parked epoch, duration
        /// and call id, in that column order. The count label is updated even when no calls are
        /// parked.
        /// </summary>
        public async void showParkedCallsData()
        {
            try
            {
                // The grid is emptied before the fetch, so with zero parked calls it is left empty
                // and the label shows "Count: 0".
                dataGridViewParkedCalls.Rows.Clear();
                if (parkedCallsList != null)
                {
                    parkedCallsList.Clear();

                }
                parkedCallsList = await DatabaseHelper.Instance.FetchParkedCalls();
                totalparkedCallsCount = parkedCallsList.Count();

                if (parkedCallsList.Count() > 0)
                {
                    dataGridViewParkedCalls.DataSource = null;
                    foreach (var park in parkedCallsList)
                    {
                        dataGridViewParkedCalls.Rows.Add(
                           park.rpidname,
                           park.rpidnumber,
                           park.parkedEpoch,
                           park.duration,
                           park.callId);
                    }
                }
                parkedCallCount.Text = string.Format("Count: {0}", totalparkedCallsCount);
                dataGridViewParkedCalls.ClearSelection();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in loadin showParkedCallsData Error:{0}", ex));
            }
        }




        /// <summary>
        /// Binds contactlist directly to the contacts grid and updates the count. If contactlist is
        /// null, nothing changes, including the count label. Setting DataSource to null first makes
        /// the next assignment a real change even when contactlist is the same list object, so the
        /// columns cleared just before are generated again. reCustomizeContactGrid runs only after
        /// binding, because it needs the generated columns. The DSS column is filled by the callers
        /// after this returns.
        /// </summary>
        public void showContactsData()
        {
            try
            {
                if (contactlist != null)
                {
                    totalContactCount = contactlist.Count();
                    contactcount.Text = string.Format("Count: {0}", totalContactCount);
                    dataGridViewContacts.Columns.Clear();
                    dataGridViewContacts.DataSource = null;
                    dataGridViewContacts.DataSource = contactlist;
                    if (dataGridViewContacts.CurrentCell != null)
                    {
                        dataGridViewContacts.CurrentCell = null;
                    }
                    reCustomizeContactGrid();
                    // Binding can select the first row, so the selection is cleared to leave no
                    // row selected for the context menu or for dialing.
                    dataGridViewContacts.ClearSelection();
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Exception in showContactsData Error:{0}", ex));
            }
        }

    }
}
