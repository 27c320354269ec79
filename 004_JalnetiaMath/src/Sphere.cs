using System;
using System.ComponentModel;

namespace Jalnetia.Math
{
	/// <summary>
	/// A class representing a Sphere.
	/// </summary>
	[Serializable]
	[ImmutableObject(true)]
	[TypeConverter(typeof(StandardMathConverter<Sphere>))]
	public class Sphere : IFormattable
	{
		/// <summary>
		/// Sphere stored as a center and radius. The radius is not checked for sign.
		/// </summary>
		private Vector3 m_center;
		private double m_radius;

		/// <summary>
		/// Initializes a new instance of the <see cref="Sphere"/> class with the Center to (0.0/0.0/0.0) and the Radius to 0.0.
		/// </summary>
		public Sphere ()
		{
			// The default instance has its center at the origin and a radius of 0.
			m_center = new Vector3();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Sphere"/> class with specified Center and Radius.
		/// </summary>
		/// <param name="center">The center.</param>
		/// <param name="radius">The radius.</param>
		public Sphere (Vector3 center, double radius)
		{
			// The center is stored as given, with no null check.
			m_center = center;
			m_radius = radius;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Sphere"/> class with specified other <see cref="Sphere"/>.
		/// </summary>
		/// <param name="s">The s.</param>
		public Sphere (Sphere s)
		{
			if (s == null) {
				throw new ArgumentNullException("s");
				}
			m_center = s.m_center;
			m_radius = s.m_radius;
		}

		/// <summary>
		/// Gets the actual <see cref="Vector3"/> from this Sphere's Center
		/// </summary>
		/// <value>The center.</value>
		public Vector3 Center {
			get { return this.m_center; }
		}

		/// <summary>
		/// Gets the actual radius from this Sphere.
		/// </summary>
		/// <value>The radius.</value>
		public double Radius {
			get { return this.m_radius; }
		}
		/// <summary>
		/// Gets the surface area of this <see cref="Sphere"/>
		/// </summary>
		/// <value>The area.</value>
		public double Area {
			get { return 4.0 * System.Math.PI * m_radius * m_radius; }
		}

		/// <summary>
		/// Gets the volume of this <see cref="Sphere"/>
		/// </summary>
		/// <value>The volume.</value>
		public double Volume {
			get { return 4.0 * System.Math.PI * m_radius * m_radius * m_radius / 3.0; }
		}

		/// <summary>
		/// Determines whether this instance intersects with another specified <see cref="Sphere"/>.
		/// </summary>
		/// <param name="otherSphere">The other <see cref="Sphere"/>.</param>
		/// <returns>
		/// 	<c>true</c> if this instance intersects with the specified other <see cref="Sphere"/>; otherwise, <c>false</c>.
		/// </returns>
		public bool IntersectsWith (Sphere otherSphere)
		{
			if (otherSphere == null) {
				throw new ArgumentNullException("otherSphere");
				}
			// Squared lengths avoid a square root. Touching spheres count as intersecting, because
			// the test uses <=.
			Vector3 distVec = m_center - otherSphere.m_center;
			double radSum = m_radius + otherSphere.m_radius;
			// For example, centers 3 apart with radii 1 and 2 give 9 <= 9, which is true.
			return (distVec.LengthSqr() <= radSum * radSum);
		}

		///<summary>
		///Gets the Distance between two Spheres.
		///</summary>
		public static double Distance (Sphere a, Sphere b)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (b == null) {
				throw new ArgumentNullException("b");
				}
			Vector3 distVec = a.m_center - b.m_center;
			// Gap between the surfaces. The result is negative when the spheres overlap, for
			// example -1 for centers 2 apart with radii 1 and 2.
			return distVec.Length() - (a.m_radius + b.m_radius);
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"></see> is equal to the current <see cref="T:System.Object"></see>.
		/// </summary>
		/// 
		/// <returns>
		/// true if the specified <see cref="T:System.Object"></see> is equal to the current <see cref="T:System.Object"></see>; otherwise, false.
		/// </returns>
		/// <param name="obj">The <see cref="T:System.Object"></see> to compare with the current <see cref="T:System.Object"></see>.</param>
		public override bool Equals (object obj)
		{
			// If parameter is null or not the same type, return false.
			if (obj == null || GetType() != obj.GetType()) {
				return false;
				}
			Sphere t2 = (Sphere)obj;
			// Exact comparison of both center and radius.
			return (m_center.Equals(t2.Center) && m_radius.Equals(t2.Radius));
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// 
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"></see>.
		/// </returns>

		public override int GetHashCode ()
		{
			int values = m_center.GetHashCode() ^ m_radius.GetHashCode();
			return values;
		}

#region string conversions
		/// <summary>
		/// Returns a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
		/// </summary>
		/// 
		/// <returns>
		/// A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
		/// </returns>
		public override string ToString ()
		{
			return this.ToString(null, null);
		}

		/// <summary>
		/// Converts to string.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="fp">The format provider.</param>
		/// <exception cref="T:System.FormatException"><paramref name="format"></paramref> is invalid.</exception>
		/// <exception cref="FormatException">Invalid Format String.</exception>
		public string ToString (string format, IFormatProvider fp)
		{
			if (format == null) {
				format = "G";
				}
			switch (format) {
			case "c":
				// "c" and "r" return only the center or the radius.
				return m_center.ToString(null, fp);
			case "r":
				return m_radius.ToString(null, fp);
			case "G":
				// "G" writes "(center, radius)". The center inside uses Vector3's default
				// space-separated form and ignores fp.
				return string.Format(fp, "({0}, {1})", m_center, m_radius);
			default:
				throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
				}
		}
#endregion
	}
}
