using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace MessageServer {
    public class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) {}
    }

    public class Settings {
        public Settings() {}

        public class Values {

            public Hashtable Items = new Hashtable();

            public Values() {
                Items = new Hashtable();
            }

            /// <summary>
            /// This reads the child elements of the &lt;d&gt; element as name/text pairs. Malformed
            /// XML or a duplicate name stops parsing silently, keeping whatever was read so far.
            /// </summary>
            public Values(string s) {
                Items = new Hashtable();
                try {
                    System.Xml.XmlTextReader r = new System.Xml.XmlTextReader(new System.IO.StringReader(s));
                    while (r.Read()) {
                        if (r.Name == "d") {
                            int depth = r.Depth;
                            bool readable = r.Read();
                            while (r.Depth != depth) {
                                if (r.Name != "") {
                                    Items.Add(r.Name, r.ReadString());
                                }
                                readable = r.Read();
                            }
                        }
                        bool read = r.Read();
                    }
                } catch {}
            }

            public override string ToString() {

                // An empty table serialises to "", which Merge treats as having no settings.
                if (Items.Count > 0) {
                    System.IO.StringWriter sw1 = new System.IO.StringWriter();
                    System.Xml.XmlTextWriter w = new System.Xml.XmlTextWriter(sw1);
                    w.Formatting = System.Xml.Formatting.Indented;
                    w.WriteStartElement("d");

                    foreach (DictionaryEntry entry in Items) {
                        string k = (string) entry.Key;
                        w.WriteElementString(k, (string) Items[k]);
                    }
                    w.WriteEndElement();
                    w.WriteEndDocument();
                    return sw1.ToString();
                }
                return "";
            }

            /// <summary>
            /// When both strings are non-empty, values from b override those from a with the same
            /// name. If parsing fails, a is returned unchanged.
            /// </summary>
            public static string Merge(string a, string b) {
                if (a == "") {
                    if (b == "") {
                        return "";
                    }
                }
                if (a == "") {
                    if (b != "") {
                        return b;
                    }
                }
                if (a != "") {
                    if (b == "") {
                        return a;
                    }
                }
                Values first, second;
                try {
                    first = new Values(a);
                    second = new Values(b);
                    foreach (string s in second.Items.Keys) {
                        if (first.Items.ContainsKey(s)) {
                            first.Items[s] = second.Items[s];
                        }
                        else {
                            first.Items.Add(s, second.Items[s]);
                        }
                    }
                    return first.ToString();
                }
                catch {
                    return a;
                }
            }
        }
    }
}

namespace MessageServer {
    public sealed class BCrypt {
        private const int DefaultLogRounds = 10;
        private const int BlowfishRounds = 16;
        private const int SaltLength = 16;

        private static readonly uint[] InitialP;

        private static readonly uint[] InitialS;

        private static readonly uint[] MagicText;

        private static readonly char[] Base64Code;

        private static readonly int[] Index64;

        private uint[] pArray;
        private uint[] sBoxes;

        public BCrypt() {}

        public static string HashString(string password) {
            return HashPassword(password);
        }

        public static string HashString(string password, int logRounds) {
            return HashPassword(password, GenerateSalt(logRounds));
        }

        public static string HashPassword(string password) {
            return HashPassword(password, GenerateSalt());
        }

        public static string HashPassword(string password, int logRounds) {
            return HashPassword(password, GenerateSalt(logRounds));
        }

        /// <summary>
        /// The salt string must start with "$2$" or "$2a$", followed by a two-digit cost, a '$' and
        /// 22 salt characters. Anything after that is ignored, which lets a full hash be passed in
        /// as the salt.
        /// </summary>
        public static string HashPassword(string password, string salt) {
            if (password == null) {
                throw new ArgumentNullException("key");
            }

            if (salt == null || salt.Length == 0) {
                throw new ArgumentException("Invalid salt", "salt");
            }

            int offset;
            char minor = '\0';

            if (salt[0] != '$' || salt[1] != '2') {
                throw new FormatException("Invalid salt version");
            }
            if (salt[2] == '$') {
                offset = 3;
            }
            else {
                minor = salt[2];
                if (minor != 'a' || salt[3] != '$') {
                    throw new FormatException("Invalid salt revision");
                }
                offset = 4;
            }

            // The third character after the offset must be the '$' that ends the two-digit cost. A
            // digit there, such as in "$2a$100$", has a code above '$' and is rejected.
            if (salt[offset + 2] > '$') {
                throw new FormatException("Missing salt rounds");
            }

            int rounds = int.Parse(salt.Substring(offset, 2));

            // A bcrypt salt field is always 22 characters starting three places after the offset,
            // right after the two-digit cost and its '$'. For example, "$2a$10$" plus 22
            // characters gives offset 4, cost "10", and the salt at index 7.
            string realSalt = salt.Substring(offset + 3, 22);

            // The 'a' revision appends a terminating zero character before hashing. The password
            // is encoded as UTF-16, so every character contributes two bytes to the key.
            byte[] passwordBytes = Encoding.Unicode.GetBytes(password + (minor >= 'a' ? "\u0000" : ""));

            byte[] saltBytes = DecodeBase64(realSalt, SaltLength);

            BCrypt instance = new BCrypt();

            byte[] hashed = instance.CryptRaw(passwordBytes, saltBytes, rounds);

            StringBuilder sb = new StringBuilder();
            sb.Append("$2");
            if (minor >= 'a') {
                sb.Append(minor);
            }
            sb.AppendFormat("${0:00}$", rounds);
            // The 16 salt bytes encode to 22 characters: five full 3-byte groups make 20, and the
            // leftover byte makes 2 more.
            sb.Append(EncodeBase64(saltBytes, saltBytes.Length));
            // Only 23 of the 24 output bytes are encoded, which is what keeps the hash part at the
            // 31-character length bcrypt uses. Dropping the "- 1" would change every stored hash.
            sb.Append(EncodeBase64(hashed, MagicText.Length * 4 - 1));
            return sb.ToString();
        }

        public static string GenerateSalt(int logRounds) {
            // The cost must be between 4 and 31 inclusive, despite the wording of the message.
            if (logRounds < 4 || logRounds > 31) {
                throw new ArgumentOutOfRangeException("Invalid cost factor: ", logRounds, ", 4 < cost < 31");
            }

            byte[] randomBytes = new byte[SaltLength];

            // The salt comes from a cryptographic RNG rather than System.Random, so salts cannot
            // be predicted.
            var rng = System.Security.Cryptography.RandomNumberGenerator.Create();

            rng.GetBytes(randomBytes);

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("$2a${0:00}$", logRounds);
            sb.Append(EncodeBase64(randomBytes, randomBytes.Length));
            return sb.ToString();
        }

        public static string GenerateSalt() {
            return GenerateSalt(DefaultLogRounds);
        }

        public static bool Verify(string password, string hash) {
            // The stored hash is passed back in as the salt, so its version, cost and salt are
            // reused. A match therefore needs the same password and the same settings. A malformed
            // hash throws here instead of returning false.
            return hash == HashPassword(password, hash);
        }

        /// <summary>
        /// This writes bcrypt-style Base64 with no padding. A trailing group of one or two bytes
        /// emits two or three characters.
        /// </summary>
        private static string EncodeBase64(byte[] data, int length) {
            if (length <= 0 || length > data.Length) {
                throw new ArgumentException("Invalid length", "length");
            }

            int offset = 0;
            StringBuilder sb = new StringBuilder();

            while (offset < length) {
                int c1 = data[offset++] & 0xff;

                sb.Append(Base64Code[(c1 >> 2) & 0x3f]);
                c1 = (c1 & 0x3) << 4;

                if (offset >= length) {
                    sb.Append(Base64Code[c1 & 0x3f]);

                    break;
                }

                int c2 = data[offset++] & 0xff;
                c1 |= (c2 >> 4) & 0xf;
                sb.Append(Base64Code[c1 & 0x3f]);
                c1 = (c2 & 0xf) << 2;

                if (offset >= length) {
                    sb.Append(Base64Code[c1 & 0x3f]);

                    break;
                }

                c2 = data[offset++] & 0xff;
                c1 |= (c2 >> 6) & 0x3;
                sb.Append(Base64Code[c1 & 0x3f]);
                sb.Append(Base64Code[c2 & 0x3f]);
            }
            return sb.ToString();
        }

        private static byte[] DecodeBase64(string encoded, int length) {
            int offset = 0;
            int encodedLength = encoded.Length;
            int count = 0;

            if (length <= 0) {
                throw new ArgumentException("Invalid length", "length");
            }

            StringBuilder sb = new StringBuilder();

            // This decodes the bcrypt alphabet, not standard Base64. Decoding stops at the first
            // character outside the alphabet, or once the requested length is reached. A short or
            // invalid salt yields fewer bytes, and CryptRaw then rejects it by length.
            while (offset < encodedLength - 1 && count < length) {
                int c1 = Char64(encoded[offset++]);
                int c2 = Char64(encoded[offset++]);

                if (c1 == -1 || c2 == -1) {
                    break;
                }

                sb.Append((char) ((c1 << 2) | ((c2 & 0x30) >> 4)));

                if (++count >= length || offset >= encodedLength) {
                    break;
                }

                int c3;
                if ((c3 = Char64(encoded[offset++])) == -1) {
                    break;
                }

                sb.Append((char) (((c2 & 0xf) << 4) | ((c3 & 0x3c) >> 2)));

                if (++count >= length || offset >= encodedLength) {
                    break;
                }

                int c4 = Char64(encoded[offset++]);
                sb.Append((char) (((c3 & 0x03) << 6) | c4));
                count++;
            }

            byte[] result = new byte[count];

            for (offset = 0; offset < count; offset++) {
                result[offset] = (byte) sb[offset];
            }

            return result;
        }

        private static int Char64(char x) {
            // Any character beyond the index table maps to -1, the marker for "not in the
            // alphabet".
            return x < 0 || x >= Index64.Length ? -1 : Index64[x];
        }

        private void Encipher(uint[] block, int offset) {
            uint round, n;
            uint left = block[offset];
            uint right = block[offset + 1];

            left ^= this.pArray[0];

            round = 0;
            // Rounds 1 to 16 are applied two per pass, eight passes in all, and the final word
            // comes from P[17]. The halves are swapped on output, as Blowfish requires.
            while (round <= 14) {
                n = sBoxes[(left >> 24) & 0xff];

                n += sBoxes[0x100 | ((left >> 16) & 0xff)];
                n ^= sBoxes[0x200 | ((left >> 8) & 0xff)];
                n += sBoxes[0x300 | (left & 0xff)];
                right ^= n ^ this.pArray[++round];

                n = sBoxes[(right >> 24) & 0xff];
                n += sBoxes[0x100 | ((right >> 16) & 0xff)];
                n ^= sBoxes[0x200 | ((right >> 8) & 0xff)];
                n += sBoxes[0x300 | (right & 0xff)];
                left ^= n ^ this.pArray[++round];
            }

            block[offset] = right ^ this.pArray[17];
            block[offset + 1] = left;
        }

        private static uint StreamToWord(byte[] data, ref int offset) {
            int i;
            uint word = 0;
            for (i = 0; i < 4; i++) {
                word = (word << 8) | (uint) (data[offset] & 0xff);
                // The offset wraps to the start of the array, so a key or salt shorter than the
                // material needed is repeated cyclically. A zero-length array fails on the first
                // read.
                offset = (offset + 1) % data.Length;
            }
            return word;
        }

        private void InitKey() {
            this.pArray = new uint[InitialP.Length];
            sBoxes = new uint[InitialS.Length];
            Array.Copy(InitialP, 0, this.pArray, 0, InitialP.Length);
            Array.Copy(InitialS, 0, sBoxes, 0, InitialS.Length);
        }

        private void Key(byte[] key) {
            int i, offset = 0;
            int pLength;
            int sLength;
            uint[] block = new uint[2];

            pLength = this.pArray.Length;
            sLength = sBoxes.Length;

            for (i = 0; i < pLength; i++) {
                this.pArray[i] ^= StreamToWord(key, ref offset);
            }

            for (i = 0; i < pLength; i += 2) {
                this.Encipher(block, 0);
                this.pArray[i] = block[0];
                this.pArray[i + 1] = block[1];
            }

            for (i = 0; i < sLength; i += 2) {
                this.Encipher(block, 0);
                sBoxes[i] = block[0];
                sBoxes[i + 1] = block[1];
            }
        }

        /// <summary>
        /// This is the salted key schedule. The key is mixed into P, then the running block absorbs
        /// salt words before each encipher. The order of the P and S fills must not change.
        /// </summary>
        private void EksKey(byte[] salt, byte[] key) {
            int i, keyOffset = 0, saltOffset = 0;
            uint[] block = new uint[2];
            int pLength;
            int sLength;

            pLength = this.pArray.Length;
            sLength = sBoxes.Length;

            for (i = 0; i < pLength; i++) {
                this.pArray[i] ^= StreamToWord(key, ref keyOffset);
            }

            for (i = 0; i < pLength; i += 2) {
                block[0] ^= StreamToWord(salt, ref saltOffset);
                block[1] ^= StreamToWord(salt, ref saltOffset);

                this.Encipher(block, 0);
                this.pArray[i] = block[0];
                this.pArray[i + 1] = block[1];
            }

            for (i = 0; i < sLength; i += 2) {
                block[0] ^= StreamToWord(salt, ref saltOffset);
                block[1] ^= StreamToWord(salt, ref saltOffset);

                this.Encipher(block, 0);
                sBoxes[i] = block[0];
                sBoxes[i + 1] = block[1];
            }
        }

        private byte[] CryptRaw(byte[] password, byte[] salt, int logRounds) {
            uint[] cdata = new uint[MagicText.Length];
            Array.Copy(MagicText, 0, cdata, 0, MagicText.Length);
            int ciphertext_length = cdata.Length;

            if (logRounds < 4 || logRounds > 31) {
                throw new ArgumentException("Invalid cost factor", "logRounds");
            }

            if (salt.Length != SaltLength) {
                throw new ArgumentException("Invalid salt length", "salt");
            }

            // The cost is a base-2 exponent. Cost 10 runs the key/salt loop 1024 times, and cost
            // 31 runs it about 2.1 billion times. Each step up doubles the time taken.
            uint rounds = (uint) Math.Pow(2, logRounds);

            this.InitKey();
            this.EksKey(salt, password);

            int round;
            for (round = 0; round < rounds; round++) {
                // Each round rekeys first with the password and then with the salt. Swapping the
                // order produces different hashes.
                this.Key(password);

                this.Key(salt);
            }

            int i, j;
            // The magic text is enciphered 64 times in place, one 64-bit block at a time.
            for (i = 0; i < 64; i++) {
                for (j = 0; j < (ciphertext_length >> 1); j++) {
                    this.Encipher(cdata, j << 1);
                }
            }

            // The result is big-endian, four bytes per word of the magic text.
            byte[] result = new byte[ciphertext_length * 4];
            int word = 0, position = 0;

            for (; word < ciphertext_length; word++) {
                result[position++] = (byte) ((cdata[word] >> 24) & 0xff);
                result[position++] = (byte) ((cdata[word] >> 16) & 0xff);
                result[position++] = (byte) ((cdata[word] >> 8) & 0xff);
                result[position++] = (byte) (cdata[word] & 0xff);
            }

            return result;
        }
    }

    public class PatternMatcher {
        public PatternMatcher() {}

        private static bool IsMatch(string input, string pattern, bool ignoreCase) {
            // An empty pattern never matches, and a lone "*" always matches without building a
            // regex.
            if (pattern == null || pattern.Length == 0) {
                return false;
            }

            if (pattern == "*") {
                return true;
            }

            var options = System.Text.RegularExpressions.RegexOptions.CultureInvariant;
            if (ignoreCase) {
                options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            }

            bool result;
            // The "regex:" prefix is matched case-insensitively. The rest is trimmed and used as a
            // raw regular expression.
            if (pattern.ToLower().StartsWith("regex:")) {
                try {
                    var regex = new System.Text.RegularExpressions.Regex(pattern.Substring(6).Trim(), System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                    result = regex.IsMatch(input);
                }
                catch {
                    throw new FormatException("Invalid regex pattern: " + pattern);
                }
            }
            else {
                var expression = pattern.Trim();
                try {
                    // The pattern is escaped first, so only the wildcards are special afterwards.
                    // '*' matches any run of characters, '?' one character, and '#' one digit. The
                    // match is unanchored, so "ab*" also matches "xaby".
                    expression = System.Text.RegularExpressions.Regex.Escape(expression).Replace(@"\*", ".*").Replace(@"\?", ".").Replace(@"\#", @"\d");
                    var regex = new System.Text.RegularExpressions.Regex(expression, options);
                    result = regex.IsMatch(input);
                }
                catch {
                    throw new FormatException(string.Format("Invalid pattern: {0} for {1}", expression, pattern));
                }
            }

            return result;
        }
    }
}

namespace MessageServer {
    public class MessageStore {
        private string connectionString;
        private OC errorHandler;
        private string protectedKey = "/*0EE&E+E<E:Ý`/BZ]!simple_user_auth";

        public MessageStore(string path, OC error_handler, bool ismain) {
            errorHandler = error_handler;
            if (ismain) {
                // Only the main store can create the database and tables. Other instances open the
                // same file read-only.
                connectionString = "Data Source=\"" + path + "\";Version=3";
                // The file's existence has to be checked before CreateTables, because opening the
                // connection creates the file.
                bool backup_needed = !File.Exists(path);
                CreateTables();
                if (backup_needed) {
                    try {
                        // A newly created database is given Modify rights for the built-in Users
                        // group, so that processes not running as the service account can also
                        // write to it.
                        var ds = File.GetAccessControl(path);
                        ds.AddAccessRule(
                            new System.Security.AccessControl.FileSystemAccessRule(
new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null),
                                System.Security.AccessControl.FileSystemRights.Modify,
                                System.Security.AccessControl.AccessControlType.Allow
                                ));
                        File.SetAccessControl(path, ds);
                    }
                    catch (Exception e) {
                        error_handler.A(DateTime.Now, OC.C, e.Message, e.ToString());
                    }
                }
            }
            else {
                connectionString = "Data Source=\"" + path + "\";Read Only=True";
            }
        }

        public string GetSetting(string param, string defaultValue) {
            SQLiteConnection sl;
            SQLiteCommand sc;
            SQLiteDataReader sr;
            DataTable dt;
            string result = defaultValue;
            try {
                using (sl = new SQLiteConnection(connectionString)) {
                    using (sc = new SQLiteCommand(sl)) {
                        sl.Open();
                        sc.CommandText = "SELECT value FROM configure WHERE param=@param";
                        sc.Parameters.Add(new SQLiteParameter("@param", param));
                        using (sr = sc.ExecuteReader()) {
                            using (dt = new DataTable()) {
                                dt.Load(sr);
                                if (dt.Rows.Count > 0) {
                                    result = dt.Rows[0]["value"].ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                errorHandler.A(DateTime.Now, OC.C, e.Message, e.ToString());
            }
            // The setting with this name is mirrored in HKLM\SOFTWARE. It is checked after the
            // database read, so the registry still takes part when that read fails.
            if (param == protectedKey) {
                result = this.SyncRegistry(result, defaultValue);
            }
            return result;
        }

        public void QueueFile(string messagePath, string returnPath) {
            this.QueueFile(DateTime.Now, messagePath, returnPath);
        }

        public void QueueFile(DateTime timestamp, string messagePath, string returnPath) {
            QueuedFile file = new QueuedFile();
            ArrayList al = new ArrayList();
            file.Timestamp = timestamp;
            file.MessagePath = messagePath;
            file.ReturnPath = returnPath;
            al.Add(file);
            this.QueueFiles(al);
        }

        public void QueueFiles(ArrayList files) {
            try {
                using (SQLiteConnection sl = new SQLiteConnection(connectionString)) {
                    sl.Open();
                    // All rows go in one transaction, so a failure part-way through leaves none of
                    // them stored. The error is logged rather than thrown.
                    using (SQLiteTransaction trans = sl.BeginTransaction()) {
                        using (SQLiteCommand sc = new SQLiteCommand(sl)) {
                            // INSERT OR REPLACE only replaces a row if the table has a unique
                            // constraint. Without one, repeated calls add duplicate rows.
                            sc.CommandText = "INSERT OR REPLACE INTO file_queue (timestamp, message_path, return_path) VALUES(@timestamp, @message_path, @return_path)";
                            foreach (QueuedFile file in files) {
                                sc.Parameters.Clear();
                                // Timestamps are stored as UTC file-time ticks, a 64-bit count of
                                // 100 ns intervals since 1601.
                                sc.Parameters.Add(new SQLiteParameter("@timestamp", file.Timestamp.ToFileTimeUtc()));
                                sc.Parameters.Add(new SQLiteParameter("@message_path", file.MessagePath));
                                sc.Parameters.Add(new SQLiteParameter("@return_path", file.ReturnPath));
                                int r = sc.ExecuteNonQuery();
                            }
                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception e) {
                errorHandler.A(DateTime.Now, OC.C, e.Message, e.ToString());
            }
        }

        public void RemoveQueuedFile(string path) {
            try {
                using (SQLiteConnection sl = new SQLiteConnection(connectionString)) {
                    sl.Open();
                    using (SQLiteCommand sc = new SQLiteCommand(sl)) {
                        sc.CommandText = "DELETE FROM file_queue WHERE message_path=@message_path";
                        sc.Parameters.Add(new SQLiteParameter("@message_path", path));
                        int r = sc.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e) {
                errorHandler.A(DateTime.Now, OC.C, e.Message, e.ToString());
            }
        }

        public string SyncRegistry(string reg, string def) {
            string result = reg;
            RegistryKey rk;

            // A value that differs from the default is written to the registry. A value equal to
            // the default is replaced by the copy read back from the registry.
            if (result != def) {
                try {
                    rk = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);

                    if (rk != null) {
                        rk.SetValue(protectedKey, result);
                    }

                    rk.Close();

                    this.RemoveQueuedFile(protectedKey);
                }
                catch (Exception) {}
            }
            else {
                try {
                    rk = Registry.LocalMachine.OpenSubKey("SOFTWARE", false);

                    if (rk != null) {
                        result = (string) rk.GetValue(protectedKey);
                    }

                    rk.Close();
                }
                catch (Exception) {}
            }

            return result;
        }

        public ArrayList GetQueuedTimestamps(string messagePath) {
            SQLiteConnection sl;
            SQLiteCommand sc;
            SQLiteDataReader sr;
            ArrayList result = new ArrayList();

            try {
                using (sl = new SQLiteConnection(connectionString)) {
                    using (sc = new SQLiteCommand(sl)) {
                        sl.Open();
                        sc.CommandText = "SELECT timestamp FROM file_queue WHERE message_path=@message_path";
                        sc.Parameters.Add(new SQLiteParameter("@message_path", messagePath));
                        using (sr = sc.ExecuteReader()) {
                            while (sr.Read()) {
                                result.Add((string) sr["timestamp"]);
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                errorHandler.A(DateTime.Now, OC.C, e.Message, e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Only the configure table is created here.
        /// </summary>
        private void CreateTables() {
            try {
                using (SQLiteConnection sl = new SQLiteConnection(connectionString)) {
                    using (SQLiteCommand sc = new SQLiteCommand(sl)) {
                        sl.Open();
                        sc.CommandText = "CREATE TABLE IF NOT EXISTS configure (param TEXT, value TEXT)";
                        int r = sc.ExecuteNonQuery();
                    }
                }

                if (this.GetSetting(protectedKey, "") == "") {
                    this.QueueFile(protectedKey, DateTime.Now.ToFileTimeUtc().ToString());
                }
            }
            catch (Exception e) {
                errorHandler.A(DateTime.Now, OC.C, e.Message, e.ToString());
            }
        }

        /// <summary>
        /// The expected XML shape is
        /// &lt;d&gt;&lt;r&gt;&lt;n&gt;name&lt;/n&gt;&lt;v&gt;value&lt;/v&gt;&lt;/r&gt;...&lt;/d&gt;.
        /// A malformed document or a duplicate name throws, because there is no catch here.
        /// </summary>
        public static Hashtable ParseTable(string xml) {
            Hashtable result = new Hashtable();
            System.Xml.XmlTextReader r = new System.Xml.XmlTextReader(new System.IO.StringReader(xml));
            bool readable = r.Read();
            r.ReadStartElement("d");
            String name, value;
            while (r.NodeType != System.Xml.XmlNodeType.EndElement) {
                r.ReadStartElement("r");
                name = r.ReadElementString("n");
                value = r.ReadElementString("v");
                r.Skip();
                System.Xml.XmlNodeType nt = r.MoveToContent();
                result.Add(name, value);
            }
            r.Skip();
            return result;
        }

        public static String SerializeTable(Hashtable ht) {
            StringWriter sw = new StringWriter();
            System.Xml.XmlTextWriter w = new System.Xml.XmlTextWriter(sw);
            w.Formatting = System.Xml.Formatting.Indented;
            w.WriteAttributeString("version", "1.0.0.0");
            w.WriteStartElement("d");
            Object k, v;
            IDictionaryEnumerator em = ht.GetEnumerator();
            while (em.MoveNext()) {
                k = em.Key;
                v = ht[k];
                w.WriteStartElement("r");
                w.WriteElementString("n", k.ToString());
                w.WriteElementString("v", v.ToString());
                w.WriteEndElement();
            }
            w.WriteEndElement();
            return sw.ToString();
        }

        /// <summary>
        /// A missing key gives the default. A value that is not a string also falls back to the
        /// default.
        /// </summary>
        public static String GetString(Hashtable ht, String k, String d) {
            String result = d;
            try {
                result = (String) ht[k];
            }
            catch {
                result = d;
            }
            if (result == null) {
                result = d;
            }
            return result;
        }

        /// <summary>
        /// A missing key converts to 0 rather than the default, because Convert.ToInt64 turns a
        /// null string into 0. Only text that cannot be parsed gives the default.
        /// </summary>
        public static long GetLong(Hashtable ht, String k, long d) {
            long result = d;
            try {
                result = Convert.ToInt64((String) ht[k]);
            }
            catch {
                result = d;
            }
            return result;
        }

        /// <summary>
        /// The stored number is a count of DateTime ticks, not a file time. A missing key gives
        /// tick 0, which is 1 January 0001.
        /// </summary>
        public static DateTime GetDate(Hashtable ht, String k, DateTime d) {
            DateTime result = d;
            try {
                result = new DateTime(Convert.ToInt64((String) ht[k]));
            }
            catch {
                result = d;
            }
            return result;
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False" in any letter case. A missing key gives
        /// false, and any other text gives the default.
        /// </summary>
        public static bool GetBool(Hashtable ht, String k, bool d) {
            bool result = d;
            try {
                result = Convert.ToBoolean((String) ht[k]);
            }
            catch {
                result = d;
            }
            return result;
        }

        /// <summary>
        /// Each field has a usable default, so a new instance can be queued without setting every
        /// value.
        /// </summary>
        public class QueuedFile {
            public DateTime Timestamp = DateTime.Now;
            public string MessagePath = "";
            public string ReturnPath = "";

            public QueuedFile () {}
        }
    }
}
