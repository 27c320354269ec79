using System;
using Jalnetia.Math;

namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// Represents a Quaternion Keyframe along the time-axis, ie. a value in the range 0 &lt;= time &lt;= 1.
	/// </summary>
	[Serializable]
	public class QuaternionKeyframe : Keyframe, IFormattable
	{
		/// <summary>
		/// The Value at the keyframe time-point.
		/// </summary>
		private Quaternion m_value;
		/// <summary>
		/// The Value at the keyframe time-point.
		/// </summary>
		public Quaternion Value
		{
			get { return m_value; }
		}
		
		/// <summary>
		/// Constructs a Quaternion Keyframe
		/// </summary>
		/// <param name="time">The timepoint (0 &lt;= t &lt;= 1) </param>
		/// <param name="value">The value at time "time"</param>
		/// <param name="tension">The tension in the keyframe (-1 &lt;= t &lt;= 1)</param>
		/// <param name="continuity">The continuity in the keyframe  (-1 &lt;= t &lt;= 1)</param>
		/// <param name="bias">The bias  in the keyframe (-1 &lt;= t &lt;= 1)</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// On one or more input parameters out of range.
		/// </exception>
		public QuaternionKeyframe(double time, Quaternion value, double tension, double continuity, double bias)
			:base(time, tension, continuity, bias)
		{
			m_value = value;
		}

		/// <summary>
		/// Construcst a Quaternion Keyframe
		/// </summary>
		/// <param name="time">The timepoint (0 &lt;= t &lt;= 1) </param>
		/// <param name="value">The value at time "time"</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// On one or more input parameters out of range.
		/// </exception>
		public QuaternionKeyframe(double time, Quaternion value)
			:base(time)
		{
			
			m_value = value;
		}
		
		/// <summary>
		/// Parses a QuaternionKeyframe
		/// </summary>
		/// <param name="s">The string with format Time;Value.S Value.V.X Value.V.Y Value.V.Z;Tension Continuity Bias</param>
		/// <param name="formatProvider">The format to use</param>
		/// <returns>The QuaternionKeyframe specified by the string</returns>
		/// <exception cref="System.Exception">
		/// All exceptions from parsing are wrappped in an exception.
		/// </exception>
		public static new QuaternionKeyframe Parse(string s, IFormatProvider formatProvider)
		{
			if(s == null)
				throw new ArgumentNullException("s");
			
			try
			{
				char[] delim = new char[]{';'};
				string[] parms = s.Split(delim, StringSplitOptions.RemoveEmptyEntries);
				double time = Double.Parse(parms[0] , formatProvider);
				
				delim = new char[]{' '};
				// The value part must hold four space-separated numbers: S, then the X, Y and Z of
				// V.
				string[] tmpStr = parms[1].Split(delim, StringSplitOptions.RemoveEmptyEntries);
		
				Quaternion quat= new Quaternion(
					Double.Parse(tmpStr[0], formatProvider),
				    Double.Parse(tmpStr[1], formatProvider),
				    Double.Parse(tmpStr[2], formatProvider),
				    Double.Parse(tmpStr[3], formatProvider));

				// The tension, continuity and bias part is optional; with only two parts the
				// constructor without them is used.
				if(parms.Length == 3)
				{
					delim = new char[]{' '};
					string[] offsets = parms[2].Split(delim, StringSplitOptions.RemoveEmptyEntries);
					
					double tensionOffset		= Double.Parse(offsets[0], formatProvider);
					double continuityOffset		= Double.Parse(offsets[1], formatProvider);
					double biasOffset			= Double.Parse(offsets[2], formatProvider);
					return new QuaternionKeyframe(time, quat, tensionOffset, continuityOffset, biasOffset);
				}
				else
				{
					return new QuaternionKeyframe(time, quat);
				}
			}
				
			catch(Exception ex)
			{
				throw new Exception("RotationKeyframe parsing exception", ex);
			}
		}
		
		/// <summary>
		/// Converts the numeric value of this instance to its equivalent string
		/// representation using the default format.
		/// </summary>
		/// <returns>
		/// The string representation of the value of this instance, consisting of a
		/// string with the time followed by a string with value and finally a string with the offsets.
		/// </returns>
		/// <exception cref="System.Exception">
		/// All exceptions from formatting are wrappped in an exception.
		/// </exception>
		public override string ToString()
		{
			// With no format provider, the current culture's number format is used, so Parse must
			// be given a matching provider.
			return ToString(null, null);
		}
		
		/// <summary>
		/// Converts the numeric value of this instance to its equivalent string
		/// representation using the specified format.
		/// </summary>
		/// <returns>
		/// The string representation of the value of this instance, consisting of a
		/// string with the Time followed by a string with Value and finally a string with the offsets.
		///</returns>
		/// <exception cref="System.Exception">
		/// All exceptions from formatting are wrappped in an exception.
		/// </exception>
		public string ToString(String s, IFormatProvider fp)
		{
			// The output follows the layout Parse reads back: time; S X Y Z; tension continuity
			// bias. The format string argument is ignored.
			string strValue =
										Time.ToString(fp)+";" +
										Value.S.ToString(fp)+" "+
									    Value.V.X.ToString(fp)+" "+
									    Value.V.Y.ToString(fp)+" "+
									    Value.V.Z.ToString(fp)+";" +
										Tension.ToString(fp)+" "+
										Continuity.ToString(fp)+" "+
										Bias.ToString(fp);
			return strValue;
		}
	}
}
