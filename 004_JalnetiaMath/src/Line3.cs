/*
 * Represents an infinite line in 3D as a point plus a direction vector, with text formatting and
 * parsing. Line3FromPoints derives the direction from two points through Normalize. The
 * constructors store whatever direction they are given. ToString's G form writes the point then
 * the direction, and Parse reads them back in that order.
 */
using System;
using System.Text.RegularExpressions;

namespace Jalnetia.Math
{
	[Serializable]
	[System.ComponentModel.ImmutableObject(true)]
	[System.ComponentModel.TypeConverter(typeof(StandardMathConverter<Line3>))]
	public class Line3 : IFormattable
	{
		private Vector3 m_dir;

		private Vector3 m_point;

		/// <summary>
		/// The default line passes through a default Vector3 along (1, 0, 0).
		/// </summary>
		public Line3()
		{
			m_dir = new Vector3(1, 0, 0);
			m_point = new Vector3();
		}

		public Line3(Vector3 p0, Vector3 dir)
		{
			m_dir = dir;
			m_point = p0;
		}

		public Line3(Line3 l)
		{
			if (l == null) {
				throw new ArgumentNullException("l");
			}
			m_dir = l.m_dir;
			m_point = l.m_point;
		}

		public static Line3 Line3FromPoints(Vector3 p1, Vector3 p2)
		{
			// p1 becomes the line's point and the direction comes from p2 minus p1, so swapping
			// the arguments reverses the direction.
			return new Line3(p1, (p2 - p1).Normalize());
		}

		public override string ToString()
		{
			return ToString(null, null);
		}
		public string ToString(string format, IFormatProvider fp)
		{
			if (format == null) {
				format = "G";
			}
			// p and d give only the point or only the direction, and a null format falls back to
			// G. Any other code throws FormatException.
			switch (format) {
				case "p":
					return m_point.ToString(null, fp);
				case "d":
					return m_dir.ToString(null, fp);
				case "G":
					return string.Format(fp, "{0} {1}", m_point, m_dir);
			}
			throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
		}

		public static Line3 Parse(string s, IFormatProvider fp)
		{
			if (s == null) {
				throw new ArgumentNullException("s");
			}
			// The text is trimmed and then split on each single whitespace character, so the six
			// numbers need exactly one separator between them. Tokens after the sixth are ignored.
			s = s.Trim();
			string[] numbers = Regex.Split(s, "\\s");
			if (numbers.Length < 6) {
				throw new FormatException("Format error in Line3 string " + s);
			}
			double n1 = double.Parse(numbers[0], fp);
			double n2 = double.Parse(numbers[1], fp);
			double n3 = double.Parse(numbers[2], fp);
			double n4 = double.Parse(numbers[3], fp);
			double n5 = double.Parse(numbers[4], fp);
			double n6 = double.Parse(numbers[5], fp);
			// The first three numbers form the point and the next three form the direction.
			return new Line3(new Vector3(n1, n2, n3), new Vector3(n4, n5, n6));
		}

		public static Line3 Parse(string s)
		{
			return Parse(s, null);
		}

	}
}
