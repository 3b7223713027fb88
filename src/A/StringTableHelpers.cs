// The helpers that StringTable's loader and Get call. OZ.A and PZ.A are the decoding steps of
// the hidden table (the resource name and each entry); by the project's rule they are not
// written and throw NotSupportedException, so every read of the table fails.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace A {
    internal static class VR {
        internal static Assembly A() {
            return Assembly.GetExecutingAssembly();
        }
    }

    internal static class UR {
        internal static Stream A(Assembly assembly, string name) {
            return assembly.GetManifestResourceStream(name);
        }
    }

    internal static class FE {
        internal static byte[] A(Stream stream) {
            using (MemoryStream memory = new MemoryStream()) {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    internal static class RF {
        internal static Encoding A() {
            return Encoding.UTF8;
        }
    }

    internal static class LW {
        internal static Encoding A() {
            return Encoding.UTF8;
        }
    }

    internal static class LK {
        internal static string A(Encoding encoding, byte[] bytes, int index, int count) {
            return encoding.GetString(bytes, index, count);
        }
    }

    internal static class OZ {
        internal static byte[] A(string text) {
            throw new NotSupportedException("The string table's resource name is hidden and not decoded in this source.");
        }
    }

    internal static class PZ {
        internal static string A(string text) {
            throw new NotSupportedException("The string table's entries are hidden and not decoded in this source.");
        }
    }
}
