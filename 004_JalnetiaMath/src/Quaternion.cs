using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Jalnetia.Math
{
	/// <summary>
	/// Quaternion provides support for quaternions.
	/// </summary>
	[Serializable()]
	[TypeConverter(typeof(StandardMathConverter<Quaternion>))]
	[ImmutableObject(true)]
	public sealed class Quaternion : IFormattable
	{
		private static readonly Quaternion m_zero = new Quaternion(0.0, 0.0, 0.0, 0.0);

		/// <summary>
		/// Default constructor.
		/// Twill give identity quaterinion, i.e. no rotation.
		/// </summary>
		public Quaternion()
		{
			m_s = 1.0;
			m_v = Vector3.Zero;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="q">Quaternion to copy.</param>
		public Quaternion(Quaternion q)
		{
			if (q is null)
			{
				throw new System.ArgumentNullException("q");
			}
			m_s = q.m_s;
			m_v = q.m_v;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="s">Scalar part S of the quaternion.</param>
		/// <param name="x">x part of the vector part V of the quaternion.</param>
		/// <param name="y">y part of the vector part V of the quaternion.</param>
		/// <param name="z">z part of the vector part V of the quaternion.</param>
		public Quaternion(double s, double x, double y, double z)
		{
			m_s = s;
			m_v = new Vector3(x, y, z);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="s">Scalar part S of the quaternion.</param>
		/// <param name="v">Vector part V of the quaternion.</param>
		public Quaternion(double s, Vector3 v)
		{
			m_s = s;
			m_v = v;
		}

		/// <summary>
		/// Constructor.
		/// Construct a quaternion given a 3x3 rotation matrix.
		/// </summary>
		/// <remarks>
		/// Source: Game Programming Gems.
		/// </remarks>
		/// <param name="rotMat"></param>
		public Quaternion(Matrix3 rotMat)
		{
			SetRotationMatrix(rotMat);
		}

		/// <summary>
		/// Zero quaternion
		/// </summary>
		public static Quaternion Zero
		{
			get
			{
				return new Quaternion(m_zero);
			}
		}

		/// <summary>
		/// Vector part of the quaternion.
		/// </summary>
		public Vector3 V
		{
			get
			{
				return m_v;
			}

			set
			{
				m_v = value;
			}
		}

		/// <summary>
		/// Scalar part of the quaternion.
		/// </summary>
		public double S
		{
			get
			{
				return m_s;
			}

			set
			{
				m_s = value;
			}
		}

		/// <summary>
		/// Normalize this quaternion.
		/// Returns resulting unit quaternion.
		/// </summary>
		/// <returns></returns>
		public Quaternion Normalize()
		{
			// A zero-length quaternion makes factor infinite and every component NaN; nothing here
			// checks for it. Example: (2, 0, 0, 0) gives factor 0.5 and returns (1, 0, 0, 0).
			double factor = 1.0 / System.Math.Sqrt(m_s * m_s + (m_v.X * m_v.X + m_v.Y * m_v.Y + m_v.Z * m_v.Z));
			double s = m_s * factor;
			double x = m_v.X * factor;
			double y = m_v.Y * factor;
			double z = m_v.Z * factor;

			return new Quaternion(s, x, y, z);
		}

		/// <summary>
		/// Length of quaternion.
		/// </summary>
		/// <returns></returns>
		public double Length()
		{
			return System.Math.Sqrt(this.LengthSqr());
		}

		/// <summary>
		/// Squared length of quaternion.
		/// </summary>
		/// <returns>Dot product with self.</returns>
		public double LengthSqr()
		{
			// Same sum as Dot with itself, so for a unit quaternion both give 1.
			return m_s * m_s + m_v.LengthSqr();
		}

		/// <summary>
		/// Multiplication of quaternions.
		/// </summary>
		/// <param name="q1">First quaternion.</param>
		/// <param name="q2">Second quaternion.</param>
		/// <returns>New quaternion consturcted by multiplying the 2 quaternions.</returns>
		public static Quaternion operator*(Quaternion q1, Quaternion q2)
		{
            if (q1 is null)
			{
				throw new System.ArgumentNullException("q1");
			}
			if (q2 is null)
			{
				throw new System.ArgumentNullException("q2");
			}

			Vector3 v1 = q1.V;
			Vector3 v2 = q2.V;
			double s1 = q1.S;
			double s2 = q2.S;	

			// Hamilton product: scalar s1*s2 - v1·v2, vector s1*v2 + s2*v1 + v1×v2. The cross term
			// changes sign when the operands swap, so q1*q2 and q2*q1 generally differ. Example:
			// (0,1,0,0) * (0,0,1,0) gives (0,0,0,1).
			Quaternion q3 = new Quaternion(s1 * s2 - Vector3.DotProduct(v1, v2), s1 * v2 + s2 * v1
				+ Vector3.CrossProduct(v1, v2));

			return q3;
		}

		/// <summary>
		/// Multiplication of quaternions.
		/// </summary>
		/// <param name="q1">First quaternion.</param>
		/// <param name="q2">Second quaternion.</param>
		/// <returns>New quaternion consturcted by multiplying the 2 quaternions.</returns>
		public static Quaternion Multiply(Quaternion q1, Quaternion q2)
		{
			return q1 * q2;
		}

		/// <summary>
		/// Multiplication with scalar.
		/// </summary>
		/// <param name="k">Scalar value.</param>
		/// <param name="q1">Quaternion.</param>
		/// <returns></returns>
		public static Quaternion operator*(double k, Quaternion q1)
		{
			if (q1 is null)
			{
				throw new System.ArgumentNullException("q1");
			}			

			Quaternion q2 = new Quaternion(k * q1.S, k * q1.V);
			return q2;
		}

		/// <summary>
		/// Multiplication with scalar.
		/// </summary>
		/// <param name="k">Scalar value.</param>
		/// <param name="q1">Quaternion.</param>
		/// <returns></returns>
		public static Quaternion Multiply(double k, Quaternion q1)
		{
			return k * q1;
		}

		/// <summary>
		/// Multiply quaterion with a vector where the vector is treated as a quaternion with
		/// zero scalar part.
		/// </summary>
		/// <param name="v1">Vector.</param>
		/// <param name="q2">Quaternion.</param>
		/// <returns>New quaternion.</returns>
        public static Quaternion operator*(Vector3 v1, Quaternion q2)
		{
			if (v1 is null)
			{
				throw new System.ArgumentNullException("v1");
			}
			if (q2 is null)
			{
				throw new System.ArgumentNullException("q2");
			}

			Vector3 v2 = q2.V;
			double s2 = q2.S;	

			// The Hamilton product with the left scalar part taken as zero, so the s1 terms drop
			// out.
			Quaternion q3 = new Quaternion(- Vector3.DotProduct(v1, v2), s2 * v1 + Vector3.CrossProduct(v1, v2));
			return q3;
		}

		/// <summary>
		/// Multiply quaterion with a vector where the vector is 
		/// treated as a quaternion with zero scalar part.
		/// </summary>
		/// <param name="v1">Vector.</param>
		/// <param name="q2">Quaternion.</param>
		/// <returns></returns>
		public static Quaternion Multiply(Vector3 v1, Quaternion q2)
		{
			return v1 * q2;
		}

		/// <summary>
		/// Multiply a quaternion with a vector where the vector is 
		/// treated as a quaternion with zero scalar part.
		/// </summary>
		/// <param name="q1">Quaternion.</param>
		/// <param name="v2">Vector.</param>
		/// <returns></returns>
		public static Quaternion operator*(Quaternion q1, Vector3 v2)
		{
			if (q1 is null)
			{
				throw new System.ArgumentNullException("q1");
			}
			if (v2 is null)
			{
				throw new System.ArgumentNullException("v2");
			}

			Vector3 v1 = q1.V;
			double s1 = q1.S;

			// The Hamilton product with the right scalar part taken as zero, so the s2 terms drop
			// out.
			return new Quaternion(-Vector3.DotProduct(v1, v2), s1 * v2 + Vector3.CrossProduct(v1, v2));
		}

		/// <summary>
		/// Multiply a quaternion with a vector where the vector is 
		/// treated as a quaternion with zero scalar part.
		/// </summary>
		/// <param name="q1">Quaternion.</param>
		/// <param name="v2">Vector.</param>
		/// <returns></returns>
		public static Quaternion Multiply(Quaternion q1, Vector3 v2)
		{
			return q1 * v2;
		}

        /// <summary>
        /// Rotate a point, v', by a unit quaternion, q, by
        /// v' = q*v*conj(q) where v is vector part of quaternion v.
        /// </summary>
        public static Vector3 RotatePointWithUnitQuaternion(Quaternion q1, Vector3 p)
        {
            if (q1 is null)
            {
                throw new System.ArgumentNullException("q1");
            }
            if (p is null)
            {
                throw new System.ArgumentNullException("p");
            }

            // The inner product p*conj(q) is formed first, giving q*p*conj(q). This holds only for
            // a unit q; otherwise the result is also scaled by |q|^2. The scalar part is zero for
            // a unit q and is dropped.
            Quaternion q2 = q1 * (p * Quaternion.Conjugate(q1));
            return q2.V;
        }

		/// <summary>
		/// Add quaternions.
		/// </summary>
		/// <param name="q1">First quaternion.</param>
		/// <param name="q2">Second quaternion.</param>
		/// <returns>New quaternion of added quaternions.</returns>
		public static Quaternion operator+(Quaternion q1, Quaternion q2)
		{
			if (q1 is null)
			{
				throw new System.ArgumentNullException("q1");
			}
			if (q2 is null)
			{
				throw new System.ArgumentNullException("q2");
			}

			return new Quaternion(q1.S + q2.S, q1.V + q2.V);
		}

		/// <summary>
		/// Add quaternions.
		/// </summary>
		/// <param name="q1">First quaternion.</param>
		/// <param name="q2">Second quaternion.</param>
		/// <returns>New quaternion of added quaternions.</returns>
		public static Quaternion Add(Quaternion q1, Quaternion q2)
		{
			return q1 + q2;
		}

		/// <summary>
		/// Negates the Quaternion
		/// </summary>
		/// <param name="q1">Quaternion.</param>
		/// <returns>New negated quaternion.</returns>
		public static Quaternion operator-(Quaternion q1)
		{
			if (q1 is null)
			{
				throw new System.ArgumentNullException("q1");
			}
			return new Quaternion(-q1.S, -q1.V.X, -q1.V.Y, -q1.V.Z);
		}

		/// <summary>
		/// Subtract quaternions.
		/// </summary>
		/// <param name="q1">First quaternion.</param>
		/// <param name="q2">Second quaternion.</param>
		/// <returns>New quaternion of subtracted quaternions.</returns>
		public static Quaternion operator-(Quaternion q1, Quaternion q2)
		{
			if (q1 is null)
			{
				throw new System.ArgumentNullException("q1");
			}
			if (q2 is null)
			{
				throw new System.ArgumentNullException("q2");
			}		

			return new Quaternion(q1.S - q2.S, q1.V - q2.V);
		}

		/// <summary>
		/// Subtract quaternions.
		/// </summary>
		/// <param name="q1">First quaternion.</param>
		/// <param name="q2">Second quaternion.</param>
		/// <returns>New quaternion of subtracted quaternions.</returns>
		public static Quaternion Subtract(Quaternion q1, Quaternion q2)
		{
			return q1 - q2;
		}

		/// <summary>
		/// Conjugate the quaternion.
		/// </summary>
		/// <returns>New conjugated quaternion.</returns>
		public Quaternion Conjugate()
		{
			return new Quaternion(m_s, -m_v.X, -m_v.Y, -m_v.Z);
		}

		/// <summary>
		/// Conjugate the quaternion.
		/// </summary>
		/// <returns>New conjugated quaternion.</returns>
		public static Quaternion Conjugate(Quaternion q)
		{
			if (q is null)
			{
				throw new System.ArgumentNullException("q");
			}
			return q.Conjugate();
		}

        /// <summary>
        /// Returns the inverse of this quaternion
        /// </summary>
		public Quaternion Inverse()
        {
            // The inverse is conj(q) / |q|^2, so for a unit quaternion it equals the conjugate. A
            // zero quaternion gives an infinite factor. Example: (2, 0, 0, 0) gives (0.5, 0, 0,
            // 0).
            double factor = 1.0 / LengthSqr();
            Quaternion q = Conjugate();
            q.m_s = factor * q.m_s;
            q.m_v = factor * q.m_v;
            return q;
        }

        /// <summary>
        /// Dot Product a quaternion
        /// </summary>
        public double Dot(Quaternion rkQ)
        {
            // Plain four-component dot product with no null check on rkQ.
            return S * rkQ.S + V.X * rkQ.V.X + V.Y * rkQ.V.Y + V.Z * rkQ.V.Z;
        }

		/// <summary>
		/// Inverse of the quaternion.
		/// </summary>
		/// <returns>New quaternion of inverse quaternions.</returns>
        public static Quaternion Inverse(Quaternion q)
		{
			if (q is null)
			{
				throw new System.ArgumentNullException("q");
			}
			return q.Inverse();
		}

		/// <summary>
		/// Spherical interpolation of two unit quaternions.
		/// </summary>
		/// <param name="q1">First unit quaternion.</param>
		/// <param name="q2">Second unit quaternion.</param>
		/// <param name="alpha">Interpolation parameter between 0 and 1.</param>
		/// <returns>Interpolated quaternion.</returns>
		public static Quaternion Slerp(Quaternion q1, Quaternion q2, double alpha, int spin)
		{
			if (q1 is null)
			{
				throw new System.ArgumentNullException("q1");
			}
			if (q2 is null)
			{
				throw new System.ArgumentNullException("q2");
			}

			double sinv;
			
			// For unit inputs this is the cosine of the angle between the two quaternions on the
			// 4D sphere.
			double _cosine = q1.m_v.X * q2.m_v.X + q1.m_v.Y * q2.m_v.Y + q1.m_v.Z * q2.m_v.Z +
				q1.m_s * q2.m_s;

			bool negated;
			// q and -q are the same rotation. Folding a negative cosine here, and negating q2's
			// weight below, keeps the blend on the shorter arc.
			if (_cosine < 0)
			{
				_cosine = -_cosine;
				negated = true;
			}
			else
			{
				negated = false;
			}

			double interpParam1;

			// Nearly parallel inputs would divide by sin(angle) close to zero, so linear weights
			// (1 - alpha, alpha) are used instead. The threshold is 1e-6 on 1 - cos.
			if (1 - _cosine < 0.000001)
			{
				interpParam1 = 1 - alpha;
			}
			else
			{
				double angle = System.Math.Acos(_cosine);
				// Each unit of spin adds a sweep of pi to the angle; spin 0 gives plain slerp.
				double halfSpin = spin * System.Math.PI;
				double angleSpin = angle + halfSpin;
				sinv = System.Math.Sin(angle);
				// With spin 0 the weights are sin((1-t)θ)/sinθ and sin(tθ)/sinθ. Example: θ = π/2,
				// t = 0.5 gives 0.7071 for both.
				interpParam1 = System.Math.Sin(angle - alpha * angleSpin) / sinv;
				alpha = System.Math.Sin(alpha * angleSpin) / sinv;
			}
			if (negated)
			{
				alpha = -alpha;
			}
			return new Quaternion(interpParam1 * q1.m_s + alpha * q2.m_s
				,new Vector3(
				interpParam1 * q1.m_v.X + alpha * q2.m_v.X,
				interpParam1 * q1.m_v.Y + alpha * q2.m_v.Y,
				interpParam1 * q1.m_v.Z + alpha * q2.m_v.Z));
		}

		/// <summary>
		/// This provides multilpe important orientation and flow control operations.
		/// Spherical Parameteric Cubic(Squad) interpolation
		/// </summary>
		public static Quaternion Squad(Quaternion rkP, Quaternion rkA,
			 Quaternion rkB, Quaternion rkQ, double alpha)
		{
			// The weight 2t(1-t) is 0 at both ends and peaks at 0.5 when t = 0.5, so the curve
			// starts at rkP and ends at rkQ.
			double slerpT = 2.0 * alpha * (1.0 - alpha);
			Quaternion slerpP = Slerp(rkP, rkQ, alpha, 0);
			Quaternion slerpQ = Slerp(rkA, rkB, alpha, 0);
			return Slerp(slerpP, slerpQ, slerpT, 0);
		}	
		
		/// <summary>
		/// This provides a high quality, computationally fast solution for 
		/// orientation and flow control.
		/// Normalise quaternion linear interpolation  (NLerp)
		/// </summary>
		/// <param name="q1">First unit quaternion.</param>
		/// <param name="q2">Second unit quaternion.</param>
		/// <param name="alpha">Interpolation parameter between 0 and 1.</param>
		/// <param name="shortestPath">Whether to use the shortetst rotational path.</param>		
		/// <returns>Interpolated quaternion.</returns>		
		public static Quaternion Nlerp (Quaternion q1, Quaternion q2, double alpha, bool shortestPath)
		{
			Quaternion result;
			double fCos = q1.Dot(q2);
			// Under shortestPath a negative dot blends toward -q2, which is the same rotation
			// reached by the shorter way.
			if (fCos < 0.0f && shortestPath != false)
			{
				result = q1 + alpha * (-q2 - q1);
			}
			else
			{
				result = q1 + alpha * (q2 - q1);
			}
			// A linear blend of unit quaternions is shorter than unit length, so it is rescaled.
			// Example: halfway between (1,0,0,0) and (0,1,0,0) is (0.5,0.5,0,0), length 0.707,
			// which becomes (0.707,0.707,0,0). Opposite inputs blend to zero at t = 0.5 and give
			// NaN.
			result = result.Normalize();
			return result;
		}	

		/// <summary>
		/// Convert quaternion to rotation matrix.
		/// </summary>
		/// <returns>Matrix3x3 rotation matrix</returns>
		public Matrix3 GetRotationMatrix()
		{
			// Components are doubled so each matrix entry is built from 2ab products. The result
			// is a rotation only for a unit quaternion; the identity quaternion yields the
			// identity matrix.
			double fTx  = m_v.X+m_v.X;
			double fTy  = m_v.Y+m_v.Y;
			double fTz  = m_v.Z+m_v.Z;
			double fTwx = fTx*m_s;
			double fTwy = fTy*m_s;
			double fTwz = fTz*m_s;
			double fTxx = fTx*m_v.X;
			double fTxy = fTy*m_v.X;
			double fTxz = fTz*m_v.X;
			double fTyy = fTy*m_v.Y;
			double fTyz = fTz*m_v.Y;
			double fTzz = fTz*m_v.Z;
			
			double [,] values =
			{
				{1.0-(fTyy+fTzz), fTxy-fTwz, fTxz+fTwy},
				{fTxy+fTwz, 1.0-(fTxx+fTzz), fTyz-fTwx},
				{fTxz-fTwy, fTyz+fTwx, 1.0-(fTxx+fTyy)}
			};

			return new Matrix3(values);
		}

		private void SetRotationMatrix(Matrix3 mat)
		{			

			// Do trace of matrix to determine which version will be numerically
			// most stable: a large w, x, y, or z.
			double s;
			// For a unit quaternion from a rotation matrix the trace equals 4s² - 1, so a positive
			// trace means |s| > 0.5 and the scalar is large enough to divide by.
			double trace = mat[0, 0] + mat[1, 1] + mat[2, 2];
			if (trace > 0)
			{
				// |w| is greatest
                s = System.Math.Sqrt(trace + 1.0);
                m_s = s / 2.0;
                s = - 1.0 / (2.0 * s);
				m_v = new Vector3((mat[1, 2] - mat[2, 1]) * s,
					(mat[2, 0] - mat[0, 2]) * s,
					(mat[0, 1] - mat[1, 0]) * s);
			}
			else
			{
				// |w| is not the Largest Index
				// Let's start at 0, assume [1, 1] is biggest and then 
				// check [2, 2].
				int next = 0;

				if (mat[1, 1] > mat[0, 0])
                {
					next = 1;
                }
				
				if (mat[2, 2] > mat[next, next])
                {
					next = 2;
                }
				
				// Cyclic successors of the largest diagonal index. Example: next = 1 gives nextMod
				// 2 and nextNext 0.
				int nextMod = (next + 1) % 3;
				int nextNext = (nextMod + 1) % 3;

				s = System.Math.Sqrt(mat[next, next] - 
					(mat[nextMod, nextMod] + mat[nextNext, nextNext]) +
					1.0);

				double[] q = new double[4];
				q[next] = s * 0.5;

                // Keeps a zero root from producing an infinite scale below.
                if (s != 0.0)
                {
                    s = 0.5 / s;
                }

				q[3] = -(mat[nextMod, nextNext] - mat[nextNext, nextMod]) * s;
				q[nextMod] = (mat[next, nextMod] + mat[nextMod, next]) * s;
				q[nextNext] = (mat[next, nextNext] + mat[nextNext, next]) * s;
				
				m_v = new Vector3(q[0], q[1], q[2]);
				m_s = q[3];
			}
		}

		/// <summary>
		/// Returns hash value.
		/// </summary>
		/// <returns>hash value</returns>
		public override int GetHashCode()
		{
			// Equal quaternions hash alike because Equals compares exactly these two fields.
			return this.m_s.GetHashCode() ^ this.m_v.GetHashCode();
		}

		/// <summary>
		/// Checks for equality among Quaternion classes.
		/// Quaternions are equal if their scalar and vector parts are equal.
		/// </summary>
		/// <param name="obj">Expected to be Quaternion class.</param>
		/// <returns>true if equal false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj is null || GetType() != obj.GetType())
			{
				return false;
			}

			Quaternion right = (Quaternion)obj;

			// Exact floating-point comparison. q and -q compare unequal although they are the same
			// rotation, and a NaN component never compares equal.
			return object.Equals(this.m_v, right.V) && m_s == right.S;
		}

		/// <summary>
		/// String representation of the quaternion.
		/// </summary>
		/// <returns>String representing quaternion in W X Y Z format.</returns>
		public override string ToString()
		{
			return ToString(null, null);
		}

		/// <summary>
		/// String representation of the quaternion.
		/// </summary>
		/// <param name="format">Not used.</param>
		/// <param name="formatProvider">Specifies valid parameters for the format method.</param>
		/// <returns>String representing quaternion in W X Y Z format.</returns>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			// format is ignored. The W X Y Z order here is the order Parse reads back.
			return string.Format(formatProvider, "{0} {1} {2} {3}", 
				this.m_s, this.m_v.X, this.m_v.Y, this.m_v.Z);
		}

		/// <summary>
		/// Creates Quaternion class initialized from string.
		/// </summary>
		/// <param name="s">String that is expected to have format 'x x x x'</param>
		/// <returns>Newly constructed Quaternion.</returns>
		public static Quaternion Parse(string s)
		{
			return Parse(s, null);
		}

		/// <summary>
		/// Creates Quaternion class initialized from string.
		/// </summary>
		/// <param name="s">String that is expected to have format 'x x x x'</param>
		/// <param name="formatProvider">Specifies valid parameters for the format method.</param>
		/// <returns>Newly constructed Quaternion.</returns>
		public static Quaternion Parse(string s, IFormatProvider formatProvider)
		{
			// Splits on every single whitespace character. Doubled or leading spaces yield empty
			// words, which double.Parse rejects. Words after the fourth are ignored.
			string [] words = Regex.Split(s, @"\s");
			if (words.Length < 4)
			{
				throw new FormatException();
			}

			double s1 = double.Parse(words[0], formatProvider);				
			double x1 = double.Parse(words[1], formatProvider);				
			double y1 = double.Parse(words[2], formatProvider);				
			double z1 = double.Parse(words[3], formatProvider);				

			return new Quaternion(s1, x1, y1, z1);
		}

		private double m_s;				///< Scalar part of the quaternion.
		private Vector3 m_v;			///< Vector part of the quaternion.
	}
}
