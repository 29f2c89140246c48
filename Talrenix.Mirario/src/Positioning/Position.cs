/*
 * Represents a four-axis position as integers X, Y, Z and W, which the extensions treat as
 * micrometres when converting. Writes through the Set_ methods, the indexer and Copies take a
 * per-instance lock, as do the reads in the distance, comparison and AsStringArray methods; other
 * property reads are unlocked. PositionRelatedExtensions builds new Position objects or double
 * arrays by dividing each coordinate by a scaling multiplier.
 */
using System;

namespace TALRENIX.Mirario.Positioning
{
	using TALRENIX.Mirario.ASX7x00.Scaling;
    using TALRENIX.Mirario.ASX7x00Common;

    public class Position {
            private object lockingMechanism;

            public int W { get; private set; }
            public int X { get; private set; }
            public int Y { get; private set; }
            public int Z { get; private set; }

            /// <summary>
            /// Only the copy constructor sets this; every other constructor leaves it at 0.
            /// </summary>
            public int scaling { get; private set; }

            public Position() {
                X = Y = Z = W = 0;
                lockingMechanism = new object();
            }

            public Position(int x, int y, int z, int w = 0) {
                X = x; Y = y; Z = z; W = w;
                lockingMechanism = new object();
            }

            public Position(Position template) {
                X = template.X; Y = template.Y; Z = template.Z; W = template.W; scaling = template.scaling;
                lockingMechanism = new object();
            }

            /// <summary>
            /// Any length other than four leaves all coordinates at 0 and lockingMechanism null, so
            /// a later locked call on that instance throws ArgumentNullException.
            /// </summary>
            public Position(int[] arrayOf_4) {
                if (arrayOf_4.Length == 4) {
                    X = arrayOf_4[0]; Y = arrayOf_4[1]; Z = arrayOf_4[2]; W = arrayOf_4[3];
                    lockingMechanism = new object();
                }
            }

            internal void Set_X(int newValue) { lock (lockingMechanism) { X = newValue; } }
            internal void Set_Y(int newValue) { lock (lockingMechanism) { Y = newValue; } }
            internal void Set_Z(int newValue) { lock (lockingMechanism) { Z = newValue; } }
            internal void Set_W(int newValue) { lock (lockingMechanism) { W = newValue; } }
            internal static string stringset = "XYZ";

            /// <summary>
            /// Indices 0 to 3 map to X, Y, Z and W. Other indices read as -1, and writes to them
            /// are ignored.
            /// </summary>
            public int this[int index] {
                get {
                    int returnVal = -1;
                    if (index == 0) returnVal = X;
                    if (index == 1) returnVal = Y;
                    if (index == 2) returnVal = Z;
                    if (index == 3) returnVal = W;
                    return returnVal;
                }

                set {
                    if (index == 0) { lock (lockingMechanism) { X = value; } }
                    else if (index == 1) { lock (lockingMechanism) { Y = value;} }
                    else if (index == 2) { lock (lockingMechanism) { Z = value; } }
                    else if (index == 3) { lock (lockingMechanism) { W = value; } }
                }
            }

            /// <summary>
            /// Only this instance's lock is taken; b is read without its own lock. Adding 0.5
            /// before truncating rounds the non-negative distance: (0,0) to (3,4) gives 5, and
            /// (0,0) to (1,1) gives 1.414 → 1.
            /// </summary>
            public long distance_2d_In_XY_to(Position b) {
                double  x_1, y_1, x_2, y_2;
                lock (lockingMechanism) {
                    x_1 = X; y_1 = Y;        x_2 = b.X ; y_2 = b.Y;
                }
                return ((long)(Math.Sqrt((x_1 - x_2) * (x_1 - x_2) + (y_1 - y_2) * (y_1 - y_2)) + 0.5));
            }

            /// <summary>
            /// Uses the same calculation with b[0] and b[1] as the other point, so b needs at least
            /// two elements.
            /// </summary>
            public long distance_2d_In_XY_to(double[] b) {
                double  x_1, y_1, x_2, y_2;
                lock(lockingMechanism) {
                    x_1 = X; y_1 = Y;        x_2 = b[0] ; y_2 = b[1];
                }
                return ((long)(Math.Sqrt((x_1 - x_2) * (x_1 - x_2) + (y_1 - y_2) * (y_1 - y_2)) + 0.5));
            }


            public int distanceIn_ABS_Z_to(Position b) { return Math.Abs(this.Z - b.Z); }
            public int distanceIn_Signed_Z_to(Position b) { return this.Z - b.Z; }

            /// <summary>
            /// A null argument gives false here and true from differsFrom, so the two methods stay
            /// opposite for every input.
            /// </summary>
            public bool IsIdenticalTo(Position x) {
                bool rtnVal = false;
                if (x != null) 
                    lock (lockingMechanism) { rtnVal = X == x.X && Y == x.Y && Z == x.Z && W == x.W; }
                return rtnVal;
            }

            public bool differsFrom(Position x) {
                bool rtnVal = true;
                if (x != null) 
                    lock (lockingMechanism) { rtnVal = X != x.X || Y != x.Y || Z != x.Z || W != x.W; }
                return rtnVal;
            }

            /// <summary>
            /// Copies all four coordinates only when each lies within inRange of 0 and the matching
            /// fullExtent coordinate. Otherwise nothing changes and it returns false. fullExtent
            /// must not be null.
            /// </summary>
            public bool Copies(Position x, Position fullExtent) {
                bool rtnVal = false;
                if (x != null && x.X.inRange(0, fullExtent.X) && x.Y.inRange(0,fullExtent.Y) && x.Z.inRange(0,fullExtent.Z) && x.W.inRange(0,fullExtent.W)) {
                    lock (lockingMechanism) { 
                        X = x.X; Y = x.Y; Z = x.Z; W = x.W;
                        rtnVal = true;
                    }
                }
                return rtnVal;
            }

            public override string ToString() {
                return ("X: " + X + ", Y: " + Y + ", Z: " + Z + ", W: " + W + " ");
            }

            /// <summary>
            /// Returns X, Y and Z only; W is not included.
            /// </summary>
            public string[] AsStringArray() {
                string[] rtnvalue = new string[3];
                lock (lockingMechanism) {
                    rtnvalue[0] = X.ToString();
                    rtnvalue[1] = Y.ToString();
                    rtnvalue[2] = Z.ToString();
                }
                return rtnvalue;
            }

    }

    public static class PositionRelatedExtensions
     {
     	/// <summary>
     	/// Integer division truncates toward zero, so 12999 gives 12 and -1500 gives -1. The
     	/// result's scaling stays 0.
     	/// </summary>
     	public static Position In_MM(this Position src) {
            return new Position(
                                      src.X / scaling.MUL_for_eMinus3_To_eMinus6_scalar,
                                      src.Y / scaling.MUL_for_eMinus3_To_eMinus6_scalar,
                                      src.Z / scaling.MUL_for_eMinus3_To_eMinus6_scalar,
                                      src.W / scaling.MUL_for_eMinus3_To_eMinus6_scalar
                               );
        }
         
        /// <summary>
        /// Copies the four coordinates into a new instance without changing units; scaling is not
        /// carried over.
        /// </summary>
        public static Position In_uM(this Position src) {
            return new Position(
                                      src.X,
                                      src.Y,
                                      src.Z,
                                      src.W
                               );
        }

        /// <summary>
        /// Unlike the other conversions, this clamps a negative W to 0 before dividing. X, Y and Z
        /// keep their sign and fractions, so X = 12345 gives 12.345.
        /// </summary>
        public static Double[] PositionInMM(this Position src)
        {
            Double[] asDouble = new double[4];
            double a = (src.W < 0) ? 0 : src.W;

            asDouble[0] = (double)src.X / (double)scaling.MUL_for_eMinus3_To_eMinus6_scalar;
            asDouble[1] = (double)src.Y / (double)scaling.MUL_for_eMinus3_To_eMinus6_scalar;
            asDouble[2] = (double)src.Z / (double)scaling.MUL_for_eMinus3_To_eMinus6_scalar;
            asDouble[3] = a             / (double)scaling.MUL_for_eMinus3_To_eMinus6_scalar;

            return asDouble;
        }

        /// <summary>
        /// Divides by 100 with truncation, so 12345 gives 123.
        /// </summary>
        public static Position In_p1MM(this Position src) {
            return new Position(
                                      src.X / scaling.MUL_for_eMinus4_To_eMinus6_scalar,
                                      src.Y / scaling.MUL_for_eMinus4_To_eMinus6_scalar,
                                      src.Z / scaling.MUL_for_eMinus4_To_eMinus6_scalar,
                                      src.W / scaling.MUL_for_eMinus4_To_eMinus6_scalar
                               );
        }

        /// <summary>
        /// Divides by 10 with truncation, so 12345 gives 1234.
        /// </summary>
        public static Position In_p01MM(this Position src) {
            return new Position(
                                      src.X / scaling.MUL_for_eMinus5_To_eMinus6_scalar,
                                      src.Y / scaling.MUL_for_eMinus5_To_eMinus6_scalar,
                                      src.Z / scaling.MUL_for_eMinus5_To_eMinus6_scalar,
                                      src.W / scaling.MUL_for_eMinus5_To_eMinus6_scalar
                               );
        }

     }

	
}
