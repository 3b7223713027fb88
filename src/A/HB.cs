/*
 * Keeps message records in an SQLite database and pages through them. The connection string, every
 * SQL text, parameter name and column name come from GE.A. The constructor can create the tables,
 * grant the built-in Users group modify rights on the database file and a sibling file, and run
 * the command B() runs. The paging method reads a setting value to decide whether the caller's
 * cached page is still current, counts matching rows, clamps page size and number in a caller-held
 * EB, and returns X objects or one OC.NC error entry. The writers change rows and then, in the
 * same transaction, store the current tick count under the same setting key, so the next paging
 * call sees a changed value and reloads.
 */
namespace A {
    using System;
    using System.Collections;
    using System.Data.SQLite;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    public class HB {
        /// <summary>
        /// Negative values for the page argument of the paging method. D, E and F change how it
        /// behaves there, and positive values are page numbers.
        /// </summary>
        public const long dr = -1L;
        public const long ds = -2L;
        public const long dt = -3L;
        public const long D = -4L;
        public const long E = -5L;
        public const long F = -6L;
        /// <summary>
        /// Built once in the constructor. Only its suffix differs, depending on createDatabase, and
        /// every method opens its own connection from it.
        /// </summary>
        private string connectionString;
        /// <summary>
        /// Locked for the whole of the paging method, so two paging calls never share the ref EB
        /// state at the same time.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Status filter for the paging method. A adds no status condition, B and C each pick their
        /// own fragment, and D or any other value falls to the default fragment.
        /// </summary>
        public enum DB {
            A,
            B,
            C,
            D
        }
        /// <summary>
        /// Paging state that the caller keeps between calls and passes by ref. dw and B hold the
        /// lowest and highest co on the last loaded page, and C the highest cp seen. dx holds the
        /// last setting value read, D the matching row count, E the 1-based current page, F the
        /// page count and G the page size. C is only ever raised, never reset, so it stays at the
        /// highest cp across all calls on one EB.
        /// </summary>
        public class EB {
            public long dw = long.MaxValue;
            public long B = long.MinValue;
            public long C = long.MinValue;
            public string dx = "";
            public long D;
            public long E = 1L;
            public long F;
            public long G = 100L;
            public EB() {
            }
            
            /// <summary>
            /// Copies field by field into a new EB. Every field is a long or an immutable string,
            /// so changes to the copy never reach this instance.
            /// </summary>
            public HB.EB A()
            {
                HB.EB copy = new HB.EB();
                copy.dw = this.dw;
                copy.B = this.B;
                copy.C = this.C;
                copy.dx = this.dx;
                copy.D = this.D;
                copy.E = this.E;
                copy.F = this.F;
                copy.G = this.G;
                return copy;
            }
        }
        
        public class FB {
            public string A = "";
            public string B = "";
            public long dy = -1;
            public string C = "";
            public string D = "";
            public string E = "";
            public string F = "";
            public string G = "";
            public DateTime dz = DateTime.MaxValue;
            public FB() {
            }
        }
        
        public class GB {
            public MessageQueue.X A;
            public MessageQueue.X B;
            public GB() {
            }
        }
        /// <summary>
        /// Only sets the connection string when createDatabase is false. When it is true, it also
        /// builds the schema, adjusts file permissions and runs B(). Permission and B() failures
        /// are logged through logger and never thrown, but a failure in CreateTables still escapes.
        /// </summary>
        public HB(string databaseFile, OC logger, bool createDatabase) {
            // The sibling file is the database path with a suffix from GE.A appended. Its
            // permissions are adjusted below, but nothing here creates it.
            string relatedFile = databaseFile + GE.A(25081);
            if (!createDatabase) {
                this.connectionString = GE.A(2145) + databaseFile + GE.A(2211);
            }
            else {
                this.connectionString = GE.A(2145) + databaseFile + GE.A(2170);
                // Tested before CreateTables, because opening a connection there may create the
                // file. The Users rule on the database file is therefore added only when this call
                // brought the file into being.
                bool isNewFile = !File.Exists(databaseFile);
                this.CreateTables();
                if (isNewFile) {
                    try {
                        FileSecurity databaseSecurity = File.GetAccessControl(databaseFile);
                        databaseSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));
                        File.SetAccessControl(databaseFile, databaseSecurity);
                    }
                    catch (Exception ex) {
                        logger.A(DateTime.Now, OC.C, ex.Message, ex.ToString());
                    }
                }
                // Runs on every creating construction, whether or not the database was new. If the
                // sibling file is absent, File.GetAccessControl throws and the error is only
                // logged.
                try {
                    FileSecurity relatedSecurity = File.GetAccessControl(relatedFile);
                    relatedSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));
                    File.SetAccessControl(relatedFile, relatedSecurity);
                }
                catch (Exception ex) {
                    logger.A(DateTime.Now, OC.C, ex.Message, ex.ToString());
                }
                try {
                    this.B();
                }
                catch (Exception ex) {
                    logger.A(DateTime.Now, OC.C, ex.Message, ex.ToString());
                }
            }
        }
        
        /// <summary>
        /// Returns one page of X rows matching the filters, or null when page is E and the setting
        /// value still equals pageInfo.dx, meaning nothing changed since the caller last loaded.
        /// Empty filter strings mean no filter. Errors come back as a list holding one OC.NC. The
        /// count query and the row query are built separately but use the same filter and status
        /// fragments, and both run in one transaction.
        /// </summary>
        public ArrayList A(long page, string recipientFilter, string senderFilter, HB.DB statusFilter, ref HB.EB pageInfo) {
            ArrayList result = null;
            string whereClause = "";
            string statusCondition = "";
            long offset = 0L;
            // Stays true unless page is E and the stored setting matches pageInfo.dx. Only then is
            // the whole count and row load skipped.
            bool reload = true;
            Monitor.Enter(this.syncRoot);
            try {
                try {
                    using (SQLiteConnection connection = new SQLiteConnection(this.connectionString)) {
                        this.OpenConnection(connection);
                        using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                            using (SQLiteCommand command = connection.CreateCommand()) {
                                try {
                                    command.CommandText = GE.A(926);
                                    command.Parameters.AddWithValue(GE.A(1056), GE.A(48274));
                                    using (SQLiteDataReader settingReader = command.ExecuteReader()) {
                                        if (settingReader.Read()) {
                                            // A changed value is copied into pageInfo.dx, so the
                                            // next E call compares against the value just read.
                                            if ((string)settingReader[GE.A(8423)] == pageInfo.dx) {
                                                if (page == E) {
                                                    reload = false;
                                                }
                                            }
                                            else {
                                                pageInfo.dx = (string)settingReader[GE.A(8423)];
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex) {
                                    OC.NC error = new OC.NC();
                                    error.A = DateTime.Now;
                                    error.jx = OC.C;
                                    error.B = ex.Message;
                                    error.C = ex.ToString();
                                    result = new ArrayList();
                                    result.Add(error);
                                }
                                if (reload) {
                                    result = new ArrayList();
                                    // Picks only the status fragment here. It is joined to the
                                    // count query with GE.A(8815) when there is no filter and
                                    // GE.A(48630) otherwise.
                                    if (statusFilter != HB.DB.A) {
                                        switch (statusFilter) {
                                            case HB.DB.B:
                                                statusCondition = GE.A(48313);
                                                break;
                                            case HB.DB.C:
                                                statusCondition = GE.A(48348);
                                                break;
                                            default:
                                                statusCondition = GE.A(48417);
                                                break;
                                        }
                                    }
                                    command.Parameters.Clear();
                                    // The four branches cover no filter, both filters, recipient
                                    // only and sender only. Each branch binds only the parameters
                                    // its query text uses.
                                    if (recipientFilter == "" && senderFilter == "") {
                                        command.CommandText = GE.A(48450);
                                        if (statusCondition != "") {
                                            command.CommandText += GE.A(8815) + statusCondition;
                                        }
                                    }
                                    else if (recipientFilter != "" && senderFilter != "") {
                                        command.CommandText = GE.A(48450) + GE.A(10295);
                                        if (statusCondition != "") {
                                            command.CommandText += GE.A(48630) + statusCondition;
                                        }
                                        command.Parameters.AddWithValue(GE.A(8966), recipientFilter);
                                        command.Parameters.AddWithValue(GE.A(9139), senderFilter);
                                    }
                                    else if (recipientFilter != "") {
                                        command.CommandText = GE.A(48513);
                                        if (statusCondition != "") {
                                            command.CommandText += GE.A(48630) + statusCondition;
                                        }
                                        command.Parameters.AddWithValue(GE.A(8966), recipientFilter);
                                    }
                                    else if (senderFilter != "") {
                                        command.CommandText = GE.A(48641);
                                        if (statusCondition != "") {
                                            command.CommandText += GE.A(48630) + statusCondition;
                                        }
                                        command.Parameters.AddWithValue(GE.A(9139), senderFilter);
                                    }
                                    // The scalar result of the count query becomes the total that
                                    // F is derived from.
                                    pageInfo.D = (long)command.ExecuteScalar();
                                    command.Parameters.Clear();
                                    // Clamps the caller's page size to 10 through 1000 before it
                                    // is used. A G of 5 becomes 10, and one of 5000 becomes 1000.
                                    if (pageInfo.G < 10L) {
                                        pageInfo.G = 10L;
                                    }
                                    if (pageInfo.G > 1000L) {
                                        pageInfo.G = 1000L;
                                    }
                                    // Rounds up. With D = 95 and G = 10, F is 9 and the remainder
                                    // 5 raises it to 10. With D = 0, F is 0 here and is raised to
                                    // 1 at the end.
                                    pageInfo.F = pageInfo.D / pageInfo.G;
                                    if (pageInfo.D % pageInfo.G > 0L) {
                                        pageInfo.F++;
                                    }
                                    // Rebuilt from scratch for the row query. The status fragment
                                    // is prefixed with GE.A(8815) when no filter fragment came
                                    // first and with GE.A(48630) otherwise.
                                    if (recipientFilter != "" && senderFilter != "") {
                                        whereClause = GE.A(10295);
                                    }
                                    else if (recipientFilter != "") {
                                        whereClause = GE.A(10408);
                                    }
                                    else if (senderFilter != "") {
                                        whereClause = GE.A(10463);
                                    }
                                    if (statusFilter != HB.DB.A) {
                                        if (whereClause == "") {
                                            whereClause += GE.A(8815);
                                        }
                                        else {
                                            whereClause += GE.A(48630);
                                        }
                                        switch (statusFilter) {
                                            case HB.DB.B:
                                                whereClause += GE.A(48313);
                                                break;
                                            case HB.DB.C:
                                                whereClause += GE.A(48348);
                                                break;
                                            default:
                                                whereClause += GE.A(48417);
                                                break;
                                        }
                                    }
                                    // E and F keep the current page. Any other value, including D
                                    // and the other negative constants, is stored and then clamped
                                    // below. For example, D (-4) becomes page 1, so D loads the
                                    // first page, and page 50 with F = 10 becomes 10.
                                    if (page != E && page != F) {
                                        pageInfo.E = page;
                                    }
                                    if (pageInfo.E > pageInfo.F) {
                                        pageInfo.E = pageInfo.F;
                                    }
                                    // Also covers F = 0. E is first lowered to 0 and then raised
                                    // to 1, so the offset is never negative.
                                    if (pageInfo.E < 1L) {
                                        pageInfo.E = 1L;
                                    }
                                    // The offset for page E of size G. With E = 3 and G = 25, rows
                                    // are skipped from 50 onward.
                                    offset = (pageInfo.E - 1L) * pageInfo.G;
                                    command.CommandText = GE.A(48766) + whereClause + GE.A(48813);
                                    // Both filter values are always bound here, even when
                                    // whereClause refers to only one or neither of them.
                                    command.Parameters.AddWithValue(GE.A(8966), recipientFilter);
                                    command.Parameters.AddWithValue(GE.A(9139), senderFilter);
                                    command.Parameters.AddWithValue(GE.A(9385), pageInfo.G);
                                    command.Parameters.AddWithValue(GE.A(9402), offset);
                                    using (SQLiteDataReader messageReader = command.ExecuteReader()) {
                                        if (messageReader.HasRows) {
                                            // For E, dw is not reset, so it can only go lower and
                                            // keeps the lowest co seen across refreshes of the
                                            // same page. Other calls start it afresh, while B is
                                            // always recomputed for this page. None of the three
                                            // is touched when the page has no rows.
                                            if (page != E) {
                                                pageInfo.dw = long.MaxValue;
                                            }
                                            pageInfo.B = long.MinValue;
                                            while (messageReader.Read()) {
                                                MessageQueue.X message = this.ReadMessage(messageReader);
                                                if (message.cp > pageInfo.C) {
                                                    pageInfo.C = message.cp;
                                                }
                                                if (message.co > pageInfo.B) {
                                                    pageInfo.B = message.co;
                                                }
                                                if (message.co < pageInfo.dw) {
                                                    pageInfo.dw = message.co;
                                                }
                                                // D inserts each row at the front, so the list comes
                                                // back in the reverse of the query's order.
                                                if (page == D) {
                                                    result.Insert(0, message);
                                                }
                                                else {
                                                    result.Add(message);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            transaction.Commit();
                        }
                    }
                }
                catch (Exception ex) {
                    OC.NC error = new OC.NC();
                    error.A = DateTime.Now;
                    error.jx = OC.C;
                    error.B = ex.Message;
                    error.C = ex.ToString();
                    result = new ArrayList();
                    result.Add(error);
                }
                // Ensures the caller never sees a page count below 1, even after an error or an
                // empty result.
                if (pageInfo.F < 1L) {
                    pageInfo.F = 1L;
                }
            }
            finally {
                Monitor.Exit(this.syncRoot);
            }
            
            return result;
        }
        
        /// <summary>
        /// Inserts every X in messages in one transaction, then stores the current tick count under
        /// the setting key. Any failure before Commit leaves all the inserts undone. J is
        /// overwritten on the caller's own objects.
        /// </summary>
        public void A(ArrayList messages) {
            using (SQLiteConnection connection = new SQLiteConnection(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        int index = 0;
                        while (index < messages.Count) {
                            MessageQueue.X message = (MessageQueue.X)messages[index];
                            // J is rebuilt from ci addresses joined with GE.A(25073). When cj has
                            // entries, GE.A(48926) is appended and then the cj addresses follow. A
                            // separator goes before each cj address only when IG.A(J, GE.A(48926))
                            // returns false.
                            message.J = "";
                            if (message.ci.Count > 0) {
                                foreach (MessageQueue.W address in message.ci) {
                                    if (message.J != "") {
                                        message.J += GE.A(25073);
                                    }
                                    message.J += address.A;
                                }
                            }
                            if (message.cj.Count > 0) {
                                message.J += GE.A(48926);
                                foreach (MessageQueue.W address in message.cj) {
                                    if (message.J != "") {
                                        if (!IG.A(message.J, GE.A(48926))) {
                                            message.J += GE.A(25073);
                                        }
                                    }
                                    message.J += address.A;
                                }
                            }
                            command.CommandText = GE.A(48929);
                            // The first bound value is the current tick count as text. Rows
                            // inserted in one call can therefore get equal or different values,
                            // depending on clock resolution.
                            command.Parameters.AddWithValue(GE.A(1295), DateTime.Now.Ticks.ToString());
                            command.Parameters.AddWithValue(GE.A(13646), message.cg);
                            command.Parameters.AddWithValue(GE.A(13671), message.B);
                            command.Parameters.AddWithValue(GE.A(13692), message.C);
                            command.Parameters.AddWithValue(GE.A(13717), message.D);
                            command.Parameters.AddWithValue(GE.A(13742), message.ch);
                            command.Parameters.AddWithValue(GE.A(13769), message.F);
                            command.Parameters.AddWithValue(GE.A(13784), message.G);
                            command.Parameters.AddWithValue(GE.A(8966), message.J);
                            command.Parameters.AddWithValue(GE.A(13803), message.K);
                            command.Parameters.AddWithValue(GE.A(9139), message.M);
                            command.Parameters.AddWithValue(GE.A(26973), message.N);
                            command.Parameters.AddWithValue(GE.A(13828), message.E);
                            command.Parameters.AddWithValue(GE.A(13851), message.ck);
                            command.Parameters.AddWithValue(GE.A(13870), message.O);
                            command.Parameters.AddWithValue(GE.A(13941), message.cm);
                            command.Parameters.AddWithValue(GE.A(13964), message.P);
                            command.Parameters.AddWithValue(GE.A(13987), message.S);
                            command.Parameters.AddWithValue(GE.A(14012), message.Q);
                            command.Parameters.AddWithValue(GE.A(14033), message.R);
                            command.Parameters.AddWithValue(GE.A(13891), message.V);
                            command.Parameters.AddWithValue(GE.A(27119), message.cr);
                            // ct is stored as its tick count in text form.
                            command.Parameters.AddWithValue(GE.A(27138), message.ct.Ticks.ToString());
                            command.ExecuteNonQuery();
                            index++;
                        }
                        // Runs after all inserts and before Commit, so a reader never sees the new
                        // setting value without the new rows. A later paging call with E then
                        // finds dx out of date and reloads.
                        command.CommandText = GE.A(14516);
                        command.Parameters.AddWithValue(GE.A(1056), GE.A(48274));
                        command.Parameters.AddWithValue(GE.A(1318), DateTime.Now.Ticks.ToString());
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }
        
        /// <summary>
        /// Maps the current reader row onto a new X. Every column except GE.A(15801) is cast
        /// directly, so a NULL in any of them throws InvalidCastException. In the paging method
        /// that becomes the single OC.NC error entry.
        /// </summary>
        MessageQueue.X ReadMessage(SQLiteDataReader reader) {
            MessageQueue.X message = new MessageQueue.X();
            message.co = (long)reader[GE.A(7306)];
            message.cg = (string)reader[GE.A(15633)];
            message.B = (string)reader[GE.A(15656)];
            message.C = (string)reader[GE.A(15675)];
            message.E = (string)reader[GE.A(15698)];
            message.M = (string)reader[GE.A(15719)];
            message.N = (string)reader[GE.A(33400)];
            message.J = (string)reader[GE.A(15742)];
            message.K = (string)reader[GE.A(15761)];
            message.ck = (DateTime)reader[GE.A(15784)];
            // A NULL in this column becomes DateTime.MaxValue instead of throwing.
            if (!reader.IsDBNull(reader.GetOrdinal(GE.A(15801)))) {
                message.cl = (DateTime)reader[GE.A(15801)];
            }
            else {
                message.cl = DateTime.MaxValue;
            }
            message.O = (string)reader[GE.A(15824)];
            message.D = (string)reader[GE.A(15889)];
            message.F = (string)reader[GE.A(15937)];
            message.G = (string)reader[GE.A(15950)];
            message.cm = (long)reader[GE.A(15967)];
            message.P = (string)reader[GE.A(15988)];
            message.S = (string)reader[GE.A(16009)];
            message.Q = (string)reader[GE.A(16032)];
            message.R = (string)reader[GE.A(16051)];
            message.cp = (long)reader[GE.A(16070)];
            message.T = (string)reader[GE.A(15843)];
            message.cr = (long)reader[GE.A(50125)];
            // Rebuilds ct from a stored tick count, the inverse of storing ticks on insert.
            message.ct = new DateTime((long)reader[GE.A(30708)]);
            return message;
        }
        
        /// <summary>
        /// Runs one command whose text is GE.A(50142), then criteria, then GE.A(12155). criteria
        /// becomes part of the statement itself, so it must be valid SQL at that place. It runs
        /// outside a transaction and does not touch the setting key.
        /// </summary>
        public void A(string criteria) {
            SQLiteConnection connection;
            SQLiteCommand command;
            using (connection = new SQLiteConnection(this.connectionString)) {
                this.OpenConnection(connection);
                using (command = connection.CreateCommand()) {
                    command.CommandText = GE.A(50142) + criteria + GE.A(12155);
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Runs the GE.A(50213) command once per id, with the id bound to GE.A(13891), the name
        /// bound to X.V on insert. It then stores the current tick count under the setting key. All
        /// of this happens in one transaction, so a failure undoes every id.
        /// </summary>
        public void B(ArrayList messageIds) {
            using (SQLiteConnection connection = new SQLiteConnection(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        command.CommandText = GE.A(50213);
                        // Each item is cast to string by the foreach, so a non-string entry throws
                        // before Commit.
                        foreach (string messageId in messageIds) {
                            command.Parameters.AddWithValue(GE.A(13891), messageId);
                            command.ExecuteNonQuery();
                        }
                        command.CommandText = GE.A(14516);
                        command.Parameters.AddWithValue(GE.A(1056), GE.A(48274));
                        command.Parameters.AddWithValue(GE.A(1318), DateTime.Now.Ticks.ToString());
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }
        
        /// <summary>
        /// Runs GE.A(50318) and stores the current tick count under the setting key in one
        /// transaction. After Commit, on a new connection, it runs GE.A(1972), the same command as
        /// B(). Because of this order, that last command always runs outside the transaction.
        /// </summary>
        public void A() {
            SQLiteConnection connection;
            SQLiteCommand command;
            using (connection = new SQLiteConnection(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                    using (command = connection.CreateCommand()) {
                        command.CommandText = GE.A(50318);
                        command.ExecuteNonQuery();
                        command.CommandText = GE.A(14516);
                        command.Parameters.AddWithValue(GE.A(1056), GE.A(48274));
                        command.Parameters.AddWithValue(GE.A(1318), DateTime.Now.Ticks.ToString());
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            
            using (connection = new SQLiteConnection(this.connectionString)) {
                this.OpenConnection(connection);
                using (command = connection.CreateCommand()) {
                    command.CommandText = GE.A(1972);
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Runs GE.A(1972) on a fresh connection with no transaction. The constructor calls it
        /// after schema creation, and A() calls the same command after its commit.
        /// </summary>
        public void B() {
            SQLiteConnection connection;
            using (connection = new SQLiteConnection(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.CommandText = GE.A(1972);
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Every method opens its connections here, so the GE.A(19200) command always runs on a new
        /// connection before any other command or transaction.
        /// </summary>
        void OpenConnection(SQLiteConnection connection) {
            connection.Open();
            using (SQLiteCommand command = connection.CreateCommand()) {
                command.CommandText = GE.A(19200);
                command.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Runs four schema commands, then reads the setting stored under GE.A(1985). If no row was
        /// found or its value was empty, it inserts that setting with the current tick count. All
        /// of this happens in one transaction.
        /// </summary>
        void CreateTables() {
            string settingValue = "";
            using (SQLiteConnection connection = new SQLiteConnection(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteTransaction transaction = connection.BeginTransaction()) {
                    using (SQLiteCommand command = connection.CreateCommand()) {
                        command.CommandText = GE.A(50361);
                        command.ExecuteNonQuery();
                        command.CommandText = GE.A(51369);
                        command.ExecuteNonQuery();
                        command.CommandText = GE.A(51549);
                        command.ExecuteNonQuery();
                        command.CommandText = GE.A(23550);
                        command.ExecuteNonQuery();
                        command.CommandText = GE.A(23716);
                        command.Parameters.AddWithValue(GE.A(23833), GE.A(1985));
                        using (SQLiteDataReader reader = command.ExecuteReader()) {
                            if (reader.Read()) {
                                settingValue = (string)reader[GE.A(8423)];
                            }
                        }
                        // settingValue stays empty when the reader found no row, so the insert
                        // normally happens only on first creation.
                        if (settingValue == "") {
                            command.CommandText = GE.A(23842);
                            // Cleared before the key is bound again, because the reader's
                            // parameter is still on the command and adding the same name twice
                            // would duplicate it.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue(GE.A(23833), GE.A(1985));
                            command.Parameters.AddWithValue(GE.A(23986), DateTime.Now.Ticks.ToString());
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }
    }
}
