using pjsua2xamarin;
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TaldeLia.Tests.OperatorPanelTests;

namespace TaldeLia.Tests
{
    /// <summary>The rules under the operator panels: DatabaseHelper on the scratch data folder, and the call table's queries.</summary>
    [Collection("App")]
    public class DataTests
    {
        static string[] Numbers(DataRow[] rows) => rows.Select(r => (string)r["RemotePartyNumber"]).ToArray();

        static Model.CdrInfo Cdr(string number) => Cdrs(Login.loginUserName).FirstOrDefault(c => c.remotePartyName == number || c.remotePartyNumber == number);

        static void Import(string path)
        {
            AnswerFileDialog(path);
            App.Call(App.Dash, "importCSVContactsToolStripMenuItem_Click", null, EventArgs.Empty);
        }

        /// <summary>The items the contacts menu offers for a contact's row.</summary>
        static string[] MenuOf(string number)
        {
            SelectContact(number);
            App.Call(App.Dash, "showcontactrightclickstrip", new Point(5, 5));
            return App.Ui(() =>
            {
                var menu = App.Field<ContextMenuStrip>(App.Dash, "contextContactsMenuStrip1");
                menu.Close();
                return menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
            });
        }

        // Import CSV takes only the header Name,Contact,Department (the app's own export header is refused, column by
        // column), and a file with a broken row is refused whole: none of its rows are stored.
        [Fact]
        public void CsvImportRefusesAWrongHeaderAndABrokenFile()
        {
            string path = Path.GetTempFileName() + ".csv";
            try
            {
                File.WriteAllText(path, "Name,ContactNumber,Department,DirectoryType\nWrong Header,5556501,X,PDC\n");
                Import(path);
                Assert.True(App.SawBox("Invalid header column count. Expected 3, but found 4"));
                Assert.True(App.SawBox("Expected 'Contact', but found 'ContactNumber'"));

                File.WriteAllText(path, "Name,Contact,Department\nGood Row,5556502,X\nbroken\n");
                Import(path);
                Assert.True(App.SawBox("imported Failed"));
                Assert.Null(Stored("5556501"));
                Assert.Null(Stored("5556502"));
            }
            finally
            {
                Await(DatabaseHelper.Instance.RemoveContact("5556501"));
                Await(DatabaseHelper.Instance.RemoveContact("5556502"));
                File.Delete(path);
            }
        }

        // A PDC contact is keyed on user and number: the same number again updates the user's row, another user's
        // gets a row of its own.
        [Fact]
        public void PdcContactsUpsertOnUserAndNumber()
        {
            string me = Login.loginUserName;
            try
            {
                Await(DatabaseHelper.Instance.InsertPDCContact("First", "5556201", "One", "PDC"));
                Await(DatabaseHelper.Instance.InsertPDCContact("Second", "5556201", "Two", "PDC"));
                var mine = Stored("5556201");
                Assert.Equal(new[] { "Second", "Two", "PDC" }, new[] { mine.Name, mine.Department, mine.DirectoryType });

                Login.loginUserName = "agent";
                Await(DatabaseHelper.Instance.InsertPDCContact("Agent Copy", "5556201", "Three", "PDC"));
                Assert.Equal("Agent Copy", Stored("5556201").Name);
                Login.loginUserName = me;
                Assert.Equal("Second", Stored("5556201").Name);
                Assert.Equal(2L, Sql("SELECT COUNT(*) FROM Contacts WHERE contact = @v", "5556201"));
            }
            finally
            {
                Login.loginUserName = me;
                Await(DatabaseHelper.Instance.RemoveContact("5556201"));
            }
        }

        // Global directory rows can't be removed from the contacts menu: it offers Remove and Update only on PDC rows,
        // and Remove Contact refuses a GDC row and keeps it.
        [Fact]
        public void GdcContactsCannotBeRemovedFromTheMenu()
        {
            AddPdc("Menu Check", "5556202", "");
            try
            {
                Assert.Equal(new[] { "Copy Contact", "Copy Name", "Add DSS", "Remove Contact", "Update Contact" }, MenuOf("5556202"));
                Assert.Equal(new[] { "Copy Contact", "Copy Name", "Add DSS" }, MenuOf("1003"));

                App.Call(App.Dash, "option3ContactsToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.True(App.SawBox("Can't Remove Global Directory"));
                Assert.Equal("GDC", Stored("1003")?.DirectoryType);
            }
            finally { RemoveRows("5556202"); }
        }

        // InsertCDR keeps at most 100 rows a user: the 101st drops that user's oldest; other users' rows stay.
        [Fact]
        public void CdrHistoryKeepsTheLast100RowsOfEachUser()
        {
            string start = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            try
            {
                Await(DatabaseHelper.Instance.InsertCDR("5553999", "Other", start, "", "IN", "other-0", "cdr_other"));
                for (int i = 0; i <= 100; i++)
                    Await(DatabaseHelper.Instance.InsertCDR("5553" + i.ToString("000"), "Caller " + i, start, start, "OUT", "cdr-" + i, "cdr_rule"));
                Assert.Equal(100L, Sql("SELECT COUNT(*) FROM Cdr WHERE LoginUser = @v", "cdr_rule"));
                Assert.Equal(0L, Sql("SELECT COUNT(*) FROM Cdr WHERE CallID = @v", "cdr-0"));
                Assert.Equal("cdr-100", Cdrs("cdr_rule")[0].CallID);
                Assert.Single(Cdrs("cdr_other"));
            }
            finally
            {
                Sql("DELETE FROM Cdr WHERE LoginUser = @v", "cdr_rule");
                Sql("DELETE FROM Cdr WHERE LoginUser = @v", "cdr_other");
            }
        }

        // The contact search box takes a letter or digit first, then also spaces and hyphens; any other character is
        // dropped; control keys always pass.
        [Fact]
        public void ContactSearchTakesOnlyNameAndNumberKeys()
        {
            TextBox search = App.Field<TextBox>(App.Dash, "txtContactSearch");
            bool Dropped(string text, int cursor, char key)
            {
                App.Ui(() => { search.Text = text; search.SelectionStart = cursor; });
                var e = new KeyPressEventArgs(key);
                App.Call(App.Dash, "txtContactSearch_KeyPress", search, e);
                return e.Handled;
            }
            try
            {
                Assert.Equal(new[] { false, false, true, true, true },
                    new[] { Dropped("", 0, 'a'), Dropped("", 0, '5'), Dropped("", 0, '-'), Dropped("", 0, ' '), Dropped("Ann", 0, '-') });
                Assert.Equal(new[] { false, false, true, true, false },
                    new[] { Dropped("Ann", 3, ' '), Dropped("Ann", 3, '-'), Dropped("Ann", 3, '*'), Dropped("Ann", 3, '+'), Dropped("", 0, '\b') });
            }
            finally { App.Ui(() => search.Text = ""); }
        }

        // A finished call's CDR comes from the row the call table kept for it: a missed incoming call is IN and
        // unanswered, with no answer stamp or duration; an answered outgoing call is OUT and answered, stamped in IST,
        // with the duration counted from the answer.
        [Fact]
        public void CdrRowsRecordDirectionAnswerAndDuration()
        {
            App.HangupAll();
            var data = TelephonyApplication.activeCallData;
            string missed = App.PbxCall("5553101", "Missed Caller");
            try
            {
                Assert.True(App.Wait(() => Numbers(data.getRinginCallsData()).Contains("5553101")), "no ringing call");
                App.PbxHangup(missed);
                App.Ui(() => TelephonyApplication.MakeCall("5553102", false, null, null, "", ""));
                Assert.True(App.Wait(() => Numbers(data.getActualTalkingCall()).Contains("5553102"), 15000), "not answered");
                System.Threading.Thread.Sleep(1500);
                App.HangupAll();
                Assert.True(App.Wait(() => Cdr("5553101") != null && Cdr("5553102") != null), "no CDRs");

                var i = Cdr("5553101");
                Assert.Equal(new object[] { "IN", false, "", "" }, new object[] { i.callDirection, i.isAnswer, i.answerStamp, i.duration });
                var o = Cdr("5553102");
                Assert.Equal(new object[] { "OUT", true }, new object[] { o.callDirection, o.isAnswer });
                Assert.Matches(@"^00:00:0[1-9]$", o.duration);
                var ist = DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(5.5)).DateTime;
                Assert.InRange(DateTime.Parse(o.answerStamp), ist.AddMinutes(-1), ist);
            }
            finally
            {
                App.HangupAll();
                foreach (string number in new[] { "5553101", "5553102" })
                    Sql("DELETE FROM Cdr WHERE @v IN (RemotePartyName, RemotePartyNumber)", number);
            }
        }
    }
}
