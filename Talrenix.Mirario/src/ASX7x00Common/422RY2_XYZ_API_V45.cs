/*
 * Holds a string extension that strips underscores and parentheses from command text, and
 * SpdRange, a small inclusive integer range whose constructor orders its two bounds with
 * common.LESSER_OF and GREATER_OF, so callers may pass them in either order.
 */
namespace TALRENIX.Mirario.ASX7x00Common {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Management;
    using System.Media;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using Talrenix.Mirario;

    public static class extensions {
        public static string Remove_8K_Chars(this string cmd_8k) {
            // A new Regex is built on each call; for example "HOME_X(1)" becomes "HOMEX1".
            Regex gob8KofCharacters = new Regex(@"[_()]");
            return gob8KofCharacters.Replace(cmd_8k, string.Empty);
        }
    }

    internal struct SpdRange {
        private int lowest;
        private int greatest;
        internal SpdRange(int lo, int hi) {
            lowest = common.LESSER_OF(lo, hi);
            greatest = common.GREATER_OF(lo, hi);
        }

        internal bool Subsumes(int subsumed) {
            return (lowest <= subsumed && subsumed <= greatest);
        }

        internal int Min { get { return lowest; } }
        internal int Max { get { return greatest; } }
    }
}
