/*
 * Loads an embedded manifest resource into a byte table once, in the static constructor, and then
 * serves strings from it by byte offset. Get reads a length prefix, takes that many UTF-8 bytes
 * and hands the text to PZ.A before returning it.
 */
using System.IO;
using System.Reflection;
using System.Text;

namespace A {
    internal class StringTable {
        internal static readonly byte[] Table;
        static StringTable() {
            if (Table == null) {
                string resourceName = "RGlhZmFhbk1lc3NhZ2VTZXJ2ZXJEaWFmYWFuTWVzc2FnZVNlcnZlcg==";
                // The resource name is passed through OZ.A and UTF-8 decoding before it is used
                // for the lookup.
                byte[] nameBytes = OZ.A(resourceName);
                resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                Table = new BinaryReader(stream).ReadBytes((int)stream.Length);
            }
        }

        /// <summary>
        /// A first byte of 0xxxxxxx is a one-byte length, 10xxxxxx starts a two-byte 14-bit length,
        /// and 11xxxxxx starts a four-byte 30-bit length. For example, bytes 0x81 0x05 give a
        /// length of 261, with the text starting at offset+2.
        /// </summary>
        internal static string Get(int offset) {
            int length = 0;
            if ((Table[offset] & 0x80) == 0) {
                length = Table[offset];
                offset++;
            } else if ((Table[offset] & 0x40) == 0) {
                length = (Table[offset] & 0x7F) << 8;
                length |= Table[offset + 1];
                offset += 2;
            } else {
                length = (Table[offset] & 0x3F) << 24;
                length |= Table[offset + 1] << 16;
                length |= Table[offset + 2] << 8;
                length |= Table[offset + 3];
                offset += 4;
            }
            // A zero length returns early, so PZ.A is never called on empty text.
            if (length < 1) {
                return string.Empty;
            }
            string encoded = Encoding.UTF8.GetString(Table, offset, length);
            return PZ.A(encoded);
        }
    }
}
