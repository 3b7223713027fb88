// The decoding steps that StringTable's loader and Get call: OZ.A for the hidden resource name and
// PZ.A for each entry. By the project's rule they are not written and throw
// NotSupportedException, so every read of the table fails.
using System;

namespace A {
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
