using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TALRENIX.Mirario.ExtensionsSpace
{
    public static class additionalExtensions
    {
        /// <summary>
        /// inclusively in range lo, hi; will work also if lo > hi.
        /// </summary>
        /// <param name="x">Integer 32 junk varible</param>
        /// <param name="lo">lo numeral -- result false if lo greater-than x</param>
        /// <param name="hi">hi numeral -- result false if hi less-than x</param>
        /// <returns>Success Boolean</returns>
        public static Boolean InRange(this int x, int lo, int hi)
        {
            // Bounds may come in either order: InRange(5, 10, 1) and InRange(5, 1, 10) are both
            // true. Both ends are inclusive, so a 50 ms watchdog delay passes.
            if (lo > hi)
                return hi <= x && x <= lo;
            else
                return lo <= x && x <= hi;
        }

        /// <summary>
        /// Walks the invocation list of a multicast delegate and removes each handler from it.
        /// </summary>
        /// <param name="handler">The multicast delegate to walk; null once all are removed.</param>
        public static void Clear<T>(ref T handler) where T : Delegate
        {
            if (handler != null)
            {
                foreach (var y in handler.GetInvocationList())
                { handler = (T)Delegate.Remove(handler, y); }
            }
        }
    }
}
