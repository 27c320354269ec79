using System;
using System.Text;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Jalnetia.Math
{
	/// <summary>
	/// Provides 3x3 matrix functions.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(StandardMathConverter<Matrix3>))]
	[ImmutableObject(true)]
	public sealed class Matrix3 : IFormattable
	{
		// matrix elements
		private double[,] m_matrix;

		/// <summary>
		/// Private constructor.
		/// </summary>
		private Matrix3(bool initialize)
		{
			// initialize?
			if (initialize)
			{
				// The runtime zero-fills new arrays, so this is the zero matrix used by m_zero.
				// When initialize is false, m_matrix stays null.
				m_matrix = new double[3, 3];
			}
		}

		/// <summary>
		/// Initialize the matrix to all zero except the diagonal, which will be 1.
		/// </summary>
		public Matrix3()
		{
			// allocate space
			m_matrix = new double[3, 3];

			// initialize
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					// This builds the identity. Transpose and the CreateFrom methods start from it
					// and then overwrite every element.
					if (row == column)
						m_matrix[row, column] = 1.0;
					else
						m_matrix[row, column] = 0.0;
				}
			}
		}

		/// <summary>
		/// Initialize the matrix from an array of values
		/// </summary>
		public Matrix3(double[,] matrix)
		{
			// allocate space
			m_matrix = new double[3, 3];

			// initialize
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					// Only [0..2, 0..2] of the source is read, and the values are copied. A
					// smaller array throws IndexOutOfRangeException. Later changes to the caller's
					// array do not reach this instance.
					m_matrix[row, column] = matrix[row, column];
				}
			}
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public Matrix3(Matrix3 value)
		{
			// resolve parameters
			if (value == null)
				throw new ArgumentNullException("value");

			// allocate space
			m_matrix = new double[3, 3];

			// initialize
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					// This copies element by element, so the two instances never share one array.
					m_matrix[row, column] = value.m_matrix[row, column];
				}
			}
		}

		/// <summary>
		/// Initialize the matrix to the given values
		/// </summary>
		public Matrix3(double a11, double a12, double a13,
			double a21, double a22, double a23,
			double a31, double a32, double a33)
		{
			// initialize
			m_matrix = new double[,]{{a11, a12, a13},{a21, a22, a23},{a31, a32, a33}};
		}

		/// <summary>
		/// Returns the value at a given row and column in the matrix.
		/// </summary>
		/// <param name="row">The row to access. Must be in the range [0..2].</param>
		/// <param name="column">The column to access.  Must be in the range [0..2].</param>
		/// <returns>The element at (row,column).</returns>
		public double this[int row, int column]
		{
			// Unlike GetElement, this checks bounds with ArgumentOutOfRangeException. Minor and
			// the norms go through it.
			get
			{
				// resolve row
				if (row < 0 || row >= 3)
					throw new ArgumentOutOfRangeException("row");

				// resolve column
				if (column < 0 || column >= 3)
					throw new ArgumentOutOfRangeException("column");

				return m_matrix[row, column];
			}
		}

		/// <summary>
		/// Multiply matrices valueA and valueB.
		/// </summary>
		public static Matrix3 operator * (Matrix3 valueA, Matrix3 valueB)
		{
			// resolve parameters
			if (valueA == null)
				throw new ArgumentNullException("valueA");
			if (valueB == null)
				throw new ArgumentNullException("valueB");

			// allocate space for result
			double[,] result = new double[3,3];
			// calculate result
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					result[row,column] = 0.0;
					// This is the standard row-by-column product. Order matters: A*B is not B*A in
					// general.
					for (int i = 0; i < 3; ++i)
						result[row,column] += valueA.m_matrix[row,i] * valueB.m_matrix[i,column];
				}
			}

			return new Matrix3(result);
		}

		/// <summary>
		/// Multiple two matrices together.
		/// </summary>
		public static Matrix3 Multiply(Matrix3 valueA, Matrix3 valueB)
		{
			return valueA * valueB;
		}

		/// <summary>
		/// Multiply matrix valueA by vector valueV.
		/// </summary>
		public static Vector3 operator * (Vector3 valueV, Matrix3 valueA)
		{
			// resolve parameters
			if (valueV == null)
				throw new ArgumentNullException("valueV");
			// The vector is treated as a row vector on the left, giving v^T * A. For example,
			// (1,0,0) * A gives the first row of A.
			if (valueA == null)
				throw new ArgumentNullException("valueA");

			// calculate the result
			return new Vector3(
				valueV.X * valueA.m_matrix[0, 0] + valueV.Y * valueA.m_matrix[1, 0] + valueV.Z * valueA.m_matrix[2, 0],
				valueV.X * valueA.m_matrix[0, 1] + valueV.Y * valueA.m_matrix[1, 1] + valueV.Z * valueA.m_matrix[2, 1],
				valueV.X * valueA.m_matrix[0, 2] + valueV.Y * valueA.m_matrix[1, 2] + valueV.Z * valueA.m_matrix[2, 2]
				);
		}

		/// <summary>
		/// Multiply a vector by a matrix.
		/// </summary>
		public static Vector3 Multiply(Vector3 valueV, Matrix3 valueA)
		{
			return valueV * valueA;
		}

		/// <summary>
		/// Multiply matrix valueA by vector valueV.
		/// </summary>
		public static Vector3 operator *(Matrix3 valueA, Vector3 valueV)
		{
			// resolve parameters
			if (valueA == null)
				throw new ArgumentNullException("valueA");
			// The vector is treated as a column vector on the right, giving A * v. For example, A
			// * (1,0,0) gives the first column of A.
			if (valueV == null)
				throw new ArgumentNullException("valueV");

			// calculate the result
			return new Vector3(
				valueV.X * valueA.m_matrix[0, 0] + valueV.Y * valueA.m_matrix[0, 1] + valueV.Z * valueA.m_matrix[0, 2],
				valueV.X * valueA.m_matrix[1, 0] + valueV.Y * valueA.m_matrix[1, 1] + valueV.Z * valueA.m_matrix[1, 2],
				valueV.X * valueA.m_matrix[2, 0] + valueV.Y * valueA.m_matrix[2, 1] + valueV.Z * valueA.m_matrix[2, 2]
				);
		}

		/// <summary>
		/// Multiple a matrix by a vector.
		/// </summary>
		public static Vector3 Multiply(Matrix3 matA, Vector3 vecV)
		{
			return matA * vecV;
		}

		/// <summary>
		/// Multiply a matrix by a scalar.
		/// </summary>
		public static Matrix3 operator *(double k, Matrix3 a)
		{
			// resolve parameters
			if (a == null)
				throw new ArgumentNullException("a");

			// compute result
			Vector3 r1 = k * a.GetRow(0);
			Vector3 r2 = k * a.GetRow(1);
			// Each row is scaled through Vector3, so every element is multiplied by k.
			Vector3 r3 = k * a.GetRow(2);

			return Matrix3.CreateFromRows(r1, r2, r3);
		}

		/// <summary>
		/// Multiply a matrix by a scalar.
		/// </summary>
		public static Matrix4 Multiply(double k, Matrix4 a)
		{
			return k * a;
		}

		/// <summary>
		/// Return an element from the matrix.
		/// </summary>
		/// <param name="row">The row to access. Must be in the range [0..2].</param>
		/// <param name="column">The column to access.  Must be in the range [0..2].</param>
		/// <returns>The element at (row,column).</returns>
		public double GetElement(int row, int column)
		{
			// There is no explicit range check. A bad index throws IndexOutOfRangeException from
			// the array.
			return m_matrix[row, column];
		}

		/// <summary>
		/// Return a column from the matrix.
		/// </summary>
		public Vector3 GetColumn(int column)
		{
			return new Vector3(m_matrix[0, column], m_matrix[1, column], m_matrix[2, column]);
		}

		/// <summary>
		/// Return a row from the matrix.
		/// </summary>
		public Vector3 GetRow(int row)
		{
			return new Vector3(m_matrix[row, 0], m_matrix[row, 1], m_matrix[row, 2]);
		}

		/// <summary>
		/// Return a two dimension array containing elements from the matrix.
		/// </summary>
		public double[,] GetArray()
		{
			// allocate space for results
			double[,] result = new double[3,3];

			// copy the elements
			for (int i = 0; i < 3; ++i)
			{
				for (int j = 0; j < 3; ++j)
				{
					// This returns a copy, so callers cannot change the matrix through it.
					result[i,j] = m_matrix[i,j];
				}
			}

			return result;
		}

		/// <summary>
		/// Generate the transpose of the given matrix.
		/// </summary>
		public static Matrix3 Transpose(Matrix3 valueA)
		{
			// resolve parameters
			if (valueA == null)
				throw new ArgumentNullException("valueA");

			// calculate the transpose by switching col/rows
			Matrix3 result = new Matrix3();
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					// Every element is written, so the identity starting values of result do not
					// survive.
					result.m_matrix[column,row] = valueA.m_matrix[row,column];
				}
			}

			return result;
		}

		/// <summary>
		/// Return the 2x2 determinant for the rows and colums specified.
		/// </summary>
		private double Minor(int r0, int r1, int c0, int c1)
		{
			// This is the 2x2 determinant of rows r0 and r1 crossed with columns c0 and c1. For
			// rows 1,2 and columns 1,2 of the identity, it is 1*1 - 0*0 = 1.
			return this[r0,c0] * this[r1,c1] - this[r1,c0] * this[r0,c1];
		}

		/// <summary>
		/// Generate the determinant of a given matrix.
		/// </summary>
		public static double Determinant(Matrix3 m)
		{
			// evaluation along the first row.
			return 
				m[0,0]*m.Minor(1,2,1,2) -
				m[0,1]*m.Minor(1,2,0,2) +
				m[0,2]*m.Minor(1,2,0,1);
		}

		/// <summary>
		/// This is the adjugate, the transpose of the cofactor matrix. Entry [0,1] is the cofactor
		/// of (1,0), which is why it uses rows 0 and 2 and columns 1 and 2. The signs alternate as
		/// (-1)^(row+column). A times Adjoint(A) equals det(A) times the identity.
		/// </summary>
		public static Matrix3 Adjoint(Matrix3 matA)
		{
			double[,] matrix = new double[3,3];
			matrix[0, 0] = matA.Minor(1, 2, 1, 2);
			matrix[0, 1] = -matA.Minor(0, 2, 1, 2);
			matrix[0, 2] = matA.Minor(0, 1, 1, 2);
			matrix[1, 0] = -matA.Minor(1, 2, 0, 2);
			matrix[1, 1] = matA.Minor(0, 2, 0, 2);
			matrix[1, 2] = -matA.Minor(0, 1, 0, 2);
			matrix[2, 0] = matA.Minor(1, 2, 0, 1);
			matrix[2, 1] = -matA.Minor(0, 2, 0, 1);
			matrix[2, 2] = matA.Minor(0, 1, 0, 1);

			return new Matrix3(matrix);
		}

		public static Matrix3 Inverse(Matrix3 a)
		{
			// resolve parameters
			if (a == null)
				throw new ArgumentNullException("a");

			// The adjugate divided by the determinant is the inverse. The adjugate comes first
			// because result is a fresh instance that can be changed in place.
			Matrix3 result = Matrix3.Adjoint(a);

			// divide the adjoint by det(a)
			double oneOverDet = Matrix3.Determinant(a);
			// Floating-point division does not throw. For a singular matrix, det is 0, and the
			// entries become infinity or NaN. For example, diag(2,4,5) has det 40 and adjugate
			// diag(20,10,8), which gives diag(0.5,0.25,0.2).
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					result.m_matrix[row, column] = result.m_matrix[row, column] / oneOverDet;
				}
			}

			return result;
		}

		/// <summary>
		/// Set a row from the matrix.
		/// </summary>
		private void SetRow(int row, Vector3 rowVector)
		{
			// resolve parameters
			if (row < 0 || row >= 3)
				throw new ArgumentOutOfRangeException("row");

			// copy the elements 
			m_matrix[row, 0] = rowVector.X;
			// This is private and is used only on freshly created matrices, which keeps the type
			// immutable to callers.
			m_matrix[row, 1] = rowVector.Y;
			m_matrix[row, 2] = rowVector.Z;
		}

		/// <summary>
		/// Set a column from the matrix.
		/// </summary>
		private void SetColumn(int column, Vector3 columnVector)
		{
			// resolve parameters
			if (column < 0 || column >= 3)
				throw new ArgumentOutOfRangeException("column");

			// copy the elements 
			m_matrix[0, column] = columnVector.X;
			m_matrix[1, column] = columnVector.Y;
			m_matrix[2, column] = columnVector.Z;
		}

		/// <summary>
		/// Create a new Matrix3 from the specified columns.
		/// </summary>
		public static Matrix3 CreateFromColumns(Vector3 i, Vector3 j, Vector3 k)
		{
			if (i == null)
				throw new ArgumentNullException("i");
			if (j == null)
				throw new ArgumentNullException("j");
			if (k == null)
				throw new ArgumentNullException("k");

			// create new value
			Matrix3 result = new Matrix3();

			// assign values
			result.SetColumn(0, i);
			// The arguments are the columns in order i, j, k. This is the transpose of
			// CreateFromRows with the same arguments.
			result.SetColumn(1, j);
			result.SetColumn(2, k);

			return result;
		}

		/// <summary>
		/// Create a new Matrix3 from the specified rows.
		/// </summary>
		public static Matrix3 CreateFromRows(Vector3 i, Vector3 j, Vector3 k)
		{
			// create new value
			Matrix3 result = new Matrix3();

			// assign values
			result.SetRow(0, i);
			result.SetRow(1, j);
			result.SetRow(2, k);

			return result;
		}

		/// <summary>
		/// Create a 3d scaling matrix using the specified scale parameters.
		/// </summary>
		public static Matrix3 CreateScale(double sx, double sy, double sz)
		{
			return Matrix3.CreateFromColumns(
				new Vector3(sx, 0.0, 0.0), 
				new Vector3(0.0, sy, 0.0), 
				new Vector3(0.0, 0.0, sz)
			);
		}

		/// <summary>
		/// Create a 3d scaling matrix using the specified scale parameters.
		/// </summary>
		public static Matrix3 CreateScale(Vector3 scale)
		{
			if (scale == null)
				throw new ArgumentNullException("scale");

			// This delegates to the scalar overload. It gives diag(scale.X, scale.Y, scale.Z).
			return CreateScale(scale.X, scale.Y, scale.Z);
		}

		/// <summary>
		/// Create a 3d rotate matrix about the z axis.
		/// </summary>
		public static Matrix3 CreateRotateZ(double angle)
		{
			// storage for the result
			double c = System.Math.Cos(angle);
			// The angle is in radians. This rotates the x-y plane counterclockwise for matrix *
			// column vector and leaves z fixed: with angle = pi/2, (1,0,0) maps to (0,1,0).
			double s = System.Math.Sin(angle);

			// generate the rotation matrix
			return Matrix3.CreateFromRows(
				new Vector3(c, -s, 0.0),
				new Vector3(s,  c, 0.0),
				new Vector3(0.0, 0.0, 1.0)
				);
		}

		/// <summary>
		/// Create a 3d rotate matrix about the x axis.
		/// </summary>
		public static Matrix3 CreateRotateX(double angle)
		{
			// storage for the result
			double c = System.Math.Cos(angle);
			// This rotates the y-z plane and leaves x fixed: with angle = pi/2, (0,1,0) maps to
			// (0,0,1).
			double s = System.Math.Sin(angle);

			return Matrix3.CreateFromRows(
				new Vector3(1.0, 0.0, 0.0),
				new Vector3(0.0, c, -s),
				new Vector3(0.0, s, c)
				);
		}

		/// <summary>
		/// Create a 3d rotate matrix about the y axis.
		/// </summary>
		public static Matrix3 CreateRotateY(double angle)
		{
			// storage for the result
			double c = System.Math.Cos(angle);
			// Compared with X and Z, the sign of s sits in the other corner. With angle = pi/2,
			// (0,0,1) maps to (1,0,0), which keeps a right-handed rotation about y.
			double s = System.Math.Sin(angle);

			// generate the rotation matrix
			return Matrix3.CreateFromRows(
				new Vector3(c,  0.0,  s),
				new Vector3(0.0,  1.0,  0.0),
				new Vector3(-s,  0.0,  c)
				);
		}

		/// <summary>
		/// Create a matrix that represents the same rotation as the specified quaternion.
		/// </summary>
		/// <param name="q">The quaternion to convert into a rotation matrix.</param>
		/// <returns>A rotation matrix</returns>
		public static Matrix3 CreateFromQuaternion(Quaternion q)
		{
			if (q == null)
				throw new ArgumentNullException("q");

			// The conversion is done entirely by the quaternion.
			return q.GetRotationMatrix();
		}

		/// <summary>
		/// Returns a zero matrix.
		/// </summary>
		public static Matrix3 Zero
		{
			get
			{
				// This is one shared instance. Nothing public writes to m_matrix, so every caller
				// can safely hold it.
				return m_zero;
			}
		}

		/// <summary>
		/// Returns the identity matrix.
		/// </summary>
		public static Matrix3 Identity
		{
			get
			{
				// This is one shared instance, built once when the type is initialized.
				return m_identity;
			}
		}

		/// <summary>
		/// Return the matrix norm.
		/// </summary>
		public double MaximumAbsoluteColumnSumNorm()
		{
			double maxNorm = 0.0;
			for (int column = 0; column < 3; ++column)
			{
				// compute the sum for this column
				double columnNorm = 0.0;
				for (int row = 0; row < 3; ++row)
				{
					// This is the 1-norm. For [[1,-2,0],[3,4,0],[0,0,5]], the column sums are 4, 6
					// and 5, so the result is 6.
					columnNorm += System.Math.Abs(this[row, column]);
				}

				// pick the largest
				if (column == 0)
					maxNorm = columnNorm;
				else
					maxNorm = System.Math.Max(maxNorm, columnNorm);
			}

			return maxNorm;
		}

		/// <summary>
		/// Return the matrix norm.
		/// </summary>
		public double MaximumAbsoluteRowSumNorm()
		{
			double maxNorm = 0.0;
			for (int row = 0; row < 3; ++row)
			{
				// compute the sum for this row
				double rowNorm = 0.0;
				for (int column = 0; column < 3; ++column)
				{
					// This is the infinity-norm. For the same matrix, the row sums are 3, 7 and 5,
					// so the result is 7.
					rowNorm += System.Math.Abs(this[row, column]);
				}

				// pick the largest
				if (row == 0)
					maxNorm = rowNorm;
				else
					maxNorm = System.Math.Max(maxNorm, rowNorm);
			}

			return maxNorm;
		}

		/// <summary>
		/// Compares the current instance of a class to another instance to determine whether they are the same.
		/// </summary>
		public override bool Equals(object obj) 
		{
			// test trivial cases
			if (obj == null || GetType() != obj.GetType())
				return false;

			// convert to the real matrix type
			Matrix3 other = (Matrix3)obj;

			// compare each element
			bool isEqual = true;
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					// This is exact == comparison, with no tolerance. A NaN element makes a matrix
					// unequal even to itself.
					isEqual &= m_matrix[row, column] == other.GetElement(row, column);
				}
			}

			return isEqual;
		}

		/// <summary>
		/// Returns the hash code of the current instance.
		/// </summary>
		public override int GetHashCode()
		{
			// always xor our results
			int hashCode = 0;

			// go through all the elements
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					// xor the elements
					hashCode ^= m_matrix[row,column].GetHashCode();
				}
			}

			return hashCode;
		}

		/// <summary>
		/// Converts this to a human readable string.
		/// </summary>
		public override string ToString()
		{
			return ToString(null, null);
		}

		/// <summary>
		/// Converts this to a human readable string.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			// concatentate the row's together
			StringBuilder builder = new StringBuilder();
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{					
					builder.Append(m_matrix[row, column].ToString(formatProvider));

					// add a seperater if nessecary
					if (column != 2 || row != 2)
						builder.Append(" ");
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Parse a string and return a Matrix3 instance.
		/// </summary>
		public static Matrix3 Parse(string s)
		{
			return Parse(s, null);
		}

		/// <summary>
		/// Parse a string and return a Matrix3 instance.
		/// </summary>
		public static Matrix3 Parse(string s, IFormatProvider formatProvider)
		{
			// split the string into components
			string[] vals = Regex.Split(s, @"\s");
			if (vals.Length < 9)
				throw new FormatException();

			// parse each value
			double[,] result = new double[3,3];
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					// The elements are read in row-major order, the same as ToString writes them.
					// Index row*3+column maps (1,2) to token 5. Tokens after the ninth are
					// ignored. A null formatProvider uses the current culture.
					result[row, column] = double.Parse(vals[row * 3 + column], formatProvider);
				}
			}

			// return our new value.
			return new Matrix3(result);
		}

		// zero matrix
		private static readonly Matrix3 m_zero = new Matrix3(true);
		// identity matrix
		private static readonly Matrix3 m_identity = CreateFromColumns(new Vector3(1,0,0), new Vector3(0,1,0), new Vector3(0,0,1));
	}
}
