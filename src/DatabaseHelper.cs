/*
 * Keeps the client's local SQLite store of directory contacts, per-user call records, Dss entries
 * and parked calls, all through one connection held by a lazily created shared instance. The
 * constructor opens the database file under the app data root and migrates Contacts and Dss so
 * each has a unique (user, contact) pair. It then creates Cdr if missing, recreates ParkedCalls
 * empty and switches the database to write-ahead logging. Most methods run their SQL on the thread
 * pool, or on a one-at-a-time scheduler for Dss work. The instance methods catch and log their own
 * exceptions, returning 0, false, the error text or the rows read so far. Many reads and writes
 * take the current user from Login.loginUserName, so it should be set before they run.
 */
using pjsua2xamarin;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using TaldeLia.Model;
using log4net;

namespace TaldeLia
{
    /// <summary>
    /// One object owns the single SQLite connection, and every query method runs its commands on
    /// that same _connection, whichever thread the work lands on.
    /// </summary>
    public class DatabaseHelper
    {
        private readonly string dbPath;
        private readonly string cdrPath;
        private readonly string dssData;
        /// <summary>
        /// Opened once in the constructor and never reopened; the Task.Run work and the Dss
        /// scheduler both issue commands on it. It stays null if building the connection throws.
        /// </summary>
        private SQLiteConnection _connection = null;

        /// <summary>
        /// Created on the first read of Instance and reused afterwards; CloseConnection does not
        /// clear it.
        /// </summary>
        private static DatabaseHelper _instance;
        private static readonly object _lock = new object();
        // The Dss reads and writes run one at a time, in the order they are called.
        private static readonly TaskFactory dssTasks = new TaskFactory(new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler);

        /// <summary>
        /// The null check and the construction both run under _lock, so two threads reading this at
        /// once still get one instance and one database open. The first read pays for opening and
        /// migrating the database.
        /// </summary>
        public static DatabaseHelper Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new DatabaseHelper();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Looked up by its system id when the instance is created; InsertCDR converts each UTC
        /// epoch into this zone before formatting the stored stamps.
        /// </summary>
        private TimeZoneInfo istZone = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DatabaseHelper));

        /// <summary>
        /// The steps run in order: open, build or migrate tables, then set the journal mode. Any
        /// exception is logged and not rethrown, so the instance still exists and later calls
        /// report their own errors in their logs.
        /// </summary>
        public DatabaseHelper()
        {
            try
            {
                this.dbPath = System.IO.Path.Combine(AppPaths.GetAppDataRoot(), "phonev2.db");
                // Pooling and a shared cache are asked for in the connection string, but this
                // class itself only ever opens one connection and keeps it.
                var connectionString = $"Data Source={dbPath};Version=3;Pooling=True;Cache=Shared;Max Pool Size=10;";

                log.Info("intiating to intializing DatabaseHelper..............ConnectionString:" + connectionString);

                _connection = new SQLiteConnection(connectionString);
                _connection.Open();

                // Schema work runs before WAL is switched on, so the table rebuilds happen under
                // the database's existing journal mode.
                InitializeDatabase();
                createWallMode();

                log.Info("completed to intializing DatabaseHelper..............");

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in intializing DatabaseHelper Error:{0}", ex));
            }
        }

        private void createWallMode()
        {
            try
            {
                using (var cmd = new SQLiteCommand("PRAGMA journal_mode=WAL;", _connection))
                {
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = new SQLiteCommand("PRAGMA wal_checkpoint(TRUNCATE);", _connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Exception in createWallMode the DB Class Error: {0}", ex));
            }
        }

        /// <summary>
        /// Closes the shared connection but leaves the singleton in place, so Instance keeps
        /// returning this same object with its connection closed.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                _connection?.Close();
            }

            catch (Exception ex)
            {
                log.Error(string.Format("Exception in closing Connection the DB Class Error: {0}", ex));
            }
        }

        /*
         * check and intialize the the basic Tabels if not
         */
        private void InitializeDatabase()
        {
            try
            {
                // Contacts comes first. EnsureContactsSchemaUpToDate rethrows its errors, and
                // because every step shares this try, a failure there also skips creating Cdr,
                // migrating Dss and resetting ParkedCalls for this run.
                EnsureContactsSchemaUpToDate(_connection);

                // New CDR table setup
                string createCdrTableQuery = @"CREATE TABLE IF NOT EXISTS Cdr (
                            id INTEGER PRIMARY KEY AUTOINCREMENT,
                            RemotePartyName TEXT,
                            RemotePartyNumber TEXT,
                            CallID TEXT,
                            AnswerStamp TEXT,
                            CallStamp TEXT,
                            EndStamp TEXT,
                            CallDirection TEXT,
                            LoginUser TEXt,
                            Duration Text,
                            isAnswer INTEGER NOT NULL DEFAULT 0
                        );";

                // IF NOT EXISTS keeps call history across restarts; only a missing table is
                // created.
                using (SQLiteCommand createCommand = new SQLiteCommand(createCdrTableQuery, _connection))
                {
                    createCommand.ExecuteNonQuery();
                }

                // Unlike Contacts, this migration has no catch of its own; an error rolls back its
                // transaction, is rethrown and lands in the catch below.
                EnsureDssSchemaUpToDate(_connection);

                // Dropping before creating means every start of the helper begins with an empty
                // ParkedCalls table, so parked entries never survive a new instance.
                string DropParkTableQuery = "DROP TABLE IF EXISTS ParkedCalls;";

                using (SQLiteCommand createCommand = new SQLiteCommand(DropParkTableQuery, _connection))
                {
                    createCommand.ExecuteNonQuery();
                }

                // Parkedepoch defaults to the current Unix time in seconds via
                // strftime('%s','now'), so ParkCall does not pass it and FetchParkedCalls parses
                // it back as seconds.
                string createParkTableQuery = @"CREATE TABLE IF NOT EXISTS ParkedCalls (
                            id INTEGER PRIMARY KEY AUTOINCREMENT,
                            CallID TEXT,
                            RemotePartyName TEXT,
                            RemotePartyNumber TEXT,
                            Parkedepoch INTEGER DEFAULT (strftime('%s','now')),
                            Loginuser TEXT
                            );";

                using (SQLiteCommand createCommand = new SQLiteCommand(createParkTableQuery, _connection))
                {
                    createCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Exception in Constructing the createTableQuery DB Class Error: {0}", ex));
            }
        }

        private void EnsureColumnExists(SQLiteConnection connection, string table, string column, string definition)
        {
            try
            {
                string checkQuery = "PRAGMA table_info(" + table + ");";

                using (SQLiteCommand command = new SQLiteCommand(checkQuery, connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    bool columnExists = false;
                    while (reader.Read())
                    {
                        if (reader["name"].ToString() == column)
                        {
                            columnExists = true;
                            break;
                        }
                    }
                    if (!columnExists)
                    {
                        string alterQuery = "ALTER TABLE " + table + " ADD COLUMN " + column + " " + definition + ";";

                        using (SQLiteCommand alterCommand = new SQLiteCommand(alterQuery, connection))
                        {
                            alterCommand.ExecuteNonQuery();
                        }
                        log.Info("Column '" + column + "' added to table '" + table + "'.");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error ensuring column '{0}' exists: {1}", column, ex));
            }
        }

        /// <summary>
        /// Upserts a batch of GDC contacts for the current user in one transaction, first checking
        /// each number against that user's Dss row so the isdss flag and the Dss name stay in step
        /// with the directory.
        /// </summary>
        public async Task InsertContact(ApiResponse<ContactInfo> httpResponse)
        {
            await Task.Run(() =>
            {
                try
                {

                    string insertQuery = @"INSERT INTO Contacts (name, contact, department, directorytype, directoryuser, isdss)
                                   VALUES (@name, @contact, @department, @directorytype, @directoryuser, @isdss)
                                   ON CONFLICT(directoryuser, contact)
                                   DO UPDATE SET 
                                       name = excluded.name,
                                       department = excluded.department,
                                       directorytype = excluded.directorytype,
                                       isdss = excluded.isdss;";

                    // One transaction covers the whole batch, so a failure on any contact throws
                    // to the catch before Commit and none of the batch is kept.
                    using (var transaction = _connection.BeginTransaction())
                    {
                        foreach (ContactInfo contact in httpResponse.data)
                        {

                            // The lookup is scoped to the current user, so isdss is set from this
                            // user's Dss rows only.
                            string selectQuery = "SELECT name FROM Dss WHERE contact = @contact AND loginuser = @loginuser";
                            string dssName = null;
                            int dssexists = 0;

                            using (SQLiteCommand selectCommand = new SQLiteCommand(selectQuery, _connection, transaction))
                            {
                                selectCommand.Parameters.AddWithValue("@contact", contact.Contact);
                                selectCommand.Parameters.AddWithValue("@loginuser", Login.loginUserName);

                                object result = selectCommand.ExecuteScalar();
                                if (result != null && result != DBNull.Value)
                                {
                                    dssName = result.ToString();
                                    dssexists = 1;
                                }
                            }

                            // dssName is non-null whenever dssexists is 1, so the Equals call is
                            // reached only after a row was found. The check ignores case: "SALES
                            // DESK" against "Sales Desk" counts as equal and skips the rename.
                            if (dssexists > 0 && !dssName.Equals(contact.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                // Wait blocks this worker until the Dss rename finishes, so the
                                // dashboard refresh on the next lines runs after the new name is
                                // written.
                                UpdateName(contact.Name, contact.Contact).Wait();
                                log.Info("DSS Contact name and GDC Contact name different so updating the dss=" + contact.Contact);
                                TelephonyApplication.dashBoard.removeandUpdateDSSDataAsync(contact.Contact);
                            }

                            using (var insertCommand = new SQLiteCommand(insertQuery, _connection, transaction))
                            {
                                insertCommand.Parameters.AddWithValue("@name", contact.Name);
                                insertCommand.Parameters.AddWithValue("@contact", contact.Contact);
                                insertCommand.Parameters.AddWithValue("@department", contact.Department);
                                insertCommand.Parameters.AddWithValue("@directorytype", "GDC");
                                insertCommand.Parameters.AddWithValue("@directoryuser", Login.loginUserName);
                                // The (directoryuser, contact) conflict target needs the composite
                                // unique key that EnsureContactsSchemaUpToDate sets up; with it,
                                // loading a number already stored for this user updates that row
                                // instead of adding a second.
                                insertCommand.Parameters.AddWithValue("@isdss", dssexists > 0 ? 1 : 0);
                                insertCommand.ExecuteNonQuery();
                            }
                        }

                        transaction.Commit();
                    }


                    // The count is the size of the incoming list, not the number of rows that
                    // changed.
                    log.Info(string.Format("Contact Load Successfully: {0}", httpResponse.data.Count));

                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in InsertContact Error: {0}", ex));
                }
                return;
            });
        }

        /// <summary>
        /// Loads contacts from a comma-separated file into the current user's PDC directory and
        /// returns true only if every data line was written and the transaction committed.
        /// </summary>
        public bool ImportCSVData(string csvFilePath)
        {
            bool isSuccess = false;
            try
            {
                // If any line throws, Commit is never reached; disposing the uncommitted
                // transaction rolls it back, so the import writes all rows or none.
                using (var transaction = _connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(@"INSERT INTO Contacts (name, contact,department,directorytype,directoryuser) VALUES (@name, @contact,@department,@directorytype,@directoryuser) 
                                          ON CONFLICT(directoryuser, contact)
                                          DO UPDATE SET 
                                            name = excluded.name,
                                            department = excluded.department,
                                            directorytype = excluded.directorytype;                 
                                        ", _connection))
                    using (var reader = new System.IO.StreamReader(csvFilePath, System.Text.Encoding.UTF8))
                    {
                        // The first line is read and thrown away as a header row.
                        reader.ReadLine();

                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // A plain Split with no quote handling, so a quoted field that holds a
                            // comma becomes two values. A line with fewer than two fields, a blank
                            // line included, throws on values[1] and the whole import fails.
                            // Example: "Front Desk, 1001 ,Admin" gives name "Front Desk", contact
                            // "1001", department "Admin".
                            string[] values = line.Split(',');
                            command.Parameters.AddWithValue("@name", values[0].Trim());
                            command.Parameters.AddWithValue("@contact", values[1].Trim());
                            // A third column is optional; a two-field line stores an empty
                            // department.
                            command.Parameters.AddWithValue("@department", values.Length >= 3 ? values[2].Trim() : "");
                            command.Parameters.AddWithValue("@directorytype", "PDC");
                            command.Parameters.AddWithValue("@directoryuser", Login.loginUserName);
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                    isSuccess = true;

                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Exception in ImportCSVData Error: {0}", ex));
            }
            return isSuccess;
        }

        /// <summary>
        /// Upserts one PDC contact for the current user and returns "Sucess" on success or the
        /// innermost exception message on failure. The stored type is always PDC, whatever
        /// directorytype holds.
        /// </summary>
        public async Task<string> InsertPDCContact(string name, string contact, string department, string directorytype)
        {

            string result = "";
            await Task.Run(() =>
            {
                try
                {

                    string insertquery = @"INSERT INTO Contacts
                                        (name, contact, department, directorytype, directoryuser)
                                        VALUES
                                        (@name, @contact, @department, @directorytype, @directoryuser)
                                        ON CONFLICT(directoryuser, contact)
                                        DO UPDATE SET
                                            name = excluded.name,
                                            department = excluded.department,
                                            directorytype = excluded.directorytype;
                                    ";

                    using (var command = new SQLiteCommand(insertquery, _connection))
                    {
                        command.Parameters.AddWithValue("@name", name);
                        command.Parameters.AddWithValue("@contact", contact);
                        command.Parameters.AddWithValue("@department", department);
                        command.Parameters.AddWithValue("@directorytype", "PDC");
                        command.Parameters.AddWithValue("@directoryuser", Login.loginUserName);

                        command.ExecuteNonQuery();
                        // Callers that test for success have to compare against this exact
                        // spelling.
                        result = "Sucess";
                    }
                }
                catch (Exception ex)
                {
                    // GetBaseException drills down to the innermost exception, so the caller sees
                    // the SQLite message itself rather than a wrapper.
                    result = ex.GetBaseException().Message;
                    log.Error(string.Format("Exception in InsertPDCContact Error: {0}", ex));
                }
                return;
            });
            return result;
        }

        /// <summary>
        /// InsertContact calls this and waits on it when a directory name differs from the Dss
        /// name.
        /// </summary>
        public async Task UpdateName(string name, string contact)
        {
            await Task.Run(() =>
            {
                try
                {

                    // Only contact is matched, so every Dss row with this number is renamed,
                    // whichever login user owns it.
                    string updateQuery = "UPDATE DSS SET name = @name  WHERE contact = @contact";
                    using (var updateCommand = new SQLiteCommand(updateQuery, _connection))
                    {
                        updateCommand.Parameters.AddWithValue("@name", name);
                        updateCommand.Parameters.AddWithValue("@contact", contact);
                        updateCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in UpdateName in DSS Error: {0}", ex));
                }
                return;
            });
        }

        /// <summary>
        /// Sets the department on every Contacts row with this number, across all directory users
        /// and both GDC and PDC types. Errors are logged and swallowed.
        /// </summary>
        public async Task UpdateDepartment(string contact, string deptName)
        {
            await Task.Run(() =>
            {
                try
                {

                    string updateQuery = "UPDATE Contacts SET department = @department  WHERE Contact = @contact";
                    using (var updateCommand = new SQLiteCommand(updateQuery, _connection))
                    {
                        updateCommand.Parameters.AddWithValue("@department", deptName);
                        updateCommand.Parameters.AddWithValue("@contact", contact);
                        updateCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in UpdateName Error: {0}", ex));
                }
                return;
            });
        }
        /// <summary>
        /// Recomputes the isdss flag for one number from the current user's Dss rows. It runs on
        /// the Dss queue, so it sees the result of any addDss or removeDss queued before it.
        /// </summary>
        public async Task UpdateIsDss(string contact)
        {
            await dssTasks.StartNew(() =>
            {
                try
                {

                    string selectQuery = "SELECT 1 FROM Dss WHERE contact = @contact AND loginuser = @loginuser LIMIT 1";
                    bool dssexists = false;

                    using (var selectCommand = new SQLiteCommand(selectQuery, _connection))
                    {
                        selectCommand.Parameters.AddWithValue("@contact", contact);
                        selectCommand.Parameters.AddWithValue("@loginuser", Login.loginUserName);
                        using (var reader = selectCommand.ExecuteReader())
                        {
                            // HasRows is enough because the query returns at most one constant
                            // row; only existence matters.
                            dssexists = reader.HasRows;
                        }
                    }

                    // The update matches on contact alone, so every Contacts row with this number
                    // gets the flag computed for the current user.
                    string updateQuery = "UPDATE Contacts SET isdss = @isdss WHERE contact = @contact";
                    using (var updateCommand = new SQLiteCommand(updateQuery, _connection))
                    {
                        updateCommand.Parameters.AddWithValue("@isdss", dssexists ? 1 : 0);
                        updateCommand.Parameters.AddWithValue("@contact", contact);
                        updateCommand.ExecuteNonQuery();
                    }

                    log.Info(string.Format("Updated isdss for contact {0} to {1}", contact, dssexists ? 1 : 0));
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in UpdateIsDss Error: {0}", ex));
                }
                return;
            });
        }

        /// <summary>
        /// Updates name and/or department for a number and returns how many Contacts rows changed.
        /// It returns 0 when both values are null or empty, when nothing matches, or on error.
        /// </summary>
        public async Task<int> UpdateContact(string contact, string name, string department)
        {
            int rowcount = 0;
            await Task.Run(() =>
            {
                try
                {
                    string updateQuery = "UPDATE Contacts SET ";
                    List<string> updates = new List<string>();
                    Dictionary<string, object> parameters = new Dictionary<string, object>();

                    if (!string.IsNullOrEmpty(name))
                    {
                        updates.Add("name = @name");
                        parameters["@name"] = name;
                    }

                    if (!string.IsNullOrEmpty(department))
                    {
                        updates.Add("department = @department");
                        parameters["@department"] = department;
                    }

                    // With nothing to set the statement would read "UPDATE Contacts SET  WHERE
                    // ...", so the method returns early and rowcount stays 0.
                    if (updates.Count == 0)
                    {
                        return;
                    }

                    // Example: name "Reception" and an empty department give "UPDATE Contacts SET
                    // name = @name WHERE contact = @contact" with two parameters bound.
                    updateQuery += string.Join(", ", updates) + " WHERE contact = @contact";
                    parameters["@contact"] = contact;

                    using (var command = new SQLiteCommand(updateQuery, _connection))
                    {
                        foreach (var param in parameters)
                        {
                            command.Parameters.AddWithValue(param.Key, param.Value);
                        }

                        // The row count is written from inside the worker and read after the
                        // await, which is what carries it out of the lambda.
                        rowcount = command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in UpdateContact Error: {0}", ex));
                }

            });
            return rowcount;

        }

        /// <summary>
        /// Deletes every Contacts row with this number, for any directory user or type, and returns
        /// the number of rows removed, or 0 on error.
        /// </summary>
        public async Task<int> RemoveContact(string _contact)
        {
            int rowsAffected = 0;
            // The lambda is async, and Task.Run unwraps the inner task, so the outer await lasts
            // until the delete finishes and rowsAffected is set.
            await Task.Run(async () =>
            {
                try
                {
                    string column = "contact";
                    string query = "DELETE FROM Contacts WHERE " + column + " = @contact";

                    using (var command = new SQLiteCommand(query, _connection))
                    {
                        command.Parameters.AddWithValue("@contact", _contact);
                        rowsAffected = await command.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in removeContact Error: {0}", ex));
                }
            });

            return rowsAffected;
        }

        /// <summary>
        /// Removes every GDC contact of every directory user while leaving all PDC entries in
        /// place.
        /// </summary>
        public async Task deleteContact()
        {
            await Task.Run(() =>
            {
                try
                {
                    string column = "directorytype";

                    string query = "DELETE FROM Contacts WHERE " + column + " = @gdc";

                    using (var command = new SQLiteCommand(query, _connection))
                    {
                        command.Parameters.AddWithValue("@gdc", "GDC");
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in deleteContact Error: {0}", ex));
                }
                return;
            });

        }

        /*
         * Fetch contact from db
         */
        public async Task<List<ContactInfo>> FetchContacts(string loginUser)
        {
            List<ContactInfo> contactsinfo = new List<ContactInfo>();
            return await Task.Run(() =>
            {
                try
                {

                    // Returns the GDC rows of all directory users plus the PDC rows of the given
                    // user only. On error the list holds whatever rows were read before the
                    // failure.
                    string selectQuery = "SELECT name, contact,department,directorytype,directoryuser,isdss FROM Contacts where directorytype = @gdc or (directorytype = @pdc and directoryuser=@loginuser)";
                    using (var command = new SQLiteCommand(selectQuery, _connection))
                    {
                        command.Parameters.AddWithValue("@gdc", "GDC");
                        command.Parameters.AddWithValue("@pdc", "PDC");
                        command.Parameters.AddWithValue("@loginuser", loginUser);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                contactsinfo.Add(new ContactInfo
                                {
                                    Name = reader["name"].ToString(),
                                    Contact = reader["contact"].ToString(),
                                    Department = reader["department"].ToString(),
                                    DirectoryType = reader["directorytype"].ToString(),
                                    DSS = reader["isdss"].ToString()
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in FetchContacts Error: {0}", ex));
                }
                return contactsinfo;
            });

        }

        /// <summary>
        /// Writes one call record for loginUser, with the end time taken as the moment of the call,
        /// and keeps that user's history capped at maxRow rows by removing the oldest first.
        /// </summary>
        public async Task InsertCDR(string rpidname, string rpidnumber, string startEpoch, string ansEpoch, string direction, string callid, string loginUser)
        {
            await Task.Run(() =>
            {
                try
                {
                    log.Info(" on InsertCDR User:" + loginUser + "-" + callid);

                    // A missing start or answer time becomes 0, which the code below treats as "no
                    // stamp" and, for the answer time, as not answered.
                    if (string.IsNullOrEmpty(startEpoch))
                        startEpoch = "0";
                    if (string.IsNullOrEmpty(ansEpoch))
                        ansEpoch = "0";

                    // Both epochs must be whole Unix seconds; a non-numeric string makes Parse
                    // throw, the catch logs it and no row is written.
                    long lStart = long.Parse(startEpoch);
                    long lAns = long.Parse(ansEpoch);
                    // The end time is taken here, not passed in, so the record should be written
                    // when the call ends.
                    long lEnd = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                    string duration = "";

                    // Convert epochs (UTC) → IST
                    string callStamp = lStart == 0 ? "" : TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(lStart), istZone).ToString("yyyy-MM-dd HH:mm:ss");
                    string answerStamp = lAns == 0 ? "" : TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(lAns), istZone).ToString("yyyy-MM-dd HH:mm:ss");
                    string endStamp = lEnd == 0 ? "" : TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(lEnd), istZone).ToString("yyyy-MM-dd HH:mm:ss");

                    int isAnswer = (lAns > 0) ? 1 : 0; // If answered → isAnswer=1 else 0


                    // The duration is measured from answer to now and formatted with whole hours.
                    // For example, 3725 seconds gives "01:02:05", and 90000 seconds gives
                    // "25:00:00".
                    if (isAnswer == 1 && lEnd - lAns >= 0)
                    {
                        TimeSpan ts = TimeSpan.FromSeconds(lEnd - lAns);
                        duration = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
                    }

                    // The count is per user, so each user's history is capped on its own and one
                    // user's calls never push out another's.
                    using (var countCmd = new SQLiteCommand("SELECT COUNT(*) FROM Cdr WHERE LoginUser= @loginuser", _connection))
                    {
                        countCmd.Parameters.AddWithValue("@loginuser", loginUser);

                        int recordCount = Convert.ToInt32(countCmd.ExecuteScalar() ?? 0);

                        // Only one row is removed per insert, so a user at 100 records stays at
                        // 100: the lowest id goes and the new row takes the next id.
                        if (recordCount >= maxRow)
                        {
                            // The oldest record is the one with the smallest id, since ids are
                            // AUTOINCREMENT and grow with each insert.
                            using (var deleteCmd = new SQLiteCommand("DELETE FROM Cdr WHERE id = (SELECT id FROM Cdr  WHERE LoginUser= @loginuser ORDER BY Id ASC LIMIT 1)", _connection))
                            {
                                deleteCmd.Parameters.AddWithValue("@loginuser", loginUser);
                                deleteCmd.ExecuteNonQueryAsync();
                            }
                        }
                    }

                    // The duration column is named in lower case while the table declares
                    // Duration; SQLite matches column names without regard to case.
                    using (var cmd = new SQLiteCommand("INSERT INTO Cdr (RemotePartyName, RemotePartyNumber,CallID,AnswerStamp,CallStamp,EndStamp,CallDirection,LoginUser,isAnswer,duration) VALUES (@rpidname, @rpid,@callid,@ansstamp,@callstamp,@endstamp,@calldirection,@directoryuser,@isanswer,@duration)", _connection))
                    {
                        cmd.Parameters.AddWithValue("@rpidname", rpidname);
                        cmd.Parameters.AddWithValue("@rpid", rpidnumber);
                        cmd.Parameters.AddWithValue("@callid", callid);
                        cmd.Parameters.AddWithValue("@ansstamp", answerStamp);
                        cmd.Parameters.AddWithValue("@callstamp", callStamp);
                        cmd.Parameters.AddWithValue("@endstamp", endStamp);
                        cmd.Parameters.AddWithValue("@calldirection", direction);
                        cmd.Parameters.AddWithValue("@directoryuser", loginUser);
                        cmd.Parameters.AddWithValue("@isanswer", isAnswer);
                        cmd.Parameters.AddWithValue("@duration", duration);
                        // ExecuteNonQuery returns the number of rows inserted, 1 here, so anything
                        // else is logged as a failed insert.
                        if (cmd.ExecuteNonQuery() > 0)
                        {
                            log.Info("Sucessfully Insert recording to DB user:" + loginUser + ", callstamp:" + callStamp);
                        }
                        else
                        {
                            log.Info("Failed to Insert recording to DB user:" + loginUser + ", callstamp:" + callStamp);
                        }
                    }


                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in InsertCDR Error: {0}", ex));
                }
                return;
            });
        }


        /// <summary>
        /// Returns up to 100 of the user's call records, newest first by id, which matches the
        /// per-user cap InsertCDR keeps. On error the list holds whatever rows were read before the
        /// failure.
        /// </summary>
        public async Task<List<CdrInfo>> FetchCdr(string loginUser)
        {
            List<CdrInfo> cdrInfo = new List<CdrInfo>();
            return await Task.Run<List<CdrInfo>>(() =>
            {
                try
                {
                    log.Info("Execute FetchCDR from user:" + loginUser);

                    // The stamps come back as the IST strings InsertCDR stored, and an empty
                    // string means that event never happened.
                    using (var cmd = new SQLiteCommand("SELECT RemotePartyName, RemotePartyNumber,CallID,AnswerStamp,CallStamp,EndStamp,CallDirection,isAnswer,duration FROM Cdr WHERE LoginUser= @loginuser  ORDER BY id DESC LIMIT 100", _connection))
                    {
                        cmd.Parameters.AddWithValue("@loginuser", loginUser);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                cdrInfo.Add(new CdrInfo
                                {
                                    remotePartyName = reader["RemotePartyName"].ToString(),
                                    remotePartyNumber = reader["RemotePartyNumber"].ToString(),
                                    CallID = reader["CallID"].ToString(),
                                    answerStamp = reader["AnswerStamp"].ToString(),
                                    callStamp = reader["CallStamp"].ToString(),
                                    endStamp = reader["EndStamp"].ToString(),
                                    callDirection = reader["CallDirection"].ToString(),
                                    isAnswer = Convert.ToBoolean(reader["isAnswer"]),
                                    duration = reader["duration"].ToString()
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in FetchCdr Error: {0}", ex));
                }
                return cdrInfo;
            });

        }
        

        /// <summary>
        /// Per-user limit on Cdr rows that InsertCDR keeps when it writes a new record.
        /// </summary>
        private static int maxRow = 100;

        /// <summary>
        /// Only the keywords ASC and DESC ever come out of this, so the configured value is never
        /// put into the ORDER BY text directly. " desc " gives DESC; null, "down" or any other text
        /// gives ASC.
        /// </summary>
        private static string SortDirection(string direction)
        {
            return string.Equals(direction?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
        }

        /// <summary>
        /// Lists the Dss rows for the current user, plus rows with an empty user, in the configured
        /// order. It runs on the Dss queue, so it reflects every Dss write queued before it.
        /// </summary>
        public async Task<List<BuddyDssInfo>> FetchActiveDSS()
        {
            List<BuddyDssInfo> buddyDssInfo = new List<BuddyDssInfo>();
            return await dssTasks.StartNew<List<BuddyDssInfo>>(() =>
            {
                try
                {

                    string query = "";
                    // Ordering by name wins when both settings are filled; ordering by number is
                    // used only when the name setting is empty.
                    if (!string.IsNullOrEmpty(ConfigureProperties.dssorderbyname))
                    {
                        query = "SELECT name, contact,department,type,registered FROM Dss WHERE loginuser = @loginuser OR loginuser IS NULL OR loginuser = '' ORDER BY name " + SortDirection(ConfigureProperties.dssorderbyname);
                    }
                    else if (!string.IsNullOrEmpty(ConfigureProperties.dssorderbynumber))
                    {
                        query = "SELECT name, contact,department,type,registered FROM Dss WHERE loginuser = @loginuser OR loginuser IS NULL OR loginuser = '' ORDER BY contact " + SortDirection(ConfigureProperties.dssorderbynumber);
                    }
                    else
                    {
                        // With neither setting filled, no ORDER BY is given and rows come back in
                        // whatever order SQLite returns them.
                        query = "SELECT name, contact,department,type,registered FROM Dss WHERE loginuser = @loginuser OR loginuser IS NULL OR loginuser = ''";
                    }

                    using (var cmd = new SQLiteCommand(query, _connection))
                    {
                        cmd.Parameters.AddWithValue("@gdc", "GDC");
                        cmd.Parameters.AddWithValue("@pdc", "PDC");
                        // Only @loginuser appears in the query text; the other two parameters are
                        // bound but not referenced by any of the three statements.
                        cmd.Parameters.AddWithValue("@loginuser", Login.loginUserName);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                log.Info(string.Format("on FetchActiveDSS Name: {0}-{1}-{2}-{3}-{4}", reader["name"], reader["contact"], reader["department"], reader["type"], reader["registered"]));
                                buddyDssInfo.Add(new BuddyDssInfo
                                {
                                    Name = reader["name"].ToString(),
                                    Contact = reader["contact"].ToString(),
                                    Department = reader["department"].ToString(),
                                    ExtensionType = reader["type"].ToString(),
                                    registered = Convert.ToBoolean(reader["registered"])
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in FetchActiveDSS Error: {0}", ex));
                }
                return buddyDssInfo;
            });
        }

        /// <summary>
        /// Adds a Dss entry for the current user, or updates the name, department and type of that
        /// user's existing entry for the number. It runs on the Dss queue.
        /// </summary>
        public async Task addDss(string name, string contact, string department, string exttype)
        {
            await dssTasks.StartNew(() =>
            {
                try
                {

                    // The upsert relies on the UNIQUE (loginuser, contact) constraint that
                    // EnsureDssSchemaUpToDate guarantees. On conflict only name, department and
                    // type change; registered, dssgroup and dtmf keep their stored values.
                    using (var cmd = new SQLiteCommand(@"INSERT INTO Dss(name, contact, department, type, loginuser)VALUES(@name, @contact, @department, @type, @loginuser)  ON CONFLICT(loginuser, contact) DO UPDATE  SET name = excluded.name, department = excluded.department,type = excluded.type", _connection))
                    {
                        cmd.Parameters.AddWithValue("@name", name);
                        cmd.Parameters.AddWithValue("@contact", contact);
                        cmd.Parameters.AddWithValue("@department", department);
                        cmd.Parameters.AddWithValue("@type", exttype);
                        cmd.Parameters.AddWithValue("@loginuser", Login.loginUserName);
                        if (cmd.ExecuteNonQuery() > 0)
                        {
                            log.Info("Adding Data to DSS Sucessfull for name:" + name + "-" + contact + "-" + department + "-" + exttype);
                        }
                        else
                        {
                            log.Info("Adding Data to DSS Fail for name:" + name + "-" + contact + "-" + department + "-" + exttype);
                        }
                    }
                }

                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in addDss contact: {0} Error: {1}", contact, ex));
                }
                return;
            });
        }

        /// <summary>
        /// Changes name and department of Dss rows for a number and logs a warning when none
        /// matched. It runs on the Dss queue.
        /// </summary>
        public async Task UpdateDss(string contact, string name, string department)
        {
            await dssTasks.StartNew(() =>
            {
                try
                {
                    // Matches on contact alone, so rows with this number for every login user are
                    // updated.
                    using (var cmd = new SQLiteCommand(@"UPDATE Dss SET name = @name, department = @department WHERE contact = @contact", _connection))
                    {
                        cmd.Parameters.AddWithValue("@name", name);
                        cmd.Parameters.AddWithValue("@department", department);
                        cmd.Parameters.AddWithValue("@contact", contact);

                        if (cmd.ExecuteNonQuery() > 0)
                        {
                            log.Info("DSS updated successfully for contact: " + contact + ", new name: " + name + ", department: " + department);
                        }
                        else
                        {
                            log.Warn("No DSS entry found for contact: " + contact + ", nothing updated.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in UpdateDss contact: {0}, Error: {1}", contact, ex));
                }
            });
        }

        /// <summary>
        /// Deletes only the current user's Dss entry for this number; other users' entries for the
        /// same number stay.
        /// </summary>
        public async Task removeDss(string contact)
        {
            await dssTasks.StartNew(() =>
            {
                try
                {
                    using (var cmd = new SQLiteCommand("delete from Dss WHERE Contact = @contact AND loginuser= @loginuser", _connection))
                    {
                        cmd.Parameters.AddWithValue("@contact", contact);
                        cmd.Parameters.AddWithValue("@loginuser", Login.loginUserName);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in removeDssS Error: {0}", ex));
                }
                return;
            });
        }

        /// <summary>
        /// Records a parked call for the current user. The table stamps the park time itself
        /// through its column default.
        /// </summary>
        public async Task ParkCall(string rpidname, string rpidnumber, string callid)
        {
            await Task.Run( () =>
             {
                 try
                 {
                     log.Info("on ParkCall User:" + Login.loginUserName + "-" + callid + "-" + rpidnumber);

                     using (var cmd = new SQLiteCommand(@"INSERT INTO ParkedCalls (CallID, RemotePartyName, RemotePartyNumber, LoginUser) 
                                   VALUES (@callid, @rpidname, @rpidnumber,@loginuser)", _connection))
                     {
                        
                         cmd.Parameters.AddWithValue("@callid", callid);
                         cmd.Parameters.AddWithValue("@rpidname", rpidname);
                         cmd.Parameters.AddWithValue("@rpidnumber", rpidnumber);
                         cmd.Parameters.AddWithValue("@loginuser", Login.loginUserName);

                         if (cmd.ExecuteNonQuery() > 0)
                         {
                             log.Info("Successfully Inserted ParkCall → user:" + Login.loginUserName + ", ParkCall:" + callid + "-" + rpidnumber);
                         }
                         else
                         {
                             log.Warn("Failed to Insert ParkCall → user:" + Login.loginUserName + ",ParkCall:" + callid + "-" + rpidnumber);
                         }
                     }

                 }
                 catch (Exception ex)
                 {
                     log.Error(string.Format("Exception in ParkCall for callid:{0}-{1},Error: {2}", callid, rpidnumber, ex));
                 }
                 return;
             });
        }

        /// <summary>
        /// Removes a parked entry only when call id, number and current user all match; a mismatch
        /// deletes nothing and is just logged.
        /// </summary>
        public async Task UnParkCall(string parknumber, string callid)
        {
            await Task.Run(() =>
            {
                try
                {
                    log.Info("on UnParkCall User:" + Login.loginUserName + "-" + callid + "-" + parknumber);

                    using (var cmd = new SQLiteCommand(@"DELETE FROM ParkedCalls 
                                           WHERE CallID = @callid AND  RemotePartyNumber = @parknumber AND LoginUser = @loginuser", _connection))
                    {
                        cmd.Parameters.AddWithValue("@callid", callid);
                        cmd.Parameters.AddWithValue("@parknumber", parknumber);
                        cmd.Parameters.AddWithValue("@loginuser", Login.loginUserName);

                        int rowsAffected = cmd.ExecuteNonQuery();

                        if (rowsAffected > 0)
                        {
                            log.Info(string.Format("UnPark {0} sucessfull for:{1}-{2}, User:{3}", rowsAffected, Login.loginUserName, callid, parknumber));
                        }
                        else
                        {
                            log.Info(string.Format("UnPark {0} not update for:{1}-{2}, User:{3}", rowsAffected, Login.loginUserName, callid, parknumber));
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in UnParkCall for:{0}-{1}-{2}, Error: {3}", Login.loginUserName, callid, parknumber, ex));
                }
                return;
            });
        }

        /// <summary>
        /// Returns up to 100 of the current user's parked calls, oldest first, each with its park
        /// time and how long it has been parked.
        /// </summary>
        public async Task<List<ParkedCallsInfo>> FetchParkedCalls()
        {
            List<ParkedCallsInfo> parkedCallsInfo = new List<ParkedCallsInfo>();
            return await Task.Run<List<ParkedCallsInfo>>(() =>
            {
                try
                {
                    using (var cmd = new SQLiteCommand(@"SELECT CallID, RemotePartyName, RemotePartyNumber, parkedepoch 
                                   FROM ParkedCalls 
                                   WHERE LoginUser = @loginuser 
                                   ORDER BY id ASC LIMIT 100", _connection))
                    {
                        cmd.Parameters.AddWithValue("@loginuser", Login.loginUserName);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {

                                // A value that does not parse leaves epochValue at 0, which reads
                                // as 1970-01-01 UTC and gives a very large parked duration.
                                string epoch = reader["Parkedepoch"].ToString();
                                long epochValue = 0;
                                long.TryParse(epoch, out epochValue);

                                // The Unix seconds are shown in the machine's local time. This
                                // differs from the Cdr stamps, which are always converted to IST.
                                DateTime parkedTime = DateTimeOffset.FromUnixTimeSeconds(epochValue).LocalDateTime;

                                // Calculate duration from parked time → now
                                TimeSpan duration = DateTime.Now - parkedTime;

                                // The "hh" specifier prints the TimeSpan's hours component, which
                                // runs from 0 to 23, so 90 seconds parked shows as 00:01:30.
                                // parkedEpoch uses the current culture's default date format.
                                parkedCallsInfo.Add(new ParkedCallsInfo
                                {
                                    callId = reader["CallID"].ToString(),
                                    rpidname = reader["RemotePartyName"].ToString(),
                                    rpidnumber = reader["RemotePartyNumber"].ToString(),
                                    parkedEpoch = parkedTime.ToString(),
                                    duration = duration.ToString(@"hh\:mm\:ss")
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception in FetchParkedCalls Error: {0}", ex));
                }
                return parkedCallsInfo;
            });

        }

        /// <summary>
        /// Clears every parked entry of the current user and logs how many were removed.
        /// </summary>
        public async Task DeleteAllParkedCallsByUser()
        {
            await Task.Run(() =>
            {
                try
                {
                    log.Info("Deleting ALL ParkedCalls for User: " + Login.loginUserName);

                    using (var cmd = new SQLiteCommand(
                        "DELETE FROM ParkedCalls WHERE LoginUser = @loginuser", _connection))
                    {
                        cmd.Parameters.AddWithValue("@loginuser", Login.loginUserName);

                        int rows = cmd.ExecuteNonQuery();
                        log.Info(string.Format("Deleted {0} ParkedCall(s) for User: {1}", rows, Login.loginUserName));
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error while deleting all ParkedCalls for user {0}: {1}", Login.loginUserName, ex));
                }

            });
        }

        /// <summary>
        /// Walks each index listed for Dss and opens a second reader on that index's columns while
        /// the first reader is still open. It returns true at the first index covering both
        /// loginuser and contact, in any order and alongside any other columns.
        /// </summary>
        private static bool HasCompositeUnique(SQLiteConnection conn)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "PRAGMA index_list('Dss');";

            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                string idxName = r["name"].ToString();

                using var ic = conn.CreateCommand();
                ic.CommandText = $"PRAGMA index_info('{idxName}')";

                bool hasLogin = false, hasContact = false;

                using var r2 = ic.ExecuteReader();
                while (r2.Read())
                {
                    string col = r2["name"].ToString();
                    if (col == "loginuser") hasLogin = true;
                    if (col == "contact") hasContact = true;
                }

                if (hasLogin && hasContact)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Brings the Dss table to the layout with UNIQUE (loginuser, contact). A missing table is
        /// created directly, a table that already has such an index is left alone, and any other
        /// table is rebuilt inside a transaction. Errors roll back and are rethrown to the caller.
        /// </summary>
        public static void EnsureDssSchemaUpToDate(SQLiteConnection conn)
        {
            // A fresh table needs no data copy, so the method returns right after creating it.
            if (!TableExists(conn, "Dss"))
            {
                using var createCmd = conn.CreateCommand();
                createCmd.CommandText = @"
                                        CREATE TABLE Dss (
                                        id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        name TEXT,
                                        contact TEXT,
                                        department TEXT,
                                        type TEXT,
                                        registered INTEGER NOT NULL DEFAULT 0,
                                        dssgroup TEXT,
                                        loginuser TEXT NOT NULL,
                                        dtmf TEXT,
                                        UNIQUE (loginuser, contact)
                                     );";
                createCmd.ExecuteNonQuery();
                return;
            }

            // This check is what makes the migration run only once; after a rebuild the new table
            // carries the index and every later start returns here.
            if (HasCompositeUnique(conn)) return;

            using var cmd = conn.CreateCommand();

            // One transaction wraps the rename, create, fill-in, copy and drop, so a failure at
            // any step leaves the original Dss table untouched.
            using var tx = conn.BeginTransaction();
            cmd.Transaction = tx;

            try
            {
                // Renaming first frees the name Dss for the new table while keeping the old rows
                // readable as Dss_old.
                cmd.CommandText = "ALTER TABLE Dss RENAME TO Dss_old;";
                cmd.ExecuteNonQuery();

                cmd.CommandText = @"
                                        CREATE TABLE Dss (
                                            id INTEGER PRIMARY KEY AUTOINCREMENT,
                                            name TEXT,
                                            contact TEXT,
                                            department TEXT,
                                            type TEXT,
                                            registered INTEGER NOT NULL DEFAULT 0,
                                            dssgroup TEXT,
                                            loginuser TEXT NOT NULL,
                                            dtmf TEXT,
                                            UNIQUE (loginuser, contact)
                                     );";
                cmd.ExecuteNonQuery();

                // The new table makes loginuser NOT NULL, so blank or null owners are filled in
                // before the copy. This runs during construction, when the login name may still be
                // null, in which case the empty string is used.
                cmd.CommandText = "UPDATE Dss_old SET loginuser = @loginuser  WHERE loginuser IS NULL OR TRIM(loginuser) = '';";
                cmd.Parameters.AddWithValue("@loginuser", Login.loginUserName ?? "");
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();

                // Ids are copied as they are, so rows keep their identity. If the old table holds
                // two rows with the same user and number, this insert breaks the new unique key
                // and the whole migration rolls back.
                cmd.CommandText = @"
                                    INSERT INTO Dss
                                    (id, name, contact, department, type, registered, dssgroup, loginuser, dtmf)
                                    SELECT
                                    id, name, contact, department, type, registered, dssgroup, loginuser, dtmf
                                    FROM Dss_old;";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DROP TABLE Dss_old;";
                cmd.ExecuteNonQuery();

                // Only after the commit is Dss_old gone and the new table with the composite key
                // in place.
                tx.Commit();
            }
            catch
            {
                // Rolling back restores the original table, and the rethrow lets the caller log
                // the failure.
                tx.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Asks SQLite's catalog whether a table with this exact name exists. An error is logged
        /// and reported as false, which sends the schema methods down their CREATE TABLE path.
        /// </summary>
        private static bool TableExists(SQLiteConnection conn, string tableName)
        {
            try
            {
                // SQLite catalog for tables
                using var cmd = conn.CreateCommand();
                cmd.CommandText =
                    "SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = @name;";
                cmd.Parameters.AddWithValue("@name", tableName);
                // ExecuteScalar returns null when the catalog query returns no row, which is what
                // makes this a plain yes/no test.
                return cmd.ExecuteScalar() != null;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in checking TableExists for tablename:{0}, Error:{1}", tableName, ex));
                return false;
            }
        }
        /// <summary>
        /// The Contacts version of HasCompositeUnique: true at the first index on Contacts that
        /// covers both directoryuser and contact.
        /// </summary>
        private static bool HasContactsCompositeUnique(SQLiteConnection conn)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "PRAGMA index_list('Contacts');";

            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                string idxName = r["name"].ToString();

                using var ic = conn.CreateCommand();
                ic.CommandText = $"PRAGMA index_info('{idxName}')";

                bool hasDirUser = false, hasContact = false;

                using var r2 = ic.ExecuteReader();
                while (r2.Read())
                {
                    string col = r2["name"].ToString();
                    if (col == "directoryuser") hasDirUser = true;
                    if (col == "contact") hasContact = true;
                }

                if (hasDirUser && hasContact)
                {
                    return true; // composite unique present
                }
                    
            }

            return false;
        }

        /// <summary>
        /// Brings Contacts to the layout with UNIQUE (directoryuser, contact) that the contact
        /// upserts depend on. It creates a missing table, leaves an already keyed table alone, and
        /// rebuilds any other table in one transaction. Every failure is logged and rethrown.
        /// </summary>
        public static void EnsureContactsSchemaUpToDate(SQLiteConnection conn)
        {
            try
            {
                if (!TableExists(conn, "Contacts"))
                {
                    using var createCmd = conn.CreateCommand();
                    createCmd.CommandText = @"CREATE TABLE Contacts (
                                        id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        name TEXT NOT NULL,
                                        contact TEXT NOT NULL,
                                        status TEXT,
                                        contactip TEXT,
                                        expires TEXT,
                                        department TEXT,
                                        directorytype TEXT NOT NULL,
                                        directoryuser TEXT NOT NULL,
                                        isdss INTEGER NOT NULL DEFAULT 0,
                                        UNIQUE (directoryuser, contact)
                                    );";
                    createCmd.ExecuteNonQuery();
                    return;
                }

                // After one successful rebuild the new table carries the index, so later starts
                // stop here.
                if (HasContactsCompositeUnique(conn)) return;

                // Need migration (rebuild table with composite unique)
                using var cmd = conn.CreateCommand();

                // The transaction makes the rename, create, fill-in, copy and drop all-or-nothing.
                using var tx = conn.BeginTransaction();
                cmd.Transaction = tx;

                try
                {
                    // Rename old table
                    cmd.CommandText = "ALTER TABLE Contacts RENAME TO Contacts_old;";
                    cmd.ExecuteNonQuery();

                    // Create new table schema
                    cmd.CommandText = @"CREATE TABLE Contacts (
                                            id INTEGER PRIMARY KEY AUTOINCREMENT,
                                            name TEXT NOT NULL,
                                            contact TEXT NOT NULL,
                                            status TEXT,
                                            contactip TEXT,
                                            expires TEXT,
                                            department TEXT,
                                            directorytype TEXT NOT NULL,
                                            directoryuser TEXT NOT NULL,
                                            isdss INTEGER NOT NULL DEFAULT 0,
                                            UNIQUE (directoryuser, contact)
                                        );";
                    cmd.ExecuteNonQuery();

                    // Blank or null owners become the literal 'default' here, unlike Dss, which
                    // takes the current login name. The fill-in is needed because directoryuser is
                    // NOT NULL in the new table.
                    cmd.CommandText = @"UPDATE Contacts_old
                                        SET directoryuser = 'default'
                                        WHERE directoryuser IS NULL OR TRIM(directoryuser) = '';";
                    cmd.ExecuteNonQuery();

                    // Copy data over
                    cmd.CommandText = @"INSERT INTO Contacts(id, name, contact, status, contactip, expires, department,directorytype, directoryuser, isdss)
                                      SELECT id, name, contact, status, contactip, expires, department,directorytype, directoryuser, isdss  FROM Contacts_old;";
                    // name, contact and directorytype are also NOT NULL in the new table. An old
                    // row with null in any of them, or two rows with the same owner and number,
                    // fails this copy and rolls the migration back.
                    cmd.ExecuteNonQuery();

                    // Drop old table
                    cmd.CommandText = "DROP TABLE Contacts_old;";
                    cmd.ExecuteNonQuery();

                    tx.Commit();
                }
                catch
                {
                    // Rolling back keeps the original Contacts table as it was before the rename.
                    tx.Rollback();
                    log.Info("Not Woking as Expected then Rollback Trancation");
                    throw;
                }
            }
            catch(Exception ex)
            {
                // The error is logged and rethrown again, so InitializeDatabase's catch receives
                // it and skips the remaining table setup.
                log.Error(string.Format("Error EnsureContactsSchemaUpToDate Error:{0}", ex));
                throw;
            }
        }
    }
}
