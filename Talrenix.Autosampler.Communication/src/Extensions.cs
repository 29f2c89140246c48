/*
 * Tests whether an integer lies between two bounds, inclusive, given in either order.
 */
namespace Talrenix.Autosampler.Communication
{
    public static class extensions
    {
        public static bool InRange(this int x, int a, int b)
        {
            return (a < b) ? ((b >= x) && (x >= a)) : ((a >= x) && (x >= b));
        }
    }
}
