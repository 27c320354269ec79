using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Jalnetia.Math {
    /// <summary>
    /// Implementation of a 2D floating-point vector.
    /// </summary>
    [Serializable, ImmutableObject(true)]
    [TypeConverter(typeof(StandardMathConverter<Vector2F>))]
    public sealed class Vector2F : IFormattable {

        //******************************************************************
        #region Static Readonly Fields
        private static readonly Vector2F m_zero = new Vector2F();

        #endregion Static Readonly Fields

        //******************************************************************
        #region Private Data Members
        float m_x;
        /// <summary>
        /// Both components are fixed at construction; no member writes them afterwards, which is
        /// what makes sharing instances such as Zero acceptable.
        /// </summary>
        float m_y;

        #endregion Private Data Members

        //******************************************************************
        #region Constructor and destructor

        /// <summary>
        /// Construct a default instance, zero.
        /// </summary>
        public Vector2F() {
        }

        /// <summary>
        /// Construct this object from copy value.
        /// </summary>
        /// <param name="valueV">The original value</param>

        public Vector2F(Vector2F valueV) {
            // Copy constructor; it rejects null rather than producing a zero vector.
            if (valueV == null) {
                throw new ArgumentNullException("valueV");
            }
            m_x = valueV.m_x;
            m_y = valueV.m_y;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        public Vector2F(float x, float y) {
            m_x = x;
            m_y = y;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vec2">Array</param>
        public Vector2F(float[] vec2) {
            if (vec2 == null) {
                throw new ArgumentNullException("vec2");
            }
            // Only the first two elements are read. A shorter array throws
            // IndexOutOfRangeException, and extra elements are ignored.
            m_x = vec2[0];
            m_y = vec2[1];
        }

        #endregion Constructor and destructor

        //******************************************************************
        #region Public Instance Properties

        /// <summary>
        /// Zero vector
        /// </summary>
        public static Vector2F Zero {
            // Always returns the same shared instance, so callers must not rely on getting a fresh
            // object.
            get {
                return m_zero;
            }
        }

        /// <summary>
        /// x
        /// </summary>
        public float X {
            get {
                return m_x;
            }
        }

        /// <summary>
        /// y
        /// </summary>
        public float Y {
            get {
                return m_y;
            }
        }
        #endregion Public Instance Properties

        //******************************************************************
        #region Public Instance Indexers
        /// <summary>
        /// Indexed read access to components; x==0, y==1;
        /// </summary>
        public float this[int index] {
            get {
                // Index 0 is x and index 1 is y; any other value, including negatives, throws.
                switch (index) {
                case 0:
                    return m_x;
                case 1:
                    return m_y;
                default:
                    throw new ArgumentOutOfRangeException("index");
                }
            }
        }
        #endregion Public Instance Indexers

        //******************************************************************
        #region Public Static Operators
        /// <summary>
        /// Vector Addition of 2 vectors.
        /// </summary>
        /// <param name="a">The first Vector</param>
        /// <param name="valueB">The Second Vector</param>
        /// <returns>The addition of a and b</returns>

        public static Vector2F operator +(Vector2F a, Vector2F valueB) {
            // Each operand is checked separately so the exception names the null argument.
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            return new Vector2F(a.m_x + valueB.m_x, a.m_y + valueB.m_y);
        }

        /// <summary>
        /// Vector addition
        /// </summary>
        public static Vector2F Add(Vector2F a, Vector2F valueB) {
            // Named form for languages without operator overloading; it has the same null checks
            // as the operator.
            return a + valueB;
        }

        /// <summary>
        /// Vector sub
        /// </summary>
        /// <param name="a">The first Vector</param>
        /// <param name="valueB">The second Vector</param>
        public static Vector2F operator -(Vector2F a, Vector2F valueB) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            return new Vector2F(a.m_x - valueB.m_x, a.m_y - valueB.m_y);
        }

        /// <summary>
        /// Subtract
        /// </summary>
        public static Vector2F Subtract(Vector2F a, Vector2F valueB) {
            return a - valueB;
        }

        /// <summary>
        /// Scalar multiplication
        /// </summary>
        /// <param name="k">The scalar</param>
        /// <param name="a">The vector</param>
        public static Vector2F operator *(float k, Vector2F a) {
            // Only scalar-on-the-left is defined; writing v * k does not compile.
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            return new Vector2F(k * a.m_x, k * a.m_y);
        }

        /// <summary>
        /// Scalar multip
        /// </summary>
        /// <param name="k">Scalar</param>
        /// <param name="a">Vector</param>
        public static Vector2F Multiply(float k, Vector2F a) {
            return k * a;
        }

        /// <summary>
        /// Vector Negate
        /// </summary>
        /// <param name="a">vector</param>
        public static Vector2F operator -(Vector2F a) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            return new Vector2F(-a.m_x, -a.m_y);
        }

        /// <summary>
        /// Vector Negate
        /// </summary>
        /// <param name="a">Vector</param>
        public static Vector2F Negate(Vector2F a) {
            return -a;
        }


        /// <summary>
        /// DotProduct
        /// </summary>
        /// <param name="a">The first vector</param>
        /// <param name="valueB">The second vector</param>
        public static float DotProduct(Vector2F a, Vector2F valueB) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            // Result example: (1, 2) · (3, 4) = 3 + 8 = 11.
            return (a.m_x * valueB.m_x) + (a.m_y * valueB.m_y);
        }

        /// <summary>
        /// Normalize
        /// </summary>
        /// <param name="a">Vector</param>
        /// <returns>Returns the vector normalized.</returns>
        public static Vector2F Normalize(Vector2F a) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            // Delegates to the instance method; see there for the zero-length case.
            return a.Normalize();
        }

        #endregion Public Static Operators

        //******************************************************************
        #region Public Instance Methods

        /// <summary>
        /// Compute Length
        /// </summary>
        public float Length() {
            // Computed in float and widened to double for Sqrt. Large components can overflow the
            // float squares to infinity before the root is taken.
            return (float)(System.Math.Sqrt((m_x * m_x) + (m_y * m_y)));
        }

        /// <summary>
        /// Compute the Square of length.
        /// </summary>
        public float LengthSqr() {
            // Avoids the square root, so it is cheaper for comparing lengths; it is ordered the
            // same as Length.
            return (m_x * m_x) + (m_y * m_y);
        }

        /// <summary>
        /// Compute the Normalized vector of this object.
        /// </summary>
        public Vector2F Normalize() {
            // A zero vector has length 0, and 0/0 gives NaN components; no exception is raised.
            // Example: (3, 4) has length 5, giving (0.6, 0.8).
            float elength = Length();
            return new Vector2F(m_x / elength, m_y / elength);
        }

        /// <summary>
        /// Get the array.
        /// </summary>
        public float[] GetArray() {
            // Returns a new array each call, so writing to it never changes the vector.
            float[] arrayf = new float[2];
            arrayf[0] = m_x;
            arrayf[1] = m_y;
            return arrayf;
        }
        #endregion Public Instance Methods

        //******************************************************************
        #region Public Methods
        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString() {
            return ToString(null, null);
        }

        /// <summary>
        /// Format
        /// x: X element.
        /// y: Y element.
        /// </summary>
        public string ToString(string format, IFormatProvider fp) {
            // A null format selects "G", the space-separated form that Parse reads back.
            if (format == null) {
                format = "G";
            }

            switch (format)
                {
                case "x":
                    return m_x.ToString(fp);
                case "y":
                    return m_y.ToString(fp);
                case "G":
                    // "G" writes "x y" with fp applied to each component. With a culture that uses
                    // a comma decimal mark, the text round-trips only if Parse gets the same
                    // provider.
                    return string.Format(fp, "{0} {1}",
                        m_x.ToString(fp), m_y.ToString(fp));
                default:
                    // Only x, y and G are accepted; any other format throws.
                    throw new FormatException(string.Format(fp,
                        "Invalid format string: '{0}'.", format));
                }
        }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="s">String</param>
        public static Vector2F Parse(string s) {
            return Parse(s, null);
        }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="s">String</param>
        /// <param name="fp">Format provider</param>
        public static Vector2F Parse(string s, IFormatProvider fp) {
            if (s == null) {
                throw new ArgumentNullException("s");
            }

            // Trimming first means surrounding whitespace does not create empty tokens. Inner runs
            // of whitespace still do, and those fail in float.Parse.
            s = s.Trim();
            string[] ss = Regex.Split(s, @"\s");
            // Fewer than two tokens is rejected; tokens after the second are ignored.
            if (ss.Length < 2) {
                throw new FormatException("Format error in Vector2F string " + s);
            }

            float x = float.Parse(ss[0], fp);
            float y = float.Parse(ss[1], fp);

            return new Vector2F(x, y);
        }

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object obj) {
            if ((obj == null) || (GetType() != obj.GetType())) {
                return false;
            }
            // The type check above guarantees the cast succeeds.
            Vector2F p = (Vector2F)obj;
            // Comparison is exact float equality. NaN components never compare equal, not even
            // with the vector itself.
            return m_x == p.X && m_y == p.Y;
        }

        /// <summary>
        /// H-code
        /// </summary>
        public override int GetHashCode() {
            // XOR means (a, b) and (b, a) share a hash code; equal vectors still always hash
            // equally.
            return this.m_x.GetHashCode() ^ this.m_y.GetHashCode();

        }
        #endregion Public Methods
    }

}
