using System;
using System.ComponentModel;

namespace Jalnetia.Math
{
	/// <summary>
	/// Axis-aligned box stored as its center and full size. The extents are center ± size/2.
	/// </summary>
	[Serializable]
	[ImmutableObject(true)]
	[TypeConverter(typeof(StandardMathConverter<Box>))]
	public class Box
	{
		private Vector3 m_center;
		private Vector3 m_size;

		/// <summary>
		/// Initializes a new instance of the <see cref="Box"/> class.
		/// </summary>
		public Box ()
		{
			m_center = new Vector3();
			m_size = new Vector3();
		}

		

		/// <summary>
		/// Initializes a new instance of the <see cref="Box"/> class.
		/// </summary>
		/// <param name="center">The center.</param>
		/// <param name="size">The size.</param>
		public Box (Vector3 center, Vector3 size)
		{
			// The vectors are stored as given, with no null check.
			this.m_center = center;
			this.m_size = size;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Box"/> class.
		/// </summary>
		/// <param name="b">The b.</param>

		public Box (Box b)
		{
			if (b == null) {
				throw new ArgumentNullException("b");
				}
			this.m_center = b.m_center;
			this.m_size = b.m_size;
		}

		/// <summary>
		/// Gets the size.
		/// </summary>
		/// <value>The size.</value>
		public Vector3 Size {
			get { return m_size; }
		}

		/// <summary>
		/// Gets the center.
		/// </summary>
		/// <value>The center.</value>
		public Vector3 Center {
			get { return m_center; }
		}

		/// <summary>
		/// Gets the min X.
		/// </summary>
		/// <value>The min X.</value>
		public double MinX {
			// The half size is subtracted. With center X 5 and size X 4, MinX = 3 and MaxX = 7.
			get { return m_center.X - m_size.X / 2.0; }
		}

		/// <summary>
		/// Gets the max X.
		/// </summary>
		/// <value>The max X.</value>
		public double MaxX {
			get { return m_center.X + m_size.X / 2.0; }
		}

		/// <summary>
		/// Gets the min Y.
		/// </summary>
		/// <value>The min Y.</value>
		public double MinY {
			get { return m_center.Y - m_size.Y / 2.0; }
		}

		/// <summary>
		/// Gets the max Y.
		/// </summary>
		/// <value>The max Y.</value>
		public double MaxY {
			get { return m_center.Y + m_size.Y / 2.0; }
		}

		/// <summary>
		/// Gets the min Z.
		/// </summary>
		/// <value>The min Z.</value>
		public double MinZ {
			get { return m_center.Z - m_size.Z / 2.0; }
		}

		/// <summary>
		/// Gets the max Z.
		/// </summary>
		/// <value>The max Z.</value>
		public double MaxZ {
			get { return m_center.Z + m_size.Z / 2.0; }
		}

		/// <summary>
		/// Gets the area.
		/// </summary>
		/// <value>The area.</value>
		public double Area {
			// Surface area of all six faces. A 1×2×3 box gives 2(2+3+6) = 22.
			get { return 2 * (m_size.X * m_size.Y + m_size.X * m_size.Z + m_size.Y * m_size.Z); }
		}

		/// <summary>
		/// Gets the volume.
		/// </summary>
		/// <value>The volume.</value>
		public double Volume {
			get { return m_size.X * m_size.Y * m_size.Z; }
		}

		/// <summary>
		/// Unions the specified a.
		/// </summary>
		/// <param name="a">a.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box Union (Box a, Box b)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (b == null) {
				throw new ArgumentNullException("b");
				}
			// The union is the smallest box that encloses both boxes. It spans gaps when the boxes
			// are disjoint.
			double minx = System.Math.Min(a.MinX, b.MinX);
			double miny = System.Math.Min(a.MinY, b.MinY);
			double minz = System.Math.Min(a.MinZ, b.MinZ);
			double maxx = System.Math.Max(a.MaxX, b.MaxX);
			double maxy = System.Math.Max(a.MaxY, b.MaxY);
			double maxz = System.Math.Max(a.MaxZ, b.MaxZ);
			Vector3 center = new Vector3((minx + maxx) / 2.0, (miny + maxy) / 2.0, (minz + maxz) / 2.0);
			Vector3 size = new Vector3(maxx - minx, maxy - miny, maxz - minz);
			return new Box(center, size);
		}

		/// <summary>
		/// Intersections the specified a.
		/// </summary>
		/// <param name="a">a.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box Intersection (Box a, Box b)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
				}
			if (b == null) {
				throw new ArgumentNullException("b");
				}
			// When the boxes do not overlap on an axis, max < min there and the returned size on
			// that axis is negative rather than empty. For example, X ranges [0,1] and [2,3] give
			// a size of -1.
			double minx = System.Math.Max(a.MinX, b.MinX);
			double miny = System.Math.Max(a.MinY, b.MinY);
			double minz = System.Math.Max(a.MinZ, b.MinZ);
			double maxx = System.Math.Min(a.MaxX, b.MaxX);
			double maxy = System.Math.Min(a.MaxY, b.MaxY);
			double maxz = System.Math.Min(a.MaxZ, b.MaxZ);
			Vector3 center = new Vector3((minx + maxx) / 2.0, (miny + maxy) / 2.0, (minz + maxz) / 2.0);
			Vector3 size = new Vector3(maxx - minx, maxy - miny, maxz - minz);
			return new Box(center, size);
		}

		/// <summary>
		/// Equalses the specified obj.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns>The result of the calculation.</returns>
		public override bool Equals (object obj)
		{
			// If parameter is null or not the same type, return false.
			if (obj == null || GetType() != obj.GetType()) {
				return false;
				}
			Box t2 = (Box)obj;
			// Equality delegates to Vector3's exact comparison.
			return (m_center.Equals(t2.Center) && m_size.Equals(t2.Size));
		}

		public override int GetHashCode ()
		{
			int values = m_center.GetHashCode() ^ m_size.GetHashCode();
			return values;
		}

		/// <summary>
		/// Creates the from min max.
		/// </summary>
		/// <param name="min">The min.</param>
		/// <param name="max">The max.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box CreateFromMinMax (Vector3 min, Vector3 max)
		{
			// For example, min (0,0,0) and max (2,4,6) give center (1,2,3) and size (2,4,6).
			Vector3 center = 0.5 * (min + max);
			Vector3 size = max - min;
			return new Box(center, size);
		}

		/// <summary>
		/// Returns all eight corners, so the bounds of a transformed box can be taken from them.
		/// Each index bit selects max on an axis: bit 2 for X, bit 1 for Y, bit 0 for Z.
		/// </summary>
		private Vector3[] GetCornerPoints ()
		{
			Vector3[] p = new Vector3[8];
			p[0] = new Vector3(MinX, MinY, MinZ);
			p[1] = new Vector3(MinX, MinY, MaxZ);
			p[2] = new Vector3(MinX, MaxY, MinZ);
			p[3] = new Vector3(MinX, MaxY, MaxZ);
			p[4] = new Vector3(MaxX, MinY, MinZ);
			p[5] = new Vector3(MaxX, MinY, MaxZ);
			p[6] = new Vector3(MaxX, MaxY, MinZ);
			p[7] = new Vector3(MaxX, MaxY, MaxZ);
			return p;
		}

		/// <summary>
		/// Multiplies the specified m.
		/// </summary>
		/// <param name="m">The m.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box Multiply (Matrix4 m, Box b)
		{
			// Transforms every corner and takes the axis-aligned bounds of the result. Under a
			// rotation, the box grows to enclose the rotated shape.
			Vector3[] p = b.GetCornerPoints();
			// Corners are lifted with w = 1 so the matrix translation applies. The output w is
			// dropped without division.
			Vector3 v = (m * new Vector4(p[0], 1.0)).XYZ;
			double minx, miny, minz, maxx, maxy, maxz;
			// The first corner seeds both min and max, so the loop starts at index 1.
			minx = maxx = v.X;
			miny = maxy = v.Y;
			minz = maxz = v.Z;
			for (int i = 1; i < 8; i++) {
				v = (m * new Vector4(p[i], 1.0)).XYZ;
				minx = System.Math.Min(v.X, minx);
				miny = System.Math.Min(v.Y, miny);
				minz = System.Math.Min(v.Z, minz);
				maxx = System.Math.Max(v.X, maxx);
				maxy = System.Math.Max(v.Y, maxy);
				maxz = System.Math.Max(v.Z, maxz);
				}
			Box bout = CreateFromMinMax(new Vector3(minx, miny, minz), new Vector3(maxx, maxy, maxz));
			return bout;
		}

		/// <summary>
		/// Multiplies the specified m.
		/// </summary>
		/// <param name="m">The m.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box Multiply (Box b, Matrix4 m)
		{
			Vector3[] p = b.GetCornerPoints();
			// This is the row-vector form, v * m. It uses the same corner bounding as the column
			// form.
			Vector3 v = (new Vector4(p[0], 1.0) * m).XYZ;
			double minx, miny, minz, maxx, maxy, maxz;
			minx = maxx = v.X;
			miny = maxy = v.Y;
			minz = maxz = v.Z;
			for (int i = 1; i < 8; i++) {
				v = (new Vector4(p[i], 1.0) * m).XYZ;
				minx = System.Math.Min(v.X, minx);
				miny = System.Math.Min(v.Y, miny);
				minz = System.Math.Min(v.Z, minz);
				maxx = System.Math.Max(v.X, maxx);
				maxy = System.Math.Max(v.Y, maxy);
				maxz = System.Math.Max(v.Z, maxz);
				}
			Box bout = CreateFromMinMax(new Vector3(minx, miny, minz), new Vector3(maxx, maxy, maxz));
			return bout;
		}

		/// <summary>
		/// Multiplies the specified m.
		/// </summary>
		/// <param name="m">The m.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box Multiply (Matrix3 m, Box b)
		{
			Vector3[] p = b.GetCornerPoints();
			// A Matrix3 carries no translation, so this only rotates or scales about the origin.
			Vector3 v = m * p[0];
			double minx, miny, minz, maxx, maxy, maxz;
			minx = maxx = v.X;
			miny = maxy = v.Y;
			minz = maxz = v.Z;
			for (int i = 1; i < 8; i++) {
				v = m * p[i];
				minx = System.Math.Min(v.X, minx);
				miny = System.Math.Min(v.Y, miny);
				minz = System.Math.Min(v.Z, minz);
				maxx = System.Math.Max(v.X, maxx);
				maxy = System.Math.Max(v.Y, maxy);
				maxz = System.Math.Max(v.Z, maxz);
				}
			Box bout = CreateFromMinMax(new Vector3(minx, miny, minz), new Vector3(maxx, maxy, maxz));
			return bout;
		}

		/// <summary>
		/// Multiplies the specified m.
		/// </summary>
		/// <param name="m">The m.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box Multiply (Box b, Matrix3 m)
		{
			Vector3[] p = b.GetCornerPoints();
			// This is the row-vector form with a 3×3 matrix.
			Vector3 v = p[0] * m;
			double minx, miny, minz, maxx, maxy, maxz;
			minx = maxx = v.X;
			miny = maxy = v.Y;
			minz = maxz = v.Z;
			for (int i = 1; i < 8; i++) {
				v = p[i] * m;
				minx = System.Math.Min(v.X, minx);
				miny = System.Math.Min(v.Y, miny);
				minz = System.Math.Min(v.Z, minz);
				maxx = System.Math.Max(v.X, maxx);
				maxy = System.Math.Max(v.Y, maxy);
				maxz = System.Math.Max(v.Z, maxz);
				}
			Box bout = CreateFromMinMax(new Vector3(minx, miny, minz), new Vector3(maxx, maxy, maxz));
			return bout;
		}

		/// <summary>
		/// Implements the operator *.
		/// </summary>
		/// <param name="m">The m.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box operator * (Matrix4 m, Box b)
		{
			return Multiply(m, b);
		}

		/// <summary>
		/// Implements the operator *.
		/// </summary>
		/// <param name="m">The m.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box operator * (Box b, Matrix4 m)
		{
			return Multiply(b, m);
		}

		/// <summary>
		/// op Multiply.
		/// </summary>
		/// <param name="m">The m.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box operator * (Matrix3 m, Box b)
		{
			return Multiply(m, b);
		}

		/// <summary>
		/// op Multiply.
		/// </summary>
		/// <param name="m">The m.</param>
		/// <param name="b">The b.</param>
		/// <returns>The result of the calculation.</returns>
		public static Box operator * (Box b, Matrix3 m)
		{
			return Multiply(b, m);
		}
	}
}
