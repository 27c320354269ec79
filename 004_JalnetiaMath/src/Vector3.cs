using System;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Jalnetia.Math
{
	/// <summary>
	/// Immutable 3-component double vector. Every operation returns a new instance and no member
	/// writes to the fields after construction, so shared instances such as Zero can be handed out
	/// freely.
	/// </summary>
	[Serializable]
	[ImmutableObject(true)]
	[TypeConverter(typeof(StandardMathConverter<Vector3>))]
	public sealed class Vector3 : IFormattable
	{
		private double m_x;
		private double m_y;
		private double m_z;

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector3"/> class.
		/// </summary>
		public Vector3 ()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector3"/> class.
		/// </summary>
		/// <param name="valueV"> The  V.</param>

		public Vector3 (Vector3 valueV)
		{
			// A copy of another vector. A null source throws rather than producing a zero vector.
			if (valueV == null) {
				throw new ArgumentNullException("valueV");
				}
			m_x = valueV.m_x;
			m_y = valueV.m_y;
			m_z = valueV.m_z;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector3"/> class.
		/// </summary>
		/// <param name="x"> The  X.</param>
		/// <param name="y"> The  Y.</param>
		/// <param name="z"> The  Z.</param>
		public Vector3 (double x, double y, double z)
		{
			m_x = x;
			m_y = y;
			m_z = z;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector3"/> class.
		/// </summary>
		/// <param name="vec3"> Vector3 form array.</param>
		public Vector3 (double[] vec3)
		{
			// The array must hold at least three elements. Extra elements are ignored, and a
			// shorter array throws IndexOutOfRangeException at the first missing index.
			if (vec3 == null) {
				throw new ArgumentNullException("vec3");
				}
			m_x = vec3[0];
			m_y = vec3[1];
			m_z = vec3[2];
		}

		/// <summary>
		/// A single shared instance. This is only sound because the class exposes no way to change
		/// its components.
		/// </summary>
		private static readonly Vector3 m_zero = new Vector3();

		/// <summary>
		/// Returns a <see cref="Vector3"/> with components X = 0.0, Y = 0.0 and Z = 0.0
		/// </summary>
		public static Vector3 Zero {
			get { return m_zero; }
		}

		/// <summary>
		/// Gets the X.
		/// </summary>
		/// <value> The X.</value>
		public double X {
			get { return m_x; }
		}

		/// <summary>
		/// Gets the Y.
		/// </summary>
		/// <value> The Y.</value>
		public double Y {
			get { return m_y; }
		}

		/// <summary>
		/// Gets the Z.
		/// </summary>
		/// <value> The Z.</value>
		public double Z {
			get { return m_z; }
		}

		/// <summary>
		/// Gets the <see cref="double"/> at the specified index.
		/// </summary>
		public double this[int index] {
			get {
				// The valid indices are 0 to 2 in x, y, z order. Any other index throws.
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

		/// <summary>
		/// + Add(Vector3 a, Vector3 valueB).
		/// </summary>
		public static Vector3 operator + (Vector3 a, Vector3 valueB)
		{
			// Both operands are checked, so a null on either side reports which parameter was
			// null.
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (valueB == null) {
				throw new ArgumentNullException("valueB");
				}
			return new Vector3(a.m_x + valueB.m_x, a.m_y + valueB.m_y, a.m_z + valueB.m_z);
		}

		/// <summary>
		/// Adds the specified Vector3 to another.
		/// </summary>
		/// <param name="a"> a.</param>
		/// <param name="valueB"> The  B.</param>
		/// <returns> The result of the calculation.</returns>
		public static Vector3 Add (Vector3 a, Vector3 valueB)
		{
			return a + valueB;
		}

		/// <summary>
		/// - Subtract(Vector3 a, Vector3 valueB).
		/// </summary>
		public static Vector3 operator - (Vector3 a, Vector3 valueB)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (valueB == null) {
				throw new ArgumentNullException("valueB");
				}
			return new Vector3(a.m_x - valueB.m_x, a.m_y - valueB.m_y, a.m_z - valueB.m_z);
		}

		/// <summary>
		/// Subtracts the specified Vector3 from another.
		/// </summary>
		/// <param name="a"> a.</param>
		/// <param name="valueB"> The  B.</param>
		/// <returns> The result of the calculation.</returns>
		public static Vector3 Subtract (Vector3 a, Vector3 valueB)
		{
			return a - valueB;
		}

		/// <summary>
		/// * Multiply(double k, Vector3 a).
		/// </summary>
		public static Vector3 operator * (double k, Vector3 a)
		{
			// Only the scalar-on-the-left form exists. Writing v * k will not compile against this
			// class.
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			return new Vector3(k * a.m_x, k * a.m_y, k * a.m_z);
		}

		/// <summary>
		/// Multiplies the specified value with a Vector3.
		/// </summary>
		/// <param name="k"> The  K.</param>
		/// <param name="a"> The  A.</param>
		/// <returns> The result of the calculation.</returns>
		public static Vector3 Multiply (double k, Vector3 a)
		{
			return k * a;
		}
		/// <summary>
		/// Multiply(Vector3 aVector, Quaternion aQuat).
		/// </summary>
		public static Vector3 Multiply(Vector3 aVector, Quaternion aQuat)
		{
			// Rotates aVector by the quaternion using v + 2s(q×v) + 2(q×(q×v)), where q is the
			// vector part and s the scalar part. This matches a rotation only when the quaternion
			// has unit length. For example, (1,0,0) with s=cos45°, q=(0,0,sin45°) gives (0,1,0), a
			// 90° turn about Z.
			if (aQuat == null)
			{
				throw new System.ArgumentNullException("aQuat");
			}
			if (aVector == null)
			{
				throw new System.ArgumentNullException("aVector");
			}
			Vector3 vector1;
			Vector3 vector2;

            Vector3 vector3 = new Vector3(aQuat.V.X, aQuat.V.Y, aQuat.V.Z);
			// The inner cross product must be computed first, because vector2 is built from it
			// before vector1 is scaled.
			vector1 = Vector3.CrossProduct(vector3, aVector);
		    vector2 = Vector3.CrossProduct(vector3, vector1);
			// The scalings come after both cross products. Scaling vector1 earlier would feed the
			// scaled value into vector2.
			vector1 = Vector3.Multiply((2 * aQuat.S), vector1);
			vector2 = Vector3.Multiply(2.0, vector2);
			return ((aVector + vector1) + vector2);
		}

		/// <summary>
		/// - Negate(Vector3 a).
		/// </summary>
		public static Vector3 operator - (Vector3 a)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			return new Vector3(-a.m_x, -a.m_y, -a.m_z);
		}

		/// <summary>
		/// Negates the specified Vector3.
		/// </summary>
		/// <param name="a"> a.</param>
		/// <returns> The result of the calculation.</returns>
		public static Vector3 Negate (Vector3 a)
		{
			return -a;
		}

		/// <summary>
		/// Dots the product.
		/// </summary>
		/// <param name="a"> a.</param>
		/// <param name="valueB"> The  B.</param>
		public static double DotProduct (Vector3 a, Vector3 valueB)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (valueB == null) {
				throw new ArgumentNullException("valueB");
				}
			return a.m_x * valueB.m_x + a.m_y * valueB.m_y + a.m_z * valueB.m_z;
		}

		/// <summary>
		/// Makes a vector that is perpendicular to both input vectors using the cross product concept.
		/// </summary>
		/// <param name="a"> a.</param>
		/// <param name="valueB"> The  B.</param>
		public static Vector3 CrossProduct (Vector3 a, Vector3 valueB)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (valueB == null) {
				throw new ArgumentNullException("valueB");
				}
			// Right-handed cross product. For example, X cross Y = (1,0,0)×(0,1,0) = (0,0,1).
			// Swapping the operands negates the result.
			double cpx = a.Y * valueB.Z - a.Z * valueB.Y;
			double cpy = a.Z * valueB.X - a.X * valueB.Z;
			double cpz = a.X * valueB.Y - a.Y * valueB.X;

			return new Vector3(cpx, cpy, cpz);
		}

		/// <summary>
		/// Normalizes the specified Vector3).
		/// </summary>
		/// <param name="a"> a.</param>
		/// <returns> The result of the calculation.</returns>
		public static Vector3 Normalize (Vector3 a)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			return a.Normalize();
		}

		/// <summary>
		/// Lengths the specified instance.
		/// </summary>
		/// <returns> The result of the calculation.</returns>
		public double Length ()
		{
			// The components are squared without rescaling, so components above about 1e154
			// overflow to infinity.
			return System.Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z);
		}

		/// <summary>
		/// Lengths the SQR.
		/// </summary>
		public double LengthSqr ()
		{
			// Avoids the square root. Use it for comparisons, as Sphere.IntersectsWith does.
			return m_x * m_x + m_y * m_y + m_z * m_z;
		}

		/// <summary>
		/// Normalizes this instance.
		/// </summary>
		/// <returns> The result of the calculation.</returns>
		public Vector3 Normalize ()
		{
			// A zero-length vector divides 0 by 0 and yields NaN components rather than throwing.
			double Var_length = Length();
			return new Vector3(m_x / Var_length, m_y / Var_length, m_z / Var_length);
		}

		/// <summary>
		/// Parses the specified string.
		/// </summary>
		/// <param name="s"> A string.</param>
		public static Vector3 Parse (string s)
		{
			return Parse(s, null);
		}

		/// <summary>
		/// Parses the specified string.
		/// </summary>
		/// <param name="s"> A string.</param>
		/// <param name="fp"> The  FP.</param>
		public static Vector3 Parse (string s, IFormatProvider fp)
		{
			if (s == null) {
				throw new ArgumentNullException("s");
				}
			// Parts are split on single whitespace characters. Two spaces in a row produce an
			// empty part, which then fails double.Parse. Parts beyond the third are ignored.
			s = s.Trim();
			string[] sa = Regex.Split(s, @"\s");
			if (sa.Length < 3) {
				throw new FormatException("Format error in Vector3 string " + s);
				}
			// With a null provider, double.Parse uses the current culture. The text must use the
			// same culture that ToString used.
			double x = double.Parse(sa [0], fp);
			double y = double.Parse(sa [1], fp);
			double z = double.Parse(sa [2], fp);
			return new Vector3(x, y, z);
		}

		/// <summary>
		/// Gets the array.
		/// </summary>
		public double[] GetArray ()
		{
			double[] arrayTmp = new double[3];
			arrayTmp [0] = m_x;
			arrayTmp [1] = m_y;
			arrayTmp [2] = m_z;
			return arrayTmp;
		}

		/// <summary>
		/// Returns a Vector3F from this Vector3.
		/// </summary>
		public Vector3F ToVector3F ()
		{
			// The narrowing cast loses precision, and values beyond the float range become
			// infinity.
			return new Vector3F((float)m_x, (float)m_y, (float)m_z);
		}

		/// <summary>
		/// Converts to string.
		/// </summary>
		public override string ToString ()
		{
			return ToString(null, null);
		}

		/// <summary>
		/// Converts to string.
		/// </summary>
		public string ToString (string format, IFormatProvider fp)
		{
			// A null format means "G": space-separated x y z, which is the layout Parse reads
			// back.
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
			case "G":
				return string.Format("{0} {1} {2}", m_x.ToString(fp), m_y.ToString(fp), m_z.ToString(fp));
			default:
				throw new FormatException(string.Format("Invalid format string: '{0}'.", format));
				}
		}


		/// <summary>
		/// Exact floating-point comparison, so values that differ only by rounding are unequal. NaN
		/// components make a vector unequal even to itself.
		/// </summary>
		public override bool Equals (object obj)
		{
			// If parameter is null or not the same type, return false.
			if (obj == null || GetType() != obj.GetType()) {
				return false;
				}
			Vector3 v2 = (Vector3)obj;
			return ((m_x == v2.X) && (m_y == v2.Y) && (m_z == v2.Z));
		}

		public override int GetHashCode ()
		{
			// XOR of the component hashes. Permuted vectors such as (1,2,3) and (3,2,1) always
			// collide, and any two equal components cancel each other.
			int values = (m_x.GetHashCode() ^ m_y.GetHashCode() ^ m_z.GetHashCode());
			return values;
		}
	}
}
