/*
 * Keyframe holds a time and the three TCB parameters (tension, continuity, bias), none of which
 * can change after construction. DoubleKeyframe adds a double value and reads and writes the text
 * form "time;value;tension continuity bias", so a keyframe can go from ToString back through
 * Parse.
 */
using System;

namespace Jalnetia.Core.Animation
{
	/// <summary>
    /// Keyframe base class - class that defines 
    /// a keyframe.  
	/// </summary>
	[Serializable()]
	public class Keyframe : IComparable
	{
        /// <summary>
        /// The time of the keyframe
        /// </summary>
		private double m_time;
        /// <summary>
        /// TCB interpolation tension parameter
        /// </summary>
		private double m_tension;
        /// <summary>
        /// TCB interpolation continuity parameter
        /// </summary>
		private double m_continuity;
        /// <summary>
        /// TCB interpolation bias parameter
        /// </summary>
		private double m_bias;

		/// <summary>
		/// Tension, continuity and bias all default to zero.
		/// </summary>
		protected Keyframe(double time)
		{
			m_time = time;

			m_tension = 0;
			m_continuity = 0;
			m_bias = 0;
		}

		protected Keyframe(double time, double tension, 
							double continuity, double bias)
		{
			m_time = time;

			m_tension = tension;
			m_continuity = continuity;
			m_bias = bias;
		}

		public double Time
		{
			get { return m_time; }
		}

		public double Tension
		{
			get { return m_tension; }
		}

		public double Bias
		{
			get { return m_bias; }
		}

		public double Continuity
		{
			get { return m_continuity; }
		}
		
		/// <summary>
		/// Orders by time only, so two keyframes at the same time compare equal whatever their
		/// values. An argument that is not a Keyframe fails the cast and throws. The last return is
		/// reached only when a time is NaN, since none of the comparisons hold then.
		/// </summary>
		public int CompareTo(object obj)
		{
			Keyframe temp = (Keyframe) obj;
			if(m_time < temp.Time)
				return -1;
			else if(m_time == temp.Time)
				return 0;
			else if(m_time > temp.Time)
				return 1;
			
			return 0;
		}
		
		/// <summary>
		/// Linear scan with exact double equality, returning the first match or -1.
		/// </summary>
		public static int GetFirstIndexOfKey(Keyframe[] array, double time)
		{
			for(int i = 0; i < array.Length; i++)
			{
				if(array[i].Time == time)
					return i;
			}
			return -1;
		}

	}

    /// <summary>
    /// Keyframe holding double values. 
    /// </summary>
	[Serializable()]
	public class DoubleKeyframe : Keyframe, IFormattable
	{
        /// <summary>
        /// The value of the keyframe
        /// </summary>
		private double m_value;

        /// <summary>
        /// The value of the keyframe
        /// </summary>
		public double Value
		{
			get { return m_value; }
		}

		public DoubleKeyframe(double time, double value, double tension, double continuity, double bias) 
            : base(time, tension, continuity, bias)
		{
			m_value = value;
		}

		public DoubleKeyframe(double time, double value) : base(time)
		{
			m_value = value;
		}

		/// <summary>
		/// "2;5" gives time 2 and value 5 with zero TCB, while "2;5;0.5 0 -1" also sets tension
		/// 0.5, continuity 0 and bias -1. Any other part count falls back to time and value only.
		/// Bad or missing parts are wrapped in a generic Exception, but null input throws before
		/// the try.
		/// </summary>
		public static DoubleKeyframe Parse(string s, IFormatProvider formatProvider)
		{
			if(s == null)
				throw new ArgumentNullException("s");

			try {
				double t, v, ten, con, b;
				char[] separator = {';'};
				string[] split = s.Split(separator, StringSplitOptions.RemoveEmptyEntries);

				t = double.Parse(split[0], formatProvider);
				v = double.Parse(split[1], formatProvider);

				if(split.Length == 3)
				{
					char[] sep = {' '};
					string[] s2 = split[2].Split(sep, StringSplitOptions.RemoveEmptyEntries);

					ten = double.Parse(s2[0], formatProvider);
					con = double.Parse(s2[1], formatProvider);
					b = double.Parse(s2[2], formatProvider);

					return new DoubleKeyframe(t, v, ten, con, b);
				}

				return new DoubleKeyframe(t, v);
			}
			catch(Exception e)
			{
				throw new Exception("DoubleKeyframe parsing exception", e);
			}
		}

		public override string ToString()
		{
			return ToString(null, null);
		}

		/// <summary>
		/// The format string is ignored, and TCB is always written so Parse takes its three-part
		/// branch.
		/// </summary>
		public string ToString(string s, IFormatProvider fp)
		{
			string res;
			res =  Time.ToString(fp) + ";" +
				   Value.ToString(fp) + ";" +
				   Tension.ToString(fp) + " " +
				   Continuity.ToString(fp) + " " +
				   Bias.ToString(fp);
			return res;
		}
	}
}
