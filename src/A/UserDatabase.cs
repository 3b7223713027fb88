using System.Collections;
using System.Data.SQLite;

namespace A {
    public class UserDatabase {
        private string databasePath;
        public UserDatabase(string path) { databasePath = path; }
        /// <summary>
        /// Returns null both when no row matches the key and when any exception occurs, so callers
        /// cannot tell the two apart.
        /// </summary>
        public UserRecord GetUser(string key) {
            UserRecord user = null;
            try { using (SQLiteConnection connection = MH.A(QG.A(StringTable.Get(2132), databasePath, StringTable.Get(6909)))) {
                KH.A(connection);
                using (SQLiteCommand command = LH.A(connection)) {
                    JH.A(command, StringTable.Get(6974));
                    HH.A(IH.A(command), StringTable.Get(7091), key);
                    using (SQLiteDataReader reader = GH.A(command)) {
                        // Only the first matching row is read. Any further rows are ignored.
                        if (ZH.A(reader)) { user = new UserRecord();
                            user.First = (string)AI.A(reader, StringTable.Get(7118));
                            user.Second = (string)AI.A(reader, StringTable.Get(7143));
                            user.Third = (string)AI.A(reader, StringTable.Get(7168));
                            user.Fourth = (string)AI.A(reader, StringTable.Get(7177));
                        }
                    }
                }
            } } catch(System.Exception ex){string message = VG.A(ex);}

            return user;
        }
        // Get list of users
        public ArrayList GetUsers() {
            ArrayList users;
            // Init variables
            users = OH.A();
            UserListItem item;

            try { using (SQLiteConnection connection = MH.A(QG.A(StringTable.Get(2132), databasePath, StringTable.Get(6909)))) {
                KH.A(connection);
                using (SQLiteCommand command = LH.A(connection)) {
                    JH.A(command, StringTable.Get(7192));
                    using (SQLiteDataReader reader = GH.A(command)) {
                        while (ZH.A(reader)) {
                            item = new UserListItem();
                            item.Id = (long)AI.A(reader, StringTable.Get(7293));
                            item.Name = (string)AI.A(reader, StringTable.Get(7298));
                            item.Value = (string)AI.A(reader, StringTable.Get(7307));
                            // Items are added in reader order. No duplicate check is made.
                            int index = NH.A(users, item);
                        }
                    }
                }
            } } catch(System.Exception ex){string message = VG.A(ex);}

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
            /// Lets list controls show the name directly when items are bound.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }


        /// <summary>
        /// Returns an empty string when no row matches or on any error. Only the first row is used.
        /// </summary>
        public string GetListValue(string key) {
            string result = "";

            try { using (SQLiteConnection connection = MH.A(QG.A(StringTable.Get(2132), databasePath, StringTable.Get(6909)))) {
                KH.A(connection);
                using (SQLiteCommand command = LH.A(connection)) {
                    JH.A(command, StringTable.Get(7320));
                    // The key is bound as a parameter rather than joined into the query text.
                    HH.A(IH.A(command), StringTable.Get(7429), key);
                    using (SQLiteDataReader reader = GH.A(command)) {
                        if (ZH.A(reader)) {
                            result = (string)AI.A(reader, StringTable.Get(7307));
                        }
                    }
                }
            } } catch(System.Exception ex){string message = VG.A(ex);}

            return result;
        }

         /// <summary>
         /// Same parameter name and empty-string fallback as GetListValue, but it reads a different
         /// query and column.
         /// </summary>
         public string GetValue(string key) {
            string result = "";
            try { using (SQLiteConnection connection = MH.A(QG.A(StringTable.Get(2132), databasePath, StringTable.Get(6909)))) {
                KH.A(connection);
                using (SQLiteCommand command = LH.A(connection)) {
                    JH.A(command, StringTable.Get(7440));
                    HH.A(IH.A(command), StringTable.Get(7429), key);
                    using (SQLiteDataReader reader = GH.A(command)) {
                        if (ZH.A(reader)) {
                            result = (string)AI.A(reader, StringTable.Get(7541));}
                    }
                }
            } } catch(System.Exception ex){string message = VG.A(ex);}
            return result;}
    }
}
