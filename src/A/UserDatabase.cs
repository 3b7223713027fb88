/*
 * Reads user and list data from a SQLite file whose path is given at construction. Each method
 * opens its own connection and runs one query. The connection string, SQL, parameter names and
 * column names all come from StringTable offsets. Matching rows are mapped into the result. Every
 * exception is swallowed, so callers get null, an empty list or an empty string instead of an
 * error.
 */
using System.Collections;
using System.Data.SQLite;

namespace A {
    public class UserDatabase {
        private string databasePath;
        public UserDatabase(string path) { databasePath = path; }
        public UserRecord GetUser(string key) {
            UserRecord user = null;
            // The path sits between the same two table strings in every method, so all queries hit
            // one database file.
            try { using (SQLiteConnection connection = new SQLiteConnection(StringTable.Get(2132) + databasePath + StringTable.Get(6909))) {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.CommandText = StringTable.Get(6974);
                    // The key is bound as a parameter rather than concatenated into the SQL text.
                    command.Parameters.AddWithValue(StringTable.Get(7091), key);
                    using (SQLiteDataReader reader = command.ExecuteReader()) {
                        // Only the first matching row is used, and with no match user stays null.
                        // If a string cast throws after the record is created, the catch returns
                        // the partly filled record.
                        if (reader.Read()) { user = new UserRecord();
                            user.First = (string)reader[StringTable.Get(7118)];
                            user.Second = (string)reader[StringTable.Get(7143)];
                            user.Third = (string)reader[StringTable.Get(7168)];
                            user.Fourth = (string)reader[StringTable.Get(7177)];
                        }
                    }
                }
            } } catch(System.Exception){}

            return user;
        }
        // Get list of users
        public ArrayList GetUsers() {
            ArrayList users;
            // Init variables
            users = new ArrayList();
            UserListItem item;

            try { using (SQLiteConnection connection = new SQLiteConnection(StringTable.Get(2132) + databasePath + StringTable.Get(6909))) {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.CommandText = StringTable.Get(7192);
                    using (SQLiteDataReader reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            item = new UserListItem();
                            // Id is cast to long, which matches how System.Data.SQLite returns
                            // INTEGER columns.
                            item.Id = (long)reader[StringTable.Get(7293)];
                            item.Name = (string)reader[StringTable.Get(7298)];
                            item.Value = (string)reader[StringTable.Get(7307)];
                            // Items are added as they are read, so a failure partway through
                            // returns the rows gathered so far.
                            users.Add(item);
                        }
                    }
                }
            } } catch(System.Exception){}

            return users;
        }
        public class UserRecord {
          
            public string First = "";
            public string Second = "";
            public string Third = "";
            public string Fourth = "";
        }
        public class UserListItem {
            
            public long Id = -1;
            public string Name = "";
            public string Value = "";
  
            /// <summary>
            /// Returning Name means anything that shows an item as text displays its name.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }


        /// <summary>
        /// Looks up one row by key and returns the same column that GetUsers reads into Value. The
        /// result is an empty string when nothing matches or on any error.
        /// </summary>
        public string GetListValue(string key) {
            string result = "";

            try { using (SQLiteConnection connection = new SQLiteConnection(StringTable.Get(2132) + databasePath + StringTable.Get(6909))) {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.CommandText = StringTable.Get(7320);
                    command.Parameters.AddWithValue(StringTable.Get(7429), key);
                    using (SQLiteDataReader reader = command.ExecuteReader()) {
                        if (reader.Read()) {
                            result = (string)reader[StringTable.Get(7307)];
                        }
                    }
                }
            } } catch(System.Exception){}

            return result;
        }

         /// <summary>
         /// Follows the GetListValue pattern and reuses its parameter name, but uses a different
         /// query and result column.
         /// </summary>
         public string GetValue(string key) {
            string result = "";
            try { using (SQLiteConnection connection = new SQLiteConnection(StringTable.Get(2132) + databasePath + StringTable.Get(6909))) {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand()) {
                    command.CommandText = StringTable.Get(7440);
                    command.Parameters.AddWithValue(StringTable.Get(7429), key);
                    using (SQLiteDataReader reader = command.ExecuteReader()) {
                        if (reader.Read()) {
                            result = (string)reader[StringTable.Get(7541)];}
                    }
                }
            } } catch(System.Exception){}
            return result;}
    }
}
