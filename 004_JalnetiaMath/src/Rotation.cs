using System;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Jalnetia.Math
{
	/// <summary>
	/// This class defines a rotation in 3D space described by an axis and an angle
	/// of rotation about that axis.
	/// </summary>
	[Serializable()]
	[TypeConverter(typeof(StandardMathConverter<Rotation>))]
	[ImmutableObject(true)]
	public sealed class Rotation : IFormattable
	{
		/// <summary>
		/// See Also: Rotation
		/// The default Rotation uses the values present within the Constructor.
		/// It sets the axis to (1,0,0) and the angle to zero radians.
		/// </summary>
		public static readonly Rotation m_zero = new Rotation();

		private double m_angle;
		private Vector3 m_axis;

		/// <summary>
		/// Rotation Constructor.
		/// The axis defaults to the X axis which is (1,0,0) and the angle is
		/// set to zero. By default, the "rotation" state repreents an identity
		/// transform.
		/// </summary>
		public Rotation()
		{			
			// m_angle is left at 0, so this instance is the identity rotation.
			m_axis = new Vector3(1.0, 0.0, 0.0);
		}

		/// <summary>
		/// Rotation Constructor.
		/// </summary>
		/// <param name="axis"> Expected to be a non-zero (length) Vector3 class.
		/// If it is zero length, the identity rotation transform.		
		/// </param>
		/// <param name="angle"> Angle of rotation, in radians.</param>
		public Rotation(Vector3 axis, double angle)
		{
            if (axis is null)
			{
				throw new System.ArgumentNullException("axis");
			}

			// The axis is stored normalized, so GetQuaternion normally divides by a length of 1.
			m_axis = axis.Normalize();
			m_angle = angle;
		}
	
		/// <summary>
		/// Copy Constructor.
		/// </summary>
		/// <param name="r"> Rotation object to copy from.</param>
		public Rotation(Rotation r)
		{
			if (r is null)
			{
				throw new System.ArgumentNullException("r");
			}
			m_axis = r.m_axis;
			m_angle = r.m_angle;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="qin"> Quaternion to extract rotation from.</param>
		public Rotation(Quaternion qin)
		{
            if (qin is null)
			{
				throw new System.ArgumentNullException("qin");
			}
			// we convert from q to a four vector
			double qt, sinAng;

			double angle;

			// qin must be a unit quaternion, but if it is not, we fix that here.

			Quaternion q = qin.Normalize();

            // After normalization S lies in [-1, 1], so Acos is defined and angle falls in [0,
            // 2π].
            double temp = System.Math.Acos(q.S);		     
            angle = temp*2.0f;
            sinAng = System.Math.Sin(angle/2.0f);

            // Avoid divide by zero and possibly invalid sqrt:			
            if( System.Math.Abs(sinAng) < 0.000000001 )
            {
				// sinAngle is zero, so we can basically assign qt any arbitrary value
				// since it has no contribution to the angle.
				m_axis = new Vector3(1.0, 0.0, 0.0);
					
				// With a zero sine the axis cannot be recovered. The angle is forced to 0 so the
				// stored rotation is the identity whatever axis is set.
				m_angle = 0.0;
            }
            else
            {  
                // compute temporary scalar computation since it is used later
                qt = 1/sinAng;

				// set the axis value by applying scalar
                m_axis = new Vector3(q.V.X*qt,q.V.Y*qt,q.V.Z*qt);

                // set the angle
				m_angle = angle;
            }
		}
		
		/// <summary>
		/// Returns the axis related to this rotation.		
		/// </summary>
		public Vector3 Axis
		{
			get
			{
				return m_axis;
			}
		}

		/// <summary>
		/// Returns the angle related to this rotation.
		/// </summary>
		public double Angle
		{
			get
			{
				return m_angle;
			}
		}

		/// <summary>
		/// Creates a rotation from a unit quaterion.
		/// </summary>
		/// <param name="q"> Quaternion</param>
		public Rotation CreateFromUnitQuaternion(Quaternion q)
		{
			if (q is null)
			{
				throw new System.ArgumentNullException("q");
			}

			double qt, sinAng;

			double angle;
			Vector3 axis;

			// Unlike the quaternion constructor, q is not normalized here. The result is a new
			// Rotation; this instance is not used or changed.
			angle = System.Math.Acos(q.S)*2;
			sinAng = System.Math.Sin(angle/2);
			
			if( System.Math.Abs(sinAng) < 0.000000001 )
			{
				axis = new Vector3(1, 0, 0);
			}
			else
			{				
				// compute temporary scalar computation since it is used later
				qt = 1/sinAng;

				axis = new Vector3(q.V.X*qt, q.V.Y*qt, q.V.Z*qt);
			}
			return new Rotation(axis, angle);
		}

		/// <summary>
		/// Quaternion representing the angle-axis rotation.
		/// </summary>		
		public Quaternion GetQuaternion()
		{		
			double m = m_axis.Length();
			
			if (m == 0)
			{
				// our axis is a zero length vector. we therefore want to 
				// return an identity quaternion.
				return new Quaternion(1, new Vector3(0, 0, 0));
			}
			
			
			// We first define a rotation in terms of an axis and angle.
			double s = System.Math.Cos(m_angle * 0.5f);
			
			// Dividing by m turns a non-unit axis into a unit quaternion. Example: axis (1,0,0),
			// angle π gives s = 0 and v = (1,0,0), i.e. (0,1,0,0).
			double scalar = System.Math.Sin(m_angle * 0.5f) / m;
			
			// If the division blows up, the identity quaternion is returned rather than NaN
			// components.
			if (Double.IsInfinity(scalar) || Double.IsNaN(scalar))
			{
				return new Quaternion(1, new Vector3(0, 0, 0));
			}
			
			Vector3 v3 = scalar * m_axis;
			
			// Once we normalize it, we get our quaternion 
			// representation of the rotation.
			return new Quaternion(s, v3);
		}
	
		/// <summary>
		/// Converts the angle/axis rotation description into a rotation
		/// matrix.
		/// </summary>
		public Matrix3 GetRotationMatrix()
		{
			// An axis with squared length under 1e-5 is treated as no rotation and gives the
			// identity matrix.
			if (Axis.LengthSqr() < 0.00001)	
			{
				return new Matrix3();
			}

			return GetQuaternion().GetRotationMatrix();
		}

		/// <summary>
		/// Combines two rotations into a single rotation.
		/// </summary>
		/// 
		/// <param name="r1"> 
		/// Rotation object which is "in front of" (applied before) r2.
		/// </param>
		/// 
		/// <param name="r2"> 
		/// Rotation object which is "behind r1" (applied after).
		/// </param>
		public static Rotation CompositeRotation(Rotation r1, Rotation r2)
		{
            if (r1 is null)
			{
				throw new System.ArgumentNullException("r1");
			}
			if (r2 is null)
			{
				throw new System.ArgumentNullException("r2");
			}

			// r2 sits on the left, so under q*v*conj(q) r1 is applied first and r2 second.
			return new Rotation(Quaternion.Multiply(r2.GetQuaternion(), r1.GetQuaternion()));
		}	


		/// <summary>
		/// Returns a string representing the Rotation class, from an angle
		/// and an axis in the form: "angle axis"
		/// </summary>
		/// <param name="format"> Specifies what to return: 'a' angle, 'v' axis, 'G' "angle axis". </param>
		/// <param name="fp">Specifies valid parameters for the format method.</param>		
		public string ToString(string format, IFormatProvider fp)
		{
			if (format == null) format = "G";

			switch (format)
			{
				case "a":
					return m_angle.ToString(fp);
				case "v":
					return m_axis.ToString(null, fp);
				case "G":
					// Written as angle then axis. Parse expects exactly four space-separated words
					// in that order.
					return string.Format(fp, "{0} {1}", m_angle, m_axis);
				default:
					throw new FormatException(string.Format("Invalid format string: '{0}'.", format));
			}
		}

		/// <summary>
		/// Initializes rotation from string.
		/// </summary>
		/// <param name="s">String expected to be in form: 'angle axis'</param>
		/// <param name="fp">Specifies valid parameters for the format method.</param>
		/// <returns>Rotation</returns>
		public static Rotation Parse(string s, IFormatProvider fp)
		{			
            if (s is null)
			{
				throw new System.ArgumentNullException("s");
			}		
			s = s.Trim();
			// Splits on single spaces after trimming, and the count must be exactly four. Tabs or
			// doubled spaces make the string fail.
			string[] words = Regex.Split(s, " ");
			
			if (words.Length != 4)
			{
				throw new System.FormatException("Format error in Rotation string " + s);
			}
			
			double angle = double.Parse(words[0], fp);
			
			Vector3 axis = new Vector3(double.Parse(words[1], fp), 
				double.Parse(words[2], fp), double.Parse(words[3],fp));
		
			return new Rotation(axis,angle);
		}

		/// <summary>
		/// Initializes rotation from string.
		/// </summary>
		/// <param name="s">String expected to be in form: 'angle axis'</param>
		/// <returns>Rotation</returns>
		public static Rotation Parse(string s)
		{
			return Parse(s, null);
		}

		/// <summary>
		/// Returns whether or not a rotation is equal.  Our equality check right 
		/// now is very basic, we test to see if the angle is the same and if the 
		/// Axis is the same.  More sophisticated checks could theoretically be added
		/// for full Equality checks.
		/// </summary>
		/// <param name="obj"> Rotation class.</param>		
		public override bool Equals(object obj)
		{
			if (obj is null || GetType() != obj.GetType())
			{
				return false;
			}

			Rotation right = (Rotation)obj;

			// Exact comparison, so the same rotation written with a negated axis and angle
			// compares unequal.
			return (m_angle.Equals(right.Angle) && m_axis.Equals(right.Axis));
		}

		/// <summary>
		/// Returns the hash value of a Rotation. This will just be the hash 
		/// code of the angle XOR the hash code of its Axis member.
		/// </summary>
		/// <returns>hash value of the Rotation based on angle and axis</returns>
		public override int GetHashCode()
		{
			return m_angle.GetHashCode() ^ m_axis.GetHashCode();
		}

		/// <summary>
		/// Zero rotation
		/// </summary>
		public static Rotation Zero
		{
			get
			{
				return m_zero;
			}
		}
	}
}
