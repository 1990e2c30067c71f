/*
 * Drives the operator dashboard's panels through its private fields and handlers, and checks each
 * one against the PBX, the clipboard and the SQLite store: call grids, the urgent queue grid,
 * contacts, CSV import and export, DSS keys, call history and the scratch pad. The internal static
 * helpers are shared with other test classes. A typical path writes rows through DatabaseHelper,
 * rebinds the contacts grid with Reload, selects a row with SelectContact, runs a menu handler,
 * then reads the result back with Stored, Key or the grid. Control access is wrapped in App.Ui,
 * and checks on state that changes later go through App.Wait. Each test removes in finally what it
 * made, because every class in the "App" collection works on the same dashboard and database.
 */
using pjsua2xamarin;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace TaldeLia.Tests
{
    /// <summary>The operator console's panels (jobs 24-35).</summary>
    [Collection("App")]
    public class OperatorPanelTests
    {
        /// <summary>
        /// Reads a private grid field by name; the control it returns is still read and changed
        /// only inside App.Ui by its callers.
        /// </summary>
        internal static DataGridView Grid(string name) => App.Field<DataGridView>(App.Dash, name);

        /// <summary>The visible row of a grid whose cell holds the value, or null.</summary>
        internal static DataGridViewRow Row(string grid, string column, string value) => App.Ui(() =>
            Grid(grid).Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Visible && Equals(r.Cells[column].Value?.ToString(), value)));

        /// <summary>Right-clicks a row the way the grid's mouse-down handler selects it, then runs a copy handler.</summary>
        static string Copy(string grid, DataGridViewRow row, string mouseDown, string handler)
        {
            // The event puts a right-button press on column 0 of the given row, so the grid's
            // mouse-down handler selects that row as a real right-click would; the copy handler
            // that follows reads that selection.
            var down = new DataGridViewCellMouseEventArgs(0, row.Index, 1, 1, new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0));
            App.Call(App.Dash, mouseDown, Grid(grid), down);
            App.Call(App.Dash, handler, null, EventArgs.Empty);
            // The clipboard is read inside App.Ui, as it is for every clipboard check in this
            // class.
            return App.Ui(() => Clipboard.GetText());
        }

        /// <summary>Runs a handler that re-reads the contacts, and waits until the grid is bound to the new list.</summary>
        internal static void Reload(string handler)
        {
            // Keeps the old DataSource reference; the wait compares by reference, so a handler
            // that rebinds the same list object fails with "the contacts were not re-read".
            object before = App.Ui(() => Grid("dataGridViewContacts").DataSource);
            App.Call(App.Dash, handler, null, EventArgs.Empty);
            Assert.True(App.Wait(() => App.Ui(() => Grid("dataGridViewContacts").DataSource) != before), "the contacts were not re-read");
        }

        /// <summary>Shows the contacts tab and selects the contact's row, as a click on it does.</summary>
        internal static void SelectContact(string number)
        {
            // Going through ButtonShowContacts_Click both shows the contacts tab and makes sure
            // the grid holds the rows now in the store before the row is looked up.
            Reload("ButtonShowContacts_Click");
            App.Ui(() =>
            {
                // Clearing first leaves this contact as the only selected row, so handlers that
                // read the selection act on it alone.
                Grid("dataGridViewContacts").ClearSelection();
                // Row matches only visible rows and returns null otherwise, so the contact must be
                // stored and not hidden by the search box, or this line throws
                // NullReferenceException.
                Row("dataGridViewContacts", "Contact", number).Selected = true;
            });
        }

        /// <summary>
        /// Result blocks until the fetch is done; a failed fetch surfaces as an AggregateException.
        /// </summary>
        internal static List<BuddyDssInfo> DssRows() => DatabaseHelper.Instance.FetchActiveDSS().Result;

        /// <summary>
        /// Reads the stored call records of the given login user, blocking like DssRows.
        /// </summary>
        internal static List<Model.CdrInfo> Cdrs(string user) => DatabaseHelper.Instance.FetchCdr(user).Result;

        /// <summary>
        /// Blocks on the task; its exception, if any, comes back wrapped in an AggregateException.
        /// </summary>
        internal static void Await(Task task) => task.Wait();

        /// <summary>
        /// Looks only at the contacts of the current Login.loginUserName, so changing that static
        /// changes which rows are seen; gives null when the number is not stored and the first
        /// match when more than one is.
        /// </summary>
        internal static ContactInfo Stored(string number) =>
            DatabaseHelper.Instance.FetchContacts(Login.loginUserName).Result.FirstOrDefault(c => c.Contact == number);

        /// <summary>A PDC contact stored the way the add panel stores it, and shown.</summary>
        internal static void AddPdc(string name, string number, string department)
        {
            // Stores the row directly, without going through the add panel, then refreshes so the
            // grid shows it.
            DatabaseHelper.Instance.InsertPDCContact(name, number, department, "PDC").Wait();
            Reload("btnRefresh_click");
        }

        internal static void RemoveRows(string number)
        {
            // Used by the tests' finally blocks, so a contact a test made is taken out of both the
            // store and the grid.
            DatabaseHelper.Instance.RemoveContact(number).Wait();
            Reload("btnRefresh_click");
        }

        /// <summary>Runs SQL on the program's database (to count rows, or to remove rows a test made).</summary>
        internal static object Sql(string sql, string value)
        {
            // A fresh connection to phonev2.db under the app data root is opened and disposed on
            // each call, apart from any connection the program holds.
            using (var c = new SQLiteConnection("Data Source=" + Path.Combine(AppPaths.GetAppDataRoot(), "phonev2.db")))
            {
                c.Open();
                using (var cmd = new SQLiteCommand(sql, c))
                {
                    // Only one parameter, @v, is bound, so each statement may use @v but no other
                    // parameter.
                    cmd.Parameters.AddWithValue("@v", value);
                    // ExecuteScalar gives the first column of the first row; SQLite returns
                    // COUNT(*) as a long, which is why callers compare with 2L or 100L, and a
                    // DELETE gives no row, so the result is null.
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>Answers the next file dialog with this path (Mono's dialog: its file box and its Open/Save button).</summary>
        internal static void AnswerFileDialog(string path)
        {
            // The dialog is modal and blocks the handler that opens it, so this background thread
            // must be started before that handler runs; it polls until a dialog shows up.
            new Thread(() => App.Wait(() =>
            {
                // The dialog is found by its form type name and must be visible, so a hidden one
                // left over is not filled.
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "DialogForm" && x.Visible);
                if (f == null) return false;
                // The dialog's controls are changed on its own thread through Invoke.
                f.Invoke((Action)(() =>
                {
                    // The form's owner field holds the dialog object, whose private file box and
                    // Open/Save button are then used.
                    object dialog = App.Field<object>(f, "owner");
                    App.Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
                    App.Field<Button>(dialog, "openSaveButton").PerformClick();
                }));
                // Returning true ends the wait, so each call answers exactly one dialog.
                return true;
            })) { IsBackground = true }.Start();
        }

        /// <summary>
        /// True while the PBX has a call of this number whose peerNumber is 1001 and whose state is
        /// anything but "ended", so a ringing call counts as well as a talking one.
        /// </summary>
        static bool PbxTalksTo(string number) => App.PbxCalls().Any(c => (string)c["number"] == number && (string)c["peerNumber"] == "1001" && (string)c["state"] != "ended");

        /// <summary>
        /// Reads the dashboard's cachedBuddy list on the UI thread.
        /// </summary>
        static bool Cached(string number) => App.Ui(() => App.Dash.cachedBuddy.Any(b => b.Contact == number));

        /// <summary>Remove DSS's own step, once the key's row is back in the reloaded cache.</summary>
        static void RemoveKey(string number)
        {
            // The wait's result is ignored, so the removal is still tried when the row never
            // reaches the cache.
            App.Wait(() => Cached(number));
            App.Call(App.Dash, "unsubcribeDSS", number);
            App.Wait(() => Key(number) == null);
        }

        /// <summary>
        /// Gives the dashboard's existing key for the number, or null when it has none.
        /// </summary>
        static DSS Key(string number) => (DSS)App.Call(App.Dash, "GetExistingDSS", number);

        /// <summary>Opens the DSS tab, as often as it takes for the keys to be built from the Dss rows.</summary>
        static DSS OpenDssKey(string number)
        {
            // The DSS tab is clicked again on every poll, since the keys may be built from the Dss
            // rows only after a later click.
            Assert.True(App.Wait(() =>
            {
                App.Call(App.Dash, "buttonShowDss_Click", null, EventArgs.Empty);
                return Key(number) != null;
            }), "no DSS key " + number);
            return Key(number);
        }

        // Job 24: a ringing call fills a row of the incoming grid, a call placed fills the active grid; Copy Name and
        // Copy Number put the row's values on the clipboard.
        [Fact]
        public void CallGridsShowCallsAndCopyNameAndNumber()
        {
            // Calls left by earlier tests are hung up first so they don't fill the grids.
            App.HangupAll();
            string caller = App.PbxCall("5551234", "Alice Caller");
            try
            {
                // The PBX call reaches the grid later, so the row is waited for before it is read.
                Assert.True(App.Wait(() => Row("incomingCallGrid", "Number", "5551234") != null), "no incoming row");
                var ringing = Row("incomingCallGrid", "Number", "5551234");
                Assert.Equal("Alice Caller", App.Ui(() => ringing.Cells["Name"].Value));
                // Each Copy sends its own mouse-down, so the row is selected again before each
                // copy handler runs.
                Assert.Equal("Alice Caller", Copy("incomingCallGrid", ringing, "incomingCallGrid_CellMouseDown", "incomingCallMenuCopyName_Click"));
                Assert.Equal("5551234", Copy("incomingCallGrid", ringing, "incomingCallGrid_CellMouseDown", "incomingCallMenuCopyNumber_Click"));

                App.Ui(() => TelephonyApplication.MakeCall("5550199", false, null, null, "", "5550199"));
                // The active row counts only once its Status cell reads "Talking"; up to 15000 is
                // given for the call to be answered.
                Assert.True(App.Wait(() => Equals(App.Ui(() => Row("activeCallGrid", "Number", "5550199")?.Cells["Status"].Value), "Talking"), 15000), "no talking row");
                var active = Row("activeCallGrid", "Number", "5550199");
                Assert.Equal("5550199", Copy("activeCallGrid", active, "activeCallGrid_CellMouseDown", "activeCallMenuCopyNumber_Click"));
            }
            finally
            {
                App.HangupAll();
                // The caller may already be gone after HangupAll, so a failing hang-up is ignored.
                try { App.PbxHangup(caller); } catch (Exception) { }
            }
            // After cleanup the rows must leave both grids.
            Assert.True(App.Wait(() => Row("incomingCallGrid", "Number", "5551234") == null && Row("activeCallGrid", "Number", "5550199") == null));
        }

        // Job 25: a caller waiting in the AV queue reaches the urgent grid through tiers/getCount, with its name,
        // number, rank and type, and the AV counter counts it.
        [Fact]
        public void UrgentGridShowsTheWaitingAvCaller()
        {
            // The call goes to 1005 in queue q_1_AV with rank 7, which the grid should show as
            // rank "7" and type "AV".
            string caller = App.PbxCall("5557001", "Vip Caller", to: "1005", queue: "q_1_AV", rank: "7");
            try
            {
                Assert.True(App.Wait(() => Row("urgentCallGrid", "Number", "5557001") != null), "no urgent row");
                // Cells are read by position: the name is cell 0, the rank cell 3, the type cell
                // 4.
                var row = App.Ui(() => Row("urgentCallGrid", "Number", "5557001").Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray());
                Assert.Equal(new[] { "Vip Caller", "7", "AV" }, new[] { row[0], row[3], row[4] });
                // Cell 2 must be two pairs of digits, such as "00:05".
                Assert.Matches(@"^\d\d:\d\d$", row[2]);
                // The counter must equal the PBX calls in q_1_AV that have no extension, are
                // unanswered and not ended, compared as text: one waiting caller gives "1".
                Assert.True(App.Wait(() => App.Ui(() => App.Field<Label>(App.Dash, "avcntlabl").Text) == App.PbxCalls().Count(c =>
                    (string)c["queue"] == "q_1_AV" && (string)c["extension"] == null && !(bool)c["answered"] && (string)c["state"] != "ended").ToString()), "the AV counter is off");
            }
            finally { App.PbxHangup(caller); }
            Assert.True(App.Wait(() => Row("urgentCallGrid", "Number", "5557001") == null), "the urgent row stayed");
        }

        // Job 26: the first load lists the server directory as GDC rows; search narrows the grid; refresh re-reads the
        // store; a double-click calls the contact.
        [Fact]
        public void ContactsListTheDirectoryAndSearchRefreshAndCall()
        {
            App.HangupAll();
            // The directory is read from the server with the login token, and every entry must
            // show as a GDC row with its name and department.
            var directory = App.Post("/services/api/v2/directory/listAll", null, Login.token)["data"];
            foreach (var d in directory)
            {
                var row = Row("dataGridViewContacts", "Contact", (string)d["Contact"]);
                Assert.NotNull(row);
                Assert.Equal(new[] { (string)d["Name"], (string)d["Department"], "GDC" },
                    App.Ui(() => new[] { row.Cells["Name"].Value, row.Cells["Department"].Value, row.Cells["DirectoryType"].Value }.Select(v => v?.ToString())));
            }

            TextBox search = App.Field<TextBox>(App.Dash, "txtContactSearch");
            App.Ui(() => search.Text = "emergency");
            // The filter "emergency" must leave exactly 5550101 and 5550102; the numbers are
            // sorted so the grid's row order doesn't matter.
            Assert.Equal(new[] { "5550101", "5550102" }, App.Ui(() => Grid("dataGridViewContacts").Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Contact"].Value.ToString()).OrderBy(n => n).ToArray()));
            // Clearing the search shows all rows again; Row sees only visible rows, so later
            // lookups need this.
            App.Ui(() => search.Text = "");

            // The row is stored directly, so only a real re-read of the store by refresh can make
            // it show up.
            Await(DatabaseHelper.Instance.InsertPDCContact("Refresh Check", "5556301", "", "PDC"));
            try
            {
                Reload("btnRefresh_click");
                Assert.NotNull(Row("dataGridViewContacts", "Contact", "5556301"));
            }
            finally { RemoveRows("5556301"); }

            SelectContact("5550101");
            try
            {
                // The row SelectContact selected gives the index the double-click handler is
                // called with.
                int index = App.Ui(() => Grid("dataGridViewContacts").SelectedRows[0].Index);
                App.Call(App.Dash, "dataGridViewContacts_CellDoubleClick", Grid("dataGridViewContacts"), new DataGridViewCellEventArgs(0, index));
                Assert.True(App.Wait(() => PbxTalksTo("5550101")), "the contact was not called");
            }
            finally { App.HangupAll(); }
        }

        // Job 27: the add panel stores a PDC contact for the operator and the list shows it.
        [Fact]
        public void AddPanelStoresAPdcContact()
        {
            // Opens the add panel, whose fields are filled and submitted on the UI thread below.
            App.Call(App.Dash, "btnPDCAdd_click", null, EventArgs.Empty);
            try
            {
                App.Ui(() =>
                {
                    App.Field<TextBox>(App.Dash, "contactName").Text = "Pat Personal";
                    App.Field<TextBox>(App.Dash, "contactNumber").Text = "5556001";
                    App.Field<TextBox>(App.Dash, "contactDepartment").Text = "Friends";
                    App.Field<Button>(App.Dash, "btnContactSubmit").PerformClick();
                });
                Assert.True(App.SawBox("created successfully"));
                Assert.True(App.Wait(() => Row("dataGridViewContacts", "Contact", "5556001") != null), "the list does not show it");
                // Checks the store as well as the grid, and that the contact was stored as PDC.
                var c = Stored("5556001");
                Assert.Equal(new[] { "Pat Personal", "Friends", "PDC" }, new[] { c.Name, c.Department, c.DirectoryType });
            }
            finally { RemoveRows("5556001"); }
        }

        // Job 28: Update Contact on a PDC row stores the new name and department; with the name left empty it is
        // refused and the stored name stays; a PDC contact that is a DSS key keeps its key, which shows the new name.
        [Fact]
        public void UpdatePanelChangesAPdcContact()
        {
            AddPdc("Old Name", "5556002", "Old Dept");
            try
            {
                SelectContact("5556002");
                App.Call(App.Dash, "option4ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
                App.Ui(() =>
                {
                    App.Field<TextBox>(App.Dash, "UpdatecontactName").Text = "New Name";
                    App.Field<TextBox>(App.Dash, "UpdatecontactDepartment").Text = "New Dept";
                    App.Field<Button>(App.Dash, "btnupdateContactSubmit").PerformClick();
                });
                Assert.True(App.SawBox("updated successfully"));
                // The update lands in the store later, so the new name is waited for.
                Assert.True(App.Wait(() => Stored("5556002")?.Name == "New Name"), "not updated");
                Assert.Equal("New Dept", Stored("5556002").Department);

                SelectContact("5556002");
                App.Call(App.Dash, "option4ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
                App.Ui(() =>
                {
                    // An empty name must be refused with a message box and must leave "New Name"
                    // stored.
                    App.Field<TextBox>(App.Dash, "UpdatecontactName").Text = "";
                    App.Field<TextBox>(App.Dash, "UpdatecontactDepartment").Text = "Only Dept";
                    App.Field<Button>(App.Dash, "btnupdateContactSubmit").PerformClick();
                });
                Assert.True(App.SawBox("Please enter Name/Contact"));
                Assert.Equal("New Name", Stored("5556002").Name);

                SelectContact("5556002");
                // Adds a DSS key for this contact, so the renames below also have to reach the
                // key.
                App.Call(App.Dash, "option1ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.True(App.Wait(() => Key("5556002") != null), "no DSS key");
                // Five renames in a row check that the key follows every update and not just the
                // first.
                foreach (string name in new[] { "Key One", "Key Two", "Key Three", "Key Four", "Key Five" })
                {
                    SelectContact("5556002");
                    App.Call(App.Dash, "option4ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
                    App.Ui(() =>
                    {
                        App.Field<TextBox>(App.Dash, "UpdatecontactName").Text = name;
                        App.Field<Button>(App.Dash, "btnupdateContactSubmit").PerformClick();
                    });
                    Assert.True(App.SawBox("updated successfully"));
                    Assert.True(App.Wait(() =>
                    {
                        DSS key = Key("5556002");
                        // Both the key's DSSName and the name in its BuddyDssInfo tag must show
                        // the new name.
                        return key?.DSSName == name && ((BuddyDssInfo)key.Tag).Name == name;
                    }), "the key does not show " + name);
                    Assert.Contains(DssRows(), d => d.Contact == "5556002" && d.Name == name);
                    // The contact's DSS flag must stay "1" through each rename.
                    Assert.Equal("1", Stored("5556002").DSS);
                }
            }
            finally
            {
                // The key is taken away before the contact row.
                RemoveKey("5556002");
                RemoveRows("5556002");
            }
        }

        // Job 29: Remove Contact on a PDC row deletes it from the store and the list.
        [Fact]
        public void RemoveContactDeletesAPdcContact()
        {
            AddPdc("Gone Soon", "5556003", "");
            try
            {
                SelectContact("5556003");
                // Runs Remove Contact on the selected PDC row.
                App.Call(App.Dash, "option3ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.True(App.SawBox("removed successfully"));
                Assert.True(App.Wait(() => Stored("5556003") == null && Row("dataGridViewContacts", "Contact", "5556003") == null), "still there");
            }
            finally { RemoveRows("5556003"); }
        }

        // Job 30: Import CSV stores the file's rows as PDC contacts; Export CSV writes the PDC contacts.
        [Fact]
        public void CsvImportStoresPdcContactsAndExportWritesThem()
        {
            string import = Path.GetTempFileName() + ".csv", export = Path.GetTempFileName() + ".csv";
            File.WriteAllText(import, "Name,Contact,Department\nCsv One,5556401,Imports\nCsv Two,5556402,Imports\n");
            try
            {
                // The dialog answer must be set up before the handler, which blocks on the dialog.
                AnswerFileDialog(import);
                App.Call(App.Dash, "importCSVContactsToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.True(App.SawBox("imported successfully"));
                Assert.Equal(new[] { "Csv One", "Csv Two" }, new[] { Stored("5556401")?.Name, Stored("5556402")?.Name });
                Assert.Equal("PDC", Stored("5556401").DirectoryType);

                AnswerFileDialog(export);
                App.Call(App.Dash, "exportCSVContactsToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.True(App.SawBox("exported successfully"));
                var lines = File.ReadAllLines(export);
                // The export header has four columns, unlike the three the import takes.
                Assert.Equal("Name,ContactNumber,Department,DirectoryType", lines[0]);
                Assert.Contains("Csv Two,5556402,Imports,PDC", lines);
            }
            finally
            {
                RemoveRows("5556401");
                RemoveRows("5556402");
                File.Delete(import);
                File.Delete(export);
            }
        }

        // Job 31: Copy Contact and Copy Name put the selected contact's number and name on the clipboard.
        [Fact]
        public void CopyContactAndNameFromTheContacts()
        {
            // 5550123 is expected to be stored under the name "Travel Desk".
            SelectContact("5550123");
            App.Call(App.Dash, "option5ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal("5550123", App.Ui(() => Clipboard.GetText()));
            App.Call(App.Dash, "option6ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal("Travel Desk", App.Ui(() => Clipboard.GetText()));
        }

        // Job 32: the DSS tab builds a key from each Dss row with a presence subscription; an unregistered extension's
        // key turns to the unregistered colour; clicking a key calls its number.
        [Fact]
        public void DssKeysShowPresenceAndCall()
        {
            App.HangupAll();
            // The Dss rows are stored directly, without the contacts menu.
            Await(DatabaseHelper.Instance.addDss("Extra Desk", "1005", "Reception", "VOIP"));
            Await(DatabaseHelper.Instance.addDss("Travel Desk", "5550123", "Travel", "VOIP"));
            try
            {
                DSS desk = OpenDssKey("1005");
                // Extension 1005's key must reach the "unregistered" status, and that status must
                // be drawn in gray.
                Assert.True(App.Wait(() => App.Ui(() => desk.DSSStatus) == "unregistered"), "no presence for 1005");
                Assert.Equal(Color.Gray, (Color)App.Call(desk, "StatusColor"));

                DSS travel = OpenDssKey("5550123");
                // Clicking the key must place a call the PBX sees as going to 5550123.
                App.Ui(() => travel.PerformClick());
                Assert.True(App.Wait(() => PbxTalksTo("5550123")), "the key did not call");
            }
            finally
            {
                App.HangupAll();
                RemoveKey("1005");
                RemoveKey("5550123");
                // Goes back to the contacts tab so later tests find it shown.
                App.Call(App.Dash, "ButtonShowContacts_Click", null, EventArgs.Empty);
            }
            // Both Dss rows must be gone from the store after the keys are removed.
            Assert.True(App.Wait(() => !DssRows().Any(d => d.Contact == "1005" || d.Contact == "5550123")), "Dss rows left");
        }

        // Job 33: Add DSS on a contact stores a Dss row, marks the contact and gives a key; Remove DSS takes them away.
        [Fact]
        public void AddAndRemoveDssFromTheContacts()
        {
            // 5550102 is expected to be a stored contact named "Fire Station".
            SelectContact("5550102");
            App.Call(App.Dash, "option1ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
            try
            {
                Assert.True(App.Wait(() => Stored("5550102")?.DSS == "1"), "not marked as DSS");
                Assert.Contains(DssRows(), d => d.Contact == "5550102" && d.Name == "Fire Station");
                Assert.True(App.Wait(() => Key("5550102") != null), "no DSS key");
                SelectContact("5550102");
                App.Call(App.Dash, "option2ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
                // Remove DSS must take away the key and set the contact's flag back to "0".
                Assert.True(App.Wait(() => Key("5550102") == null && Stored("5550102")?.DSS == "0"), "the key stayed");
                Assert.DoesNotContain(DssRows(), d => d.Contact == "5550102");
                Assert.True(App.Wait(() => !Cached("5550102")), "still in cachedBuddy");
                App.Call(App.Dash, "buttonShowDss_Click", null, EventArgs.Empty);
                // Opening the DSS tab again must not bring the key back: the check passes only if
                // the wait finds neither key nor cache entry within 2000.
                Assert.False(App.Wait(() => Key("5550102") != null || Cached("5550102"), 2000), "the removed key came back");
            }
            finally
            {
                // The Dss row and the contact's flag are cleared directly, so they are cleared
                // even when the test failed midway.
                Await(DatabaseHelper.Instance.removeDss("5550102"));
                Await(DatabaseHelper.Instance.UpdateIsDss("5550102"));
            }
        }

        // Job 34: a finished call writes the operator's CDR; the CDR tab shows its name and number; a double-click
        // calls back.
        [Fact]
        public void CallHistoryShowsTheFinishedCallAndCallsBack()
        {
            App.HangupAll();
            string caller = App.PbxCall("5551777", "Carl Cdr");
            try
            {
                Assert.True(App.Wait(() => Row("incomingCallGrid", "Number", "5551777") != null), "no ringing call");
                App.PbxHangup(caller);
                // Each outer poll clicks the CDR tab again and waits up to 1000 for the row, since
                // the record is written some time after the hang-up.
                Assert.True(App.Wait(() =>
                {
                    App.Call(App.Dash, "buttonShowCdrs_Click", null, EventArgs.Empty);
                    return App.Wait(() => Row("dataGridViewCdrs", "Number", "5551777") != null, 1000);
                }), "no CDR row");
                var row = Row("dataGridViewCdrs", "Number", "5551777");
                Assert.Equal("Carl Cdr", App.Ui(() => row.Cells["Name"].Value));
                Assert.Contains(Cdrs(Login.loginUserName), c => c.remotePartyName == "Carl Cdr" && c.remotePartyNumber == "5551777");
                Assert.NotNull(App.Ui(() => row.Cells["In/Out"].Value));

                // Double-clicking the row must call 5551777 back.
                App.Call(App.Dash, "dataGridViewCdrs_CellDoubleClick", Grid("dataGridViewCdrs"), new DataGridViewCellEventArgs(0, row.Index));
                Assert.True(App.Wait(() => PbxTalksTo("5551777")), "no call back");
            }
            finally
            {
                App.HangupAll();
                // Waits for both records, the missed call and the call back, before deleting, so a
                // late write does not leave a row behind; either column may hold the number, so
                // both are matched.
                App.Wait(() => Cdrs(Login.loginUserName).Count(c => c.remotePartyName == "5551777" || c.remotePartyNumber == "5551777") == 2, 5000);
                Sql("DELETE FROM Cdr WHERE @v IN (RemotePartyName, RemotePartyNumber)", "5551777");
                App.Call(App.Dash, "ButtonShowContacts_Click", null, EventArgs.Empty);
            }
        }

        // Job 35: the scratch pad shows <AppData>/<user>_notepad.txt, and its text is saved back there.
        [Fact]
        public void ScratchPadLoadsAndSavesTheUsersNotes()
        {
            // The notes file is named after the current login user.
            string file = Path.Combine(AppPaths.GetAppDataRoot(), Login.loginUserName + "_notepad.txt");
            TextBox pad = App.Field<TextBox>(App.Dash, "scratchPad");
            File.WriteAllText(file, "call back 5550101");
            try
            {
                // The file is loaded first, then the tab is shown, and the box must show the
                // file's text.
                App.Call(App.Dash, "LoadScratchPadFromFile");
                App.Call(App.Dash, "buttonScratchPad_Click", null, EventArgs.Empty);
                Assert.Equal("call back 5550101", App.Ui(() => pad.Text));
                Assert.True(App.Ui(() => App.Field<Panel>(App.Dash, "tabScratchPadPanel").Visible));

                App.Ui(() => pad.Text = "new note");
                // Saving must write the box's text back into the same file.
                App.Call(App.Dash, "saveScrachPadData");
                Assert.Equal("new note", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
                App.Ui(() => pad.Text = "");
                // Goes back to the contacts tab so later tests find it shown.
                App.Call(App.Dash, "ButtonShowContacts_Click", null, EventArgs.Empty);
            }
        }
    }
}
