using System;
using System.ComponentModel;

namespace Jalnetia.Math
{
	/// <summary>
	/// A class representing a Plane.
	/// </summary>
	[Serializable]
	[ImmutableObject(true)]
	[TypeConverter(typeof(StandardMathConverter<Plane>))]
	public class Plane: IFormattable
	{
		/// <summary>
		/// Plane equation ax + by + cz + d = 0, stored as (a, b, c, d). The normal is not
		/// necessarily unit length.
		/// </summary>
		private Vector4 m_plane;

		/// <summary>
		/// Initializes a new instance of the <see cref="Plane"/> class. It's a plane in X,Y horizontal.
		/// </summary>
		public Plane ()
		{
			// The default is the plane z = 0, with normal (0,0,1) and d = 0.
			m_plane = new Vector4(0, 0, 1, 0);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Plane"/> class from a point on a plane and a normal.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="normal">The normal.</param>
		public Plane (Vector3 point, Vector3 normal)
		{
			if (normal == null) {
				throw new ArgumentNullException("normal");
				}
			// d is chosen so the point satisfies the equation. The normal is kept unnormalized,
			// unlike in the three-point constructor.
			double d = -Vector3.DotProduct(point, normal);
			m_plane = new Vector4(normal.X, normal.Y, normal.Z, d);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Plane"/> class form 3 points.
		/// </summary>
		/// <param name="p1">The p1.</param>
		/// <param name="p2">The p2.</param>
		/// <param name="p3">The p3.</param>
		public Plane (Vector3 p1, Vector3 p2, Vector3 p3)
		{
			// The normal follows the winding order p1→p2→p3. Collinear points give a zero cross
			// product, and normalizing it yields NaN.
			Vector3 a = p2 - p1;
			Vector3 b = p3 - p1;
			Vector3 normal = Vector3.CrossProduct(a, b).Normalize();
			// For example, the points (0,0,1), (1,0,1) and (0,1,1) give normal (0,0,1) and d = -1.
			double d = -Vector3.DotProduct(p1, normal);
			this.m_plane = new Vector4(normal.X, normal.Y, normal.Z, d);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Plane"/> class.
		/// </summary>
		/// <param name="a">The a.</param>
		/// <param name="b">The b.</param>
		/// <param name="c">The c.</param>
		/// <param name="d">The d.</param>
		public Plane (double a, double b, double c, double d)
		{
			m_plane = new Vector4(a, b, c, d);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Plane"/> class.
		/// </summary>
		/// <param name="planeEquation">The plane equation.</param>
		public Plane (Vector4 planeEquation)
		{
			m_plane = planeEquation;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Plane"/> class.
		/// </summary>
		/// <param name="plane">The plane.</param>
		public Plane (Plane plane)
		{
			if (plane == null) {
				throw new ArgumentNullException("plane");
				}
			m_plane = plane.m_plane;
		}
		/// <summary>
		/// Gets the normal.
		/// </summary>
		/// <value>The normal.</value>
		public Vector3 Normal {
			// Normalized on every read. The stored coefficients keep their original scale.
			get { return m_plane.XYZ.Normalize(); }
		}

		/// <summary>
		/// Gets the ABCD.
		/// </summary>
		/// <value>The ABCD.</value>
		public Vector4 ABCD {
			get { return m_plane; }
		}

		public double A {
			get { return m_plane.X; }
		}

		public double B {
			get { return m_plane.Y; }
		}

		public double C {
			get { return m_plane.Z; }
		}

		public double D {
			get { return m_plane.W; }
		}

		/// <summary>
		/// Distances to.
		/// </summary>
		/// <param name="point">The point.</param>
		public double DistanceTo (Vector3 point)
		{
			Vector3 n = m_plane.XYZ;
			// Dividing by the normal length makes the signed distance correct for unnormalized
			// coefficients. For example, (0,0,2,-2) and the point (0,0,3) give (6-2)/2 = 2. The
			// result is negative on the side opposite the normal.
			double dist = (Vector3.DotProduct(n, point) + m_plane.W) / n.Length();
			return dist;
		}

		/// <summary>
		/// Returns a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
		/// </summary>
		/// 
		/// <returns>
		/// A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
		/// </returns>
		public override string ToString ()
		{
			return ToString(null, null);
		}

		/// <summary>
		/// Converts to string.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="fp">The format provider.</param>
		/// <exception cref="T:System.FormatException"><paramref name="format"></paramref> is invalid.</exception>
		/// <exception cref="FormatException">Invalid Format string</exception>
		public string ToString (string format, IFormatProvider fp)
		{
			if (format == null) {
				format = "G";
				}
			switch (format) {
			case "p":
				return m_plane.ToString(null, fp);
			case "G":
				// Both "G" and "p" produce Vector4's four space-separated values, which is the
				// form Parse reads back.
				return string.Format(fp, "{0}", m_plane);
			default:
				throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
				}
		}

		public static Plane Parse (string s, IFormatProvider fp)
		{
		  if (s == null) {
		  throw new ArgumentNullException("s");
		  }
		  // Parsing delegates to Vector4, so it takes four whitespace-separated coefficients a b c
		  // d.
		  Vector4 v = Vector4.Parse(s, fp);
		  return new Plane(v);
		}

		public static Plane Parse (string s)
		{
		return Parse(s, null);
		}
	}
}
