using System;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Jalnetia.Math
{
	/// <summary>
	/// Axis-aligned rectangle stored as its lower-left corner and size. Y grows upward, so Top = Y
	/// + Height and Bottom = Y.
	/// </summary>
	[Serializable]
	[ImmutableObject(true)]
	[TypeConverter(typeof(StandardMathConverter<Rectangle>))]
	public class Rectangle
	{
		private Vector2 m_position;
		private Vector2 m_size;

		/// <summary>
		/// Initializes a new instance of the <see cref="Rectangle"/> class.
		/// </summary>
		public Rectangle ()
		{
			// The default instance is a zero-size rectangle at the origin, so its properties never
			// hit null.
			m_position = new Vector2();
			m_size = new Vector2();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Rectangle"/> class.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		public Rectangle (double x, double y, double width, double height)
		{
			m_position = new Vector2(x, y);
			m_size = new Vector2(width, height);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Rectangle"/> class.
		/// </summary>
		/// <param name="position">The position.</param>
		/// <param name="size">The size.</param>
		public Rectangle (Vector2 position, Vector2 size)
		{
			// The vectors are stored as given, with no null check. A null here surfaces later,
			// when a property reads it.
			m_position = position;
			m_size = size;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Rectangle"/> class.
		/// </summary>
		/// <param name="r">The r.</param>
		public Rectangle (Rectangle r)
		{
			if (r == null) {
				throw new ArgumentNullException("r");
				}
			// This shares the source's Vector2 instances rather than copying them.
			m_position = r.Position;
			m_size = r.Size;
		}

		/// <summary>
		/// Gets the position.
		/// </summary>
		/// <value>The position.</value>
		public Vector2 Position {
			get { return m_position; }
		}

		/// <summary>
		/// Gets the size.
		/// </summary>
		/// <value>The size.</value>
		public Vector2 Size {
			get { return m_size; }
		}

		/// <summary>
		/// Gets the lower left.
		/// </summary>
		/// <value>The lower left.</value>
		public Vector2 LowerLeft {
			get { return m_position; }
		}

		/// <summary>
		/// Gets the lower right.
		/// </summary>
		/// <value>The lower right.</value>
		public Vector2 LowerRight {
			// For example, position (1,2) and size (3,4) give a lower-right corner of (4,2).
			get { return Vector2.Add(m_position, new Vector2(m_size.X, 0.0)); }
		}

		/// <summary>
		/// Gets the upper left.
		/// </summary>
		/// <value>The upper left.</value>
		public Vector2 UpperLeft {
			get { return Vector2.Add(m_position, new Vector2(0.0, m_size.Y)); }
		}

		/// <summary>
		/// Gets the upper right.
		/// </summary>
		/// <value>The upper right.</value>
		public Vector2 UpperRight {
			get { return Vector2.Add(m_position, m_size); }
		}

		/// <summary>
		/// Gets the right.
		/// </summary>
		/// <value>The right.</value>
		public double Right {
			get { return (m_position.X + m_size.X); }
		}

		/// <summary>
		/// Gets the bottom.
		/// </summary>
		/// <value>The bottom.</value>
		public double Bottom {
			get { return m_position.Y; }
		}

		/// <summary>
		/// Gets the width.
		/// </summary>
		/// <value>The width.</value>
		public double Width {
			get { return m_size.X; }
		}

		/// <summary>
		/// Gets the height.
		/// </summary>
		/// <value>The height.</value>
		public double Height {
			get { return m_size.Y; }
		}

		/// <summary>
		/// Gets the left.
		/// </summary>
		/// <value>The left.</value>
		public double Left {
			get { return m_position.X; }
		}

		/// <summary>
		/// Gets the top.
		/// </summary>
		/// <value>The top.</value>
		public double Top {
			// Top is the larger y value. With position (1,2) and size (3,4), Top = 6 and Bottom =
			// 2.
			get { return m_position.Y + m_size.Y; }
		}

		/// <summary>
		/// Gets the center.
		/// </summary>
		/// <value>The center.</value>
		public Vector2 Center {
			get {
			// The center is the position plus half the size. With position (1,2) and size (3,4),
			// the center is (2.5,4).
			return new Vector2((m_position.X + m_size.X * 0.5),
			(m_position.Y + m_size.Y * 0.5));
				}
		}

		/// <summary>
		/// Gets the area.
		/// </summary>
		/// <value>The area.</value>
		public double Area {
			// A negative width or height yields a negative area, because nothing checks the signs.
			get { return m_size.X * m_size.Y; }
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
		/// To the string.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="fp">The IFormatProvider.</param>
		/// <returns>String.</returns>
		/// <exception cref="FormatException">Invalid Format String.</exception>
		public string ToString (string format, IFormatProvider fp)
		{
			if (format == null) {
				format = "G";
				}
			switch (format) {
			case "G":
				// The layout is x y width height, which is the order Parse expects.
				return string.Format(fp, "{0} {1} {2} {3}", m_position.X.ToString(fp), m_position.Y.ToString(fp), m_size.X.ToString(fp), m_size.Y.ToString(fp));
			default:
				throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
				}
		}

		public static Rectangle Parse (string s)
		{
			return Parse(s, null);
		}

		public static Rectangle Parse (string s, IFormatProvider fp)
		{
			if (s == null) {
				throw new ArgumentNullException("s");
				}
			s = s.Trim();
			// The four parts are read as x, y, width and height, in that order.
			string[] sa = Regex.Split(s, @"\s");
			if (sa.Length < 4) {
				throw new FormatException("Format error in Rectagle string " + s);
				}
			double x = Double.Parse(sa [0], fp);
			double y = Double.Parse(sa [1], fp);
			double z = Double.Parse(sa [2], fp);
			double w = Double.Parse(sa [3], fp);
			return new Rectangle(x, y, z, w);
		}
	}
}
