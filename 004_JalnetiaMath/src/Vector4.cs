using System;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Jalnetia.Math
{
	/// <summary>
	/// Immutable 4-component double vector with the same value semantics as Vector3.
	/// </summary>
	[Serializable]
	[ImmutableObject(true)]
	[TypeConverter(typeof(StandardMathConverter<Vector4>))]
	public sealed class Vector4 : IFormattable
	{
		/// <summary>
		/// This field is public and readonly. Its instance is also returned by Zero.
		/// </summary>
		public static readonly Vector4 m_zero = new Vector4();
		private double m_x;
		private double m_y;
		private double m_z;
		private double m_w;

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector4"/> class with all Values initialized to 0.0
		/// </summary>
		public Vector4 ()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector4"/> class with the specified <see cref="Vector4"/>
		/// </summary>
		/// <param name="valueV"></param>
		public Vector4 (Vector4 valueV)
		{
			if (valueV == null) {
				throw new ArgumentNullException("valueV");
				}
			m_x = valueV.m_x;
			m_y = valueV.m_y;
			m_z = valueV.m_z;
			m_w = valueV.m_w;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="Vector4"/> class with the specified values
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <param name="w"></param>
		public Vector4 (double x, double y, double z, double w)
		{
			m_x = x;
			m_y = y;
			m_z = z;
			m_w = w;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector4"/> class with the specified <see cref="Vector3"/> and a w value
		/// </summary>
		/// <param name="valueV"></param>
		/// <param name="w"></param>
		public Vector4 (Vector3 valueV, double w)
		{
			// Takes x, y, z from the Vector3. The w parameter is usually 1 for points and 0 for
			// directions, as in Box.Multiply.
			if (valueV == null) {
				throw new ArgumentNullException("valueV");
				}
			m_x = valueV.X;
			m_y = valueV.Y;
			m_z = valueV.Z;
			m_w = w;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector4"/> class.
		/// </summary>
		/// <param name="vec3">The vec3.</param>
		public Vector4 (double[] vec3)
		{
			// The array must hold at least four elements in x, y, z, w order. Missing elements
			// throw IndexOutOfRangeException.
			if (vec3 == null) {
				throw new ArgumentNullException("vec3");
				}
			m_x = vec3[0];
			m_y = vec3[1];
			m_z = vec3[2];
			m_w = vec3[3];
		}

		/// <summary>
		/// Gets the zero.
		/// </summary>
		/// <value>The zero.</value>
		public static Vector4 Zero {
			get { return m_zero; }
		}

		/// <summary>
		/// Gets the X.
		/// </summary>
		/// <value>X.</value>
		public double X {
			get { return m_x; }
		}

		/// <summary>
		/// Gets the Y.
		/// </summary>
		/// <value>Y.</value>
		public double Y {
			get { return m_y; }
		}

		/// <summary>
		/// Gets the Z.
		/// </summary>
		/// <value>Z.</value>
		public double Z {
			get { return m_z; }
		}

		/// <summary>
		/// Gets the W.
		/// </summary>
		/// <value>W.</value>
		public double W {
			get { return m_w; }
		}

		/// <summary>
		/// Vector2 of this Vector4
		/// </summary>
		/// <value>The XY.</value>
		public Vector2 XY {
			// Builds a new Vector2 on every call and drops z and w.
			get { return new Vector2(m_x, m_y); }
		}

		/// <summary>
		/// Gets the XYZ.
		/// </summary>
		/// <value>The XYZ.</value>
		public Vector3 XYZ {
			// Drops w without dividing by it, so no perspective division happens here.
			get { return new Vector3(m_x, m_y, m_z); }
		}

		/// <summary>
		/// Gets the <see cref="System.Double"/> at the specified index.
		/// </summary>
		public double this[int index] {
			get {
				// The valid indices are 0 to 3 in x, y, z, w order. Any other index throws.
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

		/// <summary>
		/// Addition operator.
		/// </summary>
		/// <param name="a">a - Vector4.</param>
		/// <param name="valueB">B - Vector4.</param>
		/// <returns>Resultant Vector4.</returns>
		public static Vector4 operator + (Vector4 a, Vector4 valueB)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (valueB == null) {
				throw new ArgumentNullException("valueB");
				}
			return new Vector4(a.m_x + valueB.m_x, a.m_y + valueB.m_y, a.m_z + valueB.m_z, a.m_w + valueB.m_w);
		}

		/// <summary>
		/// Adds the specified Vector4 to another.
		/// </summary>
		/// <param name="a">Vector a - Vector4.</param>
		/// <param name="valueB">Vector b - Vector4.</param>
		/// <returns>Resultant Vector4.</returns>
		public static Vector4 Add (Vector4 a, Vector4 valueB)
		{
			return a + valueB;
		}

		/// <summary>
		/// Subtraction operator.
		/// </summary>
		/// <param name="a">a - Vector4.</param>
		/// <param name="valueB">B - Vector4.</param>
		/// <returns>Resultant Vector4</returns>
		public static Vector4 operator - (Vector4 a, Vector4 valueB)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (valueB == null) {
				throw new ArgumentNullException("valueB");
				}
			return new Vector4(a.m_x - valueB.m_x, a.m_y - valueB.m_y, a.m_z - valueB.m_z, a.m_w - valueB.m_w);
		}

		/// <summary>
		/// Subtracts the specified Vector4 from another.
		/// </summary>
		/// <param name="a">Vector a - Vector4 to subtract.</param>
		/// <param name="valueB">Vector b - Vector4 to be subtracted.</param>
		/// <returns>The result of the calculation.</returns>
		public static Vector4 Subtract (Vector4 a, Vector4 valueB)
		{
			return a - valueB;
		}

		/// <summary>
		/// Multiplication operator.
		/// </summary>
		/// <param name="k">The value to multiply by.</param>
		/// <param name="a">A - Vector4.</param>
		/// <returns>Resultant Vector4.</returns>
		public static Vector4 operator * (double k, Vector4 a)
		{
			// As with Vector3, only the scalar-first form k * v is defined.
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			return new Vector4(k * a.m_x, k * a.m_y, k * a.m_z, k * a.m_w);
		}

		/// <summary>
		/// Multiplies the specified value with a Vector4.
		/// </summary>
		/// <param name="k">The value to multiply by.</param>
		/// <param name="a">Vector to multiply.</param>
		/// <returns>The result of the calculation</returns>
		public static Vector4 Multiply (double k, Vector4 a)
		{
			return k * a;
		}

		/// <summary>
		/// Unary Negation operator.
		/// </summary>
		/// <param name="a">A - Vector4.</param>
		/// <returns>Vector4 with the originals negative values.</returns>
		public static Vector4 operator - (Vector4 a)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			return new Vector4(-a.m_x, -a.m_y, -a.m_z, -a.m_w);
		}

		/// <summary>
		/// Negates the specified Vector4.
		/// </summary>
		/// <param name="a">Vector4.</param>
		/// <returns>Vector4</returns>
		public static Vector4 Negate (Vector4 a)
		{
			return -a;
		}

		/// <summary>
		/// Makes the dot product from the two input Vector4.
		/// </summary>
		/// <param name="a">Vector a - Vector4.</param>
		/// <param name="valueB">Vector b - Vector4.</param>
		/// <returns>double Value</returns>
		public static double DotProduct (Vector4 a, Vector4 valueB)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (valueB == null) {
				throw new ArgumentNullException("valueB");
				}
			return a.m_x * valueB.m_x + a.m_y * valueB.m_y + a.m_z * valueB.m_z + a.m_w * valueB.m_w;
		}

		/// <summary>
		/// Normalizes the specified Vector4.
		/// </summary>
		/// <param name="a">Vector4.</param>
		/// <returns>Vector4</returns>
		public static Vector4 Normalize (Vector4 a)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			return a.Normalize();
		}

		/// <summary>
		/// Gets the length.
		/// </summary>
		/// <returns>Double.</returns>
		public double Length ()
		{
			// The length includes w. A point stored with w = 1 therefore has a length one unit
			// larger in the fourth dimension than its xyz length suggests.
			return System.Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z + m_w * m_w);
		}

		/// <summary>
		/// Normalizes this instance.
		/// </summary>
		public Vector4 Normalize ()
		{
			// A zero vector yields NaN components, and the result is normalized over all four
			// components.
			double Var_length = Length();
			return new Vector4(m_x / Var_length, m_y / Var_length, m_z / Var_length, m_w / Var_length);
		}

		/// <summary>
		/// Gets the array.
		/// </summary>
		public double[] GetArray ()
		{
			double[] arrayTmp = new double[4];
			arrayTmp[0] = m_x;
			arrayTmp[1] = m_y;
			arrayTmp[2] = m_z;
			arrayTmp[3] = m_w;
			return arrayTmp;
		}

		/// <summary>
		/// string Converter.
		/// </summary>
		/// <returns>String</returns>
		public override string ToString ()
		{
			return ToString(null, null);
		}

		/// <summary>
		/// string Converter.
		/// </summary>
		/// <param name="format">Usual Format string.</param>
		/// <param name="fp">IFormatProvider.</param>
		/// <returns>String.</returns>
		/// <exception cref="FormatException">Invalid Format String.</exception>
		public string ToString (string format, IFormatProvider fp)
		{
			// "G" gives four space-separated values, which is the layout Parse and Plane.Parse
			// read back.
			if (format == null) {
				format = "G";
				}
			switch (format) {
			case "x":
				return m_x.ToString(fp);
            case "y":
				return m_y.ToString(fp);
			case "z":
				return m_z.ToString(fp);
			case "w": 
				return m_w.ToString(fp);
			case "G":
				// This passes the doubles to string.Format with fp, whereas Vector3 calls
				// ToString(fp) on each. Both apply the provider.
				return string.Format(fp, "{0} {1} {2} {3}", m_x, m_y, m_z, m_w);
			default:
				throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
				}
		}

		/// <summary>
		/// Parses the specified string.
		/// </summary>
		/// <param name="fp">FormatProvider.</param>
		/// <param name="s">String.</param>
		/// <returns>Vector4.</returns>
		public static Vector4 Parse (string s, IFormatProvider fp)
		{
			if (s == null) {
				throw new ArgumentNullException("s");
				}
			s = s.Trim();
			// Single whitespace characters are separators, so repeated spaces create empty parts
			// that fail to parse. Only the first four parts are used.
			string[] sa = Regex.Split(s, @"\s");
			if (sa.Length < 4) {
				throw new FormatException("Format error in Vector4 string " + s);
				}
			// A null provider falls back to the current culture.
			double x = Double.Parse(sa [0], fp);
			double y = Double.Parse(sa [1], fp);
			double z = Double.Parse(sa [2], fp);
			double w = Double.Parse(sa [3], fp);
			return new Vector4(x, y, z, w);
		}

		/// <summary>
		/// Parses the specified string.
		/// </summary>
		/// <param name="s">String.</param>
		/// <returns>Vector4.</returns>
		public static Vector4 Parse (string s)
		{
			return Parse(s, null);
		}

		public override bool Equals (object obj)
		{
			// If parameter is null or not the same type, return false.
			if (obj == null || GetType() != obj.GetType()) {
				return false;
				}
			Vector4 v2 = (Vector4)obj;
			// Exact comparison on all four components.
			return ((m_x == v2.m_x) && (m_y == v2.m_y)
				&& (m_z == v2.m_z) && (m_w == v2.m_w));
		}

		public override int GetHashCode ()
		{
			// The XOR hash collides for permuted components and cancels on any equal pair.
			int values = (m_x.GetHashCode() ^ m_y.GetHashCode()
				^ m_z.GetHashCode() ^ m_w.GetHashCode());
			return values;
		}
	}
}
