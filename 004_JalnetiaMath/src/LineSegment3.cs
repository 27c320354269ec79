/*
 * Holds a 3D segment as a start and an end point, exposes both read-only, measures its length and
 * converts to and from text. The G format writes the start then the end. Parse reads the first
 * three numbers as the start and the next three as the end.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Jalnetia.Math
{
	[Serializable]
	[TypeConverter(typeof(StandardMathConverter<LineSegment3>))]
	[System.ComponentModel.ImmutableObject(true)]
	public class LineSegment3 : IFormattable
	{
		private Vector3 m_startPoint;
		private Vector3 m_endPoint;

		/// <summary>
		/// Both endpoints are a default Vector3.
		/// </summary>
		public LineSegment3() : this(new Vector3(), new Vector3())
		{
		}

		public LineSegment3(Vector3 startPos, Vector3 endPos)
		{
			m_startPoint = startPos;
			m_endPoint = endPos;
		}

		public Vector3 Start {
			get { return m_startPoint; }
		}

		public Vector3 End {
			get { return m_endPoint; }
		}

		/// <summary>
		/// The length is taken from End minus Start, so it does not depend on which endpoint is the
		/// start.
		/// </summary>
		public double Length()
		{
			return (m_endPoint - m_startPoint).Length();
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
			// s and e give one endpoint each, and a null format falls back to G. Any other code
			// throws FormatException.
			switch (format) {
				case "s":
					return m_startPoint.ToString(null, fp);
				case "e":
					return m_endPoint.ToString(null, fp);
				case "G":
					return string.Format(fp, "{0} {1}", m_startPoint, m_endPoint);
			}
			throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
		}

		public static LineSegment3 Parse(string s, IFormatProvider fp)
		{
			if (s == null) {
				throw new ArgumentNullException("s");
			}
			// The input is split as given, without trimming, on every single whitespace character.
			// The text must therefore start with a number and use one separator between numbers.
			// Anything after the sixth token is ignored.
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
			return new LineSegment3(new Vector3(n1, n2, n3), new Vector3(n4, n5, n6));
		}

		public static LineSegment3 Parse(string s)
		{
			return Parse(s, null);
		}
	}
}
