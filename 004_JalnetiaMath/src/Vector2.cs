using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Jalnetia.Math
{
	/// <summary>
	/// Two dimensional vector. Standard, row vector.
	/// Its component order is as follows:
	///  x
	///  y
	/// </summary>
	[Serializable()]
	[TypeConverter(typeof(StandardMathConverter<Vector2>))]
	[ImmutableObject(true)]
	public sealed class Vector2 : IFormattable
	{
		/// <summary>
		/// The type has no setters, so one shared zero instance serves every caller.
		/// </summary>
		private static readonly Vector2 m_zero = new Vector2();

		/// <summary>
		/// Vector with all fields initialized to 0.
		/// </summary>
		public Vector2()
		{
			// various fields are for implicit
			// initilization by CLR to 0.
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public Vector2(Vector2 valueV)
		{
			if (valueV == null)
			{
				throw new ArgumentNullException("valueV");
			}
			m_x = valueV.m_x;
			m_y = valueV.m_y;
		}

		/// <summary>
		/// Vector with the given x and y.
		/// </summary>
		public Vector2(double x, double y)
		{
			m_x = x;
			m_y = y;
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="vec2">Array of doubles of 2D vector in standard order.</param>
		public Vector2(double[] vec2)
		{
			if (vec2 == null)
			{
				throw new ArgumentNullException("vec2");
			}
			// Needs at least two elements; a shorter array throws IndexOutOfRangeException, and
			// extra elements are ignored.
			m_x = vec2[0];
			m_y = vec2[1];
		}

		/// <summary>
		/// Zero vector
		/// </summary>
		public static Vector2 Zero
		{
			get
			{
				return m_zero;
			}
		}

		/// <summary>
		/// Return x part of the vector.
		/// </summary>
		public double X
		{
			get
			{
				return m_x;
			}
		}

		/// <summary>
		/// Return y part of the vector.
		/// </summary>
		public double Y
		{
			get
			{
				return m_y;
			}
		}

		/// <summary>
		/// Vector component using indexing. 
		/// </summary>
		/// <param name="index">0 to get x, 1 to get y</param>
		/// <returns>Component at specified index.</returns>
		public double this[int index]
		{
			get
			{
				// Only 0 and 1 are valid indices; anything else throws.
				switch (index)
				{
					case 0:
						return m_x;
					case 1:
						return m_y;
					default:
						throw new ArgumentOutOfRangeException("index");
				}
			}
		}	

		/// <summary>
		/// Vector addition.
		/// </summary>
		/// <param name="a">The first vector.</param>
		/// <param name="valueB">The second vector.</param>
		/// <returns>Result vector.</returns>
		public static Vector2 operator+(Vector2 a, Vector2 valueB)
		{
			if (a == null)
			{
				throw new ArgumentNullException("a");
			}
			if (valueB == null)
			{
				throw new ArgumentNullException("valueB");
			}
			return new Vector2(a.m_x + valueB.m_x, 
				a.m_y + valueB.m_y);
		}

		/// <summary>
		/// Vector addition.
		/// </summary>
		/// <param name="a">The first vector.</param>
		/// <param name="valueB">The second vector.</param>
		/// <returns>Result vector.</returns>
		public static Vector2 Add(Vector2 a, Vector2 valueB)
		{
			return a + valueB;
		}

		/// <summary>
		/// Removes a vector from another./ 
		/// </summary>
		/// <param name="a">The first vector.</param>
		/// <param name="valueB">The second vector.</param>
		/// <returns>Result vector.</returns>
		public static Vector2 operator-(Vector2 a, Vector2 valueB)
		{
			if (a == null)
			{
				throw new ArgumentNullException("a");
			}
			if (valueB == null)
			{
				throw new ArgumentNullException("valueB");
			}
			return new Vector2(a.m_x - valueB.m_x, 
				a.m_y - valueB.m_y);
		}

		/// <summary>
		/// Removes a vector from another./ 
		/// </summary>
		/// <param name="a">The first vector.</param>
		/// <param name="valueB">The second vector.</param>
		/// <returns>Result vector.</returns>
		public static Vector2 Subtract(Vector2 a, Vector2 valueB)
		{
			return a - valueB; 
		}

		/// <summary>
		/// Returns scaled vector.
		/// </summary>
		/// <param name="k">The scaling factor.</param>
		/// <param name="a">The vector.</param>
		/// <returns>Result vector.</returns>
		public static Vector2 operator*(double k, Vector2 a)
		{
			if (a == null)
			{
				throw new ArgumentNullException("a");
			}
			return new Vector2(k * a.m_x, k * a.m_y);
		}

		/// <summary>
		/// Returns scaled vector.
		/// </summary>
		/// <param name="k">The scaling factor.</param>
		/// <param name="a">The vector.</param>
		/// <returns>Result vector.</returns>
		public static Vector2 Multiply(double k, Vector2 a)
		{
			return k * a;
		}

		/// <summary>
		/// Returns vector opposite to the vector.
		/// </summary>
		/// <param name="a">The vector to negate.</param>
		/// <returns>Negated vector.</returns>
		public static Vector2 operator-(Vector2 a)
		{
			if (a == null)
			{
				throw new ArgumentNullException("a");
			}
			return new Vector2(-a.m_x, -a.m_y);
		}

		/// <summary>
		/// Returns vector opposite to the vector.
		/// </summary>
		/// <param name="a">The vector to negate.</param>
		/// <returns>Negated vector.</returns>
		public static Vector2 Negate(Vector2 a)
		{
			return -a;
		}

		/// <summary>
		/// Returns dot product of two vectors.
		/// </summary>
		/// <param name="a">The first vector.</param>
		/// <param name="valueB">The second vector.</param>
		/// <returns>Dot product value.</returns>
		public static double DotProduct(Vector2 a, Vector2 valueB)
		{
			if (a == null)
			{
				throw new ArgumentNullException("a");
			}
			if (valueB == null)
			{
				throw new ArgumentNullException("valueB");
			}
			return a.m_x * valueB.m_x + a.m_y * valueB.m_y;
		}

		/// <summary>
		/// Normalizes a vector.
		/// </summary>
		/// <param name="a">Vector to normalize.</param>
		/// <returns>Normalized vector.</returns>
		public static Vector2 Normalize(Vector2 a)
		{
            if (a is null)
			{
				throw new ArgumentNullException("a");
			}
			return a.Normalize();
		}

		/// <summary>
		/// Returns the length of the vector.
		/// </summary>
		/// <returns>Length of vector.</returns>
		public double Length()
		{
			return System.Math.Sqrt(m_x * m_x + m_y * m_y);
		}

		/// <summary>
		/// Returns the squared length of the vector.
		/// </summary>
		/// <returns>Squared Length of vector.</returns>
		public double LengthSqr()
		{
			return m_x * m_x + m_y * m_y;
		}

		/// <summary>
		/// Normalizes vector.
		/// </summary>
		/// <returns>Normalized vector.</returns>
		public Vector2 Normalize()
		{		
			double length = Length();

			// A zero vector divides 0 by 0 and returns NaN components.
			return new Vector2(m_x/length, m_y/length);
		}

		/// <summary>
		/// Return array representing vector.
		/// </summary>
		/// <returns>Array of doubles.</returns>
		public double[] GetArray()
		{
			// A new array is returned each call, so callers may change it without affecting the
			// vector.
			double[] vec2 = new double[2];
			vec2[0] = m_x;
			vec2[1] = m_y;			
			return vec2;
		}

		/// <summary>
		/// String representation of the vector.
		/// </summary>
		/// <returns>String representing vector in "x y" format.</returns>
		public override string ToString()
		{
			return ToString(null, null);
		}

		/// <summary>
		/// String representation of the vector.
		/// Also custom formating methods are supported:
		/// 'x' - Only return x,
		/// 'y' - Only return y,
		/// 'G'	- Show x y.
		/// </summary>
		/// <param name="format">Specifies what to return.</param>
		/// <param name="fp">Specifies valid parameters for the format method.</param>
		/// <returns>String representing vector in "x y" format.</returns>
		public string ToString(string format, IFormatProvider fp)
		{
			if (format == null) format = "G";

			switch (format)
			{
				case "x":
					return m_x.ToString(fp);
				case "y":
					return m_y.ToString(fp);
				case "G":
					// Separated by a single space, which is the separator Parse splits on.
					return string.Format(fp, "{0} {1}", m_x.ToString(fp), 
						m_y.ToString(fp));
				default:
					throw new FormatException(string.Format(fp, 
						"Invalid format string: '{0}'.", format));
			}
		}

		/// <summary>
		/// Creates Vector2 class initialized from string.
		/// </summary>
		/// <param name="s">String that is expected to have format: "x y"</param>
		/// <returns>Vector2.</returns>
		public static Vector2 Parse(string s)
		{
			return Parse(s, null);
		}

		/// <summary>
		/// Creates Vector2 class initialized from string.
		/// </summary>
		/// <param name="s">String that is expected to have format: "x y"</param>
		/// <param name="fp">Specifies valid parameters for the format method.</param>
		/// <returns>Vector2.</returns>
		public static Vector2 Parse(string s, IFormatProvider fp)
		{
			if (s is null)
			{
				throw new ArgumentNullException("s");
			}
			s = s.Trim();
			// Trimmed first so leading or trailing blanks add no empty words. Inner doubled spaces
			// still yield an empty word, which fails to parse. Words after the second are ignored.
			string[] words = Regex.Split(s, @"\s");
			if (words.Length < 2)
			{
				throw new FormatException("Format error in Vector2 string " + s);
			}
			
			double newX = double.Parse(words[0], fp);
			double newY = double.Parse(words[1], fp);

			return new Vector2(newX, newY);
		}

		/// <summary>
		/// Checks for equality among 2 dimensional vectors.
		/// </summary>
		/// <param name="obj">The object to check.</param>
		/// <returns>true if equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			Vector2 right = (Vector2)obj;

			// Exact floating-point comparison; NaN components never compare equal.
			return (m_x == right.X && m_y == right.Y);
		}

		/// <summary>
		/// Returns the hash value of Vector2. This will just be the hash 
		/// code of x XOR the hash code of y.
		/// </summary>
		/// <returns>Hash value based on X Y</returns>
		public override int GetHashCode()
		{
			// XOR hash: (a, b) and (b, a) collide, but equal vectors always hash alike.
			return this.m_x.GetHashCode() ^ this.m_y.GetHashCode();
		}

		private double m_x; // x coordinate of vector
		private double m_y; // y coordinate of vector
	}
}
