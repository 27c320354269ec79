/*
 * Represents an immutable three-component float vector. Constructors and a shared Zero instance
 * create it, and the operators, dot and cross products, Length and Normalize each return a new
 * value without changing their operands. The static named methods forward to the operators or
 * instance methods, so null operands throw ArgumentNullException there as well. ToString and Parse
 * convert to and from space-separated text, and Equals and GetHashCode compare the three
 * components exactly.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;


namespace Jalnetia.Math {
    /// <summary>
    /// Implementation of a 3D floating-point vector.
    /// </summary>
    [Serializable, ImmutableObject(true)]
    [TypeConverter(typeof(StandardMathConverter<Vector3F>))]

    public sealed class Vector3F : IFormattable {

        //******************************************************************
        #region Static Readonly Fields
        private static readonly Vector3F m_zero = new Vector3F();

        #endregion Static Readonly Fields

        //******************************************************************
        #region Private Data Members
        float m_x;
        /// <summary>
        /// Components are assigned only in constructors and no member writes them afterwards, which
        /// lets one instance such as Zero be handed to every caller.
        /// </summary>
        float m_y;
        float m_z;

        #endregion Private Data Members

        //******************************************************************
        #region Constructor and destructor

        /// <summary>
        /// Construct a default instance, zero.
        /// </summary>
        public Vector3F() {
        }

        /// <summary>
        /// Construct this object from copy value.
        /// </summary>
        /// <param name="valueV">The original value</param>

        public Vector3F(Vector3F valueV) {
            // Throws on null rather than copying from it.
            if (valueV == null) {
                throw new ArgumentNullException("valueV");
            }
            m_x = valueV.m_x;
            m_y = valueV.m_y;
            m_z = valueV.m_z;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Vector3F(float x, float y, float z) {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vec3">Array</param>
        public Vector3F(float[] vec3) {
            // The array must hold at least three elements; a shorter one throws
            // IndexOutOfRangeException, and elements past index 2 are ignored.
            if (vec3 == null) {
                throw new ArgumentNullException("vec3");
            }
            m_x = vec3[0];
            m_y = vec3[1];
            m_z = vec3[2];
        }

        #endregion Constructor and destructor

        //******************************************************************
        #region Public Instance Properties

        /// <summary>
        /// Zero vector
        /// </summary>
        public static Vector3F Zero {
            // Returns the same instance on every call, built by the parameterless constructor with
            // all components 0.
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

        /// <summary>
        /// z
        /// </summary>

        public float Z {
            get {
                return m_z;
            }
        }

        #endregion Public Instance Properties

        //******************************************************************
        #region Public Instance Indexers
        /// <summary>
        /// Indexed read access to components; x==0, y==1, z==2
        /// </summary>

        public float this[int index] {
            get {
                // Indexes 0, 1 and 2 map to x, y and z; any other value, including a negative one,
                // throws ArgumentOutOfRangeException.
                switch (index) {
                case 0:
                    return m_x;
                case 1:
                    return m_y;
                case 2:
                    return m_z;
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

        public static Vector3F operator +(Vector3F a, Vector3F valueB) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            // Component-wise sum, e.g. (1, 2, 3) + (4, 5, 6) gives (5, 7, 9).
            return new Vector3F(a.m_x + valueB.m_x, a.m_y + valueB.m_y, a.m_z + valueB.m_z);
        }

        /// <summary>
        /// Vector addition
        /// </summary>
        public static Vector3F Add(Vector3F a, Vector3F valueB) {
            return a + valueB;
        }

        /// <summary>
        /// Vector sub
        /// </summary>
        /// <param name="a">The first Vector</param>
        /// <param name="valueB">The second Vector</param>
        public static Vector3F operator -(Vector3F a, Vector3F valueB) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            // Component-wise difference a − b, so order matters: (1, 2, 3) − (4, 5, 6) gives (−3,
            // −3, −3).
            return new Vector3F(a.m_x - valueB.m_x, a.m_y - valueB.m_y, a.m_z - valueB.m_z);
        }

        /// <summary>
        /// Subtract
        /// </summary>
        public static Vector3F Subtract(Vector3F a, Vector3F valueB) {
            return a - valueB;
        }

        /// <summary>
        /// Scalar multiplication
        /// </summary>
        /// <param name="k">The scalar</param>
        /// <param name="a">The vector</param>
        public static Vector3F operator *(float k, Vector3F a) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            // The scalar must be on the left; each component is multiplied by k, e.g. 2 · (1, −1,
            // 0.5) gives (2, −2, 1).
            return new Vector3F(k * a.m_x, k * a.m_y, k * a.m_z);
        }

        /// <summary>
        /// Scalar multip
        /// </summary>
        /// <param name="k">Scalar</param>
        /// <param name="a">Vector</param>
        public static Vector3F Multiply(float k, Vector3F a) {
            return k * a;
        }

        /// <summary>
        /// Vector Negate
        /// </summary>
        /// <param name="a">vector</param>
        public static Vector3F operator -(Vector3F a) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            // Negates each component; for the zero vector the result still compares equal to Zero,
            // because float == treats 0 and −0 as equal.
            return new Vector3F(-a.m_x, -a.m_y, -a.m_z);
        }

        /// <summary>
        /// Vector Negate
        /// </summary>
        /// <param name="a">Vector</param>
        public static Vector3F Negate(Vector3F a) {
            return -a;
        }


        /// <summary>
        /// DotProduct
        /// </summary>
        /// <param name="a">The first vector</param>
        /// <param name="valueB">The second vector</param>
        public static float DotProduct(Vector3F a, Vector3F valueB) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            // Sum of component products, e.g. (1, 2, 3) · (4, 5, 6) = 4 + 10 + 18 = 32.
            return (a.m_x * valueB.m_x) + (a.m_y * valueB.m_y)
                + (a.m_z * valueB.m_z);
        }

        /// <summary>
        /// Cross product
        /// </summary>
        public static Vector3F CrossProduct(Vector3F a, Vector3F valueB) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            // For a = (1, 0, 0) and b = (0, 1, 0): vcx = 0·0 − 0·1 = 0, vcy = 0·0 − 1·0 = 0, vcz =
            // 1·1 − 0·0 = 1, giving (0, 0, 1). Swapping the operands negates every component.
            float vcx = a.Y * valueB.Z - a.Z * valueB.Y;
            float vcy = a.Z * valueB.X - a.X * valueB.Z;
            float vcz = a.X * valueB.Y - a.Y * valueB.X;
            return new Vector3F(vcx, vcy, vcz);
        }

        /// <summary>
        /// Normalize
        /// </summary>
        /// <param name="a">Vector</param>
        /// <returns>Returns the vector normalized.</returns>
        public static Vector3F Normalize(Vector3F a) {
            // The null check comes first because the line below makes an instance call on a.
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            return a.Normalize();
        }

        #endregion Public Static Operators

        //******************************************************************
        #region Public Instance Methods

        /// <summary>
        /// Compute Length
        /// </summary>
        public float Length() {
            // The squares are summed in float, then the square root is taken in double and cast
            // back, e.g. (3, 4, 0) gives 5.
            return (float)(System.Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z));
        }

        /// <summary>
        /// Compute the Square of length.
        /// </summary>
        public float LengthSqr() {
            // Skips the square root, so lengths can be compared without it; (3, 4, 0) gives 25.
            return m_x * m_x + m_y * m_y + m_z * m_z;
        }

        /// <summary>
        /// Compute the Normalized vector of this object.
        /// </summary>
        public Vector3F Normalize() {
            // Divides each component by the length, e.g. (3, 4, 0) becomes (0.6, 0.8, 0). For a
            // zero vector every component is 0/0, which yields NaN.
            float length = Length();
            return new Vector3F(m_x / length, m_y / length, m_z / length);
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
        /// z: Z element.
        /// </summary>

        public string ToString(string format, IFormatProvider fp) {
            // A null format falls back to 'G', which is what the parameterless ToString uses.
            if (format == null) {
                format = "G";
            }

            switch (format)
                {
                case "x":
                    return m_x.ToString(fp);
                case "y":
                    return m_y.ToString(fp);
                case "z":
                    return m_z.ToString(fp);
                case "G":
                    // The three components are formatted with the provider and joined by single
                    // spaces, the separator Parse splits on.
                    return string.Format("{0} {1} {2}",
                        m_x.ToString(fp), m_y.ToString(fp), m_z.ToString(fp));
                default:
                    // Any other format string, including the empty string, throws FormatException.
                    throw new FormatException(string.Format(
                        "Invalid format string: '{0}'.", format));
                }
        }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="s">String</param>
        public static Vector3F Parse(string s) {
            return Parse(s, null);
        }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="s">String</param>
        /// <param name="fp">Format provider</param>
        public static Vector3F Parse(string s, IFormatProvider fp) {
            if (s == null) {
                throw new ArgumentNullException("s");
            }

            // Trimming lets outer whitespace through, but tokens must be separated by one
            // whitespace character. "1  2 3" splits into "1", "", "2", "3", and float.Parse throws
            // on the empty token.
            s = s.Trim();
            string[] ss = Regex.Split(s, @"\s");
            // At least three tokens are needed; any beyond the third are ignored.
            if (ss.Length < 3) {
                throw new FormatException("Format error in Vector3F string " + s);
            }

            // A null provider makes float.Parse use the current culture, so the decimal separator
            // it expects depends on that culture.
            float x = float.Parse(ss[0], fp);
            float y = float.Parse(ss[1], fp);
            float z = float.Parse(ss[2], fp);

            return new Vector3F(x, y, z);
        }

        /// <summary>
        /// Get the array.
        /// </summary>
        public float[] GetArray() {
            // Returns a new array on each call, so writing to it leaves the vector unchanged.
            float[] arrayf = new float[3];
            arrayf[0] = m_x;
            arrayf[1] = m_y;
            arrayf[2] = m_z;
            return arrayf;
        }

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object obj) {
            // The exact type is required, so any other type compares unequal; after this test the
            // cast below cannot yield null.
            if ((obj == null) || (GetType() != obj.GetType())) {
                return false;
            }
            Vector3F p = obj as Vector3F;
            // Components are compared with float == and no tolerance, so a NaN component makes a
            // vector unequal even to itself.
            return m_x == p.X && m_y == p.Y && m_z == p.Z;
        }

        /// <summary>
        /// H-code
        /// </summary>
        public override int GetHashCode() {
            // XOR of the component hashes; the same components in another order, such as (1, 2, 3)
            // and (3, 2, 1), hash alike, which hashing permits.
            return m_x.GetHashCode() ^ m_y.GetHashCode() ^ m_z.GetHashCode();
        }
        #endregion Public Methods
    }
}
