/*
 * Represents an immutable four-component float vector, built from four floats, from a Vector3F
 * plus a w value, from an array or from another Vector4F. Its operators and static helpers return
 * new vectors computed component by component. Length and Normalize work over all four components,
 * w included. Formatting and parsing use space-separated text, and equality compares each
 * component exactly.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;


namespace Jalnetia.Math {
    /// <summary>
    /// Implementation of a 4D floating-point vector.
    /// </summary>
    [Serializable, ImmutableObject(true)]
    [TypeConverter(typeof(StandardMathConverter<Vector4F>))]
    public sealed class Vector4F : IFormattable{

        //****************************************************************
        #region Static Readonly Fields
        public static readonly Vector4F m_zero = new Vector4F();

        #endregion Static Readonly Fields

        //******************************************************************
        #region Member Field
        float m_x;
        float m_y;
        float m_z;
        /// <summary>
        /// Like the other components, w is written only by the constructors.
        /// </summary>
        float m_w;

        #endregion Member Field

        //******************************************************************
        #region Constructor and destructor

        /// <summary>
        /// Construct a default instance, zero.
        /// </summary>
        public Vector4F() { 
        }

        /// <summary>
        /// Construct this object from copy value.
        /// </summary>
        /// <param name="v">The original value</param>
        public Vector4F(Vector4F v) {
            // Throws on null instead of copying from it.
            if (v == null) {
                throw new ArgumentNullException("v");
            }
            m_x = v.m_x;
            m_y = v.m_y;
            m_z = v.m_z;
            m_w = v.m_w;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Vector4F(float x, float y, float z, float w) {
            m_x = x;
            m_y = y;
            m_z = z;
            m_w = w;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="v">3-degree vector</param>
        /// <param name="w">value</param>
        public Vector4F(Vector3F v, float w) {
            // Takes x, y and z from the Vector3F and w from the second argument. For example, (1,
            // 2, 3) with w = 1 gives (1, 2, 3, 1), the form TransformF.GetMatrix uses for its
            // translation column.
            if (v == null) {
                throw new ArgumentNullException("v");
            }
            m_x = v.X;
            m_y = v.Y;
            m_z = v.Z;
            m_w = w;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vec3">Array</param>
        public Vector4F(float[] vec3) {
            // Needs at least four elements; a shorter array throws IndexOutOfRangeException, and
            // elements after index 3 are ignored.
            if (vec3 == null) {
                throw new ArgumentNullException("vec3");
            }
            m_x = vec3[0];
            m_y = vec3[1];
            m_z = vec3[2];
            m_w = vec3[3];
        }

        #endregion Constructor and destructor

        //******************************************************************
        #region Public Instance Properties

        /// <summary>
        /// Zero vector
        /// </summary>
        public static Vector4F Zero {
            // Returns the same all-zero instance every time; it is also reachable directly as the
            // field m_zero.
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

        /// <summary>
        /// w
        /// </summary>

        public float W {
            get {
                return m_w;
            }
        }

        #endregion Public Instance Properties

        //****************************************************************
        #region Public Instance Indexers
        /// <summary>
        /// Indexed read access to components; x==0, y==1, z==2, w==3
        /// </summary>
        public float this[int index] {
            get {
                // Indexes 0–3 select x, y, z and w; any other index throws
                // ArgumentOutOfRangeException.
                switch (index) {
                case 0:
                    return m_x;
                case 1:
                    return m_y;
                case 2:
                    return m_z;
                case 3:
                    return m_w;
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

        public static Vector4F operator +(Vector4F a, Vector4F valueB) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            // Adds w as well as x, y and z, e.g. (1, 2, 3, 1) + (1, 1, 1, 0) gives (2, 3, 4, 1).
            return new Vector4F(a.m_x + valueB.m_x, a.m_y + valueB.m_y,
                a.m_z + valueB.m_z, a.m_w + valueB.m_w);
        }

        /// <summary>
        /// Vector addition
        /// </summary>
        public static Vector4F Add(Vector4F a, Vector4F valueB) {
            return a + valueB;
        }

        /// <summary>
        /// Vector sub
        /// </summary>
        /// <param name="a">The first Vector</param>
        /// <param name="valueB">The second Vector</param>
        public static Vector4F operator -(Vector4F a, Vector4F valueB) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            // Subtracts every component including w, so the difference of two vectors that both
            // have w = 1 has w = 0.
            return new Vector4F(a.m_x - valueB.m_x, a.m_y - valueB.m_y,
                a.m_z - valueB.m_z, a.m_w - valueB.m_w);
        }

        /// <summary>
        /// Subtract
        /// </summary>
        public static Vector4F Subtract(Vector4F a, Vector4F valueB) {
            return a - valueB;
        }

        /// <summary>
        /// Scalar multiplication
        /// </summary>
        /// <param name="k">The scalar</param>
        /// <param name="a">The vector</param>
        public static Vector4F operator *(float k, Vector4F a) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            // Scales w too, so 2 · (1, 2, 3, 1) gives (2, 4, 6, 2).
            return new Vector4F(k * a.m_x, k * a.m_y, k * a.m_z, k * a.m_w);
        }

        /// <summary>
        /// Scalar multip
        /// </summary>
        /// <param name="k">Scalar</param>
        /// <param name="a">Vector</param>
        public static Vector4F Multiply(float k, Vector4F a) {
            return k * a;
        }

        /// <summary>
        /// Vector Negate
        /// </summary>
        /// <param name="a">vector</param>
        public static Vector4F operator -(Vector4F a) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            // Negates all four components, w included.
            return new Vector4F(-a.m_x, -a.m_y, -a.m_z, -a.m_w);
        }

        /// <summary>
        /// Vector Negate
        /// </summary>
        /// <param name="a">Vector</param>
        public static Vector4F Negate(Vector4F a) {
            return -a;
        }

        /// <summary>
        /// DotProduct
        /// </summary>
        /// <param name="a">The first vector</param>
        /// <param name="valueB">The second vector</param>
        public static float DotProduct(Vector4F a, Vector4F valueB) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (valueB == null) {
                throw new ArgumentNullException("valueB");
            }
            // Four-term dot product, e.g. (1, 2, 3, 4) · (1, 1, 1, 1) = 1 + 2 + 3 + 4 = 10.
            return (a.m_x * valueB.m_x) + (a.m_y * valueB.m_y)
                + (a.m_z * valueB.m_z) + (a.m_w * valueB.m_w);
        }

        /// <summary>
        /// Normalize
        /// </summary>
        /// <param name="a">Vector</param>
        /// <returns>Returns the vector normalized.</returns>
        public static Vector4F Normalize(Vector4F a) {
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            // The null check above is needed because this is an instance call on a.
            return a.Normalize();
        }

        #endregion Public Static Operators

        //******************************************************************
        #region Public Instance Methods

        /// <summary>
        /// Compute Length
        /// </summary>
        public float Length() {
            // Length over all four components, e.g. (1, 1, 1, 1) gives √4 = 2; the squares are
            // summed in float before the double square root.
            return (float)(System.Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z
                + m_w * m_w));
        }

        /// <summary>
        /// Compute the Normalized vector of this object.
        /// </summary>
        public Vector4F Normalize() {
            // Divides all four components by the length, so (1, 1, 1, 1) becomes (0.5, 0.5, 0.5,
            // 0.5); a zero vector yields NaN in every component.
            float length = Length();
            return new Vector4F(m_x / length, m_y / length, m_z / length,
                m_w / length);
        }

        /// <summary>
        /// Get the array.
        /// </summary>
        public float[] GetArray() {
            // A fresh array in x, y, z, w order, the order the array constructor reads.
            float[] arrayf = new float[4];
            arrayf[0] = m_x;
            arrayf[1] = m_y;
            arrayf[2] = m_z;
            arrayf[3] = m_w;
            return arrayf;
        }
        #endregion Public Instance Methods

        //******************************************************************
        #region Public Methods
        public override bool Equals(object obj) {
            // Only another Vector4F can be equal; the type test also ensures the cast below is not
            // null.
            if ((obj == null) || (GetType() != obj.GetType())) {
                return false;
            }
            Vector4F p = obj as Vector4F;
            // Exact float comparison on all four components, with no tolerance.
            return m_x == p.m_x && m_y == p.m_y && m_z == p.m_z && m_w == p.m_w;
        }

        public override int GetHashCode() {
            // XOR of the four component hashes, so equal vectors hash equally; reordered
            // components such as (1, 2, 3, 4) and (4, 3, 2, 1) also share a hash.
            return m_x.GetHashCode() ^ m_y.GetHashCode() ^ m_z.GetHashCode() ^ m_w.GetHashCode();
        }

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
        /// w: W element.
        /// </summary>
        public string ToString(string format, IFormatProvider fp) {
            // A null format selects 'G', the layout the parameterless ToString produces.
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
                case "w":
                    return m_w.ToString(fp);
                case "G":
                    // Unlike the single-component cases, the raw floats are handed to
                    // string.Format, which formats them with the provider and separates them by
                    // single spaces.
                    return string.Format(fp, "{0} {1} {2} {3}",
                        m_x, m_y, m_z, m_w);
                default:
                    // Unknown or empty format strings throw FormatException.
                    throw new FormatException(string.Format(fp,
                "Invalid format string: '{0}'.", format));
                }
        }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="s">String</param>
        /// <param name="fp">Format provider</param>
        public static Vector4F Parse(string s, IFormatProvider fp) {
            if (s == null) {
                throw new ArgumentNullException("s");
            }

            // Outer whitespace is trimmed, but tokens must be split by exactly one whitespace
            // character; two in a row produce an empty token that float.Parse rejects.
            s = s.Trim();
            string[] ss = Regex.Split(s, @"\s");
            // At least four tokens are needed; any after the fourth are ignored.
            if (ss.Length < 4) {
                throw new FormatException("Format error in Vector4 string " + s);
            }

            // float.Parse uses the given provider, or the current culture when it is null, as it
            // is from the one-argument overload.
            float x = float.Parse(ss[0], fp);
            float y = float.Parse(ss[1], fp);
            float z = float.Parse(ss[2], fp);
            float w = float.Parse(ss[3], fp);

            return new Vector4F(x, y, z, w);
        }

        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="s">String</param>
        public static Vector4F Parse(string s) {
            return Parse(s, null);
        }
        #endregion Public Methods
    }

}
