/*
 * Holds a 3D position and turns it to and from comma-separated text in the invariant culture, so a
 * locale's decimal comma never clashes with the separator.
 */
using System.Globalization;

namespace Talrenix.CUP
{
    /// <summary>
    /// A position written to package files as "X,Y,Z" in the invariant culture.
    /// </summary>
    public struct Vector3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The "R" format keeps enough digits for Parse to return the same doubles, e.g. (1.5, 0,
        /// -2) becomes "1.5,0,-2".
        /// </summary>
        public override string ToString() => string.Join(",", X.ToString("R", CultureInfo.InvariantCulture), Y.ToString("R", CultureInfo.InvariantCulture), Z.ToString("R", CultureInfo.InvariantCulture));

        public static Vector3 Parse(string value)
        {
            // Any parts after the third are ignored; fewer than three throws
            // IndexOutOfRangeException.
            var parts = value.Split(',');
            return new Vector3(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture));
        }
    }
}
